/*
 * Reads the game's settings from Firebase Remote Config. The first getInstance call loads the JSON
 * defaults into Firebase, so every getter has a value before any fetch. init fetches on a
 * coroutine on GameSystem, checks the task once per frame, activates the fetched values and then
 * calls onFetched. If the fetch fails, it logs the error, never calls onFetched, and the values
 * stay as they were. Each getter reads the active value every time it is called, so a read before
 * activation gives the default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.RemoteConfig;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace QuaroNor
{
    /// <summary>
    /// The game's settings from Firebase Remote Config, with the defaults in
    /// Resources/remote_config_defaults.
    /// </summary>
    public class RemoteConfig
    {
        private static RemoteConfig instance;

        public static RemoteConfig getInstance()
        {
            if (instance == null)
            {
                instance = new RemoteConfig();
                instance.setDefaults();
            }
            return instance;
        }

        private void setDefaults()
        {
            string defaults = Resources.Load<TextAsset>("remote_config_defaults").text;
            // The asset must be a JSON object of key to value. Its keys should cover every key the
            // getters below read.
            FirebaseRemoteConfig.SetDefaults(JsonReader.Deserialize<Dictionary<string, object>>(defaults));
        }

        /// <summary>
        /// Fetches the values; onFetched runs on the main thread once they are active.
        /// </summary>
        public void init(Action onFetched)
        {
            GameSystem.instance.StartCoroutine(fetch(onFetched));
        }

        private IEnumerator fetch(Action onFetched)
        {
            // A cache expiration of zero counts any cached values as stale, so every init asks the
            // server.
            Task task = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
            while (!task.IsCompleted)
            {
                yield return null;
            }
            if (task.IsFaulted)
            {
                Utils.Log("RemoteConfig", "fetch failed: " + task.Exception);
                yield break;
            }
            // Activation comes before the callback so that getters called inside onFetched already
            // see the new values.
            FirebaseRemoteConfig.ActivateFetched();
            if (onFetched != null)
            {
                onFetched();
            }
        }

        private static ConfigValue value(string key)
        {
            return FirebaseRemoteConfig.GetValue(key);
        }

        public bool getConfigNewPricing() { return value("new_pricing").BooleanValue; }
        public bool getConfigUnlockSongByDiamond() { return value("unlock_song_by_diamond").BooleanValue; }
        public bool getConfigChallengeEnabled() { return value("challenge_enabled").BooleanValue; }
        public bool getConfigReviveAnywhere() { return value("revive_anywhere").BooleanValue; }
        /// <summary>
        /// LongValue is cast to int, so a value outside the int range does not keep its number.
        /// </summary>
        public int getConfigNumberFreePlayChallengeSong() { return (int)value("number_free_play_challenge_song").LongValue; }
        public int getConfigChallengeReplayPrice() { return (int)value("challenge_replay_price").LongValue; }
        public int getConfigSongUnlockPrice() { return (int)value("song_unlock_price").LongValue; }
        public int getMaxReviveTimes() { return (int)value("max_revive_times").LongValue; }
        public int getConfigReviveCountdown() { return (int)value("revive_countdown").LongValue; }
        public int getMinStarsForRateCounting() { return (int)value("min_stars_for_rate_counting").LongValue; }
        public float getConfigSkipReviveTime() { return (float)value("skip_revive_time").DoubleValue; }
        public float getConfigReviveCondition() { return (float)value("revive_condition").DoubleValue; }
        public double getCacheTimeInHoursForLeaderboard() { return value("cache_time_in_hours_for_leaderboard").DoubleValue; }
        public string getConfigReviveType() { return value("revive_type").StringValue; }

        /// <summary>
        /// The longest a song may play, in seconds, from a JSON map of song ids; 0 when not set.
        /// </summary>
        public float getMaxDurationOfSong(string songId)
        {
            // The string is parsed on every call. For example, {"s1": 95.5} with songId "s1" gives
            // 95.5f, and an id that is not in the map gives 0.
            var durations = JsonReader.Deserialize<Dictionary<string, double>>(value("max_duration_of_songs").StringValue);
            double duration;
            return durations != null && durations.TryGetValue(songId, out duration) ? (float)duration : 0;
        }
    }
}
