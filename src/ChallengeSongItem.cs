/*
 * Renders one challenge song row. setSongData stores the song and mode, then updateUI shows the
 * score from ChallengeScene's static data. For a live challenge, updateUI also picks which single
 * button to show (play, watch-ads replay or diamond replay) and records that choice in
 * buttonState. disableButtons and enableButtons read buttonState to hide and restore just that
 * button. Every replay path ends in onClickButtonPlay, which requires sign-in, loads the song,
 * switches to challenge mode, counts the play and fades into the gameplay scene.
 */
using Evvezo.Utils;
using DG.Tweening;
using Lean.Localization;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class ChallengeSongItem : SongHolderGeneral
{

    public Text title;

    public Text textScore;

    public Text textDescription;

    public GameObject buttonPlay;

    public GameObject buttonReplay;

    public GameObject buttonWatchAds;

    public Text textDiamondPrice;

    public Text textProgress;

    private bool isNewChallenge;

    private int diamondPrice;

    /// <summary>
    /// Holds "none", "play", "ads" or "replay"; only updateUI writes it, and disableButtons and
    /// enableButtons branch on it.
    /// </summary>
    private string buttonState = "none";

    internal void setSongData(SongData songData, bool isNewChallenge)
    {
        this.songData = songData;
        this.isNewChallenge = isNewChallenge;
        title.text = songData.title;
        updateUI();
    }

    /// <summary>
    /// A score of 0 shows "--". For a finished challenge only the score is refreshed and the
    /// buttons are not touched.
    /// </summary>
    public void updateUI()
    {
        print("challenge song item: updateUI: songId = " + songData.songId);
        int songScore = ChallengeScene.getSongScore(songData.songId);
        textScore.text = ((songScore == 0) ? "--" : songScore.ToString());
        if (isNewChallenge)
        {
            bool isPrevSongPlayed = ChallengeScene.isPlayedPrevSong(songData.songId);
            print("isPlayedPrevSong = " + isPrevSongPlayed);
            textDescription.gameObject.SetActive(!isPrevSongPlayed);
            textScore.gameObject.SetActive(isPrevSongPlayed);
            textProgress.gameObject.SetActive(isPrevSongPlayed);
            if (isPrevSongPlayed)
            {
                textProgress.text = ChallengeHelper.getSongCompletion(ChallengeScene.challengeData.challengeId, songData.songId) + "%";
            }
            // A locked song shows its description instead of score and progress, with every button
            // hidden.
            if (!isPrevSongPlayed)
            {
                buttonPlay.SetActive(false);
                buttonReplay.SetActive(false);
                buttonWatchAds.SetActive(false);
                buttonState = "none";
            }
            else if (ChallengeHelper.canPlayNow(ChallengeScene.challengeData.challengeId, songData.songId))
            {
                buttonPlay.SetActive(true);
                buttonReplay.SetActive(false);
                buttonWatchAds.SetActive(false);
                buttonState = "play";
            }
            else if (ChallengeHelper.canReplayByAds(ChallengeScene.challengeData.challengeId, songData.songId))
            {
                buttonPlay.SetActive(false);
                buttonReplay.SetActive(false);
                buttonWatchAds.SetActive(true);
                buttonState = "ads";
            }
            else
            {
                buttonPlay.SetActive(false);
                buttonReplay.SetActive(true);
                buttonWatchAds.SetActive(false);
                buttonState = "replay";
                // The price is fetched only in the replay state and kept for
                // onClickButtonReplayByDiamond.
                diamondPrice = ChallengeHelper.getDiamondPriceToPlay(ChallengeScene.challengeData.challengeId, songData.songId);
                textDiamondPrice.text = "-" + diamondPrice;
            }
            long remainingTimeSeconds = ChallengeHelper.getRemainingTimeSeconds();
            // Under 120 seconds left, the shown button is hidden, the same call ChallengeScene
            // makes on Remain2, so a row redrawn late also stays locked.
            if (remainingTimeSeconds < 120)
            {
                disableButtons();
            }
        }
    }

    public void onClickButtonWatchAds()
    {
        SoundManager.playSoundOnClick();
        // In the editor the ad is skipped; otherwise play starts only inside the rewarded-video
        // callback.
        if (Device.isEditor())
        {
            onClickButtonPlay();
        }
        else if (AdsManager.checkRewardVideoIncludeErrorDialog())
        {
            FindObjectOfType<AdsManager>().ShowRewardedVideo("song", delegate (TypeReward t)
            {
                RubyAnalytics.logEventCount("challenge_song_watch_ads");
                onClickButtonPlay();
            });
        }
    }

    public void onClickButtonReplayByDiamond() {
        RubyAnalytics.logEventCount("challenge_song_diamond_click");
        // With enough diamonds, a copy of the diamond icon is made in the anim layer at its world
        // position and flies to the replay button in 0.3 s. It is then destroyed, play starts, and
        // only then is the price deducted.
        if (User.main.diamonds >= diamondPrice) {
            Transform diamondAnimLayer = FindObjectOfType<ChallengeScene>().diamondAnimLayer;
            diamondAnimLayer.gameObject.SetActive(true);
            Transform diamondIcon = FindObjectOfType<DiamondUIDirector>().transform.Find("Icon");
            Transform flyingDiamond = Instantiate(diamondIcon, diamondAnimLayer, true);
            RubyAnalytics.logEventCount("challenge_song_diamond_pay");
            flyingDiamond.DOMove(buttonReplay.transform.position, 0.3f).OnComplete(delegate {
                diamondAnimLayer.gameObject.SetActive(false);
                Destroy(flyingDiamond.gameObject);
                onClickButtonPlay();
                Diamond.updateUserDiamond(-diamondPrice);
            });
        }
        else {
            // Not enough diamonds: the second button ("yes") opens the diamond store.
            DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("not_enough_diamond"), LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes")).setOnButton2Click(delegate {
                openDiamondStore();
            });
        }
    }

    public void openDiamondStore()
    {
        RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Challenge", "item", "diamond");
        SoundManager.playSoundOnClick();
        SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
    }

    public override void onClickButtonPlay()
    {
        // Signed out: the login dialog loads additively and this method is stored as
        // ChallengeScene's callback, so onLoggedIn can rerun it.
        if (User.isSignedIn())
        {
            RubyAnalytics.logEventActionValue("all_song_play_count", "song_title", songData.title, null, 1);
            GameManager.songData = songData;
            SongPreviewer.instance.stop();
            SoundManager.playSoundOnClick();
            // Looked up before the song loads; if no ChallengeScene exists, the game mode is still
            // set but the play count and the fade into gameplay are skipped.
            ChallengeScene challengeScene = FindObjectOfType<ChallengeScene>();
            // Buttons are hidden for 0.2 s to block repeated taps, then restored from buttonState.
            disableButtons();
            DOVirtual.DelayedCall(0.2f, enableButtons);
            SongHelper.loadSong(songData, delegate
            {
                GameManager.setGameMode(GameMode.CHALLENGE);
                if (challengeScene != null)
                {
                    challengeScene.startDisappearanceEffect(loadGameplayScene);
                    ChallengeHelper.increasePlayCount(ChallengeScene.challengeData.challengeId, songData.songId);
                }
                // Defaults to song 1 and switches by matching the id against song2 and song3.
                string eventShortName = "play_challenge_song_1";
                if (songData.songId.Equals(ChallengeScene.challengeData.song2.songId))
                {
                    eventShortName = "play_challenge_song_2";
                }
                else if (songData.songId.Equals(ChallengeScene.challengeData.song3.songId))
                {
                    eventShortName = "play_challenge_song_3";
                }
                RubyAnalytics.logEventCount(eventShortName);
            });
        }
        else
        {
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogLogin", LoadSceneMode.Additive);
            FindObjectOfType<ChallengeScene>().callbackOnLoggedIn = onClickButtonPlay;
        }
    }

    public void disableButtons()
    {
        // "none" hides all three buttons; every other state hides only its own button.
        if (buttonState.Equals("none"))
        {
            buttonPlay.SetActive(false);
            buttonReplay.SetActive(false);
            buttonWatchAds.SetActive(false);
        }
        else if (buttonState.Equals("play"))
        {
            buttonPlay.SetActive(false);
        }
        else if (buttonState.Equals("replay"))
        {
            buttonReplay.SetActive(false);
        }
        else if (buttonState.Equals("ads"))
        {
            buttonWatchAds.SetActive(false);
        }
    }

    private void enableButtons()
    {
        if (buttonState.Equals("none"))
        {
            buttonPlay.SetActive(false);
            buttonReplay.SetActive(false);
            buttonWatchAds.SetActive(false);
        }
        else if (buttonState.Equals("play"))
        {
            buttonPlay.SetActive(true);
        }
        else if (buttonState.Equals("replay"))
        {
            buttonReplay.SetActive(true);
        }
        else if (buttonState.Equals("ads"))
        {
            buttonWatchAds.SetActive(true);
        }
    }

    private void loadGameplayScene()
    {
        // THEME_1 picks TwistTheme1 and any other theme picks TwistTheme2, loaded as a single
        // scene that replaces the challenge screen.
        string sceneName = (GameSystem.currentTheme == Theme.THEME_1) ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
        SceneManager.LoadSceneAsync(sceneName);
    }

}
