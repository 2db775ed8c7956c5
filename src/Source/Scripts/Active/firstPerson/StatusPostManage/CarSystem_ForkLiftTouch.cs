/*
 * Lets a touch user steer the forklift of whatever vehicle the first user controls: one press zone
 * drags the fork height along a vertical track, another sets the angle from horizontal finger
 * position. LateUpdate polls both zones each frame and passes active drags to UpMove and UpRot;
 * otherwise it hides the readouts and restores base colors. The readout's enabled flag also marks
 * a drag as started.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CarSystem_ForkLiftTouch : MonoBehaviour
{
	public RectTransform buttonRoot;

	public RectTransform move_root;

	public RectTransform move_item;

	public MenuPress move_item_press_zone;

	public MenuPress rot_item;

	public Text pos_txt;

	public Text rot_txt;

	private Graphic moveImg;

	private Color moveImgBaseColor;

	private Color moveImgPressColor;

	private float offsetPos;

	private Graphic rotImg;

	private Color rotImgBaseColor;

	private Color rotImgPressColor;

	private float offsetRot;

	private bool wasInit;

	/// <summary>
	/// Looked up on every access, so this is null whenever the controlled object has no
	/// CarSystem_ForkLift.
	/// </summary>
	private CarSystem_ForkLift getLift
	{
		get
		{
			Control currentOrParent = InputControl.firstUser.currentOrParent;
			if (!currentOrParent)
			{
				return null;
			}
			return currentOrParent.GetComponent<CarSystem_ForkLift>();
		}
	}

	private void Awake()
	{
		moveImg = move_item.GetComponent<Graphic>();
		moveImgBaseColor = moveImg.color;
		moveImgPressColor = moveImgBaseColor;
		moveImgPressColor.a = 1f;
		rotImg = rot_item.GetComponent<Graphic>();
		rotImgBaseColor = rotImg.color;
		rotImgPressColor = rotImgBaseColor;
		rotImgPressColor.a = 1f;
	}

	private void OnEnable()
	{
		move_root.gameObject.SetActive(true);
		// Cleared so the track image is resynced to the lift on the first frame a lift is found
		// after each enable.
		wasInit = false;
	}

	private void LateUpdate()
	{
		if (!wasInit && getLift)
		{
			UpLiftImgPosRot(getLift);
			wasInit = true;
		}
		if (move_item_press_zone.isNowPressed)
		{
			UpMove();
		}
		else
		{
			pos_txt.enabled = false;
			moveImg.color = moveImgBaseColor;
		}
		if (rot_item.isNowPressed)
		{
			UpRot();
			return;
		}
		rot_txt.enabled = false;
		rotImg.color = rotImgBaseColor;
	}

	private void UpRot()
	{
		CarSystem_ForkLift getLift = this.getLift;
		if (!getLift)
		{
			return;
		}
		rotImg.color = rotImgPressColor;
		// Nothing happens until the finger moves from where it landed; then the gap between finger
		// angle and current target is stored, so the lift keeps its angle instead of jumping to
		// the finger.
		if (!rot_txt.enabled)
		{
			if (rot_item.pressPos == rot_item.posWhenPress)
			{
				return;
			}
			offsetRot = GetRotByPress() - getLift.targetRot;
			rot_txt.enabled = true;
		}
		float rotByPress = GetRotByPress();
		getLift.SetTargetRot(rotByPress - offsetRot);
		// The cast truncates toward zero, e.g. 12.7 shows 12.
		rot_txt.text = ((int)getLift.targetRot).ToString();
		UpLiftImgPosRot(getLift);
	}

	private void UpMove()
	{
		CarSystem_ForkLift getLift = this.getLift;
		if (!getLift)
		{
			return;
		}
		moveImg.color = moveImgPressColor;
		if (!pos_txt.enabled)
		{
			if (move_item_press_zone.pressPos == move_item_press_zone.posWhenPress)
			{
				return;
			}
			offsetPos = GetPosByPress() - getLift.targetPos;
			pos_txt.enabled = true;
		}
		getLift.SetTargetPos(GetPosByPress() - offsetPos);
		pos_txt.enabled = true;
		pos_txt.text = hString.TrimAfterDot(getLift.targetPos.ToString(), 1u) + " m";
		UpLiftImgPosRot(getLift);
	}

	private void UpLiftImgPosRot(CarSystem_ForkLift lift)
	{
		// Maps targetPos to 0..1 over minPos..maxPos; if minPos were -1 and maxPos 3, a targetPos
		// of 1 gives 2/4 = 0.5, putting the handle halfway along the travel left inside move_root.
		float num = (lift.targetPos + Math.Abs(CarSystem_ForkLift.minPos)) / (Math.Abs(CarSystem_ForkLift.minPos) + CarSystem_ForkLift.maxPos);
		Vector2 anchoredPosition = move_item.anchoredPosition;
		anchoredPosition.y = num * (move_root.sizeDelta.y - move_item.sizeDelta.y);
		move_item.anchoredPosition = anchoredPosition;
		move_root.transform.localRotation = Quaternion.Euler(0f, 0f, 0f - lift.targetRot);
	}

	private float GetRotByPress()
	{
		Vector2 pressPos = rot_item.pressPos;
		return nHelp.MouseToLocal(buttonRoot, pressPos, false).x * CarSystem_ForkLift.maxAngle;
	}

	private float GetPosByPress()
	{
		Vector2 pressPos = move_item_press_zone.pressPos;
		// This reverses the mapping in UpLiftImgPosRot: local y is scaled by the full span, then
		// shifted down by |minPos|.
		return nHelp.MouseToLocal(move_root, pressPos, false).y * (Math.Abs(CarSystem_ForkLift.minPos) + CarSystem_ForkLift.maxPos) - Math.Abs(CarSystem_ForkLift.minPos);
	}
}
