// Stand-in for Firebase Remote Config (stubs/Firebase): answers the defaults it was given, unless
// a fetched value was set (by the host, environment variable FIREBASE_REMOTE_CONFIG holding a
// JSON object) and then fetched and activated. FetchAsync returns an already completed task.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        readonly string value;
        internal ConfigValue(string value) { this.value = value; }

        public string StringValue { get { return value ?? ""; } }
        public long LongValue { get { long l; return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (long)DoubleValue; } }
        public double DoubleValue { get { double d; return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0; } }

        public bool BooleanValue
        {
            get
            {
                string v = StringValue.Trim().ToLowerInvariant();
                return v == "true" || v == "1" || v == "yes" || v == "on";
            }
        }
    }

    public static class FirebaseRemoteConfig
    {
        static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        static readonly Dictionary<string, string> fetched = new Dictionary<string, string>();
        static readonly Dictionary<string, string> active = new Dictionary<string, string>();
        static bool fetchedPending;

        static FirebaseRemoteConfig()
        {
            StandIn.onReset += () => { defaults.Clear(); fetched.Clear(); active.Clear(); fetchedPending = false; };
        }

        static string text(object value)
        {
            if (value == null) return "";
            if (value is bool b) return b ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static void SetDefaults(IDictionary<string, object> defaultValues)
        {
            defaults.Clear();
            foreach (var pair in defaultValues) defaults[pair.Key] = text(pair.Value);
            Debug.Log("[FirebaseRemoteConfig] SetDefaults (" + defaults.Count + " keys)");
        }


        /// <summary>
        /// cacheExpiration is ignored and every call reads the variable again, while the SDK
        /// answers from its cache until that cache is older than cacheExpiration.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            fetched.Clear();
            string env = Environment.GetEnvironmentVariable("FIREBASE_REMOTE_CONFIG");
            if (!string.IsNullOrEmpty(env))
                foreach (var p in JObject.Parse(env)) fetched[p.Key] = p.Value.Type == JTokenType.Boolean ? text((bool)p.Value) : p.Value.ToString();
            fetchedPending = true;
            Debug.Log("[FirebaseRemoteConfig] FetchAsync: " + fetched.Count + " values");
            return Task.CompletedTask;
        }

        public static bool ActivateFetched()
        {
            if (!fetchedPending) return false;
            fetchedPending = false;
            active.Clear();
            foreach (var pair in fetched) active[pair.Key] = pair.Value;
            Debug.Log("[FirebaseRemoteConfig] ActivateFetched");
            return true;
        }

        public static ConfigValue GetValue(string key)
        {
            string v;
            if (active.TryGetValue(key, out v) || defaults.TryGetValue(key, out v)) return new ConfigValue(v);
            return new ConfigValue(null);
        }
    }
}
