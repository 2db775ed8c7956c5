/*
 * A horizontal bar showing _currentValue as a share of _startValue. Init sets the maximum and the
 * label, Change feeds new values, and Update resizes the fill within RectParent. The fill turns
 * DangerColor below 25% and blinks at or below 10%.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgressUI : MonoBehaviour
{
	public Localize Text;

	public RectTransform Rect;

	public Image Image;

	public RectTransform RectParent;

	public Color NormalColor;

	public Color DangerColor;

	[SerializeField]
	private float _startValue;

	[SerializeField]
	private float _currentValue;

	private Canvas _canvas;

	private float _blinkAlpha;

	private bool _isVisible = true;

	private void Awake()
	{
		_canvas = GetComponent<Canvas>();
		hVR.ApplyNoZTestMat(base.transform);
	}

	private void Update()
	{
		hVR.UpToVr(_canvas, false);
		// A zero start value skips every update, so there is no division by zero.
		if (Math.Abs(_startValue) > 0f)
		{
			// Example: a 200 px parent with 30 of 120 gives 50 px. The result is clamped to 0 to
			// the parent's width.
			float width = RectParent.sizeDelta.x * _currentValue / _startValue;
			width = Mathf.Clamp(width, 0f, RectParent.sizeDelta.x);
			Vector2 sizeDelta = new Vector2(width, Rect.sizeDelta.y);
			Rect.sizeDelta = sizeDelta;
			float percent = _currentValue * 100f / _startValue;
			Image.color = ((percent < 25f) ? DangerColor : NormalColor);
			if (percent <= 10f)
			{
				// Each time the accumulator reaches 1, visibility flips. Above 10% the fill stays
				// visible.
				_blinkAlpha += nTime.deltaTimeAlpha * 0.1f;
				if (_blinkAlpha >= 1f)
				{
					_blinkAlpha = 0f;
					_isVisible = !_isVisible;
				}
			}
			else
			{
				_isVisible = true;
			}
			Image.enabled = _isVisible;
		}
	}

	public void Init(float startValue, string text)
	{
		_startValue = startValue;
		Text.text = text;
	}

	public void Change(float currVal)
	{
		_currentValue = currVal;
	}
}
