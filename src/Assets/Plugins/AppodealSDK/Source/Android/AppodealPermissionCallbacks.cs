/*
 * Android permission callbacks whose constructor accepts a granted listener and ignores it.
 */
namespace AppodealAds.Unity.Android
{
    using AppodealAds.Unity.Common;

    public class AppodealPermissionCallbacks
    {
        public AppodealPermissionCallbacks(IPermissionGrantedListener listener)
        {
        }
    }
}
