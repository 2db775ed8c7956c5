/*
 * A hue/saturation/value colour picker: a hue strip and a saturation-value square are drawn into
 * generated textures, and the current colour is held in the hsv vector, with alpha taken from the
 * opacity slider. While the panel is active, Update reads mouse drags, keypad and arrow keys and
 * joystick input in a fixed order and then fires eventUp. Every change goes through SetHSV or
 * SetOpacity, which move the markers and redraw the square only when the hue changes. SetAlphaEdit
 * and SetMettalicEdit choose which sliders are shown, and UpSize then shrinks the panel from the
 * size captured in Awake.
 */
using System;
using UnityEngine;

public class MenuColorPicker : MenuSetTopGroup
{
	public delegate void Up();

	/// <summary>
	/// Set in Awake and OnEnable, and cleared on disable or destroy only while it still points at
	/// this instance, so a later picker is never cleared by an older one.
	/// </summary>
	private static MenuColorPicker lastCreate;

	internal Color panelColor;

	internal Color textColor;

	public UnityEngine.UI.Image panel;

	public UnityEngine.UI.RawImage hRoot;

	public UnityEngine.UI.RawImage hPoint;

	public UnityEngine.UI.RawImage svRoot;

	public UnityEngine.UI.RawImage svPoint;

	public MenuSliderPanel opacity;

	public MenuSliderPanel gloss;

	public MenuSliderPanel mettalic;

	/// <summary>
	/// x is hue, y is saturation and z is value; the input paths clamp each to 0..1.
	/// </summary>
	private Vector3 hsv;

	/// <summary>
	/// The area the current mouse press began on, chosen on the press-down frame and kept while the
	/// button is held, so dragging past the edge keeps editing the same area.
	/// </summary>
	private UnityEngine.Object menuPressOver;

	internal JoyStick useJoy;

	/// <summary>
	/// Captured once in Awake; UpSize always subtracts from this base, so repeated toggles do not
	/// keep shrinking the panel.
	/// </summary>
	private Vector2 baseSizeDelta;

	internal MenuColorPicker.Up eventUp;

	internal override bool isNeedReplaceCurMenu(MenuSetTopGroup menu)
	{
		return false;
	}

	internal void Awake()
	{
		MenuColorPicker.lastCreate = this;
		UnityEngine.UI.RawImage rawImage = this.hRoot;
		UnityEngine.UI.RawImage rawImage2 = this.svRoot;
		// White tint with the existing alpha, so the generated textures show their own colours.
		Color color = new Color(1f, 1f, 1f, this.hRoot.color.a);
		rawImage2.color = color;
		rawImage.color = color;
		// Must run before SetAlphaEdit, because UpSize reads this base size.
		this.baseSizeDelta = this.panel.rectTransform.sizeDelta;
		this.SetAlphaEdit(false);
		this.InitH();
		this.UpdateSV();
	}

	private new void OnEnable()
	{
		base.OnEnable();
		MenuColorPicker.lastCreate = this;
	}

	private void OnDisable()
	{
		if (MenuColorPicker.lastCreate == this)
		{
			MenuColorPicker.lastCreate = null;
		}
	}

	private void OnDestroy()
	{
		UnityEngine.UI.RawImage rawImage = this.svRoot;
		UnityEngine.UI.RawImage rawImage2 = this.hRoot;
		UnityEngine.Texture texture = null;
		rawImage2.texture = null;
		rawImage.texture = texture;
		if (MenuColorPicker.lastCreate == this)
		{
			MenuColorPicker.lastCreate = null;
		}
	}

	public void PressedClosse()
	{
		this.top_panel.BackPressed();
	}

	/// <summary>
	/// Returns false for every position, so the MenuPress checks that call it never block a press
	/// or hover.
	/// </summary>
	internal static bool IsUnderMouse(Vector2 mouseOrTouchPos)
	{
		return false;
	}

	internal Color GetColor()
	{
		// Example: hsv (0, 1, 1) gives pure red (1, 0, 0), and alpha comes from the opacity
		// slider, not from hsv.
		Color color = Color.HSVToRGB(this.hsv.x, this.hsv.y, this.hsv.z, false);
		return new Color(color.r, color.g, color.b, this.opacity.GetCur());
	}

	public void SetColor(Color setColor)
	{
		Vector3 vector;
		Color.RGBToHSV(setColor, out vector.x, out vector.y, out vector.z);
		// A grey input reports hue 0 from RGBToHSV, so setting grey also moves the hue to 0 and
		// redraws the square.
		if (vector != this.hsv)
		{
			this.SetHSV(vector);
		}
		// Opacity is written only when it differs by more than Mathf.Epsilon, which avoids a
		// redundant slider update.
		if (Mathf.Abs(setColor.a - this.opacity.GetCur()) > Mathf.Epsilon)
		{
			this.SetOpacity(setColor.a);
		}
	}

	private Vector3 GetHSV()
	{
		return this.hsv;
	}

	private void SetHSV(Vector3 set)
	{
		if (this.hsv != set)
		{
			float x = this.hsv.x;
			this.hsv = set;
			// The square depends only on hue, so saturation or value changes just move the markers
			// and skip the costly redraw.
			if (Mathf.Abs(x - this.hsv.x) > Mathf.Epsilon)
			{
				this.UpdateSV();
			}
			this.UpSliderPoses();
		}
	}

	private void SetOpacity(float set)
	{
		if (Mathf.Abs(this.opacity.GetCur() - set) > Mathf.Epsilon)
		{
			this.opacity.SetCur(set, false);
			this.UpSliderPoses();
		}
	}

	private void UpSliderPoses()
	{
		// Marker offsets are fractions of the rect size: on a 200-wide hue strip, hue 0.25 puts
		// the marker at x 50, and the SV marker sits at (width*s, height*v).
		this.hPoint.rectTransform.anchoredPosition = new Vector2(this.hRoot.rectTransform.rect.width * this.GetHSV().x, this.hPoint.rectTransform.anchoredPosition.y);
		this.svPoint.rectTransform.anchoredPosition = new Vector2(this.svRoot.rectTransform.rect.width * this.GetHSV().y, this.svRoot.rectTransform.rect.height * this.GetHSV().z);
	}

	private void Update()
	{
		if (this.panel.gameObject.activeSelf)
		{
			if (Input.GetKey(KeyCode.Mouse0))
			{
				if (Input.GetKeyDown(KeyCode.Mouse0))
				{
					this.menuPressOver = null;
					if (nHelp.isMouseIntersect(this.hRoot.rectTransform, Input.mousePosition))
					{
						this.menuPressOver = this.hRoot;
					}
					else if (nHelp.isMouseIntersect(this.svRoot.rectTransform, Input.mousePosition))
					{
						this.menuPressOver = this.svRoot;
					}
				}
				// Runs every frame while the button is held; when the press began outside both
				// areas, hsv is unchanged and SetHSV does nothing.
				this.UpColorByMousePos(Input.mousePosition);
			}
			this.UpLeftRight();
			this.UpSV();
			this.UpOpacity();
			// Fired every frame the panel is active, whether or not the colour changed.
			if (this.eventUp != null)
			{
				this.eventUp();
			}
		}
	}

	private void UpSV()
	{
		Vector3 hsv = this.GetHSV();
		// Steps are per frame and not scaled by time: full stick or a held Keypad6/Keypad4 moves
		// saturation by 0.02, and value by 0.03 below.
		float num = 0.02f;
		hsv.y += JoyStick.GetValue(JoyStick.But.L_Stick_X_p, this.useJoy) * num - JoyStick.GetValue(JoyStick.But.L_Stick_X_m, this.useJoy) * num;
		hsv.y += (float)((!Input.GetKey(KeyCode.Keypad6)) ? 0 : 1) * num - (float)((!Input.GetKey(KeyCode.Keypad4)) ? 0 : 1) * num;
		num = 0.03f;
		// Stick up (Y_p) raises value and stick down lowers it; Keypad8 and Keypad2 do the same.
		hsv.z -= JoyStick.GetValue(JoyStick.But.L_Stick_Y_m, this.useJoy) * num - JoyStick.GetValue(JoyStick.But.L_Stick_Y_p, this.useJoy) * num;
		hsv.z += (float)((!Input.GetKey(KeyCode.Keypad8)) ? 0 : 1) * num - (float)((!Input.GetKey(KeyCode.Keypad2)) ? 0 : 1) * num;
		hsv.y = Mathf.Clamp01(hsv.y);
		hsv.z = Mathf.Clamp01(hsv.z);
		this.SetHSV(hsv);
	}

	private void UpLeftRight()
	{
		Vector3 hsv = this.GetHSV();
		// Hue moves 0.007 per frame from arrows or keypad 7/1/9/3, and joystick Left/Right add a
		// full step.
		float num = 0.007f;
		hsv.x -= (float)(((!Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.Keypad7) && !Input.GetKey(KeyCode.Keypad1)) ? 0 : 1) * 1) * num;
		hsv.x += (float)(((!Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.Keypad9) && !Input.GetKey(KeyCode.Keypad3)) ? 0 : 1) * 1) * num;
		// Without the D-pad, trigger pressure moves hue by up to 1.5 steps (0.0105); clamping
		// stops hue from wrapping past red.
		hsv.x -= (!JoyStick.GetKey(JoyStick.But.Left, this.useJoy)) ? (0f + JoyStick.GetValue(JoyStick.But.L_Trigger, this.useJoy) * num * 1.5f) : num;
		hsv.x += (!JoyStick.GetKey(JoyStick.But.Right, this.useJoy)) ? (0f + JoyStick.GetValue(JoyStick.But.R_Trigger, this.useJoy) * num * 1.5f) : num;
		hsv.x = Mathf.Clamp01(hsv.x);
		this.SetHSV(hsv);
	}

	private void UpOpacity()
	{
		float num = this.opacity.GetCur();
		float num2 = 0.007f;
		// Shoulder buttons change opacity 0.007 per frame, even while the opacity slider is
		// hidden.
		num -= JoyStick.GetValue(JoyStick.But.L_Button, this.useJoy) * num2;
		num += JoyStick.GetValue(JoyStick.But.R_Button, this.useJoy) * num2;
		this.SetOpacity(Mathf.Clamp01(num));
	}

	private void InitH()
	{
		Rect rect = this.hRoot.rectTransform.rect;
		Vector2 vector = new Vector2(rect.width, rect.height);
		// The texture uses the rect's size truncated to whole pixels, and column i gets hue
		// i/width at full saturation and value.
		int num = (int)vector.x;
		int num2 = (int)vector.y;
		Texture2D texture2D = new Texture2D(num, num2, TextureFormat.ARGB32, false);
		texture2D.wrapMode = TextureWrapMode.Clamp;
		for (int i = 0; i < num; i++)
		{
			float h = (float)i / (float)num;
			for (int j = 0; j < num2; j++)
			{
				texture2D.SetPixel(i, j, Color.HSVToRGB(h, 1f, 1f));
			}
		}
		// makeNoLongerReadable is true, so the hue texture cannot be rewritten afterwards; it is
		// built only once.
		texture2D.Apply(false, true);
		this.hRoot.texture = texture2D;
	}

	private void UpdateSV()
	{
		Rect rect = this.svRoot.rectTransform.rect;
		Vector2 vector = new Vector2(rect.width, rect.height);
		int num = (int)vector.x;
		int num2 = (int)vector.y;
		// The existing square texture is reused after the first call, and Apply below keeps it
		// readable so it can be redrawn on each hue change.
		Texture2D texture2D = (!(this.svRoot.texture != null)) ? new Texture2D(num, num2, TextureFormat.ARGB32, false) : (this.svRoot.texture as Texture2D);
		texture2D.wrapMode = TextureWrapMode.Clamp;
		float x = this.GetHSV().x;
		for (int i = 0; i < num; i++)
		{
			// Columns map to saturation and rows to value: in a 100-wide square, column 50 has
			// saturation 0.5.
			float num3 = (float)i / (float)num;
			for (int j = 0; j < num2; j++)
			{
				float num4 = (float)j / (float)num2;
				texture2D.SetPixel(i, j, Color.HSVToRGB(x, num3, num4));
			}
		}
		texture2D.Apply(false, false);
		this.svRoot.texture = texture2D;
	}

	private void UpColorByMousePos(Vector3 mp)
	{
		Vector3 hsv = this.GetHSV();
		if (this.menuPressOver == this.hRoot)
		{
			// The local point is clamped and used directly as a 0..1 fraction of the rect.
			hsv.x = Mathf.Clamp01(nHelp.MouseToLocal(this.hRoot.rectTransform, mp, false).x);
		}
		else if (this.menuPressOver == this.svRoot)
		{
			Vector2 vector = nHelp.MouseToLocal(this.svRoot.rectTransform, mp, false);
			hsv.y = Mathf.Clamp01(vector.x);
			hsv.z = Mathf.Clamp01(vector.y);
		}
		this.SetHSV(hsv);
	}

	public void SetAlphaEdit(bool alphaEdit)
	{
		this.opacity.gameObject.SetActive(alphaEdit);
		// Alpha mode hides metallic and gloss; SetMettalicEdit hides opacity, so the two modes
		// never show together.
		this.mettalic.gameObject.SetActive(false);
		this.gloss.gameObject.SetActive(false);
		this.UpSize();
	}

	public void SetMettalicEdit(bool setMettalic)
	{
		this.opacity.gameObject.SetActive(false);
		this.mettalic.gameObject.SetActive(setMettalic);
		this.gloss.gameObject.SetActive(setMettalic);
		this.UpSize();
	}

	/// <summary>
	/// The base size fits both metallic and gloss rows: with opacity shown, one opacity row is
	/// removed; with nothing shown, two metallic rows are removed. Example: base height 300 and
	/// rows 40 give 220.
	/// </summary>
	private void UpSize()
	{
		float num = 0f;
		if (this.opacity.gameObject.activeSelf)
		{
			num = this.opacity.panel.rectTransform.sizeDelta.y;
		}
		else
		{
			if (!this.mettalic.gameObject.activeSelf)
			{
				num = this.mettalic.panel.rectTransform.sizeDelta.y * 2f;
			}
		}
		this.panel.rectTransform.sizeDelta = this.baseSizeDelta - new Vector2(0f, num);
	}
}
