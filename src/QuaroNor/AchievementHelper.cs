/*
 * Keeps the static catalogue of achievements and the operations on it: unlocking one, adding
 * progress to several, applying statuses received from the backend, and counting what the player
 * can still claim. Progress lives in each entry's CloudOnce achievement object, and the claimed
 * flag lives in a PlayerPrefs key made of "achievement_" plus the id. Changes are also sent
 * through ParseClient, and every method that changes progress ends with
 * AchievementNotification.updateUI so the badge follows the new state. The Facebook and Twitter
 * share rewards are tracked here too, each as a stored day number that counts as shared while the
 * current day number does not exceed it.
 */
using UnityEngine;
using System.Collections.Generic;
using QuaroNor.UI;
using CloudOnce;
using QuaroNor.Parse;

namespace QuaroNor
{
    public class AchievementHelper
    {
        /// <summary>
        /// Each entry's id is the key matched against incoming ids, backend statuses and the
        /// PlayerPrefs claim flag. maxLevel is the progress count at which the entry is complete,
        /// so an entry with 1 completes on a single unlock while retry_100 needs 100 increments.
        /// This list order is also the order of rows on the achievement screen.
        /// </summary>
        public static List<AchievementItemData> achievementItemData = new List<AchievementItemData>()
        {
            new AchievementItemData("perfect_5","Perfection",Achievements.get_5_perfects_in_a_row, "ic_perfect_5", 1, 10),
            new AchievementItemData("perfect_10", "Perfection II", Achievements.get_10_perfects_in_a_row, "ic_perfect_10", 1, 20),
            new AchievementItemData("perfect_30", "Perfection III", Achievements.get_30_perfects_in_a_row, "ic_perfect_30", 1, 50),

            new AchievementItemData("booster_5", "Boosters",Achievements.use_5_boosters, "ic_5 boosters", 5, 20),
            new AchievementItemData("booster_10", "Boosters II", Achievements.use_10_boosters, "ic_10 boosters", 10, 50),
            new AchievementItemData("booster_30", "Boosters III", Achievements.use_30_boosters, "ic_30 boosters", 30, 100),

            new AchievementItemData("first_sharing", "Sharing is happiness", Achievements.first_sharing, "ic_share", 1, 20),
            new AchievementItemData("first_purchase", "First purchase", Achievements.first_purchase, "ic_shop", 1, 50),

            new AchievementItemData("get_star_3", "Star Collector", Achievements.get_3_stars, "ic_get_3_stars", 3, 10),
            new AchievementItemData("get_star_30", "Star Collector II", Achievements.get_30_stars, "ic_get_30_stars", 30, 20),
            new AchievementItemData("get_star_100", "Star Collector III", Achievements.get_100_stars, "ic_get_100_stars", 100, 50),

            new AchievementItemData("first_song", "First song completed", Achievements.complete_1st_song, "ic_first song complete", 1, 10),

            new AchievementItemData("get_score_500", "Endless runner", Achievements.Get_500_score_in_endless, "ic_endless rumer_500", 1, 20),
            new AchievementItemData("get_score_1000", "Endless runner II", Achievements.Get_1000_score_in_endless, "ic_endless rumer_1000", 1, 50),
            new AchievementItemData("get_score_2000", "Endless runner III", Achievements.Get_2000_score_in_endless, "ic_endless rumer_2000", 1, 100),

            new AchievementItemData("unlock_ball_2", "Fashionista", Achievements.unlock_2_balls_in_total, "ic_2_fashionista", 2, 10),
            new AchievementItemData("unlock_ball_5", "Fashionista II", Achievements.unlock_5_balls_in_total, "ic_5_fashionista", 5, 20),
            new AchievementItemData("unlock_ball_10", "Fashionista III", Achievements.unlock_10_balls_in_total, "ic_10_fashionista", 10, 50),

            new AchievementItemData("retry_5", "Don't Give Up!", Achievements.retry_5_times, "ic_try 5 time", 5, 10),
            new AchievementItemData("retry_20", "Still Not Give Up!", Achievements.retry_20_times, "ic_try 20 time", 20, 20),
            new AchievementItemData("retry_100", "Never Give Up!", Achievements.retry_100_times, "ic_try 100 time", 100, 50),
        };

        public AchievementHelper()
        {

        }

        /// <summary>
        /// Unlocks by catalogue id, then refreshes the badge through AchievementNotification.updateUI.
        /// </summary>
        public static void unlockAchievement(string id)
        {
            // Linear search for the first entry with this id; an unknown id unlocks and reports
            // nothing, but the badge is still refreshed below.
            foreach (AchievementItemData item in achievementItemData)
            {
                if (item.id.Equals(id))
                {
                    item.achievement.Unlock();
                    // Unlike the overload below, this report is sent whatever the sign-in state,
                    // with progress 1 and the claimed flag false.
                    ParseClient.updateUserAchievement(id, 1, false);
                    break;
                }
            }
            AchievementNotification.updateUI();
        }

        /// <summary>
        /// Unlocks through the achievement object itself. The backend update only happens when
        /// signed in; the badge is refreshed in every case.
        /// </summary>
        public static void unlockAchievement(CloudOnce.Internal.UnifiedAchievement achievement)
        {
            achievement.Unlock();
            if (User.isSignedIn())
            {
                foreach (AchievementItemData item in achievementItemData)
                {
                    // Matches by equality with the catalogue entry's object, so an achievement
                    // outside the catalogue is unlocked locally but never reported.
                    if (achievement.Equals(item.achievement))
                    {
                        ParseClient.updateUserAchievement(item.id, 1, false);
                        break;
                    }
                }
            }
            AchievementNotification.updateUI();
        }

        /// <summary>
        /// Adds each dictionary value to the progress of the catalogue entry with the same id,
        /// passing that entry's maxLevel as Increment's second argument. For example, {"retry_5":
        /// 1} moves retry_5 one step toward 5 and leaves retry_20 and retry_100 untouched, since
        /// ids must match exactly. Ids absent from the catalogue change nothing locally, yet the
        /// whole dictionary is still passed to ParseClient.updateUserAchievements.
        /// </summary>
        public static void increaseAchievementProgress(Dictionary<string, int> achievements)
        {
            foreach (AchievementItemData item in achievementItemData)
            {
                foreach (string achievementId in achievements.Keys)
                {
                    if (item.id.Equals(achievementId))
                    {
                        item.achievement.Increment(achievements[achievementId], item.maxLevel);
                    }
                }
            }
            ParseClient.updateUserAchievements(achievements);
            AchievementNotification.updateUI();
        }

        /// <summary>
        /// Applies backend statuses, taking p as progress and s as the claimed flag. Entries
        /// without a status are left alone, and a null dictionary returns before the badge refresh.
        /// </summary>
        public static void updateAchievementsInLocal(Dictionary<string, AchievementStatus> achievements)
        {
            if (achievements == null)
                return;
            foreach (AchievementItemData item in achievementItemData)
            {
                if (achievements.ContainsKey(item.id))
                {
                    // A single-step entry reported with p 1 is unlocked outright; every other
                    // case, including a single-step entry with p 0, goes through Increment with
                    // the reported value.
                    if (item.maxLevel == 1 && achievements[item.id].p == 1)
                    {
                        Debug.Log("unlock Achievements: id = " + item.id);
                        item.achievement.Unlock();
                    }
                    else
                    {
                        item.achievement.Increment(achievements[item.id].p, item.maxLevel);

                    }
                    // Mirrors the claimed flag into the local key that countUnclaimedAchievements,
                    // AchievementItem.setData and claimReward read; deleting the key brings back
                    // the default 0, meaning unclaimed.
                    bool isClaimed = achievements[item.id].s;
                    if (isClaimed)
                    {
                        PlayerPrefs.SetInt(("achievement_" + item.id), 1);
                    }
                    else
                    {
                        PlayerPrefs.DeleteKey(("achievement_" + item.id));
                    }
                }
            }
            AchievementNotification.updateUI();
        }

        /// <summary>
        /// Counts what the player can act on: each entry whose local level has reached maxLevel and
        /// whose claim key is not 1, plus one for each share not made in the current day. Example:
        /// two completed unclaimed entries with only Facebook shared today give 2 + 0 + 1 = 3.
        /// </summary>
        public static int countUnclaimedAchievements()
        {
            int result = 0;
            foreach (AchievementItemData item in achievementItemData)
            {
                int level = item.achievement.getLocalLevel();
                if (level >= item.maxLevel && PlayerPrefs.GetInt(("achievement_" + item.id), 0) == 0)
                {
                    result++;
                }
            }
            if (!isSharedFacebook())
            {
                result++;
            }
            if (!isSharedTwitter())
            {
                result++;
            }

            return result;
        }

        /// <summary>
        /// PlayerPrefs keys holding the day number of the last share on each network.
        /// </summary>
        private const string PREFS_SHARED_FB = "shared_facebook";
        private const string PREFS_SHARED_TT = "shared_twitter";
        /// <summary>
        /// Stores the current dateToNumber and saves at once, so the once-a-day guard holds even if
        /// the app stops before Unity's own save.
        /// </summary>
        public static void setSharedFacebook()
        {
            PlayerPrefs.SetInt(PREFS_SHARED_FB, DateTimeHelper.dateToNumber());
            PlayerPrefs.Save();
        }
        public static void setSharedTwitter()
        {
            PlayerPrefs.SetInt(PREFS_SHARED_TT, DateTimeHelper.dateToNumber());
            PlayerPrefs.Save();
        }
        /// <summary>
        /// True only when a share was stored and the current dateToNumber is not above it; a
        /// missing key reads as 0 and therefore as not shared.
        /// </summary>
        public static bool isSharedFacebook()
        {
            int value = PlayerPrefs.GetInt(PREFS_SHARED_FB, 0);
            return (value != 0 && DateTimeHelper.dateToNumber() <= value);
        }
        public static bool isSharedTwitter()
        {
            int value = PlayerPrefs.GetInt(PREFS_SHARED_TT, 0);
            return (value != 0 && DateTimeHelper.dateToNumber() <= value);
        }

    }
}
