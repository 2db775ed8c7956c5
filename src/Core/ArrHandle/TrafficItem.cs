using UnityEngine;

// A pooled car or character of a ControlArray. Disabling it (MoveToCache, enabled = false, or its object
// being switched off) gives it back to the pool's free list; holdNotBackToCach keeps the automatic
// clean-ups (traffic near a point, garage doors, traffic gone far) from taking an item someone holds.
// Traffic of a spawner goes back by itself once farther from the camera than the spawner's MaxDist (not while
// AI_TrafficCreator still makes it).
public class TrafficItem : MonoBehaviour
{
	internal Control control;
	internal ControlArray.ControlItem control_arr_item;
	internal ControlArray.Type type;
	internal bool holdNotBackToCach;
	// The spawner that counts this item among its traffic.
	internal TrafficSpawner traffic_spawner;

	internal void Init(ControlArray.Type setType, Control setControl, ControlArray.ControlItem setItem)
	{
		type = setType;
		control = setControl;
		control_arr_item = setItem;
		// Pools find their free items by the control's name.
		name = setItem.name;
	}

	internal void MoveToCache()
	{
		enabled = false;
	}

	void Update()
	{
		if (!traffic_spawner || holdNotBackToCach || !control || AI_TrafficCreator.IsMaking(this))
			return;
		Vector3 pos = control.body_pos;
		if (hCamera.GetMinDist(ref pos) < traffic_spawner.MaxDist * 1.1f || isWithUser())
			return;
		MoveToCache();
	}

	// The user drives it or sits in it.
	bool isWithUser()
	{
		InputControl input = control.GetHandleInput();
		if (input && input.isUser())
			return true;
		for (int i = 0; i < control.child_controls.Count; i++)
		{
			if (control.child_controls[i] && control.child_controls[i].isInputFromUser())
				return true;
		}
		return false;
	}

	void OnDisable()
	{
		// its AI goes with it (an officer's AI left ticking kept hunting and counted as a policeman near the user)
		if (control && control.input && control.input.type == InputControl.Type.Ai)
			Destroy(control.input.gameObject);
		// and so do the AI's men seated in it (a police car's officer left on the pooled car stayed in PoliceManager's
		// list: the hide time grew with each, and the pooled car kept counting as police near the user)
		for (int i = control ? control.child_controls.Count - 1 : -1; i >= 0; i--)
		{
			TrafficItem seated = control.child_controls[i] ? control.child_controls[i].GetComponent<TrafficItem>() : null;
			if (seated && seated.enabled && seated.control.input && seated.control.input.type == InputControl.Type.Ai)
				seated.MoveToCache();
		}
		holdNotBackToCach = false;
		if (traffic_spawner)
			traffic_spawner.count--;
		traffic_spawner = null;

		ControlArray array = ControlArray.byType(type);
		if (array)
			array.ToFreeArr(gameObject);
	}

	void OnDestroy()
	{
		ControlArray array = ControlArray.byType(type);
		if (array)
		{
			array.used_items.Remove(this);
			array.free_items.Remove(this);
		}
	}
}
