/*
 * Drives a reward panel that slides vertically between a collapsed minY and an expanded maxY. It
 * follows drags within that range, snaps open or shut on a swipe, a cancelled swipe or the nav
 * button, and flips the dropdown icon to match. minY is captured 0.1 s after Start, and maxY is
 * computed 0.5 s after setRewardData from the item count and item height. Until then maxY stays 0,
 * so drags are clamped against that value.
 */
using System.Collections.Generic;
using DG.Tweening;
using QuaroNor;
using QuaroNor.Parse;
using UnityEngine;
using UnityEngine.EventSystems;

public class ChallengeRewardUI : MonoBehaviour
{
    public int offsetPosY;
    public Transform iconDropdown;
    public Transform listItem;

    public SwipeDetector swipeDetector;
    private float deltaY;
    float minY;
    float maxY;
    float scaleFactor;
    bool isShowing;

    private void Awake()
    {
        Device.initialize();
        // The swipe callbacks are wired in Awake, so drags work from the first frame.
        swipeDetector.DLG_OnBeginDrag = onBeginDrag;
        swipeDetector.DLG_OnDrag = onDrag;
        swipeDetector.DLG_OnSwipeUp = onSwipeUp;
        swipeDetector.DLG_OnSwipeDown = onSwipeDown;
        swipeDetector.DLG_OnCancelSwipe = onCancelSwipe;
    }

    private void Start()
    {
        // Converts screen pixels into the panel's local units; Device.initialize in Awake runs
        // before this.
        scaleFactor = Device.expandedHeight / Screen.height;
        DOVirtual.DelayedCall(0.1f, () =>
        {
            // The collapsed position is read 0.1 s after Start rather than immediately.
            minY = transform.localPosition.y;
        });
    }

    void onBeginDrag(PointerEventData eventData)
    {
        // Stores the gap between the panel and the pointer, so the panel moves with the finger
        // instead of jumping to it.
        deltaY = transform.localPosition.y - (eventData.position.y * scaleFactor);
    }

    void onDrag(PointerEventData eventData)
    {
        float newPosY = eventData.position.y * scaleFactor + deltaY;
        newPosY = Mathf.Clamp(newPosY, minY, maxY);
        transform.localPosition = transform.localPosition.setY(newPosY);
    }

    void onSwipeUp()
    {
        animShow();
    }

    void onSwipeDown()
    {
        animHide();
    }

    void onCancelSwipe()
    {
        // A cancelled swipe snaps to the nearer end: past the midpoint the panel expands,
        // otherwise it collapses.
        float centerY = (minY + maxY) / 2;
        if (transform.localPosition.y > centerY)
        {
            animShow();
        }
        else
        {
            animHide();
        }
    }

    public void onClickNavButton()
    {
        if (isShowing)
        {
            animHide();
        }
        else
        {
            // Analytics are logged only when opening the panel.
            RubyAnalytics.logEventCount("click_view_rewards");
            animShow();
        }
    }

    public void animShow()
    {
        isShowing = true;
        transform.DOLocalMoveY(maxY, 0.35f).SetEase(Ease.OutBack);
        // The icon direction is the sign of its Y scale: positive when shown, negative when
        // hidden; Abs keeps the size unchanged.
        iconDropdown.DOScaleY(Mathf.Abs(iconDropdown.localScale.y), 0.2f);
    }

    public void animHide()
    {
        isShowing = false;
        transform.DOLocalMoveY(minY, 0.35f).SetEase(Ease.OutBack);
        iconDropdown.DOScaleY(-Mathf.Abs(iconDropdown.localScale.y), 0.2f);
    }

    public void setRewardData(List<ChallengeReward> rewardData)
    {
        // Child i is filled from rewardData[i], so the list needs at least as many entries as
        // there are children, and setData also reads the next entry.
        for (int i = 0; i < listItem.childCount; i++)
        {
            ChallengeRewardItem rewardItem = listItem.GetChild(i).GetComponent<ChallengeRewardItem>();
            rewardItem.gameObject.SetActive(true);
            rewardItem.setData(i, rewardData);
        }
        // updateUI is invoked by name half a second later.
        Invoke("updateUI", 0.5f);
    }

    private void updateUI()
    {
        // Uses the first child's height for every row: with minY -400, offsetPosY 50 and five rows
        // 80 high, maxY is -400 + 50 + 400 = 50.
        maxY = minY + offsetPosY + listItem.childCount * listItem.GetChild(0).GetComponent<RectTransform>().sizeDelta.y;
    }

    internal void glowRewardItem(int rewardIndex)
    {
        for (int i = 0; i < listItem.childCount; i++)
        {
            ChallengeRewardItem rewardItem = listItem.GetChild(i).GetComponent<ChallengeRewardItem>();
            // Only the row whose index matches rewardIndex receives true.
            rewardItem.setGlow(rewardIndex == i);
        }
    }
}
