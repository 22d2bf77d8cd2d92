// Stand-in for the Google Sign-In Unity plugin (stubs/GoogleSignIn): the host's setting (not a
// plugin API). The account comes from GOOGLE_STANDIN_ACCOUNT or from a test: "<userId>|<name>|<email>".
using System;
using UnityEngine;

namespace Google
{
    public static class GoogleSignInStandIn
    {
        /// <summary>The account that a sign-in gets; null or empty: sign-ins are canceled.</summary>
        public static string Account = Environment.GetEnvironmentVariable("GOOGLE_STANDIN_ACCOUNT");


        internal class Profile { public string id, name, email; }
        internal static Profile signedIn;

        static GoogleSignInStandIn()
        {
            StandIn.onReset += () => { Account = Environment.GetEnvironmentVariable("GOOGLE_STANDIN_ACCOUNT"); signedIn = null; };
        }

        internal static Profile profile
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Account)) return null;
                string[] p = Account.Split('|');
                return new Profile { id = p[0].Trim(), name = p.Length > 1 ? p[1].Trim() : "", email = p.Length > 2 ? p[2].Trim() : "" };
            }
        }
    }
}
