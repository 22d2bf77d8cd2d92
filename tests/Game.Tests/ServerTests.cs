using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Record = QuaroNor.Parse.Record;

namespace Game.Tests
{
    /// <summary>The game's calls to the server stand-in over loopback HTTP, and the log-ins that reach it.</summary>
    public class ServerTests : EngineTest
    {
        const string REWARD_SCENE = "TwistTheBall-PlatformJumper/Scene/FirstLoginReward";

        public ServerTests()
        {
            Kit.startServer();
            User.initializeMainUser();
        }

        static Dictionary<string, string> account(string uid, string name)
        {
            return new Dictionary<string, string> { { "providerId", "Google" }, { "providerUid", uid }, { "displayName", name }, { "email", uid + "@example.com" } };
        }

        static int signup(string uid, string name)
        {
            int code = 0;
            ParseClient.signup(account(uid, name), c => code = c);
            Assert.True(Kit.until(() => code != 0, 600));
            return code;
        }

        static T answer<T>(System.Action<System.Action<T>> call) where T : class
        {
            T result = null;
            call(r => result = r);
            Assert.True(Kit.until(() => result != null, 600));
            return result;
        }

        /// <summary>The reward scene: a Dialog-shaped root, the flying gem and the claim button wired to onClaimReward.</summary>
        internal static void registerRewardScene()
        {
            StandIn.RegisterScene(REWARD_SCENE, () =>
            {
                var scene = UiScenes.dialog<LoginRewardScene>("FirstLoginReward");
                Transform panel = scene.transform.GetChild(0);
                scene.root = panel;
                scene.diamondIcon = Kit.obj("Gem", panel, typeof(Image)).transform;
                Kit.button("ClaimButton", panel).onClick.AddListener(scene.onClaimReward);
            });
        }

        [Fact]
        public void ANewAccountSignsUpAndSendsTheLocalBestScore()
        {
            SongData.buildSongList();
            SongData song = SongData.songList.First();
            Score.checkToSaveScore(song.file, 321);
            Score.saveBestStars(song.file, 2);

            Assert.Equal(ParseClient.CODE_PARSE_FIRST_LOGIN, signup("g-ann", "Ann"));
            Assert.True(User.isSignedIn());
            Assert.Equal("Ann", PlayerPrefs.GetString("user_display_name"));
            Record mine = answer<List<Record>>(cb => ParseClient.getWorldLeaderboard(song.file, cb)).Single();
            Assert.Equal(321, mine.score);
            Assert.Equal(2, mine.stars);
            Assert.Equal(User.main.id, mine.user.objectId);
        }

        [Fact]
        public void AnExistingAccountOverLocalDataIsTakenOnlyWhenThePlayerAgrees()
        {
            UiScenes.registerDialog();
            User.main.diamonds = 30;
            Assert.Equal(ParseClient.CODE_PARSE_FIRST_LOGIN, signup("g-bob", "Bob"));
            string serverId = User.main.id;
            User.main.onSignOut();
            User.main.diamonds = 5;

            Assert.Equal(ParseClient.CODE_USER_EXISTED, signup("g-bob", "Bob"));
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 600));
            Kit.tap(UiScenes.dialogButtons()[0]);
            Assert.False(User.isSignedIn());
            Assert.Equal(5, User.main.diamonds);
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 0, 60));

            int code = 0;
            ParseClient.signup(account("g-bob", "Bob"), c => code = c);
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 600));
            Kit.tap(UiScenes.dialogButtons()[1]);
            Assert.Equal(ParseClient.CODE_ACCEPTED_LOGIN, code);
            Assert.Equal(serverId, User.main.id);
            Assert.Equal(30, User.main.diamonds);
        }

        [Fact]
        public void RecordsReachTheWorldAndCountryLeaderboardsBestFirst()
        {
            const string song = "encrypted/morning_run";
            PlayerPrefs.SetString("region_country_code", "VN");
            signup("g-vn", "Vy");
            ParseClient.updateNewSongRecord(song, 500, 2);
            Assert.Equal(500, answer<List<Record>>(cb => ParseClient.getWorldLeaderboard(song, cb)).Single().score);
            User.main.onSignOut();
            PlayerPrefs.SetString("region_country_code", "US");
            signup("g-us", "Sam");
            ParseClient.updateNewSongRecord(song, 800, 3);
            ParseClient.updateNewSongRecord(song, 600, 1);
            Assert.True(Kit.until(() => Score.loadBestScore(song) == 800, 600));
            Assert.Equal(3, Score.loadBestStars(song));

            var world = answer<List<Record>>(cb => ParseClient.getWorldLeaderboard("morning_run", cb));
            Assert.Equal(new[] { "Sam", "Vy" }, world.Select(r => r.user.displayName));
            Assert.Equal(new[] { 800, 500 }, world.Select(r => r.score));
            PlayerPrefs.SetString("region_country_code", "VN");
            var country = answer<List<Record>>(cb => ParseClient.getCountryLeaderboard("morning_run", cb));
            Assert.Equal("Vy", country.Single().user.displayName);
            Assert.NotNull(Score.parseListRecord(PlayerPrefs.GetString("country_leaderboard" + song)));
        }

        [Fact]
        public void DiamondsSentWhileSignedInFollowTheServerAndRunningShortZeroesThem()
        {
            signup("g-dia", "Dee");
            User.main.diamonds = 100;
            Diamond.updateUserDiamond(40);
            Assert.Equal(140, User.main.diamonds);
            Assert.True(Kit.until(() => User.main.diamonds == 40, 600));

            Diamond.updateUserDiamond(-60);
            Assert.Equal(-20, User.main.diamonds);
            Assert.True(Kit.until(() => User.main.diamonds == 0, 600));
        }

        [Fact]
        public void TheSongListAndProductsAreFetchedAndCached()
        {
            SongData.buildSongList();
            ParseClient.getSongListFromServer();
            ParseClient.getIAPProducts();
            Assert.True(Kit.until(() => PlayerPrefs.HasKey("song_list_from_server") && PlayerPrefs.HasKey("iap_products"), 600));

            SongData blue = SongData.songList.Single(s => s.songId == "blue_horizon");
            Assert.Equal(50, blue.price);
            Assert.StartsWith(Constant.SERVER_URL, blue.urlTrack);
            Assert.DoesNotContain(SongData.songList, s => s.songId == "test_pattern");
            Assert.Contains(SongData.songList, s => s.songId == "sunrise_steps");
            Assert.Equal(new[] { 100, 550, 1200, 0 }, IAPManager.products.Select(p => p.value));
            Assert.Equal(IAPManager.AD_FREE_PRODUCT_ID, IAPManager.products.Last().productId);
        }

        [Fact]
        public void AChallengeRecordComesBackInTheChallengeLeaderboard()
        {
            signup("g-ch", "Cy");
            ChallengeData current = answer<ChallengeData>(ParseClient.getChallengeData);
            ParseClient.updateChallengeRecord_v2(current.challengeId, new MyRecord { score1 = 100, score2 = 200, score3 = 50 }, 2);
            Assert.True(Kit.until(() => ChallengeHelper.getCachedChallengeData().records?.Count == 1, 600));
            ChallengeRecord row = ChallengeHelper.getCachedChallengeData().records[0];
            Assert.Equal(350, row.totalScores);
            Assert.Equal("Cy", row.user.displayName);
        }

        [Fact]
        public void TheRewardOfAnEndedChallengeIsClaimedOnce()
        {
            string seed = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seed-ended-" + System.Environment.ProcessId + ".json");
            System.IO.File.WriteAllText(seed, System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "seed.json")).Replace("-86400", "-30"));
            Kit.startServer(seed);
            signup("g-cl", "Cleo");
            ParseClient.getChallengeData(d => { });
            ParseClient.updateChallengeRecord_v2(1, new MyRecord { score1 = 10 }, 1);
            Assert.True(Kit.until(() => ChallengeHelper.getCachedChallengeData()?.records?.Count == 1, 600));

            ChallengeData next = answer<ChallengeData>(cb => ParseClient.setClaimedToRecord(1, cb));
            Assert.Equal(2, next.challengeId);
            Assert.False(next.isClaimedOldRecord);
            Assert.True(answer<ChallengeData>(cb => ParseClient.setClaimedToRecord(1, cb)).isClaimedOldRecord);
        }

        [Fact]
        public void AFacebookFirstLogInSignsUpAndItsRewardClaimCreditsTenDiamonds()
        {
            registerRewardScene();
            var counter = Kit.obj("DiamondGroup");
            Kit.obj("Icon", counter.transform);
            var count = Kit.text("Count", counter.transform);
            counter.AddComponent<DiamondUIDirector>();
            Kit.obj("TouchBlock", Kit.obj("DiamondHolder").transform, typeof(Image));
            FB.Init();
            FacebookStandIn.Account = "7001|Fay Lin|fay@example.com";
            bool done = false;
            LoginHelper.setListener(new LoginListener(null, () => done = true));

            LoginHelper.logInFacebook();
            Assert.True(Kit.until(() => Object.FindObjectOfType<LoginRewardScene>() != null, 600));
            Assert.True(done);
            Assert.Equal("Facebook", PlayerPrefs.GetString("user_providerId"));
            Assert.Equal("7001", User.main.providerUid);
            Assert.StartsWith("U", User.main.id);

            Kit.tap(Object.FindObjectOfType<LoginRewardScene>().GetComponentInChildren<Button>());
            Assert.Equal(10, User.main.diamonds);
            Assert.True(Kit.until(() => Object.FindObjectOfType<LoginRewardScene>() == null && GameObject.Find("DiamondHolder") == null, 600));
            Assert.Equal("10", count.text);
        }

        [Fact]
        public void AGoogleFirstLogInSignsUpAndShowsTheReward()
        {
            registerRewardScene();
            Google.GoogleSignInStandIn.Account = "g-42|Gus Ode|gus@example.com";
            LoginHelper.signInGoogle();
            Assert.True(Kit.until(() => Object.FindObjectOfType<LoginRewardScene>() != null, 600));
            Assert.True(User.main.isGoogleUser());
            Assert.StartsWith("U", User.main.id);
            Assert.Equal("g-42", User.main.providerUid);
            Assert.Equal("gus@example.com", PlayerPrefs.GetString("user_email"));
        }
    }
}
