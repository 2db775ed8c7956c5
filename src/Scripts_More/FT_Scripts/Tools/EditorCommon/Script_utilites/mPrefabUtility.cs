/*
 * Returns a copy of the given object made with GameObject.Instantiate.
 */
using UnityEngine;

public static class mPrefabUtility
{
    public static GameObject InstantiatePrefab(GameObject obj)
    {
        GameObject rez = null;
        if (!rez)
            return GameObject.Instantiate(obj);
        return rez;
    }



}
