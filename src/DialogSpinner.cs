/*
 * Runs a spinner that lights six items in a loop, stops on one, grants it and then chains into the
 * next reward dialog. setData fills the items with balls of one class and starts spin; a tween
 * advances the shared count, and getSpinnerItem maps count onto an item. When the tween ends,
 * collectTheReward grants the prize and opens a ball or diamond dialog. When that dialog closes,
 * continueSpinning reopens the gift box dialog while boxes remain.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DialogSpinner : Dialog
{
	public List<SpinnerItem> spinnerItems;
    public LocalizedMappingText dialogTitle;

    /// <summary>
    /// Steps taken so far; only its value modulo 6 selects the lit item.
    /// </summary>
    int count = 0;
    private int ballClass;

	public void setData(int rewardIndex) {
        // Reward index 0 maps to ball class 1, and so on.
        ballClass = rewardIndex + 1;
        List<SpinnerItemData> items = generateItemData();
        // generateItemData must return at least as many entries as spinnerItems has, or this
        // indexing throws.
        for (int i = 0; i < spinnerItems.Count; i++) {
            spinnerItems[i].setData(items[i]);
        }

        count = 0;
        getSpinnerItem(count).setGlow();
		spin();
	}

    IEnumerator spinFreeStyle()
    {
        WaitForSeconds delay = new WaitForSeconds(1);
        while (true) {
            yield return delay;
            getSpinnerItem(count).setGlowless();
            count++;
            getSpinnerItem(count).setGlow();
        }
    }

	SpinnerItem getSpinnerItem(int count) {
		// Maps 0,1,2,3,4,5 to items 0,1,2,5,4,3, so the light runs along items 0 to 2 and back
		// through 5 to 3; for example count 10 gives 10 % 6 = 4, then 8 - 4 = 4, and count 9 gives
		// 3, then item 5. It needs at least six spinnerItems.
		int i = count % 6;
		if (i>2) {
			i = 8-i;
		}
		return spinnerItems[i];
	}

    public void spin()
    {
		// Stops spinFreeStyle so it cannot move the glow while the tween runs.
		StopAllCoroutines();
		// The integer Random.Range excludes its upper bound, so the spin advances 36 to 47 steps,
		// six full laps plus up to five items.
		int nextCount = count + Random.Range(6*6, 8 * 6);
        // With SetSpeedBased the 8 is a speed in units per second, so longer spins take longer;
        // the light moves only when the integer part passes count, and if several steps pass in
        // one frame, the items between are not lit.
        DOVirtual.Float(count, nextCount, 8, delegate (float x) {
			if ((int)x > count) {
				getSpinnerItem(count).setGlowless(0.3f);
				count = (int)x;
                SpinnerItem current = getSpinnerItem(count);
                current.setGlow();

                current.playSound();
			}
		}).SetSpeedBased().SetEase(Ease.InOutQuad).OnComplete(delegate {
            collectTheReward();
        });
    }

	void collectTheReward() {
        SpinnerItem currentItem = getSpinnerItem(count);
		// Only ball rewards are produced by generateItemData here; the diamond branch expects an
		// int in value.
		Transform reward = currentItem.transform.GetChild(0);

        SpinnerItemData rewardData = currentItem.data;
        if (rewardData.type.Equals(SpinnerItem.TYPE_BALL)) {
            BallData ballData = (BallData) rewardData.value;
            print("claimed ball: " + ballData.ballName);

            BallHelper.setActive(ballData);
            DOVirtual.DelayedCall(0.5f, delegate {
                StartCoroutine(showDialogBallRewarded(ballData));
            });
        } else if (rewardData.type.Equals(SpinnerItem.TYPE_DIAMOND)) {
            print("claimed diamond x" + rewardData.value);
            Diamond.updateUserDiamond((int)rewardData.value);
            DiamondUIDirector.updateAllObjects();
            DOVirtual.DelayedCall(0.5f, delegate {
                StartCoroutine(showDialogDiamondRewarded((int)rewardData.value));
            });
        }
    }

	IEnumerator showDialogBallRewarded(BallData ballData)
	{
		yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogBallRewarded2", LoadSceneMode.Additive);
        DialogBallRewarded2 dialogBallRewarded = FindObjectOfType<DialogBallRewarded2>();
        dialogBallRewarded.setData(ballData);
        dialogBallRewarded.onClosed = delegate {
            // Runs on GameSystem because this spinner's scene is unloaded by the closeDialog call
            // below, which would stop coroutines started on this object.
            GameSystem.instance.StartCoroutine(continueSpinning());
        };
		// Closes the spinner one second after the reward dialog has loaded and been filled.
		DOVirtual.DelayedCall(1, closeDialog);
    }

	IEnumerator showDialogDiamondRewarded(int diamondValue)
	{
		yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded2", LoadSceneMode.Additive);
        DialogDiamondRewarded2 dialogDiamondRewarded = FindObjectOfType<DialogDiamondRewarded2>();
        dialogDiamondRewarded.setDiamondAmount(diamondValue);
        dialogDiamondRewarded.onClosed = delegate {
			GameSystem.instance.StartCoroutine(continueSpinning());
		};
		DOVirtual.DelayedCall(1, closeDialog);
	}

	/// <summary>
	/// Static so it keeps working after the spinner is gone; if gift boxes remain, it loads the
	/// gift box dialog with the whole remaining count.
	/// </summary>
	static IEnumerator continueSpinning() {
        if (User.main.giftboxes > 0) {
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogGiftBoxRewarded", LoadSceneMode.Additive);
            ChallengeReward reward = new ChallengeReward();
            reward.giftbox = User.main.giftboxes;
            FindObjectOfType<DialogGiftboxRewarded>().setData(reward);
		}
    }

	List<SpinnerItemData> generateItemData() {
        List<SpinnerItemData> items = new List<SpinnerItemData>();

        List<BallData> allBalls = BallHelper.getListBallData();
        // Keeps balls of the chosen class, then samples six of them for the six spinner slots.
        List<BallData> resultBalls = Utils.filter(allBalls, ball => ball.ballClass == ballClass);
        List<BallData> sampleList = Utils.sample(resultBalls, 6);

        for (int i = 0; i < sampleList.Count; i++)
        {
            items.Add(new SpinnerItemData(SpinnerItem.TYPE_BALL, sampleList[i]));
        }

        return items;
    }

	protected override void removeSelf()
	{
		SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/RewardSpinner");
	}

    public override bool onBackPress()
    {
        return false;
    }
}

/// <summary>
/// Holds one spinner slot's prize: type is a SpinnerItem.TYPE_ constant, and value is a BallData
/// for balls or an int for diamonds, as the casts in collectTheReward expect.
/// </summary>
public class SpinnerItemData {
    public string type;
    public object value;

    public SpinnerItemData(string type, object value) {
        this.type = type;
        this.value = value;
    }
}
