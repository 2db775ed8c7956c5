/*
 * Android MREC callbacks whose constructor accepts a listener and ignores it.
 */
namespace AppodealAds.Unity.Android
{
    using AppodealAds.Unity.Common;

    public class AppodealMrecCallbacks
    {
        public AppodealMrecCallbacks(IMrecAdListener listener)
        {
        }
    }
}
