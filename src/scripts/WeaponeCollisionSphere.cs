/*
 * Sphere-shaped hit volume with a radius, an offset and a physics material, drawn as a gizmo when
 * selected; its ProcessShot returns false for every ray.
 */
using UnityEngine;
using System.Collections.Generic;


public class WeaponeCollisionSphere : WeaponeCollision
{
    internal static List<IntersectionSphere> list = new List<IntersectionSphere>();
    public float radius = 1f;
    public PhysicMaterial phMat;
    public Vector3 offset;

    bool wasEnabled;
    public Control hitControl;
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.4f, 0.6f, 0.2f, 0.4f);
        // The offset is rotated by the transform, so it is applied along local axes but not
        // scaled.
        Gizmos.DrawSphere(transform.position + transform.rotation * offset, radius);
    }

    private void Awake()
    {
        AwakeBase();
    }

    public bool ProcessShot(ref Ray ray, ref float curDist, ref hPhysics.RayShotResult shot)
    {
        var local = tr.localToWorldMatrix;
        return false;
    }

    void OnDrawGizmos()
    {
    }
}
