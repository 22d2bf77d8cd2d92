/*
 * Unity component that initializes OneSignal in Start. It registers a handler that logs the body
 * of an opened notification and sets GameSystem.openFromOneSignalNotification. Notifications
 * arriving while the app is in focus are shown as notifications.
 */
using UnityEngine;
using System.Collections.Generic;
using QuaroNor;
public class OneSignalInitalizer : MonoBehaviour
{
    private static OneSignal.NotificationOpened
      onNotificationOpened = delegate (OSNotificationOpenedResult result) {
        OSNotificationPayload payload = result.notification.payload;
        Dictionary<string, object> additionalData = payload.additionalData;
        string body = payload.body;
        string actionID = result.action.actionID;
        print("OneSignal: HandleNotificationOpened: " + body);
        GameSystem.openFromOneSignalNotification = true;
    };

    void Start()
    {
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID")
          .HandleNotificationOpened(onNotificationOpened)
          .EndInit();

        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
    }
}
