/*
 * Tracks the player's wanted level as 0 to 4 stars and drives the police response through a single
 * shared instance. Attacks near police add fractional points, and a full point becomes a star once
 * a curve-based wait has passed. The Stars setter resets that wait and the hide timers, and starts
 * or stops the pursuit of every registered AI_Police. In single mode, Update runs every frame. It
 * checks police distance to the target, removes all stars after the player stays hidden long
 * enough, fades the previous level later, and runs the barricade and radio timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Менеджер полиции
/// </summary>
public class PoliceManager : MonoBehaviour
{
	public static PoliceManager me;

	[Header("Police Properties")]
	public AnimationCurve carSpeedDriveBackCurve = AnimationCurve.Linear(0f, 1f, 1.5f, 0f);
	public AnimationCurve timeToGetNewStarCurve  = AnimationCurve.Linear(0f, 0.5f, MaxStars, 3f);
	public AnimationCurve hidePoliceCurve;
	public float addStarRatio = 1f;
	public float minDistToAddPolicePoints = 60f;

	private float _updateTimeMethodsSec = 0.25f;
	private float _startTimerPoliceRadio = 60f;

	public Sprite policemanIcon;
	public Sprite policeCarIcon;
	public Sprite policeBarricadeIcon;

	public string[] PoliceCarSkins;
	public string[] PolicemanSkins;

	public bool needOffsetShooting;
	public bool isAlwaysPoliceInCar;

	private Control _targetControl;
	private Transform targetTr;
	public Transform Target
	{
		get
		{
			return targetTr;
		}

		set
		{
			targetTr = value;
			// Caches the target's Control so that distance checks can use its body position and
			// detect its death; setting null clears it too.
			_targetControl = targetTr?.GetComponent<Control>();
		}
	}

	public bool CanSpawnBarricade
	{
		get { return canSpawnBarricade; }
		set { canSpawnBarricade = value; }
	}

	[Header("Star Properties")]
	[SerializeField]
	private int stars = 0;

	[SerializeField]
	private int lastStars;

	[SerializeField]
	private float pointsToAddStar;

	[SerializeField]
	private float pointsToSubStar;

	private float _lastUpdateTime;

	[SerializeField]
	private float secInHide2SubStar;

	[SerializeField]
	private float secInHide2SubFadeStars;

	[SerializeField]
	private float pointsToSubFadeStars;

	[SerializeField]
	private bool canAddNewStar;

	public const int MaxStars = 4;

	[SerializeField]
	private float _needWaitToAddStar;

	private float _lastTimePoliceRadio;

	[SerializeField]
	private float _lastTimeToAddNewStar;

	private float _lastTimeUpPoliceStatus;

	[SerializeField]
	private float _lastBarricadeTime;
	private float currentSpawnTimeBarricade;
	[SerializeField]
	private bool canSpawnBarricade;

	private bool _isAnyPoliceNearTarget;

	private TrafficSpawner _policeCarSpawner;
	private TrafficSpawner _policeHumanSpawner;

	public float PointsToSubStar
	{
		get
		{
			return pointsToSubStar;
		}

		set
		{
			pointsToSubStar = value;
		}
	}

	public float SecInHide2SubStar
	{
		get
		{
			return secInHide2SubStar;
		}
	}

	/// <summary>
	/// Police register and unregister themselves through AddPoliceToList and RemovePolice; every
	/// count, pursuit switch and distance check walks this list.
	/// </summary>
	private List<AI_Police> Polices = new List<AI_Police>();
	public int Stars
	{
		get
		{
			return stars;
		}
		set
		{
			// While a previous level is still fading, a jump to one star restores that level
			// instead. For example, with lastStars 3 and stars 0, Stars++ yields 3, not 1.
			if(lastStars != 0)
			{
				secInHide2SubFadeStars = timeToGetNewStarCurve.Evaluate(lastStars);
				if(value == 1 && lastStars != 0)
					value = lastStars;
			}

			// lastStars is overwritten only after the restore check above, so that check sees the
			// level from before this change.
			lastStars = stars;

			stars = Mathf.Clamp(value, 0, 4);

			canAddNewStar = false;
			// Each change restarts the wait before another star can be added, with its length
			// taken from the curve at the new level.
			_needWaitToAddStar = timeToGetNewStarCurve.Evaluate(stars); 
			_lastTimeToAddNewStar = 0;
			pointsToSubFadeStars = 0;
			// The time the player must hide before losing all stars depends on how many police
			// exist right now.
			secInHide2SubStar = hidePoliceCurve.Evaluate(Polices.Count);

			if(StarsManager.me && value != 0)
				StarsManager.me.OnChangeStars();

			// Pursuit starts at one star or on any rise from zero, so a restored multi-star level
			// also sends police after the player.
			if(stars == 1 || (stars > 0 && lastStars == 0))
				StartHuntingForUser();

			if(stars < 1)
			{
				// At zero stars, the first star can be added immediately without waiting.
				canAddNewStar = true;
				PointsToSubStar = 0;
				StopHaunting();
			}

			if(stars > 2 && PoliceRoadBarricade.me)
				currentSpawnTimeBarricade = PoliceRoadBarricade.me.spawnTimeByStarsCurve.Evaluate(stars);

		}
	}

	public int LastStars { get => lastStars;}

	private void Awake()
	{
		me = this;
	}

	private void Start()
	{
		Stars = 0;

		GetPolicemanSpawner();
		GetPoliceCarSpawner();
	}

	private void Update()
	{
		if(NetManager.isSingleMode == false)
			return;

		UpdatePoliceStatus();
		UpdateBarricadeTime();
		UpdatePoliceSounds();
		CheckAddingNewStar();
	}

	private void UpdatePoliceSounds()
	{
		if(Stars < 2)
			return;

		if(_lastTimePoliceRadio < 0.01f)
		{
			CachParticles.me.PlayAll(Vector3.zero, Quaternion.identity, TrafficSounds.me.RadioPoliceSounds.Choice());
			// The radio interval shrinks with the police count: 5 police give 60 - 5 = 55 seconds
			// until the next clip.
			_lastTimePoliceRadio = _startTimerPoliceRadio - Polices.Count;
		}

		_lastTimePoliceRadio -= Time.deltaTime;
	}

	private void CheckAddingNewStar()
	{
		// Applies points that reached 1 in AddPointsToStar while adding a star was still blocked.
		if(canAddNewStar && pointsToAddStar >= 1)
		{
			canAddNewStar = false;
			pointsToAddStar = 0;
			Stars++;
		}
	}

	private void UpdateBarricadeTime()
	{
		if(stars < 3)
			return;
		
		if(CanSpawnBarricade)
			return;
		
		_lastBarricadeTime += Time.deltaTime;

		// Once set, CanSpawnBarricade stays true and this timer stays paused until other code
		// clears it.
		if(_lastBarricadeTime > currentSpawnTimeBarricade)
		{
			_lastBarricadeTime = 0;
			CanSpawnBarricade = true;
		}
	}

	public TrafficSpawner GetPoliceCarSpawner()
	{
		if(_policeCarSpawner)
			return _policeCarSpawner;

		_policeCarSpawner = TrafficSpawner.GetByType(ControlArray.Type.PoliceCar);

		return _policeCarSpawner;
	}

	public TrafficSpawner GetPolicemanSpawner()
	{
		if(_policeHumanSpawner)
			return _policeHumanSpawner;

		_policeHumanSpawner = TrafficSpawner.GetByType(ControlArray.Type.Policeman);

		return _policeHumanSpawner;
	}

	///Количество ментов на данный момент
	public int GetCountPolices()
	{
		return Polices.Count;
	}

	///Количество ментов без машин
	public int GetCountPolicemen()
	{
		int result = 0;

		foreach(AI_Police m in Polices)
		{
			if(m.IsPoliceInCar() == false)
				result++;
		}

		return result;
	}

	///Количество ментов с машинами
	public int GetCountPolicesWithCar()
	{
		int result = 0;

		foreach(AI_Police m in Polices)
		{
			if(m.IsPoliceInCar())
				result++;
		}

		return result;
	}

	public void AddPointsToStar(float val = -1) //val = [0 ... 1]
	{
		// With the default addStarRatio of 1 at two stars, each attack adds 1/3, so three attacks
		// give the next star. A positive val overrides the ratio, and at zero stars one attack is
		// always enough.
		float ratio = 1f / (Stars + addStarRatio);

		if(val > 0)
			ratio = Mathf.Clamp01(val);

		if(Stars == 0)
			ratio = 1f;

		pointsToAddStar += ratio;

		if(pointsToAddStar >= 1)
		{
			// Points are kept when the wait has not passed, so CheckAddingNewStar can apply them
			// later.
			if(canAddNewStar == false)
				return;

			Stars++;
			pointsToAddStar = 0;
		}
	}

	private void UpdatePoliceStatus()
	{
		if(Stars == 0)
		{
			// After all stars are lost, the previous level stays restorable for
			// secInHide2SubFadeStars seconds, and then the star display is cleared.
			if(lastStars > 0)
			{
				pointsToSubFadeStars += Time.deltaTime;
				if(pointsToSubFadeStars > secInHide2SubFadeStars)
				{
					lastStars = 0;
					if(StarsManager.me)
					{
						pointsToSubFadeStars = 0;
						StarsManager.me.DisableAllStars();
					}
				}
			}
			
			return;
		}

		if(_lastTimeToAddNewStar > _needWaitToAddStar)
		{
			canAddNewStar = true;
		}
		else
		{
			_lastTimeToAddNewStar += Time.deltaTime;
		}

		// When the player dies, lastStars is zeroed as well to skip the restorable fade.
		// OnChangeStars is called directly because the setter skips it when the value is zero.
		if(_targetControl && _targetControl.isDead)
		{
			Stars = 0;
			lastStars = 0;
			StarsManager.me.OnChangeStars();
			return;
		}

		// This hide timer runs every frame but uses the proximity flag from the last throttled
		// check below.
		if(!_isAnyPoliceNearTarget)
		{
			pointsToSubStar += Time.deltaTime;

			if(pointsToSubStar > secInHide2SubStar)
			{
				PointsToSubStar = 0;
				if(StarsManager.me)
				{
					StarsManager.me.FadeAllStars();
				}

				Stars = 0;
			}
		}

		// The distance scan runs only every _updateTimeMethodsSec (0.25 s by default).
		_lastTimeUpPoliceStatus += Time.deltaTime;
		if(_lastTimeUpPoliceStatus < _updateTimeMethodsSec)
			return;

		_lastTimeUpPoliceStatus = 0f;

		foreach(var t in Polices)
		{
			if(!Target)
				return;

			Vector3 userPos = Target.position;
			if(_targetControl)
				userPos = _targetControl.body_pos;

			float distToPoliceman = nHelp.fast_length(userPos - t.BodyPos);

			var spw = t.IsPoliceInCar() ? GetPoliceCarSpawner() : GetPolicemanSpawner();
			if(spw == null)
				return;

			// A police unit counts as near when it is closer than 70% of its spawner's MinDist.
			// For example, a MinDist of 100 gives a radius of 70.
			if(distToPoliceman < spw.MinDist * .7f)
			{
				if(pointsToSubStar > 0)
					StarsManager.me.DisableBlinkingStar();

				PointsToSubStar = 0;

				_isAnyPoliceNearTarget = true;
				return;
			}
		}

		// Reached only when the scan finishes with no police near the target.
		_isAnyPoliceNearTarget = false;
	}

	public void AddPoliceToList(AI_Police police)
	{
		Polices.Add(police);
	}

	private void StartHuntingForUser()
	{
		if(InputControl.firstUser == null || InputControl.firstUser.currentOrParent == null)
			return;

		Target = InputControl.firstUser.currentPlayer.transform;

		StartHauntingForTarget(Target);
	}

	public void StopHaunting()
	{
		
		pointsToAddStar = 0;
		Target = null;
		foreach(AI_Police p in Polices)
			p.SwitchTrafficBehavior(true);
	}

	///Полиция в указанном состоянии?
	public bool CheckStateInPolices(PoliceState state)
	{
		foreach(AI_Police p in Polices)
		{
			if(p.CurrentState == state)
				return true;
		}

		return false;
	}

	private void StartHauntingForTarget(Transform target)
	{
		foreach(AI_Police p in Polices)
		{
			// Police are switched to pursuit only while the first user's current player has live
			// above zero.
			if(InputControl.firstUser?.currentPlayer?.live > 0)
				p.SwitchTrafficBehavior(false, target);
		}
	}

	public void RemovePolice(AI_Police police)
	{
		if(Polices.Contains(police))
		{
			Polices.Remove(police);
		}
	}

	public void TrafficAttacked(Vector3 point, float addPointsToStar = -1)
	{
		foreach(var t in Polices)
		{
			// Adds points at most once per attack, and only if some police unit is within
			// minDistToAddPolicePoints of the point.
			if((t.BodyPos - point).magnitude <= minDistToAddPolicePoints)
			{
				AddPointsToStar(addPointsToStar);
				return;
			}
		}
	}

	private void OnInspectorGUI()
	{
		GUILayout.BeginHorizontal();

		if(GUILayout.Button("Добавить звезду"))
		{
			Stars++;
		}

		if(GUILayout.Button("Отнять звезду"))
		{
			// Lowering from zero stays at zero because the setter clamps the value.
			Stars--;
		}

		if(GUILayout.Button("Атаковать трафик"))
		{
			AddPointsToStar(.5f);
		}

		GUILayout.EndHorizontal();
	}
}
