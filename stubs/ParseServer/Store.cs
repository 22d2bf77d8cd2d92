// Stand-in for the game's Parse cloud-function server (stubs/ParseServer): in-memory store and one handler per cloud function of src/ParseClient.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ParseServer
{
    /// <summary>Field names as in src/QuaroNor/Parse/ParseUser.cs (the full user a player gets back about himself).</summary>
    public class User
    {
        public string objectId;
        public string displayName;
        public string providerId;
        public string providerUid;
        public string email;
        public bool isAdmin;
        public List<int> purchasedBalls = new List<int>();
        public List<string> unlockedSongs = new List<string>();
        public string country;
        public int diamonds;
        public string facebookId;
        public Dictionary<string, AchievementStatus> achievements = new Dictionary<string, AchievementStatus>();
        [JsonIgnore] public string username;

        /// <summary>What other players see in a leaderboard row (name, avatar ids, flag).</summary>
        public object publicView()
        {
            return new { objectId, displayName, providerId, providerUid, country, facebookId };
        }
    }

    public class AchievementStatus
    {
        public int p;
        public bool s;
    }

    class SongRecord
    {
        public string uid, key, songId;
        public int score, stars;
        public long order;
    }

    class ChallengeEntry
    {
        public string uid;
        public long challengeId;
        public int score1, score2, score3, completion;
        public bool claimed;
        public long order;
        public int total { get { return score1 + score2 + score3; } }
    }

    class Challenge
    {
        public long challengeId;
        public int index;
        public List<string> songIds = new List<string>();
        public double endsAfterSeconds;
        public DateTime end;
    }

    public class Store
    {
        const int LEADERBOARD_SIZE = 100;
        const int CODE_NOT_FOUND = 101;
        const int CODE_CLOUD_ERROR = 141;
        const int CODE_NOT_ENOUGH_DIAMOND = 1010;
        static readonly TimeSpan CHALLENGE_GRACE = TimeSpan.FromSeconds(60);
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        readonly string baseUrl;
        readonly List<JObject> songs;
        readonly JObject seed;
        readonly List<Challenge> challenges = new List<Challenge>();
        readonly HashSet<string> adminEmails;
        /// <summary>
        /// Users, records and challenge entries live only in these in-memory collections and are
        /// lost when the process ends, unlike Parse Server, which keeps its objects in a database.
        /// </summary>
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, User> usersByName = new Dictionary<string, User>();
        readonly List<SongRecord> records = new List<SongRecord>();
        readonly List<ChallengeEntry> challengeEntries = new List<ChallengeEntry>();
        readonly Dictionary<string, Func<JObject, object>> functions;
        long counter;

        public Store(JObject seed, string baseUrl)
        {
            this.seed = seed;
            this.baseUrl = baseUrl;
            songs = objects(seed["songs"]);
            adminEmails = new HashSet<string>((seed["adminEmails"] as JArray ?? new JArray()).Select(t => t.ToString()), StringComparer.OrdinalIgnoreCase);
            DateTime start = DateTime.UtcNow;
            foreach (JObject c in objects(seed["challenges"]))
            {
                var ch = c.ToObject<Challenge>();
                if (ch.songIds.Count != 3) throw new Exception("challenge " + ch.challengeId + " needs three songIds");
                ch.end = start.AddSeconds(ch.endsAfterSeconds);
                challenges.Add(ch);
            }
            challenges.Sort((a, b) => a.end.CompareTo(b.end));

            functions = new Dictionary<string, Func<JObject, object>>
            {
                { "signup", signup },
                { "updateUserCountry", b => { var u = user(b); u.country = Args.str(b, "country"); return u; } },
                { "updateUserFacebookId", b => { var u = user(b); u.facebookId = Args.str(b, "facebookId"); return u; } },
                { "updateUserInfo", updateUserInfo },
                { "updateNewSongRecord", updateNewSongRecord },
                { "getSongRecords", b => { var u = user(b); return records.Where(r => r.uid == u.objectId).OrderByDescending(r => r.score).Select(recordView).ToList(); } },
                { "updateUserDiamond", updateUserDiamond },
                { "setUserPurchasedBalls", b => { var u = user(b); u.purchasedBalls = Args.list(b, "ballIds").Select(s => (int)double.Parse(s, CultureInfo.InvariantCulture)).Distinct().ToList(); return u; } },
                { "addPurchasedBall", b => { var u = user(b); int id = Args.num(b, "ballId"); if (!u.purchasedBalls.Contains(id)) u.purchasedBalls.Add(id); return u; } },
                { "setUserUnlockedSongs", b => { var u = user(b); u.unlockedSongs = Args.list(b, "songIds").Distinct().ToList(); return u; } },
                { "addUnlockedSongs", b => { var u = user(b); string id = Args.required(b, "songId"); if (!u.unlockedSongs.Contains(id)) u.unlockedSongs.Add(id); return u; } },
                { "updateUserAchievement", updateUserAchievement },
                { "updateUserAchievements", updateUserAchievements },
                { "setUserAchievements", setUserAchievements },
                { "getSongList", b => songs.Where(s => (bool?)s["testing"] != true).Select(songView).ToList() },
                { "getSongListForTesting", b => songs.Select(songView).ToList() },
                { "getIAPProducts", b => seed["iapProducts"] ?? new JArray() },
                { "getIAPProductsForIOS", b => seed["iapProductsIOS"] ?? new JArray() },
                { "getLanguageRevision", b => objects(seed["languages"]).Select(languageView).ToList() },
                { "getWorldLeaderboard", b => leaderboard(b, r => true) },
                { "getCountryLeaderboard", getCountryLeaderboard },
                { "getFriendLeaderboard", getFriendLeaderboard },
                { "getChallengeRemainingTime", getChallengeRemainingTime },
                { "getCurrentChallengeDataWithRecord", b => { var cur = currentChallenge(); return cur != null ? challengeData(cur, Args.str(b, "uid"), true) : noChallengeData(); } },
                { "getChallengeDataOldBeforeNew", getChallengeDataOldBeforeNew },
                { "getChallengeRecords", b => { long id = Args.lng(b, "challengeId"); return topEntries(id).Select(challengeRecordView).ToList(); } },
                { "updateChallengeRecord", b => challengeRecordView(updateChallengeEntry(b)) },
                { "updateChallengeRecord_v2", b => { var e = updateChallengeEntry(b); return new { myRecord = challengeRecordView(e), records = topEntries(e.challengeId).Select(challengeRecordView).ToList() }; } },
                { "setClaimedToRecord", setClaimedToRecord },
            };
        }

        public object call(string name, JObject body)
        {
            Func<JObject, object> fn;
            if (!functions.TryGetValue(name, out fn)) throw new ParseError(CODE_CLOUD_ERROR, "Invalid function: \"" + name + "\"");
            return fn(body);
        }

        // ---------- users ----------

        User user(JObject b)
        {
            string uid = Args.required(b, "uid");
            User u;
            if (!users.TryGetValue(uid, out u)) throw new ParseError(CODE_NOT_FOUND, "User not found: " + uid);
            return u;
        }

        /// <summary>201 and a new user, or 202 and the stored user when the username exists (the stored data wins).</summary>
        object signup(JObject b)
        {
            string providerId = Args.required(b, "providerId");
            string providerUid = Args.required(b, "providerUid");
            string username = Args.str(b, "username");
            if (string.IsNullOrEmpty(username)) username = providerId + ":" + providerUid;
            User u;
            if (usersByName.TryGetValue(username, out u)) return new { code = 202, user = u };
            // The objectId here is "U" plus the user count in nine digits (U000000001 for the
            // first user), so ids are sequential and start over with each run, unlike Parse
            // Server, which gives each new object a random ten-character alphanumeric id.
            u = new User
            {
                objectId = "U" + (users.Count + 1).ToString("D9", CultureInfo.InvariantCulture),
                username = username,
                displayName = Args.str(b, "displayName"),
                providerId = providerId,
                providerUid = providerUid,
                email = Args.str(b, "email"),
                country = Args.str(b, "country"),
                facebookId = Args.str(b, "facebookId"),
                diamonds = Math.Max(0, Args.num(b, "diamonds")),
            };
            u.isAdmin = u.email != null && adminEmails.Contains(u.email);
            users[u.objectId] = u;
            usersByName[username] = u;
            return new { code = 201, user = u };
        }

        /// <summary>{uid, data: signup dictionary}: profile fields only; diamonds, username and password are ignored.</summary>
        object updateUserInfo(JObject b)
        {
            User u = user(b);
            var data = b["data"] as JObject ?? new JObject();
            string v;
            if ((v = Args.str(data, "displayName")) != null) u.displayName = v;
            if ((v = Args.str(data, "providerId")) != null) u.providerId = v;
            if ((v = Args.str(data, "providerUid")) != null) u.providerUid = v;
            if ((v = Args.str(data, "email")) != null) u.email = v;
            if ((v = Args.str(data, "facebookId")) != null) u.facebookId = v;
            if ((v = Args.str(data, "country")) != null) u.country = v;
            return u;
        }

        object updateUserDiamond(JObject b)
        {
            User u = user(b);
            int amount = Args.num(b, "amount");
            if (u.diamonds + amount < 0)
            {
                throw new ParseError(CODE_NOT_ENOUGH_DIAMOND, new { current = u.diamonds, amount, message = "Not enough diamonds: " + u.diamonds + " + (" + amount + ") < 0" });
            }
            u.diamonds += amount;
            return u;
        }

        object updateUserAchievement(JObject b)
        {
            User u = user(b);
            string id = Args.required(b, "achievementId");
            AchievementStatus st;
            if (!u.achievements.TryGetValue(id, out st)) u.achievements[id] = st = new AchievementStatus();
            st.p = Args.num(b, "progress", st.p);
            if (Args.flag(b, "isClaimed")) st.s = true;
            return u;
        }

        /// <summary>{uid, achievements: [{id, progress}]}: sets the progress, keeps the claimed flag.</summary>
        object updateUserAchievements(JObject b)
        {
            User u = user(b);
            foreach (JObject a in objects(b["achievements"]))
            {
                string id = Args.required(a, "id");
                AchievementStatus st;
                if (!u.achievements.TryGetValue(id, out st)) u.achievements[id] = st = new AchievementStatus();
                st.p = Args.num(a, "progress", st.p);
            }
            return u;
        }

        /// <summary>{achievements: {id: {p, s}}, uid}: replaces the whole map.</summary>
        object setUserAchievements(JObject b)
        {
            User u = user(b);
            var map = new Dictionary<string, AchievementStatus>();
            var obj = b["achievements"] as JObject;
            if (obj != null)
            {
                foreach (var prop in obj.Properties())
                {
                    var st = prop.Value as JObject ?? new JObject();
                    map[prop.Name] = new AchievementStatus { p = Args.num(st, "p"), s = Args.flag(st, "s") };
                }
            }
            u.achievements = map;
            return u;
        }

        // ---------- song records and leaderboards ----------

        /// <summary>Leaderboards are asked for "encrypted/&lt;id&gt;", records may come with or without the prefix.</summary>
        static string songKey(string songId)
        {
            return songId.StartsWith("encrypted/", StringComparison.Ordinal) ? songId.Substring("encrypted/".Length) : songId;
        }

        /// <summary>Keeps the best score and the best stars per user and song; answers the stored Record.</summary>
        object updateNewSongRecord(JObject b)
        {
            User u = user(b);
            string songId = Args.required(b, "songId");
            int score = Args.num(b, "score"), stars = Math.Max(0, Math.Min(3, Args.num(b, "stars")));
            string key = songKey(songId);
            var r = records.FirstOrDefault(x => x.uid == u.objectId && x.key == key);
            if (r == null)
            {
                r = new SongRecord { uid = u.objectId, key = key, songId = songId, score = score, stars = stars, order = ++counter };
                records.Add(r);
            }
            else
            {
                if (score > r.score) { r.score = score; r.order = ++counter; }
                r.stars = Math.Max(r.stars, stars);
                r.songId = songId;
            }
            return recordView(r);
        }

        object recordView(SongRecord r)
        {
            return new { user = users[r.uid].publicView(), songId = r.songId, score = r.score, stars = r.stars };
        }

        /// <summary>Records of the song (body "songId") passing the filter, best score first (ties: who got it first), top 100.</summary>
        List<object> leaderboard(JObject b, Func<User, bool> filter)
        {
            string key = songKey(Args.required(b, "songId"));
            return records.Where(r => r.key == key && r.score > 0 && filter(users[r.uid]))
                .OrderByDescending(r => r.score).ThenBy(r => r.order)
                .Take(LEADERBOARD_SIZE).Select(recordView).ToList();
        }

        object getCountryLeaderboard(JObject b)
        {
            string cc = Args.str(b, "countryCode");
            if (string.IsNullOrEmpty(cc)) return new List<object>();
            return leaderboard(b, u => string.Equals(u.country, cc, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>{facebookIds, songId}: users whose facebookId (or Facebook providerUid) is listed; the client adds its own id.</summary>
        object getFriendLeaderboard(JObject b)
        {
            var ids = new HashSet<string>(Args.list(b, "facebookIds"));
            return leaderboard(b, u => (u.facebookId != null && ids.Contains(u.facebookId))
                || ("Facebook".Equals(u.providerId) && u.providerUid != null && ids.Contains(u.providerUid)));
        }

        // ---------- seed views ----------

        string absolute(string url)
        {
            if (string.IsNullOrEmpty(url) || url.StartsWith("http://") || url.StartsWith("https://")) return url;
            return baseUrl + url.TrimStart('/');
        }

        JObject findSong(string songId)
        {
            return songs.FirstOrDefault(s => (string)s["songId"] == songId);
        }

        object songView(JObject seedSong)
        {
            var s = (JObject)seedSong.DeepClone();
            s.Remove("duration");
            s.Remove("testing");
            foreach (string f in new[] { "urlAudio", "urlTrack", "baseUrl", "baseUrl2", "baseUrl3", "baseUrl4" })
            {
                if (s[f] != null && s[f].Type == JTokenType.String) s[f] = absolute((string)s[f]);
            }
            return s;
        }

        object languageView(JObject seedLanguage)
        {
            var l = (JObject)seedLanguage.DeepClone();
            l.Remove("text");
            if (l["file"] is JObject file && file["url"] != null) file["url"] = absolute((string)file["url"]);
            return l;
        }

        /// <summary>
        /// The song's track: {"duration": s, "tracks": [{"notes": [{"time": s, "side": 0|1}], "checkPoints": [i, i, i]}]}.
        /// Deterministic from the song id: a note every 0.5-0.7 s from 1 s to duration - 0.5 s; the side
        /// flips on three notes out of four; checkpoints at the notes n/3, 2n/3 and the last. A song
        /// that is not in the seed (a pushed one) lasts 20 s.
        /// </summary>
        public string trackFile(string songId)
        {
            JObject song = findSong(songId);
            double duration = (double?)song?["duration"] ?? 20.0;
            uint h = 2166136261;
            foreach (char ch in songId) { h ^= ch; h *= 16777619; }
            var notes = new List<object>();
            int side = (int)(h & 1);
            for (double t = 1.0; t <= duration - 0.5; )
            {
                notes.Add(new { time = Math.Round(t, 2), side });
                h = h * 1664525 + 1013904223;
                t += 0.5 + ((h >> 16) % 3) * 0.1;
                if (((h >> 8) & 3) != 0) side = 1 - side;
            }
            int n = notes.Count;
            var checkPoints = new[] { Math.Max(0, n / 3 - 1), Math.Max(0, 2 * n / 3 - 1), n - 1 };
            return Program.json(new { duration, tracks = new[] { new { notes, checkPoints } } });
        }

        public string languageFile(string code)
        {
            var l = objects(seed["languages"]).FirstOrDefault(x => string.Equals((string)x["languageCode"], code, StringComparison.OrdinalIgnoreCase));
            return l == null ? null : (string)l["text"] ?? "";
        }

        // ---------- weekly challenge ----------

        /// <summary>The first challenge that has not ended yet.</summary>
        Challenge currentChallenge()
        {
            DateTime now = DateTime.UtcNow;
            return challenges.FirstOrDefault(c => c.end > now);
        }

        /// <summary>The last challenge that has ended.</summary>
        Challenge oldChallenge()
        {
            DateTime now = DateTime.UtcNow;
            return challenges.LastOrDefault(c => c.end <= now);
        }

        long oldChallengeId()
        {
            var old = oldChallenge();
            return old == null ? 0 : old.challengeId;
        }

        object getChallengeRemainingTime(JObject b)
        {
            var cur = currentChallenge();
            if (cur == null) return new { remainingTime = -1L, challengeId = 0L, oldChallengeId = oldChallengeId() };
            return new { remainingTime = remainingMs(cur), challengeId = cur.challengeId, oldChallengeId = oldChallengeId() };
        }

        static long remainingMs(Challenge c)
        {
            return Math.Max(0L, (long)(c.end - DateTime.UtcNow).TotalMilliseconds);
        }

        ChallengeEntry entry(long challengeId, string uid)
        {
            return uid == null ? null : challengeEntries.FirstOrDefault(e => e.challengeId == challengeId && e.uid == uid);
        }

        List<ChallengeEntry> topEntries(long challengeId)
        {
            return challengeEntries.Where(e => e.challengeId == challengeId && users.ContainsKey(e.uid))
                .OrderByDescending(e => e.total).ThenBy(e => e.order).Take(LEADERBOARD_SIZE).ToList();
        }

        object challengeRecordView(ChallengeEntry e)
        {
            return new
            {
                user = users[e.uid].publicView(),
                challengeId = e.challengeId.ToString(CultureInfo.InvariantCulture),
                score1 = e.score1, score2 = e.score2, score3 = e.score3, totalScores = e.total
            };
        }

        /// <summary>ChallengeData (src/QuaroNor/Parse/ChallengeData.cs) of a challenge, with the user's own record when uid is given.</summary>
        JObject challengeData(Challenge c, string uid, bool isCurrent)
        {
            ChallengeEntry mine = entry(c.challengeId, uid);
            var data = new
            {
                song1 = songOrId(c.songIds[0]),
                song2 = songOrId(c.songIds[1]),
                song3 = songOrId(c.songIds[2]),
                challengeId = c.challengeId,
                oldChallengeId = oldChallengeId(),
                remainingTime = isCurrent ? remainingMs(c) : 0L,
                rewards = seed["challengeRewards"] ?? new JArray(),
                records = topEntries(c.challengeId).Select(challengeRecordView).ToList(),
                myRecord = mine == null ? null : (object)new { score1 = mine.score1, score2 = mine.score2, score3 = mine.score3 },
                isCurrent,
                endTimeString = c.end.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                isClaimedOldRecord = false,
                index = c.index,
                completion = mine == null ? 0 : mine.completion,
                isFinal = !isCurrent,
                isClaimed = mine != null && mine.claimed,
            };
            return JObject.FromObject(data, serializer);
        }

        object songOrId(string songId)
        {
            JObject s = findSong(songId);
            return s != null ? songView(s) : new JObject { { "songId", songId } };
        }

        /// <summary>challengeId 0 tells the client there is no challenge (it then answers null).</summary>
        JObject noChallengeData()
        {
            return JObject.FromObject(new { challengeId = 0L, oldChallengeId = oldChallengeId(), remainingTime = -1L, isCurrent = false }, serializer);
        }

        /// <summary>The ended challenge while the user has an unclaimed record in it, else the current one.</summary>
        object getChallengeDataOldBeforeNew(JObject b)
        {
            string uid = user(b).objectId;
            Challenge old = oldChallenge(), cur = currentChallenge();
            if (old != null)
            {
                var mine = entry(old.challengeId, uid);
                if (mine != null && !mine.claimed) return challengeData(old, uid, false);
            }
            if (cur != null) return challengeData(cur, uid, true);
            return old != null ? challengeData(old, uid, false) : noChallengeData();
        }

        /// <summary>uid, challengeId, score1-3, completion: keeps each song's best score and the best completion.</summary>
        ChallengeEntry updateChallengeEntry(JObject b)
        {
            User u = user(b);
            long id = Args.lng(b, "challengeId");
            Challenge c = challenges.FirstOrDefault(x => x.challengeId == id);
            if (c == null) throw new ParseError(CODE_NOT_FOUND, "Challenge not found: " + id);
            if (DateTime.UtcNow > c.end + CHALLENGE_GRACE) throw new ParseError(CODE_CLOUD_ERROR, "Challenge " + id + " has ended");
            var e = entry(id, u.objectId);
            if (e == null)
            {
                e = new ChallengeEntry { uid = u.objectId, challengeId = id };
                challengeEntries.Add(e);
            }
            int before = e.total;
            e.score1 = Math.Max(e.score1, Args.num(b, "score1"));
            e.score2 = Math.Max(e.score2, Args.num(b, "score2"));
            e.score3 = Math.Max(e.score3, Args.num(b, "score3"));
            e.completion = Math.Max(e.completion, Args.num(b, "completion"));
            if (e.order == 0 || e.total > before) e.order = ++counter;
            return e;
        }

        /// <summary>uid, challengeId: marks the user's record of that (ended) challenge claimed; answers the current ChallengeData.</summary>
        object setClaimedToRecord(JObject b)
        {
            User u = user(b);
            long id = Args.lng(b, "challengeId");
            var e = entry(id, u.objectId);
            if (e == null) throw new ParseError(CODE_NOT_FOUND, "No record of user " + u.objectId + " in challenge " + id);
            var cur = currentChallenge();
            if (cur != null && cur.challengeId == id) throw new ParseError(CODE_CLOUD_ERROR, "Challenge " + id + " is still running");
            bool wasClaimed = e.claimed;
            e.claimed = true;
            JObject data = cur != null ? challengeData(cur, u.objectId, true) : noChallengeData();
            data["isClaimedOldRecord"] = wasClaimed;
            return data;
        }

        static List<JObject> objects(JToken t)
        {
            return (t as JArray ?? new JArray()).OfType<JObject>().ToList();
        }
    }
}
