// Stand-in for Firebase Analytics (stubs/Firebase): records every user property, screen and event
// with its parameters in public lists (for a test or host to read) and logs it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        /// <summary>Not SDK API: what the stand-in records.</summary>
        public string Name { get; private set; }
        public object Value { get; private set; }

        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>Stand-in records (not SDK API), cleared by StandIn.Reset.</summary>
        public class LoggedEvent
        {
            public string name;
            public Dictionary<string, object> parameters = new Dictionary<string, object>();
            public override string ToString() { return name + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}"; }
        }

        public static readonly List<LoggedEvent> loggedEvents = new List<LoggedEvent>();
        public static readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();
        public static string currentScreen, currentScreenClass;

        static FirebaseAnalytics()
        {
            StandIn.onReset += () => { loggedEvents.Clear(); userProperties.Clear(); currentScreen = currentScreenClass = null; };
        }

        public static void SetUserProperty(string name, string property)
        {
            // A null property is stored under its name here, where the SDK removes that user
            // property instead.
            userProperties[name] = property;
            Debug.Log("[FirebaseAnalytics] SetUserProperty " + name + "=" + property);
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            currentScreen = screenName;
            currentScreenClass = screenClass;
            Debug.Log("[FirebaseAnalytics] SetCurrentScreen " + screenName + " (" + screenClass + ")");
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var e = new LoggedEvent { name = name };
            if (parameters != null) foreach (Parameter p in parameters) e.parameters[p.Name] = p.Value;
            loggedEvents.Add(e);
            Debug.Log("[FirebaseAnalytics] LogEvent " + e);
        }
    }
}
