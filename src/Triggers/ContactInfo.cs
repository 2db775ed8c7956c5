using UnityEngine;

/// <summary>
/// What a wheel or a player's feet stand on: set from the ground ray or a collision, reset when off the ground.
/// phMatData tells the grip, marks, particles and sounds of the ground's physic material; isGetPhMatFromPhMatByTriganleIndex
/// is set when that material came from the hit triangle (PhMatByTriangleIndex) rather than from the collider.
/// </summary>
public class ContactInfo
{
    internal bool isInContact;
    internal Collider collider;
    internal PhysicMaterial phMat;
    internal PhysicMaterialData phMatData;
    internal bool isGetPhMatFromPhMatByTriganleIndex;

    internal void SetHit(Collider setCollider)
    {
        isInContact = true;
        if (collider == setCollider && phMat)
            return;
        collider = setCollider;
        SetPhMat(setCollider ? setCollider.sharedMaterial : null, false);
    }

    internal void SetHit(ref RaycastHit hit)
    {
        isInContact = true;
        collider = hit.collider;
        PhysicMaterial mat = collider ? collider.sharedMaterial : null;
        bool byTriangle = false;
        if (!mat && collider)
        {
            mat = PhMatByTriangleIndex.Get(collider, hit.triangleIndex);
            byTriangle = mat;
        }
        SetPhMat(mat, byTriangle);
    }

    private void SetPhMat(PhysicMaterial mat, bool byTriangle)
    {
        isGetPhMatFromPhMatByTriganleIndex = byTriangle;
        if (phMat == mat && mat)
            return;
        phMat = mat;
        phMatData = mat ? PhysicMaterialData.Get(mat) : null;
    }

    internal void Reset()
    {
        isInContact = false;
        collider = null;
        phMat = null;
        phMatData = null;
        isGetPhMatFromPhMatByTriganleIndex = false;
    }
}
