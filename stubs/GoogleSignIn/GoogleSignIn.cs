// Stand-in for the Google Sign-In Unity plugin (stubs/GoogleSignIn): GoogleSignIn signs in the
// account the host configured (GoogleSignInStandIn.Account, from GOOGLE_STANDIN_ACCOUNT); with
// none the sign-in is canceled. The Task returned by SignIn is already completed.
using System;
using System.Threading.Tasks;
using Google.Impl;
using UnityEngine;

namespace Google
{
    /// <summary>
    /// Only five of the plugin's status codes are here; the plugin also has others, such as
    /// NetworkError and Timeout.
    /// </summary>
    public enum GoogleSignInStatusCode
    {
        SuccessCached = -1,
        Success = 0,
        DeveloperError = 10,
        Error = 13,
        Canceled = 16,
    }

    public class GoogleSignInUser
    {
        public string AuthCode { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string IdToken { get; set; }
        public Uri ImageUrl { get; set; }
        public string UserId { get; set; }
    }

    public class GoogleSignInConfiguration
    {
        public string WebClientId;
        public bool RequestIdToken;
        public bool RequestEmail;
    }

    /// <summary>
    /// Only SignIn and SignOut exist here, while the plugin's class also has SignInSilently and
    /// Disconnect.
    /// </summary>
    public class GoogleSignIn
    {
        public class SignInException : Exception
        {
            public GoogleSignInStatusCode Status { get; private set; }
            public SignInException(GoogleSignInStatusCode status, string message) : base(message) { Status = status; }
        }

        static GoogleSignIn defaultInstance;

        GoogleSignIn() { }

        public static GoogleSignInConfiguration Configuration { get; set; }

        public static GoogleSignIn DefaultInstance
        {
            get { return defaultInstance ?? (defaultInstance = new GoogleSignIn()); }
        }

        static GoogleSignIn() { StandIn.onReset += () => { defaultInstance = null; Configuration = null; }; }

        public Task<GoogleSignInUser> SignIn()
        {
            // The plugin keeps the outcome in a native future; here it is a handle in GoogleSignInImpl's table.
            IntPtr future = GoogleSignInImpl.signIn(Configuration);
            var handle = new System.Runtime.InteropServices.HandleRef(this, future);
            var source = new TaskCompletionSource<GoogleSignInUser>();
            var status = (GoogleSignInStatusCode)GoogleSignInImpl.GoogleSignIn_Status(handle);
            if (status == GoogleSignInStatusCode.Success) source.SetResult(GoogleSignInImpl.user(GoogleSignInImpl.GoogleSignIn_Result(handle)));
            else source.SetException(new SignInException(status, GoogleSignInImpl.message(future)));
            GoogleSignInImpl.GoogleSignIn_DisposeFuture(handle);
            return source.Task;
        }

        public void SignOut()
        {
            Debug.Log("[GoogleSignIn] SignOut");
            GoogleSignInStandIn.signedIn = null;
        }
    }
}
