/*
 * Holds a per-object minimap offset vector, editable in the inspector.
 */
using UnityEngine;

public class MiniMapPosInVR : MonoBehaviour
{
    public Vector3 miniMapOffset = new Vector3();
}
