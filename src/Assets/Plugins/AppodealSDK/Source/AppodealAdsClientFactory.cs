/*
 * Supplies the ads client; GetAppodealAdsClient always returns a new DummyClient, whatever the
 * platform.
 */
using AppodealAds.Unity.Dummy;

namespace AppodealAds.Unity {
    using UnityEngine;
    using Common;

    internal class AppodealAdsClientFactory {

        internal static IAppodealAdsClient GetAppodealAdsClient() {
            return new DummyClient();
        }
    }
}
