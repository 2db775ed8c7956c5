/*
 * Copies CenterOfMass to this object's Rigidbody on Start and on each enable; only Start warns
 * when no Rigidbody is attached.
 */
using UnityEngine;

public class CenterOfMassPosition : MonoBehaviour {

	public Vector3 CenterOfMass;

	void Start () 
	{
		var body = GetComponent<Rigidbody>();
		if(body != null)
		{
			body.centerOfMass = CenterOfMass;
		}
		else
		{
			Debug.LogWarning("Not found RigidBody for CenterOfMassPosition.cs script");
		}
	}

	void OnEnable()
	{
		var body = GetComponent<Rigidbody>();
		if(body != null)
		{
			body.centerOfMass = CenterOfMass;
		}
	}
}
