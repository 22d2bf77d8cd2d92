/*
 * Drives the shop, free shop, achievements, daily reward, rating, back key, tuning panel and
 * language flows through their scenes, tapping buttons found by name and checking texts,
 * PlayerPrefs and User.main. Each test calls Scenes.boot, directly or through songbook, which also
 * boots ads and purchases, registers the screens and opens the song list. Waiting is done with
 * StandIn.RunSeconds, StandIn.Frame and bounded Kit.until polls. playThrough reuses
 * Scenes.startRound and playNotes to reach the result screen, and daysAgo writes calendar days
 * into the daily reward's prefs to steer the streak.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using TwitterKit.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The shops, rewards and settings screens run by a player.</summary>
    public class ShopRewardTests : EngineTest
    {
        /// <summary>
        /// A name with no loaded scene reads as not loaded, so polling !loaded(scene) waits for a
        /// screen to unload.
        /// </summary>
        static bool loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

        static Button button(Component parent, string name) { return SongbookScene.button(parent, name); }

        /// <summary>
        /// Reads the first Text on the object or its children, which is how a button's caption is
        /// found.
        /// </summary>
        static string label(GameObject button) { return button.GetComponentInChildren<Text>().text; }

        /// <summary>Loads a screen over what is shown (as its opener does) and waits for its T.</summary>
        static T open<T>(string scene) where T : Object
        {
            // The additive load keeps the current scenes; after T shows, half a second more runs
            // before the screen is handed back.
            SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            T screen = Kit.shown<T>();
            StandIn.RunSeconds(0.5f);
            return screen;
        }

        /// <summary>The song list over what the boot leaves (ads, products, the dialog scene), with
        /// the screens of ShopScenes registered.</summary>
        static Songbook songbook(bool dailyRewardClaimed = true)
        {
            // Order matters: boot first, then ads and purchases, then both registrations, and only
            // then the song list. Passing false leaves today's daily reward unclaimed, and those
            // tests then wait for its popup.
            Scenes.boot();
            AdsPurchaseTests.boot();
            SongbookScene.register();
            ShopScenes.register();
            return SongbookScene.open(dailyRewardClaimed);
        }

        [Fact]
        public void ATriedBallIsOfferedAfterItsRoundAndBoughtThroughTheConfirmDialogOnceTheDiamondsSuffice()
        {
            Scenes.boot();
            // The counter is made before the shop registers; its Text tracks the balance and is
            // checked at the end.
            Text count = ShopScenes.counter();
            ShopScenes.register();
            open<ShopScript>(ShopScenes.SHOP);
            Kit.tap(button(ShopScenes.ball("The Earth"), "Try"));
            GameManager game = Kit.shown<GameManager>();
            StandIn.RunSeconds(1);
            // The trial round uses the tried ball: its model is the first child of the ball
            // transform.
            Assert.Equal("earth(Clone)", game.player.ball.GetChild(0).name);
            Scenes.touch(0);
            // Sides are 0 or 1, so 1 - side touches the wrong half for note 1 (side 0 gives a
            // touch on side 1), which ends the trial round.
            Scenes.touch(1 - game.mainTrack.notes[1].side);

            var confirm = Kit.shown<DialogConfirmBuy>();
            StandIn.Frame();
            // After a trial round the game scene is unloaded and no result screen is built; the
            // buy dialog takes their place.
            Assert.False(loaded(Scenes.THEME1));
            Assert.Null(Object.FindObjectOfType<Summary>());
            Assert.Equal("The Earth", confirm.ballName.text);
            Assert.Equal("30", confirm.numberDiamond.text);
            Kit.tap(button(confirm, "Buy"));
            var store = Kit.shown<DialogDiamondStoreScript>();
            StandIn.Frame();
            // With the balance left by the boot, the store asks for the whole price of 30.
            Assert.Equal("You need 30 more diamonds to buy this ball", store.requireTitle.GetComponent<Text>().text);
            Kit.tap(button(store, "Close"));
            Assert.True(Kit.until(() => !loaded(ShopScenes.STORE), 120));

            // The confirm dialog is still loaded, so Buy is tapped again on it: 40 - 30 leaves 10,
            // and ownership is written under the ball's prefs key.
            User.main.diamonds = 40;
            Kit.tap(button(confirm, "Buy"));
            Assert.True(Kit.until(() => !loaded(ShopScenes.CONFIRM), 120));
            Assert.Equal(10, User.main.diamonds);
            Assert.Equal("10", count.text);
            Assert.True(ShopScenes.ball("The Earth").btnSelect.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("prefs_ball_isactive_1"));
        }

        /// <summary>
        /// A row counts as lit when its first child has a "LightRotate" child.
        /// </summary>
        static bool lit(ItemBallSingleScript row) { return row.transform.GetChild(0).Find("LightRotate") != null; }

        [Fact]
        public void ABallIsWonByAVideoAnotherBoughtFromItsRowAndTheSelectedOneBecomesCurrent()
        {
            Songbook list = songbook();
            Text count = list.diamondGroup.GetComponentInChildren<Text>();
            Kit.tap(button(list, "Shop"));
            Kit.shown<ShopScript>();
            StandIn.RunSeconds(1);
            ItemBallSingleScript grey = ShopScenes.ball("Grey Ball"), green = ShopScenes.ball("Green Ball"), candy = ShopScenes.ball("Candy Ball");
            // After boot the grey ball is current and lit, and the green ball has no Buy button
            // because it is only won by video.
            Assert.Equal("Current", label(grey.btnSelect));
            Assert.True(lit(grey));
            Assert.False(green.btnBuy.activeSelf);
            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            Kit.tap(button(green, "GetFree"));
            Assert.Equal("Green Ball", Kit.shown<DialogBallRewarded>().ballName.text);
            // Exactly one ad was shown, and its id starts with "rewarded_video".
            Assert.StartsWith("rewarded_video", IronSourceStandIn.shownAds.Single());
            Assert.True(green.btnSelect.activeSelf);
            Assert.False(green.btnGetFree.activeSelf);

            User.main.diamonds = 50;
            Kit.tap(button(candy, "Buy"));
            // 50 - 40 = 10, so the candy ball costs 40.
            Assert.Equal(10, User.main.diamonds);
            Assert.Equal("10", count.text);
            Assert.True(candy.btnSelect.activeSelf);
            Assert.Equal(1, CloudOnce.Achievements.unlock_2_balls_in_total.getLocalLevel());

            Kit.tap(button(candy, "Select"));
            StandIn.Frame();
            // Selecting makes ball 3 current: its button reads "Current" and stops being
            // interactable, while the grey ball's reverts to "Select" and the light moves.
            Assert.Equal(3, BallHelper.getCurrentBallId());
            Assert.Equal("Current", label(candy.btnSelect));
            Assert.False(candy.btnSelect.GetComponent<Button>().interactable);
            Assert.Equal("Select", label(grey.btnSelect));
            Assert.True(lit(candy));
            Assert.False(lit(grey));
        }

        [Fact]
        public void TheFreeShopListsTheFreeBallsAndTheAdSongsAndPlaysASongItUnlocks()
        {
            Kit.tap(button(songbook(), "FreeShop"));
            FreeShop shop = Kit.shown<FreeShop>();
            StandIn.RunSeconds(1);
            ItemBallSingleScript[] balls = shop.gridviewBall.GetComponentsInChildren<ItemBallSingleScript>();
            // The order and exact names are checked, including the trailing space in "Pool Ball 15
            // ".
            Assert.Equal(new[] { "Green Ball", "Yellow Maze", "Pool Ball 15 ", "Vietnam", "Easter Ball 9" }, balls.Select(b => b.ballName.text));
            Assert.All(balls, b => Assert.True(b.btnGetFree.activeSelf));
            SongHolder song = shop.verticleGroup.GetComponentsInChildren<SongHolder>().Single();
            Assert.Equal("Tidal Echo", song.title.text);
            Assert.True(song.btnWatchAds.activeSelf);

            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            Kit.tap(button(balls[1], "GetFree"));
            var won = Kit.shown<DialogBallRewarded>();
            Assert.Equal("Yellow Maze", won.ballName.text);
            Assert.True(balls[1].btnSelect.activeSelf);
            // Half a second runs before Close is tapped on the won dialog.
            StandIn.RunSeconds(0.5f);
            Kit.tap(button(won, "Close"));
            Assert.True(Kit.until(() => !loaded(ShopScenes.BALL_REWARDED), 60));
            Kit.tap(button(song, "WatchAds"));
            // Watching the ad replaces WatchAds with a Play button; Play then loads the theme
            // scene with that song.
            Assert.True(Kit.until(() => song.buttonPlay.activeSelf, 30));
            Kit.tap(button(song, "Play"));
            Assert.True(Kit.until(() => loaded(Scenes.THEME1), 600));
            Assert.Equal("tidal_echo", GameManager.songData.songId);
        }

        /// <summary>Plays the song to its end and turns the revive down: the result screen.</summary>
        static Summary playThrough(string songId)
        {
            GameManager game = Scenes.startRound(songId);
            Scenes.playNotes(game, 0, game.mainTrack.notes.Count);
            // The round is played through every note; the result screen may take up to 120 to
            // appear.
            Summary summary = Kit.shown<Summary>(120);
            // No Thanks sits under State1 and only counts once that state is active in the
            // hierarchy; tapping it declines the revive and moves on to the results.
            Assert.True(Kit.until(() => summary.btnNoThanks.activeInHierarchy, 300));
            Kit.tap(summary.btnNoThanks.GetComponent<Button>());
            return summary;
        }

        [Fact]
        public void ARoundsStarsAndItsCompletedSongShowAsAchievementsAndAClaimPaysItsDiamonds()
        {
            Scenes.boot();
            playThrough("sunrise_steps");
            // One round of this song brings the balance to 17, once the reward is paid.
            Assert.True(Kit.until(() => User.main.diamonds == 17, 900));

            Text count = ShopScenes.counter();
            ShopScenes.register();
            open<AchievementScene>(ShopScenes.ACHIEVEMENT);
            AchievementItem stars3 = ShopScenes.achievement("Star Collector"), stars30 = ShopScenes.achievement("Star Collector II");
            // With 3 stars earned, the 30-star item reads 3/30 and its fill is 3 / 30 = 0.1, and
            // it cannot be claimed.
            Assert.Equal("3/30", stars30.buttonLabel.text);
            Assert.Equal(0.1f, stars30.progressFill.fillAmount, 3);
            Assert.False(stars30.progressFill.GetComponent<Button>().interactable);
            Assert.Equal("Claim", stars3.buttonLabel.text);
            Assert.Equal("Claim", ShopScenes.achievement("First song completed").buttonLabel.text);
            Assert.True(ShopScenes.achievement("Perfection").iconLock.activeSelf);

            // The claim is the fill's Button: 17 + 10 = 27 diamonds.
            Kit.tap(stars3.progressFill.GetComponent<Button>());
            Assert.Equal(27, User.main.diamonds);
            Assert.True(Kit.until(() => stars3.claimedIcon.activeSelf, 120));
            Assert.False(stars3.buttonClaim.activeSelf);
            Assert.Equal("27", count.text);
        }

        static bool shareShown(GameObject row) { return button(row.transform, "Share").gameObject.activeSelf; }

        [Fact]
        public void EachSharePaysOnceADayAndSigningInToGameServicesUnlocksWhatWasEarnedOnTheDevice()
        {
            Scenes.boot();
            Constant.initPlatformBaseConstants();
            string image = Path.Combine(Application.persistentDataPath, "art.png");
            // A small file is written and its file URI becomes the share image.
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71 });
            Constant.shareImageURL = new Uri(image).AbsoluteUri;
            FB.Init(null);
            FacebookStandIn.Account = "4242|Ann Lee|ann@example.com";
            FacebookHelper.login(ok => { });
            TwitterStandIn.Account = "77|annlee";
            // The achievement is unlocked on the device before any game-services account exists.
            AchievementHelper.unlockAchievement("first_song");
            Text count = ShopScenes.counter();
            ShopScenes.register();
            var scene = open<AchievementScene>(ShopScenes.ACHIEVEMENT);

            Kit.tap(button(scene.itemShareFB.transform, "Share"));
            // Each share pays 20: Facebook at once (0 to 20), Twitter after its callback (20 to
            // 40).
            Assert.Equal(20, User.main.diamonds);
            Assert.Equal(Constant.LINK_SHARE, FacebookStandIn.Shares.Single().link.ToString());
            Kit.tap(button(scene.itemShareTT.transform, "Share"));
            Assert.True(Kit.until(() => User.main.diamonds == 40, 120));
            TwitterStandIn.Tweet tweet = TwitterStandIn.Tweets.Single();
            Assert.Contains(Constant.LINK_SHARE, tweet.text);
            // The tweet's image is "shareImage.png", not the file written above.
            Assert.EndsWith("shareImage.png", tweet.imageUri);
            Assert.True(Kit.until(() => !shareShown(scene.itemShareTT) && !shareShown(scene.itemShareFB), 120));
            // After sharing, both Share buttons hide and the Facebook row reads "Available
            // tomorrow".
            Assert.Equal("Available tomorrow", scene.itemShareFB.transform.Find("Description").GetComponent<Text>().text);
            Assert.Equal("40", count.text);

            Kit.tap(button(scene.itemConnectGpgs.transform, "Connect"));
            // Without an account, Connect leaves the row shown; with one, it hides the row and
            // unlocks the achievement earned on the device.
            Assert.True(scene.itemConnectGpgs.activeSelf);
            CloudOnce.CloudOnceStandIn.Account = "player-1";
            Kit.tap(button(scene.itemConnectGpgs.transform, "Connect"));
            Assert.False(scene.itemConnectGpgs.activeSelf);
            Assert.True(CloudOnce.Achievements.complete_1st_song.IsUnlocked);

            SceneManager.UnloadSceneAsync(ShopScenes.ACHIEVEMENT);
            // Only Twitter's share date is moved back by one, so on reopening only its Share shows
            // again.
            PlayerPrefs.SetInt("shared_twitter", DateTimeHelper.dateToNumber() - 1);
            // One frame lets the unload proceed before the screen is opened again.
            StandIn.Frame();
            scene = open<AchievementScene>(ShopScenes.ACHIEVEMENT);
            Assert.False(shareShown(scene.itemShareFB));
            Assert.True(shareShown(scene.itemShareTT));
            Assert.False(scene.itemConnectGpgs.activeSelf);
        }

        static DailyRewardScene dailyReward()
        {
            DailyRewardScene daily = Kit.shown<DailyRewardScene>();
            // 0.6 seconds run after the popup appears, before callers read or tap it.
            StandIn.RunSeconds(0.6f);
            return daily;
        }

        static bool[] ticks(DailyRewardScene daily)
        {
            // Whether each of the first six reward items, indices 0 to 5, shows its tick.
            return Enumerable.Range(0, 6).Select(i => ShopScenes.ticked(daily.transformRewardItems.GetChild(i))).ToArray();
        }

        static void claimed(string scene = ShopScenes.DAILY_REWARD)
        {
            // Waits until the popup is unloaded and no active "DiamondHolder" object is left.
            Assert.True(Kit.until(() => !loaded(scene) && GameObject.Find("DiamondHolder") == null, 300));
        }

        [Fact]
        public void TheFirstDaysRewardIsClaimedFromItsPopupAndTheBadgeOffersTheVideoClaimUntilItIsTaken()
        {
            Songbook list = songbook(false);
            DailyRewardScene daily = dailyReward();
            Text count = list.diamondGroup.GetComponentInChildren<Text>();
            // The first item is Day 1, and the sixth shows 100.
            Assert.Equal("Day 1", daily.transformRewardItems.GetChild(0).Find("Title").GetComponent<Text>().text);
            Assert.Equal("100", daily.transformRewardItems.GetChild(5).Find("Main/Text").GetComponent<Text>().text);
            Assert.Equal("Claim", label(daily.btnClaim));
            Assert.Equal("Claim x2", label(daily.btnWatch));
            Kit.tap(daily.btnClaim.GetComponent<Button>());
            // The popup claim pays 10: 0 to 10.
            Assert.Equal(10, User.main.diamonds);
            claimed();
            Assert.Equal("10", count.text);
            GameObject badge = button(list, "DailyReward").transform.Find("Badge").gameObject;
            Assert.True(badge.activeSelf);
            // The badge showing "1" marks that the video claim is still open today.
            Assert.Equal("1", label(badge));

            StandIn.RunSeconds(0.5f);
            Kit.tap(button(list, "DailyReward"));
            daily = dailyReward();
            // Reopened the same day, the first item is not ticked yet, and the buttons become
            // "Close" and "Claim again".
            Assert.False(ticks(daily)[0]);
            Assert.Equal("Close", label(daily.btnClaim));
            Assert.Equal("Claim again", label(daily.btnWatch));
            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            Kit.tap(daily.btnWatch.GetComponent<Button>());
            // The video claim pays another 10: 10 to 20, after which the badge hides.
            Assert.True(Kit.until(() => User.main.diamonds == 20, 30));
            claimed();
            Assert.Equal("20", count.text);
            Assert.True(Kit.until(() => !badge.activeSelf, 60));

            Kit.tap(button(list, "DailyReward"));
            daily = dailyReward();
            // Once both claims are taken, the first item is ticked, the video button is gone and
            // Close leaves the balance at 20.
            Assert.True(ticks(daily)[0]);
            Assert.False(daily.btnWatch.activeSelf);
            Assert.Equal("Close", label(daily.btnClaim));
            Kit.tap(daily.btnClaim.GetComponent<Button>());
            Assert.True(Kit.until(() => !loaded(ShopScenes.DAILY_REWARD), 120));
            Assert.Equal(20, User.main.diamonds);

            // The next day's claim offers its video claim: the badge shows again, at full size.
            PlayerPrefs.SetInt("prefs_claim_daily", daysAgo(1));
            // The last claim date is moved to yesterday.
            Kit.tap(button(list, "DailyReward"));
            Kit.tap(dailyReward().btnClaim.GetComponent<Button>());
            claimed();
            Assert.True(badge.activeSelf);
            Assert.Equal(Vector3.one, badge.transform.localScale);
        }

        /// <summary>
        /// The local date the given number of days back, packed as one int: year * 10000 + month *
        /// 100 + day.
        /// </summary>
        static int daysAgo(int days) { return int.Parse(DateTime.Now.AddDays(-days).ToString("yyyyMMdd")); }

        [Fact]
        public void TheStreakGoesOnFromYesterdayAndStartsOverAfterAMissedDay()
        {
            PlayerPrefs.SetInt("prefs_claim_daily", daysAgo(1));
            // Last claim yesterday and three rewards taken: the first three items are ticked, and
            // the claim pays the fourth day's 30 (10 to 40).
            PlayerPrefs.SetInt("prefs_last_daily_reward", 3);
            Songbook list = songbook(false);
            DailyRewardScene daily = dailyReward();
            Assert.Equal(new[] { true, true, true, false, false, false }, ticks(daily));
            Kit.tap(daily.btnClaim.GetComponent<Button>());
            Assert.Equal(40, User.main.diamonds);
            claimed();

            // A last claim two days back resets the streak: nothing is ticked, the claim pays 10
            // (40 to 50) and the index returns to 1.
            PlayerPrefs.SetInt("prefs_claim_daily", daysAgo(2));
            Kit.tap(button(list, "DailyReward"));
            daily = dailyReward();
            Assert.DoesNotContain(true, ticks(daily));
            Kit.tap(daily.btnClaim.GetComponent<Button>());
            Assert.Equal(50, User.main.diamonds);
            Assert.Equal(1, PlayerPrefs.GetInt("prefs_last_daily_reward"));
        }

        [Fact]
        public void AfterEnoughGoodRoundsTheSongListAsksForARatingAndTheRateRowOpensTheStorePage()
        {
            // Both counters start one short of their thresholds, so the single good round played
            // here reaches both.
            PlayerPrefs.SetInt("rate_us_counter1", RateUsManager.SONGS_TO_ASK - 1);
            PlayerPrefs.SetInt("rate_us_counter2", RateUsManager.GOOD_ROUNDS_TO_ASK - 1);
            songbook();
            Constant.initPlatformBaseConstants();
            Summary summary = playThrough("sunrise_steps");
            // The result screen's score settles at 83 for this round.
            Assert.True(Kit.until(() => summary.score.text == "83", 600));
            StandIn.RunSeconds(1);
            Kit.tap(summary.buttonHome.GetComponent<Button>());
            // Home first shows the newly unlocked songs (bound 900); the rating dialog comes only
            // after that screen is closed.
            var newSongs = Kit.shown<UnlockedSongScene>(900);
            StandIn.RunSeconds(0.5f);
            Kit.tap(button(newSongs, "Close"));
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 120));
            Assert.Equal("Enjoying the game?", Object.FindObjectOfType<DialogSampleScript>().dialogTitle.text);
            // The first button closes the dialog without opening any URL and without arming the
            // question again.
            Kit.tap(UiScenes.dialogButtons()[0]);
            Assert.True(Kit.until(() => !loaded(UiScenes.DIALOG), 60));
            Assert.False(RateUsManager.getInstance().needShowRateDialog());
            Assert.Empty(Application.openedUrls);

            Kit.tap(button(Object.FindObjectOfType<Songbook>(), "Rate"));
            // The Rate row opens LINK_SHARE directly.
            Assert.Equal(Constant.LINK_SHARE, Application.openedUrls.Single());
            PlayerPrefs.SetInt("rate_us_counter2", RateUsManager.GOOD_ROUNDS_TO_ASK);
            // Setting the good-rounds counter to the threshold again does not bring the question
            // back.
            Assert.False(RateUsManager.getInstance().needShowRateDialog());
        }

        [Fact]
        public void TheBackKeyClosesEachScreenOverTheSongListAndOnTheListAsksBeforeQuitting()
        {
            // Both counters already sit at their thresholds.
            PlayerPrefs.SetInt("rate_us_counter1", RateUsManager.SONGS_TO_ASK);
            PlayerPrefs.SetInt("rate_us_counter2", RateUsManager.GOOD_ROUNDS_TO_ASK);
            Songbook list = songbook(false);
            // The day's reward popup closed by the key lets the next popup show.
            dailyReward();
            Kit.backKey();
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 120));
            // The dialog that follows is answered with its first button.
            Kit.tap(UiScenes.dialogButtons()[0]);
            Assert.True(Kit.until(() => !loaded(UiScenes.DIALOG) && !loaded(ShopScenes.DAILY_REWARD), 60));
            // Each footer button is paired with the scene it opens; every screen is opened, given
            // a second and closed with the back key.
            foreach (var (footer, scene) in new[] { ("Shop", ShopScenes.SHOP), ("FreeShop", ShopScenes.FREE_SHOP),
                ("Achievement", ShopScenes.ACHIEVEMENT), ("DailyReward", ShopScenes.DAILY_REWARD) })
            {
                Kit.tap(button(list, footer));
                // The scene path is the assertion message, so a failure names the screen.
                Assert.True(Kit.until(() => loaded(scene), 120), scene);
                StandIn.RunSeconds(1);
                Kit.backKey();
                Assert.True(Kit.until(() => !loaded(scene), 120), scene);
                // The song list must finish animating before the next footer tap.
                Assert.True(Kit.until(() => !list.isAnimating, 300), scene);
            }

            Kit.backKey();
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 60));
            // On the list itself, the back key asks "Quit game" instead of quitting.
            Assert.Equal("Quit game", Object.FindObjectOfType<DialogSampleScript>().dialogTitle.text);
            StandIn.RunSeconds(0.5f);
            // Back on the quit dialog closes it.
            Kit.backKey();
            Assert.True(Kit.until(() => !loaded(UiScenes.DIALOG), 60));
            // The song list did not take the press that asked: it is asked again.
            Kit.backKey();
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 60));
        }

        [Fact]
        public void TheTuningPanelWritesItsValuesToThePrefsAndTheRoundAndTheSoundButtonShowsItsState()
        {
            Scenes.boot();
            // These prefs are in place before the panel opens and before buildGame runs, and both
            // read them.
            PlayerPrefs.SetFloat("headLength", 1.5f);
            PlayerPrefs.SetInt("ingame_ball_trail", 0);
            ShopScenes.register();
            // The game tree is built directly, without loading a scene.
            GameManager game = Scenes.buildGame();
            var panel = open<ExpansionSettings>(ShopScenes.EXPANSION_SETTINGS);
            Assert.Equal("1.5", panel.textHeadLength.text);
            Assert.False(panel.toggleBallTrail.isOn);
            Assert.Equal(1.5f, game.headLength);

            // Each control writes through at once: head length 2 reads "2.0", ball size 25 gives a
            // scale of 1 + 25 / 100 = 1.25, and dropdown index 2 gives deltaTime 2.
            panel.sliderHeadLength.value = 2;
            panel.sliderBallSize.value = 25;
            panel.toggleDecrementByPlatformHead.isOn = false;
            panel.togglePerfectPointAnim.isOn = false;
            panel.dropdownDeltaTime.value = 2;
            Assert.Equal(2, game.currentHeadLength);
            Assert.Equal("2.0", panel.textHeadLength.text);
            Assert.Equal(1.25f, game.player.ball.localScale.x, 3);
            Assert.Equal("25%", panel.textBallSize.text);
            Assert.False(game.headExpansionDecreaseByPlatform);
            // Turning the platform decrement off shows the object that marks it disabled.
            Assert.True(panel.disablingDecrementByPlatformHead.activeSelf);
            Assert.False(GameSystem.instance.perfectPointAnim);
            Assert.Equal(2, GameSystem.instance.deltaTime);
            Kit.tap(button(panel, "Close"));
            Assert.True(Kit.until(() => !loaded(ShopScenes.EXPANSION_SETTINGS), 60));
            Transform cube = game.platformGroup.GetChild(0).GetComponent<AnimationCube>().cube;
            // The first platform's cube is sized basicLength + 2 (the new head length) + the
            // current tail length along z.
            Assert.Equal(game.basicLength + 2 + game.currentTailLength, cube.localScale.z, 3);
            // The next round reads the values saved last.
            GameManager next = Scenes.buildGame();
            // A newly built manager, after one frame, reads the saved values, and the
            // perfect-point setting is stored as 0.
            StandIn.Frame();
            Assert.Equal(2, next.headLength);
            Assert.Equal(1.25f, next.player.ball.localScale.x, 3);
            Assert.False(next.headExpansionDecreaseByPlatform);
            Assert.Equal(0, PlayerPrefs.GetInt("perfect_point_anim"));

            var sound = Kit.obj("SoundFx").AddComponent<SoundfxSettingButton>();
            sound.iconActive = Kit.obj("On", sound.transform);
            sound.iconInactive = Kit.obj("Off", sound.transform);
            sound.bgActive = Kit.obj("Bg", sound.transform);
            sound.title = Kit.text("Title", sound.transform);
            var toggle = Kit.obj("Toggle", sound.transform, typeof(Toggle)).GetComponent<Toggle>();
            // The toggle starts on without notifying, and its listener is bound to "setActive" by
            // method name, so the off and on switches below are the first calls.
            toggle.SetIsOnWithoutNotify(true);
            toggle.onValueChanged.AddPersistentListener(sound, "setActive");
            toggle.isOn = false;
            Assert.True(sound.iconInactive.activeSelf);
            Assert.False(sound.iconActive.activeSelf || sound.bgActive.activeSelf);
            Color off = sound.title.color;
            toggle.isOn = true;
            Assert.True(sound.iconActive.activeSelf && sound.bgActive.activeSelf);
            // On, the title's blue component is higher than when off.
            Assert.True(sound.title.color.b > off.b);
        }

        [Fact]
        public void ALanguageSwitchRefreshesTheLabelsInTheCaseOfTheNewLanguage()
        {
            Scenes.boot();
            string dir = Path.Combine(Application.persistentDataPath, "Localization");
            Directory.CreateDirectory(dir);
            // A Turkish phrase file that maps "claim" to "iste".
            File.WriteAllText(Path.Combine(dir, "TR.txt"), "claim = iste\n");
            GameObject go = Kit.inactive("Label");
            Text label = go.AddComponent<Text>();
            go.AddComponent<LocalizedMappingText>().PhraseName = "claim";
            go.GetComponent<LocalizedMappingText>().deltaSize = -4;
            var upper = go.AddComponent<UppercaseHelper>();
            // The case mode is a non-public enum field, set by reflection to its FirstLetter
            // value.
            FieldInfo method = typeof(UppercaseHelper).GetField("method", BindingFlags.NonPublic | BindingFlags.Instance);
            method.SetValue(upper, Enum.Parse(method.FieldType, "FirstLetter"));
            go.SetActive(true);
            StandIn.RunFrames(2);
            // Two frames let the label fill with the default phrase, first letter upper-cased.
            Assert.Equal("Claim", label.text);

            User.main.languageCode = "TR";
            LanguageHelper.loadLanguageFileFromLocal();
            Assert.Equal("\u0130ste", label.text);
            Assert.Equal("TR", PlayerPrefs.GetString("LeanLocalization.CurrentLanguage"));
            Lean.Localization.LeanLocalization.CurrentLanguage = "RU";
            // Text starts at Unity's default size 14, and deltaSize -4 gives 10 after the switch
            // to RU.
            Assert.Equal(14 - 4, label.fontSize);
        }
    }
}
