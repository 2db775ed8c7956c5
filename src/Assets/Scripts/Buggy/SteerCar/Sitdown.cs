/*
 * Marks a seat in a vehicle and supplies the hand, foot and hip targets that an IK rig uses to
 * seat a character. Init links the seat to its controller, picks the closest door whose handle is
 * under 1.2 away, collects the child hand and foot markers and sets the side. InitZIndex then
 * numbers the seat within its side from front to back and renames it. It reads the other seats'
 * isLeft, so Init must run on every seat first. IsGoodSide accepts an entering player only when
 * the seat is free and on the matching side.
 */
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class Sitdown : TargetIK
{
    /// <summary>
    /// Lifts the IK point 0.15 along the seat's local up axis; GetPosToIK turns this into a world
    /// position.
    /// </summary>
    private static readonly Vector3 offset = new Vector3(0, 0.15f, 0);

    public HandPos hand_left;
    public HandPos hand_right;
    public FootsPos foot_left;
    public FootsPos foot_right;
    public FootsPos foot_midle;

    public CarDoor nearDoor;

    public Control control;

    public SteeringWheel steering_wheel;

    /// <summary>
    /// Side and front-to-back rank of the seat; a zIndex of 0 means InitZIndex has not numbered it
    /// yet.
    /// </summary>
    public Sitdown.SitID sitID;

    [System.Serializable]
    public struct SitID
    {
        public bool isLeft;
        public byte zIndex;

        internal bool isValid{
            get{
                return zIndex != 0;
            }
        }

        internal void Reset()
        {
            isLeft = false;
            zIndex = 0;
        }

        public static bool operator == (SitID x, SitID y)
        {
            return x.isLeft == y.isLeft && x.zIndex == y.zIndex;
        }

        public static bool operator != (SitID x, SitID y)
        {
            return !(x == y);
        }
    }

    /// <summary>
    /// A Right player needs a seat with isLeft false and a Left player needs one with isLeft true;
    /// an occupied seat is refused either way.
    /// </summary>
    internal bool IsGoodSide(PlayerEnterTo.Side playerSide)
    {
        if (who_sit_here)
            return false;

        if (playerSide == PlayerEnterTo.Side.Right && sitID.isLeft)
            return false;

        if (playerSide == PlayerEnterTo.Side.Left && !sitID.isLeft)
            return false;

        return true;
    }

    /// <summary>
    /// Returns the first child control of the owning controller that reports using this seat, or
    /// null; control must already be set by Init.
    /// </summary>
    internal Control who_sit_here
    {
        get{
            for (int i = 0; i < control.child_controls.Count; i++)
            {
                Control child = control.child_controls[i];
                if (child.isUseThisSit(this))
                    return child;
            }
            return null;
        }
    }

    internal void Init(Control setControl, CarDoor[] doors)
    {
        control = setControl;
        our_tr = transform;
        nearDoor = null;

        Vector3 sitPos = transform.position;
        float dist = 0f;
        // dist starts at 0 but is compared only after nearDoor is set, so the first door within
        // 1.2 always wins and later doors replace it only if they are closer.
        foreach (CarDoor door in doors)
        {
            door.Awake();
            var doorHandle = door.GetHandlePos();
            float curDist = hVec3.FastLen(ref sitPos, ref doorHandle);
            if (curDist < 1.2f)
            {
                if (!nearDoor || dist > curDist)
                {
                    dist = curDist;
                    nearDoor = door;
                }
            }
        }
        if (!nearDoor && control.name != "Buggy")
            Debug.LogWarning("Not found CarDoor for sit: "+name+ " control.name: "+ control.name, gameObject);


        // FirstOrDefault leaves a field null when no child marker of that type exists.
        var handsPos = GetComponentsInChildren<HandPos>();

        hand_left = handsPos.FirstOrDefault(handPose => handPose.type == HandPos.Type.Left );
        hand_right = handsPos.FirstOrDefault( handPose => handPose.type == HandPos.Type.Right );

        var footsPos= GetComponentsInChildren<FootsPos>();

        foot_left  = footsPos.FirstOrDefault( handPose => handPose.type == FootsPos.Type.Left );
        foot_right = footsPos.FirstOrDefault( handPose => handPose.type == FootsPos.Type.Right );
        foot_midle = footsPos.FirstOrDefault( handPose => handPose.type == FootsPos.Type.Middle );

        // Any local x at or below 0.1 counts as left, so a centred seat at x = 0 is a left seat.
        sitID.isLeft = !(transform.localPosition.x > 0.1f);
    }

    internal void InitZIndex(Control car)
    {
        // The rank is 1 plus the number of same-side seats with a larger local z. For example,
        // left seats at z 1, 0 and -1 get 1, 2 and 3. The seat itself never counts because its z
        // is not less than its own.
        sitID.zIndex = 1;

        foreach (var sit in car.sitdowns)
        {
            if (sit.sitID.isLeft == sitID.isLeft && transform.localPosition.z < sit.transform.localPosition.z)
            {
                sitID.zIndex++;
                transform.SetSiblingIndex(sit.transform.GetSiblingIndex() + 1);
                transform.SetSiblingIndex(sit.transform.GetSiblingIndex() + 1);
            }
        }

        name = "Sit_"+ (sitID.isLeft ? "L_" : "R_") + sitID.zIndex;

        mEditorUtility.SetDirty(this);
    }

    public override Vector3 GetPosToIK()
    {
        return our_tr.TransformPoint(offset);
    }

    /// <summary>
    /// Returns the seat position in local space, not world space.
    /// </summary>
    public Vector3 GetZopaPos()
    {
        return transform.localPosition;
    }
}
