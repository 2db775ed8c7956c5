/*
 * Holds a static me reference plus serialized server event, event map index and spawn zone
 * settings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EditorHelpWindow : MonoBehaviour
{
    public static EditorHelpWindow me;

    public bool serverEventLock;
    public UNet_Settings.Mode serverEvents;

    public int EventMapIdx = -1;
    public int spawnZoneID = -1;
}
