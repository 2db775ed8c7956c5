/*
 * Reports whether deferred loading is allowed, and the answer is always true.
 */
using UnityEngine;

public class MapProEdit : MonoBehaviour
{
	public static bool CanLoadDeffered()
	{
		return true;
	}
}
