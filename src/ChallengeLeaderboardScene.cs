/*
 * Shows the challenge leaderboard, with three podium slots for the top records and instantiated
 * rows for the rest. setRecordData draws the records it is given right away. When the record cache
 * is older than two hours, it also fetches fresh records, redraws and refreshes ChallengeScene.
 * The scene fades in on Start; a back press fades it out, fades ChallengeScene back in and unloads
 * this scene. It is registered with BackPressHandler only while enabled.
 */
using DG.Tweening;
using Parse = QuaroNor.Parse;
using QuaroNor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChallengeLeaderboardScene : MonoBehaviour, BackPressListener
{
    public ChallengeTopLeaderboardItem top1;
    public ChallengeTopLeaderboardItem top2;
    public ChallengeTopLeaderboardItem top3;
    public ChallengeLeaderboardItem itemPrefab;
    public GameObject textLoading;
    public Transform verticalLayout;
    public Text sceneTitle;
    public CanvasGroup fadeGroup;
    public GameObject textMoreComming;
    List<Parse.ChallengeRecord> records;

    void Start()
    {
        fadeGroup.alpha = 0;
        startAppearanceEffect();

        // Reads the season index from ChallengeScene's static data, which must already be set when
        // this scene starts.
        sceneTitle.text = "Leaderboard season " + ChallengeScene.challengeData.index;
    }

    void startAppearanceEffect()
    {
        fadeGroup.DOFade(1, 0.5f);
    }

    public void setRecordData(List<Parse.ChallengeRecord> records)
    {
        // Null is treated as an empty list, so updateUI can rely on Count.
        if (records == null)
        {
            records = new List<Parse.ChallengeRecord>();
        }

        this.records = records;

        // Pending avatar loads from an earlier draw are dropped before the rows are rebuilt.
        NetworkAvatar.clearQueue();

        bool isCacheValid = ChallengeHelper.isChallengeRecordCacheValid();

        // Draws at once from the given records; with a stale cache and no records, the loading
        // text shows until the fetch returns.
        updateUI(isCacheValid);

        if (!isCacheValid)
        {
            ParseClient.getChallengeRecords(ChallengeScene.challengeData.challengeId, (List<Parse.ChallengeRecord> newRecords) =>
            {
                // Marked valid before redrawing, so an empty result shows the "more coming" text
                // instead of loading.
                isCacheValid = true;
                // A null result keeps the cached records, redrawn as fetched; success also
                // refreshes ChallengeScene, which must be loaded.
                if (newRecords != null)
                {
                    this.records = newRecords;
                    updateUI(isCacheValid);

                    ChallengeScene challengeScene = FindObjectOfType<ChallengeScene>();
                    challengeScene.updateUI();
                }
                else
                {
                    updateUI(isCacheValid);
                }
            });
        }
    }

    private void updateUI(bool isCacheValid)
    {
        textMoreComming.SetActive(false);
        textLoading.SetActive(false);

        // "More coming" shows when there are records or the cache is fresh but empty; loading
        // shows only when the list is empty and the cache is stale.
        if (records.Count > 0)
        {
            top1.setData(records[0]);
            textMoreComming.SetActive(true);
        }
        else
        {
            top1.setStateNoRecord();
            if (!isCacheValid)
            {
                textLoading.SetActive(true);
            }
            else
            {
                textMoreComming.SetActive(true);
            }
        }

        if (records.Count > 1)
        {
            // Slots two and three are reactivated before filling, since an earlier draw may have
            // set them to the no-record state.
            top2.gameObject.SetActive(true);
            top2.setData(records[1]);
        }
        else
        {
            top2.setStateNoRecord();
        }

        if (records.Count > 2)
        {
            top3.gameObject.SetActive(true);
            top3.setData(records[2]);
        }
        else
        {
            top3.setStateNoRecord();
        }

        //Clear old children
        foreach (Transform child in verticalLayout)
        {
            // The "more coming" text lives inside the same layout, so it is kept while every other
            // row is destroyed; Destroy takes effect at the end of the frame.
            if (!child.Equals(textMoreComming.transform))
            {
                Destroy(child.gameObject);
            }
        }

        // With three records or fewer, the podium covers them all and no rows are built.
        if (records.Count < 4)
        {
            return;
        }
        //With layout group, this will trigger layout update, this might take time on android devices
        for (int i = 3; i < records.Count; i++)
        {//the rest
            ChallengeLeaderboardItem newItem = Instantiate(itemPrefab, verticalLayout);
            newItem.gameObject.SetActive(true);
            newItem.setData(records[i]);
            // Rank is i + 1 because the podium takes indices 0 to 2; index 3 shows "4".
            newItem.textRank.text = (i + 1) + "";
        }

        // Keeps the "more coming" text below the newly added rows.
        textMoreComming.transform.SetAsLastSibling();
    }

    public bool onBackPress()
    {
        onClickButtonBack();
        // Returning true marks the back press as handled.
        return true;
    }

    public void onClickButtonBack()
    {
        startDisappearanceEffect(() =>
        {
            ChallengeScene challengeScene = FindObjectOfType<ChallengeScene>();
            challengeScene.startAppearanceEffect();
            // Runs only after the fade-out completes; the path must match the scene's name as
            // loaded.
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/ChallengeLeaderboard");
        });
    }

    void startDisappearanceEffect(TweenCallback onComplete)
    {
        fadeGroup.DOFade(0, 0.5f).OnComplete(onComplete);
    }

    private void OnEnable()
    {
        BackPressHandler.addListener(this);
    }

    private void OnDisable()
    {
        BackPressHandler.removeListener(this);
    }
}
