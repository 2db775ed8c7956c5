/*
 * Chooses a weapon target for the racer's current car. The search runs every fifth call, or at
 * once while the current target can be killed. Candidates are other racers under racing AI that
 * can be killed. Each is scored by distance through a cone and line-of-sight check, and the
 * nearest visible one is pushed into every weapon's to_fire. Awake disables the component, so it
 * runs only after something enables it. Scorers are cached per target in fire_to_map.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI_Race_FireTo : MonoBehaviour
{
	InputControl input;
	
	[SerializeField]
	int up_count;
	
	Vector2 cur_dir = Vector2.zero;
	Vector2 cur_pos = Vector2.zero;
	Vector3 cur_pos3 = Vector3.zero;
	
	[SerializeField]
	ListNotClear<Control> can_use = new ListNotClear<Control>();
	
	[SerializeField]
	internal Control to_fire;
	
	public class CarFireTo
	{
		private Control car;
		private float level;
		private float last_ray_cast_val;
		private Rigidbody ourBody;
		
		
		internal CarFireTo(Control set_car, Rigidbody setOurBody)
		{
			car = set_car;
			ourBody = setOurBody;
		}
		
		/// <summary>
		/// Returns 0 unless the target lies within about 72° ahead, between 2 and 100 units away,
		/// and a ray from 1.5 above our car hits the target's rigidbody. Otherwise it returns the
		/// distance, so a smaller positive value means a closer target.
		/// </summary>
		internal float GetLevel(Vector3 cur_pos3, Vector2 cur_pos, Vector2 cur_dir)
		{
			var car_pos = nHelp.xz(car.body_pos);
			var to_car = (car_pos - cur_pos).normalized;
			
			var dist = hVec2.FastLen(ref cur_pos, ref car_pos);
			
			if (nHelp.Dot (cur_dir, to_car) < 0.3f || dist < 2f || dist > 100)
				return 0;
			
			Ray ray = new Ray();
			RaycastHit hitInfo = new RaycastHit();
			
			ray.origin = cur_pos3;
			ray.direction = (car.body_pos - cur_pos3).normalized;
			
			hPhysics.RaycastNoTriggers(ray, ref hitInfo, (car.body_pos - cur_pos3).magnitude, ourBody);
			
			last_ray_cast_val = hitInfo.rigidbody == car.body ? 1 : 0;
			
			return (dist < 1f ? 1f : dist) * last_ray_cast_val;
		}
	}
	
	
	[SerializeField]
	public Dictionary<Control, CarFireTo> fire_to_map = new Dictionary<Control, CarFireTo>();
	
	
	void Awake()
	{
		input = GetComponent<InputControl>();
		enabled = false;
	}
	
	void OnDestroy()
	{
		input = null;
		fire_to_map.Clear();
		can_use.Clear();
	}
	
	void Update()
	{
		up_count++;
		
		if (to_fire && to_fire.GetCanKill())
			up_count += 100;
		
		var car = input.currentOrParent as CarControl;
		
		if (!car)
		{
			SetTo(null, car);
			return;
		}
		
		// Mines are excluded here.
		var can_fire = car.selectWeapone && car.selectWeapone.isUseble() && car.selectWeapone.type != Weapone.Type.CarMine;
		var race = Race.cur;
		
		if (!can_fire || !race)
		{
			SetTo (null, car);
			return;
		}
		
		if (up_count < 5)
			return;
		
		up_count = 0;
		
		var complite_player = Race.complite_player;
		var isToFire = false;
		// if AI - check need stop fire first place bot
		var isAi = input.type == InputControl.Type.Ai;
		
		can_use.Clear();
		
		for (var i = 0; i < race.racers.Count; i++)
		{
			InputControl iInput = race.racers[i];
			var iCar = iInput.currentOrParent;
			
			if (iInput != input && iInput.ai.isAiRacing())
				if (iCar.GetCanKill())
					if (!isAi || iInput.type != InputControl.Type.Ai || iInput.ai.GetAiRacing().complite + 10 >= complite_player)
					{
						can_use.Add(iCar);
						
						if (iCar == to_fire)
							isToFire = true;
					}
		}
		
		// While the current target stays valid, retargeting waits until every weapon's last shot
		// is at least 1000 ms old.
		if (isToFire)
		{
			for (var i = 0; i < car.weapones.Count; i++)
				if (nTime.GameThisFrame - car.weapones[i].last_time_shot < 1000)
					return;									// need fire one by one
		}
		
		cur_pos3 = car.body_pos + new Vector3(0, 1.5f, 0);
		cur_dir = nHelp.xz(car.body_dir);
		cur_pos = nHelp.xz(car.body_pos);
		
		var newBestLevel = 0f;
		Control newCarToFire = null;
		
		for (var i = 0; i < can_use.Count; i++)
		{
			Control can_use_car = can_use[i];
			CarFireTo fireTo;
			
			if (!fire_to_map.TryGetValue(can_use_car, out fireTo))
			{
				fireTo = new CarFireTo(can_use_car, car.body);
				fire_to_map.Add(can_use_car, fireTo);
			}
			
			var level = fireTo.GetLevel(cur_pos3, cur_pos, cur_dir);
			
			if (level > 0)
			{
				// Keeps the smallest positive level, i.e. the closest visible candidate.
				if (level < newBestLevel || newCarToFire == null)
				{
					newCarToFire = can_use_car;
					newBestLevel = level;
				}
			}
		}
		
		SetTo(newCarToFire, car);
	}
	
	/// <summary>
	/// Does nothing if unchanged. Without a car, only the field is cleared and no weapon is
	/// updated.
	/// </summary>
	void SetTo(Control newToFire, Control ourCar)
	{
		if (to_fire == newToFire)
			return;
		
		to_fire = newToFire;
		
		// prevent helicopter bug
		if (!ourCar)
			return;
		
		var weapones = ourCar.weapones;
		for (var i = 0; i < weapones.Count; i++)
			weapones[i].to_fire = to_fire;
	}
}
