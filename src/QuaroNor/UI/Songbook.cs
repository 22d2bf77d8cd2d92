/*
 * Drives the song-list menu scene. Awake builds one song holder per song (the endless song goes to
 * the scene's SongHolderEndless instead) and starts a one-second countdown that ticks locked or
 * timed holders. Start places the menu groups off-screen and tweens them back in with DOTween.
 * When the tweens finish, popups are queued: daily reward, newly unlocked songs, rate dialog,
 * pending new songs, and the first pending notification. Button handlers hide the menu and load
 * other scenes additively; isAnimating blocks double clicks. The static lastStars, written in
 * OnDisable, is the baseline for deciding which star-unlocked songs count as new on the next
 * visit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using QuaroNor.Parse;
using Lean.Localization;



namespace QuaroNor.UI{
	/// <summary>
	/// Registered with the back-press handler and the TapBattle event register while enabled, and
	/// unregistered in OnDisable.
	/// </summary>
	public class Songbook : MonoBehaviour, BackPressListener, TapBattle.EventListener<TapBattle.GameEvent>{
		/// <summary>
		/// Star count saved when the menu is disabled. Before any save it is 0, so the first visit
		/// treats every star-type song with a threshold above 0 and within the user's stars as
		/// newly unlocked.
		/// </summary>
		public static int lastStars = 0;

		/// <summary>
		/// Scroll content that holds the song holders. Its parent is the list view that slides and
		/// fades; its own y drives the top gradient alpha.
		/// </summary>
		public Transform verticleGroup;
		public GameObject menuRoot;
		public GameObject itemLogin;
		public GameObject itemRate;
		/// <summary>
		/// Reused as the holder for the first song, but only when neither the login item nor the
		/// top challenge item is shown.
		/// </summary>
		public GameObject firstItemSong;
		public GameObject prefabItemSong;
		public ItemNextSong itemNextSong;
		/// <summary>
		/// Kept as the last sibling so it stays below every instantiated holder; scrollToSong
		/// measures distances from it.
		/// </summary>
		public Transform lastItem;
		public Image topGradient;
		public GameObject itemChallengeTop;
		public GameObject itemChallenge;
		public GameObject avatarGroup;
		public GameObject diamondGroup;
		public GameObject footerGroup;
		public UserInfoGroupDirector userInfo;
		public CanvasGroup giftBoxButton;

		/// <summary>
		/// Static, so once set it stays true for the rest of the process.
		/// </summary>
		private static bool crossAdIsShown;

		/// <summary>
		/// Click guard. The open* handlers and the disappearance effects set it; tween completions
		/// or short delayed calls clear it.
		/// </summary>
		internal bool isAnimating = false;
		/// <summary>
		/// Content y captured at setup; scroll offsets for the gradient are measured from here.
		/// </summary>
		private float originVerticleGroupPosY;
		private float listviewPosYIn;
		private float listviewPosYOut;
		private float avatarGroupPosXOut;
		private float diamondGroupPosXOut;
		private float footerGroupPosYOut;
		/// <summary>
		/// Last alpha set by scrolling, 0 until the first scroll. fadeInTopGradient returns to it
		/// after the gradient was hidden.
		/// </summary>
		private float topGradientAlpha;
		/// <summary>
		/// True while the menu is shown. It gates scroll-driven gradient updates and the popups
		/// after the appearance effect.
		/// </summary>
		private bool isFocus;
		private System.Action downloadCallback;
		private bool isPreviewingBeforeAds;
		private bool showingAds;
		/// <summary>
		/// Set in Awake so the first resumePreviewing starts a fresh preview of the next-song item
		/// instead of resuming SongPreviewer.
		/// </summary>
		private bool openFromAwake;

		private static void Log(object message){
			Utils.Log("Songbook", message);
		}

		/// <summary>
		/// setupItemLoginNChallenge must run before addItemSong, because addItemSong checks which
		/// header items are active to decide whether to reuse firstItemSong.
		/// </summary>
		void Awake(){
			GameSystem.currentScene = "Songbook";

            SongHelper.currentUnlockedType = "default";

			GameManager.songData = null;

			setupItemLoginNChallenge();
			addItemSong();

            // Moved to the end after the holders are added, so the rate item and the last item
            // stay below the list.
            itemRate.transform.SetAsLastSibling();
            lastItem.SetAsLastSibling();

			SoundManager.instance.unloadSoundMp3();

			userInfo.setUser(User.main);
			openFromAwake = true;

			// A stored 1 becomes 2 here, and 0 or 2 stay unchanged, so a 1 lasts only until the
			// next time this menu wakes.
			disableUnlimitContinueForFree();

            giftBoxButton.gameObject.SetActive(User.main.giftboxes > 0);
		}

		private void disableUnlimitContinueForFree(){
			if(UnityEngine.PlayerPrefs.GetInt("unlimit_continue_for_free", 0) == 1){
				UnityEngine.PlayerPrefs.SetInt("unlimit_continue_for_free", 2);
				UnityEngine.PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Expects "name;key1@value1,key2@value2". For example, "level_end;mode@easy,score@10" logs
		/// level_end with the pairs mode=easy and score=10. Only the first two pairs are read. A
		/// pair with no "@", or with an empty side, leaves its key empty because empty entries are
		/// removed by the split.
		/// </summary>
		public void OnLogEvent(string eventParam)
		{
			string[] parameters = eventParam.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
			if(parameters.Length > 0){
				string eventName = parameters[0];
				string key1 = string.Empty;
				string value1 = string.Empty;
				string key2 = string.Empty;
				string value2 = string.Empty;

				if(parameters.Length > 1){
					string[] pairs = parameters[1].Split(new string[]{ "," }, System.StringSplitOptions.RemoveEmptyEntries);
					if(pairs.Length > 0){
						string[] pair = pairs[0].Split(new string[]{"@"}, System.StringSplitOptions.RemoveEmptyEntries );
						if(pair.Length >= 2 && !string.IsNullOrEmpty(pair[0]) && !string.IsNullOrEmpty(pair[1])){
							key1 = pair[0];
							value1 = pair[1];
						}
					}

					if(pairs.Length > 1){
						string[] pair = pairs[1].Split(new string[]{ "@" }, System.StringSplitOptions.RemoveEmptyEntries );
						if(pair.Length >= 2 && !string.IsNullOrEmpty(pair[0]) && !string.IsNullOrEmpty(pair[1])){
							key2 = pair[0];
							value2 = pair[1];
						}
					}
				}

				if(!string.IsNullOrEmpty(eventName)){
					// Checked first, so if the first pair is bad the event is logged with no
					// parameters even when the second pair is valid.
					if(string.IsNullOrEmpty(key1)){ //empty param
						LogEvent(eventName);
					}
					else if(string.IsNullOrEmpty(key2)){ //1 param
						LogEvent(eventName, key1, value1);
					}
					else{ //2 params
						LogEvent(eventName, key1, value1, key2, value2);
					}
				}
			}
		}

		/// <summary>
		/// Omitted pairs reach the analytics call as nulls.
		/// </summary>
		private void LogEvent(string eventName, string key1 = null, string value1 = null, string key2 = null, string value2 = null){
			RubyAnalytics.logEventActionLabel(eventName ,key1, value1, key2, value2);
		}

		public void showCrossAds(){
			crossAdIsShown = true;
		}


		void Start(){
			
			// Snaps every group to its off-screen position first, so the appearance effect tweens
			// in from outside.
			setupAppearanceValues();

			
			startAppearanceEffect(() => {
				onAppearanceEffectCompleted();
			});
			
			// Runs right away, while the list tween (0.35 s) is still playing, so the next-song
			// item has its data well before its zoom-in starts.
			setupAvailableSongsToPreview();

			userInfo.avatarImage.monoBehaviour = GameSystem.instance;

			// showCrossAds only sets the static flag.
			if(!crossAdIsShown){
				showCrossAds();
			}
		}


		/// <summary>
		/// Stores the off-screen targets that the move-in and move-out tweens use, so it has to run
		/// before any of them. With an expandedWidth of 1080, the avatar goes to x -540 and the
		/// diamond group to x 540. The list parent drops one matchedHeightHeight plus 5 below its
		/// resting y.
		/// </summary>
		void setupAppearanceValues(){
			avatarGroupPosXOut = -0.5f * Device.expandedWidth;
			diamondGroupPosXOut = 0.5f * Device.expandedWidth;
			originVerticleGroupPosY = verticleGroup.localPosition.y;
			listviewPosYIn = verticleGroup.parent.localPosition.y;
			listviewPosYOut = listviewPosYIn - Device.matchedHeightHeight - 5f;
			footerGroupPosYOut = -300f;

			// setDisappeared only deactivates the footer, so the footer content is moved to its
			// out position here.
			footerGroup.transform.GetChild(0).localPosition = Vector3.up * footerGroupPosYOut;

			setDisappeared();
		}

		void setDisappeared(){
			diamondGroup.transform.GetChild(0).localPosition = Vector3.right * diamondGroupPosXOut;

			diamondGroup.SetActive(false);

			setDisappearedExceptDiamondGroup();
		}

		/// <summary>
		/// Snaps the avatar group and the list to their out positions and hides the top gradient
		/// and next-song item. The diamond group is left alone. The field topGradientAlpha is not
		/// reset, so the next fade-in restores the last scroll alpha.
		/// </summary>
		void setDisappearedExceptDiamondGroup(){
			avatarGroup.transform.GetChild(0).localPosition = Vector3.right * avatarGroupPosXOut;
			
			avatarGroup.SetActive(false);
			
			Vector3 curPos = verticleGroup.parent.localPosition;
			curPos.y = listviewPosYOut;
			verticleGroup.parent.localPosition = curPos;

			footerGroup.SetActive(false);

			itemNextSong.setDisappeared();

			topGradient.color = Utils.setAlpha(Color.white, 0);
		}

		/// <summary>
		/// Sequence: the avatar group, diamond group and gift box come in together; the list rises
		/// over 0.35 s; then the footer, gradient and next-song zoom run in parallel. Notifications
		/// zoom in after the footer lands. isAnimating is cleared and onComplete runs only after
		/// the next-song zoom-in finishes.
		/// </summary>
		public void startAppearanceEffect(TweenCallback onComplete = null){
			isFocus = true;
			GameSystem.currentScene = "Songbook";
			AchievementNotification.setInvisible();
			DailyRewardNotification.setInvisible();
			// Restored here because both disappearance effects fade this CanvasGroup to 0.
			verticleGroup.GetComponent<CanvasGroup>().alpha = 1;
			moveInAvatarNDiamondGroup(null);
			fadeInChallengeButton();

			moveInListviewOfSong(() => {
				moveInFooterGroup(() => {
					AchievementNotification.zoomIn();
					DailyRewardNotification.zoomIn();
				});

				fadeInTopGradient();

				itemNextSong.zoomIn(() => {
					isAnimating = false;
					// With music on (the default is 1), preview resumes unless a new-unlocked-song
					// popup is due or the app was opened from a notification. In the popup case,
					// the popup's dismiss handler resumes the preview.
					if(UnityEngine.PlayerPrefs.GetInt("music_setting", 1) == 1){
						if(showingAds){
							isPreviewingBeforeAds = true;
						}else{
							if(!canShowPopupNewUnlockedSong() && !GameSystem.openFromOneSignalNotification){
								resumePreviewing();
							}
						}
					}
					if(onComplete != null){
						onComplete();
					}
				});
			});
		}

		/// <summary>
		/// Acts on giftBoxButton, and only when the user has gift boxes.
		/// </summary>
		void fadeInChallengeButton(){
			if(User.main.giftboxes > 0){
				giftBoxButton.gameObject.SetActive(true);
				giftBoxButton.DOFade(1, 0.3f);
			}
		}

		/// <summary>
		/// Deactivated when the fade ends, so Awake and fadeInChallengeButton decide visibility
		/// again from the gift box count.
		/// </summary>
		void fadeOutChallengeButton(){
			if(giftBoxButton.gameObject.activeSelf){
				giftBoxButton.DOFade(0, 0.3f)
					.OnComplete(() => {
						giftBoxButton.gameObject.SetActive(false);
					});
			}
		}

		/// <summary>
		/// The first call after Awake previews the next song only if it is already downloaded;
		/// otherwise nothing plays. Later calls resume SongPreviewer.
		/// </summary>
		private void resumePreviewing(){
			if(openFromAwake){
				openFromAwake = false;
				if(itemNextSong.isTheSongDownloaded()){
					itemNextSong.previewTheSong(null);
				}
			}else{
				SongPreviewer.instance.resume();
			}
		}

		/// <summary>
		/// The groups are reactivated because setDisappeared deactivated them. Both tweens take 0.3
		/// s, but onComplete is attached only to the diamond tween.
		/// </summary>
		private void moveInAvatarNDiamondGroup(TweenCallback onComplete){

			avatarGroup.SetActive(true);
			diamondGroup.SetActive(true);

			avatarGroup.transform.GetChild(0).DOLocalMoveX(0, 0.3f);
			diamondGroup.transform.GetChild(0).DOLocalMoveX(0, 0.3f).OnComplete(onComplete);
		}

		void moveInListviewOfSong(TweenCallback onComplete){
			verticleGroup.parent.DOLocalMoveY(listviewPosYIn, 0.35f)
				.OnComplete(onComplete);
		}

		void moveInFooterGroup(TweenCallback onComplete){
			footerGroup.SetActive(true);
			footerGroup.transform.GetChild(0).DOLocalMoveY(0, 0.3f)
				.OnComplete(onComplete);
		}

		void fadeInTopGradient(){
			topGradient.DOFade(topGradientAlpha, 0.3f);
		}

		void onAppearanceEffectCompleted(){
			//can not do it when moveOut
			//because moveOut is called ALSO when changing to other scene
			if(!isFocus) return; 

			// This path returns early and skips every popup below.
			if (GameSystem.openFromOneSignalNotification) {
				PlayerPrefs.DeleteKey("challenge_remaining_time_cloud");
				GameSystem.openFromOneSignalNotification = false;
				// load challenge scene
				onClickButtonChallenge();
				return;
			}
			
			if(DailyRewardScene.hasDailyReward()){
				showPopupDailyReward();
			}

			// Stored once because it picks between the unlocked-song popup and the free shop
			// intro, and also gates the pending-new-songs popup below.
			bool shouldShowPopupNewSong = canShowPopupNewUnlockedSong();
			if(shouldShowPopupNewSong){
				showPopupNewUnlockedSong();
			}else{
				checkToShowFreeShopIntro();
			}

			if (RateUsManager.getInstance().needShowRateDialog()){
				PopupQueue.enqueue(RateUsManager.getInstance());
			}

			// The pending-new-songs popup is queued only when no unlocked-song popup was queued
			// and no notifications are waiting.
			if(!shouldShowPopupNewSong && GameSystem.pendingNotifications.Count == 0 && GameSystem.instance.pendingNewSongs.Count != 0){
				enqueuePopupNewSong();
			}

			processNotification();
		}

		/// <summary>
		/// The shared pending list is passed as is and cleared only when the popup is dismissed,
		/// not when it is queued.
		/// </summary>
		private void enqueuePopupNewSong(){
			DelegatePopup popup = new DelegatePopup().delegateShow((onDismiss) => {
				StartCoroutine(showNewSongs(GameSystem.instance.pendingNewSongs, () => {
					GameSystem.instance.pendingNewSongs.Clear();
					onDismiss();
				}, true));
			});
            
            PopupQueue.enqueue(popup);
		}

		/// <summary>
		/// Both conditions must hold. Example: with lastStars 10 and 14 stars, a star-type song
		/// needing 12 counts, so this returns true; a song needing 15 would not count.
		/// </summary>
		private bool canShowPopupNewUnlockedSong(){
			return User.main.stars > lastStars && getNewUnlockedSongs().Count > 0;
		}

		/// <summary>
		/// Every group tweens out over 0.2 s, and each group deactivates itself when its tween
		/// ends. Only the CanvasGroup fade carries the callback. The list parent is faded, not
		/// moved.
		/// </summary>
		public void startDisappearanceEffect(TweenCallback onComplete){
			isAnimating = true;
			isFocus = false;

			moveOutFooterGroup(null);
			fadeOutTopGradient();

			fadeOutChallengeButton();

			moveOutAvatarGroup(null);
			moveOutDiamondGroup(null);

			verticleGroup.GetComponent<CanvasGroup>().DOFade(0, 0.2f)
				.SetEase(Ease.Linear)
				.OnComplete(() => {
					isAnimating = false;
					if(onComplete != null){
						onComplete();
					}
				});
		}

		/// <summary>
		/// Same as startDisappearanceEffect, except the diamond group stays and the next-song item
		/// zooms out.
		/// </summary>
		public void startDisappearanceEffectExceptDiamondGroup(TweenCallback onComplete){
			isAnimating = true;
			isFocus = false;

			moveOutFooterGroup(null);
			fadeOutTopGradient();

			itemNextSong.zoomOut(() => {});

			moveOutAvatarGroup(null);

			fadeOutChallengeButton();
			
			verticleGroup.GetComponent<CanvasGroup>().DOFade(0, 0.2f)
			.SetEase(Ease.Linear)
			.OnComplete(() => {
				isAnimating = false;
				if(onComplete != null){
					onComplete();
				}
			});
		}

		void moveOutFooterGroup(TweenCallback onComplete){
			footerGroup.transform.GetChild(0).DOLocalMoveY(footerGroupPosYOut, 0.2f)
				.OnComplete(() => {
					footerGroup.SetActive(false);
					if(onComplete != null){
						onComplete();
					}
				});
		}

		void fadeOutTopGradient(){
			topGradient.DOFade(0, 0.2f);
		}

		void moveOutListviewOfSong(TweenCallback onComplete){
			verticleGroup.parent.DOLocalMoveY(listviewPosYOut, 0.2f)
				.OnComplete(onComplete);
		}

		void moveOutAvatarGroup(TweenCallback onComplete){
			avatarGroup.transform.GetChild(0).DOLocalMoveX(avatarGroupPosXOut, 0.2f)
				.OnComplete(() => {
					avatarGroup.SetActive(false);
					if(onComplete != null){
						onComplete();
					}
				});
		}

		/// <summary>
		/// Public so other code can finish hiding the diamond group that the except-diamond path
		/// leaves on screen.
		/// </summary>
		public void moveOutDiamondGroup(TweenCallback onComplete){
			diamondGroup.transform.GetChild(0).DOLocalMoveX(diamondGroupPosXOut, 0.2f)
				.OnComplete(() => {
					diamondGroup.SetActive(false);
					if(onComplete != null){
						onComplete();
					}
				});
		}

		/// <summary>
		/// Stops the preview, fades everything out, runs onComplete, then unloads the Songbook
		/// scene by its path one second later.
		/// </summary>
		internal void disappearNDestroy(System.Action onComplete){
			SongPreviewer.instance.stop();
			startDisappearanceEffect(() => {
				if(onComplete != null){
					onComplete();
				}

				DOVirtual.DelayedCall(1f, () => {
					SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Songbook");
				});
			});
		}

		/// <summary>
		/// After the fade, the groups are snapped to their out positions so the next appearance
		/// effect tweens them in from off-screen.
		/// </summary>
		internal void disappearExceptDiamondGroup(System.Action onComplete){
			SongPreviewer.instance.stop();
			startDisappearanceEffectExceptDiamondGroup(() => {
				setDisappearedExceptDiamondGroup();

				if(onComplete != null){
					onComplete();
				}
			});
		}

		/// <summary>
		/// Preference order: the first unplayed unlocked song, then the unlocked song with the
		/// fewest best stars, then the list entry at index 1. Example: best stars of 3, 1 and 2
		/// sort to 1, 2, 3, so the 1-star song is previewed. Unlike findUnplayedSong, ad and
		/// diamond songs here need only their unlock, not enough stars.
		/// </summary>
		void setupAvailableSongsToPreview(){
			SongData songToPreview = findUnplayedSong();
			if(songToPreview == null){
				List<SongData> songList = new List<SongData>();
				for (int i = 0; i < SongData.songList.Count; i++) {
					SongData songData = SongData.songList[i];
					if(songData.songId.Equals(SongData.END_LESS)) continue;
					if (songData.type.Equals("ads") && SongHelper.isUnlockedByWatchingAds(songData.songId)) {
						songList.Add(songData);
					}else if (songData.type.Equals("diamonds") && SongHelper.isUnlockedByDiamond(songData.songId)) {
						songList.Add(songData);
					}else if (!songData.type.Equals("ads") && !songData.type.Equals("diamonds") && songData.starsToUnlock <= User.main.stars){
						songList.Add(songData);
					}
				}

				if (songList.Count > 0) {
					songList.Sort((songA, songB) => {
						return Score.loadBestStars(songA.file).CompareTo(Score.loadBestStars(songB.file));
					});
					
					songToPreview = songList[0];
				}else{
					Debug.LogError("Cannot find available song to preview, set the first song in songlist to preview");
					songToPreview = SongData.songList[1];
				}
			}

			Log("song to preview = " + songToPreview.file);
			itemNextSong.setData(songToPreview);
		}

		/// <summary>
		/// Walks the list in order and returns the first unlocked, non-endless song whose best
		/// score is 0. Returns null when there is none.
		/// </summary>
		private SongData findUnplayedSong(){
			for (int i = 0; i < SongData.songList.Count; i++) {
				SongData songData = SongData.songList[i];
				// Ad-type and diamond-type songs qualify only once unlocked, and they still need
				// starsToUnlock within the user's stars.
				if((!songData.type.Equals("ads") || SongHelper.isUnlockedByWatchingAds(songData.songId))
				   && (!songData.type.Equals("diamonds") || SongHelper.isUnlockedByDiamond(songData.songId))){
					if(!songData.songId.Equals(SongData.END_LESS)
					   && songData.starsToUnlock <= User.main.stars
					   && Score.loadBestScore(songData.file) == 0){
						return songData;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Maps the content's upward offset over 0 to 300 units onto an alpha of 0 to 1. For
		/// example, 150 gives 0.5, and an overscroll below the origin clamps to 0. Skipped while
		/// out of focus so the fade tweens are not overridden.
		/// </summary>
		public void onScrollListener(Vector2 position){
			if(isFocus){
				float vGroupCurPosY = verticleGroup.localPosition.y;

				float toAlpha = Mathf.Clamp01((vGroupCurPosY - originVerticleGroupPosY) / (300f));
				topGradientAlpha = toAlpha;

				topGradient.color = Utils.setAlpha(Color.white, toAlpha);
			}
		}

		/// <summary>
		/// The challenge item shows if remote config enables it or a cached challenge has the
		/// user's record. It is hidden when the cached remaining time parses to -1; a missing or
		/// unparsable value leaves 0. Signed-out users see the login item plus the inline challenge
		/// item; signed-in users see only the top challenge item.
		/// </summary>
		private void setupItemLoginNChallenge(){
			bool isChallengeEnabled = RemoteConfig.getInstance().getConfigChallengeEnabled();

			long remainingTimeCache = 0L;
			long.TryParse(PlayerPrefs.GetString("challenge_remaining_time_cloud", null), out remainingTimeCache);
			bool isRemainingTimeFromCache = remainingTimeCache == -1L;

			if(!isChallengeEnabled){
				ChallengeData challengeData = ChallengeHelper.getCachedChallengeData();
				if(challengeData != null && challengeData.myRecord != null){
					isChallengeEnabled = true;
				}
			}

			if(!User.isSignedIn()){
				itemLogin.SetActive(true);
				itemChallenge.SetActive(isChallengeEnabled && !isRemainingTimeFromCache);
				itemChallengeTop.SetActive(false);
			}else{
				itemLogin.SetActive(false);
				itemChallenge.SetActive(false);
				itemChallengeTop.SetActive(isChallengeEnabled && !isRemainingTimeFromCache);
			}
		}

		/// <summary>
		/// Also called by reloadSongList after the old holders are destroyed. Holders that are
		/// locked or isUnlocked30Mins subscribe to the shared one-second tick.
		/// </summary>
		private void addItemSong(){
			
			for (var i = 0; i < SongData.songList.Count; i++) {
				var songData = SongData.songList[i];
				Log("songData=" + songData);
				Log("songId=" + songData.songId);
				if(songData.songId.Equals(SongData.END_LESS)) {
					FindObjectOfType<SongHolderEndless>().setSongData(songData);
					continue;
				}

				GameObject songHolderGo;
				// Because i is the index in the song list, firstItemSong is not used when the
				// first song is the endless one.
				if(!itemLogin.activeSelf && !itemChallengeTop.activeSelf && i == 0){
					firstItemSong.SetActive(true);
					songHolderGo = firstItemSong;
				}else{
					songHolderGo = Instantiate(prefabItemSong, verticleGroup);
				}
				SongHolder songHolder = songHolderGo.GetComponent<SongHolder>();
				songHolder.setSongData(songData);

                if (!songHolder.isUnlocked || songHolder.isUnlocked30Mins){
				    onCountdown += songHolder.onCountdown;
                }
			}

			countDownCoroutine = StartCoroutine(startCountdownTimer());
		}
		/// <summary>
		/// Kept so reloadSongList can stop the ticker before addItemSong starts a new one.
		/// </summary>
		Coroutine countDownCoroutine;

        internal event System.Action onCountdown;
		/// <summary>
		/// Loops forever, raising onCountdown once a second until it is stopped or Unity ends it
		/// with this object.
		/// </summary>
		private IEnumerator startCountdownTimer() {
			// One WaitForSeconds instance is reused for every tick.
			var delay = new WaitForSeconds(1f);
			while(true) {
				yield return delay;
				if (onCountdown != null) {
					onCountdown();
				}
			}
		}

		public void showPopupDailyReward(){
			// The scene loads only when the popup queue reaches this popup. The queue's onDismiss
			// is handed to the scene so the queue can continue when the dialog closes.
			DelegatePopup popup = new DelegatePopup().delegateShow(onDismiss => {
				AsyncOperation load = SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DailyReward", LoadSceneMode.Additive);
				
				load.completed += (op) => {
					// Waits for the additive scene to exist, however long it takes to load.
					FindObjectOfType<DailyRewardScene>().onDismiss = onDismiss;
				};
			});
            
            PopupQueue.enqueue(popup);
		}

		void showPopupNewUnlockedSong(){
			
			// The song list is computed when the popup is shown, not when it is queued.
			DelegatePopup popup = new DelegatePopup().delegateShow(onDismiss => {
				Log("show new songs++");
                StartCoroutine(showNewSongs(getNewUnlockedSongs(), onDismiss));
			});
            
            PopupQueue.enqueue(popup);
		}

		/// <summary>
		/// Waits for the additive scene to finish loading before configuring it. On dismiss, the
		/// caller's callback runs first, then the preview resumes if music is on.
		/// </summary>
		IEnumerator showNewSongs(List<SongData> songs, System.Action callback, bool changeTitle = false){
			yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/NewSongUnlocked", LoadSceneMode.Additive);
			FindObjectOfType<UnlockedSongScene>().setSongData(songs);
            if (changeTitle) {
                FindObjectOfType<UnlockedSongScene>().changeTitle();
            }
			FindObjectOfType<UnlockedSongScene>().onDismiss = () => {
				if(callback != null) callback();

				if(UnityEngine.PlayerPrefs.GetInt("music_setting", 1) == 1){	
					resumePreviewing();
				}
			};
		}


		/// <summary>
		/// "slideLeft" animates x from 1200 to 0 and "slideRight" from -1200 to 0, linearly over
		/// 0.3 s, on both the list and the menu root. "fade" uses From() to fade both CanvasGroups
		/// up from 0. Any other effect animates nothing and never calls onComplete.
		/// </summary>
		internal void moveIn(string effect, TweenCallback onComplete){
			isFocus = true;

			float time = 0.3f;
			verticleGroup.parent.gameObject.SetActive(true);
			menuRoot.SetActive(true);

			if("slideLeft".Equals(effect)){
				
				DOVirtual.Float(1200f, 0, time, (x) => {
					Vector3 pos = verticleGroup.parent.localPosition;
					pos.x = x;
					verticleGroup.parent.localPosition = pos;

					pos = menuRoot.transform.localPosition;
					pos.x = x;
					menuRoot.transform.localPosition = pos;
				}).SetEase(Ease.Linear)
					.OnComplete(onComplete);


			}else if("slideRight".Equals(effect)){
				
				DOVirtual.Float(-1200f, 0, time, (x) => {
					Vector3 pos = verticleGroup.parent.localPosition;
					pos.x = x;
					verticleGroup.parent.localPosition = pos;

					pos = menuRoot.transform.localPosition;
					pos.x = x;
					menuRoot.transform.localPosition = pos;
				}).SetEase(Ease.Linear)
					.OnComplete(onComplete);


			}else if("fade".Equals(effect)){

					verticleGroup.parent.GetComponent<CanvasGroup>().DOFade(0, time).From().SetEase(Ease.Linear);
				menuRoot.GetComponent<CanvasGroup>().DOFade(0, time).From().SetEase(Ease.Linear).OnComplete(onComplete);
			}
		}

		/// <summary>
		/// Only "slideLeft" animates. The list moves to x -1200, and the menu root moves to 1.2
		/// expanded widths left, which clears isAnimating when it finishes.
		/// </summary>
		internal void moveOut(string effect){
			isAnimating = true;
			isFocus = false;

			float time = 0.3f;

			if("slideLeft".Equals(effect)){
				verticleGroup.parent.DOLocalMoveX(-1200f, time);

				menuRoot.transform.DOLocalMoveX(-Device.expandedWidth*1.2f, time)
					.OnComplete(() => {
						isAnimating = false;
					});
			}
		}

		/// <summary>
		/// Collects star-type songs whose threshold lies in the range (lastStars, current stars].
		/// Example: with lastStars 10 and 14 stars, thresholds 12 and 14 are included, while 10 and
		/// 15 are not.
		/// </summary>
		internal List<SongData> getNewUnlockedSongs(){
			List<SongData> songs = new List<SongData>();
			for (int i = 0; i < SongData.songList.Count; i++) {
				SongData songData = SongData.songList[i];
				if (songData.type.Equals("stars") 
				    && songData.starsToUnlock > lastStars
				    && songData.starsToUnlock <= User.main.stars) {
					songs.Add(songData);
				}
			}
			return songs;
		}

		/// <summary>
		/// Picks the challenge data to show, stores it in ChallengeScene.challengeData, then hides
		/// the menu and loads the challenge scene. An expired challenge downloads the previous
		/// result. A signed-out user gets the cached current challenge or a download. A signed-in
		/// user first needs a final previous result, which is downloaded if missing or not final.
		/// Every download shows the indicator, and a null result shows the network error dialog.
		/// </summary>
		public void onClickButtonChallenge(){
			RubyAnalytics.logEventCount("click_challenge_button");

			// The isAnimating guard sits here, at scene entry, after any download has finished.
			System.Action enterChallengeScene = () => {
				if(isAnimating) return;
				isAnimating = true;
				SongPreviewer.instance.pause();
				SoundManager.playSoundOnClick();
				startDisappearanceEffect( () => {
					print("enter challenge scene: load scene");
					SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/ChallengeScene", LoadSceneMode.Additive);
				});
			};

			System.Action showDialogNetworkError = () => {
				DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"),
				                             LeanLocalization.GetTranslationText("network_error_msg"),
				                             LeanLocalization.GetTranslationText("ok"));
			};

			bool isLoggedIn = User.isSignedIn();
			
			if(ChallengeHelper.isChallengeExpired()){
				print("challenge expired");

				GameSystem.showIndicator(true, true);
				//download challenge old
				ParseClient.getChallengeDataOldBeforeNew((challengeData) => {
					GameSystem.showIndicator(false, true);

					if(challengeData == null){
						showDialogNetworkError();
					}else{
						ChallengeScene.challengeData = challengeData;
						enterChallengeScene();
					}
				});
			}else{
				print("challenge not expired");

				if(!isLoggedIn){
					print("is not signed in");
					ChallengeData cacheDataCurrent = ChallengeHelper.getCachedChallengeData();
					if(cacheDataCurrent == null){
						print("cacheDataCurrent = null");
						GameSystem.showIndicator(true, true);
						ParseClient.getChallengeData((challengeData) => {
							GameSystem.showIndicator(false, true);

							if(challengeData == null){
								showDialogNetworkError();
							}else{
								ChallengeScene.challengeData = challengeData;
								enterChallengeScene();
							}
						});
					}else{
						print("cacheDataCurrent not null" + cacheDataCurrent.rewards.Count);
						ChallengeScene.challengeData = cacheDataCurrent;
						enterChallengeScene();
					}
				}else{
					print("is signed in");
					ChallengeData cacheDataOld = ChallengeHelper.getCachedOldChallengeData();
					if(cacheDataOld == null || !cacheDataOld.isFinal){
						print("cacheDataOld = null || cacheDataOld.isFinal = false");
						GameSystem.showIndicator(true, true);
						//download challenge old
						ParseClient.getChallengeDataOldBeforeNew((challengeData) => {
							GameSystem.showIndicator(false, true);

							if(challengeData == null){
								showDialogNetworkError();
							}else{
								ChallengeScene.challengeData = challengeData;
								enterChallengeScene();
							}
						});
					}else{
						print("cacheDataOld != null & isFinal");
						// A claimed previous result, or one without the user's record, has nothing
						// left to show, so the current challenge is used.
						if(cacheDataOld.isClaimed || cacheDataOld.myRecord == null){
							print("isClaimed || myRecord = null");
							//get data current
							ChallengeData cacheDataCurrent = ChallengeHelper.getCachedChallengeData();
							if(cacheDataCurrent == null){
								print("cacheDataCurrent = null");
								GameSystem.showIndicator(true, true);
								ParseClient.getChallengeData((challengeData) => {
									GameSystem.showIndicator(false, true);

									if(challengeData == null){
										showDialogNetworkError();
									}else{
										ChallengeScene.challengeData = challengeData;
										enterChallengeScene();
									}
								});
							}else{
								print("cacheDataCurrent != null");
								ChallengeScene.challengeData = cacheDataCurrent;
								enterChallengeScene();
							}
						}else{
							// An unclaimed final result with the user's record is shown first.
							print("is not claimed && myRecord != null");
							ChallengeScene.challengeData = cacheDataOld;
							enterChallengeScene();
						}
					}
				}

			}
		}

        /// <summary>
        /// With no gift boxes left, the button is simply hidden.
        /// </summary>
        public void onClickButtonGiftBox() {
            if (User.main.giftboxes > 0) {
                StartCoroutine(showDialogGiftboxRewarded());
			}else{
				giftBoxButton.gameObject.SetActive(false);
			}
        }

        /// <summary>
        /// Builds a reward holding the user's whole current gift box count for the dialog.
        /// </summary>
        private static IEnumerator showDialogGiftboxRewarded() {
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogGiftBoxRewarded", LoadSceneMode.Additive);
            var reward = new QuaroNor.Parse.ChallengeReward();
            reward.giftbox = User.main.giftboxes;
            FindObjectOfType<DialogGiftboxRewarded>().setData(reward);
        }

		/// <summary>
		/// Keeps the diamond group on screen while the achievement scene loads.
		/// </summary>
		public void openAchievementScene(){
			if(isAnimating) return;
			isAnimating = true;
			SongPreviewer.instance.pause();
			SoundManager.playSoundOnClick();
			disappearExceptDiamondGroup(() => {
				SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Achievement", LoadSceneMode.Additive);
			});
		}


		/// <summary>
		/// The shop scene loads only when no ShopScript is already present.
		/// </summary>
		public void openShop(){
			if(isAnimating) return;

			isAnimating = true;

			if(FindObjectOfType<ShopScript>() == null){
				SongPreviewer.instance.pause();

				RubyAnalytics.logEventCount ("shop_open");

				SoundManager.playSoundOnClick();

				disappearExceptDiamondGroup(() => {
					SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Shop", LoadSceneMode.Additive);
				});
			}
		}

		public void openSettingScene(){
			if(isAnimating) return;
			isAnimating = true;

			SongPreviewer.instance.pause();

			RubyAnalytics.logEventCount("settings_open");

			SoundManager.playSoundOnClick();


			startDisappearanceEffect(() => {
				SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/SettingScene", LoadSceneMode.Additive);
			});
		}

		/// <summary>
		/// A 0.5 s debounce; the menu stays on screen under the diamond store.
		/// </summary>
		public void onClickButtonBuyMoreDiamond(){
			if(isAnimating) return;

			isAnimating = true;

			DOVirtual.DelayedCall(0.5f, () => {
				isAnimating = false;
			});

			if(FindObjectOfType<DialogDiamondStoreScript>() == null){

				RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Songbook", "item", "diamond");

				SoundManager.playSoundOnClick();

				SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
			}
		}

		/// <summary>
		/// Same 0.5 s debounce; the menu is not hidden.
		/// </summary>
		public void openDailyReward(){
			if(isAnimating) return;

			isAnimating = true;

			DOVirtual.DelayedCall(0.5f, () => {
				isAnimating = false;
			});

			SoundManager.playSoundOnClick();

			SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DailyReward", LoadSceneMode.Additive);
		}

		/// <summary>
		/// Hides everything except the diamond group before loading the free shop.
		/// </summary>
		public void openFreeShop(){
			if(isAnimating) return;

			isAnimating = true;

			SongPreviewer.instance.pause();

			RubyAnalytics.logEventCount("free_shop_open");

			SoundManager.playSoundOnClick();

            startDisappearanceEffectExceptDiamondGroup(() => {
				SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/FreeShop", LoadSceneMode.Additive);
			});
		}

		/// <summary>
		/// Each subscription here is undone in OnDisable.
		/// </summary>
		private void OnEnable(){
			AuthListener.onLoggedIn += onLoggedIn;
			AuthListener.onSongRecordsUpdated += onSongRecordsUpdated;

			BackPressHandler.addListener(this);

			TapBattle.EventRegister.StartEventListener<TapBattle.GameEvent>(this);
		}

		/// <summary>
		/// Recounts stars from the updated records, then refreshes every song holder, the endless
		/// holder and the star displays.
		/// </summary>
		void onSongRecordsUpdated(){
			User.main.countStars();
			foreach (var songHolder in FindObjectsOfType<SongHolder>()) {
				songHolder.updateUI();
			}

			//update songholderendless 'open ads'
			if(FindObjectOfType<SongHolderEndless>() != null){
				FindObjectOfType<SongHolderEndless>().updateUI();
				Log("FindObjectOfType<SongHolderEndless>()" + FindObjectOfType<SongHolderEndless>().gameObject.name);
			}

			StarUIDirector.updateAllObjects();
		}

		void onLoggedIn(){
			userInfo.setUser(User.main);
			StarUIDirector.updateAllObjects();
			DiamondUIDirector.updateAllObjects();
		}

		void OnDisable(){
			// Becomes the baseline for the next visit's new-song checks.
			lastStars = User.main.stars;

			AuthListener.onLoggedIn -= onLoggedIn;
			AuthListener.onSongRecordsUpdated -= onSongRecordsUpdated;

			BackPressHandler.removeListener(this);

			TapBattle.EventRegister.StopEventListener<TapBattle.GameEvent>(this);
		}


		/// <summary>
		/// Static, so it works from any scene. With no Songbook present, it only recounts stars.
		/// The event is cleared so destroyed holders are no longer ticked. firstItemSong is kept
		/// and may be reused by addItemSong.
		/// </summary>
		public static void reloadSongList(){
			Songbook songbook = FindObjectOfType<Songbook>();
			if(songbook != null){
				songbook.StopCoroutine(songbook.countDownCoroutine);
				songbook.onCountdown = null;

				Log("reload Songlist");
				songbook.itemLogin.SetActive(false);
				songbook.itemChallengeTop.SetActive(false);
				songbook.itemChallenge.SetActive(false);

				for (int i = 0; i < songbook.verticleGroup.childCount; i++) {
					if(songbook.verticleGroup.GetChild(i).GetComponent<SongHolder>() != null
					   && !songbook.verticleGroup.GetChild(i).gameObject.Equals(songbook.firstItemSong)){
						// Destroy is deferred to the end of the frame, so childCount and the
						// indexes stay valid during this loop.
						Destroy(songbook.verticleGroup.GetChild(i).gameObject);
					}
				}

                songbook.setupItemLoginNChallenge();
                    songbook.addItemSong();
				
                songbook.itemRate.transform.SetAsLastSibling();
                songbook.lastItem.SetAsLastSibling();
			}

			User.main.countStars();
			StarUIDirector.updateAllObjects();
		}

		/// <summary>
		/// Runs once per install, using the PlayerPrefs flag. A full-screen overlay is stretched
		/// over the menu root, and the free shop button is moved into it so it sits above the
		/// overlay. Every close path moves the button back under the footer content and destroys
		/// the overlay. The background and the button itself also open the free shop.
		/// </summary>
		public void checkToShowFreeShopIntro(){
			int introduceFreeShopValue = PlayerPrefs.GetInt("introduce_free_shop", 0);
			if(introduceFreeShopValue == 0){
				PlayerPrefs.SetInt("introduce_free_shop", 1);
				PlayerPrefs.Save();


				GameObject newIntro 
				= UnityEngine.Object.Instantiate(Resources.Load("FreeShopIntro") as GameObject);

				newIntro.transform.SetParent(menuRoot.transform, true);
				RectTransform newIntroRt = newIntro.GetComponent<RectTransform>();
				newIntroRt.offsetMin = Vector2.zero;
				newIntroRt.offsetMax = Vector2.zero;
				newIntro.transform.localScale = Vector3.one;

				Transform freeShopButton = footerGroup.transform.Find("Content/FreeShop");

				freeShopButton.SetParent(newIntro.transform, true);

				newIntro.GetComponentInChildren<TouchListener>().onClick = (eventData) => {
					freeShopButton.SetParent(footerGroup.transform.GetChild(0));
					UnityEngine.Object.Destroy(newIntro);
				};

				newIntro.transform.Find("IntroBg")
				    .GetComponent<Button>()
				    .onClick.AddListener(() => {
						freeShopButton.SetParent(footerGroup.transform.GetChild(0));
						openFreeShop();
						UnityEngine.Object.Destroy(newIntro);
					});

				freeShopButton
					.GetComponent<Button>()
					.onClick.AddListener(() => {
						freeShopButton.SetParent(footerGroup.transform.GetChild(0));
						openFreeShop();
						UnityEngine.Object.Destroy(newIntro);
					});
			}
		}

		/// <summary>
		/// Finds the holder for the song's id. On the way, it notes the first holder whose
		/// threshold is higher, which is where a missing song is inserted. Example: holders needing
		/// 0, 5 and 10 stars, plus a new song needing 7, places the new holder at the 10-star
		/// holder's index. A found holder just gets the new data.
		/// </summary>
		public void focusToSong(SongData songData){
			SongHolder targetSong = null;
			int targetIndex = -1;

			for (int i = 0; i < verticleGroup.childCount; i++) {
				Transform childObj = verticleGroup.GetChild(i);
				SongHolder childSongHolder = childObj.GetComponent<SongHolder>();
				if(childSongHolder != null && childSongHolder.songData != null){
					if(targetIndex == -1 && childSongHolder.songData.starsToUnlock > songData.starsToUnlock){
						targetIndex = i;
					}

					if(childSongHolder.songData.songId.Equals(songData.songId)){
						targetSong = childSongHolder;
						break;
					}
				}
			}

			// A missing song is also added to the global list, which is then re-sorted.
			if(targetSong == null){
				SongData.songList.Add(songData);
				SongData.sortSongList();


				if(targetIndex == -1){
					targetIndex = verticleGroup.childCount - 2;//last item is item challenge, last - 1 is item rate
				}

				GameObject songHolderGo = Instantiate(prefabItemSong, verticleGroup);
				songHolderGo.transform.SetSiblingIndex(targetIndex);
				SongHolder songHolder = songHolderGo.GetComponent<SongHolder>();
				songHolder.setSongData(songData);

                if (!songHolder.isUnlocked || songHolder.isUnlocked30Mins){
				    onCountdown += songHolder.onCountdown;
                }

				// Forces the layout to rebuild now so the new holder's position is valid in this
				// frame.
				LayoutRebuilder.ForceRebuildLayoutImmediate(verticleGroup.GetComponent<RectTransform>());
			}else{
				targetSong.setSongData(songData);
			}
		}

		/// <summary>
		/// Example: if the holder is 200 units above the last item (deltaDistance -200) and
		/// matchedWidthHeight is 1000, an extra 700 is scrolled. The move is speed-based at 5000
		/// units per second, and the preview starts on arrival.
		/// </summary>
		private void scrollToSong(Transform songHolder){
			float deltaDistance = songHolder.localPosition.y - lastItem.localPosition.y; // always <= 0 ; <0 is above; ==0 is at the bottom;
			float pixelToScroll = 0;
			if(deltaDistance < 0.5f * Device.matchedWidthHeight){
				pixelToScroll = 0.5f * Device.matchedWidthHeight - deltaDistance;
			}

			verticleGroup.DOLocalMoveY(-songHolder.localPosition.y - pixelToScroll, 5000).SetSpeedBased()
				.OnComplete(() => {
					songHolder.GetComponent<SongHolder>().OnClickButtonPreview();
				});
		}

		/// <summary>
		/// Shows a quit confirmation; only the second button (yes) quits the application.
		/// </summary>
		public bool onBackPress(){
			DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("quit_game"),
			                             LeanLocalization.GetTranslationText("quit_game_question"),
			                             LeanLocalization.GetTranslationText("no"),
			                             LeanLocalization.GetTranslationText("yes"))
				.setOnButton2Click(() => {Application.Quit(); });
			return false;
		}
	
		/// <summary>
		/// Single-song variant; it always uses the changed title.
		/// </summary>
		IEnumerator showNewSongs(SongData songData, System.Action onDismiss){
			Log("show dialog NewSongUnlocked");
			yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/NewSongUnlocked", LoadSceneMode.Additive);
			FindObjectOfType<UnlockedSongScene>().setSongData(new List<SongData>(){ songData });
			FindObjectOfType<UnlockedSongScene>().changeTitle();
			Log("setData for NewSongUnlocked");
			FindObjectOfType<UnlockedSongScene>().onDismiss = () => {
				if(onDismiss != null) onDismiss();
				if(UnityEngine.PlayerPrefs.GetInt("music_setting", 1) == 1){	
					resumePreviewing();
				}
			};
		}

		/// <summary>
		/// Handles only the first pending notification per call and removes it whatever its type. A
		/// song notification becomes an encrypted new song whose audio and track URLs are prefixed
		/// with Constant.SONGS_URL. star_required is parsed with Int32.Parse.
		/// </summary>
		private void processNotification(){
			Log("processNotification count=" + GameSystem.pendingNotifications.Count);
			if(GameSystem.pendingNotifications.Count > 0){
				var notification = GameSystem.pendingNotifications[0];
				if(notification.ContainsKey("type")){
					switch(notification["type"]){
						case "song":
                            if (notification.ContainsKey("song_id") && notification.ContainsKey("song_type") && notification.ContainsKey("url_audio") && notification.ContainsKey("url_track") && notification.ContainsKey("song_type") && notification.ContainsKey("star_required") && notification.ContainsKey("song_title")) {
                                SongData songData = new SongData();
                                songData.songId = notification["song_id"];
                                songData.urlAudio = Constant.SONGS_URL + notification["url_audio"];
                                songData.urlTrack = Constant.SONGS_URL + notification["url_track"];
                                songData.type = notification["song_type"];
                                songData.starsToUnlock = System.Int32.Parse(notification["star_required"]);
                                songData.file = "encrypted/" + songData.songId;
                                songData.mp3 = "encrypted/mp3/" + songData.songId;
                                songData.title = notification["song_title"];
                                songData.revision = 0;
                                songData.isEncrypted = true;
                                songData.isNewSong = true;

								// Only an unplayed new song is marked, added to the new-song list,
								// given a holder and queued for a popup.
								if(!SongHelper.isNewSongPlayed(songData)){
									SongHelper.setUnplayedForNewSong(songData);

									SongData.AddToListNewSong(songData);

									focusToSong(songData);

									DelegatePopup popup = new DelegatePopup().delegateShow(onDismiss => {
										StartCoroutine(showNewSongs(songData, onDismiss));
									});
                    
									PopupQueue.enqueue(popup);
								}
                            } else{
                                Debug.LogError("Missing required song data");
                            }
							break;
                        case "news":
                            break;
                        default:
                            break;
					}
				}else{
					Debug.LogError("missing notification type");
				}

				GameSystem.pendingNotifications.RemoveAt(0);
			}
		}

		//TapBattle
		public void OnEvent(TapBattle.GameEvent newEvent){
			// A DisableChallenge event rebuilds the list only if a challenge item is currently
			// visible.
			if(newEvent.EventName.Equals("DisableChallenge")){
				if(itemChallenge.activeSelf || itemChallengeTop.activeSelf){
					reloadSongList();
				}
			}
		}
	}
}
