/*
 * An icon that shows a whole-number health value for 400 ms. It starts at a random screen offset
 * and drifts outward along that offset's direction at a twentieth of the screen height per second.
 */
using TMPro;
using UnityEngine;

public class UI_EventIcon_LiveChanget : UI_EventIcon
{
	public float minMaxRandomAnge = 20f;

	public float minMaxRandomPos = 30f;

	private Vector2 moveDir;

	private Vector2 posOffset;

	public TextMeshProUGUI live;

	private void Awake()
	{
		// Example: 1080 / 30 = 36, so each axis gets up to ±36 px. A zero offset normalises to
		// zero and does not drift.
		float range = (float)Screen.height / minMaxRandomPos;
		posOffset = new Vector2(mRandom.Range(0f - range, range), mRandom.Range(0f - range, range));
		moveDir = posOffset.normalized;
	}

	protected override Vector2 GetPosOffset(float screenW, float screenH)
	{
		float seconds = (nTime.GameThisFrame - timeCreated) / 1000f;
		return posOffset + moveDir * (screenH / 20f * seconds);
	}

	internal override float GetLiveTime()
	{
		return 400f;
	}

	public static void Create(Vector3 targetPos, float live)
	{
		// The type test skips SetLive when creation returned null or the clone lacks this
		// component.
		if (!NetManager.isServer && CreateBase(targetPos, Nuligine.me.ui.EventLiveChanget) is UI_EventIcon_LiveChanget icon)
		{
			icon.SetLive(live);
		}
	}

	/// <summary>
	/// The int cast truncates, so 12.9 shows "12".
	/// </summary>
	private void SetLive(float setLive)
	{
		((TMP_Text)live).text = ((int)setLive).ToString();
	}

	public static void CreateForNetControl(NetControl netControl, float live)
	{
		if (!NetManager.isServer && CreateForNetControlBase(netControl, Nuligine.me.ui.EventLiveChanget) is UI_EventIcon_LiveChanget icon)
		{
			icon.SetLive(live);
		}
	}
}
