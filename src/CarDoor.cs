/*
 * Derives a door's handle points from its `CarDetail` attachment points, and treats the door as
 * open once that detail's yaw reaches 48 degrees or the detail has come off.
 */
using UnityEngine;

/// <summary>
/// Дверь в машину, будет обрабатывать условие выхода из машины, анимация двери.
/// </summary>
public class CarDoor : MonoBehaviour
{
	internal Vector3 handle_close_pos;
	private CarDetail detail;
	private Transform tr;
	public Vector3 handle_pos;
	internal bool is_left;

	internal void Awake()
	{
		tr = transform;
		detail = GetComponent<CarDetail>();
		if (!detail)
		{
			Debug.LogError("CarDetail not found, for CarDoor!, obj name: " + name, gameObject);
			return;
		}
		handle_pos = detail.second.pos;
		handle_close_pos = nHelp.midPoint(detail.first.pos, detail.second.pos);
		// A midpoint x of 0.1 or less counts as left. The closing handle is shifted 0.2 toward the
		// centre: -0.9 becomes -0.7.
		is_left = !(handle_close_pos.x > 0.1f);
		handle_close_pos.x += is_left ? 0.2f : -0.2f;
	}

	public bool isOpened()
	{
		if (detail && detail.isOnCar)
		{
			// A detail still on the car but with both points broken also counts as open.
			if (!detail.first.is_destroy || !detail.second.is_destroy)
				return Mathf.Abs(detail.GetYaw()) >= 48f;
		}
		return true;
	}

	public Vector3 GetHandlePos()
	{
		// Filled here too, because these can be called before `Awake`.
		if (!tr)
			tr = transform;
		return tr.TransformPoint(handle_pos);
	}

	public Vector3 GetHandleClose()
	{
		if (!tr)
			tr = transform;
		return tr.TransformPoint(handle_close_pos);
	}
}
