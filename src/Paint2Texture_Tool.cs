/*
 * Drives one drag handle that edits a paint item placed relative to carTr. UpPos, called from
 * outside, snapshots the item's transform while the mouse is up and moves the handle's UI rect to
 * the matching point on screen. Update starts a press only when the click lands on rectPress and
 * not on the slider or color picker panels. While the button is held, it runs UpNewPos and then
 * UpSize, which write position, size, aspect, depth or rotation into the item by the handle's
 * type, measured against that frozen snapshot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Paint2Texture_Tool : MonoBehaviour
{
    /// <summary>
    /// Move_Down has no branch of its own: UpSize resizes it like the corner types, and UpPos
    /// places it at the up-left corner.
    /// </summary>
    public enum Type
    {
        Size_UpLeft = 1, Size_DownRight = 2, Size_Depth = 3,
        Move = 10, Move_Down = 11,
        Rotate_Left = 20
    }
    public GameObject tip;
    public Image img;
    public Image imgShowPressed;
    public Type type;
    public RectTransform rectPos;
    public RectTransform rectPress;

    private Color baseColor;
    private Vector3 pressPos;
    private Vector3 newPos;
    private Vector3 sizeWhenPress;
    private CarPaintItems.Item editItem;
    private nNode.mTr trWhenPress;
    private nNode.mTr trWhenPressTool;
    private Transform carTr;
    /// <summary>
    /// Item size_y and acpect captured at press start, so the sign of the handle offsets cannot
    /// flip in the middle of a drag.
    /// </summary>
    private WhenPress whenPress;
    internal bool isMousePress;
    private float showTipTime;
    internal Paint2Texture paint2texture;

    private struct WhenPress
    {
        internal float size;
        internal float acpect;
    }

    private void Awake()
    {
        baseColor = img.color;
        imgShowPressed.enabled = false;
        tip.gameObject.SetActive(false);
    }

    private void Update()
    {
        bool bfr = isMousePress;
        // A press can only begin on the frame the button goes down; the next line ends it as soon
        // as the button is released.
        if (Input.GetKeyDown(KeyCode.Mouse0)) isMousePress = nHelp.isMouseIntersect(rectPress, Input.mousePosition) && !MenuSliderPanel.IsUnderMouse(Input.mousePosition) && !MenuColorPicker.IsUnderMouse(Input.mousePosition);
        isMousePress = isMousePress && Input.GetKey(KeyCode.Mouse0);

        if (!isMousePress && bfr) Debug.Log("Reset press, mouse O - " + Input.GetKey(KeyCode.Mouse0));

        if (isMousePress && !bfr)
        {
            showTipTime = nTime.Ms;
        }
        img.color = isMousePress ? Color.white : baseColor;
        imgShowPressed.enabled = isMousePress;
        if (isMousePress)
        {
            UpNewPos();
            UpSize();
            paint2texture.lastTimeModifBox = nTime.Ms;
        }
        // The tip shows until 2000 has passed on nTime.Ms since the press began.
        tip.gameObject.SetActive(nTime.Ms - showTipTime < 2000);
    }
    internal bool isMustBeVisible(Transform itemGlobalTr, CarPaintItems.Item it)
    {
        if (!transform.parent.gameObject.activeInHierarchy) return false;
        if (it != null && it.spriteInfo != null && it.spriteInfo.type == CarPaintSprites.TypeVinil.FillCollor) return false;


        // While dragging, the handle stays visible whatever the view angle; the Transform converts
        // to true.
        if (isMousePress) return this.transform;

        Vector3 tempVector = itemGlobalTr.rotation * Vector3.forward;
        float angleToCamera = Vector3.Angle((itemGlobalTr.position - Cam.me.unityCam.transform.position).normalized, tempVector);
        // The angle is measured between the camera-to-item direction and the item's forward axis.
        // The depth handle shows at a side view (80 to 160 degrees); the others show only when
        // under 80.
        return type == Type.Size_Depth ? angleToCamera > 80 && angleToCamera < 160 : angleToCamera < 80;
    }
    private void UpNewPos()
    {
        Vector3 mPos = Input.mousePosition;
        Ray ray = Cam.me.unityCam.ViewportPointToRay(new Vector3(mPos.x / Screen.width, mPos.y / Screen.height, 0));
        Vector3 axis = new Vector3(0, 0, 1);
        // For depth, the drag plane must contain the item's local z axis. It uses local y as the
        // normal when the camera looks mostly along y (|dot| > 0.6), and local x otherwise, so the
        // ray never grazes the plane.
        if (type == Type.Size_Depth)
        {
            Vector3 axis2 = new Vector3(0, 1, 0);
            axis = Mathf.Abs(Vector3.Dot(Cam.me.unityCam.transform.forward, trWhenPress.rot * axis2)) > 0.6f ? axis2 : new Vector3(1, 0, 0);
        }
        Plane plane = new Plane(trWhenPress.rot * axis, trWhenPress.pos);
        float dist;
        if (plane.Raycast(ray, out dist))
        {
            newPos = ray.GetPoint(dist);
        }
        else newPos = pressPos;
    }
    float _add_offset = 0.4f;
    private float add_offset_x()
    {
        // The offset has the opposite sign of the press-time value: -0.4 when it is positive or
        // there is no item, +0.4 otherwise.
        if (editItem == null || whenPress.acpect > 0) return -_add_offset;
        return _add_offset;
    }
    private float add_offset_y()
    {
        if (editItem == null || whenPress.size > 0) return -_add_offset;
        return _add_offset;
    }

    private void UpSize()
    {
        if (editItem == null) return;
        if (type == Type.Size_Depth)
        {
            // Clamps the drag to a segment 3 long along the item's z axis, so depth stays within 0
            // to 3.
            newPos = nHelp.ClosestPointOnSegment2(newPos, trWhenPress.pos, trWhenPress.pos + carTr.rotation * editItem.getQuat * new Vector3(0, 0, 3));
            editItem.depth = Vector3.Distance(trWhenPress.pos, newPos);
        }
        else if (type == Type.Rotate_Left)
        {
            // Cleared before getQuat is read below, so the angle is measured in a frame without
            // the old z rotation.
            editItem.rot.z = 0;
            Vector3 point = nHelp.Inverse(editItem.getQuat) * nHelp.worldPositionToLocal(carTr, trWhenPress.pos);
            Vector2 dirWhenPress = (nHelp.toXY(nHelp.Inverse(editItem.getQuat) * nHelp.worldPositionToLocal(carTr, newPos)) - nHelp.toXY(point)).normalized;
            // Reference direction toward the down-left corner where the rotate handle sits; for
            // acpect 1 it is (-0.707, -0.707), and dragging exactly that way gives 0 degrees.
            Vector2 a = new Vector2(-1 * editItem.acpect, -1).normalized;
            float angle = Vector2.Angle(a, dirWhenPress);
            // Vector2.Angle is unsigned; the cross product sign supplies the direction.
            if (nHelp.Cross(dirWhenPress, a) < 0) angle = -angle;
            editItem.rot.z = angle;
        }
        else if (type == Type.Move)
        {
            // Offset from the item's origin to the up-right handle, offset included, so the handle
            // stays under the cursor.
            Vector3 diff = editItem.getQuat * new Vector3(editItem.size_y * editItem.acpect + add_offset_x() * 0.5f, editItem.size_y + add_offset_y() * 0.5f, 0);
            editItem.pos = nHelp.worldPositionToLocal(carTr, newPos) - diff;
        }
        else
        {
            Vector3 newPosUpLeft = nHelp.worldPositionToLocal(carTr, Get_UpLeft());
            Vector3 newPosDownRight = nHelp.worldPositionToLocal(carTr, Get_DownRight());
            // Midpoint is taken in car space before both corners are rotated into the item frame.
            editItem.pos = nHelp.midPoint(newPosUpLeft, newPosDownRight);
            newPosUpLeft = nHelp.Inverse(editItem.getQuat) * newPosUpLeft; newPosDownRight = nHelp.Inverse(editItem.getQuat) * newPosDownRight;
            // The half offset is subtracted again. Example: corner y values 1.2 and -1.2 with
            // offset -0.4 give (2.4 + 0.4) * 0.5 = 1.4.
            editItem.size_y = (newPosUpLeft.y - newPosDownRight.y - add_offset_y()) * 0.5f;
            // Half-width over half-height: x from -1 to 2 with offset -0.4 gives 3.4 * 0.5 = 1.7,
            // and 1.7 / 1.4 ≈ 1.21.
            editItem.acpect = (newPosDownRight.x - newPosUpLeft.x - add_offset_x()) * 0.5f / Mathf.Abs(editItem.size_y);
        }

    }

    public void UpPos(Transform carTr, Transform tr, CarPaintItems.Item editItem)
    {
        this.carTr = carTr;
        // The snapshot is only retaken while the mouse is up, so every Get_ method measures from
        // the press-time frame during a drag.
        if (!isMousePress)
        {
            this.editItem = editItem;
            whenPress.size = editItem.size_y;
            whenPress.acpect = editItem.acpect;
            trWhenPress = nHelp.GetGlobalTr(tr);
            trWhenPressTool = trWhenPress;
            trWhenPressTool.scale += new Vector3(add_offset_x(), add_offset_y(), 0);
        }
        // Up-left is the default, used for Size_UpLeft and Move_Down.
        Vector3 toolPos = Get_UpLeft();
        if (type == Type.Size_DownRight) toolPos = Get_DownRight();
        if (type == Type.Size_Depth) toolPos = Get_Depth();
        if (type == Type.Rotate_Left) toolPos = Get_RotateLeft(true);
        if (type == Type.Move) toolPos = Get_Move(true);
        // This becomes the fallback for UpNewPos when its raycast misses.
        if (!isMousePress) pressPos = toolPos;

        Vector3 screenPos = Cam.me.WorldToScreenPointScreen01(isMousePress ? newPos : toolPos);

        Vector2 sizeGameUI = GameUI.me.rectUI.sizeDelta;
        screenPos.x *= sizeGameUI.x;
        // The 0..1 screen value is scaled to the UI rect with y flipped to count from the top,
        // then negated for anchoredPosition.
        screenPos.y = (1 - screenPos.y) * sizeGameUI.y;
        rectPos.anchoredPosition = new Vector2(screenPos.x, -screenPos.y);
    }

    internal Vector3 Get_UpLeft()
    {
        // Each Get_ method returns the live drag point for its own handle type, and otherwise a
        // point on the press-time frame: pos + rot * (scale ⊙ local).
        if (isMousePress && type == Type.Size_UpLeft) return newPos;
        Vector3 localPos = new Vector3(-0.5f, 0.5f, 0);
        return trWhenPress.pos + trWhenPress.rot * Vector3.Scale(trWhenPressTool.scale, localPos);
    }
    internal Vector3 Get_DownRight()
    {
        if (isMousePress && type == Type.Size_DownRight) return newPos;
        Vector3 localPos = new Vector3(0.5f, -0.5f, 0);
        return trWhenPress.pos + trWhenPress.rot * Vector3.Scale(trWhenPressTool.scale, localPos);
    }
    internal Vector3 Get_Depth()
    {
        if (isMousePress && type == Type.Size_Depth) return newPos;
        Vector3 localPos = new Vector3(0f, 0f, 1f);
        return trWhenPress.pos + trWhenPress.rot * Vector3.Scale(trWhenPressTool.scale, localPos);
    }
    internal Vector3 Get_RotateLeft(bool isIgnorePress = false)
    {
        if (isMousePress && type == Type.Rotate_Left && !isIgnorePress) return newPos;
        Vector3 localPos = new Vector3(-0.5f, -0.5f, 0);
        return trWhenPress.pos + trWhenPress.rot * Vector3.Scale(trWhenPressTool.scale, localPos);
    }
    internal Vector3 Get_Move(bool isIgnorePress = false)
    {
        if (isMousePress && type == Type.Move && !isIgnorePress) return newPos;
        Vector3 localPos = new Vector3(0.5f, 0.5f, 0);
        return trWhenPressTool.pos + trWhenPressTool.rot * Vector3.Scale(trWhenPressTool.scale, localPos);
    }
}
