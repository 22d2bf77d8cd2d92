using System;
using System.Collections;
using Evvezo.Utils;
using Lean.Localization;
using QuaroNor.UI;
using UnityEngine;

namespace QuaroNor
{
    /// <summary>
    /// The game's side of ads, created at start as the object "AdsManager": rewarded videos for
    /// a placement, and interstitials between rounds.
    /// </summary>
    public class AdsManager : MonoBehaviour
    {
        /// <summary>
        /// Seconds at least between two interstitials.
        /// </summary>
        public const float INTERSTITIAL_INTERVAL = 60f;
        private const string PREFS_INTERSTITIAL_COUNTER = "interstitial_counter";

        private static void Log(object message)
        {
            Utils.Log("AdsManager", message);
        }

        public static bool isRewardedVideoAvailable()
        {
            return IronSource.Agent.isRewardedVideoAvailable();
        }

        /// <summary>
        /// False, after telling the player, when no video can be shown.
        /// </summary>
        public static bool checkRewardVideoIncludeErrorDialog()
        {
            if (isRewardedVideoAvailable())
            {
                return true;
            }
            DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"),
                LeanLocalization.GetTranslationText("watch_video_ads_err"),
                LeanLocalization.GetTranslationText("ok"));
            return false;
        }

        /// <summary>
        /// Placements: song, revive, diamond, ball. onRewarded runs when the video has paid.
        /// </summary>
        public void ShowRewardedVideo(string placement, Action<TypeReward> onRewarded)
        {
            Log("ShowRewardedVideo: " + placement);
            TypeReward type = (TypeReward)Enum.Parse(typeof(TypeReward), placement, true);
            SingletonMono<AdsService>.Instance.showRewardedVideo(type, onRewarded);
        }

        public void requestInterstitial()
        {
            SingletonMono<AdsService>.Instance.requestInterstitial();
        }

        public bool checkAllConditionsForIntersitial()
        {
            return !IAPManager.isUnlockAds()
                && IronSource.Agent.isInterstitialReady()
                && Time.realtimeSinceStartup - SingletonMono<AdsService>.Instance.lastInterstitialTime >= INTERSTITIAL_INTERVAL;
        }

        public IEnumerator showInterstitial(float delay, Action onClosed)
        {
            yield return new WaitForSeconds(delay);
            SingletonMono<AdsService>.Instance.showInterstitial(onClosed);
        }

        public void increCounterInterstitial()
        {
            PlayerPrefs.SetInt(PREFS_INTERSTITIAL_COUNTER, PlayerPrefs.GetInt(PREFS_INTERSTITIAL_COUNTER, 0) + 1);
            PlayerPrefs.Save();
        }
    }
}
