// Stand-in for the ad service (AMEvents.Ad), which is not rebuilt: banners keep a disabled flag, the interstitial
// and the cross-promotion only print what they would show.
using System;
using UnityEngine;

namespace AMEvents
{
    public static class Ad
    {
        static bool adDisabled;

        public static event Action CrossClicked = delegate { };

        public static class Banner
        {
            public static bool IsAdDisabled() { return adDisabled; }

            public static void DisableAd()
            {
                adDisabled = true;
                Debug.Log("[ads] disabled");
            }
        }

        public static class Interstitial
        {
            public static void ShowInterstitial()
            {
                Debug.Log(adDisabled ? "[ads] interstitial skipped, ads are disabled" : "[ads] interstitial shown");
            }
        }

        public static void EnableCross(bool enable) { Debug.Log("[ads] cross " + (enable ? "enabled" : "disabled")); }
        public static void UnlockCross() { Debug.Log("[ads] cross unlocked"); }
    }
}
