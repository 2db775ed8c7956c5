/*
 * Maps game events to event-triggered interstitial requests; mission begin and restart fade the
 * panel in twice as fast and skip the disable-ads offer afterwards.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AdsByEvent
{
	public enum From
	{
		Ignore,
		Mis_Begin,
		Mis_Restart,
		Mis_Close,
		AfterDead,
		EnterCar_Offline
	}

	public static void Show(From setFrom)
	{
		
		if (!Ads.me)
		{
			return;
		}

		bool canShowDisableAdsAfterAds = true;
		float uiShowSpeed = 1;

		if (setFrom == From.Mis_Begin || setFrom == From.Mis_Restart)
		{
			canShowDisableAdsAfterAds = false;
			uiShowSpeed = 2;
		}

		Ads.me.CanShowAdByEvent(setFrom.ToString(), canShowDisableAdsAfterAds, uiShowSpeed);
	}

	internal static void PlayerEnterCar()
	{
		// если реклама уже была, и она будет в - Ads.me.settings.ads_by_event_enter_car_offline_period - то игнорровать для этого события и не кричаь
		if (!Ads.me || NetManager.isOnlineClient)
			return;

		// Offline only: entering a car asks for an ad once the configured period of ad clock has
		// passed since the last one.
		if (Ads.me.ms - Ads.me.last_time_show >= Ads.me.settings.ads_by_event_enter_car_offline_period)
			Show(From.EnterCar_Offline);
	}
}
