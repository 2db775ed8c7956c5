/*
 * Randomizes an AudioSource's volume and pitch within the configured ranges, either overwriting
 * them or, with useAsMul, scaling the values already set.
 */
using UnityEngine;

public class AudioInfo : MonoBehaviour 
{
	public float MinVolume = 0.8f;
	public float MaxVolume = 1f;
	public float MinPitch = 1f;
	public float MaxPitch = 1f;
	public bool useAsMul;

	internal void Apply(AudioSource sorce)
	{
		if (useAsMul)
		{
			sorce.volume *= mRandom.Range (MinVolume, MaxVolume);
			sorce.pitch *= mRandom.Range (MinPitch, MaxPitch);
			return;
		}

		sorce.volume = mRandom.Range (MinVolume, MaxVolume);
		sorce.pitch = mRandom.Range (MinPitch, MaxPitch);
	}
}
