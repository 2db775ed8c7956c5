/*
 * For the current control, scans other active, collidable controls that have no parent control.
 * Those within 10 units can change the steering nudge (to_left) and the throttle scale (to_up).
 * Those ahead have their bounding-box lines, stretched by predicted travel, added as obstacles to
 * way_blocks or, if that component is missing, to the move-to helper. UpdateIt resets to_left and
 * to_up on each call.
 */
using UnityEngine;

internal class AI_Race_CollisionWithControls : MonoBehaviour
{
	InputControl input;
	AI_Race_MoveTo move_to;
	AI_CalcWayBlocks way_blocks;
	
	float to_left;
	float to_left_mul = 0.05f;
	
	internal float to_up;
	
	
	void Awake()
	{
		input = GetComponent<InputControl>();
		move_to = GetComponent<AI_Race_MoveTo>();
		way_blocks = GetComponent<AI_CalcWayBlocks>();
		
		to_up = 1;
	}
	
	void OnDestroy()
	{
		input = null;
		move_to = null;
	}
	
	internal void UpdateIt()
	{
		var control = input.currentOrParent;
		
		var car_forward = nHelp.xz(control.body_dir).normalized;
		
		var car_pos = control.body_pos;
		var car_vel_vec = control.body_linear.z;
		
		// The 0.01 keeps the division below finite when the car is standing still.
		var abs_car_vel_vec = Mathf.Abs(car_vel_vec) + 0.01f;
		
		var car_vel = nHelp.xz(control.body_linearW);
		var car_vel_mag = car_vel.magnitude;
		
		to_up = 1;
		to_left = 0;
		
		for (var i = 0; i < Control.controls.Count; i++)
		{
			var car = Control.controls[i];
			if (!car.isActiveAndEnabled || car == control || !car.isConllisionValid() || car.parent_control != null)
				continue;
			
			var to_control3 = car.body_pos - car_pos;
			var dist = to_control3.magnitude;
			
			var to_control = nHelp.xz(to_control3.normalized);
			var dot = nHelp.Dot(to_control, car_forward);
			
			if (dist < 10) CaclSides(control, car, nHelp.Cross(to_control, car_forward), dot, dist);
			
			// Both vectors are normalised on XZ, so 0.3 keeps only cars within about 72° of our
			// heading.
			if (dot <= 0.3f)
				continue;
			
			// Roughly the time to reach that car at our current forward speed.
			var val_add = dist / abs_car_vel_vec;
			
			var car_vel2 = nHelp.xz(car.body_linearW);
			var car_vel_mag2 = car_vel2.magnitude;
			
			var l = car_vel_mag - car_vel_mag2;
			
			var fl = input.ai.isAiRacing();
			
			// A racing AI adds only cars slower than itself, with their boxes stretched by twice
			// val_add. Any other driver adds every car ahead, unstretched.
			if (l > 0 || !fl)
			{
				var bbox = car.temp_bbox;
				var bbox_extra = car.temp_offset_bbox;
				
				bbox.mul_linear = bbox_extra.mul_linear = (val_add) * (fl ? 2 : 0);
				
				bbox.Update();
				bbox_extra.Update();
				
				for (var j = 0; j < 4; j++)
				{
					if (way_blocks)
						way_blocks.AddLine(bbox.lines[j], bbox_extra.lines[j]);
					
					else if (move_to)
						move_to.AddLine(bbox.lines[j], bbox_extra.lines[j]);
				}
			}
		}
	}
	
	/// <summary>
	/// An overlap with a clear sideways component pushes to_left by one step, kept within ±1. A car
	/// overlapping bbox_h ahead sets to_up to a ramp: with angry 0.8 (min 0.6, max 3), dist 4.5
	/// gives 0.6 + 1.5/3 * 0.4 = 0.8. At angry 0.5 or below, the minimum is 0 over 8 units.
	/// </summary>
	void CaclSides (Control c, Control with, float cross, float dot, float dist)
	{
		if (c.bbox.Intersection(with.bbox))
			if (Mathf.Abs(cross) > 0.2f)
			{
				to_left += cross < 0 ? 1 : -1;
				to_left = Mathf.Clamp(to_left, -1f, 1f);
			}
		
		if (dot > 0.5 && c.bbox_h.Intersection(with.bbox))
		{
			var angry_val = input.ai.angry_level;
			
			if (angry_val < 0.9)
			{
				var min_to_up = 0f;
				var max_dist = 8;
				
				if (angry_val > 0.7f)
				{
					min_to_up = 0.6f;
					max_dist = 3;
				}
				else if (angry_val > 0.5f)
				{
					min_to_up = 0.6f;
					max_dist = 4;
				}
				
				var d = dist - max_dist;
				
				to_up = min_to_up + (d < 0 ? 0 : d) / max_dist * (1 - min_to_up);
				
				if (to_up > 1f) to_up = 1f;
			}
		}
	}
	
	
	internal float GetToLeft()
	{
		// Scales the step so the steering input stays within ±0.05.
		return to_left * to_left_mul;
	}
}
