// Stand-in for the Tapstream SDK (stubs/Tapstream): Create logs the account it was started with
// (the secret is not kept or logged).
using UnityEngine;

public class Tapstream
{
    public class Config { }

    public static void Create(string accountName, string developerSecret, Config config)
    {
        Debug.Log("[Tapstream] Create account=" + accountName + " (secret " + (string.IsNullOrEmpty(developerSecret) ? "empty" : "given") + ")");
    }
}
