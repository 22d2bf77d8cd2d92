/*
 * Shows a challenge reward as either gift boxes or diamonds and, after the dialog closes, opens
 * the reward spinner when it was a gift box. setData picks the mode from reward.giftbox and stores
 * it in isRewardGiftBox, which onClickActionButton reads after closeDialog has run.
 */
using QuaroNor;
using QuaroNor.Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Lean.Localization;

public class DialogGiftboxRewarded : Dialog
{
	public LocalizedMappingText dialogTitle;
	public Text textActionButton;
	public Text textRewardValue;
	public GameObject giftBox;
    public GameObject diamondGroup;

    private bool isRewardGiftBox;

    public void setData(ChallengeReward reward) {
		// Any positive giftbox count takes the gift box layout; otherwise the diamond amount is
		// shown.
		isRewardGiftBox = reward.giftbox > 0;
		giftBox.SetActive(isRewardGiftBox);
		diamondGroup.SetActive(!isRewardGiftBox);

		if(isRewardGiftBox) {
			// The title shows the user's total gift box count, while the value text shows the
			// count in this reward.
			dialogTitle.updateValues(new string[] {User.main.giftboxes.ToString()});
			textActionButton.GetComponent<LeanLocalizedText>().PhraseName = "open_now";
			textRewardValue.text = "x" + reward.giftbox;
		} else {
			dialogTitle.PhraseName = "you_got_reward";
			dialogTitle.updateValues(new string[] {reward.diamond.ToString()});
			textActionButton.GetComponent<LeanLocalizedText>().PhraseName = "claim";
            textRewardValue.text = "x" + reward.diamond;
		}
	}

	public void onClickActionButton() {
        // The spinner scene is loaded additively only after the close animation, and only for gift
        // boxes.
        closeDialog(delegate {
            if (isRewardGiftBox) {
                RubyAnalytics.logEventCount("open_gift_box");
                SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/RewardSpinner", LoadSceneMode.Additive);
            }
        });
    }

	protected override void removeSelf()
	{
        SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogGiftBoxRewarded");
	}
}
