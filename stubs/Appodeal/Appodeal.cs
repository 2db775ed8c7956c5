// Stand-in for the Appodeal ads SDK (the parts src does not declare itself): no ad ever loads, show refuses.
namespace AppodealAds.Unity.Api
{
	public static class Appodeal
	{
		public const int INTERSTITIAL = 3;
		public const int REWARDED_VIDEO = 128;

		public static bool isLoaded(int adTypes) => false;
		public static void cache(int adTypes) { }
		public static bool show(int adTypes, string placement) => false;
	}
}

namespace AppodealAds.Unity.Common
{
	// Listener contracts; the stand-in never loads an ad, so it never calls them.
	public interface IInterstitialAdListener { }
	public interface IRewardedVideoAdListener { }
	public interface IBannerAdListener { }
	public interface IMrecAdListener { }
	public interface INonSkippableVideoAdListener { }
	public interface IPermissionGrantedListener { }
	public interface IAppodealAdsClient { }
}

namespace AppodealAds.Unity.Dummy
{
	public class DummyClient : AppodealAds.Unity.Common.IAppodealAdsClient { }
}
