/*
 * Holds settings for the event menu: an EventsData prefab, per-event display entries and a game
 * type, along with a frame-skip counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UI_Events_Group : MonoBehaviour {
  public static UI_Events_Group me;
  public GameObject EventsDataPrefab;

  /// <summary>пропускать первые пару кадров</summary>
  internal int skipFrames;
  public List<UI_Event_Item_Info> eventInfos = new List<UI_Event_Item_Info>();
  public GameType.Type gameType;
}
