// Stand-in for the ironSource Unity plugin (stubs/IronSource): the SDK's value types, the ad-unit
// names, the client-side config and the static IronSourceEvents that the game subscribes to.
using System;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
    public const string BANNER = "banner";
}

public class IronSourceConfig
{
    static readonly IronSourceConfig instance = new IronSourceConfig();
    public static IronSourceConfig Instance { get { return instance; } }

    internal bool clientSideCallbacks;

    /// <summary>
    /// This stub only stores and logs the flag. Nothing shown reads clientSideCallbacks, so
    /// rewarded events are raised the same way either way.
    /// </summary>
    public void setClientSideCallbacks(bool status)
    {
        clientSideCallbacks = status;
        UnityEngine.Debug.Log("[IronSource] setClientSideCallbacks " + status);
    }
}

public class IronSourceError
{
    readonly int code;
    readonly string description;

    public IronSourceError(int errorCode, string errorDescription) { code = errorCode; description = errorDescription; }
    public int getCode() { return code; }
    public string getDescription() { return description; }
    public override string ToString() { return code + " : " + description; }
}

public class IronSourcePlacement
{
    readonly string placementName, rewardName;
    readonly int rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public string getRewardName() { return rewardName; }
    public int getRewardAmount() { return rewardAmount; }
    public override string ToString() { return placementName + " : " + rewardName + " : " + rewardAmount; }
}

public class IronSourceBannerSize
{
    /// <summary>
    /// This stub has only the BANNER size, while the SDK also offers others such as LARGE and
    /// RECTANGLE.
    /// </summary>
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");

    public string Description { get; private set; }

    IronSourceBannerSize(string description) { Description = description; }
    public override string ToString() { return Description; }
}

public enum IronSourceBannerPosition { TOP = 1, BOTTOM = 2 }

/// <summary>The SDK's callbacks. The stand-in raises them from IronSource.Agent on later frames;
/// every handler is dropped on StandIn.Reset.</summary>
public static class IronSourceEvents
{
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    /// <summary>
    /// This stub never raises this event, onInterstitialAdRewardedEvent, or the banner clicked,
    /// screen presented and screen dismissed events. The SDK raises them when the user interacts
    /// with an ad.
    /// </summary>
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onInterstitialAdRewardedEvent;

    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
    public static event Action onBannerAdClickedEvent;
    public static event Action onBannerAdScreenPresentedEvent;
    public static event Action onBannerAdScreenDismissedEvent;

    static IronSourceEvents() { UnityEngine.StandIn.onReset += clear; }

    static void clear()
    {
        onInterstitialAdReadyEvent = null; onInterstitialAdLoadFailedEvent = null; onInterstitialAdShowSucceededEvent = null;
        onInterstitialAdShowFailedEvent = null; onInterstitialAdClickedEvent = null; onInterstitialAdOpenedEvent = null;
        onInterstitialAdClosedEvent = null; onInterstitialAdRewardedEvent = null;
        onRewardedVideoAdOpenedEvent = null; onRewardedVideoAdClosedEvent = null; onRewardedVideoAvailabilityChangedEvent = null;
        onRewardedVideoAdStartedEvent = null; onRewardedVideoAdEndedEvent = null; onRewardedVideoAdRewardedEvent = null;
        onRewardedVideoAdShowFailedEvent = null;
        onBannerAdLoadedEvent = null; onBannerAdLoadFailedEvent = null; onBannerAdClickedEvent = null;
        onBannerAdScreenPresentedEvent = null; onBannerAdScreenDismissedEvent = null;
    }

    internal static void interstitialReady() { if (onInterstitialAdReadyEvent != null) onInterstitialAdReadyEvent(); }
    internal static void interstitialLoadFailed(IronSourceError e) { if (onInterstitialAdLoadFailedEvent != null) onInterstitialAdLoadFailedEvent(e); }
    internal static void interstitialOpened() { if (onInterstitialAdOpenedEvent != null) onInterstitialAdOpenedEvent(); }
    internal static void interstitialShowSucceeded() { if (onInterstitialAdShowSucceededEvent != null) onInterstitialAdShowSucceededEvent(); }
    internal static void interstitialShowFailed(IronSourceError e) { if (onInterstitialAdShowFailedEvent != null) onInterstitialAdShowFailedEvent(e); }
    internal static void interstitialClosed() { if (onInterstitialAdClosedEvent != null) onInterstitialAdClosedEvent(); }

    internal static void rewardedAvailabilityChanged(bool available) { if (onRewardedVideoAvailabilityChangedEvent != null) onRewardedVideoAvailabilityChangedEvent(available); }
    internal static void rewardedOpened() { if (onRewardedVideoAdOpenedEvent != null) onRewardedVideoAdOpenedEvent(); }
    internal static void rewardedStarted() { if (onRewardedVideoAdStartedEvent != null) onRewardedVideoAdStartedEvent(); }
    internal static void rewardedRewarded(IronSourcePlacement p) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(p); }
    internal static void rewardedEnded() { if (onRewardedVideoAdEndedEvent != null) onRewardedVideoAdEndedEvent(); }
    internal static void rewardedClosed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }
    internal static void rewardedShowFailed(IronSourceError e) { if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(e); }

    internal static void bannerLoaded() { if (onBannerAdLoadedEvent != null) onBannerAdLoadedEvent(); }
    internal static void bannerLoadFailed(IronSourceError e) { if (onBannerAdLoadFailedEvent != null) onBannerAdLoadFailedEvent(e); }
}
