using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using TwitterKit.Unity;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The shops, rewards and settings screens run by a player.</summary>
    public class ShopRewardTests : EngineTest
    {
        static void openShop()
        {
            SceneManager.LoadSceneAsync(ShopScenes.SHOP, LoadSceneMode.Additive);
            Assert.True(Kit.until(() => ShopScenes.ball("Grey Ball") != null, 10));
        }

        static bool loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

        [Fact]
        public void ATriedBallIsOfferedAfterItsRoundAndBoughtThroughTheConfirmDialogOnceTheDiamondsSuffice()
        {
            Scenes.boot();
            Text count = ShopScenes.counter();
            ShopScenes.registerShop();
            openShop();
            Kit.tap(ShopScenes.button(ShopScenes.ball("The Earth"), "Try"));
            Assert.True(Kit.until(() => Object.FindObjectOfType<GameManager>() != null, 120));
            StandIn.RunSeconds(1);
            Assert.Equal("earth(Clone)", Object.FindObjectOfType<Player>().ball.GetChild(0).name);
            Scenes.touch(0);
            Scenes.touch(1 - Object.FindObjectOfType<GameManager>().mainTrack.notes[1].side);

            Assert.True(Kit.until(() => Object.FindObjectOfType<DialogConfirmBuy>() != null, 300));
            var confirm = Object.FindObjectOfType<DialogConfirmBuy>();
            StandIn.Frame();
            Assert.False(loaded(Scenes.THEME1));
            Assert.Null(Object.FindObjectOfType<Summary>());
            Assert.Equal("The Earth", confirm.ballName.text);
            Assert.Equal("30", confirm.numberDiamond.text);
            Button buy = confirm.transform.GetChild(0).Find("Buy").GetComponent<Button>();
            Kit.tap(buy);
            Assert.True(Kit.until(() => Object.FindObjectOfType<DialogDiamondStoreScript>() != null, 30));
            var store = Object.FindObjectOfType<DialogDiamondStoreScript>();
            StandIn.Frame();
            Assert.True(store.requireTitle.gameObject.activeSelf);
            Assert.Contains("30", store.requireTitle.GetComponent<Text>().text);
            Kit.tap(store.transform.GetChild(0).Find("Close").GetComponent<Button>());
            Assert.True(Kit.until(() => !loaded(ShopScenes.STORE), 120));

            User.main.diamonds = 40;
            Kit.tap(buy);
            Assert.True(Kit.until(() => !loaded(ShopScenes.CONFIRM), 120));
            Assert.Equal(10, User.main.diamonds);
            Assert.Equal("10", count.text);
            ItemBallSingleScript earth = ShopScenes.ball("The Earth");
            Assert.True(earth.btnSelect.activeSelf);
            Assert.False(earth.btnBuy.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("prefs_ball_isactive_1"));
        }

        static bool lit(ItemBallSingleScript row) { return row.transform.GetChild(0).Find("LightRotate") != null; }

        [Fact]
        public void ABallIsWonByAVideoAnotherBoughtFromItsRowAndTheSelectedOneBecomesCurrent()
        {
            Scenes.boot();
            Text count = ShopScenes.counter();
            ShopScenes.registerShop();
            AdsPurchaseTests.boot();
            openShop();
            ItemBallSingleScript grey = ShopScenes.ball("Grey Ball"), green = ShopScenes.ball("Green Ball"), candy = ShopScenes.ball("Candy Ball");
            Assert.Equal("Current", grey.btnSelect.GetComponentInChildren<Text>().text);
            Assert.True(lit(grey));
            Assert.False(green.btnBuy.activeSelf);
            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            Kit.tap(ShopScenes.button(green, "GetFree"));
            Assert.True(Kit.until(() => Object.FindObjectOfType<DialogBallRewarded>() != null, 30));
            StandIn.Frame();
            Assert.Equal("Green Ball", Object.FindObjectOfType<DialogBallRewarded>().ballName.text);
            Assert.StartsWith("rewarded_video", IronSourceStandIn.shownAds.Single());
            Assert.True(green.btnSelect.activeSelf);
            Assert.False(green.btnGetFree.activeSelf);

            User.main.diamonds = 50;
            Kit.tap(ShopScenes.button(candy, "Buy"));
            Assert.Equal(10, User.main.diamonds);
            Assert.Equal("10", count.text);
            Assert.True(candy.btnSelect.activeSelf);
            Assert.Equal(1, CloudOnce.Achievements.unlock_2_balls_in_total.getLocalLevel());

            Kit.tap(ShopScenes.button(candy, "Select"));
            StandIn.Frame();
            Assert.Equal(3, BallHelper.getCurrentBallId());
            Assert.Equal("Current", candy.btnSelect.GetComponentInChildren<Text>().text);
            Assert.False(candy.btnSelect.GetComponent<Button>().interactable);
            Assert.Equal("Select", grey.btnSelect.GetComponentInChildren<Text>().text);
            Assert.True(lit(candy));
            Assert.False(lit(grey));
        }
    
        /// <summary>Plays the song to its end and turns the revive down: the result screen.</summary>
        static Summary playThrough(string songId)
        {
            GameManager game = Scenes.startRound(songId);
            Scenes.playNotes(game, 0, game.mainTrack.notes.Count);
            Assert.True(Kit.until(() => Object.FindObjectOfType<Summary>() != null, 120));
            Summary summary = Object.FindObjectOfType<Summary>();
            Assert.True(Kit.until(() => summary.btnNoThanks.activeInHierarchy, 300));
            Kit.tap(summary.btnNoThanks.GetComponent<Button>());
            return summary;
        }

        static void openAchievements()
        {
            ShopScenes.registerAchievements();
            SceneManager.LoadSceneAsync(ShopScenes.ACHIEVEMENT, LoadSceneMode.Additive);
            Assert.True(Kit.until(() => ShopScenes.achievement("Star Collector") != null, 10));
            StandIn.RunSeconds(0.5f);
        }

        [Fact]
        public void ARoundsStarsAndItsCompletedSongShowAsAchievementsAndAClaimPaysItsDiamonds()
        {
            Scenes.boot();
            playThrough("sunrise_steps");
            Assert.True(Kit.until(() => User.main.diamonds == 17, 900));

            Text count = ShopScenes.counter();
            openAchievements();
            AchievementItem stars3 = ShopScenes.achievement("Star Collector"), stars30 = ShopScenes.achievement("Star Collector II");
            Assert.Equal("3/30", stars30.buttonLabel.text);
            Assert.Equal(0.1f, stars30.progressFill.fillAmount, 3);
            Assert.False(stars30.progressFill.GetComponent<Button>().interactable);
            Assert.Equal("Claim", stars3.buttonLabel.text);
            Assert.Equal("Claim", ShopScenes.achievement("First song completed").buttonLabel.text);
            Assert.True(ShopScenes.achievement("Perfection").iconLock.activeSelf);

            Kit.tap(stars3.progressFill.GetComponent<Button>());
            Assert.Equal(27, User.main.diamonds);
            Assert.True(Kit.until(() => stars3.claimedIcon.activeSelf, 120));
            Assert.False(stars3.buttonClaim.activeSelf);
            Assert.Equal("27", count.text);
        }
    
        static Button rowButton(GameObject row, string name) { return row.transform.Find(name).GetComponent<Button>(); }

        [Fact]
        public void EachSharePaysOnceADayAndSigningInToGameServicesUnlocksWhatWasEarnedOnTheDevice()
        {
            Scenes.boot();
            Constant.initPlatformBaseConstants();
            string image = System.IO.Path.Combine(Application.persistentDataPath, "art.png");
            System.IO.File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71 });
            Constant.shareImageURL = new System.Uri(image).AbsoluteUri;
            FB.Init(null);
            FacebookStandIn.Account = "4242|Ann Lee|ann@example.com";
            FacebookHelper.login(ok => { });
            TwitterStandIn.Account = "77|annlee";
            AchievementHelper.unlockAchievement("first_song");
            Text count = ShopScenes.counter();
            openAchievements();
            var scene = Object.FindObjectOfType<AchievementScene>();

            Kit.tap(rowButton(scene.itemShareFB, "Share"));
            Assert.Equal(20, User.main.diamonds);
            Assert.Equal(Constant.LINK_SHARE, FacebookStandIn.Shares.Single().link.ToString());
            Kit.tap(rowButton(scene.itemShareTT, "Share"));
            Assert.True(Kit.until(() => User.main.diamonds == 40, 120));
            Assert.Contains(Constant.LINK_SHARE, TwitterStandIn.Tweets.Single().text);
            Assert.EndsWith("shareImage.png", TwitterStandIn.Tweets.Single().imageUri);
            Assert.True(Kit.until(() => !rowButton(scene.itemShareTT, "Share").gameObject.activeSelf, 120));
            Assert.False(rowButton(scene.itemShareFB, "Share").gameObject.activeSelf);
            Assert.Equal("Available tomorrow", scene.itemShareFB.transform.Find("Description").GetComponent<Text>().text);
            Assert.Equal("40", count.text);

            Kit.tap(rowButton(scene.itemConnectGpgs, "Connect"));
            Assert.True(scene.itemConnectGpgs.activeSelf);
            CloudOnce.CloudOnceStandIn.Account = "player-1";
            Kit.tap(rowButton(scene.itemConnectGpgs, "Connect"));
            Assert.False(scene.itemConnectGpgs.activeSelf);
            Assert.True(CloudOnce.Achievements.complete_1st_song.IsUnlocked);

            SceneManager.UnloadSceneAsync(ShopScenes.ACHIEVEMENT);
            PlayerPrefs.SetInt("shared_twitter", DateTimeHelper.dateToNumber() - 1);
            openAchievements();
            scene = Object.FindObjectOfType<AchievementScene>();
            Assert.False(rowButton(scene.itemShareFB, "Share").gameObject.activeSelf);
            Assert.True(rowButton(scene.itemShareTT, "Share").gameObject.activeSelf);
            Assert.False(scene.itemConnectGpgs.activeSelf);
        }
    
        [Fact]
        public void TheFreeShopListsTheFreeBallsAndTheAdSongsAndPlaysASongItUnlocks()
        {
            Scenes.boot();
            AdsPurchaseTests.boot();
            SongbookScene.register();
            ShopScenes.registerShop();
            ShopScenes.registerFreeShop();
            Kit.tap(SongbookScene.button(SongbookScene.open(), "FreeShop"));
            Assert.True(Kit.until(() => Object.FindObjectOfType<FreeShop>() != null, 60));
            StandIn.RunSeconds(1);
            FreeShop shop = Object.FindObjectOfType<FreeShop>();
            ItemBallSingleScript[] balls = shop.gridviewBall.GetComponentsInChildren<ItemBallSingleScript>();
            Assert.Equal(new[] { "Green Ball", "Yellow Maze", "Pool Ball 15 ", "Vietnam", "Easter Ball 9" }, balls.Select(b => b.ballName.text));
            Assert.All(balls, b => Assert.True(b.btnGetFree.activeSelf));
            SongHolder song = shop.verticleGroup.GetComponentsInChildren<SongHolder>().Single();
            Assert.Equal("Tidal Echo", song.title.text);
            Assert.True(song.btnWatchAds.activeSelf);

            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            Kit.tap(ShopScenes.button(balls[1], "GetFree"));
            Assert.True(Kit.until(() => Object.FindObjectOfType<DialogBallRewarded>() != null, 30));
            StandIn.Frame();
            Assert.Equal("Yellow Maze", Object.FindObjectOfType<DialogBallRewarded>().ballName.text);
            Assert.True(balls[1].btnSelect.activeSelf);
            Kit.tap(SongbookScene.button(song, "WatchAds"));
            Assert.True(Kit.until(() => song.buttonPlay.activeSelf, 30));
            Kit.tap(SongbookScene.button(song, "Play"));
            Assert.True(Kit.until(() => loaded(Scenes.THEME1), 600));
            Assert.Equal("tidal_echo", GameManager.songData.songId);
        }
    
        /// <summary>The song list over what the boot leaves, with the reward screens registered.</summary>
        static Songbook songbook(bool dailyRewardClaimed = true)
        {
            Scenes.boot();
            AdsPurchaseTests.boot();
            SongbookScene.register();
            ShopScenes.registerDailyReward();
            return SongbookScene.open(dailyRewardClaimed);
        }

        static DailyRewardScene dailyReward()
        {
            Assert.True(Kit.until(() => Object.FindObjectOfType<DailyRewardScene>() != null, 60));
            StandIn.RunSeconds(0.6f);
            return Object.FindObjectOfType<DailyRewardScene>();
        }

        static string label(GameObject button) { return button.GetComponentInChildren<Text>().text; }

        [Fact]
        public void TheFirstDaysRewardIsClaimedFromItsPopupAndTheBadgeOffersTheVideoClaimUntilItIsTaken()
        {
            Songbook list = songbook(false);
            DailyRewardScene daily = dailyReward();
            Text count = list.diamondGroup.GetComponentInChildren<Text>();
            Assert.Equal("Day 1", daily.transformRewardItems.GetChild(0).Find("Title").GetComponent<Text>().text);
            Assert.Equal("100", daily.transformRewardItems.GetChild(5).Find("Main/Text").GetComponent<Text>().text);
            Assert.Equal("Claim", label(daily.btnClaim));
            Assert.Equal("Claim x2", label(daily.btnWatch));
            Kit.tap(daily.btnClaim.GetComponent<Button>());
            Assert.Equal(10, User.main.diamonds);
            Assert.True(Kit.until(() => !loaded(ShopScenes.DAILY_REWARD) && GameObject.Find("DiamondHolder") == null, 300));
            Assert.Equal("10", count.text);
            GameObject badge = SongbookScene.button(list, "DailyReward").transform.Find("Badge").gameObject;
            Assert.True(badge.activeSelf);
            Assert.Equal("1", badge.GetComponentInChildren<Text>().text);

            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(list, "DailyReward"));
            daily = dailyReward();
            Assert.False(ShopScenes.ticked(daily.transformRewardItems.GetChild(0)));
            Assert.Equal("Close", label(daily.btnClaim));
            Assert.Equal("Claim again", label(daily.btnWatch));
            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            Kit.tap(daily.btnWatch.GetComponent<Button>());
            Assert.True(Kit.until(() => User.main.diamonds == 20, 30));
            Assert.True(Kit.until(() => !loaded(ShopScenes.DAILY_REWARD) && count.text == "20", 300));
            Assert.True(Kit.until(() => !badge.activeSelf, 60));

            Kit.tap(SongbookScene.button(list, "DailyReward"));
            daily = dailyReward();
            Assert.True(ShopScenes.ticked(daily.transformRewardItems.GetChild(0)));
            Assert.False(daily.btnWatch.activeSelf);
            Assert.Equal("Close", label(daily.btnClaim));
            Kit.tap(daily.btnClaim.GetComponent<Button>());
            Assert.True(Kit.until(() => !loaded(ShopScenes.DAILY_REWARD), 120));
            Assert.Equal(20, User.main.diamonds);
        }
    
        static int daysAgo(int days) { return int.Parse(System.DateTime.Now.AddDays(-days).ToString("yyyyMMdd")); }

        [Fact]
        public void TheStreakGoesOnFromYesterdayAndStartsOverAfterAMissedDay()
        {
            PlayerPrefs.SetInt("prefs_claim_daily", daysAgo(1));
            PlayerPrefs.SetInt("prefs_last_daily_reward", 3);
            Songbook list = songbook(false);
            DailyRewardScene daily = dailyReward();
            Transform slots = daily.transformRewardItems;
            Assert.Equal(new[] { true, true, true, false, false, false }, Enumerable.Range(0, 6).Select(i => ShopScenes.ticked(slots.GetChild(i))));
            Kit.tap(daily.btnClaim.GetComponent<Button>());
            Assert.Equal(40, User.main.diamonds);
            Assert.True(Kit.until(() => !loaded(ShopScenes.DAILY_REWARD) && GameObject.Find("DiamondHolder") == null, 300));

            PlayerPrefs.SetInt("prefs_claim_daily", daysAgo(2));
            Kit.tap(SongbookScene.button(list, "DailyReward"));
            slots = dailyReward().transformRewardItems;
            Assert.DoesNotContain(Enumerable.Range(0, 6), i => ShopScenes.ticked(slots.GetChild(i)));
            Kit.tap(Object.FindObjectOfType<DailyRewardScene>().btnClaim.GetComponent<Button>());
            Assert.Equal(50, User.main.diamonds);
            Assert.Equal(1, PlayerPrefs.GetInt("prefs_last_daily_reward"));
        }
    
        [Fact]
        public void AfterEnoughGoodRoundsTheSongListAsksForARatingAndTheRateRowOpensTheStorePage()
        {
            Scenes.boot();
            AdsPurchaseTests.boot();
            SongbookScene.register();
            Constant.initPlatformBaseConstants();
            PlayerPrefs.SetInt("prefs_claim_daily", daysAgo(0));
            PlayerPrefs.SetInt("rate_us_counter1", RateUsManager.SONGS_TO_ASK - 1);
            PlayerPrefs.SetInt("rate_us_counter2", RateUsManager.GOOD_ROUNDS_TO_ASK - 1);
            Summary summary = playThrough("sunrise_steps");
            Assert.True(Kit.until(() => summary.score.text == "83", 600));
            StandIn.RunSeconds(1);
            Kit.tap(summary.buttonHome.GetComponent<Button>());
            Assert.True(Kit.until(() => Object.FindObjectOfType<UnlockedSongScene>() != null, 900));
            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(Object.FindObjectOfType<UnlockedSongScene>(), "Close"));
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 120));
            Assert.Equal("Enjoying the game?", Object.FindObjectOfType<DialogSampleScript>().dialogTitle.text);
            Kit.tap(UiScenes.dialogButtons()[0]);
            Assert.True(Kit.until(() => !loaded(UiScenes.DIALOG), 60));
            Assert.False(RateUsManager.getInstance().needShowRateDialog());
            Assert.Empty(Application.openedUrls);

            Kit.tap(SongbookScene.button(Object.FindObjectOfType<Songbook>(), "Rate"));
            Assert.Equal(Constant.LINK_SHARE, Application.openedUrls.Single());
            PlayerPrefs.SetInt("rate_us_counter2", RateUsManager.GOOD_ROUNDS_TO_ASK);
            Assert.False(RateUsManager.getInstance().needShowRateDialog());
        }
    
        [Fact]
        public void TheTuningPanelWritesItsValuesToThePrefsAndTheRoundAndTheSoundButtonShowsItsState()
        {
            Scenes.boot();
            PlayerPrefs.SetFloat("headLength", 1.5f);
            PlayerPrefs.SetInt("ingame_ball_trail", 0);
            ShopScenes.registerExpansionSettings();
            GameManager game = Scenes.buildGame();
            SceneManager.LoadSceneAsync(ShopScenes.EXPANSION_SETTINGS, LoadSceneMode.Additive);
            Assert.True(Kit.until(() => Object.FindObjectOfType<ExpansionSettings>() != null, 10));
            StandIn.Frame();
            var panel = Object.FindObjectOfType<ExpansionSettings>();
            Assert.Equal("1.5", panel.textHeadLength.text);
            Assert.False(panel.toggleBallTrail.isOn);
            Assert.Equal(1, game.headLength);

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
            Assert.True(panel.disablingDecrementByPlatformHead.activeSelf);
            Assert.False(GameSystem.instance.perfectPointAnim);
            Assert.Equal(2, GameSystem.instance.deltaTime);
            Kit.tap(panel.root.Find("Close").GetComponent<Button>());
            Assert.True(Kit.until(() => !loaded(ShopScenes.EXPANSION_SETTINGS), 60));
            Transform cube = game.platformGroup.GetChild(0).GetComponent<AnimationCube>().cube;
            Assert.Equal(game.basicLength + 2 + game.currentTailLength, cube.localScale.z, 3);
            GameManagerSetting.init();
            Assert.Equal(2, GameManagerSetting.headLength);
            Assert.Equal(25, GameManagerSetting.ballSize);
            Assert.False(GameManagerSetting.headExpansionDecreaseByPlatform);
            Assert.Equal(0, PlayerPrefs.GetInt("perfect_point_anim"));

            var sound = Kit.obj("SoundFx").AddComponent<SoundfxSettingButton>();
            sound.iconActive = Kit.obj("On", sound.transform);
            sound.iconInactive = Kit.obj("Off", sound.transform);
            sound.bgActive = Kit.obj("Bg", sound.transform);
            sound.title = Kit.text("Title", sound.transform);
            var toggle = Kit.obj("Toggle", sound.transform, typeof(Toggle)).GetComponent<Toggle>();
            toggle.SetIsOnWithoutNotify(true);
            toggle.onValueChanged.AddPersistentListener(sound, "setActive");
            toggle.isOn = false;
            Assert.True(sound.iconInactive.activeSelf);
            Assert.False(sound.iconActive.activeSelf || sound.bgActive.activeSelf);
            Color off = sound.title.color;
            toggle.isOn = true;
            Assert.True(sound.iconActive.activeSelf && sound.bgActive.activeSelf);
            Assert.True(sound.title.color.b > off.b);
        }
    
        static void back()
        {
            Input.PressKey(KeyCode.Escape);
            StandIn.Frame();
        }

        [Fact]
        public void TheBackKeyClosesEachScreenOverTheSongListAndOnTheListAsksBeforeQuitting()
        {
            Scenes.boot();
            AdsPurchaseTests.boot();
            SongbookScene.register();
            ShopScenes.registerShop();
            ShopScenes.registerFreeShop();
            ShopScenes.registerAchievements();
            ShopScenes.registerDailyReward();
            Songbook list = SongbookScene.open();
            foreach (var (button, scene) in new[] { ("Shop", ShopScenes.SHOP), ("FreeShop", ShopScenes.FREE_SHOP),
                ("Achievement", ShopScenes.ACHIEVEMENT), ("DailyReward", ShopScenes.DAILY_REWARD) })
            {
                Kit.tap(SongbookScene.button(list, button));
                Assert.True(Kit.until(() => loaded(scene), 120), scene);
                StandIn.RunSeconds(1);
                back();
                Assert.True(Kit.until(() => !loaded(scene), 120), scene);
                Assert.True(Kit.until(() => !list.isAnimating, 300), scene);
            }

            back();
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 60));
            Assert.Equal("Quit game", Object.FindObjectOfType<DialogSampleScript>().dialogTitle.text);
            StandIn.RunSeconds(0.5f);
            back();
            Assert.True(Kit.until(() => !loaded(UiScenes.DIALOG), 60));
        }

        [Fact]
        public void ALanguageSwitchRefreshesTheLabelsInTheCaseOfTheNewLanguage()
        {
            Scenes.boot();
            string dir = System.IO.Path.Combine(Application.persistentDataPath, "Localization");
            System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "TR.txt"), "claim = iste\n");
            GameObject go = Kit.inactive("Label");
            Text label = go.AddComponent<Text>();
            go.AddComponent<LocalizedMappingText>().PhraseName = "claim";
            var upper = go.AddComponent<UppercaseHelper>();
            System.Reflection.FieldInfo method = typeof(UppercaseHelper).GetField("method", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            method.SetValue(upper, System.Enum.Parse(method.FieldType, "FirstLetter"));
            go.SetActive(true);
            StandIn.RunFrames(2);
            Assert.Equal("Claim", label.text);

            User.main.languageCode = "TR";
            LanguageHelper.loadLanguageFileFromLocal();
            Assert.Equal("\u0130ste", label.text);
            Assert.Equal("TR", PlayerPrefs.GetString("LeanLocalization.CurrentLanguage"));
        }
    }
}
