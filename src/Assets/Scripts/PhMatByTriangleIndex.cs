using System.Collections.Generic;
using UnityEngine;

// The physic material of the part of a mesh that a shot hit, for a collider that has none of its own: the hit triangle
// lies in one sub-mesh, that sub-mesh is drawn with one of the renderer's materials, and the physic material is the one
// named like that material.
internal static class PhMatByTriangleIndex
{
	private static Dictionary<Material, PhysicMaterial> byMaterial = new Dictionary<Material, PhysicMaterial>();

	internal static PhysicMaterial Get(Collider collider, int triangleIndex)
	{
		MeshCollider meshCollider = collider as MeshCollider;
		if (!meshCollider || !meshCollider.sharedMesh || triangleIndex < 0)
			return null;
		Renderer renderer = collider.GetComponent<Renderer>();
		if (!renderer)
			return null;
		Mesh mesh = meshCollider.sharedMesh;
		Material[] mats = renderer.sharedMaterials;
		int first = 0;
		for (int sub = 0; sub < mesh.subMeshCount && sub < mats.Length; sub++)
		{
			first += mesh.GetTriangles(sub).Length / 3;
			if (triangleIndex < first)
				return ByMaterial(mats[sub]);
		}
		return null;
	}

	private static PhysicMaterial ByMaterial(Material mat)
	{
		if (!mat)
			return null;
		if (byMaterial.TryGetValue(mat, out PhysicMaterial found))
			return found;
		foreach (PhysicMaterial p in Resources.FindObjectsOfTypeAll<PhysicMaterial>())
		{
			if (p.name == mat.name)
			{
				found = p;
				break;
			}
		}
		byMaterial[mat] = found;
		return found;
	}
}
