/*
 * Each case boots the game, starts a round through Scenes, and feeds touches note by note. It then
 * checks the GameEvent names, score, checkpoints, the Summary screen, saved bests and diamond
 * balance. The class listens for GameEvent itself and collects each event name in order. The
 * revive case also boots the ads, purchase and store scenes, so the Summary's diamond button can
 * open the store and a queued successful purchase can pay for the continue.
 */
using System.Collections.Generic;
using System.Linq;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using TapBattle;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class RoundTests : EngineTest, EventListener<GameEvent>
    {
        /// <summary>
        /// xUnit makes a fresh instance for each case, so this list holds only the events of one
        /// round.
        /// </summary>
        readonly List<string> events = new List<string>();

        void EventListener<GameEvent>.OnEvent(GameEvent e) { events.Add(e.EventName); }

        /// <summary>
        /// The game is booted before the listener is registered and the round is started. The round
        /// must already be playing when this returns.
        /// </summary>
        GameManager startRound(string songId, GameMode mode)
        {
            Scenes.boot();
            EventRegister.StartEventListener<GameEvent>(this);
            GameManager game = Scenes.startRound(songId, mode);
            Assert.True(GameManager.isPlaying);
            return game;
        }

        [Fact]
        public void PlayingASongToItsEndCompletesItAndSummaryShowsTheResult()
        {
            GameManager game = startRound("sunrise_steps", GameMode.NORMAL);
            int notes = game.mainTrack.notes.Count;
            // Every note from the first to the last is hit on its correct side.
            Scenes.playNotes(game, 0, notes);

            Assert.Equal(new[] { "GameComplete" }, events);
            // Finishing the song passes all three checkpoints.
            Assert.Equal(3, game.getCheckpoint());
            // 26 perfect landings: 1 point each, +1 per combo level (a level per 4 in a row, up to 3).
            Assert.Equal(3 * 1 + 4 * 2 + 4 * 3 + 15 * 4, game.lastScore);
            Assert.True(StandIn.RunUntil(() => Object.FindObjectOfType<Summary>() != null, 120));
            Summary summary = Object.FindObjectOfType<Summary>();
            // Revive is offered anywhere past revive_condition (remote config), even at the end.
            Assert.True(Kit.until(() => summary.btnNoThanks.activeInHierarchy, 300));
            // Declining the revive lets the summary count up the final score.
            Kit.tap(summary.btnNoThanks.GetComponent<Button>());
            // 3·1 + 4·2 + 4·3 + 15·4 = 3 + 8 + 12 + 60 = 83.
            Assert.True(StandIn.RunUntil(() => summary.score.text == "83", 600));
            StandIn.RunSeconds(2);

            // The best score and stars are saved under the song's file.
            Assert.Equal(83, Score.loadBestScore(GameManager.songData.file));
            Assert.Equal(3, Score.loadBestStars(GameManager.songData.file));
            Assert.All(Enumerable.Range(0, 3), i => Assert.True(summary.starGroup.GetChild(i).GetChild(0).gameObject.activeSelf));
            // 3 collected + 2 per star + 6 for combo level 3 + new score + new stars.
            Assert.Equal("+17", summary.transformDiamondReward.GetComponentInChildren<Text>().text);
            Assert.Equal(17, User.main.diamonds);
            Assert.Equal("100%", summary.textCompletion.text);
        }

        [Fact]
        public void AWrongTouchEndsTheRoundAndARevivePaidWithDiamondsGoesOnFromTheCheckpoint()
        {
            GameManager game = startRound("sunrise_steps", GameMode.NORMAL);
            var notes = game.mainTrack.notes;
            int checkpoint = game.mainTrack.checkPoints[0];
            // Notes up to just before checkpoint + 3 are hit, then the next touch goes to the
            // wrong side (1 - side flips 0 and 1).
            Scenes.playNotes(game, 0, checkpoint + 3);
            Scenes.touch(1 - notes[checkpoint + 3].side);

            Assert.Equal(new[] { "GameOver" }, events);
            // Only the first checkpoint was passed before the miss.
            Assert.Equal(1, game.getCheckpoint());
            Assert.True(StandIn.RunUntil(() => Object.FindObjectOfType<Summary>() != null, 120));
            Summary summary = Object.FindObjectOfType<Summary>();
            Assert.True(Kit.until(() => summary.btnContinueDiamond.activeInHierarchy, 120));
            Assert.True(summary.uiState1.activeSelf);
            // Too few diamonds open the store; a paid pack closes it and pays the revive.
            AdsPurchaseTests.boot();
            ShopScenes.registerStore();
            // The score after the first eight notes, 3 + 8 + 3 = 14, is what the HUD must show
            // after the revive.
            int scoreAtCheckpoint = 3 * 1 + 4 * 2 + 1 * 3;
            Kit.tap(summary.btnContinueDiamond.GetComponent<Button>());
            var store = Kit.shown<DialogDiamondStoreScript>();
            Assert.True(Kit.until(() => Object.FindObjectsOfType<ItemBuyDiamond>().Length == 2, 30));
            Assert.Equal("You need 20 more diamonds to continue", store.requireTitle.GetComponent<Text>().text);
            StandInStore.succeedNextPurchase();
            // Buying the X100 pack: whatever the starting balance b, the price is b + 20, so b +
            // 100 - (b + 20) = 80 remains.
            Kit.tap(SongbookScene.button(Object.FindObjectsOfType<ItemBuyDiamond>().Single(r => r.textValue.text == "X100"), "Buy"));

            // A paid revive unloads the summary and destroys the store, which Unity then reports
            // as null.
            Assert.True(StandIn.RunUntil(() => !SceneManager.GetSceneByName(Scenes.SUMMARY).isLoaded, 300));
            Assert.True(Kit.until(() => store == null, 120));
            Assert.Equal(80, User.main.diamonds);
            Assert.Equal(1, game.timeContinue);
            StandIn.RunSeconds(0.5f);
            // The first touch resumes play, and song time is back at the checkpoint note's time to
            // two decimals.
            Scenes.touch(0);
            Assert.Equal(notes[checkpoint].time, Scenes.songTime(), 2);
            Assert.Equal(scoreAtCheckpoint.ToString(), GameObject.Find("Score").GetComponent<Text>().text);
            // Play goes on from the note after the checkpoint up to the end.
            Scenes.playNotes(game, checkpoint + 1, notes.Count);
            Assert.Equal(new[] { "GameOver", "GameContinue", "GameComplete" }, events);
            Assert.Equal(3, game.getCheckpoint());
        }

        [Fact]
        public void AnEndlessRoundLapsFasterUntilANoteIsMissed()
        {
            GameManager game = startRound(SongData.END_LESS, GameMode.ENDLESS);
            int notes = game.mainTrack.notes.Count;
            Scenes.playNotes(game, 0, notes);
            // One full pass counts as a lap instead of completing the song, so no GameEvent is
            // raised.
            Assert.Equal(1, game.endlessLap);
            Assert.Empty(events);
            Assert.Equal("Speed + 10%", game.canvasManager.textIncreasedSpeed.text);
            // The lap raises a base speed of 8 by 10%.
            Assert.Equal(8 * 1.1f, GameManager.gameSpeed, 3);
            int lapScore = game.canvasManager.getPoint();

            Scenes.playNotes(game, 0, 2);
            // Two notes add 8, so each scores 1 + 3. The combo level of 3 carries over into the
            // new lap.
            Assert.Equal(lapScore + 8, game.canvasManager.getPoint());
            StandIn.RunSeconds(2); // no touch for the third note
            Assert.Equal(new[] { "GameOver" }, events);
            // Missing a note ends the round without counting another lap.
            Assert.Equal(1, game.endlessLap);
        }

        [Fact]
        public void APreviewFromASongRowPulsesTheNewBadgeOnItsNotes()
        {
            Scenes.boot();
            SongData song = SongData.songList.First(s => s.songId == "paper_lantern");
            // Marking the song new makes the holder show iconNew, which the preview should pulse.
            song.isNewSong = true;
            // The row stays inactive while the holder's fields are assigned, so Unity's deferred
            // Awake and OnEnable see them set once the row is activated.
            GameObject row = Kit.inactive("Row");
            var holder = row.AddComponent<UnlockedSongHolder>();
            holder.textSongTitle = Kit.text("Title", row.transform);
            holder.previewProgress = Kit.obj("Progress", row.transform, typeof(Image));
            holder.discRotateOverTime = Kit.obj("Disc", row.transform, typeof(RotateOverTime)).GetComponent<RotateOverTime>();
            holder.iconNew = Kit.obj("New", row.transform);
            row.SetActive(true);
            holder.setSongData(song);

            holder.OnClickButtonPreview();
            PreviewData preview = SongPreviewer.instance.previewData;
            Assert.NotNull(preview);
            // The same track is decoded here only to learn the note times.
            var notes = SongModel.Song.fromEncryptedFile(holder, song).tracks[0].notes;
            float biggest = 1;
            // Frames run until the preview is 0.2 s past note 4, keeping the largest badge scale
            // seen from its resting 1.
            StandIn.RunUntil(() => { biggest = Mathf.Max(biggest, holder.iconNew.transform.localScale.x); return preview.time > notes[4].time + 0.2f; });
            // Note 4 is the last note played on the first track.
            Assert.Equal(4, preview.playedNoteIndexes[0]);
            Assert.True(biggest > 1.05f);
            Assert.True(holder.previewProgress.GetComponent<Image>().fillAmount > 0);

            // Stopping the preview clears its data and halts the disc rotation.
            SongPreviewer.instance.stopAndDispatchStopEvent();
            Assert.Null(SongPreviewer.instance.previewData);
            Assert.False(holder.discRotateOverTime.enabled);
        }
    }
}
