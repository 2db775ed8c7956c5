/*
 * Turns the object one degree about its local Y axis on every frame.
 */
using UnityEngine;

public class TestRotate : MonoBehaviour
{
	private void Update()
	{
		base.transform.localRotation = base.transform.localRotation * Quaternion.Euler(0f, 1f, 0f);
	}
}
