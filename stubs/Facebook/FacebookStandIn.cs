// Stand-in for the Facebook SDK for Unity (stubs/Facebook): the host's settings and what was
// recorded (not an SDK API). The account comes from FACEBOOK_STANDIN_ACCOUNT or from a test:
// "<id>|<name>|<email>|<friendId>[:<friendName>],<friendId>[:<friendName>]...".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FacebookStandIn
    {
        /// <summary>The account that a log-in gets; null or empty: log-ins are cancelled.</summary>
        public static string Account = Environment.GetEnvironmentVariable("FACEBOOK_STANDIN_ACCOUNT");

        public class ShareRecord { public Uri link, photo; public string title, description, by; }
        public class AppRequestRecord { public string message; public List<string> to, filters; }

        public static readonly List<ShareRecord> Shares = new List<ShareRecord>();
        public static readonly List<AppRequestRecord> AppRequests = new List<AppRequestRecord>();


        internal class Profile
        {
            public string id, name, email;
            public List<KeyValuePair<string, string>> friends = new List<KeyValuePair<string, string>>();
        }

        internal static bool initialized;
        internal static Profile loggedIn;

        static FacebookStandIn()
        {
            StandIn.onReset += () =>
            {
                Account = Environment.GetEnvironmentVariable("FACEBOOK_STANDIN_ACCOUNT");
                initialized = false;
                loggedIn = null;
                Shares.Clear(); AppRequests.Clear();
            };
        }

        internal static Profile profile
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Account)) return null;
                string[] p = Account.Split('|');
                var a = new Profile { id = p[0].Trim(), name = p.Length > 1 ? p[1].Trim() : "", email = p.Length > 2 ? p[2].Trim() : "" };
                if (p.Length > 3)
                    foreach (string f in p[3].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        int colon = f.IndexOf(':');
                        a.friends.Add(colon < 0 ? new KeyValuePair<string, string>(f, "Friend " + f)
                            : new KeyValuePair<string, string>(f.Substring(0, colon), f.Substring(colon + 1)));
                    }
                return a;
            }
        }

        /// <summary>Answers a Graph query ("/me?fields=...", "/me/friends?...") from the logged-in account.</summary>
        internal static FacebookResult graph(string query, HttpMethod method)
        {
            var result = new FacebookResult();
            int q = query.IndexOf('?');
            string path = (q < 0 ? query : query.Substring(0, q)).Trim().TrimEnd('/');
            var args = new Dictionary<string, string>();
            if (q >= 0)
                foreach (string pair in query.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0) args[pair.Substring(0, eq).Trim()] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            string[] fields = args.ContainsKey("fields")
                ? args["fields"].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : new[] { "id", "name" };

            if (loggedIn == null) result.fail("An active access token must be used to query information about the current user.");
            else if (method != HttpMethod.GET) result.fail("Unsupported " + method + " request.");
            else if (path == "/me" || path == "me")
                result.set(person(loggedIn.id, loggedIn.name, loggedIn.email, fields));
            else if (path == "/me/friends" || path == "me/friends")
            {
                int limit;
                if (!args.ContainsKey("limit") || !int.TryParse(args["limit"], out limit)) limit = 25;
                var data = loggedIn.friends.Take(limit).Select(f => (object)person(f.Key, f.Value, null, fields)).ToList();
                // Unlike the Graph API's answer, this one has no paging object, so friends past
                // limit cannot be fetched: with 30 friends and no limit, data holds 25 while
                // total_count says 30.
                result.set(new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", loggedIn.friends.Count } } } });
            }
            else result.fail("Unknown path components: " + path);
            if (result.Error != null) Debug.Log("[Facebook] API error: " + result.Error);
            return result;
        }

        static Dictionary<string, object> person(string id, string name, string email, string[] fields)
        {
            var d = new Dictionary<string, object>();
            foreach (string f in fields)
            {
                if (f == "name") d["name"] = name;
                else if (f == "email" && !string.IsNullOrEmpty(email)) d["email"] = email;
            }
            d["id"] = id;
            return d;
        }
    }
}
