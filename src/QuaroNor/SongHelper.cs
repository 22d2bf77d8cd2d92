/*
 * Manages song files, unlock flags and start analytics through static methods and PlayerPrefs.
 * loadSong either calls back at once or downloads the track and audio files in parallel coroutines
 * on GameSystem.instance while an additively loaded progress scene is shown. Both completion
 * handlers report to onDownloadComplete, which stores the revision and closes the dialog once both
 * succeed. showLoadingProgress restarts a 10-second watchdog whenever audio progress moves, and
 * waitForDownload aborts everything when it fires. The static fields downloadCallback, hiding,
 * lastProgress and waitCoroutine are shared across these steps, and a second loadSong overwrites
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Firebase.RemoteConfig;
using Lean.Localization;
using QuaroNor;
using QuaroNor.UI;

namespace QuaroNor
{
	public class SongHelper
	{
		/// <summary>
		/// Set by loadSong and invoked only after the dialog closes on a full success.
		/// </summary>
		private static System.Action downloadCallback;
		public const string PREFS_KEY_UNLOCKED_BY_ADS = "prefs_unlocked_by_ads";
		public const string PREFS_NEW_SONG_UNPLAYED = "prefs_new_song_unplayed";
		/// <summary>
		/// True while the dialog is being closed after a failure; onDownloadComplete ignores
		/// reports meanwhile, and the closeDialog callbacks clear it.
		/// </summary>
		private static bool hiding;
		public const int UNLOCK_BY_ADS_EXPIRED_TIME = 30; // minutes

		private static void Log(object message)
		{
			Utils.Log ("SongHelper", message);
		}

		public static void loadSong(SongData songData, System.Action callback)
		{
			Log ("loadSong: " + songData.file);

			// A revision of -99 marks a song that needs no files, so nothing is checked or
			// downloaded.
			if (songData.revision == -99) {
				Log ("load song local");
				callback ();
				return;
			}

			string trackFile = Path.Combine (Application.persistentDataPath, songData.file) + ".bytes";
            string audioFile = Path.Combine(Application.persistentDataPath, songData.mp3) + ".mp3";

            // Files are reused only if both exist and the stored revision matches, e.g. files on
            // disk with stored revision 2 but songData.revision 3 are fetched again. The revision
            // is written only after both downloads succeed.
            if (File.Exists (trackFile) && File.Exists (audioFile) && (songData.revision == PlayerPrefs.GetInt ("revision_" + songData.file, 0))) {
                Log ("load downloaded file");
    			callback ();
            }
            else {
                Log ("download file");

				downloadCallback = callback;

				bool completeFileTrack = false;
				bool completeFileAudio = false;
				bool failed = false;

				// Audio and track download in parallel; each completion handler reports its own
				// flag and whether every file so far succeeded, and the dialog closes only once
				// both are true.
				GameSystem.instance.StartCoroutine (showDialogDownloadProgress (songData.title));
				// Only the audio download passes a WWW progress callback, so the progress bar and
				// stall watchdog follow the audio file alone.
				GameSystem.instance.StartCoroutine(DownloadHelper.download(songData.urlAudio, audioFile, delegate (WWW www) {
                    GameSystem.instance.StartCoroutine(showLoadingProgress (www));
				}, delegate(bool isSuccess) {
					completeFileAudio = true;
					// failed is captured by both handlers, so once either download fails, the
					// other's later report also carries failure.
					failed |= !isSuccess;
					onDownloadComplete (songData, !failed, completeFileTrack, completeFileAudio);
				}));

				Log (songData.urlTrack);
				GameSystem.instance.StartCoroutine(DownloadHelper.download(songData.urlTrack, trackFile, delegate(bool isSuccess) {
					completeFileTrack = true;
					failed |= !isSuccess;
					onDownloadComplete(songData, !failed, completeFileTrack, completeFileAudio);
				}));
            }
		}
			
		static IEnumerator showDialogDownloadProgress(string songTitle) {
			yield return SceneManager.LoadSceneAsync ("TwistTheBall-PlatformJumper/Scene/LoadingSong", LoadSceneMode.Additive);
			UnityEngine.Object.FindObjectOfType<LoadingProgress> ().setSongTitle (songTitle);

			// If a failure started closing things before this scene finished loading, the dialog
			// that just appeared is closed again.
			if (hiding && UnityEngine.Object.FindObjectOfType<LoadingProgress> () != null) {
				UnityEngine.Object.FindObjectOfType<LoadingProgress> ().closeDialog(delegate() {
					hiding = false;
				});
			}
		}
		static float lastProgress = 0;
		static Coroutine waitCoroutine;
		static void onDownloadComplete(SongData songData, bool isSuccess, bool completeFileTrack, bool completeFileAudio)
		{
			if (hiding)
				return;
				
			if (isSuccess)
			{
				if (completeFileAudio && completeFileTrack)
				{
					// Recording the revision here is what lets loadSong treat both files as
					// current next time.
					PlayerPrefs.SetInt("revision_" + songData.file, songData.revision);
					// Stopping the watchdog keeps it from showing a network error after a success.
					if (waitCoroutine != null)
					{
						GameSystem.instance.StopCoroutine(waitCoroutine);
						waitCoroutine = null;
					}

					UnityEngine.Object.FindObjectOfType<LoadingProgress> ().closeDialog(delegate() {
						if (downloadCallback != null)
							downloadCallback();
					});
				}
				else
				{
					Log("wait for another file");
				}
			}
			else 
			{
                Log("download track file error");

				// The error appears only once both handlers have reported, so one failure does not
				// close the dialog while the other file is still downloading.
				if (completeFileAudio && completeFileTrack)
				{
					hiding = true;
					if (UnityEngine.Object.FindObjectOfType<LoadingProgress> () != null) {
						UnityEngine.Object.FindObjectOfType<LoadingProgress> ().closeDialog(delegate() {
							hiding = false;
						});
					}

                    DialogUtil.showDialogConfirm (LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText ("network_error_msg"), LeanLocalization.GetTranslationText ("ok"));
                }

				// Clearing isAnimating lets the songbook accept taps again, since
				// SongHolder.onClickButtonPlay returns early while it is set.
				if (UnityEngine.Object.FindObjectOfType<Songbook> () != null) {
					UnityEngine.Object.FindObjectOfType<Songbook> ().isAnimating = false;
				}
            }
        }

		static IEnumerator showLoadingProgress(WWW www)
		{
			// Any first reading differs, so the stall timer starts with each download.
			lastProgress = -1;
			while (!www.isDone) {
				if (UnityEngine.Object.FindObjectOfType<LoadingProgress> () != null) {
					UnityEngine.Object.FindObjectOfType<LoadingProgress> ().setProgress (www.progress);
				}

				// Each change restarts the 10-second timer, so the watchdog fires only after 10
				// seconds with no change, sampled every 0.1 s.
				if (www.progress != lastProgress) {
					if (waitCoroutine != null) {
						GameSystem.instance.StopCoroutine (waitCoroutine);
					}
					waitCoroutine = GameSystem.instance.StartCoroutine (waitForDownload ());
				}
				lastProgress = www.progress;

				yield return new WaitForSeconds (0.1f);
			}
		}

		static IEnumerator waitForDownload() {
			yield return new WaitForSeconds (10);

			// Stops every coroutine on GameSystem.instance, including both downloads and the
			// progress loop.
			GameSystem.instance.StopAllCoroutines ();
			waitCoroutine = null;

			if (UnityEngine.Object.FindObjectOfType<LoadingProgress> () != null) {
				UnityEngine.Object.FindObjectOfType<LoadingProgress> ().closeDialog (delegate() {
					hiding = false;
				});
			}
            DialogUtil.showDialogConfirm (LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText ("network_error_msg"), LeanLocalization.GetTranslationText ("ok"));
			if (UnityEngine.Object.FindObjectOfType<Songbook> () != null) {
				UnityEngine.Object.FindObjectOfType<Songbook> ().isAnimating = false;
			}
        }

		public static void cancelDownload() {
			GameSystem.instance.StopAllCoroutines ();
			// Clearing the reference keeps onDownloadComplete from stopping a coroutine that has
			// already ended.
			if (waitCoroutine != null) {
				GameSystem.instance.StopCoroutine (waitCoroutine);
				waitCoroutine = null;
			}
		}

		public static bool isUnlockedByWatchingAds(string songId) {
			// Ad and diamond unlocks share this key; 1 means unlocked and a missing key reads as
			// 0.
			return (PlayerPrefs.GetInt (PREFS_KEY_UNLOCKED_BY_ADS + songId, 0) == 1);
		}

		public static void setUnlockedByWatchingAds(string songId) {
			PlayerPrefs.SetInt (PREFS_KEY_UNLOCKED_BY_ADS + songId, 1);
			PlayerPrefs.Save ();
			// Also reports the unlock through ParseClient; unlockAdSongsInLocal writes the same
			// flag without that call.
			ParseClient.addUnlockedSong(songId);
		}

		public static bool isUnlockedByDiamond(string songId) {
			return isUnlockedByWatchingAds (songId);
		}

		public static void setUnlockedByDiamond(string songId) {
            setUnlockedByWatchingAds (songId);
		}

		public static void unlockAdSongsInLocal(List<string> songIds) {
			// A null or empty list changes nothing; otherwise prefs are saved once after all flags
			// are set.
			if (songIds != null && songIds.Count > 0) {
				foreach (string songId in songIds) {
					PlayerPrefs.SetInt (PREFS_KEY_UNLOCKED_BY_ADS + songId, 1);
				}
				PlayerPrefs.Save ();
			}
		}

		public static void setUnlocked30Mins(string songId)
		{
			// Stores local time as text; isUnlocked30Mins and SongHolder parse it back as the
			// start.
			PlayerPrefs.SetString("30mins_unlocked_" + songId, DateTime.Now.ToString());
			PlayerPrefs.Save ();
		}

		public static bool isUnlocked30Mins(string songId)
		{
			string startTimeStr = PlayerPrefs.GetString ("30mins_unlocked_" + songId, null);
			if (string.IsNullOrEmpty (startTimeStr))
				return false;
			
			try {
				DateTime startTime = DateTime.Parse (startTimeStr);
				TimeSpan timeSpan = DateTime.Now.Subtract (startTime);
				// The limit is inclusive: a start at 10:00 still counts at 10:30 and not at 10:31.
				// A string that fails to parse falls through to false.
				return timeSpan.TotalMinutes <= 30;
			} catch (Exception) {
			}

			return false;
		}

		//New song
		public static void setUnplayedForNewSong(SongData songData)
		{
			// The key holds 0 for never seen, 1 for installed but unplayed and 10 for played.
			int cur = PlayerPrefs.GetInt (PREFS_NEW_SONG_UNPLAYED + songData.songId, 0);
			// A played song is never marked new again, and repeated calls skip the save.
			if (cur != 10 && cur != 1) {		// 10 -> Already played
				PlayerPrefs.SetInt (PREFS_NEW_SONG_UNPLAYED + songData.songId, 1);
				PlayerPrefs.Save ();
			}
		}

		public static void setPlayedForNewSong(SongData songData)
		{
			// Only the step from 1 to 10 is made; songs never marked unplayed stay at 0.
			if (songData.isNewSong && PlayerPrefs.GetInt (PREFS_NEW_SONG_UNPLAYED + songData.songId, 0) == 1) {
				PlayerPrefs.SetInt (PREFS_NEW_SONG_UNPLAYED + songData.songId, 10);
				PlayerPrefs.Save ();
			}
		}

		public static bool isNewSongPlayed(SongData songData)
		{
			return PlayerPrefs.GetInt (PREFS_NEW_SONG_UNPLAYED + songData.songId, 0) == 10;
		}

		public static bool isNewSongInstalled(SongData songData)
		{
			return PlayerPrefs.GetInt (PREFS_NEW_SONG_UNPLAYED + songData.songId, 0) != 0;
		}

		public static string currentUnlockedType = "default";

		public static void logEventSongStart(SongData songData, string unlockedType = "default") {
			FirebaseEventBuilder eventBuilder = new FirebaseEventBuilder("song_start")
				.addDoubleValue("level", songData.sortIndex)
				.addStringValue("song_id", songData.songId)
				.addStringValue("name", songData.title)
				.addStringValue("unlock", unlockedType)
				.addStringValue("location", GameSystem.currentScene);
			RubyAnalytics.logFirebaseEvent (eventBuilder);
			// Kept static so the unlock type of the latest start stays readable after the event is
			// sent.
			currentUnlockedType = unlockedType;
			// A second event without parameters is named after the song id.
			RubyAnalytics.logFirebaseEvent (new FirebaseEventBuilder("song_start_" + songData.songId));
		}
    }
}
