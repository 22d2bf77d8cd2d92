using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The account, leaderboard and weekly-challenge screens as their scenes hold them, and what
    /// they download.
    /// </summary>
    public static class ChallengeScenes
    {
        /// <summary>A PNG of the given size (the engine stand-in reads only its header).</summary>
        public static byte[] png(int size) { return new Texture2D(size, size).EncodeToPNG(); }

        /// <summary>An image already in the disk cache (path relative to persistentDataPath).</summary>
        public static void cached(string path, int size = 8)
        {
            string file = Path.Combine(Application.persistentDataPath, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, png(size));
        }

        public static int width(Component image)
        {
            Sprite s = image.GetComponent<UnityEngine.UI.Image>().sprite;
            return s == null || s.texture == null ? 0 : s.texture.width;
        }
    }

    /// <summary>A loopback HTTP server for images: answers the files it was given, 404 for the rest,
    /// and counts the requests.</summary>
    public sealed class ImageHost : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly System.Collections.Generic.Dictionary<string, byte[]> files;
        public int requests;
        public readonly string url;

        public ImageHost(System.Collections.Generic.Dictionary<string, byte[]> files)
        {
            this.files = files;
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                Interlocked.Increment(ref requests);
                byte[] body;
                ctx.Response.StatusCode = files.TryGetValue(ctx.Request.Url.AbsolutePath, out body) ? 200 : 404;
                body = body ?? System.Text.Encoding.UTF8.GetBytes("not found");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
