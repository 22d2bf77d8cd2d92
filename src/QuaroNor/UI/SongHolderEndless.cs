/*
 * Shows a song's best score and starts it in endless mode: a tap is ignored while the songbook
 * animates, otherwise it sets the song, starts the songbook's disappear-and-destroy effect and
 * additively loads the theme scene after 0.7 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace QuaroNor.UI
{
	public class SongHolderEndless : MonoBehaviour
	{
		public Text textBestScore;
		public SongData songData;

		internal void setSongData(SongData songData)
		{
			this.songData = songData;
			textBestScore.text = Score.loadBestScore (songData.file).ToString();
		}

		public void updateUI() {
			textBestScore.text = Score.loadBestScore (songData.file).ToString();
		}

		public void onClickButtonPlay() {
			// A Songbook must be present; setting isAnimating below blocks repeat taps.
			if (FindObjectOfType<Songbook> ().isAnimating == true)
				return;
			
			GameManager.songData = songData;
			SongPreviewer.instance.stop ();
			SoundManager.playSoundOnClick ();
			StartCoroutine(loadGameplayScene());

			FindObjectOfType<Songbook> ().isAnimating = true;

			RubyAnalytics.logEventCount("endless_play_count");
		}

		IEnumerator loadGameplayScene() {
			GameManager.setGameMode (GameMode.ENDLESS);
			FindObjectOfType<Songbook> ().disappearNDestroy (null);
			yield return new WaitForSeconds (0.7f);

			string theme = (GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2");
			// Unlike normal mode, the theme loads additively on top of the current scenes.
			SceneManager.LoadSceneAsync(theme, LoadSceneMode.Additive);

		}

	}
}
