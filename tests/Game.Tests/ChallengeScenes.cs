using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Lean.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The log-in dialog, the song leaderboard and the weekly challenge's scenes as they hold them;
    /// other players on the server stand-in; images in the disk cache.
    /// Use: boot() (then registerLeaderboard() / registerChallenge()), SongbookScene.open(), and
    /// tap the buttons, named as the fields they stand for ("Back", "Claim", "Facebook", ...).
    /// </summary>
    public static class ChallengeScenes
    {
        const string SCENE = "TwistTheBall-PlatformJumper/Scene/";
        public const string LOGIN = SCENE + "DialogLogin", LEADERBOARD = SCENE + "Leaderboard", CHALLENGE = SCENE + "ChallengeScene";

        /// <summary>The server stand-in, the boot's state (with analytics and Facebook), and the
        /// song list, log-in, first-log-in reward and message dialog scenes.</summary>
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
                var d = UiScenes.dialog<DialogLoginScript>("DialogLogin");
                Transform buttons = Kit.obj("LoginButtons", d.transform.GetChild(0)).transform;
                wired("Facebook", buttons, d.signInFacebook);
                wired("Google", buttons, d.signInGoogle);
                wired("Close", buttons.parent, d.onClickButtonClose);
            });
        }

        static GameObject wired(string name, Transform parent, UnityAction onClick)
        {
            Button b = Kit.button(name, parent);
            b.onClick.AddListener(onClick);
            return b.gameObject;
        }

        /// <summary>Gives each named field of the component a child of that name holding what the
        /// field is: a GameObject, a Transform or a component (a Text, an image loader, ...).</summary>
        static T fill<T>(T c, params string[] fields) where T : Component
        {
            foreach (string name in fields)
            {
                Type type = c.GetType().GetField(name).FieldType;
                GameObject go = Kit.obj(name, c.transform);
                Kit.set(c, name, type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : (object)go.AddComponent(type));
            }
            return c;
        }

        /// <summary>A podium slot (TopPlayerItem, ChallengeTopLeaderboardItem): avatar and name,
        /// score, crown, flag and the states' objects; the no-rank frame's button taps `onFrame`.</summary>
        static T podium<T>(int rank, Transform parent, UnityAction onFrame = null) where T : Component
        {
            T item = Kit.obj("Top" + rank, parent).AddComponent<T>();
            Kit.set(item, "rank", rank);
            Kit.set(item, "userInfo", Scenes.userInfo(item.transform));
            Kit.set(item, "frameNoRank", wired("FrameNoRank", item.transform, onFrame ?? delegate { }));
            foreach (string field in new[] { "textScore", "crown", "defaultAvatar", "iconInvite", "textInvite", "avatarMask", "frameRank", "textRankNoRecord", "flag" })
                if (typeof(T).GetField(field) != null) fill(item, field);
            return item;
        }

        /// <summary>A list row prefab (LeaderboardItem, ChallengeLeaderboardItem): avatar and name,
        /// score, rank, the own-row highlight (hidden) and the country flag if it has one.</summary>
        static T row<T>() where T : Component
        {
            return StandIn.Prefab(typeof(T).Name, g =>
            {
                T item = fill(g.AddComponent<T>(), "textScore", "textRank", "focusBg");
                Kit.get<GameObject>(item, "focusBg").SetActive(false);
                Kit.set(item, "userInfo", Scenes.userInfo(g.transform));
                if (typeof(T).GetField("countryFlag") != null) fill(item, "countryFlag");
            }).GetComponent<T>();
        }

        static LeaderboardButton tab(string name, Transform parent, UnityAction onClick)
        {
            var tab = fill(wired(name, parent, onClick).AddComponent<LeaderboardButton>(), "selected", "textLabel");
            tab.button = tab.GetComponent<Button>();
            return tab;
        }

        /// <summary>The song leaderboard: title, country flag, the three tabs, the podium, the list
        /// (with the invite row), loading and more-coming texts, Facebook connect and invite, back.</summary>
        public static void registerLeaderboard()
        {
            StandIn.RegisterScene(LEADERBOARD, () =>
            {
                GameObject root = Kit.inactive("Leaderboard");
                var s = root.AddComponent<LeaderboardScene>();
                fill(s, "fadeGroup", "sceneTitle", "countryFlag", "verticalLayout", "textLoading", "textMoreComming", "FBConnectGroup");
                Transform t = root.transform;
                s.buttonFriend = tab("Friends", t, s.onSelectTabFriend);
                s.buttonCountry = tab("Country", t, s.onSelectTabCountry);
                s.buttonWorld = tab("World", t, s.onSelectTabWorld);
                s.top1 = podium<TopPlayerItem>(1, t, s.onClickButtonInvite);
                s.top2 = podium<TopPlayerItem>(2, t, s.onClickButtonInvite);
                s.top3 = podium<TopPlayerItem>(3, t, s.onClickButtonInvite);
                s.itemInvite = wired("Invite", s.verticalLayout, s.onClickButtonInvite);
                s.itemPrefab = row<LeaderboardItem>();
                wired("Connect", s.FBConnectGroup.transform, s.onClickButtonConnect);
                s.buttonInvite = wired("InviteFriends", t, s.onClickButtonInvite);
                wired("Back", t, s.onClickButtonBack);
                root.SetActive(true);
            });
        }

        /// <summary>A panel that slides on swipes (the rewards and claim panels).</summary>
        static T swipePanel<T>(string name, Transform parent) where T : Component
        {
            GameObject go = Kit.inactive(name, parent);
            var swipe = go.AddComponent<SwipeDetector>();
            swipe.dragListener = go.AddComponent<UIDragNDropListener>();
            go.AddComponent<CanvasGroup>();
            T panel = go.AddComponent<T>();
            Kit.set(panel, "swipeDetector", swipe);
            return panel;
        }

        /// <summary>A challenge song row: title, score, progress, the locked description and the
        /// play, watch-ad and diamond-replay buttons.</summary>
        static ChallengeSongItem challengeSong(string name, Transform parent)
        {
            var item = fill(Kit.obj(name, parent).AddComponent<ChallengeSongItem>(), "title", "textScore", "textDescription", "textProgress", "previewProgress", "discRotateOverTime", "iconNew");
            item.buttonPlay = wired("Play", item.transform, item.onClickButtonPlay);
            item.buttonWatchAds = wired("WatchAds", item.transform, item.onClickButtonWatchAds);
            item.buttonReplay = wired("Replay", item.transform, item.onClickButtonReplayByDiamond);
            item.textDiamondPrice = Kit.text("Price", item.buttonReplay.transform);
            return item;
        }

        static void dialog<T>(string scene, UnityAction<T> build, bool closable = true) where T : Dialog
        {
            StandIn.RegisterScene(SCENE + scene, () =>
            {
                var d = UiScenes.dialog<T>(scene);
                build(d);
                if (closable) wired("Close", d.transform.GetChild(0), d.onClickButtonClose);
            });
        }

        /// <summary>The weekly challenge: its scene (time left with the countdown, rank and total,
        /// the songs of a running and of an ended challenge, the rewards panel with five tiers whose
        /// boxes open their details, the claim panel, the diamonds, back, leaderboard), its
        /// leaderboard, the gift box details, and the reward dialogs and spinner.</summary>
        public static void registerChallenge()
        {
            StandIn.RegisterScene(CHALLENGE, () =>
            {
                GameObject root = Kit.inactive("ChallengeScene");
                Transform t = root.transform;
                var s = fill(root.AddComponent<ChallengeScene>(), "sceneTitle", "remainingLabel", "remainingValue", "textRank", "textTotalScores", "startupAnimController");
                s.remainingLabel.gameObject.AddComponent<LeanLocalizedText>();
                s.remainingValue.gameObject.AddComponent<ChallengeCountDown>().textCountDown = s.remainingValue;
                s.itemSongUnfinished1 = challengeSong("Song1", t);
                s.itemSongUnfinished2 = challengeSong("Song2", t);
                s.itemSongUnfinished3 = challengeSong("Song3", t);
                s.itemSongFinished1 = challengeSong("Finished1", t);
                s.itemSongFinished2 = challengeSong("Finished2", t);
                s.itemSongFinished3 = challengeSong("Finished3", t);
                var rewards = s.challengeRewardUI = fill(swipePanel<ChallengeRewardUI>("Rewards", t), "iconDropdown", "listItem");
                wired("Nav", rewards.transform, rewards.onClickNavButton);
                for (int i = 0; i < 5; i++)
                {
                    int box = i;
                    var tier = fill(Kit.obj("Tier" + i, rewards.listItem).AddComponent<ChallengeRewardItem>(), "rank", "rewardValue", "diamondIcon", "giftboxIcon");
                    if (i < 3) wired("Details", tier.transform, () => s.showGiftboxDetails(box));
                }
                s.startupAnimController.firstStartupAnim = new List<StartupBaseAnim> { rewards.gameObject.AddComponent<StartupFadeAnim>() };
                var claim = s.rewardClaimUI = fill(swipePanel<RewardClaimUI>("ClaimPanel", t), "itemContainer", "textTitle", "textValue");
                claim.listRewardIcon = new List<GameObject>();
                claim.listTextValueColor = new List<Color>();
                for (int i = 0; i < 5; i++)
                {
                    claim.listRewardIcon.Add(Kit.obj("Icon" + i, claim.transform));
                    claim.listTextValueColor.Add(Color.white);
                }
                wired("Claim", claim.transform, s.onClickButtonClaim);
                foreach (GameObject panel in new[] { rewards.gameObject, claim.gameObject }) panel.SetActive(true);
                s.diamondAnimLayer = Kit.inactive("DiamondAnimLayer", t).transform;
                Scenes.counter<DiamondUIDirector>("Diamonds", t);
                wired("BuyMore", t, s.onClickButtonBuyMoreDiamond);
                wired("Back", t, s.onClickButtonBack);
                wired("ChallengeLeaderboard", t, s.onClickButtonLeaderboard);
                root.SetActive(true);
            });
            StandIn.RegisterScene(SCENE + "ChallengeLeaderboard", () =>
            {
                GameObject root = Kit.inactive("ChallengeLeaderboard");
                var s = fill(root.AddComponent<ChallengeLeaderboardScene>(), "fadeGroup", "sceneTitle", "verticalLayout", "textLoading");
                s.top1 = podium<ChallengeTopLeaderboardItem>(1, root.transform);
                s.top2 = podium<ChallengeTopLeaderboardItem>(2, root.transform);
                s.top3 = podium<ChallengeTopLeaderboardItem>(3, root.transform);
                s.textMoreComming = Kit.obj("MoreComing", s.verticalLayout);
                s.itemPrefab = row<ChallengeLeaderboardItem>();
                wired("Back", root.transform, s.onClickButtonBack);
                root.SetActive(true);
            });
            StandIn.RegisterScene(SCENE + "GiftBoxDetailScene", () =>
            {
                GameObject root = Kit.inactive("GiftBoxDetail");
                var s = fill(root.AddComponent<GiftBoxDetailScene>(), "title", "diamondReward", "boxDescription", "box", "listBalls", "startupAnimController");
                s.ballPrefab = StandIn.Prefab("Ball", g => g.AddComponent<Image>());
                wired("Back", root.transform, s.onClickButtonBack);
                root.SetActive(true);
            });
            dialog<DialogDiamondRewarded2>("DialogDiamondRewarded2", d => fill(d, "textTitle", "rewardValue", "diamondGroup"));
            dialog<DialogBallRewarded2>("DialogBallRewarded2", d => fill(d, "ballImage", "ballName"));
            dialog<DialogGiftboxRewarded>("DialogGiftBoxRewarded", d =>
            {
                fill(d, "dialogTitle", "textRewardValue", "giftBox", "diamondGroup").dialogTitle.PhraseName = "you_have_giftboxes";
                d.textActionButton = Kit.text("Label", wired("Action", d.transform, d.onClickActionButton).transform);
                d.textActionButton.gameObject.AddComponent<LeanLocalizedText>();
            });
            dialog<DialogSpinner>("RewardSpinner", d =>
            {
                d.spinnerItems = new List<SpinnerItem>();
                for (int i = 0; i < 6; i++)
                {
                    var item = Kit.obj("Item" + i, d.transform, typeof(AudioSource)).AddComponent<SpinnerItem>();
                    Kit.obj("Reward", item.transform);
                    d.spinnerItems.Add(fill(item, "imageGlow", "title", "value", "itemBall"));
                    item.itemBall.AddComponent<Image>();
                }
            }, false);
        }

        /// <summary>The server's seed with the current challenge (2) ending `seconds` after the
        /// server starts, and a next one (3).</summary>
        public static string seedEndingIn(int seconds)
        {
            string seed = Path.Combine(Path.GetTempPath(), "seed-ending-" + Environment.ProcessId + ".json");
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")).Replace("\"endsAfterSeconds\": 604800 }",
                "\"endsAfterSeconds\": " + seconds + " }, { \"challengeId\": 3, \"index\": 3, \"songIds\": [\"quiet_river\", \"morning_run\", \"city_lights\"], \"endsAfterSeconds\": 604800 }"));
            return seed;
        }

        static readonly HttpClient http = new HttpClient();

        /// <summary>Calls a cloud function of the server stand-in as another device would; answers
        /// its "result".</summary>
        public static JToken call(string function, object body)
        {
            var answer = http.PostAsync(Constant.SERVER_URL + "/functions/" + function, new StringContent(JsonConvert.SerializeObject(body))).Result;
            return JObject.Parse(answer.Content.ReadAsStringAsync().Result)["result"];
        }

        /// <summary>A player signed up as the game signs up (username from the e-mail
        /// <c>uid@example.com</c>): the stored user. Its avatar is put in the disk cache, as avatars
        /// come from the providers' sites, not from this machine.</summary>
        public static JToken player(string providerId, string uid, string name, string country = null)
        {
            cached("avatars/" + uid + "_avatars.jpg");
            string email = uid + "@example.com";
            return call("signup", new { providerId, providerUid = uid, displayName = name, email, country, facebookId = providerId == "Facebook" ? uid : null,
                username = Utils.Md5Sum("ruby_u_" + email) })["user"];
        }

        /// <summary>Taps the shown button of that name.</summary>
        public static void tapped(string name)
        {
            foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
                if (b.name == name && b.gameObject.activeInHierarchy) { Kit.tap(b); return; }
            throw new Xunit.Sdk.XunitException("no button " + name);
        }

        /// <summary>A PNG of the given size (the engine stand-in reads only its header).</summary>
        public static byte[] png(int size) { return new Texture2D(size, size).EncodeToPNG(); }

        /// <summary>An image already in the disk cache (path under persistentDataPath).</summary>
        public static void cached(string path, int size = 8)
        {
            string file = Path.Combine(Application.persistentDataPath, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, png(size));
        }

        /// <summary>The width of the image an Image shows (0 for none).</summary>
        public static int width(Component image)
        {
            Sprite s = image.GetComponent<Image>().sprite;
            return s == null || s.texture == null ? 0 : s.texture.width;
        }
    }

    /// <summary>A loopback HTTP server for images: answers the files it was given (a little
    /// later, as a network does), 404 for the rest, and counts the requests.</summary>
    public sealed class ImageHost : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, byte[]> files;
        public int requests;
        public readonly string url = "http://127.0.0.1:" + Kit.freePort();

        public ImageHost(Dictionary<string, byte[]> files)
        {
            this.files = files;
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        void serve()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext ctx = listener.GetContext();
                    Interlocked.Increment(ref requests);
                    Thread.Sleep(20);
                    byte[] body;
                    ctx.Response.StatusCode = files.TryGetValue(ctx.Request.Url.AbsolutePath, out body) ? 200 : 404;
                    ctx.Response.OutputStream.Write(body ?? new byte[0], 0, body == null ? 0 : body.Length);
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
