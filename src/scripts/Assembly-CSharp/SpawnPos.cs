/*
 * Registers typed spawn markers placed in the scene and answers where players, network players and
 * respawns should appear. Every marker adds itself to the static instances list in Awake and
 * leaves it in OnDestroy, and all lookups scan that list in registration order. Player spawns
 * balance load with the per-marker useCount, hospital lookups pick the nearest Hospital marker,
 * and network spawns draw from the child transforms of one NetZone marker, switching zones over
 * time through InitSpawnZoneName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpawnPos : MonoBehaviour
{
	private void Awake()
	{
		if (this.type == global::SpawnPos.Type.Only_Player1)
		{
			// A player-home marker may carry a camera; it is shown only in a real game that was
			// not started with the server command-line argument.
			global::CamCurrent componentInChildren = base.transform.GetComponentInChildren<global::CamCurrent>(true);
			if (componentInChildren)
			{
				global::SpawnPos.camNearOfPlayerHome = componentInChildren;
				global::SpawnPos.camNearOfPlayerHome.gameObject.SetActive(global::Nuligine.RealGame && !global::NetManagerTools.isCommandLineArgHaveServerStr());
			}
		}
		global::SpawnPos.instances.Add(this);
		global::hCamera.InitStartPose();
	}

	private void OnDestroy()
	{
		global::SpawnPos.instances.Remove(this);
	}

	/// <summary>
	/// Returns the first NetPos in registration order, or logs and returns the origin when none
	/// exist.
	/// </summary>
	internal static Vector3 FirstNetPos()
	{
		int i = 0;
		int count = global::SpawnPos.instances.Count;
		while (i < count)
		{
			global::SpawnPos spawnPos = global::SpawnPos.instances[i];
			if (spawnPos.type == global::SpawnPos.Type.NetPos)
			{
				return spawnPos.transform.position;
			}
			i++;
		}
		global::UnityEngine.Debug.LogError("not found any NetPos in SpawnPos-es");
		return Vector3.zero;
	}

	/// <summary>
	/// Linear scan for the nearest Hospital; num2 of -1 means none found yet. Without any hospital
	/// the caller gets a transform at p itself.
	/// </summary>
	public static global::nNode.mTr NearHospital(Vector3 p)
	{
		float num = 0f;
		int num2 = -1;
		int i = 0;
		int count = global::SpawnPos.instances.Count;
		while (i < count)
		{
			if (global::SpawnPos.instances[i].type == global::SpawnPos.Type.Hospital)
			{
				Transform transform = global::SpawnPos.instances[i].transform;
				if (num2 == -1 || num > (transform.position - p).magnitude)
				{
					num2 = i;
					num = (transform.position - p).magnitude;
				}
			}
			i++;
		}
		if (num2 != -1)
		{
			return global::nHelp.GetGlobalTr(global::SpawnPos.instances[num2].transform);
		}
		global::UnityEngine.Debug.LogError("SpawnPos.NearHospital not found hospital, Instances.COunt: " + global::SpawnPos.instances.Count);
		return new global::nNode.mTr
		{
			pos = p
		};
	}

	public static void InitPos(global::Control creted, bool isFrist)
	{
		global::SpawnPos spawnPos = null;
		// The first player takes the Only_Player1 marker, or instances[0] of whatever type if
		// there is none.
		if (isFrist)
		{
			spawnPos = ((global::SpawnPos.instances.Count > 0) ? global::SpawnPos.instances[0] : null);
			int i = 0;
			int count = global::SpawnPos.instances.Count;
			while (i < count)
			{
				if (global::SpawnPos.instances[i].type == global::SpawnPos.Type.Only_Player1)
				{
					spawnPos = global::SpawnPos.instances[i];
					break;
				}
				i++;
			}
		}
		else
		{
			int num = global::SpawnPos.instances.Count;
			// Other players start the walk at a random index and visit every marker once, wrapping
			// to 0, keeping the least used non-Only_Player1 marker; with useCounts 2, 0, 1 the
			// middle marker wins, and on ties the first met in the walk stays.
			int num2 = global::UnityEngine.Random.Range(0, global::SpawnPos.instances.Count - 1);
			while (num > 0)
			{
				global::SpawnPos spawnPos2 = global::SpawnPos.instances[num2];
				if (spawnPos2.type != global::SpawnPos.Type.Only_Player1 && (spawnPos == null || spawnPos2.useCount < spawnPos.useCount))
				{
					spawnPos = spawnPos2;
				}
				num2++;
				if (num2 >= global::SpawnPos.instances.Count)
				{
					num2 = 0;
				}
				num--;
			}
		}
		if (spawnPos)
		{
			spawnPos.useCount++;
			// useCount is raised so the next player prefers a different marker; only position
			// changes, rotation stays body_rot.
			creted.SetPosAndRot(spawnPos.transform.position, creted.body_rot);
			global::UnityEngine.Debug.Log("SpawnPoses: " + spawnPos.transform.position);
			return;
		}
		global::UnityEngine.Debug.LogError("NotFound user spaw pos - Only_Player1");
	}

	/// <summary>
	/// Returns the origin until InitSpawnZoneName has filled spawnPoses.
	/// </summary>
	public static Vector3 GetSpawnPos()
	{
		if (global::SpawnPos.spawnPoses == null)
		{
			return Vector3.zero;
		}
		// Once more than 480000 units of nTime.GameThisFrame pass since the last switch, the next
		// NetZone is taken.
		if (global::nTime.GameThisFrame - global::SpawnPos.lastTimeUpSpawnZone > 480000f)
		{
			global::UnityEngine.Debug.Log("Switch spawn pos zone");
			global::SpawnPos.InitSpawnZoneName();
		}
		return global::SpawnPos.spawnPoses[Mathf.Clamp(global::mRandom.Range(0, global::SpawnPos.spawnPoses.Length), 0, global::SpawnPos.spawnPoses.Length - 1)];
	}

	public static void InitSpawnZoneName()
	{
		global::SpawnPos.lastTimeUpSpawnZone = global::nTime.GameThisFrame;
		int num = global::SpawnPos.instances.Count((global::SpawnPos t) => t.type == global::SpawnPos.Type.NetZone);
		// First call chooses the zone from the spawnZoneID argument, then the editor window value,
		// then at random, each clamped to the NetZone count.
		if (global::SpawnPos.curSpanwZoneIdx == -1)
		{
			global::ArgParcer.ArgValue argValue = global::ArgParcer.GetArgValue("spawnZoneID");
			if (argValue.isExists)
			{
				global::SpawnPos.curSpanwZoneIdx = Mathf.Clamp(global::nHelp.ToIntFafe(argValue.strValue, 0), 0, num - 1);
			}
			else
			{
				if (Application.isEditor && EditorHelpWindow.me)
				{
					global::SpawnPos.curSpanwZoneIdx = EditorHelpWindow.me.spawnZoneID;
				}
				if (global::SpawnPos.curSpanwZoneIdx == -1)
				{
					global::SpawnPos.curSpanwZoneIdx = Mathf.Clamp(global::mRandom.Range(0, num), 0, num - 1);
				}
			}
		}
		else
		{
			// Later calls cycle through zones: with three zones, index 2 wraps to 0.
			global::SpawnPos.curSpanwZoneIdx++;
			if (global::SpawnPos.curSpanwZoneIdx >= num)
			{
				global::SpawnPos.curSpanwZoneIdx = 0;
			}
		}
		int num2 = 0;
		int i = 0;
		int count = global::SpawnPos.instances.Count;
		// Finds the NetZone whose order among NetZones equals the chosen index and copies its
		// children's world positions.
		while (i < count)
		{
			global::SpawnPos spawnPos = global::SpawnPos.instances[i];
			if (spawnPos.type == global::SpawnPos.Type.NetZone)
			{
				if (num2 == global::SpawnPos.curSpanwZoneIdx)
				{
					global::SpawnPos.spawnPoses = new Vector3[spawnPos.transform.childCount];
					for (int j = 0; j < spawnPos.transform.childCount; j++)
					{
						global::SpawnPos.spawnPoses[j] = spawnPos.transform.GetChild(j).position;
					}
					return;
				}
				num2++;
			}
			i++;
		}
		global::UnityEngine.Debug.Log("some bug have in SpawnPos.InitSpawnZoneName");
	}

	internal static List<global::SpawnPos> instances = new List<global::SpawnPos>();

	internal static global::CamCurrent camNearOfPlayerHome;

	public global::SpawnPos.Type type;

	/// <summary>
	/// Times this marker was chosen by InitPos, used to spread players across markers.
	/// </summary>
	internal int useCount;

	private static Vector3[] spawnPoses;

	/// <summary>
	/// -1 means no zone chosen yet, which makes InitSpawnZoneName read the argument or pick at
	/// random.
	/// </summary>
	private static int curSpanwZoneIdx = -1;

	private static float lastTimeUpSpawnZone;

	public enum Type
	{
		Player_Any,
		Only_Player1,
		Hospital,
		NetPos,
		NetZone
	}
}
