using System;
using System.Collections.Generic;
using QuaroNor;
using UnityEngine;

namespace Evvezo.Utils
{
    /// <summary>
    /// Runs the ad network (IronSourceAdsManager on the same object) and keeps what is waiting
    /// on it: the reward of the rewarded video being shown, the end of the interstitial being
    /// shown, and the banner.
    /// </summary>
    public class AdsService : SingletonMono<AdsService>
    {
        public const string IRONSOURCE_ANDROID_KEY = "ironsource-android-app-key";
        public const string IRONSOURCE_IOS_KEY = "ironsource-ios-app-key";

        public bool isCanShowLog;
        public float lastInterstitialTime = float.MinValue;

        private IronSourceAdsManager ironSource;
        private Action<TypeReward> pendingReward;
        private TypeReward pendingRewardType;
        private Action pendingInterstitial;

        private static void Log(object message)
        {
            QuaroNor.Utils.Log("AdsService", message);
        }

        void Awake()
        {
            isCanShowLog = Constant.DEBUG_MODE;
            ironSource = gameObject.AddComponent<IronSourceAdsManager>();
            ironSource.ironSourceAndroidKey = IRONSOURCE_ANDROID_KEY;
            ironSource.ironSourceIOSKey = IRONSOURCE_IOS_KEY;
            ironSource.Initialize();
        }

        public void requestInterstitial()
        {
            ironSource.LoadInterstitial(true);
        }

        public void showInterstitial(Action onClosed)
        {
            pendingInterstitial = onClosed;
            ironSource.ShowInterstitial();
        }

        public void showRewardedVideo(TypeReward type, Action<TypeReward> onRewarded)
        {
            pendingRewardType = type;
            pendingReward = onRewarded;
            ironSource.ShowRewardedVideo();
        }

        public void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            FirebaseEventBuilder builder = new FirebaseEventBuilder(eventName);
            foreach (var parameter in parameters)
            {
                builder.addStringValue(parameter.Key, parameter.Value);
            }
            RubyAnalytics.logFirebaseEvent(builder);
        }

        /// <summary>
        /// An interstitial is being shown: the time between interstitials counts from now.
        /// </summary>
        public void ResetRoutineAds()
        {
            lastInterstitialTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// The interstitial has had its turn: whoever waits on it goes on.
        /// </summary>
        public void ResetDefaultInterstitialAds()
        {
            finishInterstitial();
        }

        public void AdsInterstitialQueueError()
        {
            Log("interstitial not shown");
            finishInterstitial();
        }

        private void finishInterstitial()
        {
            Action onClosed = pendingInterstitial;
            pendingInterstitial = null;
            if (onClosed != null)
            {
                onClosed();
            }
        }

        public void ResetQueueVideoReward()
        {
        }

        public void AdsVideoRewardQueueError()
        {
            Log("rewarded video not shown");
            pendingReward = null;
        }

        public void LogIncFullAds()
        {
            UserProperties.totalInterstitialViews++;
        }

        public void LogIncVideoAds()
        {
            UserProperties.totalRewardAdViews++;
        }

        /// <summary>
        /// The reward goes out once, when the video pays; a video closed before paying gives none.
        /// </summary>
        public void OnFinishRewardVideo(RewardVideoResult result)
        {
            Action<TypeReward> onRewarded = pendingReward;
            pendingReward = null;
            if (result == RewardVideoResult.FINISH_REWARD_ADS && onRewarded != null)
            {
                onRewarded(pendingRewardType);
            }
        }

        /// <summary>
        /// No banner once ads are bought off. True when a loaded banner is shown now.
        /// </summary>
        public bool displayOrLoadBanner()
        {
            if (IAPManager.isUnlockAds())
            {
                return false;
            }
            return ironSource.displayOrLoadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);
        }

        public void destroyBanner()
        {
            ironSource.destroyBanner();
        }

        public void hideBanner()
        {
            ironSource.hideBanner();
        }
    }
}
