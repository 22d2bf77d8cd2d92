using System.Collections.Generic;
using System.Linq;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start, and the main loop as a player runs it: the song list, unlocking and
    /// playing songs, the result screen, new songs.</summary>
    public class MainLoopTests : EngineTest
    {
        static bool active(GameObject go) { return go.activeInHierarchy; }

        /// <summary>What the host does on a device start: the boot scene's object.</summary>
        static void startBoot()
        {
            var boot = new GameObject("LoadingScene");
            boot.AddComponent<LoadingScene>().progress = Kit.text("Progress", boot.transform);
        }

        [Fact]
        public void TheBootChainGoesToTheFirstSongOnAFirstRunAndToTheSongListOnALaterOne()
        {
            Kit.startServer();
            var loaded = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
            startBoot();
            Assert.True(Kit.until(() => loaded.Count == 1, 600));
            Assert.Equal(Scenes.THEME1, loaded[0]);
            Assert.Equal("sunrise_steps", GameManager.songData.songId);
            Assert.True(Kit.until(() => PlayerPrefs.HasKey("song_list_from_server") && StandIn.PendingWebRequests == 0, 600));

            startBoot();
            Assert.True(Kit.until(() => loaded.Count == 2, 600));
            Assert.Equal(SongbookScene.SONGBOOK, loaded[1]);
            Assert.Contains(SongData.songList, s => s.songId == "morning_run");
        }

        [Fact]
        public void TheSongListShowsEachSongsLockTheStarsAndDiamondsAndPreviewsTheNextSong()
        {
            Scenes.boot();
            SongbookScene.register();
            Score.checkToSaveScore("Songs/sunrise_steps", 60);
            Score.saveBestStars("Songs/sunrise_steps", 2);
            SongHelper.unlockAdSongsInLocal(new List<string> { "tidal_echo" });
            User.main.countStars();
            User.main.diamonds = 30;
            Songbook songbook = SongbookScene.open();

            var rows = songbook.verticleGroup.GetComponentsInChildren<SongHolder>().Where(h => h.gameObject.activeSelf);
            Assert.Equal(SongData.songList.Where(s => s.songId != SongData.END_LESS).Select(s => s.title), rows.Select(h => h.title.text));
            SongHolder played = SongbookScene.row("sunrise_steps");
            Assert.True(active(played.buttonPlay));
            Assert.Equal(2, played.starLevel.GetComponentsInChildren<Image>().Count(i => i.sprite != null && i.sprite.name == "ic_star_effect"));
            Assert.True(active(SongbookScene.row("tidal_echo").buttonPlay));
            SongHolder byStars = SongbookScene.row("paper_lantern");
            Assert.False(active(byStars.buttonPlay));
            Assert.Equal("Get 3 stars to unlock", byStars.descriptionText.GetComponent<Text>().text);
            Assert.True(active(byStars.btnUnlock));
            SongHolder byDiamonds = SongbookScene.row("crystal_drops");
            Assert.Equal("Pay diamonds to unlock", byDiamonds.descriptionText.GetComponent<Text>().text);
            Assert.Equal("50", byDiamonds.btnUnlock.GetComponentInChildren<Text>().text);
            Assert.Equal("2", songbook.avatarGroup.GetComponentInChildren<StarUIDirector>().GetComponentInChildren<Text>().text);
            Assert.Equal("30", songbook.diamondGroup.GetComponentInChildren<DiamondUIDirector>().GetComponentInChildren<Text>().text);

            Assert.Equal("Tidal Echo", songbook.itemNextSong.title.text);
            Assert.Equal("tidal_echo", SongPreviewer.instance.previewData.songData.songId);
            Assert.True(active(songbook.itemNextSong.iconPlaying));
            float time = SongPreviewer.instance.previewData.time;
            StandIn.RunSeconds(1);
            Assert.True(SongPreviewer.instance.previewData.time > time);
        }
    }
}
