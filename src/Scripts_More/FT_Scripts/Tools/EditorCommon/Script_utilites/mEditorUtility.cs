/*
 * Both methods have empty bodies; calling them has no effect.
 */
using UnityEngine;

public static class mEditorUtility
{
    public static void DialogCheckFail(string info, GameObject selectObj = null)
    {
    }

    public static void SetDirty(UnityEngine.Object obj)
    {
    }



}
