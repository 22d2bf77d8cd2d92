/*
 * Plays the game's log-in, leaderboard, weekly challenge, gift box and image-download flows
 * through its scenes, as a player would. Each test boots with ChallengeScenes.boot and sets the
 * account a sign-in will get as a "uid|name|email" string. It then taps buttons and waits with
 * Kit.until for a scene to appear or close, often also for StandIn.PendingWebRequests to reach 0.
 * It asserts on both what the screens show and what the server holds, read back through
 * ChallengeScenes.player and ChallengeScenes.call. The image test runs a local ImageHost instead
 * and counts the requests it gets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Facebook.Unity;
using Google;
using Lean.Localization;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Log-in, leaderboards, the weekly challenge and downloaded images, run by a player.</summary>
    public class AccountChallengeTests : EngineTest
    {
        /// <summary>
        /// Unity's FindObjectOfType gives null when no active object of the type exists, which is
        /// what the waits below test to see a scene or dialog close.
        /// </summary>
        static T find<T>() where T : Object { return Object.FindObjectOfType<T>(); }
        /// <summary>
        /// Taps through the Button component on the object, so the object must carry one.
        /// </summary>
        static void tap(GameObject button) { Kit.tap(button.GetComponent<Button>()); }
        /// <summary>
        /// Reads the localization key rather than the translated text, so an assert does not depend
        /// on the current language.
        /// </summary>
        static string phrase(Component text) { return text.GetComponent<LeanLocalizedText>().PhraseName; }

        /// <summary>The Google account a sign-in gets (its avatar in the disk cache).</summary>
        static void google(string uid, string name)
        {
            ChallengeScenes.cached("avatars/" + uid + "_avatars.jpg");
            GoogleSignInStandIn.Account = uid + "|" + name + "|" + uid + "@example.com";
        }

        static void signedIn(string uid, string name)
        {
            google(uid, name);
            LoginHelper.signInGoogle();
            // Waits for both the signed-in state and the end of all web requests, so whatever the
            // sign-in writes to the server has arrived before the caller reads it back.
            Assert.True(Kit.until(() => User.isSignedIn() && StandIn.PendingWebRequests == 0, 600));
            Assert.True(User.main.isGoogleUser());
            Assert.Equal(uid, User.main.providerUid);
        }

        /// <summary>Taps the song list's log-in item and waits for the log-in dialog.</summary>
        static void openLogIn(Songbook songbook)
        {
            // The button named "Login" inside the song list's log-in item.
            Kit.tap(SongbookScene.button(songbook.itemLogin.transform, "Login"));
            Kit.shown<DialogLoginScript>(60);
            // Runs half a second more after the dialog appears, before any of its buttons are
            // tapped.
            StandIn.RunSeconds(0.5f);
        }

        [Fact]
        public void AFacebookLogInFromTheSongListCreatesTheAccountWithTheLocalDataAndOpensTheReward()
        {
            ChallengeScenes.boot();
            bool? loggedIn = null;
            FacebookHelper.login(ok => loggedIn = ok);   // no account yet: the log-in is cancelled
            // xUnit's Assert.False on a bool? also fails on null, so this proves that the callback
            // ran and reported failure.
            Assert.False(loggedIn);
            Assert.False(FacebookHelper.isLoggedIn());
            // Local progress made before any log-in: a score of 60, ball 5, the ad song and an
            // achievement. The asserts after the log-in find each of them in the new server
            // account.
            Score.checkToSaveScore("encrypted/sunrise_steps", 60);
            BallHelper.setActiveInLocal(new List<int> { 5 });
            SongHelper.unlockAdSongsInLocal(new List<string> { "tidal_echo" });
            CloudOnce.Achievements.get_5_perfects_in_a_row.Unlock();
            ChallengeScenes.cached("avatars/7001_avatars.jpg");
            // The Facebook account that the log-in will get, with uid 7001.
            FacebookStandIn.Account = "7001|Fay Lin|7001@example.com";
            Songbook songbook = SongbookScene.open();
            openLogIn(songbook);

            ChallengeScenes.tapped("Facebook");
            // Succeeds only once the reward scene is shown and the log-in dialog has closed.
            Assert.True(Kit.until(() => find<LoginRewardScene>() != null && find<DialogLoginScript>() == null, 600));
            Assert.False(songbook.itemLogin.activeSelf);
            Assert.Equal("Fay Lin", songbook.userInfo.displayNameDirector.textObject.text);
            // The server record is read only after every request has ended, so the uploads from
            // the log-in are complete.
            Assert.True(Kit.until(() => StandIn.PendingWebRequests == 0, 600));
            // Reads the stored player for provider Facebook, uid 7001, whose objectId must be the
            // signed-in user's id.
            var stored = ChallengeScenes.player("Facebook", "7001", "Fay Lin");
            Assert.Equal(User.main.id, (string)stored["objectId"]);
            Assert.Contains(5, stored["purchasedBalls"].ToObject<List<int>>());
            Assert.Equal(new[] { "tidal_echo" }, stored["unlockedSongs"].ToObject<string[]>());
            Assert.Equal(1, (int)stored["achievements"]["perfect_5"]["p"]);
            // Single throws unless the account has exactly one song record, so this checks that
            // only the local score 60 was uploaded.
            Assert.Equal(60, (int)ChallengeScenes.call("getSongRecords", new { uid = User.main.id }).Single()["score"]);
            // The player's own Facebook id stays for the friends board.
            Assert.Equal("7001", FacebookHelper.getFacebookId());

            // The reward's ten diamonds fly to the song list's counter.
            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(find<LoginRewardScene>(), "ClaimButton"));
            // Claiming adds the reward's 10 diamonds to the user at once.
            Assert.Equal(10, User.main.diamonds);
            // The diamonds' flight ends when DiamondHolder is gone; only then is the counter text
            // compared.
            Assert.True(Kit.until(() => find<LoginRewardScene>() == null && GameObject.Find("DiamondHolder") == null, 600));
            Assert.Equal("10", songbook.diamondGroup.GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void AGoogleLogInFromTheSongListJoinsTheAccountOfAnotherDeviceAndACancelledOneChangesNothing()
        {
            ChallengeScenes.boot();
            // Another device's account already on the server, with a best score of 90 and ball 7
            // bought.
            string uid = (string)ChallengeScenes.player("Google", "g-77", "Gia")["objectId"];
            ChallengeScenes.call("updateNewSongRecord", new { uid, songId = "encrypted/sunrise_steps", score = 90, stars = 3 });
            ChallengeScenes.call("setUserPurchasedBalls", new { uid, ballIds = new[] { 7 } });
            // Remote config turns the new pricing on.
            System.Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG", "{\"new_pricing\": true}");
            Firebase.RemoteConfig.FirebaseRemoteConfig.FetchAsync(System.TimeSpan.Zero);
            System.Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG", null);
            Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();
            Songbook songbook = SongbookScene.open();
            openLogIn(songbook);

            // No Google account has been set yet, so this first sign-in fails and shows a
            // one-button dialog. The player stays signed out and the log-in item stays shown.
            ChallengeScenes.tapped("Google");
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 1 && find<DialogLoginScript>() == null, 120));
            Assert.False(User.isSignedIn());
            Assert.True(songbook.itemLogin.activeSelf);
            Kit.tap(UiScenes.dialogButtons()[0]);

            // Now the Google account g-77 exists, so the second sign-in joins the server account
            // created above.
            google("g-77", "Gia");
            openLogIn(songbook);
            ChallengeScenes.tapped("Google");
            Assert.True(Kit.until(() => find<DialogLoginScript>() == null && StandIn.PendingWebRequests == 0, 600));
            // The user's id is the objectId of the existing account, not a new one.
            Assert.Equal(uid, User.main.id);
            Assert.False(songbook.itemLogin.activeSelf);
            // The server's score of 90 and ball 7 are now local, both in BallHelper.ballList and
            // in the saved ball data.
            Assert.Equal(90, Score.loadBestScore("encrypted/sunrise_steps"));
            Assert.True(BallHelper.ballList.Single(b => b.id == 7).isActive);
            Assert.True(BallHelper.getListBallData().Single(b => b.id == 7).isActive);
        }

        [Fact]
        public void AFacebookLogInDeclinedOverLocalDataKeepsItAndLeavesFacebookLoggedOut()
        {
            ChallengeScenes.boot();
            // The Facebook account 7002 already exists on the server while the device holds 25
            // local diamonds. The log-in therefore asks with a two-button dialog.
            ChallengeScenes.player("Facebook", "7002", "Finn");
            User.main.diamonds = 25;
            FacebookStandIn.Account = "7002|Finn|7002@example.com";
            openLogIn(SongbookScene.open());

            ChallengeScenes.tapped("Facebook");
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 600));
            // Button 0 declines: the player stays signed out, the 25 local diamonds stay and
            // Facebook is logged out again.
            Kit.tap(UiScenes.dialogButtons()[0]);
            Assert.True(Kit.until(() => find<DialogLoginScript>() == null, 120));
            Assert.False(User.isSignedIn());
            Assert.Equal(25, User.main.diamonds);
            Assert.False(FacebookHelper.isLoggedIn());

            // Agreed to, the account replaces the local data.
            openLogIn(find<Songbook>());
            ChallengeScenes.tapped("Facebook");
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 600));
            // Button 1 agrees: the user becomes the server account and its 0 diamonds replace the
            // local 25.
            Kit.tap(UiScenes.dialogButtons()[1]);
            Assert.True(Kit.until(() => User.isSignedIn() && StandIn.PendingWebRequests == 0, 600));
            Assert.Equal((string)ChallengeScenes.player("Facebook", "7002", "Finn")["objectId"], User.main.id);
            Assert.Equal(0, User.main.diamonds);
        }

        /// <summary>A podium slot or row as the player reads it: "name score".</summary>
        static string shown(Component item)
        {
            // Joins the display name and the score text with a space, for example "Sam 800".
            return Kit.get<UserInfoGroupDirector>(item, "userInfo").displayNameDirector.textObject.text + " " + Kit.get<Text>(item, "textScore").text;
        }

        static LeaderboardScene openLeaderboard(string songId)
        {
            // Taps the "Leaderboard" button in the song list row of the song.
            Kit.tap(SongbookScene.button(SongbookScene.row(songId), "Leaderboard"));
            var shownScene = Kit.shown<LeaderboardScene>(120);
            // Runs 0.6 s more after the scene appears, before its contents are read.
            StandIn.RunSeconds(0.6f);
            return shownScene;
        }

        static void record(string providerId, string uid, string name, string country, int score)
        {
            // Creates or reads the player for the provider and uid, then gives it a morning_run
            // record of the given score.
            string id = (string)ChallengeScenes.player(providerId, uid, name, country)["objectId"];
            ChallengeScenes.call("updateNewSongRecord", new { uid = id, songId = "encrypted/morning_run", score, stars = 1 });
        }

        [Fact]
        public void ASongsLeaderboardShowsItsTabsKeepsItsCacheWhileValidAndConnectsAndInvitesFacebookFriends()
        {
            ChallengeScenes.boot();
            ChallengeScenes.registerLeaderboard();
            // The player's region is Vietnam, so the country tab shows "VIETNAM" and lists only
            // the VN records.
            PlayerPrefs.SetString("region_country_code", "VN");
            PlayerPrefs.SetString("region_country_name", "Vietnam");
            ChallengeScenes.cached("flag_VN.gif");
            ChallengeScenes.cached("avatars/7003_avatars.jpg");
            // World order: Sam 800, Vy 500, Fox 300, Ann 200. Vietnam holds only Vy 500 and Ann
            // 200. Fox is the Facebook uid 8001.
            record("Google", "g-1", "Sam", "US", 800);
            record("Google", "g-2", "Vy", "VN", 500);
            record("Facebook", "8001", "Fox", "US", 300);
            record("Google", "g-3", "Ann", "VN", 200);
            // The local best of 100 is what the friends tab shows as "Me" while signed out of
            // Facebook.
            Score.checkToSaveScore("encrypted/morning_run", 100);
            // A fourth field lists the account's Facebook friends as id:name, here Fox with id
            // 8001.
            FacebookStandIn.Account = "7003|Mia|7003@example.com|8001:Fox";
            ParseClient.getSongListFromServer();
            // The song list from the server must be stored under "song_list_from_server" before
            // the song list opens.
            Assert.True(Kit.until(() => PlayerPrefs.HasKey("song_list_from_server"), 600));
            SongbookScene.open();
            LeaderboardScene board = openLeaderboard("morning_run");

            // Friends first: signed out of Facebook, the local best as "Me" and the connect button.
            Assert.Equal("Morning Run", board.sceneTitle.text);
            Assert.Equal("Me 100", shown(board.top1));
            Assert.True(board.FBConnectGroup.activeSelf);
            Kit.tap(board.buttonWorld.button);
            Assert.True(Kit.until(() => shown(board.top1) == "Sam 800", 600));
            Assert.Equal(new[] { "Vy 500", "Fox 300" }, new[] { shown(board.top2), shown(board.top3) });
            // The first three records fill the podium. Single checks that exactly one row is left
            // below it, which must read rank 4 Ann 200.
            LeaderboardItem fourth = board.verticalLayout.GetComponentsInChildren<LeaderboardItem>().Single();
            Assert.Equal("4 Ann 200", fourth.textRank.text + " " + shown(fourth));
            Assert.Equal("VIETNAM", board.buttonCountry.textLabel.text);
            Kit.tap(board.buttonCountry.button);
            Assert.True(Kit.until(() => shown(board.top1) == "Vy 500", 600));
            Assert.Equal("Ann 200", shown(board.top2));
            Assert.True(board.textMoreComming.activeSelf);

            // Connect logs in with Facebook (a new account); the friends' records follow.
            Kit.tap(board.buttonFriend.button);
            // Connect logs in with the Facebook account 7003. The friends board then has Fox's 300
            // on top.
            ChallengeScenes.tapped("Connect");
            Assert.True(Kit.until(() => shown(board.top1) == "Fox 300", 600));
            Assert.False(board.FBConnectGroup.activeSelf);
            ChallengeScenes.tapped("InviteFriends");
            // The invite is sent as a single app request, filtered to "app_non_users".
            Assert.Equal("app_non_users", FacebookStandIn.AppRequests.Single().filters.Single());

            // Back and in again: while the cache is valid, a record made meanwhile is not fetched.
            record("Google", "g-4", "Zed", null, 900);
            Kit.backKey();
            Assert.True(Kit.until(() => find<LeaderboardScene>() == null, 120));
            board = openLeaderboard("morning_run");
            Kit.tap(board.buttonWorld.button);
            StandIn.RunSeconds(1);
            Assert.Equal("Sam 800", shown(board.top1));

            // The Facebook session has expired (the saved log-in stays): the friends board of
            // another song still shows the player's own record.
            ChallengeScenes.call("updateNewSongRecord", new { uid = User.main.id, songId = "encrypted/sunrise_steps", score = 70, stars = 2 });
            FB.LogOut();
            Kit.backKey();
            Assert.True(Kit.until(() => find<LeaderboardScene>() == null, 120));
            board = openLeaderboard("sunrise_steps");
            // Even with the session ended, the friends board of sunrise_steps shows the player's
            // own record as "Mia 70".
            Assert.True(Kit.until(() => shown(board.top1) == "Mia 70", 600));
        }

        /// <summary>The song list's challenge item as the scene holds it (notification flag,
        /// remaining-time group, glow background).</summary>
        static ItemChallengeSB challengeItem(Songbook songbook)
        {
            // Uses whichever of the two challenge items is active.
            GameObject item = songbook.itemChallenge.activeSelf ? songbook.itemChallenge : songbook.itemChallengeTop;
            // Unity runs Awake and OnEnable of a component added to an inactive object only when
            // the object is activated. Deactivating first lets the three fields be wired before
            // the new ItemChallengeSB first runs.
            item.SetActive(false);
            var sb = item.AddComponent<ItemChallengeSB>();
            sb.imageNotification = Kit.inactive("Notification", item.transform);
            sb.textRemainingGroup = (RectTransform)Kit.obj("Remaining", item.transform).transform;
            sb.bgEffect = (RectTransform)Kit.obj("Glow", item.transform).transform;
            item.SetActive(true);
            // One frame lets the component's Start and first Update run before the caller reads
            // its state.
            StandIn.Frame();
            return sb;
        }

        /// <summary>Taps the song list's challenge item and waits for the challenge screen.</summary>
        static ChallengeScene enterChallenge(Songbook songbook)
        {
            // Picks the same active item as challengeItem and taps its "Challenge" button.
            Kit.tap(SongbookScene.button(songbook.itemChallenge.activeSelf ? songbook.itemChallenge.transform : songbook.itemChallengeTop.transform, "Challenge"));
            var shownScene = Kit.shown<ChallengeScene>(600);
            StandIn.RunSeconds(1);
            return shownScene;
        }

        [Fact]
        public void TheWeeklyChallengePlaysItsFirstSongAfterALogInAndTheRecordReachesItsLeaderboard()
        {
            ChallengeScenes.boot();
            ChallengeScenes.registerChallenge();
            ChallengeScenes.cached("language_icon/flag_VN.gif");
            // Three VN players already hold season 2 records of 3, 2 and 1 points in score1.
            foreach (var (uid, name, points) in new[] { ("g-91", "Lu", 3), ("g-92", "Ly", 2), ("g-93", "Le", 1) })
                ChallengeScenes.call("updateChallengeRecord_v2", new { uid = (string)ChallengeScenes.player("Google", uid, name, "VN")["objectId"], challengeId = 2, score1 = points, score2 = 0, score3 = 0, completion = 5 });
            // Sets the Google account Gia without signing in, so the later play asks for a log-in
            // first.
            google("g-80", "Gia");
            Songbook songbook = SongbookScene.open();
            Assert.True(challengeItem(songbook).imageNotification.activeSelf);
            ChallengeScene challenge = enterChallenge(songbook);
            var songs = new[] { challenge.itemSongUnfinished1, challenge.itemSongUnfinished2, challenge.itemSongUnfinished3 };
            Assert.Equal(new[] { "City Lights", "Blue Horizon", "Quiet River" }, songs.Select(song => song.title.text));
            // Only the first song can be played. The second one shows its description instead.
            Assert.Equal(new[] { true, false, false }, songs.Select(song => song.buttonPlay.activeSelf));
            Assert.True(songs[1].textDescription.gameObject.activeSelf);
            Assert.Equal("7d : 0h", challenge.remainingValue.text);
            // No rank is shown before the player has a record.
            Assert.Equal("--", challenge.textRank.text);
            StandIn.RunSeconds(3); // the rewards panel's first-visit hint shows and hides it
            ChallengeScenes.tapped("Nav");
            // Tapping "Nav" on the rewards panel logs the click_view_rewards analytics event.
            Assert.Contains(Firebase.Analytics.FirebaseAnalytics.loggedEvents, e => e.name == "click_view_rewards");

            // Signed out, play asks for a log-in first; the song then downloads and plays.
            tap(songs[0].buttonPlay);
            Kit.shown<DialogLoginScript>(60);
            StandIn.RunSeconds(0.5f);
            ChallengeScenes.tapped("Google");
            GameManager game = Kit.shown<GameManager>(3000);
            StandIn.RunSeconds(1);
            // After the touch, every note of the main track is played, from index 0 to
            // notes.Count.
            Scenes.touch(0);
            Scenes.playNotes(game, 0, game.mainTrack.notes.Count);
            Assert.True(Kit.until(() => find<Summary>() != null && find<Summary>().btnNoThanks.activeInHierarchy, 600));
            // The score the game showed is kept to compare with the challenge screen and its
            // leaderboard.
            int score = game.canvasManager.getPoint();
            tap(find<Summary>().btnNoThanks);

            // The challenge scene is reread after the requests end, because the return from the
            // game gives a new instance.
            Assert.True(Kit.until(() => find<ChallengeScene>() != null && StandIn.PendingWebRequests == 0, 600));
            StandIn.RunSeconds(1);
            challenge = find<ChallengeScene>();
            // The played score beats Lu's 3, so the player ranks first, the first song shows 100%
            // and the second song is unlocked.
            Assert.Equal("1", challenge.textRank.text);
            Assert.Equal(score.ToString(), challenge.textTotalScores.text);
            Assert.Equal("100%", challenge.itemSongUnfinished1.textProgress.text);
            Assert.True(challenge.itemSongUnfinished2.buttonPlay.activeSelf);
            ChallengeScenes.tapped("ChallengeLeaderboard");
            var board = Kit.shown<ChallengeLeaderboardScene>(120);
            StandIn.RunSeconds(1);
            Assert.Equal("Leaderboard season 2", board.sceneTitle.text);
            // Gia's score, then Lu 3 on the podium, with Ly 2 third. The fourth row, "4 Le 1", is
            // the only one compared below it.
            Assert.Equal(new[] { "Gia " + score, "Lu 3" }, new[] { shown(board.top1), shown(board.top2) });
            var fourth = board.verticalLayout.GetComponentInChildren<ChallengeLeaderboardItem>();
            Assert.Equal("4 Le 1", fourth.textRank.text + " " + shown(fourth));
            // Both flags show the cached VN flag image, 8 pixels wide.
            Assert.Equal(new[] { 8, 8 }, new[] { ChallengeScenes.width(board.top2.flag), ChallengeScenes.width(fourth.countryFlag) });

            // Back in the song list (by the back key), the challenge item no longer calls for the player.
            Kit.backKey();
            Assert.True(Kit.until(() => find<ChallengeLeaderboardScene>() == null, 120));
            StandIn.RunSeconds(0.5f);
            Kit.backKey();
            Kit.shown<Songbook>(120);
            StandIn.RunSeconds(1);
            // After the visit the notification flag is off, unlike before the first visit.
            Assert.False(challengeItem(find<Songbook>()).imageNotification.activeSelf);
        }

        [Fact]
        public void TheChallengeCountsDownToItsEndThenItsRewardIsClaimedWithTheDiamondsAndTheSpinnersBall()
        {
            // The challenge ends 2 seconds after boot on the server. The game counts down to 30 s
            // past that, so the screen shows about "0m : 32s", which the pattern [23][0-9]
            // accepts.
            ChallengeScenes.boot(ChallengeScenes.seedEndingIn(2));
            // Measures real time from boot, because the server's end time passes in real time, not
            // in game frames.
            var serverTime = System.Diagnostics.Stopwatch.StartNew();
            ChallengeScenes.registerChallenge();
            signedIn("g-81", "Kai");
            // The signed-in player holds the only season 2 record, 500, so it ranks first.
            ChallengeScenes.call("updateChallengeRecord_v2", new { uid = User.main.id, challengeId = 2, score1 = 500, score2 = 0, score3 = 0, completion = 40 });
            System.Func<int> balls = () => BallHelper.getListBallData().Count(b => b.ballClass == 1 && b.isActive);
            int ballsBefore = balls();
            ChallengeScene challenge = enterChallenge(SongbookScene.open());
            Assert.Equal(new[] { "1", "500" }, new[] { challenge.textRank.text, challenge.textTotalScores.text });
            Assert.Matches("^0m : [23][0-9]s$", challenge.remainingValue.text);
            Assert.False(challenge.itemSongUnfinished1.buttonPlay.activeSelf);

            // At its end (the server's, then the game's 30 s later) the screen shows the ended
            // challenge and the reward for the rank.
            System.Threading.Thread.Sleep(System.Math.Max(0, 2100 - (int)serverTime.ElapsedMilliseconds));
            StandIn.RunSeconds(33);
            Assert.True(Kit.until(() => challenge.rewardClaimUI.gameObject.activeSelf && StandIn.PendingWebRequests == 0, 600));
            Assert.True(challenge.itemSongFinished1.gameObject.activeSelf);
            Assert.Equal("500", challenge.itemSongFinished1.textScore.text);
            Assert.Equal("challenge_finished_at", phrase(challenge.remainingLabel));
            // Rank 1 gives the champion's reward, a Platinum Box.
            Assert.Equal("Reward for the champion", challenge.rewardClaimUI.textTitle.text);
            Assert.Equal("Platinum Box", challenge.rewardClaimUI.textValue.text);

            // The claim shows the box's diamonds and the next challenge (where the player is
            // second), then the spinner lands on a ball of the claimed box's class.
            ChallengeScenes.call("updateChallengeRecord_v2", new { uid = (string)ChallengeScenes.player("Google", "g-94", "Mo")["objectId"], challengeId = 3, score1 = 9, score2 = 0, score3 = 0, completion = 5 });
            ChallengeScenes.call("updateChallengeRecord_v2", new { uid = User.main.id, challengeId = 3, score1 = 5, score2 = 0, score3 = 0, completion = 5 });
            ChallengeScenes.tapped("Claim");
            Kit.shown<DialogDiamondRewarded2>(600);
            StandIn.RunSeconds(0.5f);
            Assert.Equal("Platinum Box", find<DialogDiamondRewarded2>().textTitle.text);
            int boxDiamonds = int.Parse(find<DialogDiamondRewarded2>().rewardValue.text);
            // A Platinum Box gives between 350 and 500 diamonds. The user's total must equal the
            // amount the dialog shows.
            Assert.InRange(boxDiamonds, 350, 500);
            Assert.Equal(boxDiamonds, User.main.diamonds);
            Assert.Equal("Quiet River", challenge.itemSongUnfinished1.title.text);
            ChallengeScenes.tapped("Close");
            Kit.shown<DialogBallRewarded2>(1200);
            // The spinner adds exactly one active ball, and that ball is of class 1, the class of
            // the claimed box.
            Assert.Equal(ballsBefore + 1, balls());
            BallData won = BallHelper.getListBallData().Single(b => b.ballName == find<DialogBallRewarded2>().ballName.text);
            Assert.True(won.isActive && won.ballClass == 1);
            Assert.True(Kit.until(() => find<DialogSpinner>() == null, 300));
            ChallengeScenes.tapped("Close");
            Assert.True(Kit.until(() => find<DialogBallRewarded2>() == null && StandIn.PendingWebRequests == 0, 300));
            // The won ball is also stored in the server account's purchasedBalls.
            Assert.Contains(won.id, ChallengeScenes.player("Google", "g-81", "Kai")["purchasedBalls"].ToObject<List<int>>());

            // A second claim of the ended challenge's reward is refused.
            QuaroNor.Parse.ChallengeData again = null;
            // Asking the server again to mark season 2's reward as claimed must answer that the
            // old record is already claimed.
            ParseClient.setClaimedToRecord(2, d => again = d);
            Assert.True(Kit.until(() => again != null, 600));
            Assert.True(again.isClaimedOldRecord);
        }

        [Fact]
        public void AReplayPaidWithDiamondsCostsTheChallengesPriceAndPlaysTheSong()
        {
            ChallengeScenes.boot();
            ChallengeScenes.registerChallenge();
            User.main.diamonds = 30;
            signedIn("g-82", "Rae");
            // The free play and the one paid with an ad were played before.
            PlayerPrefs.SetInt("challenge_play_count2city_lights", 2);
            ChallengeSongItem first = enterChallenge(SongbookScene.open()).itemSongUnfinished1;

            Assert.False(first.buttonPlay.activeSelf || first.buttonWatchAds.activeSelf);
            Assert.Equal("-10", first.textDiamondPrice.text);
            tap(first.buttonReplay);
            // Succeeds once the game scene is up and every request, including the server's diamond
            // update, has ended.
            Assert.True(Kit.until(() => find<GameManager>() != null && StandIn.PendingWebRequests == 0, 3000));
            // 30 diamonds minus the price of 10 leaves 20, locally and on the server. The play
            // count rises from 2 to 3.
            Assert.Equal(20, User.main.diamonds);
            Assert.Equal(20, (int)ChallengeScenes.player("Google", "g-82", "Rae")["diamonds"]);
            Assert.Equal(3, PlayerPrefs.GetInt("challenge_play_count2city_lights"));
        }

        [Fact]
        public void TheGiftBoxButtonOpensItsDialogAndTheChallengesBoxesShowTheirDetails()
        {
            ChallengeScenes.boot();
            ChallengeScenes.registerChallenge();
            User.main.giftboxes = 2;
            Songbook songbook = SongbookScene.open();
            GameObject giftBox = songbook.giftBoxButton.gameObject;
            // Same pattern as challengeItem: GiftBoxButton is added while the object is inactive,
            // so its text field is set before it first runs. It then shows "x2" for 2 gift boxes.
            giftBox.SetActive(false);
            var count = giftBox.AddComponent<GiftBoxButton>();
            count.textGiftBox = Kit.text("Count", giftBox.transform);
            giftBox.SetActive(true);
            Assert.Equal("x2", count.textGiftBox.text);

            Kit.tap(SongbookScene.button(songbook.giftBoxButton, "Open"));
            var dialog = Kit.shown<DialogGiftboxRewarded>(60);
            StandIn.RunSeconds(0.5f);
            // The dialog shows the gift box, not diamonds, with the count x2 and the "open_now"
            // action.
            Assert.True(dialog.giftBox.activeSelf && !dialog.diamondGroup.activeSelf);
            Assert.Equal("x2", dialog.textRewardValue.text);
            Assert.Equal("open_now", phrase(dialog.textActionButton));
            ChallengeScenes.tapped("Action");
            // The spinner opens; it is given no box class to spin (GAPS §6, DialogGiftboxRewarded).
            Assert.True(Kit.until(() => find<DialogSpinner>() != null && find<DialogGiftboxRewarded>() == null, 120));

            ChallengeScene challenge = enterChallenge(songbook);
            // The second box of the challenge rewards list is the Golden Box, which gives 200 to
            // 300 diamonds. Its details list one entry for each class 2 ball.
            Kit.tap(SongbookScene.button(challenge.challengeRewardUI.listItem.GetChild(1), "Details"));
            var details = Kit.shown<GiftBoxDetailScene>(120);
            Assert.Equal(new[] { "GOLDEN BOX", "200 - 300" }, new[] { details.title.text, details.diamondReward.text });
            Assert.Equal(BallHelper.getListBallData().Count(b => b.ballClass == 2), details.listBalls.childCount);
            Kit.backKey();
            Assert.True(Kit.until(() => find<GiftBoxDetailScene>() == null, 120));
        }

        /// <summary>An avatar or image loader (on an Image) given an address and a cache file.</summary>
        static Component loader(System.Type type, string url, string file, bool fromGoogle = false)
        {
            // A new object named after the cache file carries an Image and the loader of the given
            // type.
            Component c = Kit.obj(file, null, typeof(Image), type).GetComponent(type);
            load(c, url, file, fromGoogle);
            return c;
        }

        static void load(Component c, string url, string file, bool fromGoogle = false)
        {
            // A NetworkAvatar gets AvatarUIData, and any other component is cast to NetworkImage.
            // Both load into "imagetest/" with "avatar_default" as the fallback sprite.
            if (c is NetworkAvatar a) a.load(new AvatarUIData { url = url, folder = "imagetest/", filename = file, alternativeImagePath = "avatar_default", fromGoogle = fromGoogle });
            else ((NetworkImage)c).load(new NetworkImageData(url, file, "imagetest/", "avatar_default"));
        }

        [Fact]
        public void ImagesAreDownloadedOnceThenReadFromTheDiskCacheAndAFailedOneKeepsTheFallback()
        {
            string folder = Path.Combine(Application.persistentDataPath, "imagetest/");
            // Deletes the cache folder so that no file left from an earlier run is read instead of
            // being downloaded.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            // PNGs 16, 24 and 12 pixels wide, served under these paths by the local host.
            var files = new Dictionary<string, byte[]> { { "/flag.png", ChallengeScenes.png(16) }, { "/g1-s120.png", ChallengeScenes.png(24) }, { "/b.png", ChallengeScenes.png(12) } };
            using (var host = new ImageHost(files))
            {
                string url = host.url;
                // The people API answer points to g1-s100.png, but the host serves only
                // g1-s120.png. The 24-pixel avatar can therefore appear only if the loader asks
                // for size 120.
                files["/people/g1"] = Encoding.UTF8.GetBytes("{\"photos\":[{\"url\":\"" + url + "/g1-s100.png\",\"metadata\":{\"primary\":true,\"source\":{\"type\":\"PROFILE\"}}}]}");
                var flag = loader(typeof(NetworkImage), url + "/flag.png", "flag.png");
                // The fallback shows at once, before the download ends.
                Assert.Equal("avatar_default", flag.GetComponent<Image>().sprite.name);
                Assert.True(Kit.until(() => ChallengeScenes.width(flag) == 16, 600));
                Assert.True(File.Exists(folder + "flag.png"));
                // A second loader of the same file reads flag.png from disk: it is 16 pixels wide
                // at once and the host still counts 1 request.
                Assert.Equal(16, ChallengeScenes.width(loader(typeof(NetworkImage), url + "/flag.png", "flag.png")));
                Assert.Equal(1, host.requests);
                // A Google avatar: its address comes from the people API, asked for at 120 pixels.
                var face = loader(typeof(NetworkAvatar), url + "/people/g1", "g1_avatars.jpg", true);
                Assert.True(Kit.until(() => ChallengeScenes.width(face) == 24, 600));

                // Failed downloads and a page that is no image keep the fallback and cache nothing.
                files["/page.html"] = Encoding.UTF8.GetBytes("<html>Sign in to the network</html>");
                var lost = new[] { loader(typeof(NetworkImage), url + "/missing.png", "missing.png"), loader(typeof(NetworkAvatar), url + "/nobody.png", "nobody.jpg"),
                    loader(typeof(NetworkImage), url + "/page.html", "page.png"), loader(typeof(NetworkAvatar), url + "/page.html", "page.jpg") };
                // Seven requests in total: 1 for the flag, 2 for the Google avatar (people API,
                // then image) and 4 for the failed loads.
                Assert.True(Kit.until(() => host.requests == 7 && StandIn.PendingWebRequests == 0, 600));
                // Two more frames let the failed results apply before the sprites and files are
                // checked.
                StandIn.RunFrames(2);
                Assert.All(lost, c => Assert.Equal("avatar_default", c.GetComponent<Image>().sprite.name));
                Assert.False(File.Exists(folder + "missing.png") || File.Exists(folder + "nobody.jpg") || File.Exists(folder + "page.png") || File.Exists(folder + "page.jpg"));

                // A row given another picture while its first download waits in the queue shows and
                // caches the second picture, never the first one under the second's name.
                foreach (System.Type type in new[] { typeof(NetworkAvatar), typeof(NetworkImage) })
                {
                    int before = host.requests;
                    ChallengeScenes.cached("imagetest/" + type.Name + "b.jpg");
                    // A first download keeps the queue busy, so the row's own first download has
                    // to wait.
                    loader(type, url + "/flag.png", type.Name + "busy.jpg");
                    var row = loader(type, url + "/flag.png", type.Name + "a.jpg");
                    load(row, url + "/b.png", type.Name + "b.jpg");
                    // The file already cached for b.jpg shows at once, 8 pixels wide.
                    Assert.Equal(8, ChallengeScenes.width(row));
                    Assert.True(Kit.until(() => host.requests == before + 2 && StandIn.PendingWebRequests == 0, 600));
                    StandIn.RunFrames(2);
                    Assert.Equal(12, ChallengeScenes.width(row));
                    // The row shows the 12-pixel b.png, and b.jpg holds exactly its bytes, not the
                    // flag's.
                    Assert.Equal(ChallengeScenes.png(12), File.ReadAllBytes(folder + type.Name + "b.jpg"));
                }
            }
        }
    }
}
