// Stand-in for the Facebook SDK for Unity (stubs/Facebook): FB logs in the account the host
// configured (FacebookStandIn.Account, from FACEBOOK_STANDIN_ACCOUNT) and answers the Graph calls
// "/me" and "/me/friends" from it; shares, app requests and app events are recorded and logged.
// Callbacks are called at once.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public static class FB
    {
        public static bool IsInitialized { get { return FacebookStandIn.initialized; } }

        /// <summary>
        /// onHideUnity is never called and authResponse is ignored here; the SDK calls onHideUnity
        /// when it hides or shows the game for its own dialogs.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            FacebookStandIn.initialized = true;
            Debug.Log("[Facebook] Init");
            if (onInitComplete != null) onInitComplete();
        }

        // As the SDK, the calls that reach Facebook throw before FB.Init.
        static void requireInit()
        {
            if (!IsInitialized) throw new InvalidOperationException("[Facebook] FB.Init() has not been called");
        }

        public static void ActivateApp() { Debug.Log("[Facebook] ActivateApp"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            FacebookStandIn.Profile account = FacebookStandIn.profile;
            requireInit();
            var result = new FacebookResult();
            if (account == null) result.cancel();
            else
            {
                FacebookStandIn.loggedIn = account;
                // Every requested permission is granted, with no dialog; in the SDK the user sees
                // a log-in dialog and may decline some permissions.
                result.set(new Dictionary<string, object> { { "user_id", account.id }, { "access_token", "standin-token-" + account.id },
                    { "granted_permissions", string.Join(",", permissions ?? new string[0]) } });
            }
            Debug.Log("[Facebook] LogInWithReadPermissions(" + string.Join(",", permissions ?? new string[0]) + "): "
                + (result.Error ?? (result.Cancelled ? "cancelled" : "logged in " + account.id)));
            if (callback != null) callback(result);
        }

        public static void LogOut()
        {
            Debug.Log("[Facebook] LogOut");
            FacebookStandIn.loggedIn = null;
        }

        /// <summary>
        /// formData is ignored, and graph fails every method but GET, whereas the SDK sends POST
        /// and DELETE requests, with their form data, to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            requireInit();
            Debug.Log("[Facebook] API " + method + " " + query);
            var result = FacebookStandIn.graph(query, method);
            if (callback != null) callback(result);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            requireInit();
            var request = new FacebookStandIn.AppRequestRecord { message = message, to = to?.ToList(), filters = filters?.Select(f => f.ToString()).ToList() };
            FacebookStandIn.AppRequests.Add(request);
            Debug.Log("[Facebook] AppRequest \"" + message + "\" filters=" + string.Join(",", request.filters ?? new List<string>()));
            var result = new FacebookResult();
            if (FacebookStandIn.loggedIn == null) result.cancel();
            else
            {
                result.RequestID = "standin-request-" + FacebookStandIn.AppRequests.Count;
                // With no to list, every friend of the account counts as a recipient, where the
                // SDK lets the user pick friends in its dialog; excludeIds, maxRecipients, data
                // and title are ignored here.
                result.To = request.to ?? FacebookStandIn.loggedIn.friends.Select(f => f.Key).ToList();
                result.set(new Dictionary<string, object> { { "request", result.RequestID }, { "to", result.To.Cast<object>().ToList() } });
            }
            if (callback != null) callback(result);
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            requireInit();
            var share = new FacebookStandIn.ShareRecord { link = contentURL, title = contentTitle, description = contentDescription, photo = photoURL };
            var result = new FacebookResult();
            if (FacebookStandIn.loggedIn == null) result.cancel();
            else
            {
                share.by = FacebookStandIn.loggedIn.id;
                FacebookStandIn.Shares.Add(share);
                result.PostId = share.by + "_" + FacebookStandIn.Shares.Count;
                result.set(new Dictionary<string, object> { { "postId", result.PostId } });
            }
            Debug.Log("[Facebook] ShareLink " + contentURL + " \"" + contentTitle + "\": " + (result.Cancelled ? "cancelled (not logged in)" : "posted " + result.PostId));
            if (callback != null) callback(result);
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            requireInit();
            // The event is only written to the log and goes nowhere else, while the SDK sends it
            // to Facebook.
            Debug.Log("[Facebook] LogAppEvent " + logEvent + " " + valueToSum + " " + JsonConvert.SerializeObject(parameters));
        }
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }
    public interface IShareResult : IResult { string PostId { get; } }

    /// <summary>Every kind of result: the dictionary, and the same as JSON in RawResult.</summary>
    class FacebookResult : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; private set; } = new Dictionary<string, object>();
        public string RawResult { get; private set; } = "{}";
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }
        public string PostId { get; set; }

        public void cancel() { Cancelled = true; set(new Dictionary<string, object> { { "cancelled", true } }); }

        public void set(Dictionary<string, object> values) { ResultDictionary = values; RawResult = JsonConvert.SerializeObject(values); }

        public void fail(string message)
        {
            Error = message;
            set(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", 2500 } } } });
        }

        public override string ToString() { return RawResult; }
    }
}
