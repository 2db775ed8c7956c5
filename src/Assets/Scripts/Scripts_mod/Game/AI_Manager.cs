/*
 * Holds three AI helpers: a manager that runs every AI, a movement system for one AI, and a fan of
 * 2D rays for picking a free direction. AI_Manager keeps static lists of AI_Core and
 * TrafficSpawner. It calls each AI's _Update, but only in single mode, and each AI's _FixedUpdate.
 * When debugging is on, it measures how long those loops take and shows the result in a box on
 * screen. AI_Movement_System moves a control only by setting its camera direction and move speed.
 * Its child NavMeshAgent is used just as a source of path corners from AI_NavMesh. AI_RayTrace
 * casts its rays against line segments in DoRay, and GetBestPoint then picks the longest free ray,
 * so DoRay must run first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OrbCreationExtensions;

public class AI_Manager : MonoBehaviour, OnGuiGlobal.IOnGuiNeed
{
    /// <summary>
    /// Set in Awake, so the most recently awakened manager is the one referenced.
    /// </summary>
    public static AI_Manager me;

    /// <summary>
    /// Shared by all instances; the Add methods skip entries already present.
    /// </summary>
    public static List<AI_Core> AIs = new List<AI_Core>();
    public static List<TrafficSpawner> AISpawners = new List<TrafficSpawner>();


    private List<float> vals = new List<float>();
    /// <summary>
    /// Holds the five largest Update costs of the current second. They are sorted ascending, so
    /// index 0 is always the smallest and is the one replaced.
    /// </summary>
    private float[] _lastMaxMSValues = new float[5];
    public bool trafficAlwaysAttackPlayer = false;
    public DebugState debugState;

    float lastMs = 0;
    float lastMsFxUp = 0;
    float timeDebug = 0;

    float EL_sec = 0;
    float EL_sec_FxUp = 0;
    int El_sec_count = 0;
    int El_sec_count_FxUp = 0;
    float last_time_up = 0;
    float last_time_up_FxUp = 0;

    float _totalMsPerSec;
    float _totalFixedMsPerSec;
    public GameObject traffic;

    void Awake()
    {
        me = this;
    }

    void Start()
    {
        OnGuiGlobal.items.Add(this);
    }

    public void AddAICoreToManager(AI_Core core)
    {
        if (!AIs.Contains(core))
            AIs.Add(core);
    }

    public void AddAISpawnerToManager(TrafficSpawner spawner)
    {
        if (!AISpawners.Contains(spawner))
            AISpawners.Add(spawner);
    }

    public void RemoveAIFromManager(AI_Core core)
    {
        if (core && AIs.Contains(core))
            AIs.Remove(core);
    }

    public void Update()
    {
        if (!NetManager.isSingleMode)
            return;

        // The time is taken before the AI loop, so ms_update measures only the ticking of the AIs.
        lastMs = nTime.Ms;

        foreach (AI_Core ai in AIs)
        {
            ai._Update();
        }

        if (debugState == DebugState.Off)
            return;

        float ms_update = nTime.Ms - lastMs;

        EL_sec += ms_update;

        // Example: [1,2,3,4,5] with a new cost of 2.5 replaces 1, and after sorting becomes
        // [2,2.5,3,4,5]; costs below index 0 are dropped.
        if (ms_update > _lastMaxMSValues[0])
            _lastMaxMSValues[0] = ms_update;

        Array.Sort(_lastMaxMSValues);
        El_sec_count += 1;

        // About once per second the mean cost per Update is stored and the window is cleared. For
        // example, 60 frames totalling 30 ms give 0.5.
        if (nTime.Ms - last_time_up > 1000)
        {
            last_time_up = nTime.Ms;
            _totalMsPerSec = EL_sec / El_sec_count;
            for (int i = 0; i < _lastMaxMSValues.Length; i++)
                _lastMaxMSValues[i] = 0;
            EL_sec = 0;
            El_sec_count = 0;
        }
    }

    /// <summary>
    /// Unlike Update, this loop has no single-mode check.
    /// </summary>
    private void FixedUpdate()
    {
        lastMsFxUp = nTime.Ms;

        foreach (AI_Core ai in AIs)
        {
            ai._FixedUpdate();
        }

        if (debugState == DebugState.Off)
            return;

        float ms_update = nTime.Ms - lastMsFxUp;

        EL_sec_FxUp += ms_update;
        El_sec_count_FxUp += 1;

        if (nTime.Ms - last_time_up_FxUp > 1000)
        {
            last_time_up_FxUp = nTime.Ms;
            _totalFixedMsPerSec = EL_sec_FxUp / El_sec_count_FxUp;
            EL_sec_FxUp = 0;
            El_sec_count_FxUp = 0;
        }
    }

    public void OnGUI_Manual()
    {
        StringBuilder builder = new StringBuilder();

        builder.Append("Count Updates: " + AIs.Count + "\n");
        // Police are subtracted from the AI count only when the wanted level is above one star.
        builder.Append("Count AIs: " + (AIs.Count - (PoliceManager.me.Stars > 1 ? PoliceManager.me.GetCountPolices() : 0)) + "\n");
        builder.Append("MS: " + (_totalMsPerSec + _totalFixedMsPerSec) + "\n");

        PoliceSpawner spawnerPolicemen = TrafficSpawner.GetByType(ControlArray.Type.Policeman) as PoliceSpawner;
        PoliceSpawner spawnerPoliceCar = TrafficSpawner.GetByType(ControlArray.Type.PoliceCar) as PoliceSpawner;

        if (spawnerPolicemen)
        {
            builder.Append("Policemen: " + PoliceManager.me.GetCountPolicemen() + "/" + spawnerPolicemen.useMaxCount + "\n");
            // Shows SpawnTime minus CurSpawnTime, rounded to two decimals.
            builder.Append("Next policeman: " + (spawnerPolicemen.SpawnTime - spawnerPolicemen.CurSpawnTime).Round(2) + "\n");
        }

        if (spawnerPoliceCar)
        {
            builder.Append("PoliceCars: " + PoliceManager.me.GetCountPolicesWithCar() + "/" + spawnerPoliceCar.useMaxCount + "\n");
            builder.Append("Next policeCar: " + (spawnerPoliceCar.SpawnTime - spawnerPoliceCar.CurSpawnTime).Round(2));
        }

        builder.Append("\nThe Highest ms updated:\n");
        foreach (float val in _lastMaxMSValues)
        {
            builder.Append(val.Round(2) + "; ");
        }

        builder.Append("");

        GUI.Box(new Rect(5, 5, 170, 140), builder.ToString());

        if (debugState != DebugState.MSAndLines)
            return;

        foreach (AI_Core ai in AIs)
        {
            if (ai.AiDebug && ai.enabled)
                ai.AiDebug._OnGUI();
        }
    }


    internal void TurnAIDebug()
    {
        // The state steps forward and wraps back to value 0 after the third value.
        debugState++;
        debugState = (DebugState)((int)debugState % 3);

        // Leaving the lines state turns off every AI's debug line, so no stale lines stay on
        // screen.
        if (debugState != DebugState.MSAndLines)
        {
            foreach (AI_Core ai in AIs)
            {
                if (ai.AiDebug)
                    ai.AiDebug.DisableLine();
            }
        }
    }

    private void OnInspectorGUI()
    {
        if (GUILayout.Button("En/Disable Ai Debug"))
            TurnAIDebug();
    }

    public bool isNeedOnGUI()
    {
        // The GUI box is wanted in every state except Off.
        return debugState != DebugState.Off;
    }
}

[System.Serializable]
public class AI_Movement_System
{
    public GameObject NavMeshObject;
    private AI_Core _AICore;
    private Control _control;
    private UnityEngine.AI.NavMeshAgent _agent;
    /// <summary>
    /// FormerlySerializedAs keeps path data that was saved under the old field name.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("corners")] [SerializeField] private Vector3[] _corners;
    /// <summary>
    /// Seconds between obstacle checks; Init halves this to 0.25 for AI_Police.
    /// </summary>
    private float _waitingForCheckObstacle = 0.5f;
    private float _lastTimeCheckObstacle = 0;
    /// <summary>
    /// Move speed used far from the goal; MoveByCorners drops it to 10 within 4 units of a final
    /// corner.
    /// </summary>
    private float startSpeed = 16.0f;

    public Vector3[] Corners { get { return _corners; } private set { _corners = value; } }

    private float _prevDistance = 0;

    /// <summary>
    /// Must run before any move call, because every other member uses _control and _AICore. The
    /// control is taken once, from Input.currentPlayer at this time.
    /// </summary>
    public void Init(AI_Core core)
    {
        _AICore = core;
        _control = _AICore.Input.currentPlayer;
        if (_AICore as AI_Police)
            _waitingForCheckObstacle /= 2;

        CreateNavMeshObject();
    }

    public void OnDisable()
    {
        if (NavMeshObject)
            MonoBehaviour.Destroy(NavMeshObject);
    }

    private void CreateNavMeshObject()
    {
        NavMeshObject = new GameObject();
        NavMeshObject.name = "NavAgentMovement";
        // As a child at the body's local origin, the agent object travels with the body;
        // UpdateNavMeshAgent resets its local position to zero.
        NavMeshObject.transform.parent = _control.body.transform;
        NavMeshObject.transform.localPosition = Vector3.zero;

        UnityEngine.AI.NavMeshHit hit;
        // Searches 40 units around the body in area mask 1. If nothing is found, no agent is added
        // and _agent stays null.
        if (UnityEngine.AI.NavMesh.SamplePosition(NavMeshObject.transform.position, out hit, 40, 1))
        {
            NavMeshObject.transform.position = hit.position;
            _agent = NavMeshObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
            _agent.radius = 1;

            _agent.enabled = false;
            _agent.enabled = true;

            if (!_agent.isOnNavMesh && NavMeshObject.activeInHierarchy)	// a seated officer's body is off (at the pool's origin) till he gets out
                Debug.LogError("Создали агента не на навмеше. Кооридинаты: " + hit.position);
        }
    }

    public void MoveToAITarget(AI_Target target)
    {
        if (target == null)
            return;

        NavMeshMoveToPoint(target.Position);
    }

    public Vector3[] GetPathCorners(Vector3 point)
    {
        // Recreates the agent object if it has been destroyed, for example by OnDisable.
        if (NavMeshObject == null)
            CreateNavMeshObject();

        return AI_NavMesh.me.GetAgentPath(point, _agent);
    }

    public void MoveByCorners(Vector3[] corners, bool needJumpOverWall = true)
    {
        // corners[1] is the first point after the start, so at least two corners are needed.
        Corners = null;
        Corners = corners;

        Vector3 destination = corners[1];

        float dist1 = (destination - _control.body_pos).magnitude;

        // Example: with four corners and the body 0.3 from corners[1], the target jumps to the
        // last corner.
        if (corners.Length > 2 && dist1 < 0.5f)
        {
            destination = corners[corners.Length - 1];
        }

        Vector3 movement = destination - _control.body_pos;
        float distance = movement.magnitude;

        // Movement stops only within 0.5 of the end of a path with at most two corners.
        if (distance < 0.5f && corners.Length < 3)
        {
            _AICore.Input.buts.SetMoveSpeed(0.0f);
            return;
        }
        float speed = startSpeed;
        if (distance < 4.0f && corners.Length < 3)
            speed = 10.0f;
        ForwardMoveToPoint(destination, speed);
    }

    private void CheckForwardObstacle(Vector3 destination)
    {
        // Time builds up in whole seconds; a check runs at most once per _waitingForCheckObstacle.
        _lastTimeCheckObstacle += Time.deltaTime;
        if (_lastTimeCheckObstacle < _waitingForCheckObstacle)
            return;

        _lastTimeCheckObstacle = 0;
        Control control = _control;
        if (!control)
            return;

        _AICore.Input.buts.SetValExternal(InputBut.But.Human_Jump, 0.0f);

        float dist = (destination - control.body_pos).magnitude;
        float diff = _prevDistance - dist;
        _prevDistance = dist;

        // If the distance to the goal grew by more than 0.5 since the last check, the control is
        // treated as making progress and no ray is cast.
        if (diff < -0.5f)
            return;

        Ray ray = new Ray(control.body_pos + Vector3.up * 0.5f, control.body_dir.normalized);
        Debug.DrawRay(ray.origin, ray.direction.normalized * 0.5f, Color.cyan);

        RaycastHit raycastHit = new RaycastHit();
        // Jump is pressed only when a 0.5-unit ray from half a unit above the body hits an object
        // that has a Destruction component.
        if (hPhysics.RaycastNoTriggers(ray, ref raycastHit, 0.5f, control.body) &&
            raycastHit.transform.GetComponent<Destruction>())
        {
            _AICore.Input.buts.SetValExternal(InputBut.But.Human_Jump, 1.0f);
        }
    }

    public void NavMeshMoveToPoint(Vector3 point)
    {
        Corners = GetPathCorners(point);
        // With no path, or a path of only one corner, the control heads straight at the point at
        // full speed.
        if (Corners == null || Corners.Length < 2)
        {
            ForwardMoveToPoint(point, startSpeed);
            return;
        }
        MoveByCorners(Corners);
    }

    public void NavMeshMoveToClosestNavMeshPoint(Vector3 toPos, float radius)
    {
        Corners = AI_NavMesh.me.GetAgentPathToClosestNavMeshPoint(toPos, _agent, radius);
        // Unlike NavMeshMoveToPoint, an empty path leaves the current inputs as they are.
        if (Corners == null || Corners.Length < 2)
        {
            return;
        }
        MoveByCorners(Corners);
    }

    /// <summary>
    /// A police AI stops shooting while it moves. Movement comes from the camera direction set here
    /// together with the move-speed button.
    /// </summary>
    public void ForwardMoveToPoint(Vector3 destination, float speed)
    {
        UpdateNavMeshAgent();

        AI_Police aiPolice = _AICore as AI_Police;
        if (aiPolice)
        {
            aiPolice.GetAttackSystem().StopShooting();
        }

        _AICore.Input.buts.SetMoveSpeed(0);

        Vector3 movement = destination - _control.body_pos;
        // LookRotation keeps the vertical part of the offset, so the camera can pitch toward a
        // higher or lower goal.
        Quaternion camRot = Quaternion.LookRotation(movement.normalized);

        _control.SetCamDir(camRot);

        _AICore.Input.buts.SetMoveSpeed(speed);
    }

    public void StopMovement()
    {
        Corners = null;
        _AICore.Input.buts.SetMoveSpeed(0);
        // The sideways button is cleared too, so no strafing carries over.
        _AICore.Input.buts.SetValExternal(InputBut.But.Human_Right, 0);
    }

    public void UpdateNavMeshAgent()
    {
        if (NavMeshObject == null)
            return;

        NavMeshObject.transform.localPosition = Vector3.zero;

        if (_agent && !_agent.enabled)
            _agent.enabled = true;
    }
}

class AI_RayTrace : MonoBehaviour
{
    class AiRayResult
    {
        internal float dist;
        internal Vector2 point = Vector2.zero;
        internal Vector2 ray = Vector2.zero;
        internal float ange_rad;
        internal float ange_degree;

        internal AiRayResult(float set_ange = 0)
        {
            ange_degree = set_ange;
            ange_rad = (Mathf.PI / 180.0f) * set_ange;
            dist = 0;
        }
    }

    /// <summary>
    /// Length of every ray; a ray that hits nothing reports this distance.
    /// </summary>
    const float ray_len = 60;
    List<AiRayResult> ray_results = new List<AiRayResult>();
    internal bool wasUsed;

    Vector2 select_left_point = Vector2.zero;
    Vector2 select_right_point = Vector2.zero;

    internal AI_RayTrace()
    {
        List<float> temp_anges = new List<float>();
        // The gap grows by 30% of the angle: 0, 4, 9.2, 15.96, 24.75, 36.17, 51.02 and 70.33. That
        // gives 7 negative rays and 8 positive ones, 15 in all, with 0 used once.
        for (float f = 0; f < 80; f += 4 + f * 0.3f)
        {
            temp_anges.Add(f);
        }

        for (int is_left = 1; is_left < temp_anges.Count; is_left++)
            ray_results.Add(new AiRayResult(-temp_anges[is_left]));

        for (int is_left = temp_anges.Count - 1; is_left >= 0; is_left--)
            ray_results.Add(new AiRayResult(temp_anges[is_left]));
    }

    public void Init(float[] temp_anges)
    {
        ray_results.Clear();
        // Index 0 is skipped on the negative side, so it is added once as a positive angle only.
        for (int is_left = 1; is_left < temp_anges.Length; is_left++)
            ray_results.Add(new AiRayResult(-temp_anges[is_left]));

        for (int is_left = temp_anges.Length - 1; is_left >= 0; is_left--)
            ray_results.Add(new AiRayResult(temp_anges[is_left]));
    }

    void OnDestroy()
    {
        ray_results.Clear();
    }

    internal Vector2 GetBestPoint(Vector2 car_pos, Vector2 car_dir)
    {
        // Ties keep the earlier ray. An empty list throws here.
        AiRayResult best = ray_results.First();

        for (int i = 0; i < ray_results.Count; i++)
        {
            var test = ray_results[i];

            if (test.dist > best.dist)
            {
                best = test;
            }
        }

        // For a ray longer than 10, an 8-unit segment across the heading is centred on the hit
        // point, and best.point becomes where the car's forward line crosses it. This overwrites
        // the stored result.
        if (best.dist > 10)
        {
            Vector2 test = nVec2.perpendicular(car_dir);
            Vector2 block = test;

            block = block.normalized * 4;

            select_right_point = test = best.point;
            select_left_point = best.point + block;
            select_right_point = best.point - block;

            LineVector2 carline = new LineVector2(car_pos, car_pos + car_dir * 150);
            LineVector2 freespace = new LineVector2(select_left_point, select_right_point);

            carline.intersection(freespace, ref best.point);
        }

        return best.point;
    }

    internal void DoRay(List<LineVector2> lines, int line_count, Vector2 pos, Vector2 dir)
    {
        for (int i = 0; i < ray_results.Count; i++)
        {
            var ret = ray_results[i];

            // Each ray is dir turned by its angle and scaled to 60 units; only the first
            // line_count segments are tested.
            ret.ray = nVec2.Rot(dir, ret.ange_rad) * ray_len;
            LineVector2 line = new LineVector2(pos, pos + ret.ray);
            RayCast(lines, line_count, line, ret);
        }
    }

    private void RayCast(List<LineVector2> lines, int line_count, LineVector2 line, AiRayResult ret)
    {
        // Starts at the ray's full-length end, then keeps the nearest intersection found.
        ret.point = line.b;
        ret.dist = ray_len;

        Vector2 result;
        result = default(Vector2);

        for (int i = 0; i < line_count; i++)
        {
            if (line.intersection(lines[i], ref result))
            {
                float local_test = (line.a - result).magnitude;
                if (local_test < ret.dist)
                {
                    ret.point = result;
                    ret.dist = local_test;
                }
            }
        }
    }

    internal void DrawDebug(Vector2 pos)
    {
        Color c = new Color(0, 0, 0);

        for (int i = 0; i < ray_results.Size(); i++)
        {
            AI.DebugDrawLine(pos, ray_results[i].point, c);
        }

        c = new Color();
        // The cross segment changes only when GetBestPoint found a ray longer than 10, so this
        // shows the last such choice.
        AI.DebugDrawLine(select_left_point, select_right_point, c);
    }

}
