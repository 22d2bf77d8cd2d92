/*
 * Sends game analytics to Unity Analytics, Facebook, Firebase and AppsFlyer behind one static
 * interface. init counts sessions in PlayerPrefs, requests the advertising id to set a user
 * property and create the Tapstream session, and logs a session event. Most static log methods
 * return early until init sets isInitted; logAppFlyerEvent and processConversionData do not check
 * it. The event overloads all funnel into logEvent, while Firebase events are assembled with
 * FirebaseEventBuilder and sent through logFirebaseEvent, which stamps the session number. The
 * instance methods take conversion callbacks, and only the success callback does any work.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Pathfinding.Serialization.JsonFx;
using Firebase.Analytics;
using Facebook.Unity;
using QuaroNor;

public class RubyAnalytics
{
	public const string ACTION_HOME = "home";
	public const string ACTION_CONTINUE = "continue";
	public const string ACTION_RESTART = "restart";
	public const string ACTION_SHARE = "share";

    /// <summary>
    /// Persisted under "session_count" and raised by one on each init, so the first launch sees 1.
    /// </summary>
    public static int sessionCount;

    /// <summary>
    /// Gate checked by most senders; stays false until init completes its synchronous part.
    /// </summary>
    private static bool isInitted = false;

    static void Log(object message) {
        Utils.Log("RubyAnalytics", message);
    }
    /// <summary>
    /// Session event names: 1 gives "firstopen", 2 to 10 give "session_2" to "session_10", and 11
    /// or more give "session_N". The firstopen check runs last, so it overrides the others.
    /// </summary>
    public static void init() {
        sessionCount = PlayerPrefs.GetInt("session_count", 0);
        sessionCount++;
        PlayerPrefs.SetInt("session_count", sessionCount);

        // The callback runs when the id arrives, and setUserProperty ignores the UID unless
        // isInitted is already true by then.
        Application.RequestAdvertisingIdentifierAsync(new Application.AdvertisingIdentifierCallback(delegate(string advertisingId, bool trackingEnabled, string error)
        {
            Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
            if (!string.IsNullOrEmpty(advertisingId))
            {
                setUserProperty("UID", advertisingId);
            }

            string campaign = advertisingId;
            if (string.IsNullOrEmpty(campaign))
            {
                campaign = SystemInfo.deviceUniqueIdentifier;
            }
            Tapstream.Config config = new Tapstream.Config();
            if (!string.IsNullOrEmpty(advertisingId))
            {
                Log("set idfa=" + advertisingId);
            }
            Tapstream.Create("examplestudio", "YOUR_TAPSTREAM_SDK_SECRET", config);
        }));
             
        string eventName = "session_" + sessionCount;
        if (sessionCount > 10)
        {
            eventName = "session_N";
        }
        if (sessionCount == 1)
        {
            eventName = "firstopen";
        }
        logEventCount(eventName);
        logAppFlyerEvent(eventName);

        isInitted = true;
    }
    public static void setUserProperty(string name,string property)
    {
        if (!isInitted) return;
		Log("setUserProperty: " + name + "=" + property);
        FirebaseAnalytics.SetUserProperty(name, property);
	}

	public static void logCurrentScene(string sceneName,string sceneClass)
	{
        if (!isInitted) return;
        FirebaseAnalytics.SetCurrentScreen(sceneName, sceneClass);
	}
    /// <summary>
    /// Price and quantity go to AppsFlyer as strings under the purchase event's revenue and
    /// quantity keys.
    /// </summary>
    public static void logInAppEvent(string price, string quantity, string currency) {
        if (!isInitted) return;

        Dictionary<string, string> eventAF = new Dictionary<string, string>();
        eventAF.Add("af_currency", currency);
        eventAF.Add("af_revenue", price);
        eventAF.Add("af_quantity", quantity);
        AppsFlyer.trackRichEvent("af_purchase", eventAF);
    }


	public static void logEventAction(string category, string action)
	{
		logEventAction(category, "action", action);
	}
    /// <summary>
    /// Sends the same bare event name to logEvent and to Firebase.
    /// </summary>
    public static void logEventCount(string category)
    {
        logEvent(category, null, null, null, null, null, 0);
        logFirebaseEvent(new FirebaseEventBuilder(category));
    }
	public static void logEventAction(string category, string keyAction, string valueAction)
	{
		logEvent(category, keyAction, valueAction, null, null, null, 0);
	}

	public static void logEventValue(string category, string keyNumber, long number)
	{
		logEvent(category, null, null, null, null, keyNumber, number);
	}

	public static void logEventActionLabel(string category, string keyAction, string valueAction, string keyLabel, string valueLabel)
	{
		logEvent(category, keyAction, valueAction, keyLabel, valueLabel, null, 0);
	}

	public static void logEventActionValue(string category, string keyAction, string valueAction, string keyNumber, long valueNumber)
	{
		logEvent(category, keyAction, valueAction, null, null, keyNumber, valueNumber);
	}

	/// <summary>
	/// Drops null or empty categories and turns spaces into underscores. Each pair is added only
	/// when its key is non-empty, and a key repeated across the pairs makes Dictionary.Add throw.
	/// For example, logEventActionValue("level end", "result", "win", "score", 42) sends
	/// "level_end" with {result: win, score: 42}. Facebook gets valueNumber as a float, which is 0
	/// for calls without a number.
	/// </summary>
	public static void logEvent(string category, string keyAction, string valueAction, string keyLabel, string valueLabel, string keyNumber, long valueNumber)
	{
        if (!isInitted) return;
        if (category == null || category == string.Empty) return;
        category = category.Replace(' ', '_');

        Dictionary<string, object> eventAF = new Dictionary<string, object>();
        
        string log = "RubyAnalytics.logEvent:";
		log += "category=" + category;
		log += ";" + keyAction + "=" + valueAction;
		log += ";" + keyLabel + "=" + valueLabel;
        log += ";" + keyNumber + "=" + valueNumber;
        Log(log);
		if ( keyAction != null && keyAction != string.Empty)
		{
			eventAF.Add(keyAction, valueAction);
		}

		if ( keyLabel != null && keyLabel != string.Empty)
		{
            eventAF.Add(keyLabel, valueLabel);
        }

		if ( keyNumber != null && keyNumber != string.Empty)
		{
			eventAF.Add(keyNumber, valueNumber);
		}

        Analytics.CustomEvent(category, eventAF);
        if (FB.IsInitialized)
            FB.LogAppEvent(category, (float)valueNumber, eventAF);
	}

    internal static void logEventLoadSongError(SongData songData)
    {
        logFirebaseEvent(new FirebaseEventBuilder("load_song_error").addStringValue("songId", songData.songId));
    }

    /// <summary>
    /// Every call appends a "session" parameter to the builder, so sending one builder twice adds
    /// that parameter twice. The name check also covers builders built from an empty name, whose
    /// parameter list is null.
    /// </summary>
    public static void logFirebaseEvent(FirebaseEventBuilder builder)
    {
        if (!isInitted) return;
        if (string.IsNullOrEmpty(builder.name))
        {
            return;
        }
        builder.addLongValue("session", sessionCount);
       
        FirebaseAnalytics.LogEvent(builder.name, builder.parameters.ToArray());
        
    }

    /// <summary>
    /// Only acts when is_first_launch is "true" or "1". Source becomes af_status, with ":" and
    /// media_source appended when the status contains "Non": "Non-organic" with source "ads" gives
    /// "Non-organic:ads". Campaign is set only if present, and both properties are dropped if init
    /// has not finished.
    /// </summary>
    public static void processConversionData(string conversionData)
    {
        Log("RubyAnalytics: processConversionData = " + conversionData);
        if (conversionData != null)
        {
            Dictionary<string, object> conversionDataDictionary = JsonReader.Deserialize<Dictionary<string, object>>(conversionData);
            if (conversionDataDictionary != null)
            {
                string newValue = string.Empty;
                Log("checking is_first_launch");
                if (conversionDataDictionary.ContainsKey("is_first_launch"))
                {
                    if (conversionDataDictionary["is_first_launch"].ToString().Equals("true") || conversionDataDictionary["is_first_launch"].ToString().Equals("1"))
                    {
                        Log("checking af_status");
                        if (conversionDataDictionary.ContainsKey("af_status"))
                        {
                            newValue = conversionDataDictionary["af_status"].ToString();
                        }
                        if (newValue.Contains("Non"))
                        {
                            Log("checking media_source");
                            if (conversionDataDictionary.ContainsKey("media_source"))
                            {
                                newValue += ":" + conversionDataDictionary["media_source"];
                            }
                        }

                        setUserProperty("Source", newValue);

                        Log("checking campaign");
                        if (conversionDataDictionary.ContainsKey("campaign"))
                        {
                            setUserProperty("Campaign", conversionDataDictionary["campaign"].ToString());
                        }

                    }
                }
            }
        }
    }
    public void didReceiveConversionData(string conversionData)
    {
        Log("didReceiveConversionData" + conversionData);
        processConversionData(conversionData);
    }

    public void didReceiveConversionDataWithError(string error)
    {
        Log("got conversion data error = " + error); 

    }
    public void onAppOpenAttribution(string validateResult)
    {
        Log("got onAppOpenAttribution  = " + validateResult); 
    }
    public void onAppOpenAttributionFailure(string error)
    {
        Log("got onAppOpenAttributionFailure error = " + error); 
    }

    /// <summary>
    /// Attaches a fixed placeholder "value" parameter and skips the isInitted check, so it also
    /// sends during init.
    /// </summary>
    public static void logAppFlyerEvent(string eventName)
    {
        Log("track AppsFlyer event=" + eventName);
        Dictionary<string, string> eventAF = new Dictionary<string, string>();
        eventAF.Add("value","no_value");
        AppsFlyer.trackRichEvent(eventName, eventAF);
    }

  

}

/// <summary>
/// Chainable collector of a Firebase event name and parameters. An empty or null name leaves both
/// fields null, so the add methods would throw on that builder and logFirebaseEvent ignores it.
/// </summary>
public class FirebaseEventBuilder
{
    public string name;
    public List<Parameter> parameters;

    public FirebaseEventBuilder(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        this.name = name.Replace(' ', '_');
        this.parameters = new List<Parameter>();
    }
    public FirebaseEventBuilder addStringValue( string key, string value)
    {
        parameters.Add(new Parameter(key, value));
        return this;
    }
    public FirebaseEventBuilder addLongValue(string key, long value)
    {
        parameters.Add(new Parameter(key, value));
        return this;
    }

    public FirebaseEventBuilder addDoubleValue(string key, double value)
    {
        parameters.Add(new Parameter(key, value));
        return this;
    }
}
