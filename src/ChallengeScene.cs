/*
 * Runs the challenge screen. The current ChallengeData is kept in a static field that
 * ChallengeSongItem also reads. When isCurrent is true the screen shows the live three-song layout
 * with a countdown and reward tiers; otherwise it shows the finished layout with a claim panel.
 * Start falls back to cached data if none was set, then updateUI fills the rank and total texts
 * and hands off to updateUINewChallenge or updateUIOldChallenge, and both of those use
 * calculateRewardIndex on top of getMyRank. Claiming sends a request, caches the old challenge as
 * claimed, swaps in the returned data and chains the reward dialogs. Login, challenge-ending and
 * leaderboard events all end in updateUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Lean.Localization;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.UI;
using TapBattle;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChallengeScene : MonoBehaviour, BackPressListener, EventListener<ChallengeEndingEvent>, EventListener<GameEvent>
{

    /// <summary>
    /// Shared static state: ChallengeSongItem reads it through getSongScore, isPlayedPrevSong and
    /// direct access, so it must be set before Start or be recovered from the cache there.
    /// </summary>
    public static ChallengeData challengeData;

    public Text sceneTitle;

    public Text remainingLabel;

    public Text remainingValue;

    public ChallengeSongItem itemSongUnfinished1;

    public ChallengeSongItem itemSongUnfinished2;

    public ChallengeSongItem itemSongUnfinished3;

    public ChallengeSongItem itemSongFinished1;

    public ChallengeSongItem itemSongFinished2;

    public ChallengeSongItem itemSongFinished3;

    public ChallengeRewardUI challengeRewardUI;

    public RewardClaimUI rewardClaimUI;

    public Text textRank;

    public Text textTotalScores;

    public StartupAnimController startupAnimController;

    public Transform diamondAnimLayer;

    /// <summary>
    /// Set by ChallengeSongItem when play is tapped while signed out; onLoggedIn runs it at most
    /// once, and only when the fetched current challenge has no record for the user.
    /// </summary>
    internal Action callbackOnLoggedIn;

    /// <summary>
    /// Index into challengeData.rewards, written only by calculateRewardIndex and read by the glow,
    /// the claim panel and the claim flow.
    /// </summary>
    private int rewardIndex;

    private void Log(object msg)
    {
        Utils.Log("ChallengeScene", msg);
    }

    /// <summary>
    /// Compares songId with song1, song2 and song3 in that order and returns the matching score
    /// field; with no record, or an id matching none of them, the result is 0, e.g. song2's id
    /// returns myRecord.score2.
    /// </summary>
    public static int getSongScore(string songId)
    {
        if (challengeData.myRecord == null)
        {
            return 0;
        }
        int result = 0;
        if (songId.Equals(challengeData.song1.songId))
        {
            result = challengeData.myRecord.score1;
        }
        else if (songId.Equals(challengeData.song2.songId))
        {
            result = challengeData.myRecord.score2;
        }
        else if (songId.Equals(challengeData.song3.songId))
        {
            result = challengeData.myRecord.score3;
        }
        return result;
    }

    /// <summary>
    /// Unlock rule for the live challenge: song1 is always open, song2 needs completion of at least
    /// 1, song3 needs at least 12, and an id matching none of the three counts as open.
    /// </summary>
    public static bool isPlayedPrevSong(string songId)
    {
        if (songId.Equals(challengeData.song1.songId))
        {
            return true;
        }
        if (songId.Equals(challengeData.song2.songId))
        {
            return challengeData.completion >= 1;
        }
        if (songId.Equals(challengeData.song3.songId))
        {
            return challengeData.completion >= 12;
        }
        return true;
    }

    /// <summary>
    /// Fallback order when nothing set challengeData: the cached current challenge, then the cached
    /// old one, then the main user is initialized before the UI is drawn.
    /// </summary>
    private void Start()
    {
        GameSystem.currentScene = "ChallengeScene";
        if (challengeData == null)
        {
            Debug.LogError("Error: start scene challenge: challengeData == null (skip for testing)");
            challengeData = ChallengeHelper.getCachedChallengeData();
            if (challengeData == null)
            {
                challengeData = ChallengeHelper.getCachedOldChallengeData();
            }
            User.initializeMainUser();
        }
        updateUI();
        startAppearanceEffect();
    }

    /// <summary>
    /// Exactly one of the two item sets is active: the three unfinished items for a live challenge,
    /// the three finished ones otherwise.
    /// </summary>
    public void updateUI()
    {
        itemSongUnfinished1.gameObject.SetActive(challengeData.isCurrent);
        itemSongUnfinished2.gameObject.SetActive(challengeData.isCurrent);
        itemSongUnfinished3.gameObject.SetActive(challengeData.isCurrent);
        itemSongFinished1.gameObject.SetActive(!challengeData.isCurrent);
        itemSongFinished2.gameObject.SetActive(!challengeData.isCurrent);
        itemSongFinished3.gameObject.SetActive(!challengeData.isCurrent);
        if (challengeData.myRecord != null)
        {
            int myRank = getMyRank();
            // Ranks above 100 show "100+", e.g. 57 shows "57" and 130 shows "100+".
            textRank.text = ((myRank <= 100) ? myRank.ToString() : "100+");
            // -1 (no records list) also passes the <= 100 test above, so this check overwrites the
            // "-1" text with dashes.
            if (myRank == -1)
            {
                textRank.text = "--";
            }
            textTotalScores.text = (challengeData.myRecord.score1 + challengeData.myRecord.score2 + challengeData.myRecord.score3).ToString();
            int currentRank = ChallengeHelper.getCurrentRank(challengeData.challengeId);
            // The stored rank is per challenge, so the rank event is logged only when the rank
            // differs from the last stored value, not on every refresh.
            if (currentRank != myRank)
            {
                ChallengeHelper.setCurrentRank(myRank, challengeData.challengeId);
                RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("challenge_rank").addStringValue("rank", (myRank <= 100) ? myRank.ToString() : "100+"));
            }
        }
        else
        {
            textRank.text = "--";
            textTotalScores.text = "0";
        }
        if (challengeData.isCurrent)
        {
            updateUINewChallenge();
            // A stale cache starts a background fetch; on success only the live layout is redrawn,
            // and a null result leaves the current display as it is.
            if (!ChallengeHelper.isChallengeCacheValid())
            {
                ParseClient.getChallengeData(delegate (ChallengeData data)
                {
                    if (data != null)
                    {
                        challengeData = data;
                        updateUINewChallenge();
                    }
                });
            }
        }
        else
        {
            updateUIOldChallenge();
        }
    }

    /// <summary>
    /// Lays out the live challenge: rewards label and countdown, three playable items, the tier
    /// panel shown and the claim panel hidden.
    /// </summary>
    private void updateUINewChallenge()
    {
        remainingLabel.GetComponent<LeanLocalizedText>().PhraseName = "challenge_remaining_label";
        remainingValue.GetComponent<ChallengeCountDown>().startCountDown();
        itemSongUnfinished1.setSongData(new SongData(challengeData.song1), true);
        itemSongUnfinished2.setSongData(new SongData(challengeData.song2), true);
        itemSongUnfinished3.setSongData(new SongData(challengeData.song3), true);
        rewardClaimUI.gameObject.SetActive(false);
        challengeRewardUI.gameObject.SetActive(true);
        challengeRewardUI.setRewardData(challengeData.rewards);
        // Without a record there is no rank to highlight, so rewardIndex keeps its previous value
        // and no tier glows.
        if (challengeData.myRecord != null)
        {
            calculateRewardIndex();
            DOVirtual.DelayedCall(0.1f, delegate
            {
                challengeRewardUI.glowRewardItem(rewardIndex);
            });
        }
        // The PlayerPrefs flag makes the reward hint appear once per install: it shows after 0.5 s
        // and hides 2.3 s after that, about 2.8 s in total.
        if (PlayerPrefs.GetInt("challenge_reward_hint", 0) == 0)
        {
            PlayerPrefs.SetInt("challenge_reward_hint", 1);
            DOVirtual.DelayedCall(0.5f, challengeRewardUI.animShow).OnComplete(delegate
            {
                DOVirtual.DelayedCall(2.3f, challengeRewardUI.animHide);
            });
        }
    }

    /// <summary>
    /// Finished layout: the end time replaces the countdown text, and the claim panel gets a reward
    /// index even when the user has no record.
    /// </summary>
    private void updateUIOldChallenge()
    {
        remainingLabel.GetComponent<LeanLocalizedText>().PhraseName = "challenge_finished_at";
        remainingValue.GetComponent<ChallengeCountDown>().stopCountDown();
        remainingValue.text = challengeData.endTimeString;
        itemSongFinished1.setSongData(new SongData(challengeData.song1), isNewChallenge: false);
        itemSongFinished2.setSongData(new SongData(challengeData.song2), isNewChallenge: false);
        itemSongFinished3.setSongData(new SongData(challengeData.song3), isNewChallenge: false);
        rewardClaimUI.gameObject.SetActive(true);
        challengeRewardUI.gameObject.SetActive(false);
        calculateRewardIndex();
        rewardClaimUI.setRewardData(rewardIndex, challengeData.rewards);
    }

    /// <summary>
    /// Starts from the last tier, then scans from the last tier toward the first and takes the
    /// first one whose range is at or below the rank. For example, with ranges 1, 4, 11 and rank 6:
    /// index 2 fails (6 &lt; 11), index 1 matches (6 &gt;= 4), so rewardIndex is 1. A rank of -1
    /// matches nothing and keeps the last tier.
    /// </summary>
    private void calculateRewardIndex()
    {
        rewardIndex = challengeData.rewards.Count - 1;
        int myRank = getMyRank();
        for (int i = challengeData.rewards.Count - 1; i >= 0; i--)
        {
            if (myRank >= challengeData.rewards[i].range)
            {
                rewardIndex = i;
                break;
            }
        }
        print("rewardIndex = " + rewardIndex);
    }

    /// <summary>
    /// Returns -1 when there is no records list. Otherwise the rank starts at one past the list
    /// end, or at -1 if defaultRank is -1, and becomes the 1-based position of the entry whose user
    /// objectId equals the main user's id; if the id appears twice, the later entry wins. For
    /// example, with 20 records the user at index 4 gets 5, and an absent user gets 21.
    /// </summary>
    private int getMyRank(int defaultRank = 1)
    {
        if (challengeData.records == null)
        {
            return -1;
        }
        int rank = (defaultRank == -1) ? (-1) : (challengeData.records.Count + 1);
        for (int i = 0; i < challengeData.records.Count; i++)
        {
            if (challengeData.records[i].user.objectId.Equals(User.main.id))
            {
                rank = i + 1;
            }
        }
        print("rank = " + rank);
        return rank;
    }

    public void onClickButtonClaim()
    {
        print("clickButtonClaim");
        RubyAnalytics.logEventCount("claim_challenge_reward");
        // The reward is read before the request because the callback replaces challengeData with
        // the next challenge, whose rewards list can differ.
        ChallengeReward reward = challengeData.rewards[rewardIndex];
        GameSystem.showIndicator(isShow: true);
        ParseClient.setClaimedToRecord(challengeData.challengeId, delegate (ChallengeData newChallengeData)
        {
            GameSystem.showIndicator(isShow: false);
            if (newChallengeData != null)
            {
                // The server reports this reward as already claimed, so only an error shows and no
                // diamonds are granted; in both branches the old data is marked claimed and cached
                // before the new data is swapped in.
                if (newChallengeData.isClaimedOldRecord)
                {
                    DialogUtil.showDialogConfirm("Error", "You've already claimed this reward", "OK");
                }
                else
                {
                    // StartCoroutine runs the coroutine up to its first yield right away, so the
                    // diamond amount and claimedIndex come from the old rewardIndex before
                    // updateUI below recomputes it.
                    StartCoroutine(showDialogDiamondRewarded(reward));
                }
                challengeData.isClaimed = true;
                ChallengeHelper.cacheOldChallengeData(challengeData);
                challengeData = newChallengeData;
                updateUI();
                challengeRewardUI.GetComponent<StartupBaseAnim>().show();
            }
            else
            {
                // A null result means the request failed: the data and the claim state stay
                // unchanged and a localized network error is shown.
                DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("network_error_msg"), LeanLocalization.GetTranslationText("ok"));
            }
        });
    }

    /// <summary>
    /// Tiers 0 to 2 draw a random multiple of ten (Random.Range excludes its upper bound): 350 to
    /// 500, 200 to 300 and 100 to 150. Any other tier pays reward.diamond under a localized
    /// formatted title. Diamonds are credited before the dialog scene loads, and closing the dialog
    /// opens the spinner only for the first three tiers.
    /// </summary>
    private IEnumerator showDialogDiamondRewarded(ChallengeReward reward)
    {
        // Read before the claim's updateUI recomputes rewardIndex for the new challenge.
        int claimedIndex = rewardIndex;
        int numDiamonds = 0;
        string title = string.Empty;
        if (rewardIndex == 0)
        {
            numDiamonds = UnityEngine.Random.Range(35, 51) * 10;
            title = "Platinum Box";
        }
        else if (rewardIndex == 1)
        {
            numDiamonds = UnityEngine.Random.Range(20, 31) * 10;
            title = "Golden Box";
        }
        else if (rewardIndex == 2)
        {
            numDiamonds = UnityEngine.Random.Range(10, 16) * 10;
            title = "Silver Box";
        }
        else
        {
            numDiamonds = reward.diamond;
            title = LeanLocalization.GetTranslationText("you_got_reward", "You got {0} diamonds as reward");
            title = string.Format(title, reward.diamond);
        }
        Diamond.updateUserDiamond(numDiamonds);
        DiamondUIDirector.updateAllObjects();
        yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded2", LoadSceneMode.Additive);
        DialogDiamondRewarded2 diamondRewardedDialog = FindObjectOfType<DialogDiamondRewarded2>();
        diamondRewardedDialog.setDiamondAmount(numDiamonds);
        diamondRewardedDialog.setTitle(title);
        diamondRewardedDialog.onClosed = delegate
        {
            if (claimedIndex < 3)
            {
                StartCoroutine(showDialogGiftboxRewarded(reward, claimedIndex));
            }
        };
    }

    private IEnumerator showDialogGiftboxRewarded(ChallengeReward reward, int index)
    {
        // The spinner is found only after the additive load has finished, then receives the
        // claimed tier index.
        yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/RewardSpinner", LoadSceneMode.Additive);
        FindObjectOfType<DialogSpinner>().setData(index);
    }

    /// <summary>
    /// After the fade-out, if a Songbook is still loaded under this additive scene, it is re-shown
    /// and this scene is unloaded; otherwise the Songbook scene is loaded in place of everything.
    /// </summary>
    public void onClickButtonBack()
    {
        SongPreviewer.instance.stop();
        SoundManager.playSoundOnClick();
        startDisappearanceEffect(delegate
        {
            Songbook songbook = FindObjectOfType<Songbook>();
            if (songbook != null)
            {
                songbook.startAppearanceEffect();
                SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/ChallengeScene");
            }
            else
            {
                SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/Songbook");
            }
        });
    }

    public void onClickButtonLeaderboard()
    {
        RubyAnalytics.logEventCount("view_challenge_leaderboard");
        SongPreviewer.instance.stop();
        SoundManager.playSoundOnClick();
        startDisappearanceEffect(delegate
        {
            StartCoroutine(loadLeaderboardScene());
        });
    }

    /// <summary>
    /// Static so it can run after the fade, passing the leaderboard the records held at the time
    /// the load completes.
    /// </summary>
    private static IEnumerator loadLeaderboardScene()
    {
        yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/ChallengeLeaderboard", LoadSceneMode.Additive);
        FindObjectOfType<ChallengeLeaderboardScene>().setRecordData(challengeData.records);
    }

    public void onClickButtonBuyMoreDiamond()
    {
        // Skips the load when a store dialog is already open, so taps do not stack store scenes.
        if (FindObjectOfType<DialogDiamondStoreScript>() == null)
        {
            RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Challenge", "item", "diamond");
            SoundManager.playSoundOnClick();
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
        }
    }

    public void showGiftboxDetails(int index)
    {
        print("show details: " + index);
        SoundManager.playSoundOnClick();
        // index is zero-based while the event name is one-based, e.g. index 0 logs
        // "view_challenge_giftbox_1".
        RubyAnalytics.logEventCount("view_challenge_giftbox_" + (index + 1));
        startDisappearanceEffect(delegate
        {
            StartCoroutine(loadGiftBoxDetailScene(index));
        });
    }

    private static IEnumerator loadGiftBoxDetailScene(int index)
    {
        yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/GiftBoxDetailScene", LoadSceneMode.Additive);
        FindObjectOfType<GiftBoxDetailScene>().setData(index);
    }

    internal void startAppearanceEffect()
    {
        print("show challenge scene: challenge record count = " + ((challengeData.records != null) ? challengeData.records.Count.ToString() : "null"));
        startupAnimController.doAppear();
    }

    internal void startDisappearanceEffect(TweenCallback onComplete)
    {
        startupAnimController.doDisappear(onComplete);
    }

    /// <summary>
    /// Every subscription here is undone in OnDisable, so a disabled scene receives no login,
    /// back-press or challenge events.
    /// </summary>
    private void OnEnable()
    {
        AuthListener.onLoggedIn += onLoggedIn;
        BackPressHandler.addListener(this);
        EventRegister.StartEventListener<ChallengeEndingEvent>(this);
        EventRegister.StartEventListener<GameEvent>(this);
    }

    private void OnDisable()
    {
        AuthListener.onLoggedIn -= onLoggedIn;
        BackPressHandler.removeListener(this);
        EventRegister.StopEventListener<ChallengeEndingEvent>(this);
        EventRegister.StopEventListener<GameEvent>(this);
    }

    /// <summary>
    /// After login the challenge is fetched again under a busy indicator; a null result changes
    /// nothing.
    /// </summary>
    private void onLoggedIn()
    {
        GameSystem.showIndicator(isShow: true, "Getting data...");
        ParseClient.getChallengeDataOldBeforeNew(delegate (ChallengeData data)
        {
            GameSystem.showIndicator(isShow: false);
            if (data != null)
            {
                // Kept before the swap so a current challenge keeps the leaderboard records
                // already on screen; for a finished challenge the fetched records are used.
                List<ChallengeRecord> records = challengeData.records;
                challengeData = data;
                if (data.isCurrent)
                {
                    challengeData.records = records;
                    updateUI();
                    // Resumes a play tap made while signed out, but only when the user has no
                    // record in this challenge yet; the callback is cleared so it runs once.
                    if (challengeData.myRecord == null && callbackOnLoggedIn != null)
                    {
                        callbackOnLoggedIn();
                        callbackOnLoggedIn = null;
                    }
                }
                else
                {
                    updateUI();
                }
            }
        });
    }

    public bool onBackPress()
    {
        // The hardware back key takes the same path as the back button, and true is returned
        // unconditionally.
        onClickButtonBack();
        return true;
    }

    public void OnEvent(ChallengeEndingEvent newEvent)
    {
        print("onevent: challenge ending event: " + newEvent.eventType);
        // Remain5 only changes the label. Remain2 stops new plays. Ended refetches the data so
        // the screen switches to the finished layout.
        if (newEvent.eventType == ChallengeEndingEventType.Remain5)
        {
            remainingLabel.GetComponent<LeanLocalizedText>().PhraseName = "challenge_ended_soon";
        }
        else if (newEvent.eventType == ChallengeEndingEventType.Remain2)
        {
            // Each item hides only the button its buttonState marks as shown, so locked rows stay
            // as they were.
            itemSongUnfinished1.disableButtons();
            itemSongUnfinished2.disableButtons();
            itemSongUnfinished3.disableButtons();
        }
        else if (newEvent.eventType == ChallengeEndingEventType.Ended)
        {
            GameSystem.showIndicator(isShow: true);
            ParseClient.getChallengeDataOldBeforeNew(delegate (ChallengeData data)
            {
                GameSystem.showIndicator(isShow: false);
                if (data != null)
                {
                    challengeData = data;
                    updateUI();
                }
            });
        }
    }
    
    public void OnEvent(GameEvent newEvent) {
        // Only this exact event name triggers a redraw; other GameEvent names are ignored.
        if (newEvent.EventName.Equals("ChallengeLeaderboardUpdated")) {
            updateUI();
        }
    }

}
