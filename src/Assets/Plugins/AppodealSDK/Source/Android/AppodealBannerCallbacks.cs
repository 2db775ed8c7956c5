/*
 * Android banner callbacks whose constructor accepts a listener and ignores it.
 */
namespace AppodealAds.Unity.Android
{
    using AppodealAds.Unity.Common;

    public class AppodealBannerCallbacks
    {
        public AppodealBannerCallbacks(IBannerAdListener listener)
        {
        }
    }
}
