/*
 * Drives one ball row in the shop. setData stores the BallData, and updateUI chooses the visible
 * buttons from whether the ball is active and what it costs in diamonds. The click handlers unlock
 * the ball by rewarded ad, buy it with diamonds, select it as current, or try it in a game scene.
 * An unlock refreshes the row, and a selection refreshes every row through updateAllObjects. The
 * reward dialog and the diamond store load as additive scenes and are filled in once loading
 * finishes. Sounds come from whichever of ShopScript or FreeShop is in the scene.
 */
using DG.Tweening;
using Lean.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI {
    public class ItemBallSingleScript : MonoBehaviour {

        public Text ballName;
        public GameObject btnTry;
        public GameObject btnBuy;
        public GameObject btnSelect;
        public GameObject btnGetFree;
        public Image icon;
        /// <summary>
        /// This is set by setData and read by updateUI and every click handler, so setData has to
        /// run before any of them.
        /// </summary>
        private BallData ballData;

        public void setData(BallData data) {
            ballData = data;
            updateUI();
        }

        /// <summary>
        /// There are three button states. An active ball shows only Select. An inactive ball with
        /// diamondSpent 0 shows only Get Free. An inactive ball with a cost shows Buy and Try, so a
        /// locked ball costing 300 gets a Buy label of "300" and a Try button.
        /// </summary>
        private void updateUI() {
            ballName.text = ballData.ballName;

            if (ballData.isActive) {
                btnSelect.SetActive(true);
                btnGetFree.SetActive(false);
                btnBuy.SetActive(false);
                btnTry.SetActive(false);
            } else {
                btnSelect.SetActive(false);
                btnGetFree.SetActive(ballData.diamondSpent == 0);
                if (ballData.diamondSpent == 0) {
                    btnBuy.SetActive(false);
                    btnTry.SetActive(false);
                } else {
                    btnBuy.SetActive(true);
                    btnTry.SetActive(true);
                }
            }

            // The price label is written even when Buy is hidden. Passing true lets
            // GetComponentInChildren find the Text while the button is inactive.
            btnBuy.GetComponentInChildren<Text>(true).text = ballData.diamondSpent.ToString();
            icon.sprite = Resources.Load<Sprite>("balls/preview/" + ballData.iconName);

            // The current ball's Select reads "current", is disabled and gets the light effect,
            // while every other row reads "select" and loses its light. Changing the current ball
            // therefore needs every row refreshed.
            if (ballData.id == BallHelper.getCurrentBallId()) {
                btnSelect.GetComponentInChildren<Text>(true).text = LeanLocalization.GetTranslationText("current");
                btnSelect.GetComponent<Button>().interactable = false;
                decorateLightEffect();
            } else {
                btnSelect.GetComponentInChildren<Text>(true).text = LeanLocalization.GetTranslationText("select");
                btnSelect.GetComponent<Button>().interactable = true;
                removeLightEffect();
            }
        }

        private void decorateLightEffect() {
            // The lookup uses the name given further down, so repeated refreshes reuse the
            // existing light instead of adding another one.
            Transform light_ = transform.GetChild(0).Find("LightRotate");
            if (light_ == null) {
                light_ = (Instantiate(Resources.Load("LightEmit")) as GameObject).transform;
                light_.name = "LightRotate";
                light_.SetParent(transform.GetChild(0));
                // Sibling index 1 puts the light just after the first element under that child, so
                // in UI draw order it renders above that element and beneath later siblings.
                light_.SetSiblingIndex(1);
                light_.localScale = Vector3.one;
                // Stretched anchors with zero offsets make the light fill its parent exactly.
                RectTransform rectTransform = light_.GetComponent<RectTransform>();
                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.offsetMin = Vector2.zero;
                rectTransform.offsetMax = Vector2.zero;
            }
        }

        internal void removeLightEffect() {
            Transform light_ = transform.GetChild(0).Find("LightRotate");
            if (light_ != null) {
                Destroy(light_.gameObject);
            }
        }

        public void onClickButtonGetFree() {
            SoundManager.playSoundOnClick();
            // In the Windows editor the ball unlocks at once, without showing an ad.
            if (Application.platform == RuntimePlatform.WindowsEditor) {
                BallHelper.setActive(ballData);
                updateUI();
                StartCoroutine(showDialogBallRewarded());
                return;
            }
            // The ball is granted only inside the rewarded-video callback, and the callback's
            // argument is not used.
            if (FindObjectOfType<AdsManager>() != null && AdsManager.checkRewardVideoIncludeErrorDialog()) {
                FindObjectOfType<AdsManager>().ShowRewardedVideo("ball", (t) => {
                    ShopScript shopScript = FindObjectOfType<ShopScript>();
                    FreeShop freeShop = FindObjectOfType<FreeShop>();
                    RubyAnalytics.logEventAction("ball_unlock_by_ads", "ball_name", ballData.ballName);
                    if (shopScript != null) {
                        SoundManager.instance.playClip(shopScript.audioOnPurchaseSuccess);
                    } else if (freeShop != null) {
                        SoundManager.instance.playClip(freeShop.audioOnPurchaseSuccess);
                    }
                    BallHelper.setActive(ballData);
                    updateUI();
                    StartCoroutine(showDialogBallRewarded());
                });
            }
        }

        private System.Collections.IEnumerator showDialogBallRewarded() {
            // Yielding on the additive load means the dialog object exists before FindObjectOfType
            // looks it up.
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogBallRewarded", LoadSceneMode.Additive);
            FindObjectOfType<DialogBallRewarded>().setData(ballData);
        }

        public void onClickButtonBuy() {
            // Diamonds are deducted before the ball is activated, then both the diamond counter
            // and this item are refreshed. The sound is the shop's, or the free shop's without one.
            if (User.main.diamonds >= ballData.diamondSpent) {
                SoundManager.instance.playClip(FindObjectOfType<ShopScript>() != null ? FindObjectOfType<ShopScript>().audioOnPurchaseSuccess : FindObjectOfType<FreeShop>().audioOnPurchaseSuccess);
                Diamond.updateUserDiamond(-ballData.diamondSpent);
                BallHelper.setActive(ballData);
                FindObjectOfType<DiamondUIDirector>().updateUI();
                updateUI();

                RubyAnalytics.logEventAction("ball_purchase", "ball_name", ballData.ballName);
                RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("item_buy")
                                                    .addStringValue("location", GameSystem.currentScene)
                                                    .addStringValue("item_type", "ball")
                                                    .addStringValue("item_id", ballData.ballName));
                // The count is kept in PlayerPrefs across sessions. From the 11th purchase on, the
                // method returns here and reports no more achievement progress.
                int numBallPurchased = PlayerPrefs.GetInt("num_ball_purchased", 0) + 1;
                PlayerPrefs.SetInt("num_ball_purchased", numBallPurchased);
                if (numBallPurchased > 10) {
                    return;
                }
                var unlockBallAchievement = new System.Collections.Generic.Dictionary<string, int>();
                // An achievement is included only while its local level is below its target, and
                // each one gets the running total. For example, once the 2-ball achievement is
                // done, the 3rd purchase sends 3 to unlock_ball_5 and unlock_ball_10.
                if (CloudOnce.Achievements.unlock_2_balls_in_total.getLocalLevel() < 2) {
                    unlockBallAchievement.Add("unlock_ball_2", numBallPurchased);
                }
                if (CloudOnce.Achievements.unlock_5_balls_in_total.getLocalLevel() < 5) {
                    unlockBallAchievement.Add("unlock_ball_5", numBallPurchased);
                }
                if (CloudOnce.Achievements.unlock_10_balls_in_total.getLocalLevel() < 10) {
                    unlockBallAchievement.Add("unlock_ball_10", numBallPurchased);
                }
                AchievementHelper.increaseAchievementProgress(unlockBallAchievement);
            } else {
                // When the player lacks diamonds, the store opens only if it is not already open,
                // so repeated taps do not stack copies.
                if (FindObjectOfType<DialogDiamondStoreScript>() == null) {
                    RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "shop", "item", "ball");
                    SoundManager.playSoundOnClick();
                    StartCoroutine(showDiamondStore());
                }
            }
        }

        private System.Collections.IEnumerator showDiamondStore() {
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
            // After loading, the store is told that the requirement is this ball's price.
            FindObjectOfType<DialogDiamondStoreScript>().setRequirement(DialogDiamondStoreScript.RequirementType.BUY_BALL, ballData.diamondSpent);
        }

        public void onClickButtonSelect() {
            ShopScript shop = FindObjectOfType<ShopScript>();
            FreeShop freeShop = FindObjectOfType<FreeShop>();
            if (shop != null) {
                SoundManager.instance.playClip(shop.ballSelectingAudio);
            } else if (freeShop != null) {
                SoundManager.instance.playClip(freeShop.ballSelectingAudio);
            }
            btnSelect.GetComponentInChildren<Text>().text = LeanLocalization.GetTranslationText("current");
            // Selection stores the id, and updateAllObjects then makes the previously current row
            // drop its "current" label and its light.
            BallHelper.setCurrentBallId(ballData.id);
            updateAllObjects();
            RubyAnalytics.logEventAction("ball_select", "ball_name", ballData.ballName);
        }

        public void onClickButtonTry() {
            // A try starts only when no GameManager exists, meaning no game scene is running. The
            // static fields carry the ball id and the trial flag to the game, and
            // DialogConfirmBuy.ballData keeps the ball in a static field.
            if (FindObjectOfType<GameManager>() == null) {
                SoundManager.playSoundOnClick();
                GameManager.testBall = true;
                GameManager.testBallID = ballData.id;

                DialogConfirmBuy.ballData = ballData;

                if (FindObjectOfType<ShopScript>() != null) {
                    // The shop plays its disappearance effect, then loads theme 1 or theme 2
                    // additively according to GameSystem.currentTheme.
                    FindObjectOfType<ShopScript>().startDisappearanceEffectOnTryBall(() => {
                        SceneManager.LoadSceneAsync(
                            GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2",
                            LoadSceneMode.Additive);
                    });
                } else if (FindObjectOfType<FreeShop>() != null) {

                    FindObjectOfType<FreeShop>().startDisappearanceEffect(() => {
                        SceneManager.LoadSceneAsync(
                            GameSystem.currentTheme == Theme.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2",
                            LoadSceneMode.Additive);
                        // FreeShop is also marked as disappeared once the load has been started.
                        FindObjectOfType<FreeShop>().setDisappeared();
                    });
                }
                // The free shop has no jump sound for a tried ball.
                AudioClip activeBallAudio = FindObjectOfType<ShopScript>() != null ? FindObjectOfType<ShopScript>().jumpingAudioOnTryBall : null;

                // After a one-second delay, the Player's onJump is replaced with a handler that
                // plays the try-ball jump clip and ignores the direction argument.
                DOVirtual.DelayedCall(1, () => {
                    FindObjectOfType<Player>().onJump = ((int direction) => {
                        SoundManager.instance.playClip(activeBallAudio);
                    });
                });
            }
        }

        /// <summary>
        /// This is static and refreshes every ball row present in the loaded scenes.
        /// </summary>
        public static void updateAllObjects() {
            foreach (ItemBallSingleScript ball in FindObjectsOfType<ItemBallSingleScript>()) {
                ball.updateUI();
            }
        }
    }
}
