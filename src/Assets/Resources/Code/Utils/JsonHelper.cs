/*
 * Lets JsonUtility, which takes no bare top-level array, read and write arrays by wrapping them in
 * an object with one Items field, so input must look like {"Items":[...]}.
 */
using System;
using UnityEngine;

public static class JsonHelper {
  public static T[] FromJson<T>(string json) {
    return JsonUtility.FromJson<Wrapper<T>>(json).Items;
  }

  public static string ToJson<T>(T[] array) {
    return JsonUtility.ToJson(new Wrapper<T> {Items = array});
  }

  public static string ToJson<T>(T[] array, bool prettyPrint) {
    return JsonUtility.ToJson(new Wrapper<T> {Items = array}, prettyPrint);
  }

  [Serializable]
  class Wrapper<T> {
    public T[] Items;
  }
}
