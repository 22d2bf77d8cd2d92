using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The account, leaderboard and weekly-challenge screens as their scenes hold them, and what
    /// they download.
    /// </summary>
    public static class ChallengeScenes
    {
        public const string LOGIN = "TwistTheBall-PlatformJumper/Scene/DialogLogin";

        /// <summary>What a test of these screens needs: the server stand-in, the boot's state,
        /// Facebook initialised, and the song list, log-in, first-log-in reward and message dialog
        /// scenes registered.</summary>
        public static void boot()
        {
            Kit.startServer();
            Scenes.boot();
            Facebook.Unity.FB.Init();
            SongbookScene.register();
            ServerTests.registerRewardScene();
            UiScenes.registerDialog();
            StandIn.RegisterScene(LOGIN, () =>
            {
                var dialog = UiScenes.dialog<DialogLoginScript>("DialogLogin");
                Transform panel = dialog.transform.GetChild(0);
                Transform buttons = Kit.obj("LoginButtons", panel).transform;
                Kit.button("Facebook", buttons).onClick.AddListener(dialog.signInFacebook);
                Kit.button("Google", buttons).onClick.AddListener(dialog.signInGoogle);
                Kit.button("Close", panel).onClick.AddListener(dialog.onClickButtonClose);
            });
        }

        /// <summary>Calls a cloud function of the server stand-in as another device would; answers
        /// its "result".</summary>
        public static JToken call(string function, object body)
        {
            using (var http = new HttpClient())
            {
                var answer = http.PostAsync(Constant.SERVER_URL + "/functions/" + function, new StringContent(JsonConvert.SerializeObject(body))).Result;
                return JObject.Parse(answer.Content.ReadAsStringAsync().Result)["result"];
            }
        }

        /// <summary>A player signed up on another device, as the game signs up (username from the
        /// e-mail <c>uid@example.com</c>); answers the stored user. Its avatar is in the disk cache
        /// (avatars are asked for on the provider's site, not on this machine).</summary>
        public static JToken player(string providerId, string uid, string name, string country = null)
        {
            cached("avatars/" + uid + "_avatars.jpg");
            string email = uid + "@example.com";
            return call("signup", new { providerId, providerUid = uid, displayName = name, email, country, facebookId = providerId == "Facebook" ? uid : null,
                username = QuaroNor.Utils.Md5Sum("ruby_u_" + email) })["user"];
        }

        /// <summary>The button of that name in the shown scenes.</summary>
        public static Button tapped(string name)
        {
            foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
                if (b.name == name && b.gameObject.activeInHierarchy) { Kit.tap(b); return b; }
            throw new Xunit.Sdk.XunitException("no button " + name);
        }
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
