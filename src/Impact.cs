using UnityEngine;

// A collision's impulse and where it hit; nHelp.GetMaxImpact's result (nHelp.Impact) turns into it.
public struct Impact
{
	internal float impulce;
	internal ContactPoint point;
}
