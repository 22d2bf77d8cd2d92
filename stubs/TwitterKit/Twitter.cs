// Stand-in for TwitterKit for Unity (stubs/TwitterKit): Twitter.LogIn gives a session for the
// account the host configured (TwitterStandIn.Account, from TWITTER_STANDIN_ACCOUNT="<id>|<name>");
// with none the log-in fails as cancelled. Compose with a session records the tweet and logs it.
// Callbacks are called at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TwitterKit.Unity
{
    public class TwitterSession
    {
        public long id;
        public string userName;
    }

    public class ApiError
    {
        public string message;
        public ApiError(string message) { this.message = message; }
    }

    public static class Twitter
    {
        public static void Init()
        {
            TwitterStandIn.initialized = true;
            Debug.Log("[Twitter] Init");
        }

        public static void LogIn(Action<TwitterSession> successCallback, Action<ApiError> failureCallback)
        {
            TwitterSession session = TwitterStandIn.session;
            string error = !TwitterStandIn.initialized ? "Twitter.Init() has not been called"
                : session == null ? "User cancelled the log-in" : null;
            Debug.Log("[Twitter] LogIn: " + (error ?? "logged in @" + session.userName));
            if (error != null) { if (failureCallback != null) failureCallback(new ApiError(error)); return; }
            TwitterStandIn.loggedIn = session;
            if (successCallback != null) successCallback(session);
        }

        /// <summary>
        /// The cancelCallback is never called, because no compose screen is shown; TwitterKit calls
        /// it when the user cancels the tweet.
        /// </summary>
        public static void Compose(TwitterSession session, string imageUri, string text, string[] hashtags,
            Action<string> successCallback, Action<ApiError> failureCallback, Action cancelCallback)
        {
            if (session == null)
            {
                Debug.Log("[Twitter] Compose without a session");
                if (failureCallback != null) failureCallback(new ApiError("A session is required to compose a tweet"));
                return;
            }
            var tweet = new TwitterStandIn.Tweet
            {
                id = (1000 + TwitterStandIn.Tweets.Count + 1).ToString(), by = session.userName,
                text = text, imageUri = imageUri, hashtags = hashtags ?? new string[0],
            };
            TwitterStandIn.Tweets.Add(tweet);
            Debug.Log("[Twitter] Tweet " + tweet.id + " by @" + tweet.by + ": \"" + text + "\" " + string.Join(" ", tweet.hashtags) + (imageUri != null ? " image=" + imageUri : ""));
            if (successCallback != null) successCallback(tweet.id);
        }
    }

    /// <summary>The host's setting and what was tweeted (not a TwitterKit API).</summary>
    public static class TwitterStandIn
    {
        /// <summary>The account that a log-in gets, "<id>|<name>"; null or empty: log-ins are cancelled.</summary>
        public static string Account = Environment.GetEnvironmentVariable("TWITTER_STANDIN_ACCOUNT");

        public class Tweet { public string id, by, text, imageUri; public string[] hashtags; }
        public static readonly List<Tweet> Tweets = new List<Tweet>();


        internal static bool initialized;
        internal static TwitterSession loggedIn;

        static TwitterStandIn()
        {
            StandIn.onReset += () =>
            {
                Account = Environment.GetEnvironmentVariable("TWITTER_STANDIN_ACCOUNT");
                initialized = false; loggedIn = null; Tweets.Clear();
            };
        }

        internal static TwitterSession session
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Account)) return null;
                string[] p = Account.Split('|');
                long id;
                long.TryParse(p[0].Trim(), out id);
                return new TwitterSession { id = id, userName = p.Length > 1 ? p[1].Trim() : p[0].Trim() };
            }
        }
    }
}
