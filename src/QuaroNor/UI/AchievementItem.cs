/*
 * Displays one achievement row and handles its claim. setData fills the row from an
 * AchievementItemData and picks one of four states from the local level: locked at 0, in progress
 * below maxLevel, claimed when the claim key is 1, or claimable otherwise. claimReward sets the
 * claim key, credits the diamonds, reports the claim and asks AchievementScene to run the
 * flying-diamond effect. The end of that effect calls updateUI, so the row redraws in its claimed
 * state.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using TwitterKit.Unity;
using Lean.Localization;
using QuaroNor.Parse;

namespace QuaroNor.UI
{
    public class AchievementItem : MonoBehaviour
    {
        public Image achievementIcon;
        public Text title;
        public Text description;
        public GameObject buttonClaim;
        public GameObject claimedIcon;
        public Image progressFill;
        public Text buttonLabel;
        public Text textDiamondReward;
        public GameObject iconDiamondReward;
        public GameObject iconLock;

        private int descriptionFontSize;

        private AchievementItemData data;
        /// <summary>
        /// Rebuilds every field from the data, because updateUI calls it again after a claim. The
        /// lock and the claim button are set for every level; the other branches rely on level
        /// only increasing.
        /// </summary>
        public void setData(AchievementItemData data)
        {
            this.data = data;
            this.title.text = data.name;
            // The description comes from the localization key "acde_" plus the id, not from the
            // data object.
            this.description.text = LeanLocalization.GetTranslationText("acde_" + data.id);
            this.achievementIcon.sprite = Resources.Load<Sprite>("Achievement/" + data.iconFilePath);
            textDiamondReward.text = data.diamondReward.ToString();

            int level = data.achievement.getLocalLevel();
            // Level 0 shows the lock and hides the claim button; a level gained since shows them
            // the other way round.
            iconLock.SetActive(level == 0);
            buttonClaim.SetActive(level != 0);
            if (level==0)
            {
                buttonClaim.SetActive(false);
                iconLock.SetActive(true);
            }
            else if (level < data.maxLevel)
            {
                // Example: level 3 of maxLevel 5 shows "3/5" and fills the bar to 0.6; the float
                // casts keep the division from truncating to 0.
                buttonLabel.text = level + "/" + data.maxLevel;
                progressFill.fillAmount = (float)level / (float)data.maxLevel;
                progressFill.GetComponent<Button>().interactable = false;
            }
            else if (PlayerPrefs.GetInt(("achievement_" + data.id), 0) == 1)
            {
                buttonClaim.SetActive(false);
                iconDiamondReward.transform.parent.gameObject.SetActive(false);
                claimedIcon.SetActive(true);
            }
            else
            {
                // Complete but unclaimed: the claim button becomes tappable and the bar is drawn
                // full.
                buttonClaim.GetComponentInChildren<Button>().interactable = true;
                buttonClaim.GetComponentInChildren<LeanLocalizedTextArgs>().enabled = true;
                progressFill.fillAmount = 1;
                buttonClaim.GetComponentInChildren<Button>().interactable = true;
                UppercaseHelper.updateAllObjects();
            }
        }

        public void claimReward()
        {
            // The claim key guards against paying twice. It is written before the diamonds are
            // credited, so a second tap during the effect returns here.
            if (PlayerPrefs.GetInt(("achievement_" + data.id), 0) == 1) return;
            SoundManager.playSoundOnClick();
            PlayerPrefs.SetInt(("achievement_" + data.id), 1);
            Diamond.updateUserDiamond(data.diamondReward);
            Diamond.logEventCurrencyIncome("achievement", data.diamondReward);
            // Reports the entry at its full maxLevel with the claimed flag true.
            ParseClient.updateUserAchievement(data.id, data.maxLevel, true);
            AchievementNotification.updateUI();
            // Needs an AchievementScene among the loaded objects; the row only redraws once that
            // effect finishes.
            FindObjectOfType<AchievementScene>().runEffectCollectingDiamond(this);
        }
        #region update UI if received notification
        /// <summary>
        /// Does nothing for a row whose setData was never called.
        /// </summary>
        internal void updateUI()
        {
            if (data != null)
            {
                setData(data);
            }
        }
        #endregion
    }
}
