/*
 * Internal contract for a native ad and analytics layer behind AMEvents. It covers a debug flag,
 * user info and scene, pause, resume, inactivity and orientation notifications. It also covers
 * banner listeners keyed by GameObject name and banner type, a cross button, ad disabling,
 * interstitial and rewarded-video readiness and display, and banner size in whole pixels.
 */
namespace AMEvents {
    internal interface INativeBridge {
        bool DebugMode { get; set; }

        void SetUserInfo(string userInfo);
        void NewSceneEvent();
        void PauseSceneEvent();
        void ResumeSceneEvent();
        void ApplicationInactiveEvent();
        void OrientationChangeEvent();

        void AddAdListener(string gameObjectName, string bannerType);
        void RemoveAdListener(string gameObjectName, string bannerType);

        void EnableCross(string gameObjectName);
        void CrossClickedHandler();

        bool IsAdDisabled();
        void DisableAd(string gameObjectName);
        void AdDisabledMessageHandler(string message);

        bool SetInterstitialListener(string gameObjectName);
        void RemoveInterstitialListener();
        bool IsInterstitialLoaded();
        bool IsVideoLoaded();
        void ShowInterstitial();
        void ShowMandatoryInterstitial();
        void ShowInterstitialOnExit();

        void ShowRewardedVideo();
        bool IsRewardedVideoReady();

        int GetBannerWidth();
        int GetBannerHeight();
    }
}
