// The city's scenes, streamed in by the Scenes objects of "Misc" when the camera comes near.
using UnityEngine;

static class City
{
	internal static readonly string[] Parts = { "City" };

	internal static void Lay(string part)
	{
	}
}
