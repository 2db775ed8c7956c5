/*
 * Registers every enabled fence in a static list and shows or hides its renderer according to the
 * shared canEnableFacnes flag; a fence enabled later applies the current flag at once. OnGUI_GB is
 * static and must be called from some OnGUI. It draws a debug button showing the live count that
 * flips the flag and updates every registered fence.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fence : MonoBehaviour
{
    public static List<Fence> fences = new List<Fence>();
    public static bool canEnableFacnes = true;
    private MeshRenderer renderer;

    void OnEnable()
    {
        if (!renderer) renderer = GetComponent<MeshRenderer>();
        fences.Add(this);
        UpCanEnable();
    }

    void OnDisable()
    {
        nHelp.RemoveFast(fences, this);
    }

    void UpCanEnable()
    {
        if (renderer) renderer.enabled = canEnableFacnes;
    }

    public static void OnGUI_GB()
    {
        if (GUI.Button(new Rect(300, 80, 200, 50), (canEnableFacnes ? "Disable Faces " : "Enable Faces ") + fences.Count))
        {
            canEnableFacnes = !canEnableFacnes;
            foreach (var el in fences)
            {
                el.UpCanEnable();
            }
        }
    }
}
