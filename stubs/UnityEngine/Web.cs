// Stand-in for the Unity engine (stubs/UnityEngine): UnityWebRequest and WWW doing real HTTP
// through HttpClient, and file:// reads. The answer is read on the main thread by the coroutine
// that waits on the request; while one is pending, frames keep pace with real time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    internal class WebResult
    {
        public byte[] body = new byte[0];
        public long status;
        public string error;
        public bool networkError;
    }

    internal static class WebClient
    {
        /// <summary>
        /// Every request in this stub ends as a network error after 30 seconds, unlike
        /// UnityWebRequest, whose default timeout of 0 means it never times out.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static Task<WebResult> send(string url, string method, byte[] upload, Dictionary<string, string> headers)
        {
            Interlocked.Increment(ref StandIn.pendingWebRequests);
            return Task.Run(async () =>
            {
                var result = new WebResult();
                try
                {
                    if (url.StartsWith("file://"))
                    {
                        string path = url.Substring(7);
                        if (path.StartsWith("/") && path.Length > 2 && path[2] == ':') path = path.Substring(1);
                        if (File.Exists(path)) { result.body = File.ReadAllBytes(path); result.status = 200; }
                        else { result.networkError = true; result.error = "Cannot open file: " + path; }
                        return result;
                    }
                    var request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (upload != null) request.Content = new ByteArrayContent(upload);
                    foreach (var h in headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (HttpResponseMessage response = await http.SendAsync(request))
                    {
                        result.status = (long)response.StatusCode;
                        result.body = await response.Content.ReadAsByteArrayAsync();
                        if (result.status >= 400) result.error = "HTTP/1.1 " + result.status + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    result.networkError = true;
                    result.error = "Cannot connect to destination host (" + e.Message + ")";
                }
                finally { Interlocked.Decrement(ref StandIn.pendingWebRequests); }
                return result;
            });
        }
    }

    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public byte[] data { get { return bytes; } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        internal byte[] bytes;
        public string contentType;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { bytes = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Task<WebResult> task;
        WebResult result;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null); }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (uploadHandler != null && uploadHandler.contentType != null) headers["Content-Type"] = uploadHandler.contentType;
            task = WebClient.send(url, method, uploadHandler == null ? null : uploadHandler.bytes, headers);
            var op = new UnityWebRequestAsyncOperation();
            WebPoll.waitFor(() => task.IsCompleted, () => { finish(); op.finish(); });
            return op;
        }

        void finish()
        {
            result = task.Result;
            if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
            downloadHandler.bytes = result.body;
        }

        public bool isDone { get { return result != null; } }
        public bool isNetworkError { get { return result != null && result.networkError; } }
        public bool isHttpError { get { return result != null && !result.networkError && result.status >= 400; } }
        public string error { get { return result == null ? null : result.error; } }
        /// <summary>
        /// Dispose does nothing in this stub; in Unity it releases the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Polls pending requests once a frame, on the main thread.</summary>
    internal static class WebPoll
    {
        static readonly List<KeyValuePair<Func<bool>, Action>> waits = new List<KeyValuePair<Func<bool>, Action>>();

        public static void waitFor(Func<bool> ready, Action then) { waits.Add(new KeyValuePair<Func<bool>, Action>(ready, then)); }

        internal static void poll()
        {
            foreach (var w in waits.ToArray())
                if (w.Key()) { waits.Remove(w); w.Value(); }
        }

        internal static void reset() { waits.Clear(); }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public readonly string url;
        readonly Task<WebResult> task;
        WebResult result;

        public WWW(string url)
        {
            this.url = url;
            task = WebClient.send(url, "GET", null, new Dictionary<string, string>());
        }

        WebResult done
        {
            get
            {
                if (result == null && task.IsCompleted) result = task.Result;
                return result;
            }
        }

        public bool isDone { get { return done != null; } }
        public override bool keepWaiting { get { return !isDone; } }
        /// <summary>
        /// progress is only ever 0 or 1 in this stub, unlike Unity's WWW, which reports fractions
        /// while a download runs.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        public string error { get { return done == null ? null : done.error; } }
        public byte[] bytes { get { return done == null ? new byte[0] : done.body; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            // This stub ignores all three arguments and the downloaded bytes, and returns a clip
            // that has only a name; Unity's WWW decodes the audio from the download.
            return new AudioClip { name = System.IO.Path.GetFileNameWithoutExtension(url) };
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    /// <summary>Stand-in for Unity Analytics: records each custom event and logs it.</summary>
    public static class Analytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data)
        {
            events.Add(new KeyValuePair<string, IDictionary<string, object>>(name, data));
            Debug.Log("[Analytics] " + name);
            // This stub always returns Ok and sends nothing, while Unity Analytics can return
            // other results, for example when it is not initialized or is disabled.
            return AnalyticsResult.Ok;
        }
    }
}
