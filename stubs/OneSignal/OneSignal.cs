// Stand-in for the OneSignal Unity SDK 2.x (stubs/OneSignal): StartInit(...).EndInit() records
// the app id and the opened-notification handler; SendTag records tags. A host or test opens a
// notification with OneSignal.standInOpenNotification; one opened before EndInit (the app
// started from it) is handed over at EndInit, as the SDK does.
using System.Collections.Generic;
using UnityEngine;

public class OSNotificationPayload
{
    public string body;
    public Dictionary<string, object> additionalData;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationAction
{
    public string actionID;
}

public class OSNotificationOpenedResult
{
    public OSNotificationAction action;
    public OSNotification notification;
}

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public class UnityBuilder
    {
        internal NotificationOpened opened;

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler) { opened = handler; return this; }

        public void EndInit()
        {
            handler = opened;
            initialized = true;
            Debug.Log("[OneSignal] EndInit");
            foreach (OSNotificationOpenedResult r in waiting) deliver(r);
            waiting.Clear();
        }
    }

    public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;

    /// <summary>Not SDK API: what the game gave (cleared by StandIn.Reset).</summary>
    public static string appId;
    public static bool initialized;
    public static readonly Dictionary<string, string> tags = new Dictionary<string, string>();

    static NotificationOpened handler;
    static readonly List<OSNotificationOpenedResult> waiting = new List<OSNotificationOpenedResult>();

    static OneSignal()
    {
        StandIn.onReset += () =>
        {
            appId = null; initialized = false; handler = null; tags.Clear(); waiting.Clear();
            inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
        };
    }

    public static UnityBuilder StartInit(string appID)
    {
        appId = appID;
        Debug.Log("[OneSignal] StartInit " + appID);
        return new UnityBuilder();
    }

    public static void SendTag(string key, string value)
    {
        tags[key] = value;
        Debug.Log("[OneSignal] SendTag " + key + "=" + value);
    }

    /// <summary>Test/host hook (not SDK API): the user opens a notification with this body and data
    /// (and the button actionId, or null for the notification itself).</summary>
    public static void standInOpenNotification(string body, Dictionary<string, object> additionalData, string actionId = null)
    {
        var result = new OSNotificationOpenedResult
        {
            action = new OSNotificationAction { actionID = actionId },
            notification = new OSNotification
            {
                payload = new OSNotificationPayload
                {
                    body = body,
                    additionalData = additionalData ?? new Dictionary<string, object>()
                }
            }
        };
        Debug.Log("[OneSignal] notification opened: " + body);
        if (initialized) deliver(result); else waiting.Add(result);
    }

    static void deliver(OSNotificationOpenedResult result)
    {
        if (handler != null) handler(result);
    }
}
