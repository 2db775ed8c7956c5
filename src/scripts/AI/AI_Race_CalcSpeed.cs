/*
 * Converts the move-to helper's distance-to-max-speed into throttle (up), brake (val_break) and
 * hand-brake outputs, which AI_Race copies onto the bot's buttons. The driving values are
 * recomputed only once every six calls. Every 21 calls it also refreshes two things: a slow-down
 * factor for bots well ahead of the player, and add_fake_speed for bots well behind.
 */
using UnityEngine;

internal class AI_Race_CalcSpeed : MonoBehaviour
{
	internal bool is_hand_break;
	internal float up;
	internal float val_break;
	internal float add_fake_speed;
	internal bool azot;
	
	InputControl input;
	AI_Race_MoveTo move_to;
	
	/// <summary>
	/// Multiplier applied to the target speed; kept between min_val_wait and 1.
	/// </summary>
	float wait_car_by_dist = 1;
	float min_val_wait = 0.2f;
	bool need_player_wait = true;
	
	float mul_fake_speed = 0.5f;
	
	float speed_mul = 0.65f;
	
	float cur_speed, need_speed;
	int count_waite_fake_speed;
	int count_waite_logik;
	
	void Awake()
	{
		input = GetComponent<InputControl>();
		move_to = GetComponent<AI_Race_MoveTo>();
		
		// These start values make the fake-speed pass run on the first call and the driving pass
		// on the fourth.
		count_waite_fake_speed = 30;
		count_waite_logik = 2;
	}
	
	void OnDestroy()
	{
		if (move_to)
			Destroy(move_to);
		
		move_to = null;
		input = null;
	}
	
	internal void Update()
	{
		count_waite_logik++;
		
		var control = input.currentOrParent;
		
		if (count_waite_logik > 5)
		{
			count_waite_logik = 0;
			// cur_speed is the body's forward (local z) velocity; need_speed is overwritten two
			// lines later.
			need_speed = cur_speed = control.body_linear.z;
			
			var dist = GetDist ();
			
			need_speed = dist * speed_mul;
			
			if (need_player_wait)
			    need_speed *= wait_car_by_dist;
			
			need_speed *= move_to.car_detect.to_up;
			
			up = val_break = 0;
			
			// Example: cur 10, need 15 gives up 5, clamped to 1. Cur 11, need 10 gives brake 0.1,
			// raised to the 0.4 floor.
			if (cur_speed < need_speed) up = need_speed - cur_speed;
			
			if (cur_speed > need_speed)
			{
				val_break = (cur_speed - need_speed) * 0.1f;
				if (val_break < 0.4) val_break = 0.4f;
			}
			
			is_hand_break = false;
			
			// && binds tighter than ||: the hand brake engages for a tiny positive target speed,
			// or when the collision factor to_up is almost zero.
			if (need_speed > 0 && need_speed < 0.015f || move_to.car_detect.to_up < 0.05f)
			{
				up = 0;
				is_hand_break = true;
				
				if (val_break < 0.6) // make 0.6 to 0.4 if you want back to car(hand break)
				    val_break = 0;
			}
			
			// Decided before up is clamped, so it needs a raw throttle demand above 1 and more
			// than 50 units of clear road.
			azot = dist > 50 && up > 1;
			
			if (up > 1) up = 1;
			if (up < 0) up = 0;
			
			if (val_break > 1) val_break = 1;
			if (val_break < 0) val_break = 0;
			
			if (val_break > 0)
			{
				if (time_to_break == 0)
					time_to_break = nTime.Game;
				else if (nTime.Game - time_to_break < 300)
				    val_break = 0;		// не чаще чем 0.3 сек
			}
		}
		
		count_waite_fake_speed++;
		
		var racing = input.ai.GetAiRacing();
		
		if (count_waite_fake_speed > 20)
		{
			count_waite_fake_speed = 0;
			
			wait_car_by_dist = GetValueWaitCarByDist(racing, control);
			
			CaclFakeSpeed(racing);
		}
	}
	
	static bool isDrawItWarning;
	
	/// <summary>
	/// The distance may drop by at most 3 per call but may rise freely, e.g. last 40 and new 30
	/// gives 37.
	/// </summary>
	float GetDist()
	{
		var dist = move_to.dist_to_max_speed;
		
		if (dist < last_dist)
		{
			var spasibo = 3; // thanks
			if (last_dist - dist > spasibo)
				dist = last_dist - spasibo;
		}
		
		last_dist = dist;
		
		return dist;
	}
	
	/// <summary>
	/// Returns 1 if any user-controlled control is within 80 + 3 * bot_level. Otherwise the factor
	/// shrinks linearly with the bot's lead beyond that distance, down to min_val_wait at 300 more.
	/// Example: bot_level 1 gives dist 83; 150 beyond it gives db 0.5, returning 0.6.
	/// </summary>
	float GetValueWaitCarByDist(AI_Race racing, Control cur_control)
	{
		if (!isDrawItWarning)
		{
			isDrawItWarning = true;
			Debug.LogWarning ("imp it - GetValueWaitCarByDist");
		}
		
		var dist = 80 + racing.bot_level * 3;
		
		var pos = cur_control.body_pos;
		
		for (var i = 0; i < Control.controls.Count; i++)
		    if (Control.controls[i].isContainUser() && (pos - Control.controls[i].body_pos).magnitude < dist)
		    	return 1;
		
		if (Race.complite_player + dist < racing.complite)
		{
			var db = racing.complite - (Race.complite_player + dist);
			var db_r = 300;
			
			if (db > db_r) db = db_r;
			
			db = 1f - db / db_r;
			
			return min_val_wait + db * (1 - min_val_wait);
		}
		
		return 1;
	}
	
	float last_dist = 0f;
	float time_to_break = 0f;
	
	/// <summary>
	/// The gap allowed behind the player is 40 - 3.5 * bot_level. Example: bot_level 1 gives 36.5.
	/// Falling 150 further behind yields 150/300 * 0.5 = 0.25, capped at 0.5.
	/// </summary>
	void CaclFakeSpeed(AI_Race racing)
	{
		add_fake_speed = 0;
		
		var dist = 40 - racing.bot_level * 3.5f;
		
		if (Race.complite_player > racing.complite + dist && racing.can_auto_resp)
		{
			var dbs = Race.complite_player - (racing.complite + dist);
			var dbs_r = 300;
			
			if (dbs > dbs_r) dbs = dbs_r;
			add_fake_speed = (dbs / dbs_r) * mul_fake_speed;
		}
		
		racing.is_real_far = add_fake_speed > 0; // for fix locking laps
	}
}
