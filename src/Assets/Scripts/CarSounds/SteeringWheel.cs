/*
 * Turns a steering wheel model around its local z axis to follow the car's steering angle. Awake
 * runs only in play mode. It clones the hand IK data prefab under the wheel, or deactivates the
 * wheel in the real game when there is none. Init links the wheel to its CarControl and to the
 * nearest seat. The car then calls ManualUpdate to step the wheel's rotation, updating less
 * precisely the farther the camera is.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SteeringWheel : MonoBehaviour
{
	[SerializeField] SteeringWheelData dataFrom;

	public CarControl car;
	public Vector3 baseRot;
	float rot;
	Transform tr;
	internal SteeringWheelData data;

	void Awake()
	{
		if (!Application.isPlaying)
			return;

		tr = transform;
		if (dataFrom)
		{
			data = Instantiate(dataFrom, transform);
			data.transform.ResetLocal();

		}
		else if (Nuligine.RealGame)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Stores the current local rotation as the base, so later rotations are offsets from the pose
	/// at Init. The component stays enabled only if setControl is a CarControl.
	/// </summary>
	internal void Init(Control setControl)
	{
		car = setControl as CarControl;
		if (car)
			car.steringWheel = this;
		baseRot = transform.localRotation.eulerAngles;

		enabled = car;

		if (!setControl)
			return;

		Sitdown nearSitdown = null;
		float nearMag = 10;

		// Only seats within 1 unit of the wheel's local position qualify, and the nearest of them
		// is chosen.
		foreach (var it in setControl.sitdowns)
		{
			var mag = (transform.localPosition - it.transform.localPosition).magnitude;
			if (mag > 1)
				continue;
			if (mag > nearMag)
				continue;
			nearMag = mag;
			nearSitdown = it;
		}

		if (nearSitdown)
		{
			nearSitdown.steering_wheel = this;
		}
		else
		{
			Debug.LogError("SteeringWhel not found near Sitdown pos", gameObject);
		}
	}

	#region PublicFuncs

	internal void ManualUpdate()
	{
		var normal = car.ph_car.ang * 1.5f;
		// The dead zone widens with camera distance. At distance 10 it is 4.1 degrees, and the
		// step speed is 2 + 0.2 × 10 = 4.
		var dist = 0.1f + car.distToCam * 0.4f;
		if (Mathf.Abs(normal - rot) < dist)
		{
			return;
		}
		rot = nuBase.FloatStep(rot, normal, 2 + car.distToCam * 0.2f, 0.15f);

		var rotBase = baseRot;

		rotBase.z += rot;

		tr.localRotation = Quaternion.Euler(rotBase);
		// Riders whose IK is holding the wheel get their animation cache reset so their hands
		// follow the new rotation.
		for (int q = 0; q < car.child_controls.Count; q++)
		{
			var it = car.child_controls[q] as PlayerControl;
			if (it && it.ik.isActiveAndEnabled && it.isPossibleToHandleParent() && it.anim2shaders)
			{
				it.anim2shaders.ResetCacheUpTime();
			}
		}

	}

	#endregion
}
