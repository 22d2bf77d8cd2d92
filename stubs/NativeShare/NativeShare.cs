// Stand-in for the NativeShare plugin (stubs/NativeShare): Share records what would go to the
// system share sheet and logs it; nothing is shown.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NativeShare
{
    public class Shared
    {
        public string body, filePath, url, subject, mimeType, chooserText;
        public bool chooser, fileExists;
    }

    /// <summary>Not SDK API: every share, cleared by StandIn.Reset.</summary>
    public static readonly List<Shared> shares = new List<Shared>();

    static NativeShare() { StandIn.onReset += () => shares.Clear(); }

    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        var s = new Shared
        {
            body = body, filePath = filePath, url = url, subject = subject, mimeType = mimeType, chooser = chooser, chooserText = chooserText,
            fileExists = !string.IsNullOrEmpty(filePath) && File.Exists(filePath)
        };
        shares.Add(s);
        Debug.Log("[NativeShare] Share \"" + body + "\" file=" + filePath + (s.fileExists ? "" : " (missing)") + " url=" + url + " mime=" + mimeType);
    }
}
