/*
 * Pressing Space adds 3 to the Z component of the Rigidbody's local angular velocity, which rolls
 * the body.
 */
using UnityEngine;

public class Test_RollingForCar : MonoBehaviour
{
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			Rigidbody component = GetComponent<Rigidbody>();
			Vector3 localAnglarVeloctiy = nHelp.GetLocalAnglarVeloctiy(component);
			localAnglarVeloctiy.z += 3f;
			nHelp.SetLocalAngularVelocity(component, localAnglarVeloctiy);
		}
	}
}
