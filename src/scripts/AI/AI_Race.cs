/*
 * Runs one racer's race state on the racer's object. Awake attaches the move-to, speed and fire-to
 * helpers, plus a minimap icon for non-user racers. Each Update finds the race-type track and
 * ticks the move-to and speed helpers. For AI racers it then copies their outputs onto input
 * buttons. For every racer it tracks lap progress, finishing and auto-respawn. cur_control is
 * filled at the start of Update and nulled at its end, so UpComplite and UpAutoResp rely on
 * running inside Update.
 */
using UnityEngine;

class AI_Race : MonoBehaviour
{
	InputControl input;
	
	[SerializeField]
	internal AI_Race_MoveTo calc_move_to;
	
	[SerializeField]
	AI_Race_CalcSpeed calc_speed;
	
	[SerializeField]
	internal AI_Race_FireTo fire_to;
	
	[SerializeField]
	internal AI_Trassa trassa;
	
	[SerializeField]
	internal bool is_finish;
	
	[SerializeField]
	internal int pos_index;
	
	/// <summary>
	/// Total race progress: the distance into the current lap plus all_dist for each completed lap.
	/// It is snapped to all_dist * lap_count once the racer finishes.
	/// </summary>
	[SerializeField]
	internal float complite;
	
	[SerializeField]
	internal float complite_on_lap;
	
	[SerializeField]
	float last_complite;
	
	[SerializeField]
	internal int lap_complite;
	
	[SerializeField]
	internal bool is_real_far;
	
	[SerializeField]
	internal float finish_time;
	
	/// <summary>
	/// Game time (ms) when a stall was first seen. Zero means no stall is being timed.
	/// </summary>
	float not_move_time;
	
	[SerializeField]
	float no_move_resp_alpha;
	
	[SerializeField]
	bool is_complite_1_3;
	
	[SerializeField]
	bool is_complite_2_3;
	
	[SerializeField]
	internal bool can_auto_resp;
	
	[SerializeField]
	float time_otstal;
	
	[SerializeField]
	internal bool is_wrong_way;
	
	[SerializeField]
	bool is_wait_player_he_dead;
	
	[SerializeField]
	internal bool is_bot_collision_with_some_car;
	
	[SerializeField]
	MiniMap_Icon icon;
	
	[SerializeField]
	Control cur_control;
	
	
	
	void Awake()
	{
		input = GetComponent<InputControl>();
		
		// The collision helper reads this. Values of 0.9 and above make it skip slowing down
		// behind a car.
		input.ai.angry_level = Random.Range(0.6f, 1f);
		
		calc_move_to = gameObject.AddComponent<AI_Race_MoveTo>();
		
		calc_speed = gameObject.AddComponent<AI_Race_CalcSpeed>();
		
		fire_to = gameObject.AddComponent<AI_Race_FireTo>();
		
		if (!input.isUser())
		{
			icon = gameObject.AddComponent<MiniMap_Icon>();
			icon.spriteTexture = RaceSettings.me.miniMapIcon;
			icon.posFromInput = input;
			icon.isNeedRotate = true;
		}
	}
	
	
	void OnDestroy()
	{
		cur_control = null;
		// Runs before the helper components are destroyed, while input is still reachable.
		RemoveWeapone(input.currentOrParent);
		
		Destroy (calc_move_to);
		Destroy (calc_speed);
		Destroy (fire_to);
		
		if (icon)
			Destroy (icon);
		
		calc_speed = null;
		calc_move_to = null;
		trassa = null;
		fire_to = null;
		icon = null;
	}
	
	/// <summary>
	/// Called with the previously controlled object. Weapons leave the old car first. A user gets
	/// weapon setups rebuilt only when the new control is a car and fire_to is enabled. A non-user
	/// on foot switches to human traffic AI if it now controls an active PlayerControl, and is
	/// otherwise deinitialised.
	/// </summary>
	internal void CurrentChanged(Control wasControl)
	{
		RemoveWeapone(wasControl);
		
		bool curCar = (input.currentOrParent as CarControl) != null;
		
		if (input.isUser())
		{
			if (curCar && fire_to.enabled)
				foreach (WeaponeSetup weapone in input.currentOrParent.GetComponentsInChildren<WeaponeSetup>())
					weapone.Create();
			
			return;
		}
		
		if (!curCar && gameObject.activeInHierarchy)
		{
			if ((input.currentOrParent as PlayerControl) && input.currentOrParent.gameObject.activeSelf)
			{
				input.ai.InitAiHumanTraffic();
				
				return;
			}
			
			input.ai.DeInitAll();
		}
	}
	
	void RemoveWeapone(Control wasControl)
	{
		if (!wasControl || !(wasControl is CarControl))
			return;
		
		var weapones = wasControl.weapones;
		
		// DestroyAfterRace may remove entries from the list. When the count changes, i becomes -1
		// and the loop's i++ restarts it at 0, so no element is skipped.
		for (var i = 0; i < weapones.Count; i++)
		{
			var countWas = weapones.Count;
			weapones[i].DestroyAfterRace();
			
			if (countWas != weapones.Count)	i = -1;
		}
	}
	
	internal void FixedUpdate()
	{
		if (input.type == InputControl.Type.Ai)
		{
			// The move-to target is a 2D point on the XZ plane: its y becomes world z, with height
			// 0.
			var move_to = new Vector3(calc_move_to.move_to.x, 0, calc_move_to.move_to.y);
			
			input.buts.SetMoveToPoint(true, move_to, 0);
			
		}
		else input.buts.SetMoveToPoint(false, Vector3.zero, 0);
	}
	
	internal void Update()
	{
		var race = Race.cur;
		
		// If several tracks have type Race, the last one in the list is kept.
		if (!trassa && race)
			for (var i = 0; i < race.trasses.Count; i++)
			{
				var _trassa = race.trasses[i];
				if (_trassa.type == AI_Trassa.Type.Race) trassa = _trassa;
			}
		
		cur_control = input.currentOrParent;
		
		if (is_finish || input.current == null || race == null)
			return;
		
		calc_move_to.Update();
		calc_speed.Update();
		
		bool is_ai_racing = input.type == InputControl.Type.Ai;
		
		if (is_ai_racing)
			UpAiImput();
		else if (input.isUser())
			CheckOutOfRace();
		
		UpAutoResp();
		UpComplite ();
		
		if (is_finish)
			complite = (trassa.all_dist * trassa.lap_count);
		
		UpLongDistToPlayer();
		
		// Recomputed every frame: true if this racer's bbox overlaps any other active control.
		if (is_ai_racing)
		{
			is_bot_collision_with_some_car = false;
			
			for (var i = 0; i < Control.controls.Count; i++)
			{
				var control = Control.controls[i];
				
				if (control.isActiveAndEnabled && control != input.current && control.bbox.Intersection(input.current.bbox))
				{
					is_bot_collision_with_some_car = true;
					break;
				}
			}
		}
		
		cur_control = null; // no memory leak
	}
	
	void CheckOutOfRace()
	{
		if (!GameUI.me.race)
			return;
		
		if (calc_move_to.out_block_time > 0f)
		{
			// out_block_time is game time in ms. After 5 s off the track, the UI shows the seconds
			// past those 5, e.g. 7.4 s off shows 2.
			float val = (nTime.Game - calc_move_to.out_block_time) / 1000f;
			
			if (val > 5f)
			{
				GameUI.me.race.outOfRaceTime = (int) (val - 5f);
			}
		}
		else GameUI.me.race.outOfRaceTime = 0;
	}
	
	void UpAiImput()
	{
		// Both car and on-foot buttons receive the same values, so the bot works whichever it
		// controls. After finishing, throttle is zeroed and the hand brake is held.
		input.buts.SetValExternal(InputBut.But.Car_Gaz, is_finish ? 0 : calc_speed.up);
		input.buts.SetValExternal(InputBut.But.Car_Tormoz, calc_speed.val_break);
		
		input.buts.SetValExternal(InputBut.But.Human_Up, is_finish ? 0 : calc_speed.up);
		input.buts.SetValExternal(InputBut.But.Human_Down, calc_speed.val_break);
		
		input.buts.SetValExternal(InputBut.But.Human_Left, calc_move_to.car_detect.GetToLeft());
		
		input.buts.SetValExternal(InputBut.But.Car_HandBreak, (is_finish || calc_speed.is_hand_break) ? 1 : 0);
		
		UpCarInCar();
	}
	
	void UpLongDistToPlayer()
	{
	}
	
	void UpCarInCar()
	{
	}
	
	
	void UpComplite ()
	{
		var block = calc_move_to.block_on;
		if (block == null)
			return;
		
		var dist_full = trassa.all_dist;
		
		var cur_color = complite; // progress of race full
		
		// Lap distance is the block's start distance along the track plus the distance travelled
		// inside the block.
		var dist1 = block.wp_in_dist + block.DistToIn(nHelp.xz(cur_control.body_pos)); // progress of race on current lap
		var dist2 = dist1 + dist_full * lap_complite;
		
		// if not tunel
		if (Mathf.Abs(dist2 - cur_color) < 150)
		{
			complite_on_lap = dist1;
			complite = dist2;
		}
		
		if (input.isUser())
		{
			if (complite > Race.complite_player && can_auto_resp)
			{
				Race.complite_player = complite;
				Race.complite_player_CurLap = complite_on_lap;
			}
		}
		
		// A lap counts only after passing through 30–60% of the lap and then beyond 60%. A circuit
		// lap ends when lap distance falls back under 30%; a sprint ends when progress reaches
		// all_dist - 5. With all_dist 1000, the flags set between 300 and 600, then above 600.
		var one_3 = dist_full * 0.3f;
		var two_3 = dist_full * 0.6f;
		
		if (!is_complite_1_3 && complite_on_lap > one_3 && complite_on_lap < two_3)
			is_complite_1_3 = true;
		
		if (!is_complite_2_3 && is_complite_1_3 && complite_on_lap > two_3)
		{
			is_complite_2_3 = true;
		}
		
		if (is_complite_2_3)
		{
			if (trassa.isSprint() ? complite >= dist_full - 5 : dist1 < one_3)
			{
				CompliteLap ();
				// Recomputes with the incremented lap. Example: complite 1990, dist1 10. Before
				// the increment dist2 = 1010 is rejected by the 150 rule; after it, 2010 is
				// accepted. The flags are reset, so the recursive call cannot complete another
				// lap.
				UpComplite ();
			}
		}
		
		// Auto-respawn is allowed only once progress passes 5 units and the racer has not
		// finished.
		if (!can_auto_resp && complite > 5 && !is_finish)
			can_auto_resp = true;
		
		if (is_finish)
		{
			if (input.isUser())
				complite = Race.complite_player = (dist_full * lap_complite);
			
			complite_on_lap = 0;
		}
	}
	
	void CompliteLap()
	{
		lap_complite++;
		is_complite_1_3 = false;
		is_complite_2_3 = false;
		
		// On the final lap, a user tells the race it finished, with a win flag when pos_index is
		// 0. Otherwise a user's UI gets the 1-based number of the next lap.
		if (lap_complite == trassa.lap_count)
		{
			if (GameUI.me.race && Race.cur && input.isUser())
				Race.cur.Finish(input, pos_index == 0);
			
			is_finish = true;
			finish_time = nTime.Game - Race.time_start_race;
			can_auto_resp = false;
		}
		else if (input.isUser())
		{
			if (GameUI.me.race)
				GameUI.me.race.SetLaps(lap_complite + 1, trassa.lap_count);
			
			if (Race.cur.maxUserLapCount < lap_complite)
				Race.cur.UseLapCountPlusOne();
		}
	}
	
	/// <summary>
	/// A stall is a change in progress under 0.5/360 between calls. After 2.5 s of continuous stall
	/// the car respawns, e.g. a stall starting at 1000 ms triggers at 3500 ms. A car off the track
	/// blocks for over 3 s also respawns.
	/// </summary>
	void UpAutoResp()
	{
		if (input.isUser()) return;
		if (!can_auto_resp) return;
		
		if (Race.time_start_race <= 0) return;
		
		var c = cur_control as CarControl;
		if (!c) return;
		
		var dist = Mathf.Abs(last_complite - complite);
		var is_no_move = dist < 0.5f / 360;
		
		last_complite = complite;
		
		if (Mathf.Abs(not_move_time) < Mathf.Epsilon)
		{
			if (is_no_move)
			{
				not_move_time = nTime.GameThisFrame;
			}
		}
		else
		{
			if (is_no_move)
			{
				no_move_resp_alpha = (nTime.GameThisFrame - not_move_time) / 1000 / 2.5f;
				
				if (no_move_resp_alpha >= 1)
				{
					not_move_time = 0;
					c.Resp();
				}
			}
			else
			{
				not_move_time = no_move_resp_alpha = 0;
			}
		}
		
		if (calc_move_to.out_block_time > Mathf.Epsilon && nTime.GameThisFrame - calc_move_to.out_block_time > 1000 * 3)
		{
			calc_move_to.out_block_time = 0;
			not_move_time = 0;
			c.Resp();
		}
	}
	
	/// <summary>
	/// Comparator used for ordering. Finished racers come first, ordered by earlier finish_time.
	/// Unfinished racers follow, ordered by higher complite. It never returns 0; equal values
	/// return 1.
	/// </summary>
	public int SortForRace(AI_Race b)
	{
		AI_Race a = this;
		
		if (a.is_finish && b.is_finish)
		{
			if (a.finish_time < b.finish_time)
				return -1;
			
			return 1;
		}
		else if (a.is_finish || b.is_finish)
		{
			if (!a.is_finish)
				return 1; // by boolean to sort
			
			return -1;
		}
		
		if (a.complite > b.complite)
			return -1;
		
		return 1;
	}
	
	[SerializeField]
	internal float bot_level = 1;
}
