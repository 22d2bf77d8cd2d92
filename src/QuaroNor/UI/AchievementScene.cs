/*
 * Runs the achievements screen. It builds one AchievementItem row per catalogue entry, shows the
 * game-service connect row and the two daily share rows, animates entry and exit, and plays the
 * diamond flight after each reward. Start must set up the list before its measurements and entry
 * animation, because both read the rows inside verticleGroup. Share rewards are gated by
 * AchievementHelper's day numbers: a successful share marks the day, credits 20 diamonds and then
 * switches its row to a waiting text. Leaving fades the screen out, starts the Songbook's
 * appearance effect and unloads this scene.
 */
using UnityEngine;
using UnityEngine.UI;
using CloudOnce;
using Facebook.Unity;
using DG.Tweening;
using TwitterKit.Unity;
using Lean.Localization;
using QuaroNor.Parse;

namespace QuaroNor.UI
{
    public class AchievementScene : MonoBehaviour, BackPressListener
    {
        public GameObject itemPrefab;
        public GameObject itemConnectGpgs;
        public GameObject itemShareFB;
        public GameObject itemShareTT;
        public Transform verticleGroup;
        public Transform buttonBack;
        public Transform transformTotalDiamonds;
        public CanvasGroup fadingGroup;
        public Image touchBlocker;
        public Image topGradient;

        public AudioClip rewardAudio;
        public AudioClip gemsAudio;


        private float zeroRef;
        private float itemHeightNPadding;
        private int numItemsPerScreen;
        private float originVerticleGroupPosY;

        private void Log(object message)
        {
            Utils.Log("AchievementScene:", message);
        }

        void Start()
        {
            GameSystem.currentScene = "Achievement";
            // Rows for networks already shared today open directly in their waiting state.
            if (AchievementHelper.isSharedFacebook())
            {
                updateShareItem(itemShareFB);
            }
            if (AchievementHelper.isSharedTwitter())
            {
                updateShareItem(itemShareTT);
            }

            // Android shows the GameServices icon and the localized connect_gpgs title; any other
            // platform shows the GameCenter icon and keeps the prefab's title.
            bool isAndroid = (Application.platform == RuntimePlatform.Android);
            if (itemConnectGpgs != null)
            {
                itemConnectGpgs.transform.Find("Icon").Find("GameServices").gameObject.SetActive(isAndroid);
                itemConnectGpgs.transform.Find("Icon").Find("GameCenter").gameObject.SetActive(!isAndroid);

                if (isAndroid)
                {
                    itemConnectGpgs.transform.Find("Title").GetComponent<Text>().text = LeanLocalization.GetTranslationText("connect_gpgs");
                }
            }

            setupListAchievement();

            if (Cloud.IsSignedIn)
            {
                hideConnectItem();
            }
            // originVerticleGroupPosY and zeroRef both hold the unscrolled list position, and
            // scroll offsets are measured from it.
            originVerticleGroupPosY = verticleGroup.localPosition.y;
            verticleGroup.GetComponent<CanvasGroup>().alpha = 1;
            zeroRef = verticleGroup.localPosition.y;
            // The row pitch is the prefab height plus the layout spacing, for example 200 + 20 =
            // 220.
            itemHeightNPadding = itemPrefab.GetComponent<RectTransform>().sizeDelta.y + verticleGroup.GetComponent<VerticalLayoutGroup>().spacing;
            // The number of rows that fit in the viewport, plus two: a viewport 1000 high with
            // pitch 220 gives 4 + 2 = 6.
            numItemsPerScreen = (int)(verticleGroup.parent.GetComponent<RectTransform>().rect.size.y / itemHeightNPadding) + 2;

            startAppearanceEffect();
        }

        /// <summary>
        /// Slides the back button in from 300 units to its left and fades the fading group in. Each
        /// row's width grows from 0 over 0.5 s, each row starting 0.1 s after the one above it.
        /// </summary>
        private void startAppearanceEffect()
        {
            this.buttonBack.DOLocalMoveX(-300, 0.3f).From(true);
            this.fadingGroup.DOFade(0, 0.3f).From();
            for (int i = 0; i < verticleGroup.childCount; i++)
            {
                RectTransform rect = verticleGroup.GetChild(i).GetComponent<RectTransform>();
                rect.DOSizeDelta(new UnityEngine.Vector2(0, rect.sizeDelta.y), 0.5f).SetDelay((i - 1) * 0.1f).From().SetEase(Ease.OutQuad);
            }
        }

        /// <summary>
        /// Blocks further touches and stops scroll inertia before the exit tweens. onComplete runs
        /// when the 0.2 s list fade ends, which can be before the 0.3 s button, diamond and
        /// gradient tweens finish.
        /// </summary>
        private void startDisappearanceEffect(TweenCallback onComplete = null)
        {
            touchBlocker.raycastTarget = true;
            verticleGroup.parent.GetComponent<ScrollRect>().StopMovement();
            this.buttonBack.DOLocalMoveX(-300, 0.3f).SetRelative(true);
            this.transformTotalDiamonds.DOLocalMoveX(300, 0.3f).SetRelative();
            this.fadingGroup.DOFade(0, 0.3f);
            this.topGradient.DOFade(0, 0.3f);
            verticleGroup.GetComponent<CanvasGroup>().DOFade(0, 0.2f).SetEase(Ease.OutQuad).OnComplete(() => {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        /// <summary>
        /// Index of the row at the top of the viewport: the scroll distance divided by the row
        /// pitch, truncated and never below 0. With pitch 220, a scroll of 500 gives 2.
        /// </summary>
        public int calculateTopItemIndex()
        {
            float scrollDistance = verticleGroup.localPosition.y - zeroRef;
            int result = (int)(scrollDistance / itemHeightNPadding);
            return Mathf.Max(0, result);
        }

        /// <summary>
        /// Fades the top gradient in over the first 250 units of scroll, measured from the list's
        /// starting position: an offset of 125 gives alpha 0.5, and 250 or more gives 1.
        /// </summary>
        public void onScrollListener(Vector2 position)
        {
            float normalizedHeight = Mathf.Clamp01((verticleGroup.localPosition.y - originVerticleGroupPosY) / 250f);
            topGradient.color = Utils.setAlpha(Color.white, normalizedHeight);
        }

        /// <summary>
        /// True when not signed in and the confirmation key is 1 or missing, because 1 is the
        /// default.
        /// </summary>
        private bool needShowConfirmSignGameService()
        {
            if (Cloud.IsSignedIn) return false;
            int result = PlayerPrefs.GetInt(Constant.KEY_CONFIRM_SIGN_IN_GAME_SERVICE, 1);
            return result == 1;
        }

        /// <summary>
        /// On a successful sign-in, records it and unlocks on the service every achievement whose
        /// local level already reached maxLevel, so progress counted before signing in appears
        /// there too. A failed sign-in changes nothing.
        /// </summary>
        public void signInGameService()
        {
            SoundManager.playSoundOnClick();
            Cloud.SignIn(true, delegate(bool success)
            {
                if (success)
                {
                    PlayerPrefs.SetInt(Constant.KEY_CLOUD_ONCE_SIGNED_IN, 1);
                    foreach (AchievementItemData item in AchievementHelper.achievementItemData)
                    {
                        if (!item.achievement.IsUnlocked)
                        {
                            int level = item.achievement.getLocalLevel();
                            if (level >= item.maxLevel)
                            {
                                item.achievement.Unlock();
                            }
                        }
                    }
                    hideConnectItem();
                }
            });
        }

        /// <summary>
        /// Flies a copy of the row's diamond icon to the total-diamond display. The copy keeps its
        /// world position, and its own Canvas, with overrideSorting at order 5, draws it above the
        /// list. It first grows to 5x while moving to the scene's first child. After 0.2 s it
        /// travels for 0.4 s to the display while shrinking to 1.5x, then shrinks and fades over
        /// 0.2 s with the gems sound. Only after that are the row and the diamond displays
        /// refreshed, the copy destroyed and onComplete called; the caller credits the diamonds
        /// before this starts.
        /// </summary>
        public void runEffectCollectingDiamond(AchievementItem achievementItem, System.Action onComplete = null)
        {
            SoundManager.instance.playClip(rewardAudio);

            Transform source = achievementItem.iconDiamondReward.transform;
            Transform target = FindObjectOfType<DiamondUIDirector>().transform.Find("Icon");

            // Both destinations are converted into the source parent's local space, because the
            // copy is moved with local tweens under that parent.
            UnityEngine.Vector3 initLocalpos = source.parent.InverseTransformPoint(target.position);
            GameObject diamondClone = GameObject.Instantiate(source.gameObject, source.parent, true);

            Canvas diamondCanvas = diamondClone.AddComponent<Canvas>();
            diamondCanvas.overrideSorting = true;
            diamondCanvas.sortingOrder = 5;

            UnityEngine.Vector3 positionOut = source.parent.InverseTransformPoint(this.transform.GetChild(0).position);


            diamondClone.transform.DOScale(5, 0.2f);
            diamondClone.transform.DOLocalMove(positionOut, 0.2f).OnComplete(() =>
            {
                diamondClone.transform.DOLocalMoveX(initLocalpos.x, 0.4f).SetDelay(0.2f).SetEase(Ease.Linear);
                diamondClone.transform.DOLocalMoveY(initLocalpos.y, 0.4f).SetDelay(0.2f);
                diamondClone.transform.DOScale(1.5f, 0.4f).SetDelay(0.2f).OnComplete(() =>
                {
                    diamondClone.transform.DOScale(0.3f, 0.2f);
                    SoundManager.instance.playClip(gemsAudio);
                    diamondClone.transform.GetComponent<Image>().DOFade(0, 0.2f).OnComplete(() =>
                    {
                        achievementItem.updateUI();
                        DiamondUIDirector.updateAllObjects();
                        Destroy(diamondClone);
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });

                });
            });
        }

        private void hideConnectItem()
        {
            itemConnectGpgs.SetActive(false);
        }

        private void setupListAchievement()
        {
            foreach (AchievementItemData item in AchievementHelper.achievementItemData)
            {
                // SetParent keeps the world scale by default, so localScale is reset to 1 to fit
                // the layout.
                Transform newItemTransform = Instantiate(itemPrefab).transform;
                newItemTransform.SetParent(verticleGroup);
                newItemTransform.localScale = new Vector3(1, 1, 1);
                newItemTransform.GetComponent<AchievementItem>().setData(item);
            }
        }

        #region all about share
        public void onClickButtonShareFacebook() {
            // The button stays shown while the gems fly, so a second tap today is ignored here.
            if (AchievementHelper.isSharedFacebook()) return;
            SoundManager.playSoundOnClick();

            // In the Windows editor the reward is granted without sharing.
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                onSharedFacebook();
                return;
            }

            //----- add hashtag
            string strHashtags = string.Empty;
            // Hashtags are joined with a space after each one, so "a" and "b" become "a b ".
            foreach (string hashtag in Constant.hashtags)
            {
                strHashtags += hashtag + " ";
            }
            if (FB.IsInitialized)
            {
                string debugMsg = "Share Facebook: link=" + Constant.LINK_SHARE;
                debugMsg += " title=" + Constant.shareTitle;
                debugMsg += " image=" + Constant.shareImageURL;
                Log(debugMsg);
                FB.ShareLink(
                    new System.Uri(Constant.LINK_SHARE),
                    Constant.shareTitle,
                    strHashtags,
                    new System.Uri(Constant.shareImageURL),
                    delegate (IShareResult result) {
                        Log("share result: cancelled = " + result.Cancelled + ": error = " + result.Error);
                        Log("result = " + result.ToString());
                        // Only a share that was neither cancelled nor failed pays the reward; when
                        // FB is not initialized, nothing is paid.
                        if (!result.Cancelled && result.Error == null) {
                            onSharedFacebook();
                        }
                    }
                );
            }
            else
            {
                Debug.LogError("FB is not initialized");
            }
        }

        /// <summary>
        /// Records the day first so isSharedFacebook blocks repeats, credits 20 diamonds, and
        /// switches the row to its waiting text only after the effect ends.
        /// </summary>
        private void onSharedFacebook()
        {
            AchievementHelper.setSharedFacebook();
            Diamond.updateUserDiamond(20);
            Diamond.logEventCurrencyIncome("sharing", 20);
            runEffectCollectingDiamond(itemShareFB.GetComponent<AchievementItem>(), delegate () {
                updateShareItem(itemShareFB);
            });
        }

        private void updateShareItem(GameObject item)
        {
            Log("update share state");
            // Hides the row's share button and replaces its description with the localized waiting
            // text; the second argument is the text used when the key has no translation.
            item.GetComponentInChildren<Button>().gameObject.SetActive(false);
            Transform descPart = item.transform.Find("Description");
            string text = LeanLocalization.GetTranslationText("avaiable_tomorrow", "Avaiable on tomorrow");
            descPart.GetComponent<Text>().text = text; 
        }

        public void onClickButtonShareTwitter() {
            if (AchievementHelper.isSharedTwitter()) return;
            SoundManager.playSoundOnClick();

            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                onSharedTwitter();
                return;
            }

            // Runs as a chain: download the share image, log in, then compose. A failed login ends
            // the chain with no reward, while a failed download still leads to composing, without
            // an image.
            Twitter.Init();
            downloadImageForTweet((string filePath) => {
                Twitter.LogIn((TwitterSession session) => {
                    composeTweet(session, filePath);
                },
                (ApiError error) =>
                {
                });
            });
        }

        private void downloadImageForTweet(System.Action<string> callback)
        {
            GameSystem.showIndicator(true, "Please wait ...", true);
            // The image is saved under persistentDataPath, and the download coroutine runs on
            // GameSystem.instance rather than on this screen.
            string filePath = System.IO.Path.Combine(Application.persistentDataPath, "shareImage.png");

            GameSystem.instance.StartCoroutine(DownloadHelper.download(Constant.shareImageURL, filePath, (WWW www) =>
            {
            }, (bool isSuccess)=> {
                // The indicator is hidden on both outcomes; on failure null is passed on, so the
                // compose step goes ahead without an image.
                GameSystem.showIndicator(false,true);
                if (isSuccess)
                {
                    Log("Download Success");
                    callback(filePath);
                }
                else
                {
                    Debug.LogError("Download Failed");
                    callback(null);
                }
            }));
        }

        private void composeTweet(TwitterSession session, string imageUri)
        {
            if (imageUri != null)
            {
                // Turns the local file path into a file URI through AbsoluteUri.
                imageUri = new System.Uri(imageUri).AbsoluteUri;
            }


            // Only a posted tweet pays the reward; failure and cancel are just logged.
            Twitter.Compose(session, imageUri, Constant.shareTitleForTwitter + "\n" + Constant.LINK_SHARE, Constant.hashtags,
                (string tweetId) => {
                    Log("Tweet Success, tweetId=" + tweetId);
                    onSharedTwitter();
                },
                (ApiError error) => {
                    Log("Tweet Failed " + error.message);
                },
                () => {
                    Log("Compose cancelled");
                }
            );
        }

        private void onSharedTwitter()
        {
            AchievementHelper.setSharedTwitter();
            Diamond.updateUserDiamond(20);
            Diamond.logEventCurrencyIncome("sharing", 20);
            runEffectCollectingDiamond(itemShareTT.GetComponent<AchievementItem>(), delegate () {
                updateShareItem(itemShareTT);
            });
        }
        #endregion
        #region for back button
        public void goback()
        {
            SoundManager.playSoundOnClick();
            // A Songbook object must exist in the loaded scenes; this scene is unloaded by its
            // path once the exit fade ends.
            startDisappearanceEffect(() =>
            {
                FindObjectOfType<Songbook>().startAppearanceEffect();
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Achievement");
            });
        }

        /// <summary>
        /// The back key does the same as the back button.
        /// </summary>
        public bool onBackPress()
        {
            goback();
            return true;
        }

        /// <summary>
        /// The listener is registered on enable and removed on destroy.
        /// </summary>
        void OnEnable()
        {
            BackPressHandler.addListener(this);
        }

        void OnDestroy()
        {
            BackPressHandler.removeListener(this);
        }
        #endregion
    }

}
