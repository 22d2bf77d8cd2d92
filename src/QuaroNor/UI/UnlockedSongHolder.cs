/*
 * A row for one unlocked song that shows its title. On play it stops any preview, marks a new song
 * as played and loads the game scene for the current theme, but only after the dialog and songbook
 * animations finish.
 */
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public class UnlockedSongHolder : SongHolderGeneral
    {
        public Text textSongTitle;

        /// <summary>
        /// Must run before any preview or play on this row, since the base class reads songData.
        /// </summary>
        internal void setSongData(SongData songData)
        {
            this.songData = songData;
            textSongTitle.text = songData.title;
            onSetSongData();
        }

        public override void onClickButtonPlay()
        {
            // Ignored while the songbook animates; the flag is set just below, so repeated taps
            // are ignored once play starts.
            if (!FindObjectOfType<Songbook>().isAnimating)
            {
                RubyAnalytics.logEventAction("all_song_play_count", "song_title", songData.title);
                print("play: " + songData.file);
                // The game reads the chosen song from here before any loading starts.
                GameManager.songData = songData;
                SongPreviewer.instance.stop();

                SoundManager.playSoundOnClick();
                FindObjectOfType<Songbook>().isAnimating = true;
                // The steps run strictly in sequence: song load, game mode, dialog close, songbook
                // fade, then scene load.
                SongHelper.loadSong(songData, delegate
                {
                    GameManager.setGameMode(GameMode.NORMAL);
                    FindObjectOfType<UnlockedSongScene>().closeDialog(delegate
                    {
                        FindObjectOfType<Songbook>().startDisappearanceEffect(delegate
                        {
                            // The new-song flag is written only after both closing animations,
                            // right before the scene load.
                            if (songData.isNewSong)
                            {
                                SongHelper.setPlayedForNewSong(songData);
                            }

                            // THEME_1 loads the first scene; any other value loads the second.
                            string levelName = GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
                            SceneManager.LoadSceneAsync(levelName);
                        });
                    });
                });
            }
        }
    }
}
