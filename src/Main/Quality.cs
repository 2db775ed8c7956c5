/*
 * Picks a random density value from the from-to range and accepts values not above
 * Settings.objects_dencity.
 */
using UnityEngine;

public class Quality : MonoBehaviour 
{
	internal const int not_inited_dencity = -900;

	[Range(-100, 90)]
	public int from;

	[Range(0, 100)]
	public int to;

	internal int GenerateVal()
	{
		if (from == to) 
		{
			return from;
		}

		return mRandom.Range (from, to);
	}

	internal bool CanUseIt(int val)
	{
		return val <= Settings.objects_dencity;
	}
}
