// Stand-in for the AppsFlyer Unity plugin (stubs/AppsFlyer): records the set-up and every event
// in public static members (not SDK API, cleared by StandIn.Reset) and logs them. A test or host
// can hand conversion data to the callback object named in loadConversionData.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppsFlyer
{
    public class TrackedEvent
    {
        public string name;
        public Dictionary<string, string> values;
        public override string ToString() { return name + " {" + string.Join(", ", values.Select(p => p.Key + "=" + p.Value)) + "}"; }
    }

    public static readonly List<TrackedEvent> trackedEvents = new List<TrackedEvent>();
    public static bool isDebug;
    public static string appId, devKey, conversionDataObject, uninstallToken;

    static AppsFlyer()
    {
        StandIn.onReset += () => { trackedEvents.Clear(); isDebug = false; appId = devKey = conversionDataObject = uninstallToken = null; };
    }

    static void log(string message) { Debug.Log("[AppsFlyer] " + message); }

    public static void setIsDebug(bool shouldEnable) { isDebug = shouldEnable; log("setIsDebug " + shouldEnable); }
    public static void setAppID(string appleAppId) { appId = appleAppId; log("setAppID " + appleAppId); }
    public static void init(string key) { devKey = key; log("init (dev key " + (string.IsNullOrEmpty(key) ? "empty" : "set") + ")"); }
    public static void loadConversionData(string callbackObject) { conversionDataObject = callbackObject; log("loadConversionData -> " + callbackObject); }
    public static void updateServerUninstallToken(string token) { uninstallToken = token; log("updateServerUninstallToken " + token); }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var e = new TrackedEvent { name = eventName, values = eventValues == null ? new Dictionary<string, string>() : new Dictionary<string, string>(eventValues) };
        trackedEvents.Add(e);
        log("trackRichEvent " + e);
    }

}
