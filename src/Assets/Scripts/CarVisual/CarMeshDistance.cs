/*
 * Switches a car part between its full mesh and its LOD renderer depending on camera distance, and
 * only touches the renderers when the side changes.
 */
using UnityEngine;

public class CarMeshDistance : MonoBehaviour
{
	[HideInInspector]
	public MeshRenderer meshRender;
	public MeshRenderer lod;
	[Range(5,50)]
	public float distView = 15;

	/// <summary>
	/// Starts at -1 so the first ManualUpdate always applies a state. For example, with distView at
	/// 15, a distance of 20 shows the LOD.
	/// </summary>
	sbyte wasViewLod = -1;

	#region PublicFuncs
	internal void ManualUpdate(ref float dist2cam)
	{
		var on = dist2cam > distView ? (sbyte)1 : (sbyte)0;
		if (on != wasViewLod)
		{
			wasViewLod = on;
			if (meshRender)
				meshRender.enabled = wasViewLod == 0;
			if (lod)
				lod.enabled = wasViewLod == 1;
		}
	}
	#endregion
}
