/*
 * Drives one song entry: setSongData stores the song and starts a 30-minute countdown when a timed
 * unlock is active, then updateUI picks the locked or unlocked look from the song type, stars,
 * stored unlock flags and best score. Buttons unlock by rewarded ad, diamonds or the unlock
 * dialog, each ending in setSongUnlocked. Play goes through SongHelper.loadSong before the theme
 * scene loads. onCountdown relocks the entry when the timed unlock runs out. Songbook.isAnimating,
 * shared with SongHelper, keeps a second play tap from starting while one is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Lean.Localization;
using QuaroNor;
using QuaroNor.UI;
using System;

namespace QuaroNor.UI
{
	public class SongHolder : SongHolderGeneral
	{
		public Text title;
		public LocalizedMappingText descriptionText;
		public Transform starLevel;
		public GameObject buttonPlay;
		public GameObject lockedGroup;
		public GameObject btnWatchAds;
		public GameObject btnUnlock;
		public GameObject iconLock;
		public Text textCountdown;
		public GameObject buttonLeaderboard;
		public Text textRank;
		public Image iconLeaderboard;
		public RectTransform bgNewSong;
		public Sprite spriteLock;
		public Sprite spriteDiamond;
		public Sprite spriteUnlock;
		public Sprite spriteUnlockPressed;
		/// <summary>
		/// End of the 30-minute timed unlock, read by onCountdown.
		/// </summary>
		DateTime timeToEndCountdown;
		/// <summary>
		/// True while a timed unlock is counting down on this entry.
		/// </summary>
		internal bool isUnlocked30Mins;
		/// <summary>
		/// Set by setSongUnlocked and cleared by setLocked; onCountdown relocks only while it is
		/// true.
		/// </summary>
		internal bool isUnlocked;


		internal void setSongData(SongData songData)
		{
			this.songData = songData;

			title.text = songData.title;

            // Ad songs, and players who already have enough stars, never show the countdown even
            // if a timed unlock is stored.
            if (!songData.type.Equals("ads") && User.main.stars < songData.starsToUnlock && SongHelper.isUnlocked30Mins(songData.songId))
			{
				string startTimeStr = PlayerPrefs.GetString ("30mins_unlocked_" + songData.songId, null);
				// The end time is rebuilt from the stored start, e.g. a start of 10:00 gives
				// 10:30.
				timeToEndCountdown = DateTime.Parse (startTimeStr).AddMinutes (30);
				isUnlocked30Mins = true;
				textCountdown.gameObject.SetActive (true);
			}

			onSetSongData ();
			updateUI();
		}

		public void updateUI() {
			if (!songData.type.Equals("ads")) {
				btnWatchAds.SetActive(false);
				if (songData.type.Equals("diamonds")) {
					// A diamond song counts as unlocked if bought or already played with a score
					// above zero.
					if (SongHelper.isUnlockedByDiamond (songData.songId) || Score.loadBestScore (songData.file) > 0) {
						setSongUnlocked (songData);
					}
					else {
						descriptionText.updatePhraseName("pay_diamond_to_unlock");
						iconLock.SetActive(false);
						btnUnlock.GetComponentInChildren<LeanLocalizedText>().enabled = false;
						btnUnlock.SetActive(true);
						btnUnlock.transform.Find("Icon").GetComponent<Image>().sprite = spriteDiamond;
						btnUnlock.GetComponent<Image>().sprite = spriteUnlock;
						btnUnlock.transform.Find("Icon").localScale = new Vector3(1.2f, 1.2f, 1.2f);
						// A positive per-song price wins; otherwise the remote config price
						// applies. checkForUnlockSong charges by the same rule.
						int unlockPrice = songData.price > 0 ? songData.price : RemoteConfig.getInstance().getConfigSongUnlockPrice();
						btnUnlock.GetComponentInChildren<Text>().text = unlockPrice.ToString();
						SpriteState spriteState = new SpriteState();
						spriteState.pressedSprite = spriteUnlockPressed;
						btnUnlock.GetComponent<Button>().spriteState = spriteState;

						if (buttonLeaderboard != null) {
							buttonLeaderboard.SetActive(false);
						}
					}
				}
				else if (songData.starsToUnlock == 0 || songData.starsToUnlock <= User.main.stars || SongHelper.isUnlocked30Mins(songData.songId)
					|| SongHelper.isUnlockedByDiamond(songData.songId)
					|| Score.loadBestScore(songData.file) > 0) {
					setSongUnlocked (songData);
				} 
				else {
					descriptionText.updateValues(new string[] { songData.starsToUnlock.ToString() });
					// Remote config decides whether a locked song shows the unlock button or only
					// the lock icon.
					bool isUnlockSongByDiamond = RemoteConfig.getInstance().getConfigUnlockSongByDiamond();
					iconLock.SetActive(!isUnlockSongByDiamond);
					btnUnlock.GetComponentInChildren<LeanLocalizedText>().enabled = true;
					btnUnlock.SetActive(isUnlockSongByDiamond);
					btnUnlock.transform.Find("Icon").GetComponent<Image>().sprite = spriteLock;
                   
					if (buttonLeaderboard != null) {
						buttonLeaderboard.SetActive(false);
					}
				}
			}
			else {
				lockedGroup.SetActive(false);
				if (SongHelper.isUnlockedByWatchingAds (songData.songId)) {
					setSongUnlocked (songData);
				} else {
					buttonPlay.SetActive(false);
					btnWatchAds.SetActive(true);

					if (buttonLeaderboard != null) {
						buttonLeaderboard.SetActive(false);
					}

					descriptionText.updatePhraseName("watch_ads_to_unlock");
				}
			}

			if (bgNewSong != null) {
				// The glow stays until loadGameplayScene marks the song played.
				if (songData.isNewSong && !SongHelper.isNewSongPlayed(songData)) {
					bgNewSong.gameObject.SetActive(true);
					StartCoroutine(showNewSongEffect());
				} else {
					bgNewSong.gameObject.SetActive(false);
				}
			}
		}

		IEnumerator showNewSongEffect() {
			int rateOverTime = 3;
			WaitForSeconds delay = new WaitForSeconds (2f);
			GameObject seedPrefab = Resources.Load ("NewSongGlowSeed") as GameObject;

			// Loops until the holder's coroutines stop; every 2 seconds it starts 3 seeds, each
			// with its own random delay of up to 2 seconds so they do not appear together.
			while (true) {
				for (int i = 0; i < rateOverTime; i++) {
					StartCoroutine (createSeed(seedPrefab.transform));
				}
				yield return delay;
			}
		}

		IEnumerator createSeed(Transform prefab) {
			yield return new WaitForSeconds (UnityEngine.Random.Range (0, 2f));

			// Each seed starts at the left edge of bgNewSong at a random height within 45% of its
			// size from the centre.
			Transform seed = Transform.Instantiate (prefab, bgNewSong.transform);
			seed.localScale = Vector3.one * UnityEngine.Random.Range (0.6f, 1f);
			seed.eulerAngles = Vector3.forward * UnityEngine.Random.Range (-180f, 180);
			seed.GetComponent<AutoRotate> ().rotateVector = Vector3.forward * UnityEngine.Random.Range (-40f, 40f);
			float time = UnityEngine.Random.Range (8f, 14f);

			Vector2 pos = Vector2.zero;
			pos.x = -bgNewSong.sizeDelta.x/2;
			pos.y = UnityEngine.Random.Range (-0.45f, 0.45f)*bgNewSong.sizeDelta.y;
			seed.localPosition = pos;
			// The move is relative, so a seed travels 0.9 to 1.05 widths right over 8 to 14
			// seconds; its 2-second fade starts 2.1 seconds before the end, e.g. at 7.9 s of a 10
			// s move, and the seed is destroyed when the fade completes.
			seed.DOLocalMoveX (UnityEngine.Random.Range (0.9f, 1.05f)*bgNewSong.sizeDelta.x, time).SetRelative().SetEase(Ease.OutQuad);

			(seed.GetComponent<Image> ().DOFade (0, 2))
				.SetDelay (time - 2.1f)
				.OnComplete (() => {
					Destroy (seed.gameObject);
				});
		}

		private void setSongUnlocked(SongData songData) {
			starLevel.gameObject.SetActive(true);
			buttonPlay.SetActive(true);
			lockedGroup.SetActive(false);
			btnWatchAds.SetActive(false);
			descriptionText.gameObject.SetActive(false);

			// Lights the first children with the effect sprite, capped at the child count, e.g. 5
			// stored stars with 3 children lights 3.
			int stars = Score.loadBestStars(songData.file);
			if (stars > 0) {
                if (stars > starLevel.childCount)
					stars = starLevel.childCount;

                for (int i = 0; i < stars; i++)
                {
                    Transform star = starLevel.GetChild(i);

                    if (star != null)
                    {
                        var img = star.GetComponent<Image>();
                        img.sprite = Resources.Load<Sprite>("ic_star_effect");

                        img.SetNativeSize();
                    }
                }
			}

			updateButtonLeaderboard ();

			isUnlocked = true;
		}

		void updateButtonLeaderboard() {
			if (buttonLeaderboard != null) {
				buttonLeaderboard.SetActive(true);

				int rank = Score.getRankInFriendLeaderboard (songData.file);
				Color color = Color.white;
				// Zero or less means no friend rank yet and shows --; first place gets its own
				// colour, and every other rank shares the no-rank colour.
				if (rank <= 0) {
					textRank.text = "--";
					color = new Color(0x52/255f, 0xDD/255f, 0xFD/255f);
                }
                else {
					textRank.text = rank.ToString();
					if (rank == 1) {
						color = new Color (0xFD/255f, 0xD3/255f, 0x52/255f);
					} else {
						color = new Color (0x52/255f, 0xDD/255f, 0xFD/255f);
					}
				}
				iconLeaderboard.color = color;
				textRank.color = color;
			}
		}

		public void onBtnWatchClick() {
            SoundManager.playSoundOnClick();
			// In the editor the song unlocks at once without an ad.
			if (Device.isEditor ()) {
				UserProperties.totalSongBuy ++;

				setSongUnlocked (songData);
				SongHelper.setUnlockedByWatchingAds (songData.songId);
				StartCoroutine(showDialogSongRewarded());
            }
            else if (AdsManager.checkRewardVideoIncludeErrorDialog()){
                FindObjectOfType<AdsManager>().ShowRewardedVideo("song", delegate (Evvezo.Utils.TypeReward t)
                {
                    RubyAnalytics.logEventAction("song_unlock_by_ads", "song_name", songData.title);
                    UserProperties.totalSongBuy ++;

					setSongUnlocked(songData);
                    SongHelper.setUnlockedByWatchingAds(songData.songId);
                    StartCoroutine(showDialogSongRewarded());
                });
            }
		}

        IEnumerator showDialogSongRewarded()
        {
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogSongRewarded", LoadSceneMode.Additive);
            FindObjectOfType<DialogSongRewarded>().setData(songData);
        }

		/// <summary>
		/// showStore is false when returning from the diamond store, so a player still short of
		/// diamonds is not sent back to it.
		/// </summary>
		void checkForUnlockSong(bool showStore = true) {
			if (songData.type.Equals ("diamonds")) {
				int unlockPrice = songData.price > 0 ? songData.price : RemoteConfig.getInstance ().getConfigSongUnlockPrice ();
				// Diamonds are deducted, the UI is refreshed and the song plays after 0.3 s with
				// time scale ignored; the unlock flag is stored afterwards.
				if (User.main.diamonds >= unlockPrice) {
					Diamond.init();
					Diamond.updateUserDiamond(-unlockPrice);

					SongHelper.logEventSongStart (songData, "diamond");
				
					RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("item_buy")
						.addStringValue("location", GameSystem.currentScene)
						.addStringValue("item_type", "song")
						.addStringValue("item_id", songData.songId));

                    DiamondUIDirector.updateAllObjects();
                    setSongUnlocked(songData);

					DOVirtual.DelayedCall (0.3f, () => {
						onClickButtonPlay ();
					}, true);
					SongHelper.setUnlockedByDiamond(songData.songId);
				}else if (showStore) {
					StartCoroutine (showStoreForUnlockSong(unlockPrice));
				}
			}
			else {
				// Songs of other types go through the unlock dialog, which reports how they were
				// unlocked.
				StartCoroutine(unlockSong());
			}
		}

		public void onBtnUnlockClick() {
			checkForUnlockSong();
		}

		private void onDialogDiamondStoreClose() {
			checkForUnlockSong (false);
		}

		IEnumerator showStoreForUnlockSong(int unlockPrice) {
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
			// The store gets the required price and calls onDialogDiamondStoreClose when closed,
			// which retries the purchase.
			FindObjectOfType<DialogDiamondStoreScript>().setRequirement (DialogDiamondStoreScript.RequirementType.UNLOCK_SONG, unlockPrice);
			FindObjectOfType<DialogDiamondStoreScript>().setListener (onDialogDiamondStoreClose);
		}

        public static void openDiamondStore()
        {
            RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Songbook", "item", "diamond");
            SoundManager.playSoundOnClick();
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
        }

        IEnumerator unlockSong() {
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogUnlockSong", LoadSceneMode.Additive);
			FindObjectOfType<DialogUnlockSong>().setData(songData);
			// "diamond" starts the song at once; "ad" shows the reward dialog and starts the
			// countdown if a timed unlock is now active; any other value only unlocks the entry.
			FindObjectOfType<DialogUnlockSong>().setCallback((unlockMethod) => {
				setSongUnlocked(songData);
				if (unlockMethod.Equals("diamond")) {
					onClickButtonPlay();
				}
				else if (unlockMethod.Equals("ad")) {
					StartCoroutine(showDialogSongRewarded());
					if (SongHelper.isUnlocked30Mins(songData.songId)) {
						isUnlocked30Mins = true;
						string startTimeStr = PlayerPrefs.GetString ("30mins_unlocked_" + songData.songId, null);
						timeToEndCountdown = DateTime.Parse (startTimeStr).AddMinutes (30);
						textCountdown.gameObject.SetActive (true);
					}
				}
			});
		}

		public override void onClickButtonPlay() {
            RubyAnalytics.logEventActionValue("all_song_play_count", "song_title", songData.title, null, 1);
            SongHelper.logEventSongStart (songData);

			print ("play: " + songData.file);
			GameManager.songData = songData;
			SongPreviewer.instance.stop ();
			SoundManager.playSoundOnClick ();

			Songbook songbook = FindObjectOfType<Songbook> ();
			FreeShop freeShop = FindObjectOfType<FreeShop> ();
			// The isAnimating guard applies only on the songbook without a free shop; SongHelper
			// clears it when a download fails or stalls.
			if (songbook != null && freeShop == null) {
				if (songbook.isAnimating)
					return;
				
				if (songbook != null)
					songbook.isAnimating = true;
			}

			// Runs once the song files are ready; the free shop's disappearance effect is
			// preferred when both are present.
			SongHelper.loadSong (songData, delegate {
				GameManager.setGameMode(GameMode.NORMAL);
				if (freeShop != null) {
					freeShop.startDisappearanceEffect (loadGameplayScene);
				} else if (songbook != null) {
					songbook.startDisappearanceEffect (loadGameplayScene);
				}
			});
		}

		void loadGameplayScene() {
            // Marking the song played here removes its new-song glow from then on.
            if (songData.isNewSong)
                SongHelper.setPlayedForNewSong(songData);
    		// Loaded in single mode, replacing the current scenes.
    		string theme = (GameSystem.currentTheme==Theme.THEME_1?"TwistTheBall-PlatformJumper/Scene/TwistTheme1":"TwistTheBall-PlatformJumper/Scene/TwistTheme2");
    		SceneManager.LoadSceneAsync(theme);

		}

		public void onCountdown() {
			if (isUnlocked30Mins) {
				// Shows minutes and zero-padded seconds, e.g. 4 min 7 s left reads 4:07.
				if (DateTime.Now < timeToEndCountdown) {
					TimeSpan time = timeToEndCountdown.Subtract (DateTime.Now);
					textCountdown.text = time.Minutes + ":" + time.Seconds.ToString ("00");
				} else if (isUnlocked) {
					textCountdown.gameObject.SetActive (false);
					isUnlocked30Mins = false;

					setLocked ();
				}
			}
		}

		public void setLocked() {
			descriptionText.updateValues(new string[] { songData.starsToUnlock.ToString() });
			bool isUnlockSongByDiamond = RemoteConfig.getInstance().getConfigUnlockSongByDiamond();
			iconLock.SetActive(!isUnlockSongByDiamond);
			// Passing true finds the text component even while the button is inactive.
			btnUnlock.GetComponentInChildren<LeanLocalizedText>(true).enabled = true;
			btnUnlock.SetActive(isUnlockSongByDiamond);
           
			starLevel.gameObject.SetActive (false);
			buttonPlay.gameObject.SetActive (false);
			lockedGroup.SetActive (true);
			btnWatchAds.SetActive (false);
			descriptionText.gameObject.SetActive (true);
			isUnlocked = false;
		}

		public void onClickButtonLeaderboard() {
			SongPreviewer.instance.pause ();
			SoundManager.playSoundOnClick ();

			Songbook songbook = FindObjectOfType<Songbook> ();
			songbook.startDisappearanceEffect (delegate() {
				StartCoroutine(loadSceneLeaderboard ());
			});
		}

		IEnumerator loadSceneLeaderboard() {
			// The leaderboard loads on top of the songbook, whose appearance effect restarts when
			// back is pressed.
			yield return SceneManager.LoadSceneAsync ("TwistTheBall-PlatformJumper/Scene/Leaderboard", LoadSceneMode.Additive);
			LeaderboardScene leaderboardScene = FindObjectOfType<LeaderboardScene> ();
			leaderboardScene.setSongData (songData);
			leaderboardScene.setOnBackPressListener (delegate {
				FindObjectOfType<Songbook> ().startAppearanceEffect ();
			});

			leaderboardScene.onFriendRankUpdated = delegate {
				// A holder without a leaderboard button forwards the refresh to the first holder
				// with the same song id that has one.
				if (buttonLeaderboard == null) {
					SongHolder[] songHolders = FindObjectsOfType<SongHolder>();
					foreach (var holder in songHolders) {
						if (holder.buttonLeaderboard != null && holder.songData != null && holder.songData.songId.Equals(songData.songId)) {
							holder.updateButtonLeaderboard();
							break;
						}
					}
				}
				else {
					updateButtonLeaderboard();
				}
			};
		}
	}
}
