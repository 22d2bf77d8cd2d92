/*
 * Checks that RubyAnalytics events and user properties reach Firebase and Unity Analytics only
 * once init has run: an event sent before init is absent afterwards.
 */
using System.Linq;
using Firebase.Analytics;
using UnityEngine.Analytics;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's own code reaching the SDK stand-ins.</summary>
    public class SdkTests : EngineTest
    {
        [Fact]
        public void AnalyticsEventsAndUserPropertiesReachTheStandInsOnceInitialised()
        {
            RubyAnalytics.logEventCount("too_early");
            RubyAnalytics.init();
            RubyAnalytics.logEventActionLabel("song start", "song_title", "Sunrise Steps", "location", "Songbook");
            RubyAnalytics.setUserProperty("lvl", "3");

            Assert.DoesNotContain(FirebaseAnalytics.loggedEvents, e => e.name == "too_early");
            var custom = Analytics.events.Last();
            // The event name "song start" arrives as "song_start", with the space replaced.
            Assert.Equal("song_start", custom.Key);
            Assert.Equal("Sunrise Steps", custom.Value["song_title"]);
            Assert.Equal("3", FirebaseAnalytics.userProperties["lvl"]);
        }
    }
}
