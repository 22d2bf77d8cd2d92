// Stand-in for the AppsFlyer Unity plugin (stubs/AppsFlyer): logs the set-up and every event. A
// test or host can hand conversion data to the callback object named in loadConversionData.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppsFlyer
{
    public static string conversionDataObject;

    static AppsFlyer()
    {
        StandIn.onReset += () => { conversionDataObject = null; };
    }

    static void log(string message) { Debug.Log("[AppsFlyer] " + message); }

    public static void setIsDebug(bool shouldEnable) { log("setIsDebug " + shouldEnable); }
    public static void setAppID(string appleAppId) { log("setAppID " + appleAppId); }
    public static void init(string key) { log("init (dev key " + (string.IsNullOrEmpty(key) ? "empty" : "set") + ")"); }
    public static void loadConversionData(string callbackObject) { conversionDataObject = callbackObject; log("loadConversionData -> " + callbackObject); }
    public static void updateServerUninstallToken(string token) { log("updateServerUninstallToken " + token); }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var values = eventValues ?? new Dictionary<string, string>();
        log("trackRichEvent " + eventName + " {" + string.Join(", ", values.Select(p => p.Key + "=" + p.Value)) + "}");
    }

}
