/*
 * Shows the progress of a timed car delivery as a moving bar and a percentage. StartDelivery runs
 * a coroutine that computes the elapsed fraction of the wait, which Update displays and which can
 * also drive an App_DeliveryCar progress bar. When the time is up it asks CarShop_Item to create
 * the car and then destroys this object. Each instance stays in deliverys from Awake to OnDestroy,
 * so isNowDeliveryg can tell whether a car file is already on its way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DeliveryCarUI : MonoBehaviour
{
	string file_name;

	static internal List<DeliveryCarUI> deliverys = new List<DeliveryCarUI>();

	float cur_alpha;
 [SerializeField] Text _percent;
 [SerializeField] RectTransform _progressRect;
 RectTransform _progressRectParent;
	Canvas _canvas;
	private void Awake()
	{
		_canvas = GetComponent<Canvas>();
		hVR.ApplyNoZTestMat(transform);
		_progressRectParent = _progressRect.parent.GetComponent<RectTransform>();
		deliverys.Add(this);
	}



	void OnDestroy()
	{
		deliverys.Remove(this);
		if (App_DeliveryCar.me) {
			App_DeliveryCar.me.UpGUI();
		}
	}

	void Update ()
	{
		hVR.UpToVr(_canvas);

		float w = _progressRectParent.rect.width;
		_progressRect.anchoredPosition = new Vector2(w * cur_alpha, _progressRect.anchoredPosition.y);
		_percent.text = (int)(cur_alpha * 100) + "%";
	}

	public void StartDelivery(float seconds, string car_file_name, App_DeliveryCar app_delivery = null)
	{
		StartCoroutine(DeliveryCar(seconds, car_file_name, app_delivery));
	}

	internal static bool isNowDeliveryg(string file_name)
	{
		for (int i = 0; i < deliverys.Count; i++) {
			if (deliverys[i].file_name == file_name) {
				return true;
			}
		}
		return false;
	}

	private IEnumerator DeliveryCar(float waitSeconds, string set_file_name, App_DeliveryCar app_delivery)
	{
		file_name = set_file_name;
		float startTime = nTime.Ms;
		while (true) {
			float pTime = nTime.Ms - startTime;
			float pTimeSeconds = pTime / 1000f;
			// With a 10 second wait and 2500 ms elapsed, cur_alpha is 0.25: the bar sits a quarter
			// of its parent's width along and the text reads 25%.
			cur_alpha = pTimeSeconds / waitSeconds;
			if (app_delivery) {
				app_delivery.progress.sizeDelta = nHelp.Mul(app_delivery.progressBarSize, new Vector2(Mathf.Clamp01(cur_alpha), 1));
			}
			if (pTimeSeconds >= waitSeconds) {
				break;
			}
			yield return null;
        }
        // The object is destroyed whether or not creation succeeds; a failure only delays that by
        // one frame.
        if (!CarShop_Item.CreateDeliveryCar(file_name, false))
        {
            yield return null;
        }
		Destroy(gameObject);
	}
}
