/*
 * Routes UI actions through an ad gate. ButtonHandler and ShowRewardedAd store the action, try a
 * Unity Ads placement first and a Chartboost ad second, and otherwise run the action at once.
 * While an ad shows, audio is muted and clickPreventer blocks input. The completion callback
 * (HandleShowResult for Unity Ads, the dismiss delegates for Chartboost) restores both and runs
 * the stored action. Chartboost caching is tracked in two CacheStates fields, and an AdMob banner
 * is built and destroyed on request.
 */
using UnityEngine;
using UnityEngine.UI;

using GoogleMobileAds.Api;
using UnityEngine.Advertisements;
using ChartboostSDK;

// Manager for ads: Unity Ads and Chartboost interstitials and rewarded videos, AdMob banners.
public class AdManager : MonoBehaviour {
	private static AdManager _instance;
	
	public GameObject clickPreventer;
	
	[HideInInspector]
	public bool isInitialized = false;
	[HideInInspector]
	public bool rewardedAdWatched = false;

	/// <summary>
	/// Set when an ad completes; ButtonHandler compares against it for its 50-second gap.
	/// </summary>
	private float lastAdTime = 0f;

	/// <summary>
	/// Only one pending action is held; a second call before an ad completes replaces it.
	/// </summary>
	private UnityEngine.Events.UnityAction nextAction;

	enum CacheStates
	{
		NotCached,
		Caching,
		Cached
	}

	private CacheStates rewardedAdState = CacheStates.NotCached;
	private CacheStates interstitialState = CacheStates.NotCached;

	public static AdManager instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<AdManager> ();
			}
			return _instance;
		}
	}

	private void OnEnable(){
		// Reads the flag on the shared instance, so an AdManager enabling after that instance is
		// initialised skips caching and delegate registration.
		if (!instance.isInitialized) {

			CacheCBInterstitial(CBLocation.Default);

			// Register for Chartboost delegates
			SetupDelegates();
			// Mark initialized
			isInitialized = true;
		}

	}		

	private void SetupDelegates(){
        Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
        Chartboost.didCacheInterstitial += didCacheInterstitial;
        Chartboost.didDismissInterstitial += didDismissInterstitial;
        Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
        Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
        Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
    }

    private void CacheCBInterstitial(CBLocation location){
    	// The guard stops repeat cache requests while one is in flight or already cached.
    	if(interstitialState == CacheStates.NotCached){
			interstitialState = CacheStates.Caching;
			Chartboost.cacheInterstitial(location);
		}
    }

    public void ButtonHandler(UnityEngine.Events.UnityAction action){

    	nextAction = action;

    	// An ad shows only after at least two ad-free passes and more than 50 seconds since the
    	// last one: a count of 2 and 60 seconds qualifies. Otherwise the pass is counted and the
    	// action runs at once.
    	if(Settings.countSinceAd >= 2 && (Time.time-lastAdTime) > 50f){

    		if (Advertisement.IsReady("video")) {
    			SoundManager.DisableAudio();
	    		clickPreventer.SetActive(true);
	            var options = new ShowOptions { resultCallback = HandleShowResult };
	            Advertisement.Show("video", options);
	        } else if(Chartboost.hasInterstitial(CBLocation.Default)){	
	        	SoundManager.DisableAudio();
	        	clickPreventer.SetActive(true);
	        	Chartboost.showInterstitial(CBLocation.Default);
	        } else {
	        	CacheCBInterstitial(CBLocation.Default);
	        	Settings.countSinceAd++;
	        	action();
	        }
	    } else {
	    	Settings.countSinceAd++;
	    	action();
	    }
    }

    public void ShowRewardedAd(UnityEngine.Events.UnityAction action){

    	// Cleared so the action sees true only after a completed ad.
    	rewardedAdWatched = false;

    	nextAction = action;

    	if (Advertisement.IsReady("rewardedVideo")) {
    		SoundManager.DisableAudio();
    		clickPreventer.SetActive(true);
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        } else if(Chartboost.hasRewardedVideo(CBLocation.Default)){
        	SoundManager.DisableAudio();
        	clickPreventer.SetActive(true);
        	Chartboost.showRewardedVideo(CBLocation.Default);
        } else {
        	// With no ad ready, the action runs with rewardedAdWatched false and a Chartboost
        	// cache is requested for later.
        	rewardedAdWatched = false;
        	if(rewardedAdState == CacheStates.NotCached){
				rewardedAdState = CacheStates.Caching;
				Chartboost.cacheRewardedVideo(CBLocation.Default);
			}
			action();
        }
    }


	public void RequestBanner(){
		// A banner is built only when none exists; HideAdMobBanner destroys it and clears the
		// field so a later call builds a new one.
		if(adMobBannerView == null){
			bannerAdUnitId = "ADMOB_BANNER_AD_UNIT_ID";
	    	RequestAdMobBanner();
	    }
	}

	public void HideBanners(){
		HideAdMobBanner();
	}

	// Hide AdMob banner
	private void HideAdMobBanner(){
		if(adMobBannerView != null){
			adMobBannerView.Destroy();
			adMobBannerView = null;
		}
	}

	private AdPosition bannerPos;
	private string bannerAdUnitId;

	private BannerView adMobBannerView;

	// Request AdMob banner
	private void RequestAdMobBanner(){
		if(adMobBannerView != null){
			return;
		}
		adMobBannerView = new BannerView(bannerAdUnitId, AdSize.SmartBanner, AdPosition.Bottom);
		
		AdRequest request = new AdRequest.Builder().AddTestDevice("TEST_DEVICE_ID_1").AddTestDevice("TEST_DEVICE_ID_2").AddTestDevice("TEST_DEVICE_ID_3")
			.AddTestDevice("TEST_DEVICE_ID_4").AddTestDevice("TEST_DEVICE_ID_5").Build();
		adMobBannerView.LoadAd(request);
	}
	
	void HandleShowResult (ShowResult result) {
		switch (result) {
		    case ShowResult.Finished:
		        // Finished grants the reward; Skipped completes without it.
		        rewardedAdWatched = true;
		        AdOverActions();
		        break;
		    case ShowResult.Skipped:
		    	AdOverActions();
		        break;
		    // On failure the ad counter is not reset; the click blocker, audio and the action are
		    // restored.
		    case ShowResult.Failed:
	    		clickPreventer.SetActive(false);
	    		SoundManager.EnableAudio();
		        rewardedAdWatched = false;
		        nextAction();
		        break;
	    }
	}

	/// <summary>
	/// Shared completion path: restores audio, resets and saves the ad counter, unblocks input,
	/// stamps the time, then runs the stored action.
	/// </summary>
	private void AdOverActions(){
		SoundManager.EnableAudio();
		Settings.countSinceAd = 0;
		SaveManager.SaveCountSinceAd();
		clickPreventer.SetActive(false);
		lastAdTime = Time.time;
        nextAction();
	}

	// CHARTBOOST
	// didFailToLoadInterstitial
	void didFailToLoadInterstitial(CBLocation location, CBImpressionError error){
		interstitialState = CacheStates.NotCached;
	}

	// didCacheInterstitial
	void didCacheInterstitial(CBLocation location){
		interstitialState = CacheStates.Cached;
	}

	// didDismissInterstitial
	void didDismissInterstitial(CBLocation location){
		// Reset to NotCached first so the guard in CacheCBInterstitial lets a new cache request
		// through.
		interstitialState = CacheStates.NotCached;
		CacheCBInterstitial(CBLocation.Default);
		AdOverActions();
	}

	// didDismissRewardedVideo
	void didDismissRewardedVideo(CBLocation location){
		// Any Chartboost rewarded dismissal counts as watched, and a new video is cached at once.
		rewardedAdWatched = true;
		rewardedAdState = CacheStates.Caching;
		Chartboost.cacheRewardedVideo(CBLocation.Default);
		AdOverActions();
	}
	// didFailToLoadRewardedVideo
	void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error){
		rewardedAdState = CacheStates.NotCached;
	}
	// didCacheRewardedVideo
	void didCacheRewardedVideo(CBLocation location){
		rewardedAdState = CacheStates.Cached;
	}
}
