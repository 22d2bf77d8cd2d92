/*
 * Drives one song card: setData binds a SongData, the zoom methods animate disc, title and play
 * button in and out, and the play button loads the song and hands off to the Songbook's
 * disappearance effect before the gameplay scene loads. The preview button toggles playback
 * through SongPreviewer with one PreviewData kept per card, and while it plays each note pulses
 * the disc background, the play button and a heart-rate icon if one exists. Encrypted songs are
 * tracked by a coroutine over the first track's notes, which at the end stops and resets the
 * preview and retries it three seconds later.
 */
using System.Collections;
using DG.Tweening;
using QuaroNor;
using QuaroNor.UI;
using SongModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI {
	public class ItemNextSong : MonoBehaviour {
		public Text title;

		public Transform disc;
		public Transform buttonPlay;
		public RotateOverTime discRotateOverTime;
		public Transform discZoomingBg;

		public GameObject iconPlaying;
		public GameObject iconUnplaying;

		SongData songData;
		bool isPreviewing;
		bool isPausedByUser;
		/// <summary>
		/// Created on the first preview and reused afterwards, so its state is kept between plays
		/// unless reset.
		/// </summary>
		PreviewData previewData;

		public AudioClip audioOnClickButtonPlay;

		internal void setDisappeared()
		{
			// Matches zoomOut's end state (scale 0.2, alpha 0) so zoomIn can start from it.
			disc.transform.localScale = Vector3.one * 0.2f;
			title.transform.localScale = Vector3.one * 0.2f;
			buttonPlay.transform.localScale = Vector3.one * 0.2f;
			disc.GetComponent<CanvasGroup>().alpha = 0;
			title.color = new Vector4(1, 1, 1, 0);
			buttonPlay.GetComponent<CanvasGroup>().alpha = 0;
		}

		/// <summary>
		/// Staggered entrance over 0.3 s each: the disc starts at once, the title after 0.15 s and
		/// the button after 0.21 s; onComplete hangs on the button's scale tween, so it fires at
		/// about 0.51 s.
		/// </summary>
		public void zoomIn(TweenCallback onComplete) {
			var timeAnimation = 0.3f;
			disc.DOScale(1, timeAnimation);
			disc.GetComponent<CanvasGroup>().DOFade(1, timeAnimation);

			title.transform.DOScale(1, timeAnimation).SetDelay(0.5f * timeAnimation);
			title.DOFade(1, timeAnimation).SetDelay(0.5f * timeAnimation);

			buttonPlay.GetComponent<CanvasGroup>().DOFade(1, timeAnimation).SetDelay(0.7f * timeAnimation);
			buttonPlay.transform.DOScale(1, timeAnimation).SetDelay(0.7f * timeAnimation).OnComplete(onComplete);
		}
		public void zoomOut(TweenCallback onComplete) {
			var timeAnimation = 0.2f;
			// Reverse stagger over 0.2 s each: the button starts at once, the title after 0.06 s
			// and the disc after 0.14 s; onComplete hangs on the disc, the last to finish at about
			// 0.34 s.
			disc.DOScale(0.2f, timeAnimation).SetDelay(0.7f * timeAnimation).OnComplete(onComplete);
			disc.GetComponent<CanvasGroup>().DOFade(0, timeAnimation).SetDelay(0.7f * timeAnimation);

			title.transform.DOScale(0.2f, timeAnimation).SetDelay(0.3f * timeAnimation);
			title.DOFade(0, timeAnimation).SetDelay(0.3f * timeAnimation);

			buttonPlay.GetComponent<CanvasGroup>().DOFade(0, timeAnimation);
			buttonPlay.transform.DOScale(0.2f, timeAnimation);
		}

		public void setData(SongData data) {
			songData = data;
			title.text = data.title;
		}

		public void	onClickButtonPlay() {
			SongHelper.logEventSongStart (songData, "default");
            SoundManager.instance.playClip(audioOnClickButtonPlay);
			// Set before the load starts so onClickButtonPreview ignores clicks while the song
			// loads and the card disappears.
			FindObjectOfType<Songbook>().isAnimating = true;
			SongHelper.loadSong(songData, () => {
				GameManager.songData = songData;
				FindObjectOfType<Songbook>().startDisappearanceEffect(loadGameplayScene);
			});
		}

		void loadGameplayScene() {
			GameManager.setGameMode(GameMode.NORMAL);
			// Any theme other than THEME_1 loads the second theme scene.
			var sceneName = GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
			SceneManager.LoadSceneAsync(sceneName);
		}

		public void onClickButtonPreview() {
			var songbook = Object.FindObjectOfType<Songbook>();
			// Preview clicks are ignored when there is no Songbook or it is animating, such as
			// after play was pressed.
			if (songbook == null || songbook.isAnimating) {
				return;
			}
			if (isPreviewing) {
				isPausedByUser = true;
				onPreviewStop();
				SongPreviewer.instance.stop();

			} else {
				isPausedByUser = false;
				previewTheSong();
			}
		}

		public void previewTheSong(System.Action callback = null) {
			// Does nothing while a preview plays or after the user paused it; isPreviewing only
			// flips once loadSong's callback runs.
			if (!isPreviewing && !isPausedByUser) {
				SongHelper.loadSong(songData, () => {
					isPreviewing = true;
					if (previewData == null) {
						// The end-of-song callback resets the flag and icons through
						// onPreviewStop.
						previewData = SongPreviewer.createPreviewData(songData, null, (bool endOfSong) => {
							onPreviewStop();
						});
					}
					// trackPlayingNotes is hooked as onResume on every play, not only when the
					// data is first created.
					previewData.onResume = trackPlayingNotes;
					SongPreviewer.instance.play(previewData, callback);
					discRotateOverTime.enabled = true;
					iconUnplaying.SetActive(false);
					iconPlaying.SetActive(true);
				});
			}
		}

		void trackPlayingNotes() {
			// The encrypted song is parsed here for its notes and duration, and the preview length
			// is set to that duration plus 2 seconds; a parse failure logs an analytics event and
			// shows the generic error dialog instead of tracking.
			if (songData.isEncrypted) {
				try {
					var song = Song.fromEncryptedFile(this, songData);
					SongPreviewer.instance.setDuration(song.duration + 2);
					StartCoroutine(trackEncryptedSong(song));
				}
				catch {
					RubyAnalytics.logEventLoadSongError(songData);
					DialogUtil.showDialogUnknownError();
				}   
			}
			else {
				previewData.trackPlayingNotes((timeToNextNote) => {
					zoomDiscBg(timeToNextNote);
				});
			}
		}

		IEnumerator trackEncryptedSong(Song song) {
			var notes = song.tracks[0].notes;
			// playedNoteIndexes[0] holds the last note reached; seeding it with 0 treats the first
			// note as already played.
			if (previewData.playedNoteIndexes == null) {
				previewData.playedNoteIndexes = new System.Collections.Generic.List<int>();
				previewData.playedNoteIndexes.Add(0);
			}
			while (true) {
				var elapsedTime = previewData.time;
				var nextIndex = previewData.playedNoteIndexes[0] + 1;
				// A note counts as reached 0.1 s after its time, and at most one note advances per
				// frame. Example: index 0 stored, notes[1] at 1.0 s and notes[2] at 1.4 s; once
				// time reaches 1.1 s the index becomes 1 and the pulse gets a 0.4 s gap.
				if (nextIndex < notes.Count && elapsedTime >= notes[nextIndex].time + 0.1f) {
					previewData.playedNoteIndexes[0] = nextIndex;
					if (nextIndex < notes.Count - 1) {
						zoomDiscBg(notes[nextIndex + 1].time - notes[nextIndex].time);
					}
					else {
						zoomDiscBg(1);
						yield return new WaitForSeconds(0.5f);
						SongPreviewer.instance.stopAndDispatchStopEvent();
						previewData.reset();
						StartCoroutine(restartPreview());
						yield break;
					}
				}
				yield return null;
			}
		}

		/// <summary>
		/// Kills earlier tweens on target so pulses never stack, grows it to maxScale over
		/// duration, then shrinks it back to 1 over a quarter of the note gap clamped to 0.1–0.5 s;
		/// a 0.8 s gap shrinks in 0.2 s.
		/// </summary>
		void zoomObject(Transform target, float timeToNextNote, float duration, float maxScale = 1.1f) {
			DOTween.Kill(target);
			target.DOScale(maxScale, duration).SetEase(Ease.Linear)
				.OnComplete(() => {
					duration = Mathf.Clamp(0.25f * timeToNextNote, 0.1f, 0.5f);
					target.DOScale(1, duration).SetEase(Ease.Linear);
				});
		}

		void zoomDiscBg(float timeToNextNote) {
			DOTween.Kill(discZoomingBg);
			DOTween.Kill(buttonPlay);
			// Growth time is half the note gap capped at 0.3 s: a 0.4 s gap gives 0.2 s, a 1 s gap
			// gives 0.3 s.
			var duration = Mathf.Min(0.3f, 0.5f * timeToNextNote);
			zoomObject(discZoomingBg, timeToNextNote, duration);
			zoomObject(buttonPlay, timeToNextNote, duration);

			// The heart-rate icon is looked up by name on every note and pulses larger, to 1.25.
			var iconHeartRate = GameObject.Find("IconHeartRate");
			if (iconHeartRate != null) {
				zoomObject(iconHeartRate.transform, timeToNextNote, duration, 1.25f);
			}
		}

		IEnumerator restartPreview() {
			yield return new WaitForSeconds(3);
			// Restarts through the click path only when SongPreviewer holds no preview data after
			// the wait.
			if (SongPreviewer.instance.previewData == null) {
				onClickButtonPreview();
			}
		}

		public void onPreviewStop() {
			isPreviewing = false;
			discRotateOverTime.enabled = false;
			if (songData != null && songData.isEncrypted) {
				// Only encrypted songs run a tracking coroutine, so only they stop coroutines
				// here; this also cancels a pending restartPreview.
				StopAllCoroutines();
			}
			if (iconPlaying != null) {
				iconPlaying.SetActive(false);
			}
			if (iconUnplaying != null) {
				iconUnplaying.SetActive(true);
			}
		}

		void OnDisable() {
			// Disabling any card stops the shared previewer, whichever card started it.
			SongPreviewer.instance.stop();
		}

		internal bool isTheSongDownloaded()
		{
			// Revision -99 counts as downloaded with no file check.
			if (songData.revision==-99) {
				return true;
			}
			var fileSong = System.IO.Path.Combine(Application.persistentDataPath, songData.file) + ".bytes";
			var mp3File = System.IO.Path.Combine(Application.persistentDataPath, songData.mp3) + ".mp3";
			if (System.IO.File.Exists(fileSong) && System.IO.File.Exists(mp3File) &&
				songData.revision == PlayerPrefs.GetInt(string.Format("revision_{0}", songData.file), 0)) {
				return true;
			}
			return false;
		}
	}
}
