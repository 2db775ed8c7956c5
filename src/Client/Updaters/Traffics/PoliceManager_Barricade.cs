/*
 * Builds police roadblocks ahead of the player's moving car and removes them once the player is
 * far away. Every two seconds Update first clears distant barricades. It then builds a new one if
 * PoliceManager allows it, the player drives a car faster than 10 and a suitable spot is found,
 * and after building it clears the permission. The spot is searched along co-directional road
 * blocks for a point between minDist and maxDist from the player, and its width is measured
 * against the block's stena_right edge. Building places rows of barriers and cones, police cars
 * with one guard each, and a minimap icon whose position later decides removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

///Создаёт завалы на дорогах
///

public class RoadBarricade
{
	/// <summary>
	/// Middle of the road at the barricade spot; car positions start half a RoadWidth to one side
	/// of it.
	/// </summary>
	internal Vector3 Center;
	internal Vector3 RoadDir;
	internal Quaternion RoadRot;
	/// <summary>
	/// Full measured width, later clamped to 0..20 and scaled by 0.9.
	/// </summary>
	internal float RoadWidth;
	internal FreeSpaceBetweenCar Space;
}

public class PoliceRoadBarricade : MonoBehaviour
{
	/// <summary>
	/// Allowed distance window from the player to the barricade point along the road.
	/// </summary>
	public float minDist;
	public float maxDist;
	public bool needDebug;
	/// <summary>
	/// Center of the last barricade built; a new search fails when the nearest block's center is
	/// within 150 units of it.
	/// </summary>
	public Vector3? prevPosBarricade = null;
	/// <summary>
	/// Minimap icon holders; the player's distance to them decides when all barricade objects are
	/// removed.
	/// </summary>
	public List<GameObject> barricadePoints = new List<GameObject>();
	public FreeSpaceBetweenCar debugFreeSpace;
	public GameObject roadBarrage;
	public GameObject cone;
	public AnimationCurve spawnTimeByStarsCurve;

	private List<GameObject> barricadeObjects = new List<GameObject>();
	/// <summary>
	/// Width each police car takes across the road. Together with the width clamp, it caps a
	/// barricade at three cars: 18 / 4.75 floors to 3.
	/// </summary>
	private float _averSizeCar = 4.75f;
	private float _spaceBetweenCars = 5f;
	private SpawnInfo _spawnInfo;
	private SpawnHelper _spawnHelper;
	
	public static PoliceRoadBarricade me;
	private float _lastTimeTrySpawnBarricade;
	private RoadBarricade _roadBarricade;

	private void Awake()
	{
		_spawnHelper = new SpawnHelper();
		me = this;
		// The inspector value is overridden here, so debug drawing has to be switched on at
		// runtime.
		needDebug = false;
	}

	private AI_TrassaBlock _debugBlock;
	private AI_TrassaBlock _debugBlock2;
	private AI_TrassaBlock _debugBlock3;
	
	private void Update()
	{
		if(NetManager.isSingleMode == false)
			return;

		if(needDebug)
		{
			_debugBlock?.DrawDebug(Color.magenta);
			_debugBlock2?.DrawDebug(Color.red); 
			_debugBlock3?.DrawDebug(Color.green);
		}

		//Обработка баррикад
		_lastTimeTrySpawnBarricade += Time.deltaTime;
		if(_lastTimeTrySpawnBarricade > 2)
		{
			_lastTimeTrySpawnBarricade = 0;
			
			// Cleanup runs every two seconds even when no new barricade is allowed.
			CheckBarricadeObjectsToRemove();

			if(PoliceManager.me.CanSpawnBarricade == false)
				return;
					
			InputControl cInputControl = InputControl.firstUser;
			if(cInputControl == null)
				return;
					
			CarControl cCar = cInputControl.currentOrParent as CarControl;

			if(cCar == null)
				return;

			if(Mathf.Abs(cCar.body_linear.magnitude) < 10)
				return;

			_roadBarricade = GetRoadBarricade(cCar.body_pos, cCar.body_dir);
			if(_roadBarricade == null)
				return;

			CreateBarricade(_roadBarricade);

			// Consumes the permission, so PoliceManager's barricade timer starts counting again.
			PoliceManager.me.CanSpawnBarricade = false;
		}


	}

	private void CheckBarricadeObjectsToRemove()
	{
		if(barricadeObjects == null || barricadeObjects.Count < 1)
			return;
			
		Control user = InputControl.firstUser.currentOrParent;
		
		if(user == null)
			return;

		foreach(var bp in barricadePoints)
		{
			// If the player is within 1.5 times the police car spawn minimum distance of any icon,
			// nothing is removed in this pass.
			if((bp.transform.position - user.body_pos).magnitude < TrafficSpawner.GetMinDist(ControlArray.Type.PoliceCar) * 1.5f)
				return;

			// The first far icon removes every barricade object, returning traffic items to the
			// cache and destroying the rest; later icons only destroy themselves.
			for(int i = 0; i < barricadeObjects.Count; i++)
			{
				if(barricadeObjects[i])
				{
					TrafficItem t = barricadeObjects[i].GetComponent<TrafficItem>();
					
					if(t)
						t.MoveToCache();
					else
						Destroy(barricadeObjects[i].gameObject);
				}
				
			}

			barricadeObjects.Clear();
			Destroy(bp);
		}

		barricadePoints.Clear();
	}
	
	private void CreateBarricade(RoadBarricade barricade)
	{
		// Chooses a random gap layout, replacing any Space already set on the barricade.
		FreeSpaceBetweenCar freeSpace = (FreeSpaceBetweenCar) mRandom.Range(0, 3);

		barricade.Space = freeSpace;

		if(needDebug)
		{
			Debug.LogError("Ширина баррикады: " + barricade.RoadWidth);
			Debug.LogError("Свободное место: " + barricade.Space);
		}

		InternalCreateBarricade(barricade);
	}

	private Vector3? GetTruePosition(Vector3 startPos, float height)
	{
		RaycastHit hit;
		// Casts from 100 units above over 200 units, so ground up to 100 above or below is found.
		// The hit is then lifted by height / 1.9, just over half the object's height.
		if(Physics.Raycast(startPos + Vector3.up * 100, Vector3.down, out hit, 200))
			return hit.point + Vector3.up * height / 1.9f;

		return null;
	}

	private void InternalCreateBarricade(RoadBarricade barricade)
	{
		// Recorded before building so that the next search keeps 150 units away.
		prevPosBarricade = barricade.Center;

		barricade.RoadWidth = Mathf.Clamp(barricade.RoadWidth, 0f, 20f);
		barricade.RoadWidth *= .9f;
		_spawnInfo = GetSpawnInfoByBarricade(barricade);

		CreateSomeObstaclesNearBarricade(_spawnInfo, barricade);

		// Example: a measured width of 14 becomes 12.6, which fits floor(12.6 / 4.75) = 2 cars.
		int carCount = (int)Mathf.Floor(barricade.RoadWidth / _averSizeCar);
		float offset = 0;

		// Offsets walk from the road edge. The default layout puts the first car at 2.375 and the
		// next at 7.375; before starts the first car at 5.5; between puts 8 instead of 5 between
		// the first two cars.
		for(int i = 0; i < carCount; i++)
		{
			if(barricade.Space == FreeSpaceBetweenCar.before && i == 0)
			{
				offset += 5.5f;
			}
			else if(barricade.Space == FreeSpaceBetweenCar.between && i == 1)
			{
				offset += 8f;
			}
			else if(i != 0)
			{
				offset += _spaceBetweenCars;
			}
			else
			{
				offset += (_averSizeCar / 2f);
			}

			SpawnInfo currentSpawnInfo = GetSpawnInfoByBarricade(barricade, offset);

			if(needDebug && i == 0)
				StartCoroutine(DrawRay(currentSpawnInfo.position, Vector3.up * 5));

			// Each car gets a random half-turn and its own guard.
			CreateEmptyPoliceCar(currentSpawnInfo, mRandom.RangeBool());
			CreateGuardPoliceman(currentSpawnInfo, barricade);
		}

		CreateMiniMapBarricadeIcon(barricade);
	}


	private SpawnInfo GetSpawnInfoByBarricade(RoadBarricade barricade, float offset = 0)
	{
		// Starts at the edge half a RoadWidth to the road's right of Center and moves offset units
		// toward its left; the rotation faces across the road.
		Vector3 pos = barricade.Center + (barricade.RoadRot * Quaternion.Euler(0, 90f, 0) * Vector3.forward).normalized * barricade.RoadWidth / 2 + barricade.RoadRot * Quaternion.Euler(0, -90f, 0) * Vector3.forward * offset;
		return new SpawnInfo()
		{
			position = pos,
			rotation = barricade.RoadRot * Quaternion.Euler(0, -90f, 0)
		};
	}

	private void CreateMiniMapBarricadeIcon(RoadBarricade barricade)
	{
		if(barricade == null)
			return;

		// The icon holder stays in barricadePoints until cleanup destroys it.
		GameObject iconHolder = Instantiate(new GameObject(), barricade.Center, Quaternion.identity);
		iconHolder.AddComponent<MiniMap_Icon>().spriteTexture = PoliceManager.me?.policeBarricadeIcon;
		barricadePoints.Add(iconHolder);
	}

	private void CreateSomeObstaclesNearBarricade(SpawnInfo info, RoadBarricade barricade)
	{
		if(info == null)
			return;

		// Rows cover 80% of the already scaled width.
		float roadWidthTwo = barricade.RoadWidth * 0.8f;

		// AngleAxis(180) applied after RoadRot reverses the road's forward, so sibling sits 8
		// units against the road direction and the back row lands 8 units along it. The cones
		// repeat this at 3 units, and every row runs from the car edge toward the road's left.
		SpawnInfo sibling = new SpawnInfo()
		{
			position = info.position + Quaternion.AngleAxis(180, Vector3.up) * barricade.RoadRot * Vector3.forward * 8,
			rotation = Quaternion.AngleAxis(180, Vector3.up) * barricade.RoadRot
		};

		CreateOneRowObstacle(roadBarrage, roadWidthTwo, sibling.position, Quaternion.AngleAxis(-90, Vector3.up) * barricade.RoadDir, sibling.rotation, .4f);
		
		CreateOneRowObstacle(roadBarrage, roadWidthTwo, info.position + Quaternion.AngleAxis(180, Vector3.up) * barricade.RoadRot * Vector3.back * 8, Quaternion.AngleAxis(-90, Vector3.up) * barricade.RoadDir, sibling.rotation, .4f);

		CreateOneRowObstacle(cone, roadWidthTwo, info.position + Quaternion.AngleAxis(180, Vector3.up) * barricade.RoadRot * Vector3.forward * 3, Quaternion.AngleAxis(-90, Vector3.up) * barricade.RoadDir, sibling.rotation, .15f);
		
		CreateOneRowObstacle(cone, roadWidthTwo, info.position + Quaternion.AngleAxis(180, Vector3.up) * barricade.RoadRot * Vector3.back * 3, Quaternion.AngleAxis(-90, Vector3.up) * barricade.RoadDir, sibling.rotation, .15f);
	}

	private void CreateOneRowObstacle(GameObject obs, float roadWidth, Vector3 startPos, Vector3 dir, Quaternion rotation, float density)
	{
		density = Mathf.Clamp01(density);

		// The sizes stay -1 when no box or capsule collider is found, which logs an error and
		// places nothing.
		float size_x = -1;
		float size_y = -1; 
		
		BoxCollider boxCol = obs.transform.GetComponent<BoxCollider>();

		if(needDebug)
			StartCoroutine(DrawRay(startPos, Vector3.up * 5));
		
		if(boxCol)
		{
			Vector3 size = boxCol.size;
			size_x = size.x;
			size_y = size.y;
		}

		if(size_x < 0)
		{
			CapsuleCollider capsCol = obs.transform.GetComponent<CapsuleCollider>();
			if(capsCol)
			{
				size_x = capsCol.radius;
				size_y = capsCol.height;
			}
		}
		
		if(size_x < 0 || size_y < 0)
		{
			Debug.LogError("Не нашел коллайдер у объекта");
			return;
		}

		int count;
		// Example: a 10-unit row of barriers 2 units wide at density 0.4 gives (int)(5 × 0.4) = 2
		// objects.
		if(Math.Abs(density) > .01f)
			count = (int)((int)(roadWidth / size_x) * density);
		else
			count = 0;

		// A single object goes to the middle of the row at startPos height, without snapping to
		// the ground.
		if(count == 1)
		{
			barricadeObjects.Add(Instantiate(obs, startPos + dir * roadWidth / 2, rotation));
			return;
		}
		
		// For a count of 0 the step is negative, but the loop does not run.
		float step = roadWidth / (count - 1);

		// The first object sits one size_x in from startPos; the rest follow at roadWidth / (count
		// - 1) spacing.
		Vector3 local_pos = startPos + dir * size_x;

		for(int i = 0; i < count; i++)
		{
			Vector3? posY = GetTruePosition(local_pos, size_y);

			// A position with no ground below it is skipped.
			if(posY == null)
				continue;

			GameObject tempGo = Instantiate(obs, posY.Value, rotation);
			barricadeObjects.Add(tempGo);
			local_pos += dir * step;
		}
	}

	private RoadBarricade GetRoadBarricade(Vector3 playerPos, Vector3 playerDir)
	{
		_debugBlock = null;
		_debugBlock2 = null;
		_debugBlock3 = null;

		//Найти ближайший славен для игрока
		var nearestBlock = _spawnHelper?.CalcNearestCodirBlock(playerPos, playerDir, isCodir: true);

		if(nearestBlock == null)
			return null;

		//Проверяем, чтобы баррикада не была слишком близко к прошлой метке.
		if(prevPosBarricade.HasValue && nearestBlock.GetDistToCenter(prevPosBarricade.Value) < 150)
			return null;

		var result = GetRoadBarricade(nearestBlock, playerPos);

		if(result == null)
		{
			if(needDebug)
				Debug.LogError("Не нашел спавн для баррикады");

			return null;
		}

		return result;
	}

	private RoadBarricade GetRoadBarricade(AI_TrassaBlock startBlock, Vector3 userPos, int count = 0)
	{
		// Recursion stops after seven blocks.
		if(count > 6)
			return null;
		
		if(startBlock == null)
			return null;

		// A block whose exit is within minDist of the player is too close, so the search moves to
		// the block returned by GetCodirPrevOrNextBlock(false).
		if((startBlock.pos_out3 - userPos).magnitude < minDist)
		{
			return GetRoadBarricade(startBlock.GetCodirPrevOrNextBlock(false), userPos, count + 1);
		}

		//Условия проверки
		float dist1 = (userPos - startBlock.pos_in3).magnitude;
		float dist2 = (userPos - startBlock.pos_out3).magnitude;

		// A block is scanned if minDist lies between its entry and exit distances, or if both ends
		// are within maxDist; otherwise the search returns null instead of moving on.
		if((minDist >= dist1 && minDist <= dist2) || (maxDist >= dist1 && maxDist >= dist2))
		{
			//Ищем между минимальной и макс дистанцией
			for(float d = 0; d < startBlock.dist; d += 3)
			{
				// Steps 3 units at a time along the block; the first point inside the window is
				// used.
				float tempDist = (startBlock.pos_in3 + startBlock.dir3.normalized * d - userPos).magnitude;
				
				if(tempDist < minDist || tempDist > maxDist)
					continue;
				
				RoadBarricade result = new RoadBarricade();

				AI_TrassaBlock firstPoint = startBlock;

				// Switches to the neighbour returned for true when there is one. A missing
				// non-co-directional block, or a failed width measurement, moves the search to the
				// next block.
				AI_TrassaBlock temp = _spawnHelper.TryToFindNearLeftOrRightBlock(startBlock, true);
				if(temp != null)
					firstPoint = temp;

				_debugBlock2 = firstPoint;
				
				AI_TrassaBlock nonCodir = _spawnHelper.TryToFindNotCodirtBlock(firstPoint);
				
				if(nonCodir == null)
					return GetRoadBarricade(startBlock.GetCodirPrevOrNextBlock(false), userPos, count + 1);

				_debugBlock = nonCodir;

				// Center is the midpoint of the non-co-directional block's exit and firstPoint's
				// entry, then shifted d along firstPoint.
				result.Center = (nonCodir.pos_out3 + firstPoint.pos_in3) / 2;
				
				AI_TrassaBlock rightBlock = _spawnHelper.TryToFindNearLeftOrRightBlock(firstPoint, false);
				_debugBlock3 = rightBlock;
				result.Center += firstPoint.dir3.normalized * d;
				// Width is measured against the neighbour returned for false, falling back to
				// firstPoint.
				float width = CalculateBarricadeWidth(result.Center, rightBlock ?? firstPoint);
				
				if(width < 0)
					return GetRoadBarricade(startBlock.GetCodirPrevOrNextBlock(false), userPos, count + 1);
				
				result.RoadWidth = width;
				
				result.RoadDir = firstPoint.dir3;
				result.RoadRot = firstPoint.rot;
				
				return result;
			}
		}

		return null;
	}

	private float CalculateBarricadeWidth(Vector3 center, AI_TrassaBlock rightBlock)
	{
		// Ends any DrawRay coroutines, which would otherwise loop forever.
		StopAllCoroutines();
		
		Vector3 resultPoint;
		
		// A 100-unit segment in the XZ plane, turned 90 degrees from the block direction, is
		// crossed with a 100-unit segment running from the start of stena_right.
		Vector3 testDir = (Quaternion.AngleAxis(90, Vector3.up) * rightBlock.dir3).normalized;
		Vector2 resultLocalPoint = Vector2.one;
		Vector2 begin = center.xz();
		Vector2 end = (center + testDir * 100).xz();
		
		Vector2 begin1 = rightBlock.stena_right.a;

		if(needDebug)
			StartCoroutine(DrawRay(center, testDir * 100));
		
		if(needDebug)
			StartCoroutine(DrawRay(rightBlock.pos_in3, rightBlock.dir3 * 100));
		
		Vector2 end1 = rightBlock.stena_right.a + rightBlock.dir * 100;

		// If the segments do not cross, the edge segment is tried in the opposite direction. If
		// both fail, the result is -1, which makes the caller try the next block.
		if(!hVec2.AreSectionsCrossing(begin, end, begin1, end1, ref resultLocalPoint))
		{
			Debug.LogError("Пробую сменить направление на противоположенное");
			if(needDebug)
			{
				StopAllCoroutines();
				StartCoroutine(DrawRay(center, testDir * 100));
				StartCoroutine(DrawRay(rightBlock.stena_right.a.xYz(center.y), rightBlock.dir3 * 100));
			}

			end1 = (rightBlock.stena_right.a.xYz(center.y) + Quaternion.AngleAxis(180, Vector3.up) * rightBlock.dir3 * 100).xz();
			if(!hVec2.AreSectionsCrossing(begin, end, begin1, end1, ref resultLocalPoint))
				return -1;
			
			resultPoint = new Vector3(resultLocalPoint.x, center.y, resultLocalPoint.y);
			
			return (center - resultPoint).magnitude * 2;
		}

		if(needDebug)
		{
			StopAllCoroutines();
			StartCoroutine(DrawRay(center, testDir * 100));
			StartCoroutine(DrawRay(rightBlock.stena_right.a.xYz(center.y), rightBlock.dir3 * 100));
		}
		
		resultPoint = new Vector3(resultLocalPoint.x, center.y, resultLocalPoint.y);
		
		// Center is taken as mid-road, so the width is twice the distance to the crossing: a
		// crossing 6 units away gives 12.
		return (center - resultPoint).magnitude * 2;
	}

	/// <summary>
	/// Redraws the ray every frame until StopAllCoroutines ends it.
	/// </summary>
	private IEnumerator DrawRay(Vector3 center, Vector3 dir)
	{
		while(true)
		{
			Debug.DrawRay(center, dir, Color.cyan);
			yield return null;
		} 
	}
	
	private void OnDrawGizmos()
	{
		if(!needDebug)
			return;
			
		if(_roadBarricade == null)
			return;
			
		// Draws the last found barricade as a unit box turned across the road and stretched along
		// its local z to RoadWidth.
		var trs = Matrix4x4.TRS(_roadBarricade.Center, _roadBarricade.RoadRot * Quaternion.AngleAxis(-90, Vector3.up), new Vector3(1, 1, _roadBarricade.RoadWidth));
		var old = Gizmos.matrix;
		
		Gizmos.matrix *= trs;
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);

		Gizmos.matrix = old;
	}

	private void CreateEmptyPoliceCar(SpawnInfo info, bool needReverse = false)
	{
		if(info == null)
			return;

		// Copies the spawn point, turned 180 degrees about up when needReverse is set.
		SpawnInfo spawnInfo = new SpawnInfo()
		{
			position = info.position,
			rotation = needReverse ? Quaternion.AngleAxis(180, Vector3.up) * info.rotation : info.rotation,
			lastBack = info.lastBack
		};

		// The car item carries barricadeObjects as its listToAddItem, while the guard item carries
		// none.
		AI_TrafficCreator.Item carItem = new AI_TrafficCreator.Item()
		{
			TypeToSpawn = ControlArray.Type.PoliceCar,
			spawner = null,
			spawnInfo = spawnInfo,
			listToAddItem = barricadeObjects
		};

		AI_TrafficCreator.me.AddTrafficToCreate(carItem);
	}

	private void CreateGuardPoliceman(SpawnInfo info, RoadBarricade barricade)
	{
		if(info == null)
			return;
		
		// The guard stands 5 units against the road direction from its car, turned opposite to the
		// road, armed with an Uzi and starting in GuardBarricade state.
		SpawnInfo siblingSpawnInfo = new SpawnInfo()
		{
			position = info.position + Quaternion.AngleAxis(180, Vector3.up) * barricade.RoadRot * Vector3.forward * 5,
			rotation = Quaternion.AngleAxis(180, Vector3.up) * barricade.RoadRot,
			lastBack = info.lastBack
		};

		AI_TrafficCreator.Item guardPoliceman = new AI_TrafficCreator.Item()
		{
			TypeToSpawn = ControlArray.Type.Policeman,
			spawner = null,
			spawnInfo = siblingSpawnInfo,
			weapon = Weapone.Type.Player_Uzi,
			initialState = PoliceState.GuardBarricade
		};
		
		AI_TrafficCreator.me.AddTrafficToCreate(guardPoliceman);
	}

	private void OnInspectorGUI()
	{
		if(GUILayout.Button("Spawn Barricade"))
		{
			// Builds a barricade at once, skipping the two-second timer, the permission and the
			// speed and car checks; it does not clear CanSpawnBarricade.
			Control user = InputControl.firstUser.currentOrParent;
			_roadBarricade = GetRoadBarricade(user.body_pos, user.body_dir);

			if(_roadBarricade == null)
				return;

			_roadBarricade.Space = debugFreeSpace;

			CreateBarricade(_roadBarricade);
		}
	}
}
