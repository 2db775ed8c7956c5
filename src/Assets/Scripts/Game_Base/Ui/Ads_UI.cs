/*
 * Panel shown after an interstitial that offers either a rewarded video, which disables ads for a
 * while and adds coins, or the remove-ads purchase. It shows a spinner while a video is pending
 * and hides itself after five seconds unless a matching rewarded request is still open.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class Ads_UI : MonoBehaviour
{
	public GameObject disableTxt;
	public GameObject removeTxt;

	public Localize disable25Min;
	public Localize removeAdsTxt;

	bool wasInitedDisableTxt;
	float showTime;
	public Transform loadingImg;

	void Awake()
	{
		removeAdsTxt.text = "#[remove_ads]: " + Ads.removeAdsPrice;
	}

	private void OnDisable()
	{
		Debug.Log("Hide - Disable Ads Ask (Ads_UI)");
	}

	internal void Show()
	{
		Debug.Log("Show Disable Ads Ask (Ads_UI)");

		// When the disable text can be built, consecutive calls alternate: with removeTxt active
		// the disable option is shown and removeTxt hidden, so the next call shows the remove
		// option.
		bool canShowDisAdsBut = removeTxt.activeSelf;
		if (canShowDisAdsBut && !InitDisableMinutes())
			canShowDisAdsBut = false;


		disableTxt.gameObject.SetActive(canShowDisAdsBut);
		removeTxt.gameObject.SetActive(!canShowDisAdsBut);

		loadingImg.gameObject.SetActive(false);

		gameObject.SetActive(true);
		showTime = nTime.Ms_thisFrame;
		enabled = true;
	}

	private void Update()
	{
		loadingImg.localRotation = Quaternion.Euler(0, 0, nTime.Ms * 0.6f);

		if (nTime.Ms_thisFrame - showTime > 5000)
		{
			if (disableTxt.activeSelf && Ads.me.isWillThisRewarded("FreeMoney", Ads.Rewarded.Type.NoAds25Min_AndFreeMoney))
				return;

			gameObject.SetActive(false);
		}
	}

	bool InitDisableMinutes()
	{
		// Success is cached, so the coin suffix is appended only once.
		if (wasInitedDisableTxt)
			return true;

		if (MenuShop.SetTextDisableAds25Min(disable25Min))
		{
			wasInitedDisableTxt = true;
			disable25Min.text += " +2500 #[Coins]";
		}

		return wasInitedDisableTxt;
	}

	public void UserPressed()
	{
		if (removeTxt.activeSelf)
		{
			gameObject.SetActive(false);
			InApp.me.Buy(GameType.InAppName(InApp.Type.RemoveAds));
			return;
		}

		// A request already pending for this reward is not repeated.
		if (Ads.me.isWillThisRewarded("FreeMoney", Ads.Rewarded.Type.NoAds25Min_AndFreeMoney))
			return;
		
		var rewarded = Ads.me.ShowRewardedVideo("FreeMoney", Ads.Rewarded.Type.NoAds25Min_AndFreeMoney);

		if (rewarded != null)
			rewarded.AddCoins = 2500;

		loadingImg.gameObject.SetActive(true);

	}
}
