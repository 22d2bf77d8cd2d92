using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using Firebase.Messaging;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start, and the main loop as a player runs it: the song list, unlocking and
    /// playing songs, the result screen, new songs.</summary>
    public class MainLoopTests : EngineTest
    {
        /// <summary>
        /// activeInHierarchy is false when any parent is inactive, so a button inside a hidden
        /// panel counts as hidden.
        /// </summary>
        static bool active(GameObject go) { return go.activeInHierarchy; }

        /// <summary>What the host does on a device start: the boot scene's object.</summary>
        static void startBoot()
        {
            // Each call adds a fresh boot object, so calling it again acts as a second device
            // start over the same PlayerPrefs.
            var boot = new GameObject("LoadingScene");
            boot.AddComponent<LoadingScene>().progress = Kit.text("Progress", boot.transform);
            boot.AddComponent<OneSignalInitalizer>();
        }

        /// <summary>The song list over what the boot leaves (ads, the server's products, the
        /// dialog scene), with the diamond store registered.</summary>
        static Songbook songbook()
        {
            // The order matters: the dialog and store scenes must be registered before open, since
            // the song list can route to them.
            Scenes.boot();
            AdsPurchaseTests.boot();
            ShopScenes.registerStore();
            SongbookScene.register();
            return SongbookScene.open();
        }

        /// <summary>Taps the dialog's Close once it has appeared; its scene unloads.</summary>
        static void close(Dialog dialog, string scene)
        {
            // The half second lets the dialog finish appearing before Close is tapped; the test
            // then waits for its scene to unload.
            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(dialog, "Close"));
            Assert.True(Kit.until(() => !SceneManager.GetSceneByName(scene).isLoaded, 60));
        }

        /// <summary>The game scene (either theme) has loaded with the song.</summary>
        static void played(string songId)
        {
            // Either theme counts, so the check holds whichever theme the round loads; the song
            // data must match afterwards.
            Assert.True(Kit.until(() => SceneManager.GetSceneByName(Scenes.THEME1).isLoaded || SceneManager.GetSceneByName(Scenes.THEME2).isLoaded, 600));
            Assert.Equal(songId, GameManager.songData.songId);
        }

        /// <summary>The song list with the server's songs (fetched as the boot fetches them).</summary>
        static Songbook songbookWithServerSongs()
        {
            Kit.startServer();
            Scenes.boot();
            // The song list is fetched the way the boot fetches it, and the test waits until it
            // has been stored in PlayerPrefs before opening the list.
            ParseClient.getSongListFromServer();
            Assert.True(Kit.until(() => PlayerPrefs.HasKey("song_list_from_server"), 600));
            UiScenes.registerDialog();
            SongbookScene.register();
            return SongbookScene.open();
        }

        static GameManager touchToStart()
        {
            // A second of play lets the game scene settle before the first touch starts the round.
            StandIn.RunSeconds(1);
            Scenes.touch(0);
            return Object.FindObjectOfType<GameManager>();
        }

        /// <summary>Plays every note of the round, then lets the revive offer run out: the result.</summary>
        static Summary playToTheResult(GameManager game)
        {
            // Every note is played, then the revive offer appears with No thanks and is left to
            // run out; the result is the second UI state with Home shown.
            Scenes.playNotes(game, 0, game.mainTrack.notes.Count);
            Summary summary = Kit.shown<Summary>();
            Assert.True(Kit.until(() => summary.btnNoThanks.activeInHierarchy, 300));
            Assert.True(Kit.until(() => summary.uiState2.activeSelf && summary.buttonHome.gameObject.activeInHierarchy, 900));
            return summary;
        }

        /// <summary>Plays from a note up to another, then touches the wrong side: the result screen.</summary>
        static Summary gameOver(GameManager game, int from, int note)
        {
            Scenes.playNotes(game, from, note);
            // Sides are 0 and 1, so 1 − side touches the side opposite the next note and ends the
            // round.
            Scenes.touch(1 - game.mainTrack.notes[note].side);
            return Kit.shown<Summary>();
        }

        static void tap(GameObject button) { Kit.tap(button.GetComponent<Button>()); }

        static object[] logged(string name, string parameter)
        {
            // Returns that parameter from every logged event of that name, in logging order.
            return FirebaseAnalytics.loggedEvents.Where(e => e.name == name).Select(e => e.parameters[parameter]).ToArray();
        }

        [Fact]
        public void TheBootChainGoesToTheFirstSongOnAFirstRunAndToTheSongListOnALaterOne()
        {
            Kit.startServer();
            var loaded = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
            startBoot();
            // With no played_before key, the first start loads THEME1 straight into the first song
            // instead of the song list.
            Assert.True(Kit.until(() => loaded.Count == 1, 600));
            Assert.Equal(Scenes.THEME1, loaded[0]);
            Assert.Equal("sunrise_steps", GameManager.songData.songId);
            // The boot also fetches the server's songs and store products; waiting for both keeps
            // requests from spilling into the second start.
            Assert.True(Kit.until(() => PlayerPrefs.HasKey("song_list_from_server") && StandIn.PendingWebRequests == 0, 600));
            Assert.True(Kit.until(() => PlayerPrefs.HasKey("iap_products"), 600));

            startBoot();
            // The second start finds played_before set by the first and opens the song list, which
            // now holds the fetched songs.
            Assert.True(Kit.until(() => loaded.Count == 2, 600));
            Assert.Equal(SongbookScene.SONGBOOK, loaded[1]);
            Assert.Contains(SongData.songList, s => s.songId == "morning_run");
            Assert.True(Kit.until(() => StandIn.PendingWebRequests == 0, 600));
            // Three diamond packs and the ad-free product, which comes last with a value of 0.
            Assert.Equal(new[] { 100, 550, 1200, 0 }, IAPManager.products.Select(p => p.value));
            Assert.Equal(IAPManager.AD_FREE_PRODUCT_ID, IAPManager.products.Last().productId);
        }

        [Fact]
        public void TheSongListShowsEachSongsLockTheStarsAndDiamondsAndPreviewsTheNextSong()
        {
            Scenes.boot();
            SongbookScene.register();
            // Two stars on the first song, an ad unlock of tidal_echo and a score there set up
            // each lock state before the list opens.
            Score.checkToSaveScore("encrypted/sunrise_steps", 60);
            Score.saveBestStars("encrypted/sunrise_steps", 2);
            SongHelper.unlockAdSongsInLocal(new List<string> { "tidal_echo" });
            Score.checkToSaveScore("encrypted/tidal_echo", 40);
            User.main.countStars();
            User.main.diamonds = 30;
            Songbook songbook = SongbookScene.open();

            var rows = songbook.verticleGroup.GetComponentsInChildren<SongHolder>().Where(h => h.gameObject.activeSelf);
            // Every song except the endless one gets a visible row, in list order.
            Assert.Equal(SongData.songList.Where(s => s.songId != SongData.END_LESS).Select(s => s.title), rows.Select(h => h.title.text));
            SongHolder played = SongbookScene.row("sunrise_steps");
            Assert.True(active(played.buttonPlay));
            // The best stars show as star images with the effect sprite: two here.
            Assert.Equal(2, played.starLevel.GetComponentsInChildren<Image>().Count(i => i.sprite != null && i.sprite.name == "ic_star_effect"));
            Assert.True(active(SongbookScene.row("tidal_echo").buttonPlay));
            SongHolder byStars = SongbookScene.row("paper_lantern");
            Assert.False(active(byStars.buttonPlay));
            // The star total is 2, below the 3 this song needs, so it stays locked with an unlock
            // button.
            Assert.Equal("Get 3 stars to unlock", byStars.descriptionText.GetComponent<Text>().text);
            Assert.True(active(byStars.btnUnlock));
            SongHolder byDiamonds = SongbookScene.row("crystal_drops");
            Assert.Equal("Pay diamonds to unlock", byDiamonds.descriptionText.GetComponent<Text>().text);
            Assert.Equal("50", byDiamonds.btnUnlock.GetComponentInChildren<Text>().text);
            Assert.Equal("2", songbook.avatarGroup.GetComponentInChildren<StarUIDirector>().GetComponentInChildren<Text>().text);
            Assert.Equal("30", songbook.diamondGroup.GetComponentInChildren<DiamondUIDirector>().GetComponentInChildren<Text>().text);

            // The preview picks tidal_echo as the next song and plays it; its time moving on over
            // one second shows it is playing.
            Assert.Equal("Tidal Echo", songbook.itemNextSong.title.text);
            Assert.Equal("tidal_echo", SongPreviewer.instance.previewData.songData.songId);
            Assert.True(active(songbook.itemNextSong.iconPlaying));
            float time = SongPreviewer.instance.previewData.time;
            StandIn.RunSeconds(1);
            Assert.True(SongPreviewer.instance.previewData.time > time);
        }

        [Fact]
        public void ADiamondSongShortOfDiamondsOpensTheStoreAndOnceBoughtIsUnlockedAndPlayed()
        {
            songbook();
            SongHolder row = SongbookScene.row("crystal_drops");
            Kit.tap(SongbookScene.button(row, "Unlock"));
            // With no diamonds for the 50 price, the unlock opens the store, whose two pack items
            // show up; the song stays locked.
            Assert.True(Kit.until(() => Object.FindObjectsOfType<ItemBuyDiamond>().Length == 2, 60));
            Assert.False(SongHelper.isUnlockedByDiamond("crystal_drops"));

            StandInStore.succeedNextPurchase();
            Kit.tap(SongbookScene.button(Object.FindObjectsOfType<ItemBuyDiamond>().Single(i => i.textValue.text == "X100"), "Buy"));
            Assert.True(Kit.until(() => active(row.buttonPlay), 600));
            // The 100 bought less the 50 price leaves 50, and the song unlocks and plays without a
            // further tap.
            Assert.Equal(50, User.main.diamonds);
            Assert.True(SongHelper.isUnlockedByDiamond("crystal_drops"));
            played("crystal_drops");
        }

        [Fact]
        public void AdsUnlockAnAdSongForGoodAndAStarSongForThirtyMinutesAndDiamondsForGood()
        {
            songbook();
            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            SongHolder adSong = SongbookScene.row("tidal_echo");
            Assert.False(active(adSong.buttonPlay));
            // A rewarded ad unlocks an ad song for good and shows the reward dialog with its
            // title.
            Kit.tap(SongbookScene.button(adSong, "WatchAds"));
            Assert.Equal("Tidal Echo", Kit.shown<DialogSongRewarded>().songTitle.text);
            Assert.True(active(adSong.buttonPlay));
            Assert.True(SongHelper.isUnlockedByWatchingAds("tidal_echo"));
            close(Kit.shown<DialogSongRewarded>(), SongbookScene.SONG_REWARDED);

            SongHolder lantern = SongbookScene.row("paper_lantern");
            Kit.tap(SongbookScene.button(lantern, "Unlock"));
            DialogUnlockSong unlock = Kit.shown<DialogUnlockSong>();
            Assert.Equal("Paper Lantern", unlock.songTitle.text);
            Assert.Equal("50", unlock.priceText.text);
            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(unlock, "Watch"));
            Assert.Equal("Paper Lantern", Kit.shown<DialogSongRewarded>().songTitle.text);
            Assert.True(active(lantern.buttonPlay));
            StandIn.RunSeconds(1.1f);
            // The star song gets a 30-minute trial: after 1.1 s the countdown reads 29:5x.
            Assert.StartsWith("29:5", lantern.textCountdown.text);
            close(Kit.shown<DialogSongRewarded>(), SongbookScene.SONG_REWARDED);

            // The trial ends while the song list is open: the song is locked again.
            PlayerPrefs.SetString("30mins_unlocked_paper_lantern", System.DateTime.Now.AddMinutes(-30).AddSeconds(2).ToString());
            SongbookScene.open();
            lantern = SongbookScene.row("paper_lantern");
            Assert.True(active(lantern.buttonPlay));
            // The expiry is checked against the wall clock, so real time must pass before the
            // list's next refresh locks the song.
            System.Threading.Thread.Sleep(2100);
            StandIn.RunSeconds(1.1f);
            Assert.False(active(lantern.buttonPlay));
            User.main.diamonds = 60;
            Kit.tap(SongbookScene.button(lantern, "Unlock"));
            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(Kit.shown<DialogUnlockSong>(), "Diamond"));
            played("paper_lantern");
            // Paying with diamonds unlocks for good and plays at once: 60 − 50 = 10.
            Assert.Equal(10, User.main.diamonds);
            Assert.True(SongHelper.isUnlockedByDiamond("paper_lantern"));
        }

        [Fact]
        public void AServerSongIsDownloadedWithItsProgressShownThenPlayedToItsResult()
        {
            songbookWithServerSongs();
            SongData song = SongbookScene.row("morning_run").songData;
            Kit.tap(SongbookScene.button(SongbookScene.row("morning_run"), "Play"));
            // The loading dialog shows the title while the song downloads; it is gone once the
            // game scene loads.
            Assert.Equal("Morning Run", Kit.shown<LoadingProgress>().songTitle.text);
            played("morning_run");
            Assert.Null(Object.FindObjectOfType<LoadingProgress>());
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, song.mp3) + ".mp3"));
            // The audio is saved under persistentDataPath and the track's revision is recorded as
            // 1.
            Assert.Equal(1, PlayerPrefs.GetInt("revision_encrypted/morning_run"));

            GameManager game = touchToStart();
            // The round's main track has as many notes as the downloaded file decodes to.
            Assert.Equal(SongModel.Song.fromEncryptedFile(null, song).tracks[0].notes.Count, game.mainTrack.notes.Count);
            Summary summary = playToTheResult(game);
            Assert.True(Kit.until(() => summary.textCompletion.text == "100%", 300));
            Assert.Equal("Morning Run", summary.songTitle.text);
            // A full play gives 100%, three stars and a best score equal to the one shown.
            Assert.Equal(3, Score.loadBestStars(song.file));
            Assert.Equal(summary.score.text, Score.loadBestScore(song.file).ToString());
        }

        [Fact]
        public void ASongWhoseAudioFailsToDownloadShowsTheErrorAndIsNotPlayed()
        {
            songbookWithServerSongs();
            SongHolder row = SongbookScene.row("morning_run");
            string audio = row.songData.urlAudio;
            // The audio cannot be read: that file fails at once, before the track arrives.
            row.songData.urlAudio = "file:///no/such/morning_run.mp3";
            Kit.tap(SongbookScene.button(row, "Play"));
            // A failed download shows an error dialog with a single button and stores no revision,
            // so no download is recorded.
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 1, 600));
            Assert.Equal("Network error. Please check your connection and try again.", Object.FindObjectOfType<DialogSampleScript>().dialogBody.text);
            Assert.False(PlayerPrefs.HasKey("revision_encrypted/morning_run"));
            Kit.tap(UiScenes.dialogButtons()[0]);
            StandIn.RunSeconds(1);
            Assert.False(SceneManager.GetSceneByName(Scenes.THEME1).isLoaded);

            // The audio's host never answers: after ten seconds without progress the error shows.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            row.songData.urlAudio = "http://127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port + "/morning_run.mp3";
            Kit.tap(SongbookScene.button(row, "Play"));
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 1, 900));
            silent.Stop();
            Kit.tap(UiScenes.dialogButtons()[0]);
            StandIn.RunSeconds(1);

            // Restoring the real address shows the failures left nothing behind that blocks a
            // later play.
            row.songData.urlAudio = audio;
            Kit.tap(SongbookScene.button(row, "Play"));
            played("morning_run");
        }

        [Fact]
        public void OnAGameOverARevivePaidByAnAdGoesOnFromTheCheckpointAndEachReviveIsCounted()
        {
            Scenes.boot();
            RubyAnalytics.init();
            AdsPurchaseTests.boot();
            GameManager game = Scenes.startRound("sunrise_steps");
            int checkpoint = game.mainTrack.checkPoints[0];
            // The first round starts at note 0; after a revive the next goes on from the note
            // after the checkpoint. The loop stops after two revives.
            for (int from = 0; game.timeContinue < 2; from = checkpoint + 1)
            {
                Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
                Summary summary = gameOver(game, from, checkpoint + 3);
                Assert.True(Kit.until(() => summary.btnContinueAds.activeInHierarchy, 120));
                tap(summary.btnContinueAds);
                Assert.True(Kit.until(() => !SceneManager.GetSceneByName(Scenes.SUMMARY).isLoaded, 300));
                StandIn.RunSeconds(0.5f);
                Scenes.touch(0);
                // Play resumes at the checkpoint note's time, to two decimal places.
                Assert.Equal(game.mainTrack.notes[checkpoint].time, Scenes.songTime(), 2);
            }
            // Each revive logs its running count, as longs: 1 then 2; each ad watched is counted
            // too.
            Assert.Equal(new object[] { 1L, 2L }, logged("song_revival", "revival_times"));
            Assert.Equal(2, UserProperties.totalRewardAdViews);

            // Past the most revives (remote config) the result shows at once.
            Summary result = gameOver(game, checkpoint + 1, checkpoint + 3);
            Assert.True(Kit.until(() => result.buttonHome.gameObject.activeInHierarchy, 600));
            Assert.False(result.uiState1.activeSelf);
        }

        [Fact]
        public void NoThanksOnAGameOverShowsTheResultAndEachRestartOfTheSongIsCounted()
        {
            Scenes.boot();
            RubyAnalytics.init();
            GameManager game = Scenes.startRound("sunrise_steps");
            // Losing past the first checkpoint earns a star, so the revive offer shows.
            Summary summary = gameOver(game, 0, game.mainTrack.checkPoints[0] + 3);
            Assert.True(Kit.until(() => summary.btnNoThanks.activeInHierarchy, 300));
            tap(summary.btnNoThanks);
            for (int tries = 1; tries <= 2; tries++)
            {
                Assert.True(Kit.until(() => summary.uiState2.activeSelf && summary.btnRestart.gameObject.activeInHierarchy, 600));
                Kit.tap(summary.btnRestart.GetComponent<Button>());
                Assert.True(Kit.until(() => summary == null, 300));
                StandIn.RunSeconds(0.5f);
                Scenes.touch(0);
                Assert.True(GameManager.isPlaying);
                // Each restart is lost at note 1, before any star, which skips the revive offer.
                summary = gameOver(game, 0, 1);
            }
            // A round with no star skips the revive offer: no No thanks to tap.
            Assert.True(Kit.until(() => summary.uiState2.activeSelf && summary.btnRestart.gameObject.activeInHierarchy, 600));
            Assert.False(summary.btnNoThanks.activeInHierarchy);
            // Each restart logs its try count, 1 then 2; the best stars stay at the 1 from the
            // first round.
            Assert.Equal(new object[] { 1L, 2L }, logged("song_retry", "try_times"));
            Assert.Equal(1, Score.loadBestStars("encrypted/sunrise_steps"));
        }

        [Fact]
        public void AfterACompletedSongTheResultDoublesItsBonusByAnAdSharesAScreenshotAndOpensItsLeaderboard()
        {
            Kit.startServer();
            Scenes.boot();
            AdsPurchaseTests.boot();
            AdsPurchaseTests.registerDiamondRewarded();
            ChallengeScenes.registerLeaderboard();
            Summary summary = playToTheResult(Scenes.startRound("sunrise_steps"));
            Assert.True(Kit.until(() => summary.btnDoubleBonus.activeInHierarchy, 900));
            // A completed round pays 17 diamonds; the ad doubles the bonus to 34.
            Assert.Equal(17, User.main.diamonds);
            tap(summary.btnDoubleBonus);
            DialogDiamondRewarded rewarded = Kit.shown<DialogDiamondRewarded>();
            Assert.Equal(34, User.main.diamonds);
            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(rewarded, "Claim"));

            Kit.tap(SongbookScene.button(summary, "Share"));
            Assert.True(Kit.until(() => NativeShare.shares.Count == 1, 60));
            Assert.True(NativeShare.shares[0].fileExists);
            // The share carries a screenshot file and a body with the score and song title, ending
            // with the share link.
            Assert.StartsWith("I scored " + summary.score.text + " on Sunrise Steps", NativeShare.shares[0].body);
            Assert.EndsWith(Constant.LINK_SHARE, NativeShare.shares[0].body);

            Kit.tap(summary.btnLeaderboard.GetComponent<Button>());
            LeaderboardScene board = Kit.shown<LeaderboardScene>(120);
            Assert.Equal("Sunrise Steps", board.sceneTitle.text);
            // The result is hidden (alpha 0) while its leaderboard shows, and comes back to 1 once
            // Back closes it.
            Assert.Equal(0, summary.GetComponent<CanvasGroup>().alpha);
            Kit.tap(board.GetComponentsInChildren<Button>().First(b => b.name == "Back"));
            Assert.True(Kit.until(() => board == null && summary.GetComponent<CanvasGroup>().alpha == 1, 120));
        }

        [Fact]
        public void StarsWonOnASongFromTheListUnlockSongsThatThePopupListsBackHomeWhereTheNextSongPlays()
        {
            songbookWithServerSongs();
            Kit.tap(SongbookScene.button(SongbookScene.row("sunrise_steps"), "Play"));
            played("sunrise_steps");
            Summary summary = playToTheResult(touchToStart());
            // Three stars from the first song unlock the two songs that need them, listed in the
            // popup when going home.
            Assert.Equal(3, User.main.stars);
            SongbookScene.claimedDailyReward();
            Kit.tap(summary.buttonHome.GetComponent<Button>());

            UnlockedSongScene popup = Kit.shown<UnlockedSongScene>();
            SongHolder[] unlocked = popup.listview.GetComponentsInChildren<SongHolder>();
            Assert.Equal(new[] { "Paper Lantern", "City Lights" }, unlocked.Select(h => h.title.text));
            Assert.All(unlocked, h => Assert.True(active(h.buttonPlay)));
            close(popup, SongbookScene.NEW_SONGS);
            Assert.True(active(SongbookScene.row("city_lights").buttonPlay));
            // A later visit with no new stars shows no popup.
            Songbook songbook = SongbookScene.open();
            // No new stars since the last visit means no popup.
            Assert.Null(Object.FindObjectOfType<UnlockedSongScene>());

            Assert.Equal("Morning Run", songbook.itemNextSong.title.text);
            Kit.tap(songbook.itemNextSong.buttonPlay.GetComponent<Button>());
            played("morning_run");
        }

        [Fact]
        public void TheEndlessRowStartsAnEndlessRoundAsTheSongListLeaves()
        {
            Scenes.boot();
            SongbookScene.register();
            Score.checkToSaveScore("encrypted/endless", 42);
            Songbook songbook = SongbookScene.open();
            // The endless row shows its own best score, kept under the endless key.
            Assert.Equal("42", Object.FindObjectOfType<SongHolderEndless>().textBestScore.text);
            Kit.tap(SongbookScene.button(Object.FindObjectOfType<SongHolderEndless>(), "Play"));
            played(SongData.END_LESS);
            // The song list unloads as the endless round loads.
            Assert.True(Kit.until(() => songbook == null, 120));
            GameManager game = touchToStart();
            Assert.True(GameManager.isPlaying);
            Assert.Equal(1, GameManager.getGameMode());
            Scenes.playNotes(game, 0, 3);
            // The endless round is mode 1 and scores a point per note: three notes, 3 points.
            Assert.Equal(3, game.canvasManager.getPoint());
        }

        [Fact]
        public void ASongPushedWhileTheGameStartsIsAddedToTheSongListAndShownInThePopup()
        {
            Kit.startServer();
            PlayerPrefs.SetInt("played_before", 1);
            SongbookScene.register();
            SongbookScene.claimedDailyReward();
            startBoot();
            // The push comes in while the boot runs; it adds the song to the list and the
            // new-songs popup.
            FirebaseMessaging.standInReceiveMessage("/topics/new_songs", new Dictionary<string, string> {
                { "type", "song" }, { "song_id", "night_drive" }, { "song_type", "stars" }, { "url_audio", "audio/night_drive.mp3" },
                { "url_track", "tracks/night_drive.bytes" }, { "star_required", "0" }, { "song_title", "Night Drive" } });

            UnlockedSongScene popup = Kit.shown<UnlockedSongScene>();
            Assert.Equal("New songs available!", popup.title.text);
            Assert.Equal("Night Drive", popup.listview.GetComponentInChildren<SongHolder>().title.text);
            SongHolder row = SongbookScene.row("night_drive");
            // The new song's row is marked new, highlighted and playable at once, since it needs
            // no stars.
            Assert.True(active(row.iconNew));
            Assert.True(active(row.bgNewSong.gameObject));
            Assert.True(active(row.buttonPlay));
            Assert.True(Kit.until(() => StandIn.PendingWebRequests == 0, 600));
            // Rebuilding the list once requests end shows the pushed song was stored, not only
            // added in memory.
            SongData.buildSongList();
            Assert.Contains(SongData.songList, s => s.songId == "night_drive");
            close(popup, SongbookScene.NEW_SONGS);
            Kit.tap(SongbookScene.button(row, "Play"));
            played("night_drive");
        }

        [Fact]
        public void AnOpenedNotificationTakesTheSongListToTheChallengeOnce()
        {
            Kit.startServer();
            PlayerPrefs.SetInt("played_before", 1);
            SongbookScene.register();
            ChallengeScenes.registerChallenge();
            SongbookScene.claimedDailyReward();
            // The opened notification is queued before the boot starts, so the song list goes on
            // to the challenge.
            OneSignal.standInOpenNotification("The weekly challenge has started", null);
            startBoot();
            Kit.shown<ChallengeScene>(1200);
            // A later visit to the song list stays there.
            SongbookScene.open();
            StandIn.RunSeconds(2);
            // The jump happens only once: opening the list again stays on it.
            Assert.Null(Object.FindObjectOfType<ChallengeScene>());
        }
    }
}
