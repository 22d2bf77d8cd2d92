/*
 * Keeps each song's best score and best star count in PlayerPrefs, and caches leaderboard lists as
 * JSON strings alongside a save timestamp. Score keys are the best-score prefix plus the song id,
 * star keys are the song id plus the star suffix, list keys are a leaderboard prefix plus the song
 * file, and the friend rank is cached under the friend prefix, rank suffix and song file. The rank
 * methods read the cached friend list, find the local user by id, and patch and re-sort that list
 * when the user's score changes. getRankAfterReorderFriendLeaderboard compares against the stored
 * best, so it only sees a new high score if it runs before checkToSaveScore stores that score.
 */
using System;
using System.Collections.Generic;
using QuaroNor.Parse;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

namespace QuaroNor {
    public static class Score {
        public const string PREFS_NUMSTAR = "_prefs_numstar";
        public const string PREFS_BEST_SCORE = "BEST_SCORE";

        public const string PREFS_WORLD_LEADERBOARD = "world_leaderboard";
        public const string PREFS_COUNTRY_LEADERBOARD = "country_leaderboard";
        public const string PREFS_FRIEND_LEADERBOARD = "friend_leaderboard";

        public const string SUFFIX_CACHE = "_cache_";
        public const string SUFFIX_RANK = "_rank_";

        /// <summary>
        /// Writes only on a strictly higher score: with a best of 120, a score of 120 changes
        /// nothing and 121 is stored.
        /// </summary>
        public static void checkToSaveScore(string songId, int score) {
            int bestScore = loadBestScore(songId);
            if (score > bestScore) {
                PlayerPrefs.SetInt(PREFS_BEST_SCORE + songId, score);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// A missing key reads as 0, which getRankInFriendLeaderboard takes to mean the song has no
        /// score yet.
        /// </summary>
        public static int loadBestScore(string songId) {
            return PlayerPrefs.GetInt(PREFS_BEST_SCORE + songId, 0);
        }

        /// <summary>
        /// Clamps the stored value into 0..3, so a stored 5 reads as 3 and a stored -1 reads as 0.
        /// </summary>
        public static int loadBestStars(string songId) {
            int bestStars = PlayerPrefs.GetInt(songId + PREFS_NUMSTAR, 0);
            if (bestStars < 0) bestStars = 0;
            if (bestStars > 3) bestStars = 3;
            return bestStars;
        }
        /// <summary>
        /// Drops anything outside 1..3, but does not compare with the stored value, so callers
        /// decide whether this is really a best.
        /// </summary>
        public static void saveBestStars(string songId, int stars) {
            if (stars <= 0 || stars > 3) return;
            PlayerPrefs.SetInt(songId + PREFS_NUMSTAR, stars);
            PlayerPrefs.Save();
        }
        public static void deleteRecord(string songId) {
            PlayerPrefs.DeleteKey(PREFS_BEST_SCORE + songId);
            PlayerPrefs.DeleteKey(songId + PREFS_NUMSTAR);
        }

        public static void saveListRecord(string key, string data) {
            PlayerPrefs.SetString(key, data);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Returns null when the key is missing, empty or holds text that does not parse.
        /// </summary>
        public static List<Record> loadListRecord(string key) {
            string data = PlayerPrefs.GetString(key, null);
            if (string.IsNullOrEmpty(data)) {
                return null;
            }
            return parseListRecord(data);
        }
        /// <summary>
        /// Any deserialization error is swallowed and reported as null, the same result as a
        /// missing cache.
        /// </summary>
        public static List<Record> parseListRecord(string data) {
            try {
                RecordResponseSuccess rs = JsonReader.Deserialize<RecordResponseSuccess>(data);
                return rs.result;
            } catch {
                return null;
            }
        }
        /// <summary>
        /// Stores local time as text in the current culture's format, which isCacheTimeValid parses
        /// back with DateTime.Parse.
        /// </summary>
        public static void saveCacheTimeListRecord(string key) {
            PlayerPrefs.SetString(key, DateTime.Now.ToString());
            PlayerPrefs.Save();
        }
        /// <summary>
        /// The cache stays valid while its age is within the configured hours: saved at 10:00 and
        /// checked at 15:30 gives 5.5 hours, valid for a limit of 6. A missing or unparseable
        /// timestamp counts as expired.
        /// </summary>
        public static bool isCacheTimeValid(string key) {
            string data = PlayerPrefs.GetString(key, null);
            if (string.IsNullOrEmpty(data)) {
                return false;
            }
            try {
                DateTime dt = DateTime.Parse(data);
                TimeSpan span = DateTime.Now.Subtract(dt);
                return span.TotalHours <= RemoteConfig.getInstance().getCacheTimeInHoursForLeaderboard();
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 without touching the cache when the song has no score or the player is not
        /// logged in. Otherwise a computed rank is cached, and -1 marks a missing list or a user
        /// absent from it; -1 is cached as well and stays until deleteCacheOfFriendRank clears it.
        /// </summary>
        internal static int getRankInFriendLeaderboard(string songFile) {
            if (loadBestScore(songFile) == 0) {
                return 0;
            }
            if (!FacebookHelper.isLoggedIn()) {
                return 0;
            }
            int rank = PlayerPrefs.GetInt(PREFS_FRIEND_LEADERBOARD + SUFFIX_RANK + songFile, 0);
            if (rank == 0) {
                List<Record> records = loadListRecord(PREFS_FRIEND_LEADERBOARD + songFile);
                if (records == null) {
                    rank = -1;
                } else {

                    Record userRecord = records.Find(record => User.main.id.Equals(record.user.objectId));
                    if (userRecord == null) {
                        rank = -1;
                    } else {
                        // The list is expected to be sorted by descending score, so the user at
                        // index 2 gets rank 3.
                        rank = records.IndexOf(userRecord) + 1;
                    }
                }
                PlayerPrefs.SetInt(PREFS_FRIEND_LEADERBOARD + SUFFIX_RANK + songFile, rank);
                PlayerPrefs.Save();
            }
            return rank;
        }

        /// <summary>
        /// For a score that does not beat the stored best, this returns the cached or computed
        /// rank. Otherwise it updates the cached list and returns the new rank without writing the
        /// rank key, which only the empty-cache branch sets.
        /// </summary>
        internal static int getRankAfterReorderFriendLeaderboard(string songFile, int score) {
            int bestScore = loadBestScore(songFile);
            if (score <= bestScore) {
                return getRankInFriendLeaderboard(songFile);
            }
            List<Record> records = loadListRecord(PREFS_FRIEND_LEADERBOARD + songFile);
            // With no cached list the user is treated as the only entry and ranked first.
            if (records == null) {
                PlayerPrefs.SetInt(PREFS_FRIEND_LEADERBOARD + SUFFIX_RANK + songFile, 1);
                PlayerPrefs.Save();
                return 1;
            }
            Record userRecord = records.Find(record => User.main.id.Equals(record.user.objectId));
            if (userRecord == null) {
                userRecord = new Record();
                userRecord.score = score;
                ParseUser user = new ParseUser();
                user.objectId = User.main.id;
                user.displayName = User.main.displayName;
                user.providerUid = User.main.providerUid;
                user.providerId = User.main.providerId;
                userRecord.user = user;                              
                records.Add(userRecord);
            } else {
                userRecord.score = score;
            }
            // Sorts by descending score. With [900, 500, 300] and the user's 300 raised to 600,
            // the order becomes [900, 600, 500] and the method returns 2.
            records.Sort((a, b) => b.score.CompareTo(a.score));

            string serializeRecord = JsonWriter.Serialize(new RecordResponseSuccess() { result = records });
            saveListRecord(PREFS_FRIEND_LEADERBOARD + songFile, serializeRecord);

            return records.IndexOf(userRecord) + 1;
        }

        public static void reorderCountryLeaderboard(string songFile, int score) {
            reorderLeaderboard(PREFS_COUNTRY_LEADERBOARD, songFile, score);
        }

        public static void reorderWorldLeaderboard(string songFile, int score) {
            reorderLeaderboard(PREFS_WORLD_LEADERBOARD, songFile, score);
        }

        /// <summary>
        /// An existing user record has its score overwritten as given. A missing user is added only
        /// when fewer than 99 records exist or the score is at least the last one; nothing is
        /// trimmed. With 99 records ending at 400, a score of 350 is skipped and 400 is added,
        /// giving 100 records.
        /// </summary>
        static void reorderLeaderboard(string keyPrefix, string songFile, int score) {
            List<Record> records = loadListRecord(keyPrefix + songFile);
            if (records != null) {
                // Shared by both branches so the list is always re-sorted before it is serialized
                // back under the same key.
                Action saveRecord = () => {
                    records.Sort((a, b) => b.score.CompareTo(a.score));
                    string serializeRecord = JsonWriter.Serialize(new RecordResponseSuccess() { result = records });
                    saveListRecord(keyPrefix + songFile, serializeRecord);
                };

                Record userRecord = records.Find(record => User.main.id.Equals(record.user.objectId));
                // The last-element read only runs when Count is at least 99, so it never touches
                // an empty list.
                if (userRecord == null && (records.Count < 99 || score >= records[records.Count - 1].score)) {
                    userRecord = new Record();
                    userRecord.score = score;
                    ParseUser user = new ParseUser();
                    user.objectId = User.main.id;
                    user.displayName = User.main.displayName;
                    user.providerUid = User.main.providerUid;
                    user.providerId = User.main.providerId;
                    userRecord.user = user;
                    records.Add(userRecord);
                    saveRecord();
                } else if (userRecord != null) {
                    userRecord.score = score;
                    saveRecord();
                }
            }
        }

        /// <summary>
        /// Forces the next getRankInFriendLeaderboard call to recompute from the cached list.
        /// </summary>
        internal static void deleteCacheOfFriendRank(string songFile) {
            PlayerPrefs.DeleteKey(PREFS_FRIEND_LEADERBOARD + SUFFIX_RANK + songFile);
        }

        /// <summary>
        /// Counts songs by their best star count. A count of zero is not written, so the earlier
        /// property value is kept.
        /// </summary>
        public static void setUserPropertySongCountByStar()
        {
            int s1 = 0;
            int s2 = 0;
            int s3 = 0;
            foreach (SongData sd in SongData.songList)
            {
                int star = loadBestStars(sd.file);
                if (star == 1)
                {
                    s1++;
                }
                else if (star == 2)
                {
                    s2++;
                }
                else if (star == 3)
                {
                    s3++;
                }
            }
            if (s1 > 0)
            {
                UserProperties.song1starCount = s1;
            }
            if (s2 > 0)
            {
                UserProperties.song2starCount = s2;
            }
            if (s3 > 0)
            {
                UserProperties.song3starCount = s3;
            }
        }
    }
}
