/*
 * Puts a car into a temporary respawn state and decides where it reappears. Awake moves the body
 * to the respawn layer, places the car on its AI racing line with a downward raycast (or else
 * clears its motion), and swaps mesh materials to `RespauMaterial`, keeping the originals. After
 * more than 2000 units of `GameThisFrame`, Update waits until no active Control intersects the
 * car, then restores the materials and removes the component; OnDestroy puts back the car layer
 * and clears `car.resp`. The static RespaumIfNeed teleports the car to the current spawn point of
 * a `RaceDirectionPoints` or `RaceTime` race, and falls back to adding this component when neither
 * race exists.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

// Respaum after Kill features
public class Race_CarRespaum : MonoBehaviour
{
    float time_respaum;
    CarControl car;
    /// <summary>
    /// Maps each swapped renderer to its original shared materials so Update can put them back.
    /// </summary>
    private Dictionary<MeshRenderer, Material[]> mats = new Dictionary<MeshRenderer, Material[]>();

    internal bool isTimeElapsedAndNeedDoResp()
    {
        return nTime.GameThisFrame - time_respaum > 2 * 1000;
    }

    /// <summary>
    /// The active mission decides when it exists; otherwise the current user's race instance
    /// decides, and the answer is false when there is none.
    /// </summary>
    internal static bool CanUseRespaum()
    {
        if (MissionBase.me)
        {
            return MissionBase.me.canShowRespaumBut();
        }
        else
        {
            return Net_BaseEvent.curUserInRaceInst && Net_BaseEvent.curUserInRaceInst.canShowRespaumBut();
        }
    }

    void Awake()
    {
        car = GetComponent<CarControl>();
        time_respaum = nTime.GameThisFrame;
        car.body.gameObject.layer = (int)(hPhysics.carRespaumLayer);

        StartRayCast();

        MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
        Material m_to = RaceSettings.me.RespauMaterial;
        for (int i = 0; i < meshes.Length; i++)
        {
            MeshRenderer curMeshRenderer = meshes[i];
            var meshFilter = curMeshRenderer.GetComponent<MeshFilter>();

            // Renderers without a mesh, and the mesh named "CarLightSphere", keep their own
            // materials.
            if (meshFilter != null && meshFilter.sharedMesh && meshFilter.sharedMesh.name != "CarLightSphere")
            {
                mats.Add(curMeshRenderer, curMeshRenderer.sharedMaterials);
                // The array has one copy of the respawn material per slot, so the number of
                // material slots stays the same.
                Material[] arr = new Material[curMeshRenderer.sharedMaterials.Length];

                for (int i2 = 0; i2 < arr.Length; i2++)
                {
                    arr[i2] = m_to;
                }

                curMeshRenderer.sharedMaterials = arr;
            }
        }
    }

    /// <summary>
    /// Restores the normal car layer and clears the back-reference on the car.
    /// </summary>
    void OnDestroy()
    {
        car.body.gameObject.layer = (int)hPhysics.carLayer;
        if (car != null)
        {
            car.resp = null;
        }
        car = null;

        mats.Clear();
    }

    void Update()
    {
        if (isTimeElapsedAndNeedDoResp())
        {
            // While the car overlaps another active control, restoring is put off and checked
            // again each frame. The car stays on the respawn layer until then.
            bool canResp = GetIntersectWithCars() == null;

            if (canResp)
            {
                for (int i = 0; i < mats.Count; i++)
                {
                    var itm = mats.ElementAt(i);
                    // Unity's bool test on the key skips renderers that were destroyed in the
                    // meantime.
                    if (itm.Key)
                    {
                        itm.Key.sharedMaterials = itm.Value;
                    }
                }

                Destroy(this);
            }
        }
    }

    /// <summary>
    /// Returns the first active Control that `car.Intersection` reports as overlapping, or null.
    /// </summary>
    internal Control GetIntersectWithCars()
    {
        for (int i = 0; i < Control.controls.Size(); i++)
        {
            Control cur = Control.controls[i];
            if (cur.isActiveAndEnabled)
                if (car.Intersection(cur))
        {
                    return cur;
                }
        }

        return null;
    }

    /// <summary>
    /// For an AI racer with a current track block, takes the point at its lap progress within the
    /// block. The point falls back to the block's midpoint if it lies farther from the entry than
    /// the block is long; for example, 25 from the entry on a 20-long block. The ray starts 1.5
    /// above that point and reaches 10 down. The car's up axis follows the hit normal and its
    /// forward axis follows the block direction, and it is lifted by `buttomY` and given local
    /// forward speed 8, or 0 once finished.
    /// </summary>
    void StartRayCast()
    {
        bool success = false;

        InputControl in_input = car.GetHandleInput();
        if (in_input && in_input.ai.isAiRacing())
        {
            AI in_ai = in_input.ai;
            AI_TrassaBlock block = in_ai.GetAiRacing().calc_move_to.block_on;

            if (block != null)
            {
                Vector3 movePoint;
                movePoint = block.GetPos3ByOffset(in_ai.GetAiRacing().complite_on_lap - block.wp_in_dist);

                Vector3 p1 = block.pos_in3;
                Vector3 p2 = block.pos_out3;

                if ((movePoint - p1).magnitude > (p1 - p2).magnitude)
                {
                    movePoint = nHelp.midPoint(p1, p2);
                }

                // The shift by `globalToLocalAdd` is applied before the raycast.
                movePoint += OffsetManager.globalToLocalAdd;

                Vector3 rayPos = movePoint + new Vector3(0, 1.5f, 0);
                RaycastHit hit = new RaycastHit();
                success = Physics.Raycast(new Ray(rayPos, Vector3.down), out hit, 10);

                if (success)
                {
                    Vector3 a = hit.normal.normalized;
                    Vector3 b = (p2 - p1).normalized;
                    Quaternion q = nQuat.FromAxes(Vector3.Cross(a, b), a, b);
                    
                    car.SetPosAndRot(hit.point + q * new Vector3(0, car.buttomY, 0), q);
                    nHelp.SetLocalVelocity(car.body, new Vector3(0, 0, (in_ai.GetAiRacing().is_finish) ? 0 : 8));
                }
            }
        }

        // Without a hit, or for non-AI cars, motion is cleared, rotation becomes identity and a
        // small upward velocity wakes the body.
        if (!success)
        {
            nHelp.ResetForces(car.body);
            car.body.rotation = Quaternion.identity;
            car.body.velocity = new Vector3(0, 0.1f, 0);
            car.WakeUpBody();
        }
    }

    /// <summary>
    /// True when more than 2000 has passed since `lastTimeRespaum`, which RespaumIfNeed sets only
    /// for the first user's car.
    /// </summary>
    internal static bool isCanRepaum
    {
        get { return nTime.GameThisFrame - lastTimeRespaum > 2000; }
    }

    static float lastTimeRespaum = 0;
    /// <summary>
    /// A networked car goes on only when it has authority and a ghost could be created for it.
    /// Direction-point races are tried first, then time races. Each helper returns true whenever
    /// its race exists, so the component path runs only without either race.
    /// </summary>
    public static void RespaumIfNeed(CarControl carControl)
    {
        if (carControl.net_control)
        {
            if (!carControl.net_control.hasAuthority) return;
            if (!NetControlGhost.CreateForThis(carControl)) return;
        }

        if (InputControl.firstUser && InputControl.firstUser.currentOrParent == carControl)
        {
            lastTimeRespaum = nTime.GameThisFrame;
        }

        if (RespaumForRadeDirectional(carControl)) return;
        if (RespaumByRaceTime(carControl)) return;

        if (carControl.CanResp())
            carControl.resp = carControl.gameObject.AddComponent<Race_CarRespaum>();
    }

    /// <summary>
    /// Uses the race's last spawn point, or a random start pose when none is set, then resets
    /// forces, aligns with 2.0 and wakes the body.
    /// </summary>
    static bool RespaumByRaceTime(CarControl carControl)
    {
        RaceTime race = MissionBase.me as RaceTime;
        if (!race) return false;

        RaceDirection pointByLap = race.lastSpawnPoint;

        Vector3 pos;
        Quaternion rot;

        if (pointByLap)
        {
            pos = pointByLap.transform.position;
            rot = pointByLap.transform.rotation;
        }
        else
        {
            var startPoint = race.GetComponent<StartPoses>().GetRandomPosRot();
            pos = startPoint.pos;
            rot = Quaternion.Euler(startPoint.rot);
        }

        carControl.ResetBodyForces();
        carControl.Align(pos, rot, 2.0f, true);
        carControl.WakeUpBody();

        return true;
    }

    /// <summary>
    /// Uses the last `RaceDirectionPoints` instance. The point's `spawnRot` is used when
    /// `useRespaum` is set. An online client without a point takes the ghost's held pose, and
    /// otherwise a random start pose is used.
    /// </summary>
    static bool RespaumForRadeDirectional(CarControl carControl)
    {
        RaceDirectionPoints race = nHelp.Last_NoAlloc(RaceDirectionPoints.instances);
        if (!race) return false;

        SwitchRespawnPointIfNeed(race);
        RaceSpawnPoint pointByLap = race.lastSpawnPoint;

        Vector3 pos;
        Quaternion rot;

        if (pointByLap)
        {
            pos = pointByLap.transform.position;
            rot = race.useRespaum ? pointByLap.spawnRot : pointByLap.transform.rotation;
        }
        else if (NetManager.isOnlineClient)
        {
            var ghost = Net_BaseEvent.curUserInRaceInst;
            pos = ghost.holdPosRot.pos;
            rot = ghost.holdPosRot.rot;
        }
        else
        {
            var startPoint = race.GetComponent<StartPoses>().GetRandomPosRot();
            pos = startPoint.pos;
            rot = Quaternion.Euler(startPoint.rot);
        }

        carControl.ResetBodyForces();
        carControl.Align(pos, rot, 2.0f, true);
        carControl.WakeUpBody();

        return true;
    }

    static float lastTimeRespawn = 0;
    /// <summary>
    /// Runs only in the editor or a debug build. Two calls less than 400 ms apart move
    /// `lastSpawnPoint` to the next child point, inactive ones included. Resetting the stored time
    /// to 0 keeps a third quick call from counting as another double tap.
    /// </summary>
    static void SwitchRespawnPointIfNeed(RaceDirectionPoints race)
    {
        if (!Application.isEditor && !Debug.isDebugBuild) return;

        RaceSpawnPoint[] points = race.GetComponentsInChildren<RaceSpawnPoint>(true);

        var wasDoubleTap = (nTime.Ms - lastTimeRespawn) < 400;
        lastTimeRespawn = nTime.Ms;

        if (wasDoubleTap)
        {
            lastTimeRespawn = 0;

            // Starting with `wasCurrent` true when no point is set picks the first point. With
            // points A, B, C and B current, the loop picks C; from C nothing changes.
            bool wasCurrent = !race.lastSpawnPoint;
            foreach (RaceSpawnPoint cur in points)
            {
                if (wasCurrent)
                {
                    race.lastSpawnPoint = cur;
                    break;
                }

                if (cur == race.lastSpawnPoint)
                {
                    wasCurrent = true;
                }
            }
        }

        if (race.lastSpawnPoint)
        {
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i] == race.lastSpawnPoint)
                {
                    GameUI.me.ShowPopup("restart index: " + (i + 1) + " / " + points.Length, 3f, true);
                    break;
                }
            }
        }

        Debug.Log("Respawn", race.lastSpawnPoint);
    }
}
