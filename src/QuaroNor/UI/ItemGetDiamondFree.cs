/*
 * Shows and grants the free diamond reward for watching a rewarded ad. With the new-pricing config
 * off, the reward stays at a fixed 5. With it on, the reward grows with the number of ads watched
 * today, which is kept in PlayerPrefs. A click shows the ad, or skips it in the editor, and then
 * loads the reward dialog additively. The dialog's callback credits the diamonds and calls
 * updateRewardAmount(true) to advance the count.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public class ItemGetDiamondFree : MonoBehaviour
    {
        public Text value;
        public AudioClip sfx;
        private int diamondReward = 5;

        void Start()
        {
            updateRewardAmount();
        }

        /// <summary>
        /// increase is true only after a reward has been granted. With false, the method just
        /// recomputes and shows the current amount, though it still rewrites both PlayerPrefs keys.
        /// </summary>
        public void updateRewardAmount(bool increase = false)
        {
            if (!RemoteConfig.getInstance().getConfigNewPricing())
            {
                value.text = "X" + diamondReward;
                return;
            }

            int watchingCount = PlayerPrefs.GetInt("watchingCount", 0);

            int lastDateWatchedAd = PlayerPrefs.GetInt("lastWatchedAdDate", 0);
            var currentDate = System.DateTime.Now;
            // The date is packed as year*10000+month*100+day, so a later calendar day gives a
            // larger number and triggers the reset below.
            int dateAsInt = currentDate.Year * 10000 + currentDate.Month * 100 + currentDate.Day;
            if (dateAsInt - lastDateWatchedAd > 0)
            {
                //reset the count:if last watched ad not in today, then reset and start the count again
                watchingCount = 0;
            }

            if (increase)
            {
                ++watchingCount;
            }

            // The count cycles through 0 to 4, giving rewards of 5, 10, 15, 20 and 25. A fifth
            // increase wraps it back to 0, so the reward returns to 5.
            if (watchingCount > 4)
            {
                watchingCount = 0;
            }

            diamondReward = (watchingCount + 1) * 5;
            // The text pops up in size only when the amount has actually risen. A wrap back to 0
            // just sets the text.
            if (increase && watchingCount > 0)
            {
                if (sfx != null)
                {
                    SoundManager.instance.playClip(sfx);
                }

                value.transform.DOScale(2f, 0.1f).SetEase(Ease.InQuad).OnComplete(() =>
                {
                    value.text = "X" + diamondReward;
                    value.transform.DOScale(1f, 0.1f).SetEase(Ease.OutQuad);
                });
            }
            else
            {
                value.text = "X" + diamondReward;
            }

            PlayerPrefs.SetInt("watchingCount", watchingCount);
            PlayerPrefs.SetInt("lastWatchedAdDate", dateAsInt);
            PlayerPrefs.Save();
        }

        public void onClickButtonGetDiamondFree()
        {
            SoundManager.playSoundOnClick();
            // The local copy fixes the amount at click time, so the value that is logged and
            // granted is the one shown when the player tapped.
            int diamondReward = getDiamondAmount();

            if (Device.isEditor())
            {
                StartCoroutine(showDialogDiamondRewarded(diamondReward));
                return;
            }

            RubyAnalytics.logEventCount("diamond_get_free");
            if (AdsManager.checkRewardVideoIncludeErrorDialog())
            {
                FindObjectOfType<AdsManager>().ShowRewardedVideo("diamond", t =>
                {
                    Diamond.logEventCurrencyIncome("ad", diamondReward);
                    StartCoroutine(showDialogDiamondRewarded(diamondReward));
                });
                return;
            }
        }

        IEnumerator showDialogDiamondRewarded(int diamondReward)
        {
            var dialogDiamondStore = FindObjectOfType<DialogDiamondStoreScript>();
            if (dialogDiamondStore != null)
            {
                // The store dialog's first child fades out while the reward dialog is on top, and
                // the callback below fades it back in.
                dialogDiamondStore.transform.GetChild(0).GetComponent<CanvasGroup>().DOFade(0f, 0.3f);
            }

            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded", LoadSceneMode.Additive);
            var dialogDiamondRewarded = FindObjectOfType<DialogDiamondRewarded>();
            dialogDiamondRewarded.setDiamondAmount(diamondReward);
            dialogDiamondRewarded.setCallback(() =>
            {
                Diamond.updateUserDiamond(diamondReward);
                updateRewardAmount(true);
                if (dialogDiamondStore != null)
                {
                    dialogDiamondStore.transform.GetChild(0).GetComponent<CanvasGroup>().DOFade(1f, 0.3f);
                    dialogDiamondStore.updateRequirement();
                }
            });
        }

        internal int getDiamondAmount()
        {
            return diamondReward;
        }
    }
}
