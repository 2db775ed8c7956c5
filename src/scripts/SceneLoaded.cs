/*
 * Keeps a static list of instances so other code can ask whether a scene is loaded by name. Awake
 * registers each instance and, when makeCurrent is set, hands it to Nuligine. CheckInstances
 * rebuilds the list from the scene once while dirtInstances is set, and CheckOnRelease fails while
 * makeCurrent is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class SceneLoaded : OnReleaseGameCheck
{
    public static List<SceneLoaded> instances = new List<SceneLoaded>();
    internal static bool dirtInstances = true;

    public Control makeCurrent;

    public override bool CheckOnRelease()
    {
        if (makeCurrent)
        {
            Debug.LogError("SceneLoaded makeCurrent not null, is " + makeCurrent.name, makeCurrent);
            return false;
        }
        return true;
    }

    void Awake()
    {
        if (makeCurrent)
        {
            if (Nuligine.me && makeCurrent)
                Nuligine.me.lastEditorCamPos = makeCurrent.transform.position;

            Nuligine.g_createControlFrom = makeCurrent;

            if (!Application.isPlaying)
            {
                // Runs before this instance is added, so only instances registered earlier lose
                // makeCurrent.
                for (int i = 0; i < instances.Count; i++)
                {
                    instances[i].makeCurrent = null;
                }
            }
        }
        instances.Add(this);
    }
    void OnDestroy()
    {
        instances.Remove(this);
    }

    public static bool isLoad(string byName)
    {
        for(int i = 0; i < instances.Count; i++)
        {
            // A scene counts as loaded when any registered instance's game object belongs to it.
            if (instances[i].gameObject.scene.name == byName)
                return true; 
        }
        return false;
    }
    
    public static void CheckInstances()
    {
        if(dirtInstances)
        {
            dirtInstances = false;
            instances = GameObject.FindObjectsOfType<SceneLoaded>().ToList();
        }
    }
}
