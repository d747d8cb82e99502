using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Events an ad client raises toward its wrapper, covering loading, showing and closing.
    /// </summary>
    internal interface IAdListener
    {
        // Called when an ad is loaded.
        void FireAdLoaded();

        // Called when an ad request failed.
        void FireAdFailedToLoad(string message);

        // Called when an ad is shown.
        void FireAdOpened();

        // Called just before dismissing an ad.
        void FireAdClosing();

        // Called when an ad is closed.
        void FireAdClosed();

        // Called when the user should be taken out of the app.
        void FireAdLeftApplication();
    }

    /// <summary>
    /// A banner is created with a unit id, size and position, then loaded with a request. Show and
    /// hide toggle it, and destroy releases it.
    /// </summary>
    internal interface IGoogleMobileAdsBannerClient
    {
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);
        void LoadAd(AdRequest request);
        void ShowBannerView();
        void HideBannerView();
        void DestroyBannerView();
    }

    // Declare a C# interstitial interfaces.
    internal interface IGoogleMobileAdsInterstitialClient
    {
        void CreateInterstitialAd(string adUnitId);
        void LoadAd(AdRequest request);
        bool IsLoaded();
        void ShowInterstitial();
        void DestroyInterstitial();
        /// <summary>
        /// Links this interstitial to a purchase listener and an Android public key.
        /// </summary>
        void SetInAppPurchaseParams(IInAppPurchaseListener listener, string androidPublicKey);
    }

}
