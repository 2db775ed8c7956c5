using UnityEngine;

/// <summary>
/// Marks a map object prefab with its asset GUID (the key of MapProObjInfo.objGUID); not needed at run time, MapProObjInfo strips it on a server.
/// </summary>
public class PrefabGUID : MonoBehaviour
{
	public string guid;
}
