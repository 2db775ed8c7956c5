/*
 * Base IK target: it gives its own position, cached in OnEnable, and by default never declines a
 * hand.
 */
using UnityEngine;

public class TargetIK : MonoBehaviour
{
	protected Transform our_tr;
	public bool useRotation;
	internal float curAlpha;
	public Transform useHandPoser;
	public float dist2cam;

	void OnEnable()
	{
		our_tr = transform;
	}

	public virtual Vector3 GetPosToIK()
	{
		return our_tr.position;
	}

	virtual internal bool CheckPerformansForDisable(PlayerControl player)
	{
		return true;
	}
}
