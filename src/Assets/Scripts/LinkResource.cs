using UnityEngine;

/// <summary>
/// A link in Resources to a real asset: "Objects/guid" (map objects), "RaceObjects/guid" (race objects) and the entries of a LinkResourceFile.
/// resource is the linked asset, guid its asset GUID; a mesh link holds the mesh on mf and, for damageable car parts, its vertexes (vb).
/// </summary>
public class LinkResource : MonoBehaviour
{
	public string guid;
	public Object resource;
	public MeshFilter mf;
	public Vector3[] vb;

	/// <summary>
	/// Editor tool: writes a link prefab at path to go. Writing prefab assets is the editor's work (UnityEditor), a player has nothing to write: no change.
	/// </summary>
	internal static bool SaveLinkResource(string path, string guid, GameObject go)
	{
		return false;
	}
}
