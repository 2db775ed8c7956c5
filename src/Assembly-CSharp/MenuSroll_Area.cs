/*
 * A drag-to-scroll menu area. Each frame it finds the content length from its children, sizes
 * scroll_root to fit and places it from scrollAlpha_100, a 0–100 percentage. It also shows the
 * MenuSroll_Bar only when the content overflows. A drag only becomes a scroll once the pointer
 * passes a screen-dependent distance, and the static nowScrolling records which area claimed it.
 * Inertia and the spring back into 0–100 run in ManualFixedUpdate, stepped at the fixed timestep
 * from time gathered through nTime.Ms in Update. While the bar is pressed, it owns the percentage.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSroll_Area : MenuPress
{
	/// <summary>
	/// Shared by every area. Only the area stored here turns pointer motion into scrolling, and a
	/// new press on an area clears it.
	/// </summary>
	public static MenuSroll_Area nowScrolling;

	public MenuSroll_Bar bar;

	public RectTransform scroll_root;

	public RectTransform our_rect;

	public bool isHorizontal;

	public float cur_max_size;

	public float area_size;

	/// <summary>
	/// 0 shows the start of the content and 100 the end. Drags and inertia may push it outside that
	/// range, and UpAlpha pulls it back.
	/// </summary>
	public float scrollAlpha_100;

	/// <summary>
	/// These three tune inertia: mul_val turns a sampled drag change into velocity, mul_vel damps
	/// velocity each step, and minus_val is a constant slowdown applied each step.
	/// </summary>
	public float mul_val = 0.5f;

	public float mul_vel = 0.85f;

	public float minus_val = 0.3f;

	private Vector2 posWhenStartScroll;

	private float percent100_whenStartScroll;

	private float last_offset;

	private float velocity;

	public bool resizeBar;

	private Vector2 sizeBar;

	private RectTransform barRect;

	private float timer;

	private float lastTimeUp;

	private int skip_count;

	private bool wasPres;

	private float cur_offset;

	private bool isHor => isHorizontal;

	public bool isNeedScrollBar
	{
		get
		{
			if (!(cur_max_size <= area_size))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Example: a 1920x1080 screen averages to 1500, and with SettingsResolution.Inches at 15 this
	/// gives 1500 / 15 / 10 = 10 pixels.
	/// </summary>
	internal static float distInPixelsForStartScroll => (Screen.width + Screen.height) * 0.5f / SettingsResolution.Inches / 10f;

	private void Awake()
	{
		barRect = bar.GetComponent<RectTransform>();
		sizeBar = barRect.sizeDelta;
		our_rect = GetComponent<RectTransform>();
	}

	protected override void OnEnable()
	{
		// Restarting the clock here stops time spent disabled from piling into timer and firing a
		// burst of steps.
		lastTimeUp = nTime.Ms;
		base.OnEnable();
	}

	protected override void Update()
	{
		base.Update();
		if (resizeBar)
		{
			barRect.sizeDelta = new Vector2(sizeBar.x, our_rect.sizeDelta.y);
		}
		RectTransform ourRect = GetComponent<RectTransform>();
		area_size = (isHor ? ourRect.sizeDelta.x : ourRect.sizeDelta.y);
		cur_max_size = 0f;
		for (int i = 0; i < scroll_root.transform.childCount; i++)
		{
			RectTransform child = scroll_root.transform.GetChild(i).GetComponent<RectTransform>();
			if (child)
			{
				// Vertical children sit at negative y, so the extent is |y| + height. Example: a
				// child at y -300 with height 50 ends at 350.
				float childEnd = Mathf.Abs(child.anchoredPosition.y) + Mathf.Abs(child.sizeDelta.y);
				if (isHor)
				{
					childEnd = child.anchoredPosition.x + child.sizeDelta.x;
				}
				cur_max_size = Mathf.Max(cur_max_size, childEnd);
			}
		}
		// Only the scroll axis grows to the content; the other axis copies the area.
		scroll_root.sizeDelta = (isHor ? new Vector2(cur_max_size, ourRect.sizeDelta.y) : new Vector2(ourRect.sizeDelta.x, cur_max_size));
		ScrollContent(ourRect);
		bar.gameObject.SetActive(isNeedScrollBar);
		UpPress(ourRect);
		float now = nTime.Ms;
		timer += now - lastTimeUp;
		lastTimeUp = now;
		int steps = 0;
		// At most seven steps run per frame; time left over after that is dropped, so long stalls
		// don't fling the content.
		while (timer >= Time.fixedDeltaTime * 1000f)
		{
			timer -= Time.fixedDeltaTime * 1000f;
			ManualFixedUpdate();
			if (steps++ > 5)
			{
				timer = 0f;
				break;
			}
		}
	}

	private void ManualFixedUpdate()
	{
		UpVel();
		UpAlpha();
		// While pressed, UpVel only samples velocity, so inertia starts on release.
		if (isNowPressed)
		{
			return;
		}
		if (Mathf.Abs(velocity) < 0.1f)
		{
			velocity = 0f;
			return;
		}
		velocity *= mul_vel;
		// Damping, then a fixed pull toward zero. Example: with the defaults, 10 becomes 8.5 - 0.3
		// = 8.2.
		velocity += ((velocity > 0f) ? (0f - minus_val) : minus_val);
		scrollAlpha_100 += velocity;
	}

	private void UpVel()
	{
		if (isNowPressed)
		{
			skip_count++;
			if (skip_count >= 5)
			{
				skip_count = 0;
				// Every fifth step, velocity is the drag offset change since the last sample times
				// mul_val.
				velocity = (cur_offset - last_offset) * mul_val;
				last_offset = cur_offset;
			}
		}
	}

	private void UpPress(RectTransform ourRect)
	{
		if (isNowPressed && isNeedScrollBar)
		{
			if (nowScrolling != this)
			{
				// Presses below the threshold stay as clicks and never claim nowScrolling.
				if (Vector2.Distance(posWhenPress, pressPos) > distInPixelsForStartScroll)
				{
					nowScrolling = this;
					posWhenStartScroll = pressPos;
					percent100_whenStartScroll = scrollAlpha_100;
				}
				return;
			}
			float startY = (isHor ? (nHelp.MouseToLocal_0UP(our_rect, posWhenStartScroll).x * ourRect.sizeDelta.x) : (nHelp.MouseToLocal_0UP(our_rect, posWhenStartScroll).y * ourRect.sizeDelta.y));
			float nowY = (isHor ? (nHelp.MouseToLocal_0UP(our_rect, pressPos).x * ourRect.sizeDelta.x) : (nHelp.MouseToLocal_0UP(our_rect, pressPos).y * ourRect.sizeDelta.y));
			// Pointer travel as a percentage of the scrollable excess. Example: a 200 px drag with
			// 1000 px of content in a 600 px area gives 50%.
			float offset = (startY - nowY) / (isHor ? (scroll_root.sizeDelta.x - ourRect.sizeDelta.x) : (scroll_root.sizeDelta.y - ourRect.sizeDelta.y)) * 100f;
			cur_offset = offset;
			scrollAlpha_100 = percent100_whenStartScroll + offset;
		}
	}

	internal override void isNowPressedChanget()
	{
		// A press that starts on the bar is cancelled here so only the bar handles it.
		if (isNowPressed && bar && nHelp.isMouseIntersect(bar.GetComponent<RectTransform>(), posWhenPress))
		{
			ResetPress();
		}
		else if (isNowPressed)
		{
			nowScrolling = null;
		}
	}

	private void UpAlpha()
	{
		if (bar && bar.isNowPressed)
		{
			return;
		}
		float backSpeed = 0.1f;
		// Each step returns 1 plus 10% of the overshoot, stopping at the bound. Example: -20
		// becomes -17, then -14.3.
		if (scrollAlpha_100 < 0f)
		{
			scrollAlpha_100 += 1f + Mathf.Abs(scrollAlpha_100) * backSpeed;
			if (scrollAlpha_100 > 0f)
			{
				scrollAlpha_100 = 0f;
			}
		}
		else if (scrollAlpha_100 > 100f)
		{
			scrollAlpha_100 -= 1f + Mathf.Abs(100f - scrollAlpha_100) * backSpeed;
			if (scrollAlpha_100 < 100f)
			{
				scrollAlpha_100 = 100f;
			}
		}
	}

	private void ScrollContent(RectTransform ourRect)
	{
		if (!isNeedScrollBar)
		{
			scroll_root.anchoredPosition = new Vector2(0f, 0f);
			return;
		}
		float alpha = scrollAlpha_100 / 100f;
		// Offset = (content - area) * alpha. Example: 1000 px of content in a 600 px area at 50%
		// gives 200.
		float pos = (cur_max_size - (isHor ? ourRect.sizeDelta.x : ourRect.sizeDelta.y)) * alpha;
		scroll_root.anchoredPosition = new Vector2(isHor ? pos : 0f, isHor ? 0f : pos);
	}
}
