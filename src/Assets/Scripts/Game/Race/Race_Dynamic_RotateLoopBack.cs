/*
 * Swings the object around local Z by up to ±ange from its starting rotation, using the sine of
 * speed times game time over 1000. Online clients use server time.
 */
using UnityEngine;

public class Race_Dynamic_RotateLoopBack : MonoBehaviour {

	public float ange;
	public float speed;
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

		float sinZ = Mathf.Sin(speed * time) * ange;
		transform.localRotation = baseRot * Quaternion.Euler(0, 0, sinZ);
	}
}
