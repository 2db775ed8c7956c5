using UnityEngine;

// The marker of a net object's last received sync state (SmoothSync's debug view, NetManager.useDebugViewForControls):
// a prefab that SmoothSync places where each state put the object.
public class NetPreviewStatePoint : MonoBehaviour
{
}
