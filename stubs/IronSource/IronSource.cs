// Stand-in for the ironSource Unity plugin (stubs/IronSource): IronSource.Agent. No network: after
// init a rewarded video becomes available, loadInterstitial makes one ready, and a shown ad raises
// the SDK's events in order, one per later frame. Test hooks and records are in IronSourceStandIn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class IronSource
{
    static readonly IronSource agent = new IronSource();
    public static IronSource Agent { get { return agent; } }

    /// <summary>
    /// This stub returns the fixed text "standin", where the real plugin returns its version
    /// number.
    /// </summary>
    public static string pluginVersion() { return "standin"; }
    public static string unityVersion() { return "standin"; }

    static void log(string message) { Debug.Log("[IronSource] " + message); }

    static IronSourceError error(int code, string description) { return new IronSourceError(code, description); }

    /// <summary>
    /// This stub only records the app key and ad units and starts the frame runner, and nothing is
    /// sent to a server. A null or empty list stands for all three units.
    /// </summary>
    public void init(string appKey, params string[] adUnits)
    {
        var s = IronSourceStandIn.state;
        s.appKey = appKey;
        s.adUnits = adUnits == null || adUnits.Length == 0
            ? new List<string> { IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.BANNER }
            : adUnits.ToList();
        log("init " + string.Join(",", s.adUnits));
        IronSourceStandIn.runner();
    }

    /// <summary>
    /// This stub only writes a log line, while the SDK checks the installed adapters and logs a
    /// report.
    /// </summary>
    public void validateIntegration() { log("validateIntegration: stand-in, no adapters"); }
    public void setUserId(string userId) { IronSourceStandIn.state.userId = userId; log("setUserId " + userId); }
    public void setAdaptersDebug(bool enabled) { log("setAdaptersDebug " + enabled); }
    public void onApplicationPause(bool paused) { log("onApplicationPause " + paused); }

    /// <summary>A stable advertising id made from the device id.</summary>
    public string getAdvertiserId()
    {
        // This stub hashes the device id with MD5 and turns the hash into a GUID. The SDK instead
        // returns the platform's advertising id, which the user can reset.
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
        return new Guid(hash).ToString();
    }

    // ---- interstitial ----

    public void loadInterstitial()
    {
        log("loadInterstitial");
        // No request goes out. The outcome depends only on whether init listed the interstitial
        // unit and on the test hook, and it arrives on a later frame.
        IronSourceStandIn.later(() =>
        {
            var s = IronSourceStandIn.state;
            if (!s.initialized(IronSourceAdUnits.INTERSTITIAL)) IronSourceEvents.interstitialLoadFailed(error(508, "Interstitial - init() was not called"));
            else if (IronSourceStandIn.interstitialLoadFails) IronSourceEvents.interstitialLoadFailed(error(509, "Load Fail - No ads to show"));
            else { s.interstitialReady = true; IronSourceEvents.interstitialReady(); }
        });
    }

    public bool isInterstitialReady() { return IronSourceStandIn.state.interstitialReady; }

    public void showInterstitial()
    {
        var s = IronSourceStandIn.state;
        if (!s.interstitialReady)
        {
            log("showInterstitial: not ready");
            IronSourceStandIn.later(() => IronSourceEvents.interstitialShowFailed(error(509, "Show Fail - No ads to show")));
            return;
        }
        s.interstitialReady = false;
        IronSourceStandIn.shownAds.Add("interstitial");
        log("showInterstitial");
        IronSourceStandIn.sequence(IronSourceEvents.interstitialOpened, IronSourceEvents.interstitialShowSucceeded, IronSourceEvents.interstitialClosed);
    }

    // ---- rewarded video ----

    public bool isRewardedVideoAvailable() { return IronSourceStandIn.state.rewardedAvailable && !IronSourceStandIn.rewardedVideoUnavailable; }

    public void showRewardedVideo() { showRewardedVideo("DefaultRewardedVideo"); }

    public void showRewardedVideo(string placementName)
    {
        if (!isRewardedVideoAvailable())
        {
            log("showRewardedVideo " + placementName + ": not available");
            IronSourceStandIn.later(() => IronSourceEvents.rewardedShowFailed(error(509, "Show Fail - No ads to show")));
            return;
        }
        IronSourceStandIn.shownAds.Add("rewarded_video:" + placementName);
        log("showRewardedVideo " + placementName);
        var placement = new IronSourcePlacement(placementName, IronSourceStandIn.rewardName, IronSourceStandIn.rewardAmount);
        IronSourceStandIn.sequence(IronSourceEvents.rewardedOpened, IronSourceEvents.rewardedStarted,
            () => IronSourceEvents.rewardedRewarded(placement), IronSourceEvents.rewardedEnded, IronSourceEvents.rewardedClosed);
    }

    // ---- banner ----

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position) { loadBanner(size, position, null); }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position, string placementName)
    {
        log("loadBanner " + size + " " + position + (placementName == null ? "" : " " + placementName));
        IronSourceStandIn.bannerState = "loading";
        IronSourceStandIn.later(() =>
        {
            if (IronSourceStandIn.bannerState != "loading") return;
            if (!IronSourceStandIn.state.initialized(IronSourceAdUnits.BANNER) || IronSourceStandIn.bannerLoadFails)
            {
                IronSourceStandIn.bannerState = "none";
                IronSourceEvents.bannerLoadFailed(error(606, "Load Fail - No ads to show"));
                return;
            }
            IronSourceStandIn.bannerState = "shown";   // a loaded banner shows itself, as the SDK's does
            log("banner loaded and shown");
            IronSourceEvents.bannerLoaded();
        });
    }

    public void displayBanner() { setBanner("shown"); }
    public void hideBanner() { setBanner("hidden"); }

    public void destroyBanner()
    {
        log("destroyBanner");
        IronSourceStandIn.bannerState = "destroyed";
    }

    static void setBanner(string state)
    {
        string current = IronSourceStandIn.bannerState;
        bool exists = current == "shown" || current == "hidden";
        log((state == "shown" ? "displayBanner" : "hideBanner") + (exists ? "" : ": no banner loaded"));
        if (exists) IronSourceStandIn.bannerState = state;
    }
}

/// <summary>Not an SDK API: what a test sets and reads. Cleared by StandIn.Reset.</summary>
public static class IronSourceStandIn
{
    /// <summary>Test hooks: no rewarded video to show; interstitial or banner loads fail.</summary>
    public static bool rewardedVideoUnavailable, interstitialLoadFails, bannerLoadFails;
    /// <summary>The reward that the dashboard would give for a rewarded placement.</summary>
    public static string rewardName = "Virtual Item";
    public static int rewardAmount = 1;

    /// <summary>Ads shown: "interstitial" or "rewarded_video:&lt;placement&gt;".</summary>
    public static readonly List<string> shownAds = new List<string>();
    /// <summary>"none", "loading", "shown", "hidden" or "destroyed".</summary>
    public static string bannerState = "none";

    public static string appKey { get { return state.appKey; } }
    public static string userId { get { return state.userId; } }

    internal class State
    {
        public string appKey, userId;
        public List<string> adUnits;
        public bool interstitialReady, rewardedAvailable;
        public bool initialized(string unit) { return adUnits != null && adUnits.Contains(unit); }
    }

    internal static State state = new State();
    static Runner instance;

    static IronSourceStandIn() { StandIn.onReset += reset; }

    static void reset()
    {
        state = new State();
        rewardedVideoUnavailable = interstitialLoadFails = bannerLoadFails = false;
        rewardName = "Virtual Item";
        rewardAmount = 1;
        shownAds.Clear();
        bannerState = "none";
        instance = null;
    }

    internal static Runner runner()
    {
        if (instance == null)
        {
            var go = new GameObject("[IronSource stand-in]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<Runner>();
        }
        return instance;
    }

    /// <summary>Runs the action on a later frame.</summary>
    internal static void later(Action action) { runner().queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action)); }

    /// <summary>Runs the actions in order, one per later frame.</summary>
    internal static void sequence(params Action[] actions)
    {
        if (actions.Length == 0) return;
        later(() => { actions[0](); sequence(actions.Skip(1).ToArray()); });
    }

    internal sealed class Runner : MonoBehaviour
    {
        internal readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

        void Update()
        {
            // Rewarded-video availability follows the test hook; the SDK reports each change.
            var s = state;
            bool available = s.initialized(IronSourceAdUnits.REWARDED_VIDEO) && !rewardedVideoUnavailable;
            if (available != s.rewardedAvailable)
            {
                s.rewardedAvailable = available;
                Debug.Log("[IronSource] rewarded video available: " + available);
                run(() => IronSourceEvents.rewardedAvailabilityChanged(available));
            }
            var due = queue.Where(p => p.Key < Time.frameCount).ToList();
            queue.RemoveAll(p => p.Key < Time.frameCount);
            foreach (var p in due) run(p.Value);
        }

        static void run(Action action)
        {
            try { action(); }
            catch (Exception e) { StandIn.logException(e); }
        }
    }
}
