/*
 * Each case builds the objects it needs, drives one of the game's own helpers the way a screen
 * would, and checks what the player would see or what the helper passed on. The cases cover the
 * diamond balance and its counters, the song catalogue, the dialog scene, the popup and action
 * queues, and event delivery. Several helpers keep static state, such as User.main, Diamond's
 * continue price, SongData.songList and PopupQueue. Later assertions in a case therefore depend on
 * the calls made earlier in that same case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaroNor;
using QuaroNor.UI;
using TapBattle;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's own helpers that the screens rest on.</summary>
    public class OwnClassesTests : EngineTest
    {
        [Fact]
        public void DiamondsChangedThroughDiamondReachTheUserAndTheCounters()
        {
            // The main user must exist first, because the diamond updates change
            // User.main.diamonds and the counter shows that value.
            User.initializeMainUser();
            // The group gets Icon and Count children before DiamondUIDirector is added, and Count
            // is the Text read back after a frame.
            var counter = Kit.obj("DiamondGroup");
            Kit.obj("Icon", counter.transform);
            var count = Kit.text("Count", counter.transform);
            counter.AddComponent<DiamondUIDirector>();
            StandIn.Frame();
            Assert.Equal("0", count.text);

            Diamond.updateUserDiamond(50);
            Diamond.updateUserDiamond(-15);
            // The balance goes 0 + 50 - 15 = 35, and the counter text shows it only after
            // updateAllObjects refreshes the counters.
            DiamondUIDirector.updateAllObjects();
            Assert.Equal(35, User.main.diamonds);
            Assert.Equal("35", count.text);

            // After init, 35 diamonds cover the base continue price.
            Diamond.init();
            Assert.True(Diamond.canContinueWithDiamond());
            // Each update doubles what 35 diamonds must cover, and 35 then falls short.
            Diamond.updateDiamondNeedContinue();
            Assert.Equal(2 * Diamond.BASE_PRICE_TO_CONTINUE, Diamond.diamondNeedToContinue);
            Assert.False(Diamond.canContinueWithDiamond());
            // A second init keeps the raised price, and only resetDiamondNeedContinue brings back
            // a price that 35 covers.
            Diamond.init();
            Assert.Equal(2 * Diamond.BASE_PRICE_TO_CONTINUE, Diamond.diamondNeedToContinue);
            Diamond.resetDiamondNeedContinue();
            Assert.True(Diamond.canContinueWithDiamond());
        }

        [Fact]
        public void TheCatalogueBuildsInStarOrderAndMergesTheServerList()
        {
            // buildSongList reads the cached server reply under this key. The entries give no
            // file, so the expected file "encrypted/late" is built from the songId.
            PlayerPrefs.SetString("song_list_from_server", "{\"result\":[" +
                "{\"songId\":\"late\",\"title\":\"Late\",\"starsToUnlock\":9,\"sortIndex\":7,\"revision\":2}," +
                "{\"songId\":\"early\",\"title\":\"Early\",\"starsToUnlock\":0,\"sortIndex\":6,\"revision\":2}]}");
            SongData.buildSongList();
            List<SongData> songs = SongData.songList;

            // The endless entry is always placed last, outside the star ordering, so the order
            // check stops before it.
            Assert.Equal(SongData.END_LESS, songs.Last().songId);
            Assert.NotEqual(SongData.END_LESS, songs.First().songId);
            // Adjacent pairs are checked up to the one before last, so starsToUnlock never drops
            // across the list.
            for (int i = 1; i < songs.Count - 1; i++) Assert.True(songs[i - 1].starsToUnlock <= songs[i].starsToUnlock);
            Assert.Contains(songs, s => s.type == "ads");
            Assert.Contains(songs, s => s.type == "diamonds");
            SongData late = songs.Single(s => s.songId == "late");
            Assert.Equal("encrypted/late", late.file);
            Assert.False(late.isLocalSong());
            Assert.True(songs.First().isLocalSong());
            // "early" (0 stars) must come before "late" (9 stars), whatever their sortIndex.
            Assert.True(songs.IndexOf(songs.Single(s => s.songId == "early")) < songs.IndexOf(late));

            var pushed = new SongData { songId = "pushed", title = "Pushed", starsToUnlock = 1, file = "encrypted/pushed" };
            // A song pushed in and then rebuilt must show up exactly once, neither dropped nor
            // duplicated.
            SongData.AddToListNewSong(pushed);
            SongData.buildSongList();
            Assert.Single(SongData.songList, s => s.songId == "pushed");
        }

        [Fact]
        public void DialogUtilOpensTheDialogSceneAndItsButtonsRunTheirActions()
        {
            // The dialog scene is registered before showDialog2Buttons so that it can load.
            UiScenes.registerDialog();
            string chosen = null;
            DialogUtil.showDialog2Buttons("Quit", "Leave the game?", "No", "Yes")
                .setOnButton1Click(() => chosen = "no")
                .setOnButton2Click(() => chosen = "yes");
            // The scene loads over several frames, so this waits for both buttons.
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 2, 10));
            Assert.Equal("Leave the game?", UnityEngine.Object.FindObjectOfType<DialogSampleScript>().dialogBody.text);

            // Index 1 is the second button, "Yes", whose action sets "yes".
            Kit.tap(UiScenes.dialogButtons()[1]);
            Assert.Equal("yes", chosen);
            // After the tap the dialog scene unloads by itself.
            Assert.True(Kit.until(() => !SceneManager.GetSceneByName(UiScenes.DIALOG).isLoaded, 60));
        }

        [Fact]
        public void ThePopupQueueShowsOnePopupAfterAnother()
        {
            var shown = new List<string>();
            Action dismissFirst = null;
            // The first popup keeps its dismiss callback, and the second stays queued until that
            // callback runs.
            PopupQueue.enqueue(new DelegatePopup().delegateShow(onDismiss => { shown.Add("daily"); dismissFirst = onDismiss; }));
            PopupQueue.enqueue(new DelegatePopup().delegateShow(onDismiss => shown.Add("new songs")));
            Assert.Equal(new[] { "daily" }, shown);
            dismissFirst();
            // A repeated dismiss must not show anything more, so "new songs" appears once.
            dismissFirst();
            Assert.Equal(new[] { "daily", "new songs" }, shown);
        }

        /// <summary>
        /// The listener implements two event interfaces, but the case registers it only for
        /// GameEvent.
        /// </summary>
        class Listener : EventListener<GameEvent>, EventListener<ComboGainEvent>
        {
            public readonly List<string> heard = new List<string>();
            public void OnEvent(GameEvent e) { heard.Add(e.EventName); }
            public void OnEvent(ComboGainEvent e) { heard.Add("combo " + e.combo); }
        }

        [Fact]
        public void EventsReachRegisteredListenersUntilTheyUnregister()
        {
            var listener = new Listener();
            EventRegister.StartEventListener<GameEvent>(listener);
            EventManager.TriggerEvent(new GameEvent("GameOver"));
            // The combo event is not heard, because only the GameEvent registration was made.
            EventManager.TriggerEvent(new ComboGainEvent(2));
            EventRegister.StopEventListener<GameEvent>(listener);
            // After StopEventListener, "GameComplete" no longer arrives.
            EventManager.TriggerEvent(new GameEvent("GameComplete"));
            Assert.Equal(new[] { "GameOver" }, listener.heard);
        }

        [Fact]
        public void TheActionQueueRunsOneActionAtATime()
        {
            var queue = new ActionQueue();
            var started = new List<int>();
            var completions = new List<Action>();
            for (int i = 0; i < 3; i++)
            {
                // The loop variable is copied so that each closure records its own index rather
                // than the final one.
                int n = i;
                queue.enqueue(new DelegateAction().delegateStart(onComplete => { started.Add(n); completions.Add(onComplete); }));
            }
            Assert.Equal(new[] { 0 }, started);
            completions[0]();
            // Calling the first completion twice must start only the next action, not the third.
            completions[0]();
            Assert.Equal(new[] { 0, 1 }, started);
            completions[1]();
            Assert.Equal(new[] { 0, 1, 2 }, started);
        }
    }
}
