/*
 * Android rewarded video callbacks whose constructor accepts a listener and ignores it.
 */
namespace AppodealAds.Unity.Android
{
    using AppodealAds.Unity.Common;

    public class AppodealRewardedVideoCallbacks
    {
        public AppodealRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
        }
    }
}
