/*
 * Holds the left and right hand IK targets that SteeringWheel clones onto the wheel.
 */
using UnityEngine;

public class SteeringWheelData : MonoBehaviour
{
	public TargetIK ik_left;
	public TargetIK ik_right;
}
