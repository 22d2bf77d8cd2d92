using System.Linq;
using Evvezo.Utils;
using Facebook.Unity;
using Firebase.Analytics;
using Lean.Localization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's own code reaching the SDK stand-ins.</summary>
    public class SdkTests : EngineTest
    {
        [Fact]
        public void FacebookLogInSucceedsWithTheConfiguredAccountAndNotWithNone()
        {
            FB.Init(null);
            bool? result = null;
            FacebookHelper.login(ok => result = ok);
            Assert.False(result);
            Assert.False(FacebookHelper.isLoggedIn());

            FacebookStandIn.Account = "4242|Ann Lee|ann@example.com";
            FacebookHelper.login(ok => result = ok);
            Assert.True(result);
            Assert.True(FacebookHelper.isLoggedIn());
            FacebookUser user = null;
            FacebookHelper.fetchFBProfile(u => user = u);
            Assert.Equal("4242", user.id);
            Assert.Equal("ann@example.com", user.email);
        }

        [Fact]
        public void AShownRewardedVideoPaysItsPlacementOnceThroughTheAdsManagerEvents()
        {
            var ads = Kit.obj("AdsManager").AddComponent<QuaroNor.AdsManager>();
            ads.requestInterstitial();
            Assert.True(Kit.until(() => QuaroNor.AdsManager.isRewardedVideoAvailable(), 10));
            TypeReward? paid = null;
            int payments = 0;
            ads.ShowRewardedVideo("revive", t => { paid = t; payments++; });
            Assert.Null(paid);
            StandIn.RunFrames(10);
            Assert.Equal(TypeReward.REVIVE, paid);
            Assert.Equal(1, payments);
            Assert.Equal(1, UserProperties.totalRewardAdViews);
            Assert.Contains("rewarded_video", IronSourceStandIn.shownAds.Last());
        }

        [Fact]
        public void AnalyticsEventsAndUserPropertiesReachTheStandInsOnceInitialised()
        {
            RubyAnalytics.logEventCount("too_early");
            RubyAnalytics.init();
            RubyAnalytics.logEventActionLabel("song start", "song_title", "Sunrise Steps", "location", "Songbook");
            RubyAnalytics.setUserProperty("lvl", "3");

            Assert.DoesNotContain(FirebaseAnalytics.loggedEvents, e => e.name == "too_early");
            var custom = Analytics.events.Last();
            Assert.Equal("song_start", custom.Key);
            Assert.Equal("Sunrise Steps", custom.Value["song_title"]);
            Assert.Equal("3", FirebaseAnalytics.userProperties["lvl"]);
        }

        [Fact]
        public void LocalizedMappingTextFillsItsValuesAndFollowsALanguageSwitch()
        {
            var text = Kit.obj("Description", null, typeof(Text)).GetComponent<Text>();
            text.fontSize = 30;
            var mapping = text.gameObject.AddComponent<LocalizedMappingText>();
            mapping.deltaSize = -4;
            mapping.updatePhraseName("user_diamond_to_continue");
            mapping.updateValues(new[] { "40" });
            Assert.Contains("40", text.text);
            Assert.Equal(string.Format(LeanLocalization.GetTranslationText("user_diamond_to_continue"), "40"), text.text);

            LeanLocalization.CurrentLanguage = "RU";
            Assert.Equal(26, text.fontSize);
            Assert.Equal("RU", PlayerPrefs.GetString("LeanLocalization.CurrentLanguage"));
        }
    }
}
