/*
 * On each Update, in edit mode too, copies the vertex count and the submesh 0 index count of the
 * MeshFilter's shared mesh into fields visible in the inspector.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Info_Mesh : MonoBehaviour
{
    public int vb_count;
    public uint ib_count;
    private void Update()
    {
        var filter = GetComponent<MeshFilter>();
        vb_count = filter.sharedMesh.vertexCount;
        ib_count = filter.sharedMesh.GetIndexCount(0);
    }
}
