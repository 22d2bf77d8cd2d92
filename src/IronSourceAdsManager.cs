/*
 * Wraps the IronSource SDK for interstitial, rewarded video and banner ads, and reports each step
 * of an ad's life to AdsService and to an analytics counter. Initialize must run first: it picks
 * the platform app key and starts the SDK for those three ad units. The public load, show and
 * banner methods call into IronSource.Agent, and the SDK answers later through the static
 * IronSourceEvents callbacks, which OnEnable subscribes and OnDisable removes. Every callback
 * refills the shared paramData dictionary with a "from" and a "status" pair before passing it to
 * AdsService.LogEvent, and many also tell AdsService to reset or fail its ad queues. The hide and
 * isBannerLoaded flags carry banner state from the game's calls to the load callback that arrives
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using Evvezo.Utils;



public class IronSourceAdsManager : MonoBehaviour {
    /// <summary>
    /// Event name prefixes, passed as the event name to AdsService.LogEvent and joined with the
    /// STATE_ values by logEvent.
    /// </summary>
    const string EVENT_INTERSTITIAL = "fullads";
    const string EVENT_REWARD_VIDEO = "videoads";
    const string EVENT_BANNER = "bannerads";
    const string STATE_SHOW = "show";
    const string STATE_START = "start";
    const string STATE_FINISH = "finish";
    const string STATE_CLICK = "click";
    const string STATE_FAILED = "failed";
    /// <summary>
    /// Set by LoadInterstitial; when true, a load failure triggers one retry. The retry calls
    /// LoadInterstitial with the default false, so a failing first load is retried once and not in
    /// a loop.
    /// </summary>
    bool isFirstTime;
    /// <summary>
    /// Scratch dictionary shared by every handler and reused for each AdsService.LogEvent call.
    /// Each use clears it first, so keys from an earlier event never carry into the next. Only two
    /// keys are ever written, so the initial capacity is never exceeded.
    /// </summary>
    Dictionary<string, string> paramData = new Dictionary<string, string>(5);

    /// <summary>
    /// True after hideBanner or destroyBanner, false after loadBanner or displayBanner;
    /// BannerAdLoadedEvent reads it, so a hide requested while a load is still in flight is applied
    /// when the banner arrives.
    /// </summary>
    private bool hide;
    /// <summary>
    /// Set by BannerAdLoadedEvent and cleared only by destroyBanner, so a hidden banner still
    /// counts as loaded and displayOrLoadBanner redisplays it without reloading.
    /// </summary>
    private bool isBannerLoaded;

    /// <summary>
    /// Set in the Inspector; Initialize uses the Android key only on an Android runtime and the iOS
    /// key on every other platform, the editor included.
    /// </summary>
    public string ironSourceAndroidKey = string.Empty;
    public string ironSourceIOSKey = string.Empty;

    /// <summary>
    /// Sends messages through QuaroNor.Utils.Log, tagged with this class name.
    /// </summary>
    static void Log (object message)
    {
        QuaroNor.Utils.Log("IronSourceAdsManager", message);
    }

    /// <summary>
    /// Counts an analytics event whose name joins the two parts with an underscore; for example,
    /// EVENT_INTERSTITIAL and STATE_START give "fullads_start".
    /// </summary>
    static void logEvent (string eventName, string eventState)
    {
        RubyAnalytics.logEventCount ($"{eventName}_{eventState}");
    }

    void Start () {
    
    }

    void Update () {
    }

    /// <summary>
    /// Subscribes to the SDK's static callback events. Each += here has a matching -= in OnDisable;
    /// a handler left subscribed would keep this component referenced and keep running after it is
    /// disabled or destroyed.
    /// </summary>
    void OnEnable()
    {
        // Interstitial
        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent; 
        IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailEvent;
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
        IronSourceEvents.onInterstitialAdRewardedEvent += InterstitialAdRewardedEvent;

        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
         IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
         IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

        IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
        IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
        IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
        IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
        IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
    }

    /// <summary>
    /// Removes exactly the handlers added in OnEnable, so enabling the component again does not
    /// subscribe them twice and each callback runs once per SDK event.
    /// </summary>
    void OnDisable()
    {
        // Interstitial
        IronSourceEvents.onInterstitialAdReadyEvent -= InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent -= InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent -= InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent -= InterstitialAdShowFailEvent;
        IronSourceEvents.onInterstitialAdClickedEvent -= InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent -= InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialAdClosedEvent;
        IronSourceEvents.onInterstitialAdRewardedEvent -= InterstitialAdRewardedEvent;

        IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;

        IronSourceEvents.onBannerAdLoadedEvent -= BannerAdLoadedEvent;
        IronSourceEvents.onBannerAdLoadFailedEvent -= BannerAdLoadFailedEvent;
        IronSourceEvents.onBannerAdClickedEvent -= BannerAdClickedEvent;
        IronSourceEvents.onBannerAdScreenPresentedEvent -= BannerAdScreenPresentedEvent;
        IronSourceEvents.onBannerAdScreenDismissedEvent -= BannerAdScreenDismissedEvent;
    }

    #region Init
    /// <summary>
    /// Must run before any load or show call. The advertiser id is read first because it also
    /// serves as the SDK user id. Adapter debugging is switched on only when AdsService allows
    /// logging. init comes last, after all the configuration, and registers only the interstitial,
    /// rewarded video and banner units.
    /// </summary>
    public void Initialize () {

        Log("IronSource Start Initialize");

        IronSourceConfig.Instance.setClientSideCallbacks (true);

        string id = IronSource.Agent.getAdvertiserId ();
        Log ("IronSource.Agent.getAdvertiserId : " + id);

        Log ("IronSource.Agent.validateIntegration");
        IronSource.Agent.validateIntegration ();

        Log ("unity version" + IronSource.unityVersion ());

        // SDK init
        Log ("IronSource.Agent.init");
        // The advertiser id read above doubles as the SDK user id.
        IronSource.Agent.setUserId (id);

        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            IronSource.Agent.setAdaptersDebug (true);
        }

        // Defaults to the iOS key; only an Android runtime switches to the Android key.
        string appKey = ironSourceIOSKey;
        if (Application.platform == RuntimePlatform.Android)
            appKey = ironSourceAndroidKey;
       
        IronSource.Agent.init (appKey, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.BANNER);
    }

    public string GetAdvertiserId () {
        return IronSource.Agent.getAdvertiserId ();
    }

    /// <summary>
    /// Unity calls this when the app is paused or resumed; the flag is forwarded unchanged to the
    /// SDK.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        IronSource.Agent.onApplicationPause(isPaused);
    }
    #endregion

    #region Interstitial

    /// <summary>
    /// Requests an interstitial and logs a "request_ads" status. Passing true arms the single retry
    /// in InterstitialAdLoadFailedEvent; every other caller, including that retry and the close
    /// handler, passes false and so disarms it.
    /// </summary>
    public void LoadInterstitial (bool isFirstTime = false) {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log("IronSourceAdsManager->LoadInterstitial");
        }
        this.isFirstTime = isFirstTime;
        IronSource.Agent.loadInterstitial ();
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "request_ads";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
    }
    
    /// <summary>
    /// Shows an ad only if the SDK reports one ready, resetting the routine-ads state before the
    /// show and counting "start" after it. When nothing is ready, a new load is requested straight
    /// from the SDK, which leaves isFirstTime as it was, and AdsService is told that the queued
    /// interstitial failed.
    /// </summary>
    public void ShowInterstitial () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log("IronSourceAdsManager->ShowInterstitial");
        }
        if (IronSource.Agent.isInterstitialReady ()) {
            SingletonMono<AdsService>.Instance.ResetRoutineAds();
            IronSource.Agent.showInterstitial ();
            logEvent (EVENT_INTERSTITIAL, STATE_START);
        } else {
            IronSource.Agent.loadInterstitial ();
            SingletonMono<AdsService>.Instance.AdsInterstitialQueueError();
            Log ("IronSource.Agent.isInterstitialReady - False");
            paramData.Clear ();
            paramData["from"] = "IronSource";
            paramData["status"] = "request_ads_failed";
            SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
        }
    }

    void InterstitialAdReadyEvent () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("IronSourceAdsManager->I got InterstitialAdReadyEvent");
        }
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "request_ads_success";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
    }

    void InterstitialAdLoadFailedEvent (IronSourceError error) {
         if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("IronSourceAdsManager->I got InterstitialAdLoadFailedEvent, code: " + error.getCode () + ", description : " + error.getDescription ());
        }
        // Example: LoadInterstitial(true) fails, so this retry runs with false; a second failure
        // then only logs "request_ads_failed".
        if (isFirstTime) {
            LoadInterstitial();
        }
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "request_ads_failed";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
    }

    /// <summary>
    /// Runs once an interstitial is on screen: resets AdsService's interstitial state, raises its
    /// full-ads counter and logs both "show_success" and the "fullads_show" count.
    /// </summary>
    void InterstitialAdShowSucceededEvent () {
        SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds();
        SingletonMono<AdsService>.Instance.LogIncFullAds ();
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "show_success";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
        logEvent (EVENT_INTERSTITIAL, STATE_SHOW);
    }

    /// <summary>
    /// Logged with status "ads_expired" and counted as "fullads_failed"; AdsService is told that
    /// the queued interstitial failed, and no new load is requested here.
    /// </summary>
    void InterstitialAdShowFailEvent (IronSourceError error) {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got InterstitialAdShowFailEvent, code :  " + error.getCode () + ", description : " + error.getDescription ());
        }
        SingletonMono<AdsService>.Instance.AdsInterstitialQueueError();
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_expired";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
        logEvent (EVENT_INTERSTITIAL, STATE_FAILED);
    }

    void InterstitialAdClickedEvent () {
        SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds ();
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got InterstitialAdClickedEvent");
        }
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_click";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
        logEvent (EVENT_INTERSTITIAL, STATE_CLICK);
    }

    void InterstitialAdOpenedEvent () {
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_open";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
    }

    void InterstitialAdClosedEvent () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got InterstitialAdClosedEvent");
        }
        SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds ();
        logEvent (EVENT_INTERSTITIAL, STATE_FINISH);
        // Requests the next interstitial right away so one can be ready for the next
        // ShowInterstitial; that call writes its own "request_ads" entry, so the "ads_close" entry
        // below is logged after it.
        LoadInterstitial ();
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_close";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
    }

    void InterstitialAdRewardedEvent () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got InterstitialAdRewardedEvent");
        }
        SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds ();
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_rewarded";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_INTERSTITIAL, paramData);
    }
    #endregion

    #region RewardedVideo

    /// <summary>
    /// Shows a rewarded video only if the SDK reports one available, resetting AdsService's video
    /// queue after the show is requested. Otherwise AdsService gets a queue error and
    /// "ads_request_failed" is logged. Either way each call makes two LogEvent entries, such as
    /// "ads_show" followed by "ads_request".
    /// </summary>
    public void ShowRewardedVideo () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("ShowRewardedVideo");
        }

        if (IronSource.Agent.isRewardedVideoAvailable ()) {
            IronSource.Agent.showRewardedVideo ();
            SingletonMono<AdsService>.Instance.ResetQueueVideoReward();
            paramData.Clear ();
            paramData["from"] = "IronSource";
            paramData["status"] = "ads_show";
            SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
            logEvent (EVENT_REWARD_VIDEO, STATE_START);
        } else {
            if (SingletonMono<AdsService>.Instance.isCanShowLog) {
                Log ("IronSource.Agent.isRewardedVideoAvailable - False");
            }
            SingletonMono<AdsService>.Instance.AdsVideoRewardQueueError();
            paramData.Clear ();
            paramData["from"] = "IronSource";
            paramData["status"] = "ads_request_failed";
            SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
        }
        // Runs after both branches, so "ads_request" is always the last entry a call logs.
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_request";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
    }

    /// <summary>
    /// Only logs the new availability; nothing is stored, so ShowRewardedVideo asks the SDK again
    /// on each call.
    /// </summary>
    void RewardedVideoAvailabilityChangedEvent (bool canShowAd) {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got RewardedVideoAvailabilityChangedEvent, value = " + canShowAd);
        }

        if (canShowAd) {
            paramData.Clear ();
            paramData["from"] = "IronSource";
            paramData["status"] = "ads_request_success";
            SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
        } else {
            paramData.Clear ();
            paramData["from"] = "IronSource";
            paramData["status"] = "ads_request_failed";
            SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
        }
    }

    void RewardedVideoAdOpenedEvent () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got RewardedVideoAdOpenedEvent");
        }
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_open";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
        // The video-ads counter and the "videoads_show" count go up when the video opens, not when
        // it is rewarded.
        SingletonMono<AdsService>.Instance.LogIncVideoAds ();
        logEvent (EVENT_REWARD_VIDEO, STATE_SHOW);
    }

    void RewardedVideoAdRewardedEvent (IronSourcePlacement ssp) {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got RewardedVideoAdRewardedEvent, amount = " + ssp.getRewardAmount () + " name = " + ssp.getRewardName ());
        }
        // A view that earns a reward and is then closed reaches OnFinishRewardVideo twice: here
        // with FINISH_REWARD_ADS, and in the close handler with JUST_CLOSE. Both handlers reset
        // the video queue.
        SingletonMono<AdsService>.Instance.OnFinishRewardVideo (RewardVideoResult.FINISH_REWARD_ADS);
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_success";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
        SingletonMono<AdsService>.Instance.ResetQueueVideoReward();
    }

    /**
     * Invoked when the Rewarded Video is closed
     */
    void RewardedVideoAdClosedEvent () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got RewardedVideoAdClosedEvent");
        }
        // Sent on every close, whether or not a reward was earned.
        SingletonMono<AdsService>.Instance.OnFinishRewardVideo (RewardVideoResult.JUST_CLOSE);
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_close";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
        SingletonMono<AdsService>.Instance.ResetQueueVideoReward();
    }

    void RewardedVideoAdStartedEvent () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got RewardedVideoAdStartedEvent");
        }
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_start";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
    }

    void RewardedVideoAdEndedEvent () {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got RewardedVideoAdEndedEvent");
        }
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_end";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
        logEvent (EVENT_REWARD_VIDEO, STATE_FINISH);
    }

    /// <summary>
    /// Unlike the interstitial show failure, this adds no "failed" count; it only reports the queue
    /// error and logs "ads_show_failed".
    /// </summary>
    void RewardedVideoAdShowFailedEvent (IronSourceError error) {
        if (SingletonMono<AdsService>.Instance.isCanShowLog) {
            Log ("I got RewardedVideoAdShowFailedEvent, code :  " + error.getCode () + ", description : " + error.getDescription ());
        }
        SingletonMono<AdsService>.Instance.AdsVideoRewardQueueError();
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_show_failed";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_REWARD_VIDEO, paramData);
    }

    #endregion

    #region Banner
    /// <summary>
    /// Clears hide before loading, so BannerAdLoadedEvent leaves the new banner visible.
    /// </summary>
    public void loadBanner (IronSourceBannerSize bannerSize, IronSourceBannerPosition bannerPosition) {
        hide = false;
        IronSource.Agent.loadBanner (bannerSize, bannerPosition);
        Log ("loadBanner");
     }

    public void displayBanner () {
        hide = false;
        IronSource.Agent.displayBanner ();
        Log ("displayBanner");
    }

    /// <summary>
    /// Returns true when an already loaded banner was shown at once, and false when a load was
    /// started, in which case the banner appears only after BannerAdLoadedEvent. The size and
    /// position are used only for a new load.
    /// </summary>
    public bool displayOrLoadBanner (IronSourceBannerSize bannerSize, IronSourceBannerPosition bannerPosition) {
        if (isBannerLoaded) {
            displayBanner ();
            return true;
        }
        else {
            loadBanner (bannerSize, bannerPosition);
            return false ;
        }
    }

   /// <summary>
   /// Sets hide so that a banner still loading is also hidden once it arrives; isBannerLoaded is
   /// kept, so a later displayOrLoadBanner redisplays this banner.
   /// </summary>
   public void hideBanner () {
        hide = true;
       IronSource.Agent.hideBanner ();
       Log ("hideBanner");
    }

    /// <summary>
    /// Also clears isBannerLoaded, so the next displayOrLoadBanner call loads a new banner with the
    /// size and position it is given.
    /// </summary>
    public void destroyBanner () {
        hide = true;
        IronSource.Agent.destroyBanner ();
        isBannerLoaded = false;
        Log ("destroyBanner");
    }

    //Invoked once the banner has loaded
    void BannerAdLoadedEvent () {
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_loaded";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_BANNER, paramData);
        // A hide requested during the load wins: the banner is hidden as soon as it arrives, yet
        // it is still marked loaded and can be shown again without a reload.
        if (hide)
            hideBanner ();
        isBannerLoaded = true;
        Log ("BannerAdLoadedEvent");
        // Counted as "bannerads_show" on every load, even when the banner was just hidden above.
        logEvent (EVENT_BANNER, STATE_SHOW);
    }
    
    //Invoked when the banner loading process has failed.
    void BannerAdLoadFailedEvent (IronSourceError err) {
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_load_failed";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_BANNER, paramData);
        // A failed load leaves isBannerLoaded unchanged and starts no retry.
        Log ("BannerAdLoadFailedEvent: " + err.getCode () + ": " + err.getDescription ());
    }
    //Invoked when end user clicks on the banner ad
    void BannerAdClickedEvent () {
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_click";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_BANNER, paramData);
        logEvent (EVENT_BANNER, STATE_CLICK);
        Log ("BannerAdClickedEvent");
    }

    //Notifies the presentation of a full screen content following user click
    void BannerAdScreenPresentedEvent () {
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_screen_presented";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_BANNER, paramData);
        Log ("BannerAdScreenPresentedEvent");
    }
    //Notifies the presented screen has been dismissed
    void BannerAdScreenDismissedEvent () {
        paramData.Clear ();
        paramData["from"] = "IronSource";
        paramData["status"] = "ads_screen_dismissed";
        SingletonMono<AdsService>.Instance.LogEvent(EVENT_BANNER, paramData);
        Log ("BannerAdScreenDismissedEvent");
    }
#endregion
}
