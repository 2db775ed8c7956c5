using UnityEngine;

// Shared constants: vectors read every frame without building new ones, and the load priorities of the
// streamed resources (a higher one loads first: the ground under the player before the props on it).
public static class Consts
{
	internal static readonly Vector3 vec3_zero = Vector3.zero;
	internal static readonly Vector3 vec3_up = Vector3.up;
	internal static readonly Vector3 vec3_forward = Vector3.forward;

	internal static class LoadingPriority
	{
		internal const int Grond = 2;
		internal const int MapProObject = 1;
	}
}
