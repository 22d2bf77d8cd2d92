/*
 * Keeps challenge state on the device in PlayerPrefs: a countdown cached together with the moment
 * it was saved, play counts, completion percentages and ranks keyed by challenge id and song id,
 * and the current and previous challenge payloads stored as JSON wrapped under a "result" key.
 * Remaining time comes from subtracting the time passed since caching from the stored server
 * value. The payload and leaderboard caches count as fresh for two hours after their timestamps.
 * syncChallengeCaches, given the server's current and previous ids, moves or drops the payloads
 * when the season changes. The local-record resync rewrites the current payload with the
 * leaderboard re-sorted by total score.
 */
using Parse = QuaroNor.Parse;
using QuaroNor;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeHelper
{
    /// <summary>
    /// format: d:h, h:m, m:s
    /// </summary>
    public static string exchangeRemainingTime(long timeSecond)
    {
        // Negative input shows as "0m : 0s"; zero falls through the branches and gives the same
        // text.
        if (timeSecond < 0)
        {
            return "0m : 0s";
        }

        // Float division truncated by the int cast: 90061 s gives day 1 and hour 25.02 % 24, which
        // is 1, so the result is "1d : 1h".
        int day = (int)(timeSecond / 86400.0f);
        int hour = (int)((timeSecond / 3600.0f) % 24);

        if (day > 0)
        {
            return day + "d : " + hour + "h";
        }

        // Only reached with no whole day left: 3725 s gives hour 1 and minute 62.08 % 60, which is
        // 2, so the result is "1h : 2m".
        int minute = (int)((timeSecond / 60.0f) % 60);

        if (hour > 0)
        {
            return hour + "h : " + minute + "m";
        }

        // Under an hour: 125 s gives minute 2 and second 5, so the result is "2m : 5s".
        long second = timeSecond % 60;

        return minute + "m : " + second + "s";
    }

    internal static void cacheRemainingTimeSeconds(long seconds)
    {
        // The server's remaining seconds and the local wall-clock time are stored as strings
        // (DateTime.ToString uses the current culture), so getRemainingTimeSeconds can subtract
        // the time passed since then.
        PlayerPrefs.SetString("challenge_remaining_time_cloud", seconds.ToString());
        PlayerPrefs.SetString("caching_time_of_challenge_remaining", DateTime.Now.ToString());
        PlayerPrefs.Save();
    }

    internal static long getRemainingTimeSeconds()
    {
        long cloudRemainingTime = 0;
        long.TryParse(PlayerPrefs.GetString("challenge_remaining_time_cloud"), out cloudRemainingTime);
        Debug.Log("cloudRemainingTime = " + cloudRemainingTime);
        // A missing or unparsable value reads as 0 and is returned at once, which
        // isChallengeExpired treats as expired.
        if (cloudRemainingTime == 0)
        {
            return 0;
        }

        DateTime cacheDate = DateTime.Now;
        // On a parse failure TryParse writes DateTime.MinValue, not the preset Now, so the elapsed
        // time becomes huge and the result clamps to 0.
        DateTime.TryParse(PlayerPrefs.GetString("caching_time_of_challenge_remaining"), out cacheDate);
        long elapsedSeconds = (long)(DateTime.Now - cacheDate).TotalSeconds;

        // Example: 3600 cached with 600 s elapsed gives 3000; a negative difference is returned as
        // 0.
        long remainingTime = cloudRemainingTime - elapsedSeconds;
        Debug.Log("cached remaining time: " + remainingTime);
        return remainingTime > 0 ? remainingTime : 0;
    }

    public static bool isChallengeExpired()
    {
        // Also true when no countdown has been cached.
        return getRemainingTimeSeconds() <= 0;
    }

    internal static void increasePlayCount(long challengeId, string songId)
    {
        // The key joins prefix, challenge id and song id with no separator; a missing key reads as
        // 0, so the first call stores 1.
        string countKey = "challenge_play_count" + challengeId + songId;
        int count = PlayerPrefs.GetInt(countKey);
        PlayerPrefs.SetInt(countKey, count + 1);
        PlayerPrefs.Save();
    }

    internal static bool canPlayNow(long challengeId, string songId)
    {
        int freeNum = RemoteConfig.getInstance().getConfigNumberFreePlayChallengeSong();
        int playCount = PlayerPrefs.GetInt("challenge_play_count" + challengeId + songId);
        // Free plays remain while the count is below the remote config value; a config value of 0
        // or less never allows a free play.
        return playCount < freeNum;
    }

    internal static bool canReplayByAds(long challengeId, string songId)
    {
        int freeNum = RemoteConfig.getInstance().getConfigNumberFreePlayChallengeSong();
        int playCount = PlayerPrefs.GetInt("challenge_play_count" + challengeId + songId);
        // Once the free plays are used up, an ad replay is offered only when the count has the
        // same parity as freeNum: with freeNum 3, counts 3 and 5 qualify while 4 and 6 do not.
        return playCount >= freeNum && (playCount % 2) == (freeNum % 2);
    }

    internal static int getDiamondPriceToPlay(long challengeId, string songId)
    {
        int freeNum = RemoteConfig.getInstance().getConfigNumberFreePlayChallengeSong();
        int diamond = 0;

        int playCount = PlayerPrefs.GetInt("challenge_play_count" + challengeId + songId);
        int configPrice = RemoteConfig.getInstance().getConfigChallengeReplayPrice();
        // A count equal to freeNum costs nothing. A negative config price selects 5 * (playCount -
        // freeNum + 1) / 2 in integer math: with freeNum 3, count 4 costs 5, count 5 costs 7 and
        // count 6 costs 10; otherwise the config price is charged flat.
        if (playCount > freeNum)
        {
            diamond = configPrice < 0 ? 5 * (playCount - freeNum + 1) / 2 : configPrice;
        }
        return diamond;
    }

    internal static void cacheChallengeData(string response)
    {
        // The raw server response is stored as is, with a freshness stamp; getCachedChallengeData
        // expects it to be a JSON object holding a "result" key.
        PlayerPrefs.SetString("current_challenge_data", response);
        PlayerPrefs.SetString("challenge_cache_updated_at", DateTime.Now.ToString());
        PlayerPrefs.Save();
    }

    internal static void cacheChallengeData(Parse.ChallengeData challengeData)
    {
        // Rewrites the payload without touching the freshness stamp, so the cache age stays that
        // of the last server response.
        PlayerPrefs.SetString("current_challenge_data", serializeChallengeData(challengeData));
        PlayerPrefs.Save();
    }

    public static bool isChallengeCacheValid()
    {
        string strUpdatedTime = PlayerPrefs.GetString("challenge_cache_updated_at");
        // A missing key gives an empty string, which fails to parse; updatedAt then becomes
        // DateTime.MinValue and the cache counts as stale.
        if (strUpdatedTime == null)
        {
            return false;
        }
        DateTime updatedAt = DateTime.Now;
        DateTime.TryParse(strUpdatedTime, out updatedAt);
        double interval = (DateTime.Now - updatedAt).TotalMinutes;
        // Fresh for 120 minutes after the stamp.
        return interval < 2 * 60;
    }

    public static bool isChallengeRecordCacheValid()
    {
        string strUpdatedTime = PlayerPrefs.GetString("challenge_record_cache_updated_at");
        if (strUpdatedTime == null)
        {
            return false;
        }
        DateTime updatedAt = DateTime.Now;
        DateTime.TryParse(strUpdatedTime, out updatedAt);
        double interval = (DateTime.Now - updatedAt).TotalMinutes;
        // Same two-hour rule, applied to the stamp that cacheChallengeRecords writes.
        return interval < 2 * 60;
    }

    public static Parse.ChallengeData getCachedChallengeData()
    {
        string jsonResult = PlayerPrefs.GetString("current_challenge_data");
        if (string.IsNullOrEmpty(jsonResult))
        {
            return null;
        }

        // The payload must have the shape {"result": {...}}; indexing throws KeyNotFoundException
        // when the key is absent.
        var dictData = JsonReader.Deserialize<Dictionary<string, Parse.ChallengeData>>(jsonResult);

        return dictData["result"];
    }

    public static void syncChallengeCaches(long cloudChallengeId, long cloudOldChallengeId)
    {
        long clientChallengeId = getClientChallengeId();
        long clientOldChallengeId = getClientOldChallengeId();
        // The local current id equals the server's previous id, so the season has rolled over: the
        // current payload moves to the old slot, and the stamps are cleared so both caches count
        // as stale.
        if (clientChallengeId != 0 && clientChallengeId == cloudOldChallengeId)
        {
            PlayerPrefs.SetString("old_challenge_data", PlayerPrefs.GetString("current_challenge_data"));
            PlayerPrefs.DeleteKey("current_challenge_data");
            PlayerPrefs.DeleteKey("challenge_cache_updated_at");
            PlayerPrefs.DeleteKey("challenge_record_cache_updated_at");
        }
        else if (clientOldChallengeId != 0 && clientOldChallengeId != cloudOldChallengeId)
        {
            // The stored old id no longer matches the server's, so both payloads are dropped along
            // with the stamps.
            PlayerPrefs.DeleteKey("current_challenge_data");
            PlayerPrefs.DeleteKey("old_challenge_data");
            PlayerPrefs.DeleteKey("challenge_cache_updated_at");
            PlayerPrefs.DeleteKey("challenge_record_cache_updated_at");
        }
        // Ids are written after the comparisons above, so those compare against the earlier local
        // values; a zero id from the server leaves the stored one unchanged.
        if (cloudChallengeId != 0)
        {
            PlayerPrefs.SetString("current_challenge_id", cloudChallengeId.ToString());
        }
        if (cloudOldChallengeId != 0)
        {
            PlayerPrefs.SetString("old_challenge_id", cloudOldChallengeId.ToString());
        }
        PlayerPrefs.Save();
    }

    public static long getClientChallengeId()
    {
        long clientChallengeId = 0;
        // A missing or invalid value gives 0, which syncChallengeCaches treats as no stored
        // challenge.
        long.TryParse(PlayerPrefs.GetString("current_challenge_id"), out clientChallengeId);
        return clientChallengeId;
    }

    public static long getClientOldChallengeId()
    {
        long clientOldChallengeId = 0;
        long.TryParse(PlayerPrefs.GetString("old_challenge_id"), out clientOldChallengeId);
        return clientOldChallengeId;
    }

    /// <summary>
    /// Uses for expirated challenge
    /// </summary>
    public static void setOldChallengeDataToFinal(bool isClaimed = false)
    {
        // With no cached old data, a blank final record under the stored old id is stored so the
        // expired state still persists; isClaimed is not set in that case.
        Parse.ChallengeData cachedChallengeData = getCachedOldChallengeData();
        if (cachedChallengeData == null)
        {
            cachedChallengeData = new Parse.ChallengeData();
            cachedChallengeData.challengeId = getClientOldChallengeId();
            cachedChallengeData.isFinal = true;
        }
        else
        {
            cachedChallengeData.isFinal = true;
            cachedChallengeData.isClaimed = isClaimed;
        }
        // Also overwrites old_challenge_id with the record's challengeId.
        cacheOldChallengeData(cachedChallengeData);
    }

    internal static void cacheOldChallengeData(Parse.ChallengeData challengeData)
    {
        PlayerPrefs.SetString("old_challenge_data", serializeChallengeData(challengeData));
        // The old id is taken from the payload, so a payload whose challengeId is 0 stores "0".
        PlayerPrefs.SetString("old_challenge_id", challengeData.challengeId.ToString());
        PlayerPrefs.Save();
    }

    private static string serializeChallengeData(Parse.ChallengeData data)
    {
        Dictionary<string, Parse.ChallengeData> dictionary = new Dictionary<string, Parse.ChallengeData>();
        // Wrapped under "result" to match the shape the cache readers deserialize.
        dictionary.Add("result", data);
        return JsonWriter.Serialize(dictionary);
    }

    public static Parse.ChallengeData getCachedOldChallengeData()
    {
        string jsonResult = PlayerPrefs.GetString("old_challenge_data");
        if (string.IsNullOrEmpty(jsonResult))
        {
            return null;
        }

        var dictData = JsonReader.Deserialize<Dictionary<string, Parse.ChallengeData>>(jsonResult);

        // Throws KeyNotFoundException if the stored JSON has no "result" key.
        return dictData["result"];
    }

    internal static void clearCurrentChallengeDataCache()
    {
        // Unlike a season rollover, this also removes the stored current id, so
        // getClientChallengeId returns 0 afterwards; the old-challenge keys stay, and no Save call
        // is made here.
        PlayerPrefs.DeleteKey("current_challenge_id");
        PlayerPrefs.DeleteKey("current_challenge_data");
        PlayerPrefs.DeleteKey("challenge_cache_updated_at");
        PlayerPrefs.DeleteKey("challenge_record_cache_updated_at");
    }

    static Comparison<Parse.ChallengeRecord> comparison = (Parse.ChallengeRecord ra, Parse.ChallengeRecord rb) =>
    {
        // Compares b against a, so List.Sort orders records by totalScores from highest to lowest;
        // List.Sort is unstable, so ties may come out in any order.
        return rb.totalScores.CompareTo(ra.totalScores);
    };

    public static void cacheChallengeRecords(List<Parse.ChallengeRecord> records)
    {
        Debug.Log("cacheChallengeRecords: challengeData = " + ChallengeScene.challengeData);
        // Prefers the in-memory scene data and falls back to the cached payload, which is null
        // when nothing is cached.
        Parse.ChallengeData challengeData = ChallengeScene.challengeData != null ? ChallengeScene.challengeData : getCachedChallengeData();
        // Replaces the whole records list, then stamps only the record cache time and leaves the
        // payload stamp alone.
        challengeData.records = records;

        PlayerPrefs.SetString("current_challenge_data", serializeChallengeData(challengeData));
        PlayerPrefs.SetString("challenge_record_cache_updated_at", DateTime.Now.ToString());
        PlayerPrefs.Save();
    }

    public static void saveSongCompletion(long challengeId, string songId, int completePercent)
    {
        //always save highest complete percentage
        int current = getSongCompletion(challengeId, songId);
        // A missing key reads as 0, so the first positive percentage is stored; equal or lower
        // values are ignored.
        if (completePercent > current)
        {
            PlayerPrefs.SetInt("challenge_completion_" + challengeId + songId, completePercent);
            PlayerPrefs.Save();
        }
    }

    public static int getSongCompletion(long challengeId, string songId)
    {
        return PlayerPrefs.GetInt("challenge_completion_" + challengeId + songId);
    }

    internal static void resyncMyRecordToLeaderboard(Parse.ChallengeData challengeData)
    {
        Parse.ChallengeRecord record = null;
        Debug.Log("reresyncMyRecordToLeaderboard: record = " + challengeData.records);
        if (challengeData.records != null)
        {
            Debug.Log("record count = " + challengeData.records.Count);
            // The first record whose user objectId equals the signed-in user's id is taken as the
            // user's own.
            foreach (Parse.ChallengeRecord userRecord in challengeData.records)
            {
                if (userRecord.user.objectId.Equals(User.main.id))
                {
                    record = userRecord;
                    break;
                }
            }
        }

        // With no entry for the user, a new record for the main user is appended, and the list is
        // created first if needed.
        if (record == null)
        {
            record = new Parse.ChallengeRecord();
            record.user = Parse.ParseUser.fromMainUser();

            if (challengeData.records == null)
            {
                challengeData.records = new List<Parse.ChallengeRecord>();
            }
            challengeData.records.Add(record);
        }

        // Scores come from myRecord and the total is recomputed, overwriting whatever the
        // leaderboard entry held.
        record.score1 = challengeData.myRecord.score1;
        record.score2 = challengeData.myRecord.score2;
        record.score3 = challengeData.myRecord.score3;
        record.totalScores = record.score1 + record.score2 + record.score3;

        // Re-sorting moves the user's entry to the position of its new total.
        challengeData.records.Sort(comparison);

        // Rewrites the payload but not the record-cache stamp.
        PlayerPrefs.SetString("current_challenge_data", serializeChallengeData(challengeData));
        PlayerPrefs.Save();
    }

    internal static int getCurrentRank(long challengeId)
    {
        // Returns 0 when no rank has been stored for the challenge.
        return PlayerPrefs.GetInt("challenge_rank_" + challengeId);
    }

    internal static void setCurrentRank(int myRank, long challengeId)
    {
        PlayerPrefs.SetInt("challenge_rank_" + challengeId, myRank);
        PlayerPrefs.Save();
    }
}
