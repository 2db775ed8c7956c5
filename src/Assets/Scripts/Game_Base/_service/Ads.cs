/*
 * Schedules interstitial ads on its own ad clock, runs rewarded-video requests and grants their
 * rewards, receiving state through the Appodeal SDK listener callbacks. The `ms` clock advances
 * only while the game is focused, unfaded and not in the escape menu outside the garage, and
 * interstitial timing compares it with last_time_show. The SDK callbacks record state and call
 * VisibleChanget; CheckVisibleWasChanget later recomputes nowVisible, and UpVisibleChanget and
 * CheckDelivery act on the resulting transitions. An interstitial is represented by one
 * ShowInterstitial object that fades a dark panel in, calls the SDK, and closes itself when the ad
 * disappears or never appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class Ads : OnReleaseGameCheck, AppodealAds.Unity.Common.IInterstitialAdListener, AppodealAds.Unity.Common.IRewardedVideoAdListener
{
	public static bool canUseAds { get { return false; } }
	const bool Test_Ads_inEditor = true;

	/// <summary>
	/// Removal is stored as the presence of the "WR" player pref, which adsWasDisabled reads;
	/// passing false deletes the key. Either way interstitials are turned off on the live instance.
	/// </summary>
	public static void SetRemoved(bool setRemoved = true)
	{
		Debug.Log("Ads was removed: " + setRemoved);

		if (setRemoved)
		{
			PlayerPrefs.SetInt("WR", 1);
		}
		else
		{
			PlayerPrefs.DeleteKey("WR");
		}

		PlayerPrefs.Save();

		if (me)
			me.canUseInterstitial = false;
	}

	internal class SettingsTimes
	{
		/// <summary>
		/// Defaults are in milliseconds, e.g. 1.5 min = 90000 ms.
		/// </summary>
		internal float ads_by_time_min_time = 1.5f * 60 * 1000;
		internal float ads_by_time_max_time = 3.5f * 60 * 1000;
		internal float ads_by_time_grow_time = 0.5f * 60 * 1000;


		internal float minTimeBetweenInterstitial = 0.5f * 60 * 1000;

		/// <summary>
		/// Current period for time-based interstitials; starts at the minimum and is reset to it
		/// after a long absence in OnApplicationFocus.
		/// </summary>
		internal float cur_period_between_ads_by_time = 1.5f * 60 * 1000; // 1.5 min
		internal bool isInitAdsTimeRemote;
		internal bool use_ads_by_events;

		public float ads_by_event_enter_car_offline_period = 3 * 60 * 1000;

		/// <summary>
		/// Runs at most once, and only after the remote settings are ready; returning early keeps
		/// the defaults and lets a later call load them. Remote values are in minutes and converted
		/// to ms after logging, e.g. 1.5 becomes 90000.
		/// </summary>
		internal void InitRemoteSettings()
		{
			if (isInitAdsTimeRemote || !bend_RemoteSettings.isReady)
				return;

			isInitAdsTimeRemote = true;
			ads_by_time_min_time = bend_RemoteSettings.GetFloat("ads_by_time_min_time", 1.5f);
			ads_by_time_max_time = bend_RemoteSettings.GetFloat("ads_by_time_max_time", 3.5f);
			ads_by_time_grow_time = bend_RemoteSettings.GetFloat("ads_by_time_grow_time", 1.5f);
			use_ads_by_events = bend_RemoteSettings.GetBool("ads_by_events", false);
			minTimeBetweenInterstitial = bend_RemoteSettings.GetFloat("minTimeBetweenInterstitial", 0.5f);
			ads_by_event_enter_car_offline_period = bend_RemoteSettings.GetFloat("ads_by_event_enter_car_offline_period", 3);

			Debug.Log("ADS config  \n\t ads_by_time_min_time: " + ads_by_time_min_time +
				" \n\t ads_by_time_max_time: " + ads_by_time_max_time +
				" \n\t ads_by_time_grow_time: " + ads_by_time_grow_time + " \n\t " +
				" use_ads_by_events: " + use_ads_by_events +
				" \n\t minTimeBetweenInterstitial: " + minTimeBetweenInterstitial +
				" \n\t ads_by_event_enter_car_offline_period: " + ads_by_event_enter_car_offline_period);

			ads_by_time_min_time *= 60 * 1000; // minutes to ms
			ads_by_time_max_time *= 60 * 1000; // minutes to ms
			ads_by_time_grow_time *= 60 * 1000; // minutes to ms
			minTimeBetweenInterstitial *= 60 * 1000; // minutes to ms
			ads_by_event_enter_car_offline_period *= 60 * 1000; // minutes to ms

			cur_period_between_ads_by_time = ads_by_time_min_time;
		}
	}




	static readonly object look_obj = new object();


	public static bool adsNotDisabled { get { return !adsWasDisabled; } }
	/// <summary>
	/// Read from player prefs on every access, so SetRemoved takes effect at once.
	/// </summary>
	public static bool adsWasDisabled { get { return PlayerPrefs.HasKey("WR"); } }
	/// <summary>
	/// A new interstitial needs no interstitial or rewarded request in progress, interstitials
	/// enabled, ads not removed, and this instance not the network server.
	/// </summary>
	bool isNowPossibleToShowNewInterstitial
	{
		get
		{
			return interstitial == null &&
				rewarded == null &&
				canUseInterstitial &&
				adsWasDisabled == false &&
				!NetManager.isServer;
		}
	}

	internal bool isRewardedReady
	{
		get
		{
			// In the editor a rewarded video is always reported as ready.
			return Application.isEditor || AppodealAds.Unity.Api.Appodeal.isLoaded(AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO);
		}
	}
	bool canUseInterstitial = true;
	internal static bool isNeedFreezeGame
	{
		get
		{
			// The game freezes while any ad is visible or while the pre-ad panel is more than half
			// opaque.
			if (nowVisible)
				return true;

			if (me && me.interstitial != null && me.interstitial.IsFreezeeGame())
				return true;

			return false;
		}
	}

	internal static bool isNeedHideTouches { get { return isNeedFreezeGame; } }



	/// <summary>
	/// One rewarded-video request: what to grant (type plus name, such as a car name or weapon
	/// type), when it was asked for on the ad clock, and the flags CheckDelivery steps through.
	/// </summary>
	internal class Rewarded
	{
		internal Type type;
		internal string name;
		internal float requestTime;
		internal bool wasShowed;
		internal bool wasActualAdsVisibled;
		internal bool is_rewarded_closed;
		internal bool is_finished;

		internal int AddCoins;
		internal int AddDiamonds;

		internal enum Type { None, Car, Gun, NoAds25Min_AndFreeMoney, DisableAds25Min }
	}
	bool isNeedCacheRewardedVideo = true;
	Rewarded rewarded;
	string show_txt_on_gui;

	bool nowInFocus = true;
	public bool test_ShowInterstitial;
	bool isNeedCacheInterstitial;
	float time_lost_focus_time;
	bool isRevardedVisible;
	bool isInterstitialShown;
	bool isSkippbileVisible;
	/// <summary>
	/// Static so other code can read it without the instance; recomputed in CheckVisibleWasChanget.
	/// </summary>
	public static bool nowVisible;
	bool wasChangetToVisible;
	bool wasChangetToUnvisible;

	internal SettingsTimes settings = new SettingsTimes();

	public bool Logging;
	public bool Testing;
	public static Ads me;
	public GameObject time2Ads;
	private Ads_UI adsUI;
	public Ads_UI adsUI_src;



	private void Awake()
	{
		// The single instance used by the static members and by ShowInterstitial.
		me = this;
	}

	private void OnDisable()
	{
		if (interstitial != null)
			interstitial.CloseAndSetNull();
	}

	private void OnDestroy()
	{
		OnDisable();
		me = null;
	}


	float time_show_ads_panel;
	float skipAdsTimeMs;

	/// <summary>
	/// Time-based interstitials count their period from this moment.
	/// </summary>
	void ResetLastTimeShowOnCurTime()
	{
		last_time_show = ms;

	}
	bool wasInited;
	internal float last_time_show;

	/// <summary>
	/// Runs once; setting last_time_show makes the first time-based ad wait a full period.
	/// </summary>
	public void Init()
	{
		if (wasInited)
			return;

		wasInited = true;

		ResetLastTimeShowOnCurTime();

		if (Application.isEditor)
		{
			canUseInterstitial = true;
			return;
		}
	}

	bool visibleWasCahnget_tr2;
	/// <summary>
	/// Ad clock in milliseconds, advanced by UpTime.
	/// </summary>
	internal float ms;
	float last_up_ms;

	/// <summary>
	/// Adds at most 1000 ms per call, so a stall does not jump the clock. The no-ads timer counts
	/// down on real time whatever the focus, while ms advances only when focused, unfaded and not
	/// in the escape menu outside the car garage.
	/// </summary>
	void UpTime()
	{
		float cur_ms = nTime.Ms;
		float delta_real_time_ms = cur_ms - last_up_ms;

		if (delta_real_time_ms > 1000)
			delta_real_time_ms = 1000;

		if (skipAdsTimeMs > 0)
			skipAdsTimeMs -= delta_real_time_ms;

		last_up_ms = cur_ms;

		bool canUpWatchAdsTime = nowInFocus && FadeUI.fadeState == FadeUI.FadeState.Unfaded;

		if (MenuEsc.me && !CarGarageUI.me)
			canUpWatchAdsTime = false;

		if (canUpWatchAdsTime)
			ms += delta_real_time_ms;
	}

	float lastTimeCheckInterstitialLoaded;
	private void Update()
	{
	}

	/// <summary>
	/// Acts on transitions stored by CheckVisibleWasChanget. Becoming visible marks a pending
	/// rewarded video as actually seen, randomizes weather if needed, and on low memory unloads
	/// unused assets for rewarded or skippable ads. Becoming invisible drops a rewarded request
	/// that was seen but never closed and closes any interstitial.
	/// </summary>
	private void UpVisibleChanget()
	{
		bool needWatchAdsUp = wasChangetToVisible || wasChangetToUnvisible;

		if (wasChangetToVisible)
		{
			wasChangetToVisible = false;

			if (isRevardedVisible && rewarded != null)
				rewarded.wasActualAdsVisibled = true;

			WeatherManager.RandomIfNeed();

			if (Settings.isLowMemory())
			{
				if (isSkippbileVisible || isRevardedVisible)
				{
					Settings.UnloadAllUnused();
				}
			}
		}

		if (wasChangetToUnvisible)
		{
			wasChangetToUnvisible = false;

			if (rewarded != null && rewarded.wasActualAdsVisibled && !rewarded.is_rewarded_closed)
			{
				Debug.Log("Ads. Remove Rewarded ask, because now not visible ads!");
				rewarded = null; // it's clear fail - need remove
			}

			if (interstitial != null)
				interstitial.CloseAndSetNull();

			// Backdated by 10 s, so the 30 s throttle in CacheInterstitialIfNeed allows the next
			// check after 20 s.
			lastTimeCheckInterstitialLoaded = nTime.GameThisFrame - 10000;
		}
	

		// Online clients report every visibility change to the server.
		if (needWatchAdsUp && NetManager.isOnlineClient)
			Sent2ServerNowWatchIfNeed();
	}

	internal void ShowDisableBut()
	{
		// Created under the game UI the first time, then reused.
		if (!adsUI)
			adsUI = Instantiate(adsUI_src, GameUI.me.rectUI);

		adsUI.Show();
	}

	private void Sent2ServerNowWatchIfNeed()
	{
		InputControl inpCtrl = InputControl.GetFirstUser();

		// Only a local user whose network input has authority sends the command.
		if (!inpCtrl || !inpCtrl.netInput || !inpCtrl.netInput.hasAuthority)
			return;

		inpCtrl.netInput.Cmd_WatchAds(nowVisible);
	}

	/// <summary>
	/// Advances the rewarded request while no ad is visible. After the video closes, an unfinished
	/// one drops the request; a finished one grants a car (the request stays if creating the
	/// delivery fails, so a later call tries again), a weapon, or coins, diamonds and ad-free
	/// minutes. Before showing, outside the editor the video is shown once the SDK has it loaded;
	/// otherwise the request expires after 60 s of ad clock.
	/// </summary>
	private void CheckDelivery()
	{
		if (rewarded == null)
			return;

		if (rewarded.is_rewarded_closed)
		{
			if (!nowVisible)
			{
				if (!rewarded.is_finished)
					rewarded = null;
				else if (rewarded.type == Rewarded.Type.Car && CarShop_Item.CreateDeliveryCar(rewarded.name))
					rewarded = null;
				else if (rewarded.type == Rewarded.Type.Gun)
				{
					GunShop_Item.Take(hEnum.ToEnum<Weapone.Type>(rewarded.name));
					rewarded = null;
				}
				else if (rewarded.type == Rewarded.Type.NoAds25Min_AndFreeMoney)
				{
					if (rewarded.AddCoins != 0)
						Money.Add(rewarded.AddCoins, "FreeMoney");

					if (rewarded.AddDiamonds != 0)
						Diamonds.Add(rewarded.AddDiamonds, "FreeMoney");

					NoAdsTimeAdd(MenuShop.disableAdsMinutes);
					rewarded = null;
				}
			}
		}
		else if (!rewarded.wasShowed && !nowVisible)
		{
			if (!Application.isEditor && AppodealAds.Unity.Api.Appodeal.isLoaded(AppodealAds.Unity.Api.Appodeal.REWARDED_VIDEO))
			{
				rewarded.wasShowed = true;
				showRewardedVideo();
			}
			else if (ms - rewarded.requestTime > 1000 * 60)
			{
				rewarded = null;
			}
		}
	}

	/// <summary>
	/// Adds minutes to the no-ads timer, resetting a negative remainder to zero first. Example: 10
	/// min left (600000 ms) plus 25 gives 2100000 ms, and the popup 2.5 s later reports 35 minutes.
	/// </summary>
	void NoAdsTimeAdd(int addTime)
	{
		if (addTime < 1)
			return;

		if (skipAdsTimeMs < 0)
			skipAdsTimeMs = 0;

		skipAdsTimeMs += addTime * 60 * 1000;
		StartCoroutine(NoAdsPopup((int)(skipAdsTimeMs / (60 * 1000))));
	}

	IEnumerator NoAdsPopup(int printTime)
	{
		yield return new WaitForSeconds(2.5f);
		GameUI.me.ShowPopup(printTime + "#[ads_minutes_disabled]", 2, false);
	}

	/// <summary>
	/// Когда нужно сделать какое то важное действие, пользователь может расчитывать что оно сработает гарантированно - например
	/// переход на новый экран
	/// В это время и нужно вызывать эту функцию - показ по событиям может быть как включен (тогда может быть показана реклама)
	/// так и быть выключен (в этом случае ничего не произойдет)
	/// </summary>
	public void CanShowAdByEvent(string fromCall, bool canShowDisableAdsAfterAds, float uiShowSpeed)
	{
		// Skipped when event ads are disabled remotely or when less than
		// minTimeBetweenInterstitial of ad clock has passed since the last ad.
		if (!settings.use_ads_by_events || ms - last_time_show < settings.minTimeBetweenInterstitial)
			return;

		if (!isNowPossibleToShowNewInterstitial)
			return;

		showInterstitial(fromCall, canShowDisableAdsAfterAds, uiShowSpeed);
	}

	/// <summary>
	/// Preloads an interstitial and shows one once the current period has passed since
	/// last_time_show, e.g. 100000 ms elapsed against a 90000 ms period.
	/// </summary>
	void UpShowInterstitialByTime()
	{
		if (!isNowPossibleToShowNewInterstitial)
			return;


		CacheInterstitialIfNeed();

		if (ms - last_time_show > settings.cur_period_between_ads_by_time)
		{
			showInterstitial("by_time", true);
		}
	}

	/// <summary>
	/// Asks the SDK at most every 30 s of game time, and caches an interstitial only when none is
	/// loaded; the editor never caches.
	/// </summary>
	private void CacheInterstitialIfNeed()
	{
		if (!canUseInterstitial || nTime.GameThisFrame - lastTimeCheckInterstitialLoaded <= 30000)
			return;

		lastTimeCheckInterstitialLoaded = nTime.GameThisFrame;

		if (Application.isEditor || AppodealAds.Unity.Api.Appodeal.isLoaded(AppodealAds.Unity.Api.Appodeal.INTERSTITIAL))
			return;

		AppodealAds.Unity.Api.Appodeal.cache(AppodealAds.Unity.Api.Appodeal.INTERSTITIAL);
	}


	public static string removeAdsPrice = null;

	/// <summary>
	/// onRewardedVideoFailedToLoad sets the flag again, so Init is attempted after each load
	/// failure.
	/// </summary>
	internal void CacheRewardedVideoIfNeed()
	{
		if (isNeedCacheRewardedVideo)
		{
			isNeedCacheRewardedVideo = false;
			Init();
		}
	}

	public void OnGUI_Manual()
	{
		if (show_txt_on_gui == null)
			return;

		// Debug label at the top centre, 300 px wide.
		GUI.Button(new Rect(Screen.width / 2 - 150, 50, 300, 40), show_txt_on_gui);
	}

	/// <summary>
	/// Acts only before Init has run; pushing last_time_show 30 s ahead delays the next time-based
	/// interstitial.
	/// </summary>
	internal void VideoMoney()
	{
		if (wasInited)
			return;

		Init();

		float add = 1000 * 30;

		last_time_show = ms + add;
		showRewardedVideo();
	}

	/// <summary>
	/// A request already shown returns null and is left unchanged. Otherwise name, type and request
	/// time are overwritten, so a new call replaces a pending request that has not been shown.
	/// </summary>
	internal Rewarded ShowRewardedVideo(string rewardedName, Rewarded.Type type)
	{
		if (rewarded == null)
			rewarded = new Rewarded();

		if (rewarded.wasShowed)
			return null;

		rewarded.name = rewardedName;
		rewarded.type = type;
		rewarded.requestTime = ms;

		Init();

		CacheRewardedVideoIfNeed();

		return rewarded;
	}

	/// <summary>
	/// True only for a pending request with the same type and name.
	/// </summary>
	internal bool isWillThisRewarded(string name, Rewarded.Type type)
	{
		if (rewarded == null)
			return false;

		return rewarded.type == type && rewarded.name == name;
	}

	void showRewardedVideo()
	{
	}

	public void showInterstitial(string setFrom, bool canShowDisableAdsAfterAds, float setUiShowSpeed = 1)
	{
	}

	/// <summary>
	/// Returning after more than 20 minutes away resets the ad period to its minimum and restarts
	/// the wait, so a full minimum interval passes before the next time-based ad. The
	/// time_lost_focus_time &gt; 0 check skips focus gains before any loss was recorded.
	/// </summary>
	private void OnApplicationFocus(bool hasFocus)
	{
		nowInFocus = hasFocus;

		float elapsedUnfocusedTimeMs = nTime.Ms - time_lost_focus_time;

		if (!Application.isEditor)
			Debug.Log("Ad.OnApplicationFocus nowVisible: " + nowVisible + ", OnApplicationFocus " + (hasFocus) + " adMs: " + ms + (hasFocus ? " ElapseMs: " + elapsedUnfocusedTimeMs : " "));

		if (hasFocus && time_lost_focus_time > 0)
		{
			if (elapsedUnfocusedTimeMs > 20 * 60 * 1000) // 20 minut
			{
				settings.cur_period_between_ads_by_time = settings.ads_by_time_min_time;
				ResetLastTimeShowOnCurTime(); // before next check for ad - need fist interval
			}
		}
		else if (!hasFocus)
		{
			time_lost_focus_time = nTime.Ms;
		}
	}



	internal static void MenuEscClosed()
	{
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		Debug.Log("Ad. OnApplicationPause nowVisible: " + pauseStatus + ", OnApplicationPause " + (pauseStatus));
	}



	/// <summary>
	/// Called from SDK callbacks and the close button; it only sets a flag under look_obj, and
	/// CheckVisibleWasChanget does the work later.
	/// </summary>
	void VisibleChanget()
	{
		lock (look_obj)
		{
			visibleWasCahnget_tr2 = true;
		}
	}
	/// <summary>
	/// Consumes the flag under the same lock, then derives nowVisible from the three visibility
	/// flags: any set flag makes to_log non-empty. Time scale, listener volume and camera state are
	/// refreshed, and one-shot transition flags are stored for UpVisibleChanget.
	/// </summary>
	void CheckVisibleWasChanget()
	{
		lock (look_obj)
		{
			if (!visibleWasCahnget_tr2)
				return;

			visibleWasCahnget_tr2 = false;
		}

		bool wasNowVisible = nowVisible;

		string to_log = string.Empty;

		if (isRevardedVisible)
		{
			to_log += "isRevardedVisible";
		}

		if (isInterstitialShown)
		{
			to_log += "isInterstitialShown";
		}

		if (isSkippbileVisible)
		{
			to_log += "isSkippbileVisible";
		}

		Debug.Log("-------------- Ads update visible, now visible: " + to_log + "  wasVisible: " + wasNowVisible);

		nowVisible = !string.IsNullOrEmpty(to_log);

		if (nowVisible)
		{
			if (interstitial != null)
			{
				// Confirms the SDK displayed the ad, which stops ShowInterstitial's 4 s no-show
				// timeout.
				interstitial.adsWasVisibleAfterCallShow = true;
				if (!wasNowVisible)
					interstitial.NowInFocus();
			}
		}

		nTime.UpTimeScale();
		SettingsValues.me.sound.UpListnerVolume();
		Cam.me.CheckUnityCamState();

		wasChangetToVisible = !wasNowVisible && nowVisible;
		wasChangetToUnvisible = wasNowVisible && !nowVisible;


	}

	ShowInterstitial interstitial;

	public void onInterstitialClosed()
	{
		isInterstitialShown = false;

		VisibleChanget();

		MonoBehaviour.print("Interstitial closed");
	}

	public void onInterstitialFailedToLoad()
	{
		isNeedCacheInterstitial = true;
		MonoBehaviour.print("Interstitial failed");
	}

	public void onInterstitialShown()
	{
		isInterstitialShown = true;

		VisibleChanget();

		MonoBehaviour.print("Interstitial opened");
	}

	public void onInterstitialClicked()
	{
		MonoBehaviour.print("Interstitial clicked");
	}

	public void onInterstitialExpired()
	{
		MonoBehaviour.print("onInterstitialExpired");
	}

	public void onInterstitialLoaded(bool isPrecache)
	{
		MonoBehaviour.print("Interstitial loaded: " + isPrecache);
	}

	public void onRewardedVideoFailedToLoad()
	{
		isNeedCacheRewardedVideo = true;
		MonoBehaviour.print("Rewarded Video failed");
	}

	public void onRewardedVideoShown()
	{
		isRevardedVisible = true;

		VisibleChanget();

		MonoBehaviour.print("Rewarded Video opened");
	}

	public void onRewardedVideoFinished(double amount, string name)
	{
		MonoBehaviour.print("Rewarded Video finished, amount: :" + amount + " name " + name);
	}

	public void onRewardedVideoLoaded(bool precache)
	{
		MonoBehaviour.print("Rewarded Video loaded, precache: " + precache);
	}

	public void onRewardedVideoExpired()
	{
		MonoBehaviour.print("onRewardedVideoExpired");
	}

	public void onRewardedVideoClosed(bool finished)
	{
		if (rewarded != null)
		{
			MonoBehaviour.print("onRewardedVideoClosed.Rewarded, request name " + rewarded.name + " finished " + finished);
			// CheckDelivery grants or drops the request once nothing is visible.
			rewarded.is_rewarded_closed = true;
			rewarded.is_finished = finished;
		}
		else
			MonoBehaviour.print("onRewardedVideoClosed, but rewarded == null! some FAIL");

		isRevardedVisible = false;

		VisibleChanget();
	}

	/// <summary>
	/// Dark panel shown before an interstitial. Update fades it in on the ad clock, calls the SDK
	/// once it is nearly opaque, then watches visibility and closes itself through CloseAndSetNull.
	/// </summary>
	class ShowInterstitial
	{
		public string callFrom;
		bool wasShowed;
		GameObject ui;
		Image ui_image;
		MenuButtonEvent close_but;
		float initTime;
		float alpha_img;
		float adsWasVisibledTime;
		internal bool canShowDisableAdsAfterAds;
		float becomeFocusBackTime;
		float showAdsTime;
		internal bool adsWasVisibleAfterCallShow;

		public bool IsFreezeeGame()
		{
			return alpha_img > 0.5f;
		}

		internal float uiShowSpeed = 1;

		public ShowInterstitial(string setFrom)
		{
			callFrom = setFrom;

			if (!ui)
			{
				// Built from the time2Ads prefab; its close button stays hidden until focus
				// returns from a visible ad.
				ui = Instantiate(me.time2Ads, GameUI.me.rectUI);
				ui_image = ui.transform.Find("scale").Find("back pannel").GetComponent<Image>();
				close_but = ui.GetComponentInChildren<MenuButtonEvent>();
				close_but.CallBackEvent = new MenuButtonEvent.CallBackEventType(CloseButPressed);
				close_but.gameObject.SetActive(false);
			}

			initTime = me.ms;
			ui.gameObject.SetActive(true);
			alpha_img = 0;
			nTime.UpTimeScale();

			// Hides the disable-ads panel while this one is up.
			if (me.adsUI)
				me.adsUI.gameObject.SetActive(false);
		}

		/// <summary>
		/// Treats the interstitial as hidden and reports the event; the visibility handling then
		/// closes this object.
		/// </summary>
		void CloseButPressed(MenuButtonEvent but)
		{
			me.isInterstitialShown = false;
			me.VisibleChanget();
			bend_Client.SendEvent("Ads", "Fail", "Manual Press Close, After Focus Back", bend.LogType.Warning);
		}

		/// <summary>
		/// Runs once. In the editor a coroutine stands in for a 3 s ad by calling the shown and
		/// closed callbacks.
		/// </summary>
		public void ShowIfNeed()
		{
			if (wasShowed)
				return;

			wasShowed = true;
			adsWasVisibledTime = me.ms;
			showAdsTime = nTime.Ms;

			bend_Client.SendEvent("Ads", "Interstitial", callFrom, bend.LogType.None);
			Thread.Sleep(100);

			Debug.Log("ads ------ show INTERSTITIAL, uiShowSpeed: " + uiShowSpeed + " canShowDisableAdsAfterAds: " + canShowDisableAdsAfterAds);

			if (Application.isEditor)
			{
				me.StartCoroutine(TestEditorAds());
				return;
			}

			AppodealAds.Unity.Api.Appodeal.show(AppodealAds.Unity.Api.Appodeal.INTERSTITIAL, "");
		}

		IEnumerator TestEditorAds()
		{
			Debug.Log("TestEditorShowAds");
			me.onInterstitialShown();

			float t = nTime.Ms;

			while (nTime.Ms - t < 3000)
				yield return null;

			me.onInterstitialClosed();
		}

		/// <summary>
		/// Can open the disable-ads panel when its creator allowed it; the time scale is refreshed
		/// because isNeedFreezeGame no longer sees this object.
		/// </summary>
		public void CloseAndSetNull()
		{
			if (ui)
				Destroy(ui.gameObject);

			ui = null;
			me.interstitial = null;

			if (canShowDisableAdsAfterAds)
				me.ShowDisableBut();

			nTime.UpTimeScale();
		}

		internal void Update()
		{
			if (!wasShowed)
			{
				// With uiShowSpeed 1 the delay is 700 ms, then alpha rises over 1400 ms, passing
				// 0.95 and triggering the ad at about 2030 ms of ad clock; speed 2 halves both, to
				// about 1015 ms. The image alpha stops at 0.9.
				float delay = 700 / uiShowSpeed;
				alpha_img = me.ms - initTime > delay ? Mathf.Clamp01((me.ms - initTime - delay) / (delay * 2)) : 0;
				nTime.UpTimeScale();

				float grey = 0.15f;
				ui_image.color = new Color(grey, grey, grey, Mathf.Min(alpha_img, 0.9f));

				if (alpha_img > 0.95)
					ShowIfNeed();
			}
			else
			{
				// While the ad is visible its time is refreshed and the close button appears 500
				// ms after focus returned; if the SDK never reported it visible within 4000 ms of
				// real time, it closes with a failure event.
				if (nowVisible)
				{
					adsWasVisibledTime = me.ms;

					if (becomeFocusBackTime > 1 && nTime.Ms - becomeFocusBackTime > 500)
						close_but.gameObject.SetActive(true);
				}
				else if (!adsWasVisibleAfterCallShow && showAdsTime > 1 && nTime.Ms - showAdsTime > 4000)
				{
					bend_Client.SendEvent("Ads", "Fail", "Ads not appear over 4 sec, after call show", bend.LogType.Warning);
					CloseAndSetNull();
					return;
				}

				// Closes once the ad has been gone for 2000 ms of ad clock.
				if (me.ms - adsWasVisibledTime > 2000)
					CloseAndSetNull();
			}
		}

		public void NowInFocus()
		{
			// Recorded only after show was called.
			if (wasShowed)
				becomeFocusBackTime = nTime.Ms;
		}
	}
}
