/*
 * Android non-skippable video callbacks; the constructor accepts a listener and ignores it.
 */
namespace AppodealAds.Unity.Android
{
    using AppodealAds.Unity.Common;

    public class AppodealNonSkippableVideoCallbacks
    {

        public AppodealNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener)
        {
        }
    }
}
