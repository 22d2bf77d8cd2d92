/*
 * Runs a bottom panel that the user drags or swipes between a hidden and a shown height, and fills
 * it with one reward tier. SwipeDetector reports drags and swipes here; a drag moves the panel
 * within [minY, maxY], and a swipe or the nav button animates it to either end. setRewardData
 * picks the icon, colour, label and "Top N" title for one tier.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuaroNor;
using QuaroNor.Parse;
using UnityEngine;
using UnityEngine.UI;

public class RewardClaimUI : MonoBehaviour
{
	public int offsetPosY;
	/// <summary>
	/// Labels by tier index; entries 3 and 4 are replaced with diamond amounts by setRewardData.
	/// </summary>
	private List<string> listRewardName = new List<string>() {
        "Platinum Box",
        "Golden Box",
        "Silver Box",
        "x50",
        "x20",
    };

    public Transform itemContainer;
    public SwipeDetector swipeDetector;
	public Text textTitle;
	public Text textValue;
	public List<GameObject> listRewardIcon;
	public List<Color> listTextValueColor;

	float deltaY;
	float minY;
	float maxY;
    private float scaleFactor;
    private bool isShowing;

    void Start()
    {
        Device.initialize();
        swipeDetector.DLG_OnBeginDrag = onBeginDrag;
        swipeDetector.DLG_OnDrag = onDrag;
        swipeDetector.DLG_OnSwipeUp = onSwipeUp;
        swipeDetector.DLG_OnSwipeDown = onSwipeDown;
        swipeDetector.DLG_OnCancelSwipe = onCancelSwipe;

        // Converts pointer pixels into the panel's units, so the finger and the panel move the
        // same distance.
        scaleFactor = Device.expandedHeight/Screen.height;

        StartCoroutine(showAtStartup());
    }

    IEnumerator showAtStartup()
    {
        yield return new WaitForSeconds(0.2f);
        minY = transform.localPosition.y;
        // The shown position is the hidden one raised by offsetPosY plus the container height; for
        // example, minY -800, offset 20 and height 300 give maxY -480.
        maxY = minY + offsetPosY + itemContainer.GetComponent<RectTransform>().sizeDelta.y;
        GetComponent<CanvasGroup>().alpha = 1;
        animShow();
    }

    void onBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Stores the offset between the panel and the finger, so the panel does not jump to the
        // pointer when the drag starts.
        deltaY = transform.localPosition.y - eventData.position.y * scaleFactor;
    }

    void onDrag(UnityEngine.EventSystems.PointerEventData eventData) {
        float currentY = eventData.position.y * scaleFactor + deltaY;
        currentY = Mathf.Clamp(currentY, minY, maxY);

        transform.localPosition = transform.localPosition.setY(currentY);
    }

    void onSwipeUp() {
        animShow();
    }

    void onSwipeDown()
    {
        animHide();
    }

    void onCancelSwipe() {
        // A slow release snaps to the nearer end; with -800 and -480 the midpoint is -640.
        float mid = (minY + maxY) / 2;
        if (transform.localPosition.y > mid) {
            animShow();
        } else {
            animHide();
        }
    }

    public void onClickNavButton() {
        if (isShowing) {
            animHide();
        } else {
            animShow();
        }
    }

    void animShow() {
        isShowing = true;
        transform.DOLocalMoveY(maxY, 0.2f).SetEase(Ease.OutBack);
    }

    void animHide() {
        isShowing = false;
        transform.DOLocalMoveY(minY, 0.2f).SetEase(Ease.OutBack);
    }

	public void setRewardData(int index, List<ChallengeReward> rewardData)
	{
		// Diamond labels are taken from tiers 3 and 4 only when there are at least as many tiers
		// as labels.
		if(rewardData.Count >= listRewardName.Count) {
			listRewardName[3] = "x" + rewardData[3].diamond;
			listRewardName[4] = "x" + rewardData[4].diamond;
		}

		// index must be valid for listRewardName, listTextValueColor and rewardData.
		for (int i = 0; i < listRewardIcon.Count; i++) {
			listRewardIcon[i].SetActive(i == index);
		}
		textValue.text = listRewardName[index];
		textValue.color = listTextValueColor[index];

		int range = 0;
		// A tier covers ranks up to one below the next tier's range, and the last tier uses its
		// own range. With ranges 1, 2, 11, 51 and 101, index 2 gives 50 and the last tier gives
		// 101.
		if(index == rewardData.Count-1) {
			range = rewardData[index].range;
		} else {
			range = rewardData[index+1].range-1;
		}

		if (index == 0) {
			textTitle.text = "Reward for the champion";
		}
		else if (range > 100) {
			textTitle.text = "Reward for Top " + (range - 1) + "+";
		} else {
			textTitle.text = "Reward for Top " + range;
		}
	}
}
