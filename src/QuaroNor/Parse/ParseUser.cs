/*
 * User record from the backend, with conversions to and from the app's User type. castToMainUser
 * copies every field into User.main. It also pushes purchased balls, unlocked songs and
 * achievements to their local helpers, then saves. castToUser copies only the id, name and
 * provider fields; fromMainUser copies those plus country.
 */
using System.Collections.Generic;

namespace QuaroNor.Parse
{
    public class ParseUser
    {
        public string objectId;
        public string displayName;
        public string providerId;
        public string providerUid;
        public string email;
        public bool isAdmin;
        public List<int> purchasedBalls;
        public List<string> unlockedSongs;
        public string country;
        public int diamonds;
        public string facebookId;
        public Dictionary<string, AchievementStatus> achievements;

        internal void castToMainUser()
        {
            User mainUser = User.main;
            mainUser.id = this.objectId;
            mainUser.displayName = this.displayName;
            mainUser.providerId = this.providerId;
            mainUser.providerUid = this.providerUid;
            mainUser.email = this.email;
            mainUser.isAdmin = this.isAdmin;
            BallHelper.setActiveInLocal(purchasedBalls);
            SongHelper.unlockAdSongsInLocal(this.unlockedSongs);
            AchievementHelper.updateAchievementsInLocal(achievements);
            mainUser.country = this.country;
            mainUser.diamonds = this.diamonds;
            mainUser.facebookId = facebookId;
            // Saving comes after all assignments, so the saved data includes every field copied
            // above.
            mainUser.saveUserData();
        }

        /// <summary>
        /// The returned User keeps its default values for everything except id, display name and
        /// the two provider fields.
        /// </summary>
        internal User castToUser()
        {
            return new User() { id = this.objectId, displayName = this.displayName, providerUid = this.providerUid, providerId = this.providerId };
        }

        public static ParseUser fromMainUser()
        {
            return new ParseUser() { country = User.main.country, objectId = User.main.id, displayName = User.main.displayName, providerId = User.main.providerId, providerUid = User.main.providerUid };
        }
    }
}
