/*
 * Spins the object from its starting local rotation by speed times game time over 1000. Online
 * clients use server time, so the angle does not depend on frame rate.
 */
using UnityEngine;

public class Race_Dynamic_Rotate : MonoBehaviour {

	public Vector3 speed;
	private Quaternion baseRot;

	void Start () {
		baseRot = transform.localRotation;
	}
	
	void FixedUpdate () {
		float time = nTime.Game;
		if (NetManager.isOnlineClient) {
			time = NetworkTime.ServerTime;
		}
		time /= 1000f;
		
		transform.localRotation = baseRot * Quaternion.EulerRotation(speed * time);
	}
}
