/*
 * Android interstitial callbacks whose constructor accepts a listener and ignores it.
 */
namespace AppodealAds.Unity.Android
{
    using AppodealAds.Unity.Common;

    public class AppodealInterstitialCallbacks
    {
        public AppodealInterstitialCallbacks(IInterstitialAdListener listener)
        {
        }

    }
}
