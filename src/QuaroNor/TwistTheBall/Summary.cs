using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;

using System.Collections.Generic;
using Lean.Localization;

using System.Collections;

using QuaroNor.UI;
using Evvezo.Utils;

namespace QuaroNor.TwistTheBall {

	public class Summary : MonoBehaviour, BackPressListener {

        public Transform root;
		public Text encourageText;
		public Transform starGroup;
		public Text score;
        public Text textCompletion;
        public Text continueGuide;
        public GameObject encourageTextRef;
        public GameObject suggestionText;
        public UnityEngine.UI.Image completionProgress;
		public UnityEngine.UI.Image continueProgress;
		public Transform btnRestart;
        public Transform buttonHome;
        public Transform btnLeaderboard;
        public Text labelContinue;
        public Text songTitle;
        public GameObject bannerNewScore;
        public GameObject bannerNewStar;

        public GameObject nomalModeUi;

		public Transform transformTotalStars;
		public Transform transformTotalDiamonds;
		public Transform transformDiamondReward;

		public GameObject prefabIconDiamond;
		public GameObject prefabIconRestart;
		public GameObject prefabIconStar;

        public GameObject uiState1;
        public GameObject uiState2;
        public GameObject btnContinueAds;
        public GameObject btnContinueDiamond;
        public GameObject btnNoThanks;

        public GameObject circleProgressBar;
        public GameObject bottomBackgrounds;
        public GameObject bottomLineRef;
		public GameObject bottomLine;

		public GameObject scoreGroup;
		public GameObject avatarGroup;
		public GameObject diamondGroup;

		public Text continuePriceText;

		public UI.UserInfoGroupDirector userInfo;

		public int TIME_FREE_CONTINUE = 2;
		bool canShowRewardVideo = false;

		public Text textRankLeaderboard;

		bool stopContinueAnim = false;
		bool canContinue = true;

		int currentRewardDiamond = 0;
		bool isNewScore = false;
		bool isNewStar = false;
		int collectedStars = 0;

		SongData songData;
        bool didEnterScene = false;

		UIState currentState = UIState.START;

        enum UIState
        {
            STATE1,
            STATE2,
            START
        }

		bool hitContinueButton = false;

		float avatarGroupPosXOut;
		float diamondGroupPosXOut;

        // button continue
        public List<GameObject> continueButtons;
        // button replay, home, leaderboard
        public List<GameObject> resultButtons;

        public Transform btnPosition;
        public Transform bottom_line_ref_ads;
        public Transform btnPositionWithBanner;

        private string encourageTextNewRecord;
        private string encourageTextNewCheckPoint;
        private string encourageTextComplete;
        private string encourageTextMoreStar;

		bool locked = false;
        float orginalBgSize = 0f;
        float orginalBgSizeWithBanner = 0f;
		float bgSize;
		public Image btnBg;

		public GameObject btnDoubleBonus;
		int bonusDiamonds = 0;
		bool videoAdsAvailable = false;
		bool showFirstStatePending = false;

		GameManager gameManager;
		CanvasManager canvasManager;
		Player player;

		public AudioClip newRecordAudio;
		public AudioClip audioOnGainStar;
		public AudioClip gemsAudio;
		public AudioClip newStarAudio;
		public AudioClip scoreCountingAudio;
		bool destroyBannerOnDisable = false;
		bool bannerVisible = false;

		bool bgExpanded = false;

		static string lastPlayedSong;
		static int retryCount;
		static int reviveCount;
		bool isContinueForFree;

		void Awake () {
			GameSystem.currentScene = "Summary";
			Diamond.init ();

			encourageTextNewRecord = LeanLocalization.GetTranslationText("encourageTextNewRecord");
			encourageTextNewCheckPoint = LeanLocalization.GetTranslationText("encourageTextNewCheckPoint");
			encourageTextComplete = LeanLocalization.GetTranslationText("encourageTextComplete");
			encourageTextMoreStar = LeanLocalization.GetTranslationText("encourageTextMoreStar");

			isContinueForFree = PlayerPrefs.GetInt("unlimit_continue_for_free", 0) == 1;
			if(isContinueForFree) {
				Diamond.diamondNeedToContinue = 0;
			}

			continuePriceText.text = "-" + Diamond.diamondNeedToContinue;
		}

		void Log(object message) {
			Utils.Log("Result Scene", message);
		}

		void updateButtonBackgroundHeight(GameObject target) {
		}

        void Start () {
			if(SingletonMono<AdsService>.Instance.displayOrLoadBanner()) {
				onShowBanner();
			}
			videoAdsAvailable = AdsManager.isRewardedVideoAvailable();
			if(Device.isEditor()) {
				videoAdsAvailable = true;
			}

			#if UNITY_ANDROID || UNITY_IPHONE
			IronSourceEvents.onBannerAdScreenPresentedEvent += onShowBanner;
			IronSourceEvents.onBannerAdLoadedEvent += onBannerLoaded;
			IronSourceEvents.onBannerAdLoadFailedEvent += onBannerLoadFailed;
			#endif

            this.gameManager = GameObject.FindObjectOfType<GameManager>();
            this.canvasManager = GameObject.FindObjectOfType<CanvasManager>();
            this.player = GameObject.FindObjectOfType<Player>();
            this.songData = GameManager.songData;

			score.gameObject.SetActive(false);
			songTitle.text = GameManager.songData.title;
			songTitle.gameObject.SetActive(false);
			bottomBackgrounds.GetComponent<CanvasGroup>().alpha = 0;

			locked = false;
			float bottomLineRefTop = this.bottomLineRef.transform.localPosition.y  + this.bottomLineRef.GetComponent<RectTransform>().rect.yMax;
			float bottomLineRefAdsTop = this.bottom_line_ref_ads.localPosition.y  + this.bottom_line_ref_ads.GetComponent<RectTransform>().rect.yMax;
			float bottomLineTop = this.bottomLine.transform.localPosition.y + this.bottomLine.GetComponent<RectTransform>().rect.yMin;
			this.bottomLineRef.SetActive(false);
			this.orginalBgSize = bottomLineRefTop - bottomLineTop;
			userInfo.setUser(User.main);
			this.orginalBgSizeWithBanner = bottomLineRefAdsTop - bottomLineTop;
			this.bgSize = this.orginalBgSize;

			if(bannerVisible && videoAdsAvailable){
				bgSize = this.orginalBgSizeWithBanner;
			}

			if(gameManager.getCheckpoint() == 3 && gameManager.endlessLap == 0) {
				encourageText.gameObject.SetActive(false);
			}

			if(needShowFirstState()){
				setupFirstState();
			}else{
				setupSecondSate();
			}

			setupAppearanceValues();
			startAppearanceEffect();

            if (gameManager.getCheckpoint() < 3) {
                if (!songData.songId.Equals(lastPlayedSong))
                {
                    retryCount = 0;
                    reviveCount = 0;
                }
                lastPlayedSong = songData.songId;
            }
        }

		void onBannerLoadFailed(IronSourceError error) {
			Log("onBannerFailed");
		}

		void onBannerLoaded(){
			Log("onBannerLoaded");
			onShowBanner();
		}

		void onShowBanner() {
			Log("onShowBanner");
			bannerVisible = true;
			if(currentState == UIState.STATE1){
				if(bgSize.Equals(orginalBgSize)){
					updateLayoutFirstStateForBanner();
				}
			}else if(currentState == UIState.STATE2){
				updateLayoutSecondStateForBanner();
			}
		}

		void updateLayoutFirstStateForBanner() {
			bottomLine.SetActive(false);
			Log("updateLayoutFirstStateForBanner");
			if(videoAdsAvailable) {
				if(bgSize.Equals(orginalBgSize)) {
					GameObject.Find("continueButtons").transform.localPosition += Vector3.up * 90f;

					bgSize = orginalBgSizeWithBanner;
					RectTransform bgTranform = btnBg.GetComponent<RectTransform>();
					if(bgExpanded) {
						var currentValue = bgTranform.sizeDelta;
						if(!currentValue.y.Equals(bgSize)) {
							bottomBackgrounds.GetComponent<CanvasGroup>().DOFade(1f, 0.1f);
							bgTranform.DOSizeDelta(new Vector2(bgTranform.sizeDelta.x, bgSize), 0.1f);
							Log("Resize Bottom Bg");
						}
					}
				}
			}


		}

		void updateLayoutSecondStateForBanner() {
			Log("updateLayoutSecondStateForBanner");
			bottomLine.SetActive(false);
			bgSize = orginalBgSize;

			Vector3 firstButtonPosition = resultButtons[0].transform.localPosition;
			if(firstButtonPosition.y.Equals(btnPosition.localPosition.y)) {
				Log("update result button position");
				foreach(GameObject btn in resultButtons){
					btn.transform.localPosition = new Vector3(btn.transform.localPosition.x, btnPositionWithBanner.localPosition.y, btn.transform.localPosition.z);
				}
				btnLeaderboard.transform.localPosition += Vector3.up * 45f;
			}else{
				Log("resultButtons pos Y=" + resultButtons[0].transform.localPosition.y);
				Log("btnPosition pos Y=" + btnPosition.localPosition.y);
			}
		}

		void setupAppearanceValues() {
			avatarGroupPosXOut = - Device.expandedWidth;
			diamondGroupPosXOut = 0.5f * Device.expandedWidth;
			setDisappeared();
		}

		void setDisappeared() {
			diamondGroup.transform.GetChild(0).localPosition = Vector3.right * diamondGroupPosXOut;
			diamondGroup.SetActive(false);
			avatarGroup.transform.GetChild(0).localPosition = Vector3.right * avatarGroupPosXOut;
			avatarGroup.SetActive(false);
		}

		void startAppearanceEffect(TweenCallback onComplete = null) {
			didEnterScene = true;
			expandBottomBackgrounds();
			moveInAvatarNDiamondGroup();
		}

		void moveInAvatarNDiamondGroup(TweenCallback onComplete = null) {
			avatarGroup.SetActive(true);
			diamondGroup.SetActive(true);
			avatarGroup.transform.GetChild(0).DOLocalMoveX(0f, 0.3f);
			diamondGroup.transform.GetChild(0).DOLocalMoveX(0f, 0.3f).OnComplete(onComplete);
		}

		void moveOutAvatarNDiamondGroup(TweenCallback onComplete = null) {
			avatarGroup.transform.GetChild(0).DOLocalMoveX(avatarGroupPosXOut, 0.3f);
			diamondGroup.transform.GetChild(0).DOLocalMoveX(diamondGroupPosXOut, 0.3f)
				.OnComplete(() => {
					avatarGroup.SetActive(false);
					diamondGroup.SetActive(false);
					if(onComplete != null) {
						onComplete();
					}
				});
		}



        bool needShowFirstState() {
			showFirstStatePending = false;
			if(isContinueForFree) {

				this.showFirstStatePending = true;
				return true;
			}
			if(GameManager.getGameMode() == (int)GameMode.CHALLENGE
				|| gameManager.endlessLap > 0 && gameManager.getCheckpoint() == 3 && gameManager.endlessModeContinueCount == 0
				) {
				this.showFirstStatePending = true;
				return true;
			}

            if (GameManager.getGameMode() == (int)GameMode.ENDLESS)
            {
                return false;
            }

			if (gameManager.timeContinue >= RemoteConfig.getInstance().getMaxReviveTimes())
			{
				return false;
			}

			if (RemoteConfig.getInstance().getConfigReviveAnywhere()){
				float elapsedSeconds = gameManager.getElapsedTimeOfTheSongInSeconds();
				if (elapsedSeconds >= RemoteConfig.getInstance().getConfigReviveCondition())
				{
					this.showFirstStatePending = true;
					return true;
				}
				else
				{
					return false;
				}
			}else{
				if(gameManager.getCheckpoint() == 0 || gameManager.getCheckpoint() == 3) {
					return false;
				}else{
					this.showFirstStatePending = true;
					return true;
				}
			}
		}

		void setupFirstState() {
			uiState1.SetActive(true);
			uiState2.SetActive(false);
			currentState = UIState.STATE1;
			bool isChallengeMode = (GameManager.getGameMode() == (int)GameMode.CHALLENGE);
			bool showContinueAdsButton = true;
			var reviveType = RemoteConfig.getInstance().getConfigReviveType();
			if(isChallengeMode) {
				var sequenceStep = PlayerPrefs.GetInt("revive_sequence_challenge", 0);
				showContinueAdsButton =  reviveType.Equals("optimize_ads") || (reviveType.Equals("sequence") && sequenceStep == 0);
				if(reviveType.Equals("sequence")) {
					PlayerPrefs.SetInt("revive_sequence_challenge", sequenceStep == 0 ? 1 : 0);
					PlayerPrefs.Save();
				}
			}else{
				var sequenceStep = PlayerPrefs.GetInt("revive_sequence_normal", 0);
				showContinueAdsButton = reviveType.Equals("optimize_ads") || (reviveType.Equals("sequence") && sequenceStep == 0);
				if(reviveType.Equals("sequence")) {
					PlayerPrefs.SetInt("revive_sequence_normal", sequenceStep == 0 ? 1 : 0);
					PlayerPrefs.Save();
				}
			}

			bool isEndlessRestart = (gameManager.endlessLap > 0 && gameManager.getCheckpoint() == 3);

			bool enabledContinueAdsButton = (videoAdsAvailable && showContinueAdsButton && !isContinueForFree) || isEndlessRestart;
			btnContinueAds.SetActive(enabledContinueAdsButton);
			if(!enabledContinueAdsButton) {
				hideButtonAds();
			}else if(isEndlessRestart || videoAdsAvailable && showContinueAdsButton) {
				hideButtonDiamond();
			}


			if(isContinueForFree) {
				var btnDiamondLableGroup = btnContinueDiamond.transform.Find("LabelGroup");
				var btnDiamondIconGroup = btnContinueDiamond.transform.Find("IconGroup");
				if(btnDiamondLableGroup != null && btnDiamondIconGroup != null) {
					btnDiamondIconGroup.gameObject.SetActive(false);
					btnDiamondLableGroup.localPosition = Vector3.zero;
				}
				suggestionText.SetActive(false);
			}

			continueButtons.Remove(btnNoThanks);

			foreach(GameObject btn in continueButtons){
				btn.SetActive(false);
			}
			btnNoThanks.SetActive(false);
			circleProgressBar.SetActive(false);
			Text priceText = btnContinueDiamond.transform.GetChild(1).GetComponentInChildren<Text>(true);
			priceText.text = "-" + Diamond.diamondNeedToContinue;

			if(isEndlessRestart) {
				encourageText.text = LeanLocalization.GetTranslationText("restart_endless_mode");
			}else{
				encourageText.text = getEncourageString();
			}

			try {
				btnContinueAds.GetComponentInChildren<Text>().text = LeanLocalization.GetTranslationText("continue").ToUpper();
				btnContinueDiamond.GetComponentInChildren<Text>().text = LeanLocalization.GetTranslationText("continue").ToUpper();
			} catch{
			}

			if(bannerVisible) {
				bottomLine.SetActive(false);

				if(videoAdsAvailable) {
					GameObject.Find("continueButtons").transform.localPosition += Vector3.up * 90f;
					Log("setupFirstState:move up continue buttons");

					bgSize = orginalBgSizeWithBanner;
				}
			}
		}

		void hideButtonDiamond() {
			suggestionText.gameObject.SetActive(false);
			continueButtons.RemoveAt(1);
			btnContinueDiamond.SetActive(false);
			var buttonContinueDiamondSize = btnContinueDiamond.GetComponent<RectTransform>().sizeDelta;
			var noThanksY = orginalBgSize/2  - buttonContinueDiamondSize.y / 2 - 20f;
			btnNoThanks.transform.localPosition = new Vector3(0, noThanksY);
		}

		void hideButtonAds() {
			continueButtons.RemoveAt(0);
			var buttonContinueDiamondSize = btnContinueDiamond.GetComponent<RectTransform>().sizeDelta;
			var newPosY = orginalBgSize/2  + buttonContinueDiamondSize.y / 2 + 20f;
			btnContinueDiamond.transform.localPosition = new Vector3(0, newPosY);
			var noThanksY = orginalBgSize/2  - buttonContinueDiamondSize.y / 2 - 20f;
			btnNoThanks.transform.localPosition = new Vector3(0, noThanksY);
		}

		void setupSecondSate(){
			Log("setupSecondSate");
			uiState1.SetActive(false);
			uiState2.SetActive(true);
			locked = false;
			currentState = UIState.STATE2;

			calculateBonus();

			scoreGroup.SetActive(false);
			starGroup.gameObject.SetActive(false);

			btnDoubleBonus.SetActive(false);
			transformDiamondReward.gameObject.SetActive(false);

			for(var i = 0; i < resultButtons.Count; i++){
				var btn = resultButtons[i];
				btn.SetActive(false);
			}
			btnLeaderboard.gameObject.SetActive(false);

			if(bannerVisible) {
				updateLayoutSecondStateForBanner();
			}

			btnRestart.GetComponent<Button>().onClick.AddListener(onRestartClick);

			var point = canvasManager.getPoint();
			var rank = Score.getRankAfterReorderFriendLeaderboard(songData.file, point);

			if (rank <= 0)
			{
				this.textRankLeaderboard.text = "1";
			}
			else
			{
				this.textRankLeaderboard.text = rank.ToString();
			}
			Score.reorderCountryLeaderboard(songData.file, point);
			Score.reorderWorldLeaderboard(songData.file, point);

            if (gameManager.getCheckpoint() > 0)
            {
                Score.setUserPropertySongCountByStar();
            }
        }

		void expandBottomBackgrounds() {
			RectTransform bgTranform = btnBg.GetComponent<RectTransform>();
			bottomBackgrounds.GetComponent<CanvasGroup>().DOFade(1f, 0.1f);
			bgTranform.DOSizeDelta( new Vector2(bgTranform.sizeDelta.x, bgSize), 0.2f)
				.SetEase(Ease.OutQuad)
				.SetDelay(0.1f)
				.OnComplete(()=>{
                    bgExpanded = true;
                    if(bannerVisible) {
                        if(currentState == UIState.STATE1) {
                            if(videoAdsAvailable) {
                                if(bgSize.Equals(orginalBgSize)) {
                                    bgSize = orginalBgSizeWithBanner;
                                    GameObject.Find("continueButtons").transform.DOLocalMoveY(90f, 0.1f)
                                        .SetRelative();
                                    Log("expandBottomBackgrounds:move up continueButtons");
                                }
                                var currentValue = bgTranform.sizeDelta;
                                if(!currentValue.y.Equals(bgSize)) {
                                    bgTranform.DOSizeDelta(new Vector2(bgTranform.sizeDelta.x, bgSize), 0.1f);
                                    Log("expandBottomBackgrounds:resize bottom bg");
                                }
                            }
                        }
                        bottomLine.SetActive(false);
                    }
                    if(showFirstStatePending) {
                        showFirstState();
                    }else{
                        if(GameManager.getGameMode() == (int)GameMode.NORMAL) {
                            this.songTitle.transform.localPosition = new Vector3(this.songTitle.transform.localPosition.x, this.songTitle.transform.localPosition.y, this.songTitle.transform.localPosition.z);
                            this.songTitle.gameObject.SetActive(true);
                            this.songTitle.transform.DOScale(0.01f, 0.3f).From();

                            this.encourageText.transform.DOScale(0.01f, 0.3f).From().SetDelay(0.2f);
                        }

                        this.encourageText.transform.localPosition = new Vector3(this.encourageText.transform.localPosition.x, this.encourageTextRef.transform.localPosition.y, this.encourageText.transform.localPosition.z);
                        showSecondState();     

                    }
					
				});
		}

		void collapseBottomBackgrounds(TweenCallback callback = null) {
			var size = this.bottomLine.GetComponent<RectTransform>().sizeDelta;
			var endValue = size.y;
            RectTransform bgTranform = btnBg.GetComponent<RectTransform>();
			bottomBackgrounds.GetComponent<CanvasGroup>().DOFade(1f, 0.1f).SetDelay(0.1f);
			bgTranform.DOSizeDelta( new Vector2(bgTranform.sizeDelta.x, endValue), 0.2f)
				.SetEase(Ease.InQuad)
				.OnComplete(callback);
		}

		void showFirstState() {
            Log("showFirstState:");
			moveInContinueButtons( );
			var cameraMenu = gameManager.cameraMenu.GetComponent<Camera>();
			cameraMenu.enabled = false;

			int reviveCountdown = RemoteConfig.getInstance().getConfigReviveCountdown();
			circleProgressBar.GetComponent<CircleProgressBarSmooth>().setMaxLevel(reviveCountdown);

			circleProgressBar.transform.DOScale(0.01f, 0.5f)
			.From()
			.SetEase(Ease.OutQuad)
			.OnStart(()=>{
				circleProgressBar.SetActive(true);
			})
			.OnComplete(()=>{
				startCountDown();

				btnNoThanks.transform.DOLocalMoveY(-100, 0.2f)
				.From(true)
				.SetDelay(RemoteConfig.getInstance().getConfigSkipReviveTime())
				.OnStart(()=>{
					btnNoThanks.SetActive(true);
					continueButtons.Add(btnNoThanks);
				});
			});
		}

		void startCountDown() {
            circleProgressBar.GetComponent<CircleProgressBarSmooth>().startCountDown(onCountDownFinished);
		}

		void stopCountDown() {
		    circleProgressBar.GetComponent<CircleProgressBarSmooth>().stopCountDown();
		}

		void onCountDownFinished() {
			if(GameManager.getGameMode() == (int)GameMode.CHALLENGE) {
				GameManager.gobackToChallengeScene(gameManager);
			}else if(currentState == UIState.STATE1){
				changeUIState();
			}
		}

		void showSkipButton() {
			btnNoThanks.transform.DOLocalMoveY(200f, 0.2f)
			.From(true);
		}

		void hideFirstState()
		{
			this.songTitle.gameObject.SetActive(true);
			this.encourageText.transform.DOLocalMoveY(encourageTextRef.transform.localPosition.y, 0.3f)
			.SetEase(Ease.OutQuad);

			this.suggestionText.gameObject.SetActive(false);
			circleProgressBar.transform.DOScale(0.01f, 0.5f)
			.SetEase(Ease.InQuad)
			.OnComplete(()=>{
				circleProgressBar.SetActive(false);
			});
			locked = true;
			moveOutContinueButtons(() => {
				setupSecondSate();
				showSecondState();
			});
		}

		void showSecondState() {
			scoreGroup.transform.DOScale(0.01f, 0.5f)
			.From()
			.SetEase(Ease.OutQuad)
			.OnStart(()=>{
				scoreGroup.SetActive(true);
                StartCoroutine(RotateScoreOutline());
			});

			if(bannerVisible) {
				RectTransform bgTranform = btnBg.GetComponent<RectTransform>();
				bgSize = orginalBgSize;
				bgTranform.DOSizeDelta( new Vector2(bgTranform.sizeDelta.x, bgSize), 0.2f);
				Log("showSecondState:resize bottom bg");
			}

			moveInResultButtons();

            starGroup.transform.DOScale(0.01f, 0.3f)
            .From()
            .OnStart(()=>{
				starGroup.gameObject.SetActive(true);
			});

			doGameOverJob();
		}

        IEnumerator RotateScoreOutline()
        {
            Transform outlineTranform = scoreGroup.transform.Find("bg");
            if (outlineTranform != null)
            {
                while (true)
                {
                    outlineTranform.eulerAngles = new Vector3(outlineTranform.eulerAngles.x, outlineTranform.eulerAngles.y, outlineTranform.eulerAngles.z - 1);
                    yield return new WaitForSeconds(.03f);
                }
            }
        }

		void doGameOverJob(){
			int point = canvasManager.getPoint();
            int checkpoint = gameManager.getCheckpoint();

			showInterstitialIfNeed();

			var cameraMenu = gameManager.cameraMenu.GetComponent<Camera>();
			cameraMenu.enabled = false;


			if(checkpoint >= RemoteConfig.getInstance().getMinStarsForRateCounting()){
				RateUsManager.getInstance().increaseCounter2();
			}

			if(checkpoint > 0){
				RateUsManager.getInstance().checkToIncreaseCounter1(songData.file);
			}

			if(point > 0
				&& canvasManager.getPoint() >= Score.loadBestScore(songData.file)
				&& songData.leaderboard != null)
			{
					try
					{
						songData.leaderboard.SubmitScore(point, null);
					}
					catch
					{ }
			}

			if(gameManager.endlessLap > 0 && gameManager.getCheckpoint() == 3) {
				RubyAnalytics.logEventValue("endless_mode_level", "level", gameManager.endlessLap);
			}
			if(GameManager.getGameMode() == (int)GameMode.ENDLESS ) {
				RubyAnalytics.logEventValue("endless_result", "score", point);
			}else {
				var completeRate = gameManager.getCompleteNotePercent();
				double completeLevel = System.Math.Floor((double)(completeRate/10));
				RubyAnalytics.logEvent("song_complete", "song_title", songData.title, "complete_level", completeLevel.ToString(), "complete_percent", completeRate);
				FirebaseEventBuilder builder = new FirebaseEventBuilder("song_result")
				.addStringValue("song_id", songData.songId)
				.addStringValue("name", songData.title)
				.addDoubleValue("score", point)
				.addLongValue("song_star", checkpoint)
				.addDoubleValue("level", songData.sortIndex)
				.addDoubleValue("progress", completeRate)
				.addStringValue("unlock", SongHelper.currentUnlockedType);
				RubyAnalytics.logFirebaseEvent(builder);
			}


			onStartNomalMode();

		}

		void moveInContinueButtons(){
			TweenUtils.moveObjects(continueButtons, 1080f, Ease.OutQuad, true, () => {
			});
		}

        void moveOutContinueButtons(TweenCallback callback) {
			DOVirtual.DelayedCall( 0.15f, () => {
					TweenUtils.moveObjects(continueButtons, -1080f, Ease.InQuad, false, callback);
			});
		}

		void moveInResultButtons() {
			TweenUtils.moveObjects(new List<GameObject>(){ btnLeaderboard.gameObject}, 1080f, Ease.OutQuad, true, () => {
				TweenUtils.moveObjects(resultButtons, 1080f, Ease.OutQuad, true, () => {
					if(bannerVisible) {
						bgSize = orginalBgSize;

						Vector3 firstButtonPosition = resultButtons[0].transform.localPosition;
						if(firstButtonPosition.y.Equals(btnPosition.localPosition.y)) {
							foreach(GameObject btn in resultButtons){
								btn.transform.DOLocalMoveY(btnPositionWithBanner.localPosition.y, 0.2f);
							}
							btnLeaderboard.transform.DOLocalMoveY(45, 0.2f)
								.SetRelative();;
						}
					}
				});
			});
		}

		void moveOutResultButtons(TweenCallback callback = null){
			TweenUtils.moveObjects(resultButtons, -1080f, Ease.InQuad, false, callback);
			TweenUtils.moveObjects(new List<GameObject>(){ btnLeaderboard.gameObject}, -1080f, Ease.InQuad, false);
		}

		public void onClickBtnContinueAds() {
			if(locked) return;
			circleProgressBar.GetComponent<CircleProgressBarSmooth>().pauseCountDown();
			DOTween.Kill(btnNoThanks.transform);
			SoundManager.playSoundOnClick();
			if (AdsManager.isRewardedVideoAvailable ()) {
				FindObjectOfType<AdsManager>().ShowRewardedVideo("revive", (reward) =>{
					Log("onClickBtnContinueAds TypeReward xxx");
					logEventContinueGame("ads", 0);
					logEventEndgameAction("continue");
					continuePlay();
					logEventSongRevival("RewardVideo");
				});
			}else if (Application.platform == RuntimePlatform.WindowsEditor) {
				continuePlay();
			}else { 
				var dialog = DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("watch_video_ads_err"), LeanLocalization.GetTranslationText("ok"));
				dialog.setOnButton1Click(() => {
					circleProgressBar.GetComponent<CircleProgressBarSmooth>().resumeCountDown();
				});
			}
		}

		public void onClickBtnContinueDiamond() {
			if(locked) return;
			circleProgressBar.GetComponent<CircleProgressBarSmooth>().pauseCountDown();
			DOTween.Kill(btnNoThanks.transform);
			SoundManager.playSoundOnClick();
			if(isContinueForFree) {
				logEventSongRevival("Diamonds");
				continuePlay();
				return;
			}
			if(User.main.diamonds >= Diamond.diamondNeedToContinue) {
                logEventContinueGame("diamond", Diamond.diamondNeedToContinue);
                logEventEndgameAction("continue");
				Diamond.updateUserDiamond(-Diamond.diamondNeedToContinue);
				Diamond.updateDiamondNeedContinue();

				runEffectDiamondFlyingForPaying();
			}else{
				RubyAnalytics.logEventAction("diamond_shop_open", "location", "summary");
				StartCoroutine(showDiamondStore());
			}
		}

		IEnumerator showDiamondStore() {
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync ("TwistTheBall-PlatformJumper/Scene/DiamondStore", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			var diamondStore = GameObject.FindObjectOfType<QuaroNor.UI.DialogDiamondStoreScript>();
			diamondStore.setRequirement(QuaroNor.UI.DialogDiamondStoreScript.RequirementType.CONTINUE_PLAY, Diamond.diamondNeedToContinue);
			diamondStore.setListener(onDialogDiamondStoreClose);
		}

		void changeUIState(){
			currentState = UIState.STATE2;
			hideFirstState();
		}

		public void onClickBtnNoThanks() {
			if(locked) return;
			SoundManager.playSoundOnClick();
			stopCountDown();
			if(GameManager.getGameMode() == (int)GameMode.CHALLENGE) {
				GameManager.gobackToChallengeScene(gameManager);
			}else{
				changeUIState();
			}
		}

		internal void moveIn()
		{

		}

		void showInterstitialIfNeed() {
            Log("Summary:check showInterstitialIfNeed");
            AdsManager adsManager = GameObject.FindObjectOfType<AdsManager>();
			if(adsManager == null) return;
			if(isContinueForFree && gameManager.getCheckpoint() < 1) return;
			if (adsManager.checkAllConditionsForIntersitial())
			{
                Log("Summary:showInterstitial");
                StartCoroutine(adsManager.showInterstitial(0.3f, ()=>{
                    stopContinueAnim = false;
                }));

                stopContinueAnim = true;
                adsManager.increCounterInterstitial();
			}
		}

		void calculateBonus() {
			var star = gameManager.getCheckpoint();
			var lastStar = Score.loadBestStars(songData.file);
			isNewStar = star > lastStar;
			isNewScore = canvasManager.getPoint() > Score.loadBestScore(songData.file);

			collectedStars = star;
			bonusDiamonds = 0;

			// award collected diamonds
			bonusDiamonds += gameManager.numCollectedDiamonds;
			currentRewardDiamond = gameManager.numCollectedDiamonds;

			// award farm diamonds
			bonusDiamonds += collectedStars * 2;

			if(star > 0) {
				var comboBonus = 0;
				if(gameManager.maxComboLevelReached == 1) {
					comboBonus = 1;
				}else if(gameManager.maxComboLevelReached == 2) {
					comboBonus = 3;
				}else if(gameManager.maxComboLevelReached == 3) {
					comboBonus = 6;
				}
				bonusDiamonds += comboBonus;
				currentRewardDiamond += comboBonus;
			}

			transformDiamondReward.GetComponentInChildren<Text>().text = "+" + currentRewardDiamond;

			// award new score
			if(isNewScore && star > 0){
				bonusDiamonds += 1;
			}

			// award new star
			if(isNewStar){
				bonusDiamonds += 1;
			}
		}

		void applyBonus() {
			var toStars = User.main.stars;

			var star = gameManager.getCheckpoint();
			var lastStar = Score.loadBestStars(songData.file);
            if (star > 0)
            {
                transformDiamondReward.gameObject.SetActive(true);
            }

			if(bonusDiamonds > 0) {
				Diamond.updateUserDiamond(bonusDiamonds);
                Diamond.logEventCurrencyIncome("play", bonusDiamonds);
            }

			if(isNewStar) {
				User.main.stars = toStars + star - lastStar;
				Score.saveBestStars(songData.file, star);
				processAchievements(toStars);
			}

			if(isNewStar || isNewScore) {
				ParseClient.updateNewSongRecord(songData.file, canvasManager.getPoint(), star);
			}
		}

		static void processAchievements(int currentStars) {
			int numStars = User.main.stars;
			// stop if reached the biggest achievements
			if (numStars > 103)
			{
				return;
			}

			var types = new Dictionary<string, int>();
			if (CloudOnce.Achievements.get_3_stars.getLocalLevel() < 3)
			{
				types.Add("get_star_3", numStars);
			}

			if (CloudOnce.Achievements.get_30_stars.getLocalLevel() < 30)
			{
				types.Add("get_star_30", numStars);
			}

			if (CloudOnce.Achievements.get_100_stars.getLocalLevel() < 100)
			{
				types.Add("get_star_100", numStars);
			}

			AchievementHelper.increaseAchievementProgress(types);
		}


		void HighScoreCheck(bool result)
		{
			if (result)
			{
				Log("score submission successful");
			}
			else
			{
				Log("score submission failed");
			}
		}

		void onStartNomalMode() {
			Log("onStartNomalMode");
			applyBonus();
			nomalModeUi.SetActive(true);
			Score.checkToSaveScore(songData.file, canvasManager.getPoint());


			StartCoroutine (runEffectGainStar(0, collectedStars, () => {
				var completeRate = gameManager.getCompleteNotePercent();
				StartCoroutine(runEffectFillCompletionProgress(completeRate, () =>{
					checkNewStar(() =>{
						setupBestScoreNomalMode();
					});
				}));
			}));

			if(gameManager.getCheckpoint() == 3){
	            UserProperties.totalSongFinish++;
	            if(CloudOnce.Achievements.complete_1st_song.getLocalLevel() == 0){
					AchievementHelper.unlockAchievement("first_song");
	            }
			}
		}

		void exchangeButtonHomeAndRestart() {
			Vector3 tempPosition = this.buttonHome.localPosition;
			this.buttonHome.GetComponent<RectTransform>().sizeDelta = new Vector2(182f, 182f);
			this.buttonHome.GetChild(0).localScale = Vector3.one * 1.3f;
			this.buttonHome.localPosition = btnRestart.localPosition;
			btnRestart.localPosition = tempPosition;
			btnRestart.GetComponent<RectTransform>().sizeDelta = new Vector2(144f, 144f);
			btnRestart.GetChild(0).localScale = Vector3.one * 0.7f;
		}

		IEnumerator runEffectGainStar(int lastStars, int collectedStars, UnityAction onComplete) {
			if(lastStars > 0){
				for(var i = 0; i < lastStars; i++){
					starGroup.GetChild(i).GetChild(0).gameObject.SetActive(true);
				}
			}

			if(collectedStars == 0) {
				onComplete();
				yield break;
			} else {
				yield return new WaitForSeconds(1f);
				var lightEmitterPrefab = Resources.Load("Light Emitter");
				for(var i = lastStars; i < lastStars + collectedStars; i++) {
					var particleObject = Instantiate(lightEmitterPrefab) as GameObject;
					particleObject.transform.SetParent(starGroup.GetChild(i));
					particleObject.transform.localPosition = Vector3.zero;
					particleObject.transform.localScale = Vector3.one;
					particleObject.GetComponent<ParticleSystem>().Play();
					SoundManager.instance.playClip(audioOnGainStar);
					awardDiamonds(2);
					yield return new WaitForSeconds(0.1f);
					starGroup.GetChild(i).GetChild(0).gameObject.SetActive(true);
					yield return new WaitForSeconds(0.4f);
				}

			}
			onComplete ();
		}

		void awardDiamonds(int amount) {
			DG.Tweening.DOTween.Kill(transformDiamondReward.Find("Text"), false);
			transformDiamondReward.GetComponentInChildren<Text>(true).text = "+" + (currentRewardDiamond += amount);
			transformDiamondReward.Find("Text").DOScale(1.6f, 0.08f).SetLoops(2, LoopType.Yoyo);
		}


		System.Action callbackAnimDiamondFlying;
		void runEffectDiamondFlying(System.Action onComplete = null) {
			if(hitContinueButton) {
				return;
			}
			callbackAnimDiamondFlying = onComplete;
			var duration = 1f;
			var diamondTemplate = transformDiamondReward.Find("Icon").gameObject;
			var diamond = Instantiate(diamondTemplate, transformDiamondReward, false).transform;
			var diamondCanvas = diamond.gameObject.AddComponent<Canvas>();
			diamondCanvas.overrideSorting = true;
			diamondCanvas.sortingOrder = 11;
			var trailPrefab = Resources.Load("Trail") as GameObject;
			var trail = Instantiate(trailPrefab, diamond, false);
			trail.transform.DOLocalMoveZ(100, 0);
			trail.GetComponent<TrailRenderer>().widthMultiplier = 0.35f;
			trail.GetComponent<TrailRenderer>().startColor = new Color(1f, 1f, 1f, 0.8f);
			trail.GetComponent<TrailRenderer>().endColor = new Color(1f, 1f, 1f, 0.05f);

			var toPosition = transformTotalDiamonds.Find("Icon").position;
			var fromPosition = diamond.position + Vector3.right * 2.5f + Vector3.up * 3f;
			var path = new Vector3[] {fromPosition, toPosition};
			iTween.MoveTo(diamond.gameObject, iTween.Hash("path", path, "time", duration, "easeType", "easeOutQuad", "oncompletetarget", this.gameObject, "onComplete", "onCompleteAnimDiamondSeed", "oncompleteparams", diamond));
		}

		void onCompleteAnimDiamondSeed(Transform diamond) {
			diamond.parent = null;
			Destroy(diamond.gameObject, 0.6f);

			DiamondUIDirector.updateAllObjects();
			SoundManager.instance.playClip(gemsAudio);

			if(callbackAnimDiamondFlying != null) {
				callbackAnimDiamondFlying();
				callbackAnimDiamondFlying = null;
			}
		}

		void checkNewStar(UnityAction onComplete)
		{
			Log("checkNewStar");
            if (isNewStar) {
				SoundManager.instance.playClip(newRecordAudio);
				awardDiamonds(1);
				bannerNewStar.SetActive(true);
                bannerNewStar.transform.DOScale(2f, 0.5f).From();
                bannerNewStar.GetComponent<CanvasGroup>()
				.DOFade(0f, 0.5f).From()
				.OnComplete(() => {
					onComplete();
				});
				runEffectStarFlying();
			}
			else {
				onComplete();
			}
		}

		void runEffectStarFlying() {
			Log("runEffectStarFlying");
			var duration = 1f;
			var starTemplate =  starGroup.GetChild(gameManager.getCheckpoint() - 1).gameObject;
			var star = Instantiate(starTemplate, starGroup, false).transform;
			var starCanvas = star.gameObject.AddComponent<Canvas>();
			starCanvas.overrideSorting = true;
			starCanvas.sortingOrder = 11;
			var trailPrefab = Resources.Load("Trail") as GameObject;
			var trail = Instantiate(trailPrefab, star, false);
			DOVirtual.Float(1f, 0.3f, duration, x => {

				try{
					trail.GetComponent<TrailRenderer>().widthMultiplier = x;
				}catch{}
			});
			trail.GetComponent<TrailRenderer>().startColor = new Color(1f, 0.7411765f, 0.1843137f, 0.8f);
			trail.GetComponent<TrailRenderer>().endColor = new Color(1f, 0.7411765f, 0.1843137f, 0.05f);
			star.DOScale(0.3f, duration);
			star.DOLocalRotate(Vector3.zero, duration, RotateMode.Fast);


			var toPosition = transformTotalStars.Find("Icon").position;
			var fromPosition = star.position + Vector3.left * 1f + Vector3.down * 1.5f;
			var path = new Vector3[] {fromPosition, toPosition};
			iTween.MoveTo(star.gameObject, iTween.Hash("path", path, "time", duration, "easeType", "easeOutQuad", "oncompletetarget", this.gameObject, "onComplete", "onCompleteAnimStarSeed", "oncompleteparams", star));
		}

		void onCompleteAnimStarSeed(Transform star) {
			Destroy(star.gameObject, 0.6f);

			StarUIDirector.updateAllObjects();
			SoundManager.instance.playClip(newStarAudio);
		}


		void setupBestScoreNomalMode() {
			Log("setupBestScoreNomalMode");
			if(!isNewScore){
				bannerNewScore.SetActive(false);
				if(currentRewardDiamond > 0) {
					runEffectDiamondFlying(() => {
						if(AdsManager.isRewardedVideoAvailable() || Device.isEditor()){
							fadeInButtonBonus();
						}
					});
				}
			}
			else {
				bannerNewScore.SetActive(true);
				SoundManager.instance.playClip(newRecordAudio);
				bannerNewScore.transform.DOScale(2f, 0.5f).From();
				bannerNewScore.GetComponent<CanvasGroup>()
				.DOFade(0f, 0.5f).From()
				.OnComplete(() => {
					runEffectDiamondFlying(() => {
						if(AdsManager.isRewardedVideoAvailable() || Device.isEditor()){
							fadeInButtonBonus();
						}
					});
				});

				awardDiamonds(1);
			}

			setUpEncourage();
		}

		Vector2 initialDiamondRewardSize;
		void fadeInButtonBonus() {
			btnDoubleBonus.transform.localScale = Vector3.one * 0.1f;
			btnDoubleBonus.SetActive(true);
			btnDoubleBonus.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

			var initialValue = transformDiamondReward.GetComponent<RectTransform>().sizeDelta;

			initialDiamondRewardSize = initialValue;
			transformDiamondReward.GetComponent<RectTransform>().DOSizeDelta(new Vector2(492, initialValue.y), 0.3f);
		}

		void setUpEncourage() {
			if (gameManager.getCheckpoint() < 3) {
				encourageText.gameObject.SetActive(true);
					encourageText.text = getEncourageString();
			}
		}

		string getEncourageString() {
			var textEncourage = string.Empty;
			int nextCheckpoint = gameManager.getPercentToNextCheckPoint();
			if(nextCheckpoint < 10 && nextCheckpoint > 0){
				if(gameManager.getCheckpoint() == 2){
					textEncourage = string.Format(encourageTextComplete,nextCheckpoint);
				}else{
					textEncourage = string.Format(encourageTextNewCheckPoint, nextCheckpoint);
				}
			}else if(!isNewScore){
				nextCheckpoint = Score.loadBestScore(songData.file) - canvasManager.getPoint();
				if(nextCheckpoint > 0){
					textEncourage = string.Format(encourageTextNewRecord, nextCheckpoint);
				}else{
					if(gameManager.getCheckpoint() < 3){
						nextCheckpoint = gameManager.getPercentToNextCheckPoint();
						textEncourage = string.Format(encourageTextNewCheckPoint, nextCheckpoint);
					}
				}
			}else if (gameManager.getCheckpoint() < 3) {
				textEncourage = encourageTextMoreStar;
			}
			return textEncourage;
		}

		void setupBtnContinue(){
			onContinueCountDownFinished();
		}

		void setupBtn ()
		{
			canContinue = false;
			if (gameManager.getCheckpoint () > 0 && gameManager.getCheckpoint () < 3) {
                
                if (gameManager.timeContinue == 0) {
					setupBtnContinueFree ();
					canContinue = true;
                }
                else if (gameManager.timeContinue == 1) {
					if (AdsManager.isRewardedVideoAvailable()) {
						setupBtnContinueWithVideo();
						canContinue = true;
					}else {
						canContinue = false;
					}
				}

				if(!canContinue) {

					setBtncontinueWithDiamond ();
					canContinue = true;
				}

			}
		}

		void setupBtnContinueWithVideo(){
			this.continueGuide.text = LeanLocalization.GetTranslationText("continue_from_checkpoint");
		}

		void setupBtnContinueFree(){
			Destroy(btnRestart.GetChild(0).gameObject);
			var iconContinue = Instantiate(prefabIconStar, btnRestart, false);
			iconContinue.transform.SetAsFirstSibling();

			this.continueGuide.text = LeanLocalization.GetTranslationText("continue_from_checkpoint");
			this.labelContinue.text = LeanLocalization.GetTranslationText("continue");
		}


		void setBtncontinueWithDiamond ()
		{
			Destroy(btnRestart.GetChild(0).gameObject);
			var iconDiamond = Instantiate(prefabIconDiamond, btnRestart, false);
			iconDiamond.transform.SetAsFirstSibling();

			this.continueGuide.text = string.Format(LeanLocalization.GetTranslationText("user_diamond_to_continue"), Diamond.diamondNeedToContinue);
			this.labelContinue.text = LeanLocalization.GetTranslationText("continue");
			iconDiamond.GetComponentInChildren<Text>().text = "-" + Diamond.diamondNeedToContinue;
		}

		void onContinueCountDownFinished ()
		{
			this.continueProgress.gameObject.SetActive (false);
			this.btnRestart.transform.Find("Outline").gameObject.SetActive (false);
			this.labelContinue.text = LeanLocalization.GetTranslationText("restart");
			this.continueGuide.text = string.Empty;
			this.canContinue = false;
			Destroy(btnRestart.GetChild(0).gameObject);
			var iconRestart = Instantiate(prefabIconRestart, btnRestart, false);
			iconRestart.transform.SetAsFirstSibling();
			hitContinueButton = false;
		}

        void onRestartClick() {
            if (hitContinueButton)
            {
                return;
            }
            hitContinueButton = true;
            logEventEndgameAction("restart");
            if (gameManager.getCheckpoint() < 3)
            {
                FirebaseEventBuilder builder = new FirebaseEventBuilder("song_retry")
                .addStringValue("song_id", songData.songId)
                .addStringValue("song_name", songData.title)
                .addStringValue("retry_cost", "free")
                .addLongValue("try_times", ++retryCount)
                .addStringValue("song_type", SongHelper.currentUnlockedType);
                RubyAnalytics.logFirebaseEvent(builder);
            }
            
            restartGame();
        }

		public void onDialogDiamondStoreClose() {
			if(Diamond.canContinueWithDiamond()) {
                Diamond.updateUserDiamond(-Diamond.diamondNeedToContinue);
                Diamond.updateDiamondNeedContinue();
                DiamondUIDirector.updateAllObjects();
                continuePlay();
				logEventSongRevival("Diamonds");
            }else{
				circleProgressBar.GetComponent<CircleProgressBarSmooth>().resumeCountDown();
			}
		}

		void runEffectDiamondFlyingForPaying() {
			float duration = 0.6f;
			Transform diamond = transformTotalDiamonds.Find("Icon").GetChild(0);
			diamond.gameObject.SetActive(true);
			var trailPrefab = Resources.Load("Trail") as GameObject;
			var trail = Instantiate(trailPrefab, diamond, false);
			trail.transform.DOLocalMoveZ(100, 0);
			trail.GetComponent<TrailRenderer>().widthMultiplier = 0.35f;
			trail.GetComponent<TrailRenderer>().startColor = new Color(1f, 1f, 1f, 0.8f);
			trail.GetComponent<TrailRenderer>().endColor = new Color(1f, 1f, 1f, 0.05f);

			var toPosition = btnContinueDiamond.transform.GetChild(1).Find("Icon").position;
			var fromPosition = toPosition + Vector3.right * 2f + Vector3.up * 4f;
			var path = new Vector3[] {fromPosition, toPosition};
			iTween.MoveTo(diamond.gameObject, iTween.Hash("path", path, "time", duration, "easeType", "easeOutQuad", "oncompletetarget", this.gameObject, "onComplete", "onCompleteAnimDiamondSeedForPaying", "oncompleteparams", diamond));
		}


		void onCompleteAnimDiamondSeedForPaying(Transform diamond) {
			Destroy(diamond.gameObject, 0.5f);
			SoundManager.instance.playClip(gemsAudio);
			DiamondUIDirector.updateAllObjects();
			DOVirtual.DelayedCall(0.5f, () => {
                logEventSongRevival("Diamonds");
                continuePlay();
            });

		}

		void logEventContinueGame(string continueBy, int diamond) {
			RubyAnalytics.logEventActionValue("all_song_countinue_count", "continue_by" , continueBy, "diamond_amount", diamond);
			RubyAnalytics.logEvent("song_continue", "song_title", songData.title, "continue_by" , continueBy, "diamond_amount", diamond);
		}

		void logEventEndgameAction(string action) {
			RubyAnalytics.logEventAction("all_song_endgame_action", action);
			RubyAnalytics.logEventActionLabel("end_game_action", "song_title", songData.title, "action" , action);
		}

		void onGoOut(System.Action callback){

			songTitle.DOFade(0, 0.3f);
			encourageText.DOFade(0, 0.3f);

			if(currentState == UIState.STATE1){
				moveOutContinueButtons(()=>{
					collapseBottomBackgrounds(() => {
						callback();
					});
					suggestionText.GetComponent<Text>().DOFade(0, 0.3f);
					circleProgressBar.transform.DOScale(0.01f, 0.3f).SetEase(Ease.InQuad);
				});


			} else {
				if(videoAdsAvailable) {
					btnDoubleBonus.transform.DOScale(0.01f, 0.3f)
						.OnComplete(()=>{
							btnDoubleBonus.SetActive(false);
						});
				}
				transformDiamondReward.GetComponent<CanvasGroup>().DOFade(0, 0.3f);
				bannerNewScore.GetComponent<CanvasGroup>().DOFade(0, 0.3f);
                bannerNewStar.GetComponent<CanvasGroup>().DOFade(0, 0.3f);
                scoreGroup.transform.DOScale(0.01f, 0.3f).SetEase(Ease.InQuad);
				starGroup.transform.DOScale(0.01f, 0.3f).SetEase(Ease.InQuad);
				transformDiamondReward.transform.DOScale(0.01f, 0.3f).SetEase(Ease.InQuad);
				btnDoubleBonus.transform.DOScale(0.01f, 0.3f)
					.OnComplete(()=>{
						btnDoubleBonus.SetActive(false);
					});
				moveOutResultButtons(() => {
					collapseBottomBackgrounds(() => {
						callback();
					});
				});
			}
			moveOutAvatarNDiamondGroup();
		}

		void continuePlay(){
			Log("Summary:continuePlay");
			onGoOut(()=>{
				gameManager.timeContinue++;
                player.RestartPlayerFromContinue(false);
				gameManager.startAppearanceEffect();

				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Summary");
				int numContinue = PlayerPrefs.GetInt("num_continue", 0) + 1;
				PlayerPrefs.SetInt("num_continue", numContinue);

				if (numContinue > 100) {
					return;
				}
				var types = new Dictionary<string, int>();
				if (CloudOnce.Achievements.retry_5_times.getLocalLevel() < 5)
				{
					types.Add("retry_5", numContinue);
				}

				if (CloudOnce.Achievements.retry_20_times.getLocalLevel() < 20)
				{
					types.Add("retry_20", numContinue);
				}

				if (CloudOnce.Achievements.retry_100_times.getLocalLevel() < 100)
				{
					types.Add("retry_100", numContinue);
				}

				AchievementHelper.increaseAchievementProgress(types);
			});
		}

        void logEventSongRevival(string cost)
        {
            FirebaseEventBuilder builder = new FirebaseEventBuilder("song_revival")
            .addStringValue("song_id", songData.songId)
            .addStringValue("song_name", songData.title)
            .addStringValue("revival_cost", cost)
            .addLongValue("revival_times", ++reviveCount)
            .addStringValue("song_type", SongHelper.currentUnlockedType);
            RubyAnalytics.logFirebaseEvent(builder);
        }

		void restartGame(){
			onGoOut(()=>{
				Diamond.resetDiamondNeedContinue();
                player.RestartPlayerFromContinue(true);
				gameManager.startAppearanceEffect();

				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Summary");
			});
		}



		IEnumerator runEffectFillCompletionProgress(int percent, UnityAction onComplete) {
			Log("runEffectFillCompletionProgress");
			score.gameObject.SetActive(true);
			int newScore = Mathf.Max(canvasManager.getPoint(), gameManager.lastScore);
			if(percent > 0){
				SoundManager.instance.playClip(scoreCountingAudio);
				float timer = 0f;
				float animTime = 1.4f * percent / 100;
				if(animTime < 0.6f) animTime = 0.6f;
	            float percentTemp = 0;
	            while(percentTemp < percent) {
	                timer +=  Time.deltaTime;
		            percentTemp = Mathf.Lerp(0, percent, timer / animTime);
		            int scoreTemp = (int) Mathf.Lerp(0, newScore, timer / animTime);

					score.text = scoreTemp.ToString();
					textCompletion.text = ((int)percentTemp) + "%";
					completionProgress.fillAmount = percentTemp / 100f;
	                yield return new WaitForSeconds (0f);
	            }
				textCompletion.text = ((int)percentTemp) + "%";
				completionProgress.fillAmount = percentTemp / 100f;
				SoundManager.instance.stopClip(scoreCountingAudio);
			}
            textCompletion.text = percent + "%";
			score.text = newScore.ToString();
			if(onComplete != null){
				onComplete();
			}
		}

        public void onClickButtonHome() {
            logEventEndgameAction("home");
            SoundManager.playSoundOnClick();

			string curentThemeSceneName = GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
			if(UnityEngine.SceneManagement.SceneManager.GetSceneByName(curentThemeSceneName).isLoaded) {
				UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(curentThemeSceneName);
			}

			onGoOut(() => {
				GradientController.instance.switchToColorOutGame(1f);
				GetComponent<CanvasGroup>().DOFade(0f, 0.3f)
					.OnComplete(()=>{
						StartCoroutine(loadSongbookScene());
					});
			});
        }

		IEnumerator loadSongbookScene() {
			ThemeHelper.switchTheme();
			destroyBannerOnDisable = true;
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Songbook");
		}

		public void onClickButtonShare() {
			SoundManager.playSoundOnClick();
			RubyAnalytics.logEventCount("all_song_share");
			RubyAnalytics.logEventAction("song_share", "song_title", songData.title);

			var shareMessage = LeanLocalization.GetTranslationText("share_des");
			shareMessage = string.Format(shareMessage, canvasManager.getPoint(), GameManager.songData.title);
			Log(shareMessage + "\n" + Constant.LINK_SHARE);
			ShareScreenshotWithText(shareMessage + "\n" + Constant.LINK_SHARE);
		}

		public void ShareScreenshotWithText(string text) {
			string screenShotName = "screenshot.png";
			string screenShotPath = Application.persistentDataPath + "/" + screenShotName;
			if (System.IO.File.Exists(screenShotPath)) {
				System.IO.File.Delete(screenShotPath);
			}
			ScreenCapture.CaptureScreenshot(screenShotName);
			StartCoroutine(delayedShare(screenShotPath, text));
		}

		IEnumerator delayedShare(string screenShotPath, string text) {
			while (System.IO.File.Exists(screenShotPath) == false) {
				yield return new WaitForSeconds(0.05f);
			}

			RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("share")
				.addStringValue("location", GameSystem.currentScene)
				.addStringValue("song_name", songData.title)
				.addStringValue("song_id", songData.songId)
				.addStringValue("song_type", SongHelper.currentUnlockedType)
				);
			NativeShare.Share(text, screenShotPath, "", "", "image/png", true, "");
		}

		public void onClickButtonLeaderboard() {
			SoundManager.playSoundOnClick();
			GetComponent<CanvasGroup>().DOFade(0f, 0.5f)
				.OnComplete(()=>{
					StartCoroutine(loadSceneLeaderboard());
				});
		}

		IEnumerator loadSceneLeaderboard() {
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync ("TwistTheBall-PlatformJumper/Scene/Leaderboard", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			var leaderboardScene = GameObject.FindObjectOfType<LeaderboardScene>();
			leaderboardScene.setSongData(songData);
			leaderboardScene.setOnBackPressListener(()=>{
				GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			});
		}


		public void onClickButtonDoubleBonus() {
            SoundManager.playSoundOnClick();
            if (Device.isEditor()) {
                btnDoubleBonus.SetActive(false);
                transformDiamondReward.gameObject.SetActive(true);
                transformDiamondReward.GetComponent<RectTransform>().DOSizeDelta(initialDiamondRewardSize, 0.3f);
                Diamond.updateUserDiamond(bonusDiamonds);
                StartCoroutine(showDialogDiamondRewarded(bonusDiamonds));
            }else {
                FindObjectOfType<AdsManager>().ShowRewardedVideo("diamond", (reward) =>{
                    btnDoubleBonus.SetActive(false);
                    transformDiamondReward.gameObject.SetActive(true);
                    transformDiamondReward.GetComponent<RectTransform>().DOSizeDelta(initialDiamondRewardSize, 0.3f);
                    Diamond.updateUserDiamond(bonusDiamonds);
                    Diamond.logEventCurrencyIncome("ad", bonusDiamonds);
                    StartCoroutine(showDialogDiamondRewarded(bonusDiamonds));
                });
            }
		}

		IEnumerator showDialogDiamondRewarded(int diamondAmount) {
			yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync ("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			var dialogDiamondRewarded = GameObject.FindObjectOfType<DialogDiamondRewarded>();
			dialogDiamondRewarded.setDiamondAmount(diamondAmount);
		}

		public void onClickBuyMoreDiamond() {
			if(FindObjectOfType<QuaroNor.UI.DialogDiamondStoreScript>() == null) {
                RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Summary", "item", "diamond");
                SoundManager.playSoundOnClick();
				UnityEngine.SceneManagement.SceneManager.LoadSceneAsync ("TwistTheBall-PlatformJumper/Scene/DiamondStore", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			}
		}

		void OnEnable() {
			BackPressHandler.addListener(this);
		}

		void OnDisable() {
			BackPressHandler.removeListener(this);
		}

		void OnDestroy() {
			if(SingletonMono<AdsService>.IsInstanceValid()){
				if(destroyBannerOnDisable){
					SingletonMono<AdsService>.Instance.destroyBanner();
				}else{
					SingletonMono<AdsService>.Instance.hideBanner();
				}
			}

			#if UNITY_ANDROID || UNITY_IPHONE
			IronSourceEvents.onBannerAdScreenPresentedEvent -= onShowBanner;
			IronSourceEvents.onBannerAdLoadedEvent -= onBannerLoaded;
			IronSourceEvents.onBannerAdLoadFailedEvent -= onBannerLoadFailed;
			#endif
		}

        [System.Serializable]
        public class EndlessModeUi
        {
            public GameObject gameObject;
            public GameObject score;
            public GameObject bestScore;
            public GameObject newRecord;
        }

        public bool onBackPress()
        {
            return false;//skip handle back button
        }
    }
}
