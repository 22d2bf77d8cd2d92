// Stand-in for the Tapstream SDK (stubs/Tapstream): Create records the account it was started
// with (the secret is not kept or logged) and logs it.
using System.Collections.Generic;
using UnityEngine;

public class Tapstream
{
    public class Config { }

    /// <summary>Not SDK API: the accounts Create was called with, cleared by StandIn.Reset.</summary>
    public static readonly List<string> createdAccounts = new List<string>();

    static Tapstream() { StandIn.onReset += () => createdAccounts.Clear(); }

    public static void Create(string accountName, string developerSecret, Config config)
    {
        createdAccounts.Add(accountName);
        Debug.Log("[Tapstream] Create account=" + accountName + " (secret " + (string.IsNullOrEmpty(developerSecret) ? "empty" : "given") + ")");
    }
}
