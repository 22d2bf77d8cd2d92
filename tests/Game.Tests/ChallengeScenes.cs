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

        public const string LEADERBOARD = "TwistTheBall-PlatformJumper/Scene/Leaderboard";

        static GameObject wired(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            Button b = Kit.button(name, parent);
            b.onClick.AddListener(onClick);
            return b.gameObject;
        }

        /// <summary>A podium slot (TopPlayerItem, ChallengeTopLeaderboardItem): avatar and name,
        /// score, crown and the states' objects; the no-rank frame's button taps `onFrame`.</summary>
        public static T podium<T>(int rank, Transform parent, UnityEngine.Events.UnityAction onFrame = null) where T : Component
        {
            Transform t = Kit.obj("Top" + rank, parent).transform;
            T item = t.gameObject.AddComponent<T>();
            Kit.set(item, "rank", rank);
            Kit.set(item, "userInfo", Scenes.userInfo(t));
            Kit.set(item, "textScore", Kit.text("Score", t));
            Kit.set(item, "frameNoRank", onFrame == null ? Kit.button("FrameNoRank", t).gameObject : wired("FrameNoRank", t, onFrame));
            foreach (string field in new[] { "crown", "defaultAvatar", "iconInvite", "textInvite", "avatarMask", "frameRank", "textRankNoRecord" })
                if (typeof(T).GetField(field) != null) Kit.set(item, field, Kit.obj(field, t));
            if (typeof(T).GetField("flag") != null) Kit.set(item, "flag", Kit.obj("Flag", t, typeof(Image), typeof(NetworkImage)).GetComponent<NetworkImage>());
            return item;
        }

        /// <summary>A list row prefab (LeaderboardItem, ChallengeLeaderboardItem): avatar and name,
        /// score, rank, the own-row highlight (hidden) and, if it has one, the country flag.</summary>
        public static T row<T>() where T : Component
        {
            return StandIn.Prefab(typeof(T).Name, g =>
            {
                T item = g.AddComponent<T>();
                Kit.set(item, "userInfo", Scenes.userInfo(g.transform));
                Kit.set(item, "textScore", Kit.text("Score", g.transform));
                Kit.set(item, "textRank", Kit.text("Rank", g.transform));
                Kit.set(item, "focusBg", Kit.inactive("Focus", g.transform));
                if (typeof(T).GetField("countryFlag") != null) Kit.set(item, "countryFlag", Kit.obj("Flag", g.transform, typeof(Image), typeof(NetworkImage)).GetComponent<NetworkImage>());
            }).GetComponent<T>();
        }

        static LeaderboardButton tab(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            var tab = wired(name, parent, onClick).AddComponent<LeaderboardButton>();
            tab.button = tab.GetComponent<Button>();
            tab.selected = Kit.obj("Selected", tab.transform);
            tab.textLabel = Kit.text("Label", tab.transform);
            return tab;
        }

        /// <summary>The song leaderboard: title and country flag, the three tabs, the podium, the
        /// list (with the invite row), loading / more-coming texts, Facebook connect and invite
        /// buttons, back; buttons wired to the scene's handlers.</summary>
        public static void registerLeaderboard()
        {
            StandIn.RegisterScene(LEADERBOARD, () =>
            {
                GameObject root = Kit.inactive("Leaderboard");
                var s = root.AddComponent<LeaderboardScene>();
                s.fadeGroup = Kit.obj("Content", root.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
                Transform t = s.fadeGroup.transform;
                s.sceneTitle = Kit.text("Title", t);
                s.countryFlag = Kit.obj("Flag", t, typeof(Image), typeof(NetworkImage)).GetComponent<NetworkImage>();
                s.buttonFriend = tab("Friends", t, s.onSelectTabFriend);
                s.buttonCountry = tab("Country", t, s.onSelectTabCountry);
                s.buttonWorld = tab("World", t, s.onSelectTabWorld);
                s.top1 = podium<TopPlayerItem>(1, t, s.onClickButtonInvite);
                s.top2 = podium<TopPlayerItem>(2, t, s.onClickButtonInvite);
                s.top3 = podium<TopPlayerItem>(3, t, s.onClickButtonInvite);
                s.verticalLayout = Kit.obj("List", t).transform;
                s.itemInvite = Kit.obj("ItemInvite", s.verticalLayout);
                wired("Invite", s.itemInvite.transform, s.onClickButtonInvite);
                s.itemPrefab = row<LeaderboardItem>();
                s.textLoading = Kit.obj("Loading", t);
                s.textMoreComming = Kit.obj("MoreComing", t);
                s.FBConnectGroup = Kit.obj("FBConnectGroup", t);
                wired("Connect", s.FBConnectGroup.transform, s.onClickButtonConnect);
                s.buttonInvite = wired("InviteFriends", t, s.onClickButtonInvite);
                wired("Back", t, s.onClickButtonBack);
                root.SetActive(true);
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
