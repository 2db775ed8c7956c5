/*
 * Marks a spawn point in the Scene view with a coloured gizmo and, in play mode, turns it to face
 * its parent every frame. In cube mode, a second half-size cube is drawn one Size ahead along
 * forward to show which way the point faces.
 */
using UnityEngine;

public class Mis_DebugSpawnPoint : MonoBehaviour
{
    public enum Type
    {
        Sphere,
        Cube
    }

    public Type ViewType = Type.Sphere;
    public Color Color = Color.cyan;
    public float Size = 1f;
    public bool AutoLookAtParent = true;

    void Update()
    {
        if (AutoLookAtParent)
        {
            transform.LookAt(transform.parent);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color;
        switch (ViewType)
        {
            case Type.Sphere:
                Gizmos.DrawSphere(transform.position, Size);
                break;
            case Type.Cube:
                Gizmos.DrawCube(transform.position, new Vector3(1f, 1f, 1f) * Size);
                Gizmos.DrawCube(transform.position + transform.forward * Size, new Vector3(1f, 1f, 1f) * Size / 2);
                break;
        }
    }
}
