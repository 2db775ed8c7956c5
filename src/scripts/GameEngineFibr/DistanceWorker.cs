/*
 * Decides, for one object, whether it is dense enough on screen to be shown, and how opaque it
 * should be, as the camera moves. Six per-face values are scaled by the object's lossy scale and
 * weighted by the viewing direction. The result is divided by the squared camera distance and
 * compared with a shared threshold. Workers are pooled: GetOrCreate takes one, Init and SetTr or
 * SetData configure it, SetDistanceWokrerEnable registers it with DistanceManager, UpDist runs
 * each pass, and Reset returns it to the pool. When UpDist runs on the worker thread, callbacks
 * are queued through DistanceManager.AddEvent and delivered later by ExecuteEvent.
 */
using UnityEngine;
using System;

public class DistanceWorker : LinkedListMyNode
{
    /// <summary>
    /// Pool of reset workers. While it is null, Reset does not pool and GetOrCreate allocates a new
    /// worker each time.
    /// </summary>
    internal static LinkedListMy<DistanceWorker> cached;

    /// <summary>
    /// Visibility threshold shared by every instance: visible when DensityByAnge / distance² &gt;=
    /// this value.
    /// </summary>
    static float curMinDencity = 0.1f;
    /// <summary>
    /// Scratch weights shared by all instances; they hold meaningful data only within a single
    /// upDensity call.
    /// </summary>
    static float[] percent = new float[6];
    private Vector3 curPos;
    private Quaternion curRot;
    private Vector3 curScale;
    /// <summary>
    /// Raw per-face values in Dist6 order (Up, Down, Left, Right, Forward, Back); distScale holds
    /// them multiplied by the face area taken from curScale.
    /// </summary>
    private Dist6 distances;
    private Dist6 distScale;

    /// <summary>
    /// DensityByAnge is the view-weighted scaled value times 1000, recomputed only when the view
    /// direction changes; DencityByDist is that value divided by squared camera distance.
    /// </summary>
    private float DensityByAnge;
    private float DencityByDist;

    /// <summary>
    /// Camera distance at which DencityByDist falls to curMinDencity, that is, the visibility
    /// cutoff.
    /// </summary>
    private float maxDistByCurDesity;
    private bool curVisible = false;
    /// <summary>
    /// Unit camera-to-object direction from the last density computation; lastDirDirty forces the
    /// next UpDist to recompute it.
    /// </summary>
    private Vector3 lastDir;
    private bool lastDirDirty;

    /// <summary>
    /// Camera-travel budget: UpDist subtracts each pass's camera movement and skips work while more
    /// than 5 remains.
    /// </summary>
    private float skipDistance;
    private float curOpacity = 1;

    private Transform tr;
    private bool haveTr;
    /// <summary>
    /// Set by each full UpDist pass and cleared when an UpdateTransfom event is queued, so at most
    /// one is queued per pass.
    /// </summary>
    private bool needUpTr;

    private bool debugIt;

    /// <summary>
    /// Local-space polyline; when present, distance is measured to its nearest point instead of to
    /// curPos.
    /// </summary>
    private Vector3[] viewLine;




    private ImposterJob imposter_job = null;

    private IEvents eventMaxDistByCurDencity;
    private IEvents eventOpacityChanget;
    private IEvents visibleEvent;



    private IEvents eventVisibleImposter;
    internal IEvents visibleEvent_ObjInfo;

    public static DistanceWorker GetOrCreate()
    {
        if (cached == null || cached.IsEmpty)
        {
            return new DistanceWorker();
        }
        return cached.TakeFirst();
    }
    /// <summary>
    /// -1 means not registered with DistanceManager; SetDistanceWokrerEnable checks it so repeated
    /// enables or disables do nothing.
    /// </summary>
    internal int addedToIndex = -1;
    /// <summary>
    /// When false, CheckNeedGetNewTr never queues a transform refresh.
    /// </summary>
    internal bool isMovable = true;
    internal DistanceWorker()
    {
        ResetValues();
    }
    /// <summary>
    /// Callbacks are optional. The max-distance and opacity events are queued only when their
    /// callback is non-null.
    /// </summary>
    internal void Init(Dist6 arrDistances, IEvents setVisible, IEvents setEveDe = null, IEvents setOpacity = null)
    {

        distances = arrDistances;
        visibleEvent = setVisible;
        eventMaxDistByCurDencity = setEveDe;
        eventOpacityChanget = setOpacity;
    }

    /// <summary>
    /// Six floats indexable 0..5. An out-of-range get logs an error and returns 0; an out-of-range
    /// set logs an error and is ignored.
    /// </summary>
    internal struct Dist6
    {
        internal float Up;
        internal float Down;
        internal float Left;
        internal float Right;
        internal float Forward;
        internal float Back;

        public int Length
        {
            get
            {
                return 6;
            }
        }

        internal void Reset()
        {
            Up = 0;
            Down = 0;
            Left = 0;
            Right = 0;
            Forward = 0;
            Back = 0;
        }

        public float this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: //Up
                        return Up;
                    case 1: //Down
                        return Down;
                    case 2: //Left
                        return Left;
                    case 3: //Right
                        return Right;
                    case 4: //Forward
                        return Forward;
                    case 5: //Back
                        return Back;
                    default:
                        Debug.LogError("Out of index[" + i + "] in Get Dist6");
                        return 0f;
                }
            }
            set
            {
                switch (i)
                {
                    case 0: //Up
                        Up = value;
                        break;
                    case 1: //Down
                        Down = value;
                        break;
                    case 2: //Left
                        Left = value;
                        break;
                    case 3: //Right
                        Right = value;
                        break;
                    case 4: //Forward
                        Forward = value;
                        break;
                    case 5: //Back
                        Back = value;
                        break;
                    default:
                        Debug.LogError("Out of index[" + i + "] in Set Dist6");
                        break;
                }

            }
        }

        /// <summary>
        /// A shorter array leaves the remaining faces at 0. Entries past index 5 are logged and
        /// dropped by the indexer.
        /// </summary>
        internal static Dist6 Init(float[] distances)
        {
            if (distances == null)
            {
                Debug.LogError("DistanceWorker,arrDistances == null");
            }
            if (distances.Length != 6)
            {
                Debug.LogError("DistanceWorker,arrDistances.Length [" + distances.Length + "] != " + 6);
            }
            Dist6 res = new Dist6();
            for (int i = 0; i < distances.Length; i++)
            {
                res[i] = distances[i];
            }
            return res;
        }
    }




    /// <summary>
    /// Unregisters first, then clears the fields, then pools the worker, so a pooled worker is no
    /// longer registered.
    /// </summary>
    internal void Reset()
    {
        DistanceManager.WaitSecondThreadIfNeed();

        SetDistanceWokrerEnable(false);

        ResetValues();
        if (cached != null)
        {
            cached.Add(this);
        }
    }


    /// <summary>
    /// Leaves distances, distScale, addedToIndex and needUpTr untouched; Init overwrites distances
    /// on reuse.
    /// </summary>
    private void ResetValues()
    {
        visibleEvent = null;
        eventMaxDistByCurDencity = null;
        eventOpacityChanget = null;
        visibleEvent_ObjInfo = null;

        eventVisibleImposter = null;

        imposter_job = null;

        viewLine = null;


        tr = null;
        haveTr = false;

        debugIt = false;

        isMovable = true;

        DensityByAnge = DencityByDist = maxDistByCurDesity = 0;
        curVisible = false;
        lastDir = Vector3.forward;
        lastDirDirty = true;
        skipDistance = 0;
        curOpacity = 1;
        curPos = Vector3.zero;
        curRot = Quaternion.identity;
        curScale = Vector3.one;
    }



    public void SetImposterJob(ImposterJob job, IEvents setEventVisibleImposter)
    {
        imposter_job = job;
        eventVisibleImposter = setEventVisibleImposter;
    }
    /// <summary>
    /// Enabling clears the visibility state and runs UpDist once on the calling thread. If the
    /// object is visible at once, EventVisible(true) therefore fires directly. Disabling hides the
    /// imposter but sends no visibility callback.
    /// </summary>
    internal void SetDistanceWokrerEnable(bool setEnable)
    {
        if (setEnable)
        {
            if (addedToIndex == -1)
            {
                DistanceManager.WaitSecondThreadIfNeed();

                DistanceManager.Add(this);
                curVisible = false;
                skipDistance = 0;
                lastDirDirty = true;
                int i = 0;
                UpDist(false, ref i);
            }
        }
        else
        {
            if (addedToIndex != -1)
            {
                DistanceManager.WaitSecondThreadIfNeed();
                DistanceManager.RemoveFast(this);

                if (imposter_job != null)
                {
                    imposter_job.ChangeVisible(false);
                }
            }
        }
    }


    public void UpDist(bool isWorkTread, ref int calculateMinMaxCount)
    {
        if (debugIt)
        {
            debugIt = true;
        }
        // Example: a budget of 30 with a camera move of 2 leaves 28, which is above 5, so only the
        // transform check runs.
        skipDistance -= DistanceManager.Worker.gData.camMoveDist;
        if (skipDistance > 5f)
        {
            CheckNeedGetNewTr();
            return;
        }
        if (debugIt)
        {
            lastDirDirty = true;
        }
        // Position used is either the nearest view-line point or the object's own position.
        Vector3 camToThisDir = viewLine != null ? CalculatePosOnViewLine() : curPos;

        camToThisDir.x -= DistanceManager.Worker.gData.camPos.x;
        camToThisDir.y -= DistanceManager.Worker.gData.camPos.y;
        camToThisDir.z -= DistanceManager.Worker.gData.camPos.z;
        float distToCam = (float)Math.Sqrt(camToThisDir.x * camToThisDir.x + camToThisDir.y * camToThisDir.y + camToThisDir.z * camToThisDir.z);
        // A zero distance falls back to 0.01 and a fixed direction, so the density division below
        // stays finite.
        if (distToCam > 0)
        {
            camToThisDir.x /= distToCam;
            camToThisDir.y /= distToCam;
            camToThisDir.z /= distToCam;
        }
        else
        {
            distToCam = 0.01f;
            camToThisDir = Vector3.forward;
        }


        float dot = lastDir.x * camToThisDir.x + lastDir.y * camToThisDir.y + lastDir.z * camToThisDir.z;
        // A dot below 0.9 means the direction turned by roughly 26 degrees or more; smaller turns
        // reuse the previous DensityByAnge.
        if (lastDirDirty || dot < 0.9f)
        {
            lastDirDirty = false;
            lastDir = camToThisDir;
            upDensity(isWorkTread);
        }
        // Example: DensityByAnge 1000 at distance 50 gives 0.4, so the object is visible; at
        // distance 200 it gives 0.025, so it is hidden.
        DencityByDist = DensityByAnge / (distToCam * distToCam);
        bool visibleNEW = (DencityByDist >= curMinDencity);
        if (curVisible != visibleNEW)
        {
            curVisible = visibleNEW;
            // On the worker thread the event is only queued; ExecuteEvent later sends whatever
            // curVisible holds at delivery time.
            if (isWorkTread)
            {
                DistanceManager.AddEvent(this, EventType.ChangeVisible);
            }
            else
            {
                if (visibleEvent != null)
                {
                    visibleEvent.EventVisible(curVisible);
                }
                if (visibleEvent_ObjInfo != null)
                {
                    visibleEvent_ObjInfo.EventVisible(curVisible);
                }
            }
            if (imposter_job != null)
            {
                imposter_job.ChangeVisible(curVisible);
            }
        }

        // The gap to the cutoff, capped at 100, becomes the travel budget. Example: distance 80
        // and cutoff 100 give a skip of 20.
        skipDistance = Math.Min(100, Math.Abs(distToCam - maxDistByCurDesity));
        needUpTr = true;
        if (eventOpacityChanget != null || imposter_job != null)
        {
            if (curVisible)
            {
                CheckOpacity(distToCam, isWorkTread);
            }
        }

        CheckNeedGetNewTr();

        // A visible imposter is updated every pass, and its budget is zeroed so the next pass
        // recomputes.
        if (imposter_job != null && curVisible)
        {
            imposter_job.UpdateImposter(curOpacity, ref calculateMinMaxCount);
            skipDistance = 0;
        }
    }

    /// <summary>
    /// Transforms each view-line point by curRot and curPos, without scale. Among the points the
    /// helper returns for each consecutive segment, it keeps the one nearest the camera; i == 1
    /// seeds that comparison.
    /// </summary>
    private Vector3 CalculatePosOnViewLine()
    {
        if (viewLine.Length < 2)
        {
            return curPos;
        }
        Vector3 segmentStart = curPos + (curRot * viewLine[0]);
        float num = 0f;
        Vector3 vector2 = curPos;
        for (int i = 1; i < viewLine.Length; i++)
        {
            Vector3 vector3 = curPos + (curRot * viewLine[i]);
            Vector3 vector4 = nHelp.ClosestPointOnSegment2(DistanceManager.Worker.gData.camPos, segmentStart, vector3);
            float magnitude = (vector4 - DistanceManager.Worker.gData.camPos).magnitude;
            if ((num > magnitude) || (i == 1))
            {
                num = magnitude;
                vector2 = vector4;
            }
            segmentStart = vector3;
        }
        return vector2;
    }

    private void CheckOpacity(float distToCam, bool isWorkTread)
    {
        // Fading happens over the last 20% before the cutoff. Example: a cutoff of 100 gives a
        // band of 20, and distance 90 gives (10/20)² = 0.25. Anything within 80 stays at 1.
        float renderOpacityDiap = maxDistByCurDesity * 0.2f;
        float dist = maxDistByCurDesity - distToCam;
        float curOp = Mathf.Pow(Mathf.Clamp(dist, 0, renderOpacityDiap) / renderOpacityDiap, 2);

        // Changes of 0.01 or less are dropped to avoid flooding callbacks.
        if (Mathf.Abs(curOpacity - curOp) > 0.01f)
        {
            curOpacity = curOp;
            if (eventOpacityChanget != null)
            {
                if (isWorkTread)
                {
                    DistanceManager.AddEvent(this, EventType.changeOpactiy);
                }
                else
                {
                    eventOpacityChanget.EventOpacityChanget(curOpacity);
                }
            }
        }

        // Within twice the fade band of the cutoff, the budget is zeroed so the fade is recomputed
        // every pass.
        if (dist < renderOpacityDiap * 2)
        {
            skipDistance = 0;
        }
    }

    private void CheckNeedGetNewTr()
    {
        // Only objects close to their cutoff (budget under 10) request a fresh position, and only
        // once per full pass.
        if (isMovable && haveTr && skipDistance < 10f && needUpTr)
        {
            needUpTr = false;
            DistanceManager.AddEvent(this, EventType.UpdateTransfom);
        }
    }

    private void upDensity(bool isWorkTread)
    {
        if (debugIt)
        {
            debugIt = true;
        }

        // With the identity rotation, right is (-1,0,0) and Cross(up, right) gives forward
        // (0,0,1).
        Vector3 right = curRot * Vector3.left;
        Vector3 up = curRot * Vector3.up;
        Vector3 forward = Vector3.Cross(up, right);

        float dotUp = hVec3.Dot(ref lastDir, ref up);
        float dotForward = hVec3.Dot(ref lastDir, ref forward);
        float dotRight = hVec3.Dot(ref lastDir, ref right);


        // Each axis dot is split into a positive and a negative part, giving one weight per face
        // in Dist6 order.
        percent[2] = Mathf.Clamp01(dotRight);
        percent[3] = Mathf.Clamp01(-dotRight);

        percent[0] = Mathf.Clamp01(dotUp);
        percent[1] = Mathf.Clamp01(-dotUp);

        percent[4] = Mathf.Clamp01(dotForward);
        percent[5] = Mathf.Clamp01(-dotForward);

        // For a unit lastDir the sum of the absolute components is at least 1, so the division
        // below cannot be by zero.
        float totalPersent = 0;
        for (int i = 0; i < 6; i++)
        {
            totalPersent += percent[i];
        }

        UpScaledDistance();

        DensityByAnge = 0;
        for (int i = 0; i < 6; i++)
        {
            // Weighted average of the scaled faces. Example: lastDir along forward gives weight 1
            // to Forward and 0 to the rest.
            DensityByAnge += distScale[i] * (percent[i] / totalPersent);
        }

        // A near-zero result is replaced by 999 before scaling. Example: an average of 0.5 becomes
        // 500, and the cutoff becomes sqrt(500/0.1) ≈ 70.7.
        if (DensityByAnge < 0.00001f)
        {
            DensityByAnge = 999;
        }
        DensityByAnge *= 1000;

        // Solving DensityByAnge / d² = curMinDencity for d.
        maxDistByCurDesity = Mathf.Sqrt(DensityByAnge / curMinDencity);

        if (float.IsInfinity(maxDistByCurDesity) || float.IsNaN(maxDistByCurDesity))
        {
            Debug.LogError("Dist Worker.maxDistByCurDesity " + maxDistByCurDesity);
            maxDistByCurDesity = 0;
        }

        if (eventMaxDistByCurDencity != null)
        {
            if (isWorkTread)
            {
                DistanceManager.AddEvent(this, EventType.maxDistByCurPercent);
            }
            else
            {
                eventMaxDistByCurDencity.EventMaxDistByCurDencity(maxDistByCurDesity);
            }
        }
    }

    /// <summary>
    /// Each face is scaled by the two scale axes spanning it: Up and Down by x·z, Forward and Back
    /// by x·y, Left and Right by z·y. Abs makes negative scales count as positive. Example: Up 2
    /// with scale (2,1,3) gives 12.
    /// </summary>
    private void UpScaledDistance()
    {
        Vector3 lsc = curScale;
        distScale.Up = Mathf.Abs(distances[0] * lsc.x * lsc.z);
        distScale.Down = Mathf.Abs(distances[1] * lsc.x * lsc.z);
        distScale.Forward = Mathf.Abs(distances[4] * lsc.x * lsc.y);
        distScale.Back = Mathf.Abs(distances[5] * lsc.x * lsc.y);
        distScale.Left = Mathf.Abs(distances[2] * lsc.z * lsc.y);
        distScale.Right = Mathf.Abs(distances[3] * lsc.z * lsc.y);
    }


    /// <summary>
    /// Cutoff distance using the largest scaled face, which no weighted average can exceed. Note
    /// that the default threshold 0.3 differs from curMinDencity. Example: a largest face of 0.3
    /// gives sqrt(0.3·1000/0.3) ≈ 31.6.
    /// </summary>
    internal static float CalculateDist(Vector3 sc, Dist6 values, float minDencity = 0.3f)
    {
        return Mathf.Sqrt(
            Mathf.Max(
        Mathf.Max(
        Mathf.Max(
        Mathf.Max(
        Mathf.Max(
        Mathf.Max(0, Mathf.Abs(values.Up * sc.x * sc.z)),
        Mathf.Abs(values.Down * sc.x * sc.z)),
        Mathf.Abs(values.Forward * sc.x * sc.y)),
        Mathf.Abs(values.Back * sc.x * sc.y)),
        Mathf.Abs(values.Left * sc.z * sc.y)),
        Mathf.Abs(values.Right * sc.z * sc.y)) * 1000 / (minDencity));
    }


    public enum EventType { None, ChangeVisible, maxDistByCurPercent, UpdateTransfom, changeOpactiy, ImposterUseTrue, ImposterUseFalse }
    /// <summary>
    /// Uses the field values at delivery time, not those at queue time. UpdateTransfom copies
    /// position and rotation only, not scale, and is ignored when tr is null.
    /// </summary>
    public void ExecuteEvent(EventType type)
    {
        if (type == EventType.ChangeVisible)
        {
            if (visibleEvent != null)
            {
                visibleEvent.EventVisible(curVisible);
            }
            if (visibleEvent_ObjInfo != null)
            {
                visibleEvent_ObjInfo.EventVisible(curVisible);
            }
        }
        if (type == EventType.changeOpactiy)
        {
            if (eventOpacityChanget != null)
            {
                eventOpacityChanget.EventOpacityChanget(curOpacity);
            }
        }
        else if (type == EventType.maxDistByCurPercent)
        {
            eventMaxDistByCurDencity.EventMaxDistByCurDencity(maxDistByCurDesity);
        }
        else if (type == EventType.UpdateTransfom && (tr != null))
        {
            curPos = tr.position;
            curRot = tr.rotation;
        }

        else if (type == EventType.ImposterUseFalse)
        {
            if (eventVisibleImposter != null)
            {
                eventVisibleImposter.EventVisibleImposter(false);
            }
        }
        else if (type == EventType.ImposterUseTrue)
        {
            if (eventVisibleImposter != null)
            {
                eventVisibleImposter.EventVisibleImposter(true);
            }
        }
    }

    /// <summary>
    /// haveTr uses Unity's Transform-to-bool conversion. A view line with fewer than 2 points is
    /// dropped, and UpTr reads the transform immediately.
    /// </summary>
    public void SetTr(Transform setTr, Vector3[] setViewLine = null)
    {
        tr = setTr;
        haveTr = tr;
        if (setViewLine == null || setViewLine.Length < 2)
        {
            viewLine = null;
        }
        else
        {
            viewLine = setViewLine;
        }
        UpTr();
    }
    /// <summary>
    /// Fixed-data mode: with haveTr false, no transform refresh is ever queued. A short view line
    /// is kept, but CalculatePosOnViewLine then falls back to curPos.
    /// </summary>
    public void SetData(Vector3 position, Quaternion rotation, Vector3 lossyScale, Vector3[] setViewLine = null)
    {
        curPos = position;
        curRot = rotation;
        curScale = lossyScale;
        skipDistance = 0;

        haveTr = false;
        tr = null;
        viewLine = setViewLine;
    }

    /// <summary>
    /// Returns the largest scaled face, without the ×1000 factor or the square root; it also
    /// overwrites distScale.
    /// </summary>
    internal float GetMaxDistanceByScale()
    {
        UpScaledDistance();
        float distByScale = 0;

        for (int i = 0; i < distScale.Length; i++)
        {
            distByScale = Mathf.Max(distByScale, distScale[i]);
        }

        return distByScale;

    }

    /// <summary>
    /// Reads position, rotation and scale. The imposter bounds refresh only when the position
    /// changed; rotation or scale changes alone do not trigger it.
    /// </summary>
    public void UpTr()
    {
        skipDistance = 0;
        needUpTr = false;
        if (tr)
        {
            Vector3 curPosWas = curPos;
            curPos = tr.position;
            curRot = tr.rotation;
            curScale = tr.lossyScale;
            if (imposter_job != null)
            {
                if (curPosWas != curPos)
                {
                    imposter_job.UpBounds();
                }
            }
        }
    }


    public interface IEvents
    {
        void EventVisible(bool setVisible);
        void EventVisibleImposter(bool setVisible);
        void EventMaxDistByCurDencity(float maxDistByCurDesity);
        void EventOpacityChanget(float opacity);
    }

}
