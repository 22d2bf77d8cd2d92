/*
 * Exercises ParseClient, Score and Diamond against a local HTTP server, signing accounts up and
 * reading leaderboards and diamond balances back. signup and answer turn the client's callbacks
 * into blocking calls by polling Kit.until with a bound of 600 and failing the test if no reply
 * comes. registerRewardScene builds the FirstLoginReward scene's tree for loads by its path.
 */
using System.Collections.Generic;
using System.Linq;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Record = QuaroNor.Parse.Record;

namespace Game.Tests
{
    /// <summary>The game's calls to the server stand-in over loopback HTTP.</summary>
    public class ServerTests : EngineTest
    {
        const string REWARD_SCENE = "TwistTheBall-PlatformJumper/Scene/FirstLoginReward";

        public ServerTests()
        {
            // xUnit makes a new instance for each test, so every test starts the server and a
            // freshly initialised main user.
            Kit.startServer();
            User.initializeMainUser();
        }

        static Dictionary<string, string> account(string uid, string name)
        {
            // The uid also forms the email, so each uid gives a distinct account.
            return new Dictionary<string, string> { { "providerId", "Google" }, { "providerUid", uid }, { "displayName", name }, { "email", uid + "@example.com" } };
        }

        static int signup(string uid, string name)
        {
            // 0 stands for "no reply yet"; a reply code of 0 would leave the wait running until it
            // fails.
            int code = 0;
            ParseClient.signup(account(uid, name), c => code = c);
            Assert.True(Kit.until(() => code != 0, 600));
            return code;
        }

        static T answer<T>(System.Action<System.Action<T>> call) where T : class
        {
            // null stands for "no reply yet", so a callback that delivers null also ends in a
            // failed wait.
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
                // The dialog root's first child is the panel that holds the gem and the claim
                // button.
                Transform panel = scene.transform.GetChild(0);
                scene.root = panel;
                scene.diamondIcon = Kit.obj("Gem", panel, typeof(Image)).transform;
                Kit.button("ClaimButton", panel).onClick.AddListener(scene.onClaimReward);
            });
        }

        [Fact]
        public void RecordsReachTheWorldAndCountryLeaderboardsBestFirst()
        {
            // Records are written under the prefixed key, while the later reads use the bare name
            // "morning_run" and expect the same board.
            const string song = "encrypted/morning_run";
            // The region pref in force at signup sets the account's country: the first account
            // signs up under VN, the second under US.
            PlayerPrefs.SetString("region_country_code", "VN");
            signup("g-vn", "Vy");
            ParseClient.updateNewSongRecord(song, 500, 2);
            Assert.Equal(500, answer<List<Record>>(cb => ParseClient.getWorldLeaderboard(song, cb)).Single().score);
            // Signing out first lets the second signup become the main user.
            User.main.onSignOut();
            PlayerPrefs.SetString("region_country_code", "US");
            signup("g-us", "Sam");
            ParseClient.updateNewSongRecord(song, 800, 3);
            // The lower second record (600, 1 star) does not replace the best: the stored best
            // stays 800 with 3 stars.
            ParseClient.updateNewSongRecord(song, 600, 1);
            Assert.True(Kit.until(() => Score.loadBestScore(song) == 800, 600));
            Assert.Equal(3, Score.loadBestStars(song));

            var world = answer<List<Record>>(cb => ParseClient.getWorldLeaderboard("morning_run", cb));
            // The world board comes back best first: 800 above 500.
            Assert.Equal(new[] { "Sam", "Vy" }, world.Select(r => r.user.displayName));
            Assert.Equal(new[] { 800, 500 }, world.Select(r => r.score));
            // Switching the pref back to VN makes the country board hold only the first account.
            PlayerPrefs.SetString("region_country_code", "VN");
            var country = answer<List<Record>>(cb => ParseClient.getCountryLeaderboard("morning_run", cb));
            Assert.Equal("Vy", country.Single().user.displayName);
            // The country board is also cached in PlayerPrefs under "country_leaderboard" plus the
            // prefixed song key.
            Assert.NotNull(Score.parseListRecord(PlayerPrefs.GetString("country_leaderboard" + song)));
        }

        [Fact]
        public void DiamondsSentWhileSignedInFollowTheServerAndRunningShortZeroesThem()
        {
            signup("g-dia", "Dee");
            User.main.diamonds = 100;
            // The local balance changes at once (100 + 40 = 140) and is then overwritten by the
            // server's figure, 40, which counts only the amount sent for this new account.
            Diamond.updateUserDiamond(40);
            Assert.Equal(140, User.main.diamonds);
            Assert.True(Kit.until(() => User.main.diamonds == 40, 600));

            // Locally 40 - 60 = -20 at once; the server's answer then brings the balance to 0.
            Diamond.updateUserDiamond(-60);
            Assert.Equal(-20, User.main.diamonds);
            Assert.True(Kit.until(() => User.main.diamonds == 0, 600));
        }
    }
}
