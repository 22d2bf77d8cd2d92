/*
 * Holds the current player, signed in or anonymous, as one static instance whose identity fields
 * are loaded from and saved to PlayerPrefs. Diamonds, stars and gift boxes are not kept in fields.
 * They are read from and written straight to PlayerPrefs, and each write is saved at once and
 * reported to analytics or an event. Sign-out resets the instance to anonymous and deletes
 * identity keys, per-song scores and stars, the endless best score and achievement keys.
 */
using System;
using QuaroNor.UI;
using UnityEngine;
using TapBattle;
using Pathfinding.Serialization.JsonFx;

namespace QuaroNor
{
    public class User
    {
        /// <summary>
        /// Null until initializeMainUser runs; isSignedIn, onSignOut and the diamond and star
        /// setters use it, so it must be initialized first.
        /// </summary>
        internal static User main;

        internal string displayName = "Anonymous";
        internal string id = "Anonymous";
        internal string providerId;
        internal string providerUid;
        internal string email;
        internal string country;
        internal bool isAdmin;
        internal string facebookId;

        public string languageCode = string.Empty;

        private static void Log(object message) 
        {
            Utils.Log("User", message);
        }

        internal int diamonds
        {
            get { return PlayerPrefs.GetInt("user_diamonds", 0); }
            set
            {
                PlayerPrefs.SetInt("user_diamonds", value);
                PlayerPrefs.Save();
                // Reads main.diamonds back from PlayerPrefs after the save, so main must exist
                // whenever this is set.
                RubyAnalytics.setUserProperty("total_diamonds", main.diamonds.ToString());
            }
        }

        internal int stars
        {
            get { return PlayerPrefs.GetInt("user_stars", 0); }
            set
            {
                PlayerPrefs.SetInt("user_stars", value);
                PlayerPrefs.Save();
                RubyAnalytics.setUserProperty("lvl", main.stars.ToString());
            }
        }

        public int giftboxes
        {
            get { return PlayerPrefs.GetInt("user_giftboxes", 0); }
            set
            {
                // The event fires before the new count is stored, so listeners that read giftboxes
                // still see the old value.
                EventManager.TriggerEvent(new GiftBoxChangingEvent(value));

                PlayerPrefs.SetInt("user_giftboxes", value);
                PlayerPrefs.Save();
            }
        }

        internal static void initializeMainUser()
        {
            // Runs once; later calls keep the existing instance.
            if (main == null)
            {
                main = new User();
                // Missing keys fall back to "Anonymous" for id and name, "EN" for language, and
                // null for the rest.
                main.languageCode = PlayerPrefs.GetString("LeanLocalization.CurrentLanguage", "EN");
                main.id = PlayerPrefs.GetString("user_uid", "Anonymous");
                main.displayName = PlayerPrefs.GetString("user_display_name", "Anonymous");
                main.providerId = PlayerPrefs.GetString("user_providerId", null);
                main.providerUid = PlayerPrefs.GetString("user_providerUid", null);
                main.email = PlayerPrefs.GetString("user_email", null);
                main.country = PlayerPrefs.GetString("user_country", null);
                main.isAdmin = PlayerPrefs.GetInt("user_isAdmin", 0) == 1;
                main.facebookId = PlayerPrefs.GetString("user_facebook_id", null);
                Log("uid = " + main.id + ", displayName = " + main.displayName);
            }
        }

        internal bool isGoogleUser()
        {
            // Ordinal comparison that is false when providerId is null.
            return "Google".Equals(providerId);
        }

        internal bool isFacebookUser()
        {
            return "Facebook".Equals(providerId);
        }

        /* Save the current signed-in user's data to PlayerPrefs */
        internal void saveUserData()
        {
            // Stars and diamonds are written back from their own PlayerPrefs values; languageCode
            // and gift boxes are not saved here.
            PlayerPrefs.SetString("user_display_name", displayName);
            PlayerPrefs.SetString("user_uid", id);
            PlayerPrefs.SetString("user_providerId", providerId);
            PlayerPrefs.SetString("user_providerUid", providerUid);
            PlayerPrefs.SetString("user_email", email);
            PlayerPrefs.SetString("user_country", country);
            PlayerPrefs.SetInt("user_stars", stars);
            PlayerPrefs.SetInt("user_diamonds", diamonds);
            PlayerPrefs.SetInt("user_isAdmin", isAdmin ? 1 : 0);
            PlayerPrefs.SetString("user_facebook_id", facebookId);
            PlayerPrefs.Save();
        }

        internal void countStars()
        {
            int starCount = 0;
            // Only positive best-star values count. E.g. songs with 3, 0 and 2 stars give 5.
            foreach (var songData in SongData.songList)
            {
                int songStar = Score.loadBestStars(songData.file);
                if (songStar > 0)
                {
                    starCount += songStar;
                }
            }
            Log("countStars: " + starCount);
            
            // Assigning through the property saves the total and reports it.
            stars = starCount;
        }

        public static bool isSignedIn()
        {
            // Signed in means a non-empty provider uid; this throws if main is null.
            return !string.IsNullOrEmpty(main.providerUid);
        }
        
        public void onSignOut()
        {
            // Acts on main whatever instance it is called on.
            main.id = "Anonymous";
            main.displayName = "Anonymous";
            main.providerId = null;
            main.providerUid = null;
            main.email = null;
            main.country = null;
            // These setters save and report zero right away.
            main.diamonds = 0;
            main.stars = 0;
            main.isAdmin = false;
            main.facebookId = null;
            PlayerPrefs.DeleteKey("user_uid");
            PlayerPrefs.DeleteKey("user_display_name");
            PlayerPrefs.DeleteKey("user_providerId");
            PlayerPrefs.DeleteKey("user_providerUid");
            PlayerPrefs.DeleteKey("user_email");
            PlayerPrefs.DeleteKey("user_country");
            // Per-song keys are built from Score's constants: the best-score prefix plus the file,
            // and the file plus the star suffix.
            PlayerPrefs.DeleteKey(Score.PREFS_BEST_SCORE + SongData.END_LESS);
            PlayerPrefs.DeleteKey("user_stars");
            PlayerPrefs.DeleteKey("user_diamonds");
            PlayerPrefs.DeleteKey("user_isAdmin");
            PlayerPrefs.DeleteKey("user_facebook_id");

            // Each listed ball is set inactive in local storage through BallHelper.
            foreach (var ballData in BallHelper.ballList)
            {
                BallHelper.setInactiveInLocal(ballData);
            }

            foreach (var song in SongData.songList)
            {
                PlayerPrefs.DeleteKey(Score.PREFS_BEST_SCORE + song.file);
                PlayerPrefs.DeleteKey(song.file + Score.PREFS_NUMSTAR);
            }

            foreach (var achievement in AchievementHelper.achievementItemData)
            {
                // Achievement keys are "achievement_" plus the item id.
                PlayerPrefs.DeleteKey("achievement_" + achievement.id);
            }

            PlayerPrefs.Save();
        }
    }
}
