/*
 * Keeps lifetime tracking counters in PlayerPrefs, each exposed as a static property. Each setter
 * saves at once and reports the value as an analytics user property, through logAppFlyerEvent, or
 * both. Most ad counters also log a milestone event named for the count, or a fixed "_N" name
 * beyond a cap. Separately, it stores the distinct song ids ever played, as JSON in PlayerPrefs,
 * and counts them.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using QuaroNor;

//*****UserProterties class is using for tracking user's data*******//
//***...all data in this class using only for tracking data...******//
public class UserProperties : MonoBehaviour
{
    /// <summary>
    /// Loaded lazily from PlayerPrefs on the first checkTotalSongPlayed call, then kept in memory.
    /// </summary>
    private static ListPlayedSongs listPlayedSongs;

    internal static float playedTime
    {
        get { return PlayerPrefs.GetFloat("played_time", 0); }
        set { 
            PlayerPrefs.SetFloat("played_time", value);
            PlayerPrefs.Save();

            // Within one second of GameSystem.resumeTime the total-time property is not reported,
            // though the value is still saved.
            if ((Time.realtimeSinceStartup - GameSystem.resumeTime) > 1)
            {
                RubyAnalytics.setUserProperty("TotalTime", playedTime.ToString());
            }
        }
    }

    internal static int totalInterstitialViews
    {
        get { return PlayerPrefs.GetInt("interstitial_views", 0); }
        set
        {
            PlayerPrefs.SetInt("interstitial_views", value);
            PlayerPrefs.Save();
            // Reports the stored value read back from PlayerPrefs.
            RubyAnalytics.setUserProperty("FAd", totalInterstitialViews.ToString());

            // Here the generic event comes before the milestone; the other ad counters log it
            // after.
            RubyAnalytics.logAppFlyerEvent("interstitial_ad");
            // The default name ends in "_1"; 5, 10 and 15 get their own number; anything above 15
            // gets "_N". E.g. 3 gives interstitial_ad_1, 10 gives interstitial_ad_10 and 20 gives
            // interstitial_ad_N.
            string content = "interstitial_ad_1";
            if (value >= 5 && (value % 5) == 0)
            {
                content = "interstitial_ad_" + value;
            }
            if (value > 15)
            {
                content = "interstitial_ad_N";
            }
            RubyAnalytics.logAppFlyerEvent(content);
        }
    }

    internal static int totalRewardAdViews
    {
        get { return PlayerPrefs.GetInt("reward_ad_views", 0); }
        set
        {
            PlayerPrefs.SetInt("reward_ad_views", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("RAd", totalRewardAdViews.ToString());

            // Same milestone rule as interstitial views, with video_ad names.
            string content = "video_ad_1";
            if (value >= 5 && (value % 5) == 0)
            {
                content = "video_ad_" + value;
            }
            if (value > 15)
            {
                content = "video_ad_N";
            }
            RubyAnalytics.logAppFlyerEvent(content);

            RubyAnalytics.logAppFlyerEvent("video_ad");
        }
    }

    internal static float totalMoneySpend
    {
        get { return PlayerPrefs.GetFloat("total_money_spend", 0); }
        set
        {
            PlayerPrefs.SetFloat("total_money_spend", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("IAPLTV", totalMoneySpend.ToString());
        }
    }

    internal static int totalGameLaunch {
        // The key is spelled "total_game_lauch"; changing it would lose stored launch counts.
        get { return PlayerPrefs.GetInt("total_game_lauch", 0); }
        set {
            PlayerPrefs.SetInt("total_game_lauch", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("Session", totalGameLaunch.ToString());
        }
    }

    internal static int totalSongStart {
        get { return PlayerPrefs.GetInt("total_song_start", 0); }
        set {
            PlayerPrefs.SetInt("total_song_start", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("Songstart", totalSongStart.ToString());
        }
    }

    internal static int totalSongFinish {
        get { return PlayerPrefs.GetInt("total_song_finish", 0); }
        set {
            PlayerPrefs.SetInt("total_song_finish", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("Songend", totalSongFinish.ToString());
        }
    }

    internal static int totalSongBuy
    {
        get { return PlayerPrefs.GetInt("total_song_buy", 0); }
        set
        {
            PlayerPrefs.SetInt("total_song_buy", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("SongBuy", totalSongBuy.ToString());
        }
    }

    internal static int totalBannerShow
    {
        get { return PlayerPrefs.GetInt("total_banner_view", 0); }
        set
        {
            PlayerPrefs.SetInt("total_banner_view", value);
            PlayerPrefs.Save();

            // Banner views log events only; no user property is set.
            string content = "banner_ad_1";
            if (value >= 5 && (value % 5) == 0)
            {
                content = "banner_ad_" + value;
            }
            if (value > 15)
            {
                content = "banner_ad_N";
            }
            RubyAnalytics.logAppFlyerEvent(content);
            RubyAnalytics.logAppFlyerEvent("banner_ad");
        }
    }

    internal static int totalVideoClick
    {
        get { return PlayerPrefs.GetInt("total_video_click", 0); }
        set
        {
            PlayerPrefs.SetInt("total_video_click", value);
            PlayerPrefs.Save();

            string content = "video_ad_click_1";
            if (value >= 5 && (value % 5) == 0)
            {
                content = "video_ad_click_" + value;
            }
            // Video clicks switch to the N name above 10, so only 5 and 10 get numbered names.
            if (value > 10)
            {
                content = "video_ad_click_N";
            }
            RubyAnalytics.logAppFlyerEvent(content);

            RubyAnalytics.logAppFlyerEvent("video_ad_click");
        }
    }

    internal static int totalInterstitialClick {
        get { return PlayerPrefs.GetInt("total_interstitial_click", 0); }
        set {
            PlayerPrefs.SetInt("total_interstitial_click", value);
            PlayerPrefs.Save();

            string content = "interstitial_ad_click_1";
            if (value >= 5 && (value % 5) == 0)
            {
                content = "interstitial_ad_click_" + value;
            }
            if (value > 15) {
                content = "interstitial_ad_click_N";
            }
            RubyAnalytics.logAppFlyerEvent(content);

            RubyAnalytics.logAppFlyerEvent("interstitial_ad_click");
        }
    }

    internal static int totalBannerClick {
        get { return PlayerPrefs.GetInt("total_banner_click", 0); }
        set {
            PlayerPrefs.SetInt("total_banner_click", value);
            PlayerPrefs.Save();

            string content = "banner_ad_click_1";
            if (value >= 5 && (value % 5) == 0) {
                content = "banner_ad_click_" + value;
            }
            // Banner clicks switch above 5, so 5 is the only numbered milestone; 10 gives
            // banner_ad_click_N.
            if (value > 5) {
                content = "banner_ad_click_N";
            }
            RubyAnalytics.logAppFlyerEvent(content);

            RubyAnalytics.logAppFlyerEvent("banner_ad_click");
        }
    }

    public static int checkTotalSongPlayed(string songId)
    {
        // A missing or unreadable JSON value leaves an empty list; parse errors are swallowed.
        if (listPlayedSongs == null)
        {
            listPlayedSongs = new ListPlayedSongs();
            string json = PlayerPrefs.GetString("playedSongs", null);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    listPlayedSongs = JsonReader.Deserialize<ListPlayedSongs>(json);
                }
                catch (System.Exception ex) { }
            }
        }

        bool playedBefore = false;
        // Linear search by exact match; songId must not be null.
        foreach (string playedId in listPlayedSongs.songIds)
        {
            if (songId.Equals(playedId))
            {
                playedBefore = true;
                break;
            }
        }


        // E.g. with two stored ids, a known id returns 2; an unknown one is stored and returns 3.
        int totalPlayed = listPlayedSongs.songIds.Count;
        if (!playedBefore)
        {
            listPlayedSongs.songIds.Add(songId);
            // Written without calling Save, so it persists with the next PlayerPrefs save.
            PlayerPrefs.SetString("playedSongs", JsonWriter.Serialize(listPlayedSongs));

            // A new song returns the count including itself.
            totalPlayed+=1;
        }

        return totalPlayed;
    }

    public static float ingameTime {
        get { return PlayerPrefs.GetFloat("ingame_time", 0); }
        set {
            PlayerPrefs.SetFloat("ingame_time", value);
            PlayerPrefs.Save();

            RubyAnalytics.setUserProperty("play_time", ingameTime.ToString());
        }
    }

    /// <summary>
    /// One counter per star level, each reported to analytics when set.
    /// </summary>
    public static int song1starCount
    {
        get { return PlayerPrefs.GetInt("song1starCount", 0); }
        set
        {
            PlayerPrefs.SetInt("song1starCount", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("1-star", song1starCount.ToString());
        }
    }
    public static int song2starCount
    {
        get { return PlayerPrefs.GetInt("song2starCount", 0); }
        set
        {
            PlayerPrefs.SetInt("song2starCount", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("2-star", song2starCount.ToString());
        }
    }
    public static int song3starCount
    {
        get { return PlayerPrefs.GetInt("song3starCount", 0); }
        set
        {
            PlayerPrefs.SetInt("song3starCount", value);
            PlayerPrefs.Save();
            RubyAnalytics.setUserProperty("3-star", song3starCount.ToString());
        }
    }
}

/// <summary>
/// JSON shape of the played-song list; the constructor starts a new object with an empty, non-null
/// list.
/// </summary>
class ListPlayedSongs {
    public List<string> songIds;

    public ListPlayedSongs() {
        songIds = new List<string>();
    }
}
