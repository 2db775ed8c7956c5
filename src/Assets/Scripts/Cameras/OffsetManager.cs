using UnityEngine;

// The floating origin: where the game's global coordinates have their zero in the scene.
// global = local + globalAdd, local = global + globalToLocalAdd; the ground root stands at curOffset.
public static class OffsetManager
{
	internal static Vector3 curOffset;

	internal static Vector3 globalToLocalAdd
	{
		get { return curOffset; }
	}

	internal static Vector3 globalAdd
	{
		get { return -curOffset; }
	}
}
