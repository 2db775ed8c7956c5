/*
 * A speed readout with an optional progress bar. Init sets the safe band and the label. Change
 * prints the absolute value as a whole number and colours it by that band. ChangeProgressInPercent
 * sets the bar's width as a percentage of its parent's width. Update only shows or hides the bar
 * from IsShowProgress.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedMeterUI : MonoBehaviour
{
	[SerializeField]
	private Localize _text;

	[SerializeField]
	private Text _speedText;

	[SerializeField]
	private Color _normalColorForText;

	[SerializeField]
	private Color _dangerColorForText;

	[SerializeField]
	private float _dangerValueLow;

	[SerializeField]
	private float _dangerValueHigh;

	[SerializeField]
	private float _currentValue;

	[SerializeField]
	private RectTransform _progressRect;

	private RectTransform _progressRectParent;

	[SerializeField]
	private float _progressCurrentValue;

	[SerializeField]
	private Color _normalColorForProgress;

	[SerializeField]
	private Color _dangerColorForProgress;

	public bool IsShowProgress;

	private Canvas _canvas;

	private void Awake()
	{
		_canvas = GetComponent<Canvas>();
		hVR.ApplyNoZTestMat(base.transform);
		// The parent's width is the 100% mark in ChangeProgressInPercent.
		_progressRectParent = _progressRect.parent.GetComponent<RectTransform>();
	}

	private void Update()
	{
		hVR.UpToVr(_canvas, false);
		_progressRect.gameObject.SetActive(IsShowProgress);
	}

	public void Init(float dangerValueHigh, float dangerValueLow, string text)
	{
		_dangerValueHigh = dangerValueHigh;
		_dangerValueLow = dangerValueLow;
		_text.text = text;
	}

	public void Change(float currVal)
	{
		_currentValue = currVal;
		// Normal only when strictly between low and high. Example: with low 10 and high 90, 50 is
		// normal, while 90 or 5 is danger.
		Color color = ((!(_currentValue < _dangerValueHigh) || !(_currentValue > _dangerValueLow)) ? _dangerColorForText : _normalColorForText);
		// Abs shows negative speeds as positive, and "0" rounds, so -12.6 shows "13".
		_speedText.text = Mathf.Abs(_currentValue).ToString("0");
		_speedText.color = color;
	}

	public void ChangeProgressInPercent(float percent)
	{
		float width = _progressRectParent.rect.width;
		// Example: a 300 px parent at 40% gives 120 px. At 10% or below the bar takes the danger
		// colour.
		_progressCurrentValue = width * percent / 100f;
		_progressRect.sizeDelta = new Vector2(_progressCurrentValue, _progressRect.sizeDelta.y);
		_progressRect.GetComponent<Image>().color = ((percent > 10f) ? _normalColorForProgress : _dangerColorForProgress);
	}
}
