using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaroNor;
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
        public static void boot(string seed = null)
        {
            Kit.startServer(seed);
            Scenes.boot();
            RubyAnalytics.init();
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

        const string SCENE = "TwistTheBall-PlatformJumper/Scene/";
        public const string CHALLENGE = SCENE + "ChallengeScene";
        public const string CHALLENGE_LEADERBOARD = SCENE + "ChallengeLeaderboard";
        public const string DIAMONDS_REWARDED = SCENE + "DialogDiamondRewarded2";
        public const string SPINNER = SCENE + "RewardSpinner";
        public const string BALL_REWARDED = SCENE + "DialogBallRewarded2";
        public const string GIFTBOX_REWARDED = SCENE + "DialogGiftBoxRewarded";
        public const string GIFTBOX_DETAIL = SCENE + "GiftBoxDetailScene";

        static T swipePanel<T>(string name, Transform parent) where T : Component
        {
            GameObject go = Kit.inactive(name, parent);
            go.AddComponent<CanvasGroup>();
            var swipe = go.AddComponent<SwipeDetector>();
            swipe.dragListener = go.AddComponent<UIDragNDropListener>();
            T panel = go.AddComponent<T>();
            Kit.set(panel, "swipeDetector", swipe);
            return panel;
        }

        /// <summary>A challenge song row: title, score, progress, the locked description and the
        /// play / watch-ad / diamond-replay buttons wired to the row.</summary>
        static ChallengeSongItem challengeSong(string name, Transform parent)
        {
            Transform t = Kit.obj(name, parent).transform;
            var item = t.gameObject.AddComponent<ChallengeSongItem>();
            item.title = Kit.text("Title", t);
            item.textScore = Kit.text("Score", t);
            item.textDescription = Kit.text("Description", t);
            item.textProgress = Kit.text("Progress", t);
            item.buttonPlay = wired("Play", t, item.onClickButtonPlay);
            item.buttonWatchAds = wired("WatchAds", t, item.onClickButtonWatchAds);
            item.buttonReplay = wired("Replay", t, item.onClickButtonReplayByDiamond);
            item.textDiamondPrice = Kit.text("Price", item.buttonReplay.transform);
            item.previewProgress = Kit.inactive("PreviewProgress", t);
            item.discRotateOverTime = Kit.obj("Disc", t).AddComponent<RotateOverTime>();
            item.iconNew = Kit.inactive("New", t);
            return item;
        }

        /// <summary>The weekly challenge's screens: the challenge scene (title, time left with its
        /// countdown, rank and total, the three songs for a running and for an ended challenge, the
        /// rewards panel with its five tiers (the three boxes open their details), the claim panel,
        /// the diamonds, back, leaderboard), its leaderboard, the gift box details and the reward
        /// dialogs and spinner.</summary>
        public static void registerChallenge()
        {
            StandIn.RegisterScene(CHALLENGE, () =>
            {
                GameObject root = Kit.inactive("ChallengeScene");
                var s = root.AddComponent<ChallengeScene>();
                Transform t = root.transform;
                s.sceneTitle = Kit.text("Title", t);
                s.remainingLabel = Kit.text("RemainingLabel", t);
                s.remainingLabel.gameObject.AddComponent<Lean.Localization.LeanLocalizedText>();
                s.remainingValue = Kit.text("RemainingValue", t);
                s.remainingValue.gameObject.AddComponent<ChallengeCountDown>().textCountDown = s.remainingValue;
                s.textRank = Kit.text("Rank", t);
                s.textTotalScores = Kit.text("TotalScores", t);
                s.itemSongUnfinished1 = challengeSong("Song1", t);
                s.itemSongUnfinished2 = challengeSong("Song2", t);
                s.itemSongUnfinished3 = challengeSong("Song3", t);
                s.itemSongFinished1 = challengeSong("Finished1", t);
                s.itemSongFinished2 = challengeSong("Finished2", t);
                s.itemSongFinished3 = challengeSong("Finished3", t);
                s.challengeRewardUI = swipePanel<ChallengeRewardUI>("Rewards", t);
                Transform rewards = s.challengeRewardUI.transform;
                s.challengeRewardUI.iconDropdown = Kit.obj("Dropdown", rewards).transform;
                s.challengeRewardUI.listItem = Kit.obj("List", rewards).transform;
                wired("Nav", rewards, s.challengeRewardUI.onClickNavButton);
                for (int i = 0; i < 5; i++)
                {
                    Transform tier = Kit.obj("Tier" + i, s.challengeRewardUI.listItem).transform;
                    var item = tier.gameObject.AddComponent<ChallengeRewardItem>();
                    item.rank = Kit.text("Rank", tier);
                    item.rewardValue = Kit.text("Value", tier);
                    item.diamondIcon = Kit.obj("Diamond", tier);
                    item.giftboxIcon = Kit.obj("Giftbox", tier);
                    int box = i;
                    if (i < 3) wired("Details", tier, () => s.showGiftboxDetails(box));
                }
                s.challengeRewardUI.gameObject.SetActive(true);
                s.rewardClaimUI = swipePanel<RewardClaimUI>("Claim", t);
                Transform claim = s.rewardClaimUI.transform;
                s.rewardClaimUI.itemContainer = Kit.obj("Items", claim).transform;
                s.rewardClaimUI.textTitle = Kit.text("ClaimTitle", claim);
                s.rewardClaimUI.textValue = Kit.text("ClaimValue", claim);
                s.rewardClaimUI.listRewardIcon = new System.Collections.Generic.List<GameObject>();
                s.rewardClaimUI.listTextValueColor = new System.Collections.Generic.List<Color>();
                for (int i = 0; i < 5; i++)
                {
                    s.rewardClaimUI.listRewardIcon.Add(Kit.obj("Icon" + i, claim));
                    s.rewardClaimUI.listTextValueColor.Add(Color.white);
                }
                wired("Claim", claim, s.onClickButtonClaim);
                s.rewardClaimUI.gameObject.SetActive(true);
                s.startupAnimController = Kit.obj("Anim", t).AddComponent<StartupAnimController>();
                s.startupAnimController.firstStartupAnim = new System.Collections.Generic.List<StartupBaseAnim> { rewards.gameObject.AddComponent<StartupFadeAnim>() };
                s.diamondAnimLayer = Kit.inactive("DiamondAnimLayer", t).transform;
                SongbookScene.counter<QuaroNor.UI.DiamondUIDirector>("Diamonds", t);
                wired("BuyMore", t, s.onClickButtonBuyMoreDiamond);
                wired("Back", t, s.onClickButtonBack);
                wired("ChallengeLeaderboard", t, s.onClickButtonLeaderboard);
                root.SetActive(true);
            });
            StandIn.RegisterScene(CHALLENGE_LEADERBOARD, () =>
            {
                GameObject root = Kit.inactive("ChallengeLeaderboard");
                var s = root.AddComponent<ChallengeLeaderboardScene>();
                s.fadeGroup = Kit.obj("Content", root.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
                Transform t = s.fadeGroup.transform;
                s.sceneTitle = Kit.text("Title", t);
                s.top1 = podium<ChallengeTopLeaderboardItem>(1, t);
                s.top2 = podium<ChallengeTopLeaderboardItem>(2, t);
                s.top3 = podium<ChallengeTopLeaderboardItem>(3, t);
                s.verticalLayout = Kit.obj("List", t).transform;
                s.textMoreComming = Kit.obj("MoreComing", s.verticalLayout);
                s.textLoading = Kit.obj("Loading", t);
                s.itemPrefab = row<ChallengeLeaderboardItem>();
                wired("Back", t, s.onClickButtonBack);
                root.SetActive(true);
            });
            StandIn.RegisterScene(GIFTBOX_DETAIL, () =>
            {
                GameObject root = Kit.inactive("GiftBoxDetail");
                var s = root.AddComponent<GiftBoxDetailScene>();
                Transform t = root.transform;
                s.title = Kit.text("Title", t);
                s.diamondReward = Kit.text("Diamonds", t);
                s.boxDescription = Kit.text("Description", t);
                s.box = Kit.obj("Box", t, typeof(Image)).GetComponent<Image>();
                s.listBalls = Kit.obj("Balls", t).transform;
                s.ballPrefab = StandIn.Prefab("Ball", g => g.AddComponent<Image>());
                s.startupAnimController = Kit.obj("Anim", t).AddComponent<StartupAnimController>();
                wired("Back", t, s.onClickButtonBack);
                root.SetActive(true);
            });
            StandIn.RegisterScene(DIAMONDS_REWARDED, () =>
            {
                var d = UiScenes.dialog<DialogDiamondRewarded2>("DialogDiamondRewarded2");
                Transform panel = d.transform.GetChild(0);
                d.textTitle = Kit.text("Title", panel);
                d.rewardValue = Kit.text("Value", panel);
                d.diamondGroup = Kit.obj("DiamondGroup", panel).transform;
                wired("Close", panel, d.onClickButtonClose);
            });
            StandIn.RegisterScene(BALL_REWARDED, () =>
            {
                var d = UiScenes.dialog<DialogBallRewarded2>("DialogBallRewarded2");
                d.ballImage = Kit.obj("Ball", d.transform.GetChild(0), typeof(Image)).GetComponent<Image>();
                d.ballName = Kit.text("Name", d.transform.GetChild(0));
                wired("Close", d.transform.GetChild(0), d.onClickButtonClose);
            });
            StandIn.RegisterScene(SPINNER, () =>
            {
                var d = UiScenes.dialog<DialogSpinner>("RewardSpinner");
                Transform panel = d.transform.GetChild(0);
                d.spinnerItems = new System.Collections.Generic.List<SpinnerItem>();
                for (int i = 0; i < 6; i++)
                {
                    var item = Kit.obj("Item" + i, panel, typeof(AudioSource)).AddComponent<SpinnerItem>();
                    Kit.obj("Reward", item.transform);
                    item.imageGlow = Kit.obj("Glow", item.transform, typeof(Image)).GetComponent<Image>();
                    item.title = Kit.text("Title", item.transform);
                    item.value = Kit.text("Value", item.transform);
                    item.itemBall = Kit.obj("Ball", item.transform, typeof(Image));
                    d.spinnerItems.Add(item);
                }
            });
            StandIn.RegisterScene(GIFTBOX_REWARDED, () =>
            {
                var d = UiScenes.dialog<DialogGiftboxRewarded>("DialogGiftBoxRewarded");
                Transform panel = d.transform.GetChild(0);
                d.dialogTitle = Kit.text("Title", panel).gameObject.AddComponent<LocalizedMappingText>();
                d.dialogTitle.PhraseName = "you_have_giftboxes";
                d.textActionButton = Kit.text("Label", wired("Action", panel, d.onClickActionButton).transform);
                d.textActionButton.gameObject.AddComponent<Lean.Localization.LeanLocalizedText>();
                d.textRewardValue = Kit.text("Value", panel);
                d.giftBox = Kit.obj("GiftBox", panel);
                d.diamondGroup = Kit.obj("DiamondGroup", panel);
            });
        }

        /// <summary>The server's seed with the current challenge (2) ending `seconds` after the
        /// server starts and a next one (3) after it.</summary>
        public static string seedEndingIn(int seconds)
        {
            string seed = Path.Combine(Path.GetTempPath(), "seed-ending-" + Environment.ProcessId + ".json");
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")).Replace("\"endsAfterSeconds\": 604800 }",
                "\"endsAfterSeconds\": " + seconds + " }, { \"challengeId\": 3, \"index\": 3, \"songIds\": [\"quiet_river\", \"morning_run\", \"city_lights\"], \"endsAfterSeconds\": 604800 }"));
            return seed;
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
