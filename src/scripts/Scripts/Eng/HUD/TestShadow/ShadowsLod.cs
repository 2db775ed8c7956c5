/*
 * Only stores one MeshRenderer reference, assignable in the Inspector.
 */
using UnityEngine;

public class ShadowsLod : MonoBehaviour
{
    public MeshRenderer lod;

}
