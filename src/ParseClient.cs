/*
 * Keeps local game progress (scores, stars, diamonds, balls, ad-unlocked songs, achievements,
 * challenge results) in step with named server functions called through ParseConnection. Most
 * requests are wrapped in a DelegateAction and added to the shared static sendingQueue, and each
 * of those calls its onComplete from both the success and error handlers. A few calls go straight
 * to ParseConnection instead: signup, updateUserDiamond, getSongListFromServer,
 * getFriendLeaderboard, getChallengeRemainingTime and setClaimedToRecord. Responses are JSON,
 * usually read from a "result" key, and are written back into User.main, Score, SongData,
 * BallHelper, ChallengeHelper or PlayerPrefs caches. Diamond amounts that fail to reach the server
 * build up in unupdatedDiamonds, are persisted, and are added to the next diamond update.
 */
using System;
using System.Collections.Generic;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.UI;
using Pathfinding.Serialization.JsonFx;
using TapBattle;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class ParseClient
{

    /// <summary>
    /// Result codes handed to Callback. Signup reports 141 on request failure, 200 for an existing
    /// account with no local progress and 201 for a new account. For an existing account with local
    /// progress, it first reports 202, then either 250 or 140 depending on the dialog choice.
    /// </summary>
    public const int CODE_PARSE_CLOUD_ERROR = 141;
    public const int CODE_PARSE_CLOUD_SUCCESS = 200;
    public const int CODE_PARSE_FIRST_LOGIN = 201;
    public const int CODE_USER_EXISTED = 202;
    public const int CODE_ACCEPTED_LOGIN = 250;
    public const int CODE_DENIED_LOGIN = 140;

    /// <summary>
    /// Receives one of the CODE_ constants above, possibly twice for one signup when the overwrite
    /// dialog is shown.
    /// </summary>
    public delegate void Callback(int code);

    /// <summary>
    /// Shared by every method that builds a DelegateAction, so those requests are handed to one
    /// ActionQueue rather than sent directly.
    /// </summary>
    static ActionQueue sendingQueue = new ActionQueue();

    /// <summary>
    /// Read once when the class is initialised. It holds the diamond amount whose updates failed to
    /// reach the server and is written back to the same key after each diamond response.
    /// </summary>
    static int unupdatedDiamonds = PlayerPrefs.GetInt("ATTL_update_diamond", 0);

    /// <summary>
    /// Routes all messages from this class through Utils.Log under the "ParseClient" tag.
    /// </summary>
    static void Log(System.Object message)
    {
        Utils.Log("ParseClient", message);
    }

    /// <summary>
    /// Adds username, password, diamonds and sometimes country into the caller's own dictionary.
    /// Because Dictionary.Add throws on an existing key, each call needs a dictionary that does not
    /// already hold those keys.
    /// </summary>
    public static void signup(Dictionary<String, String> userParams, Callback callback)
    {
        string[] requiredParams = { "providerId", "providerUid", "displayName" };
        foreach (string rp in requiredParams)
        {
            // A missing required key logs an error and returns without invoking callback, so the
            // caller gets no result at all in that case.
            if (!userParams.ContainsKey(rp))
            {
                Debug.LogError("signup pamams missing: requires " + string.Join(", ", requiredParams));
                return;
            }
        }
        // The account key is the email when one is given; otherwise it is providerId followed
        // directly by providerUid. For example, "fb" and "123" give "fb123".
        string accountKey = userParams.ContainsKey("email") ? userParams["email"] : userParams["providerId"] + userParams["providerUid"];
        // Username and password are MD5 digests of the account key behind different fixed
        // prefixes. The same key always yields the same credentials, whichever device signs up.
        string username = Utils.Md5Sum("ruby_u_" + accountKey);
        string password = Utils.Md5Sum("ruby_p_" + accountKey);
        userParams.Add("username", username);
        userParams.Add("password", password);
        // The current local diamond count goes up with the signup request.
        userParams.Add("diamonds", User.main.diamonds.ToString());
        string countryCode = RegionHelper.getCountryCode();
        // The country is only sent when RegionHelper returns a non-empty code.
        if (!string.IsNullOrEmpty(countryCode))
        {
            userParams.Add("country", countryCode);
        }
        Log("begin signup: username = " + username);
        ParseConnection.sendRequest("signup", userParams).OnSuccess(response =>
        {
            var signupResponse = JsonReader.Deserialize<SignupResponseSuccess>(response);
            // Only code 202 takes the existing-account branch; every other code in a successful
            // response, expected or not, is handled as a brand-new user.
            if (signupResponse.result.code == CODE_USER_EXISTED)
            {
                Log("signup: username existed: ");
                // With local diamonds or stars, the player must confirm replacing local data.
                // Callback gets 202 first, then 140 on "No" or 250 on "Yes", so callers can see
                // two codes for one signup.
                if (hasLocalData())
                {
                    callback(CODE_USER_EXISTED);
                    DialogUtil.showDialog2Buttons("Warning", "This account already exists, your local data will be replaced by account data. Do you want to continue?", "No", "Yes")
                        .setOnButton1Click(delegate { callback(CODE_DENIED_LOGIN); })
                        .setOnButton2Click(delegate
                        {
                            // Server data replaces local data here.
                            // updateUserRecordsFromServerToLocal and updateUserInfo read
                            // User.main.id only when their queued actions run.
                            signupResponse.result.user.castToMainUser();
                            updateUserRecordsFromServerToLocal();
                            callback(CODE_ACCEPTED_LOGIN);
                            AuthListener.notifyOnLoggedIn();
                            // Sends userParams as it now stands, including the generated username,
                            // password and diamonds added above.
                            updateUserInfo(userParams);

                            OneSignal.SendTag("uid", signupResponse.result.user.objectId);
                        });
                }
                else
                {
                    // Without local progress there is nothing to lose, so the server account is
                    // adopted without a prompt and callback gets 200.
                    signupResponse.result.user.castToMainUser();
                    updateUserRecordsFromServerToLocal();
                    callback(CODE_PARSE_CLOUD_SUCCESS);
                    AuthListener.notifyOnLoggedIn();
                    updateUserInfo(userParams);

                    OneSignal.SendTag("uid", signupResponse.result.user.objectId);
                }
            }
            else
            {
                Log("signup: new user: ");

				// The new account's id and profile fields are copied into User.main and saved
				// first. The four push methods below read User.main.id when their queued actions
				// run.
				User.main.id = signupResponse.result.user.objectId;
				User.main.displayName = userParams["displayName"];
				User.main.providerId = userParams["providerId"];
				User.main.providerUid = userParams["providerUid"];
				if (userParams.ContainsKey("email"))
				{
					User.main.email = userParams["email"];
				}
				if (userParams.ContainsKey("facebookId"))
				{
					User.main.facebookId = userParams["facebookId"];
				}
				User.main.saveUserData();

				// Pushes local scores, purchased balls, achievements and ad-unlocked songs to the
				// new account, each as one or more queued requests.
				updateUserRecordsFromLocalToServer();
                updatePurchasedBallsFromLocalToServer();
                updateAchievementsFromLocalToServer();
                updateUnlockedSongsFromLocalToServer();
                callback(CODE_PARSE_FIRST_LOGIN);
                AuthListener.notifyOnLoggedIn();

                OneSignal.SendTag("uid", signupResponse.result.user.objectId);
            }
        }).OnError((string reason, string error) =>
        {
            // On failure callback gets 141; the keys already added to userParams stay in the
            // caller's dictionary.
            Log("signup: reason = " + reason + ", error = " + error);
            callback(CODE_PARSE_CLOUD_ERROR);
        });
    }

	/// <summary>
	/// Sends the device's country only when it differs from the last code the server accepted.
	/// Example: a stored "US" and a current "US" send nothing, while a current "DE" queues one
	/// request.
	/// </summary>
	internal static void checkToUpdateCountryCode()
	{
		if (!User.isSignedIn())
		{
			return;
		}
		// Defaults to null when nothing has been stored yet, so any non-empty current code counts
		// as changed on the first run.
		string lastUpdatedCountryCode = PlayerPrefs.GetString("last_updated_country_code", null);
		string currentCountryCode = RegionHelper.getCountryCode();
		if (!string.IsNullOrEmpty(currentCountryCode) && !currentCountryCode.Equals(lastUpdatedCountryCode))
		{
			var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
			{
				ParseConnection.sendRequest("updateUserCountry", new Dictionary<string, string>() {
					{ "uid", User.main.id},
					{ "country", currentCountryCode}
				}).OnSuccess(response =>
				{
					onComplete();
					// The code is stored only after success; after a failed request the stored
					// value is unchanged, so the next call tries again.
					PlayerPrefs.SetString("last_updated_country_code", currentCountryCode);
					PlayerPrefs.Save();
				}).OnError((reason, error) =>
				{
					onComplete();
				});
			});
			sendingQueue.enqueue(delegateAction);
		}
	}

    /// <summary>
    /// Wraps the uid and the whole parameter dictionary in one JSON body sent through the
    /// upload-handler variant. The response is ignored apart from signalling completion.
    /// </summary>
    static void updateUserInfo(Dictionary<String, String> userParams)
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            var req = new UserInfoRequest()
            {
                uid = User.main.id,
                data = userParams
            };
            var jsonParams = JsonWriter.Serialize(req);
            ParseConnection.sendRequestWithUploadHandler("updateUserInfo", jsonParams).OnSuccess(response =>
            {
                onComplete();
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    static bool hasLocalData()
    {
        // Any positive diamond or star count counts as local progress worth protecting from
        // overwrite.
        return User.main.diamonds > 0 || User.main.stars > 0;
    }

    /// <summary>
    /// Queues one updateNewSongRecord request per song in SongData.songList whose stored best score
    /// is above zero; songs scoring 0 are skipped.
    /// </summary>
    static void updateUserRecordsFromLocalToServer()
    {
        foreach (var songData in SongData.songList)
        {
            var score = Score.loadBestScore(songData.file);
            if (score > 0)
            {
                Log("updateUserRecordsFromLocalToServer: " + songData.file + " - " + score);
                updateNewSongRecord(songData.file, score, Score.loadBestStars(songData.file));
            }
        }
    }

    /// <summary>
    /// Sends one song's score and stars and gets the server's stored record back. The local copy is
    /// only raised, never lowered. Example: sending 900 and 2 stars, then receiving 1000 and 2
    /// stars, saves score 1000 and stars 2 and clears the friend-rank cache. Receiving 800 changes
    /// nothing.
    /// </summary>
    public static void updateNewSongRecord(string songId, int score, int stars)
    {
        // Signed-out players get no request and no queue entry.
        if (!User.isSignedIn())
        {
            return;
        }

        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            var requestParams = new Dictionary<string, string>();
            requestParams.Add("uid", User.main.id);
            requestParams.Add("songId", songId);
            requestParams.Add("score", score.ToString());
            requestParams.Add("stars", stars.ToString());
            ParseConnection.sendRequest("updateNewSongRecord", requestParams).OnSuccess(response =>
            {
                onComplete();
                // The body is expected as {"result": Record}.
                var dict = JsonReader.Deserialize<Dictionary<string, Record>>(response);
                Record record = dict["result"];
                if (record.stars > stars || record.score > score)
                {
                    // The friend-rank cache key uses the songId the server returned, while the
                    // score and stars are saved under the songId that was sent.
                    Score.deleteCacheOfFriendRank(record.songId);
                    Score.checkToSaveScore(songId, record.score);
                    Score.saveBestStars(songId, record.stars);
                }
                
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Replaces local song records with the server's. All local records for known songs are deleted
    /// first, so a song the server has no record for ends up with none locally.
    /// </summary>
    static void updateUserRecordsFromServerToLocal()
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("getSongRecords", "uid", User.main.id).OnSuccess(response =>
            {
                // onComplete runs before parsing, so the queue is released even if the parsing
                // below throws.
                onComplete();
                try
                {
                    // Deserialising happens before any deletion, so a parse failure leaves local
                    // records untouched and listeners are not notified.
                    RecordResponseSuccess recordResponses = JsonReader.Deserialize<RecordResponseSuccess>(response);
                    var records = recordResponses.result;
                    foreach (var songData in SongData.songList)
                    {
                        Score.deleteRecord(songData.file);
                    }
                    if (records != null && records.Count > 0)
                    {
                        foreach (var record in records)
                        {
                            Log("updateUserRecordsFromServerToLocal: " + record.songId + " - " + record.score);
                            
                            Score.deleteCacheOfFriendRank(record.songId);
                            
                            // Writes the best-score key directly rather than through
                            // Score.checkToSaveScore, so a lower server score overwrites a higher
                            // local one.
                            PlayerPrefs.SetInt("BEST_SCORE" + record.songId, record.score);
                            
                            Score.saveBestStars(record.songId, record.stars);
                        }
                    }
                    
                    // Listeners are told once, after all records are written, including when the
                    // server returned no records.
                    AuthListener.notifyOnSongRecordsUpdated();
                }
                catch
                {
                    Debug.LogWarning("User have no record in the server");
                }
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Sends amount plus any pending unsent diamonds, not queued. Example: pending 5 and amount -3
    /// send 2, and the in-memory pending value is set to 0 before the request.
    /// </summary>
    public static void updateUserDiamond(int amount)
    {
        if (!User.isSignedIn())
        {
            return;
        }
        int addition = unupdatedDiamonds;
        unupdatedDiamonds = 0;
        int amountToSend = amount + addition;
        // The PlayerPrefs pending value is left as it was until a response arrives, so a crash
        // before then keeps the old pending amount on disk.
        ParseConnection.sendRequest("updateUserDiamond", "uid", User.main.id, "amount", amountToSend).OnSuccess(response =>
        {
            try
            {
                var dict = JsonReader.Deserialize<Dictionary<string, ParseUser>>(response);
                var user = dict["result"];
                // The server's total is authoritative and replaces the local count when they
                // differ.
                int diamondsFromServer = user.diamonds;
                Log("updateUserDiamond: diamond from server = " + diamondsFromServer);
                if (diamondsFromServer != User.main.diamonds)
                {
                    User.main.diamonds = diamondsFromServer;
                }

                // Persists whatever is pending at response time. This is 0 unless another call
                // failed in the meantime and added to it.
                PlayerPrefs.SetInt("ATTL_update_diamond", unupdatedDiamonds);
                PlayerPrefs.Save();
            }
            catch (Exception)
            {
            }
        }).OnError((reason, error) =>
        {
            try
            {
                var diError = JsonReader.Deserialize<DiamondResponseError>(error);
                // CODE_NOT_ENOUGH_DIAMOND is an instance field set to 1010. On that code, the
                // local count drops to 0 and the amount sent is not put back into pending.
                if (diError.code == diError.CODE_NOT_ENOUGH_DIAMOND)
                {
                    Log("message = " + diError.error.message + ", diamondsFromServer = " + diError.error.current);
                    User.main.diamonds = 0;
                }
                else
                {
                    // Any other server error returns the whole sent amount to pending and persists
                    // it. Example: a failed send of 2 with pending 0 stores 2.
                    unupdatedDiamonds += amountToSend;
                    PlayerPrefs.SetInt("ATTL_update_diamond", unupdatedDiamonds);
                    PlayerPrefs.Save();
                }
            }
            catch (Exception)
            {
                // An error body that cannot be parsed is handled like a generic failure: the
                // amount is kept pending for the next update.
                Debug.LogError("reason = " + reason + ", error = " + error);
                unupdatedDiamonds += amountToSend;
                
                PlayerPrefs.SetInt("ATTL_update_diamond", unupdatedDiamonds);
                PlayerPrefs.Save();
            }
        });
    }

    /// <summary>
    /// Replaces the server's ball list with every active local ball except id 0. Id 0 is always
    /// left out of the request, and an empty list is still sent.
    /// </summary>
    static void updatePurchasedBallsFromLocalToServer()
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            var request = new PurchasedBallRequest();
            request.ballIds = new List<int>();
            request.uid = User.main.id;
            foreach (BallData bd in BallHelper.ballList)
            {
                if (bd.isActive && bd.id != 0)
                {
                    request.ballIds.Add(bd.id);
                }
            }
            Log("ballIds = " + Utils.stringify(request.ballIds));
            var jsonParams = JsonWriter.Serialize(request);
            Log("jsonParams = " + jsonParams);
            ParseConnection.sendRequestWithUploadHandler("setUserPurchasedBalls", jsonParams).OnSuccess(response =>
            {
                onComplete();
                Log("updatePurchasedBallsFromLocalToServer: response = " + response);
            }).OnError((reason, error) =>
            {
                onComplete();
                Log("updatePurchasedBallsFromLocalToServer: reason = " + reason + ", error = " + error);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// After adding one ball, the full purchased list the server returns is applied to local active
    /// flags and PlayerPrefs is saved.
    /// </summary>
    public static void addPurchasedBall(int ballId)
    {
        if (!User.isSignedIn())
        {
            return;
        }
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("addPurchasedBall", "uid", User.main.id, "ballId", ballId).OnSuccess(response =>
            {
                onComplete();
                var dict = JsonReader.Deserialize<Dictionary<string, ParseUser>>(response);
                var user = dict["result"];
                List<int> purchasedBallsFromServer = user.purchasedBalls;
                Log("addPurchasedBall: purchasedBalls from server = " + Utils.stringify(purchasedBallsFromServer));
                
                BallHelper.setActiveInLocal(purchasedBallsFromServer);
                PlayerPrefs.Save();
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }
    
    /// <summary>
    /// Collects songs of type "ads" that were unlocked by watching ads and replaces the server's
    /// list with them.
    /// </summary>
    static void updateUnlockedSongsFromLocalToServer()
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            var request = new UnlockedSongRequest();
            request.songIds = new List<string>();
            request.uid = User.main.id;
            foreach (SongData item in SongData.songList)
            {
                if (item.type.Equals("ads") && SongHelper.isUnlockedByWatchingAds(item.songId))
                {
                    request.songIds.Add(item.songId);
                }
            }
            // With nothing to send, the action completes at once without a request, so the queue
            // is not held up.
            if (request.songIds.Count == 0)
            {
                onComplete();
                return;
            }
            Log("songIds = " + Utils.stringify(request.songIds));
            var jsonParams = JsonWriter.Serialize(request);
            Log("jsonParams = " + jsonParams);
            ParseConnection.sendRequestWithUploadHandler("setUserUnlockedSongs", jsonParams).OnSuccess(response =>
            {
                onComplete();
                Log("updateUnlockedSongsFromLocalToServer: response = " + response);
            }).OnError((reason, error) =>
            {
                onComplete();
                Log("updateUnlockedSongsFromLocalToServer: reason = " + reason + ", error = " + error);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Adds one unlocked song on the server, then unlocks locally every song in the list the server
    /// returns.
    /// </summary>
    public static void addUnlockedSong(string songId)
    {
        if (!User.isSignedIn())
        {
            return;
        }
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("addUnlockedSongs", "uid", User.main.id, "songId", songId).OnSuccess(response =>
            {
                onComplete();
                var dict = JsonReader.Deserialize<Dictionary<string, ParseUser>>(response);
                var user = dict["result"];
                List<string> unlockedSongsFromServer = user.unlockedSongs;
                Log("addUnlockedSong: unlockedSongs from server = " + Utils.stringify(unlockedSongsFromServer));

                SongHelper.unlockAdSongsInLocal(unlockedSongsFromServer);
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Sends one achievement's progress. The "isClaimed" key is only added when true, so false is
    /// sent as its absence.
    /// </summary>
    public static void updateUserAchievement(string id, int progress, bool isClaimed)
    {
        if (!User.isSignedIn())
        {
            return;
        }

        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            Dictionary<string, string> requestParams = new Dictionary<string, string>()
            {
                { "uid", User.main.id },
                { "achievementId",id},
                { "progress",progress.ToString() }
            };
            if (isClaimed)
            {
                requestParams.Add("isClaimed", "true");
            }
            ParseConnection.sendRequest("updateUserAchievement", requestParams).OnSuccess(response =>
            {
                onComplete();
                Log("updateUserAchievement: " + response);
                // The achievements returned by the server are only logged per id; local
                // achievement state is not changed here.
                var dict = JsonReader.Deserialize<Dictionary<string, ParseUser>>(response);
                var user = dict["result"];
                Dictionary<string, AchievementStatus> achievementsFromServer = user.achievements;
                foreach (string key in achievementsFromServer.Keys)
                {
                    Log("achievement from server: id = " + key
                    + ", progress = " + achievementsFromServer[key].p + ", isClaimed = " + achievementsFromServer[key].s);
                }
                
                PlayerPrefs.Save();
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Body for setUserAchievements: a map from achievement id to its status object, plus uid.
    /// </summary>
    private class AchievementRequest
    {
        public Dictionary<string, AchievementStatus> achievements;
        public string uid;
    }

    /// <summary>
    /// Body for updateUserAchievements: a list of id and progress pairs, plus uid.
    /// </summary>
    private class AchievementProgressRequest
    {
        public class Achievement
        {
            public string id;
            public int progress;
        }
        public string uid;
        public List<Achievement> achievements;
    }

    /// <summary>
    /// Returns early when signed out or given an empty dictionary. The dictionary is read only when
    /// the queued action runs, so entries changed before then are what gets sent.
    /// </summary>
    public static void updateUserAchievements(Dictionary<string, int> sendingAchievements)
    {
        if (!User.isSignedIn() || sendingAchievements.Keys.Count == 0)
        {
            return;
        }
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            var req = new AchievementProgressRequest();
            req.uid = User.main.id;
            req.achievements = new List<AchievementProgressRequest.Achievement>();
            foreach (string key in sendingAchievements.Keys)
            {
                AchievementProgressRequest.Achievement item = new AchievementProgressRequest.Achievement();
                item.id = key;
                item.progress = sendingAchievements[key];
                req.achievements.Add(item);
            }
            var jsonParams = JsonWriter.Serialize(req);
            Log("updateUserAchievements: jsonParams = " + jsonParams);
            ParseConnection.sendRequestWithUploadHandler("updateUserAchievements", jsonParams).OnSuccess(response =>
            {
                onComplete();
                Log("updateUserAchievements: response = " + response);
            }).OnError((reason, error) =>
            {
                onComplete();
                Log("updateUserAchievements: reason = " + reason + ", error = " + error);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Builds a map of every achievement with a local level above 0. p is the level, and s is true
    /// only when "achievement_&lt;id&gt;" is stored as 1. Example: level 3 with a stored 1 gives p
    /// 3, s true.
    /// </summary>
    static void updateAchievementsFromLocalToServer()
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            AchievementRequest request = new AchievementRequest();
            request.uid = User.main.id;
            request.achievements = new Dictionary<string, AchievementStatus>();
            foreach (AchievementItemData achievementItemData in AchievementHelper.achievementItemData)
            {
                int level = achievementItemData.achievement.getLocalLevel();
                if (level > 0)
                {
                    AchievementStatus status = new AchievementStatus();
                    status.p = level;
                    status.s = PlayerPrefs.GetInt("achievement_" + achievementItemData.id, 0) == 1;
                    request.achievements.Add(achievementItemData.id, status); 
                }
            }
            
            // With no levelled achievements, no request is made and the action completes
            // immediately.
            if (request.achievements.Keys.Count > 0)
            {
                var jsonParams = JsonWriter.Serialize(request);
                Log("AchievementRequest: jsonParams = " + jsonParams);
                ParseConnection.sendRequestWithUploadHandler("setUserAchievements", jsonParams).OnSuccess(response =>
                {
                    onComplete();
                    Log("updateAchievementsFromLocalToServer: response = " + response);
                }).OnError((reason, error) =>
                {
                    onComplete();
                    Log("updateAchievementsFromLocalToServer: reason = " + reason + ", error = " + error);
                });
            }
            else
            {
                onComplete();
            }
        });
        sendingQueue.enqueue(delegateAction);
    }
    
    /// <summary>
    /// Refreshes the song list directly, not through the queue. Admin users call the testing
    /// endpoint. The app version is sent with dots removed, so "1.2.3" becomes "123".
    /// </summary>
    public static void getSongListFromServer()
    {
        Log("getSongListFromServer");
        string apiEndpoint = User.main.isAdmin ? "getSongListForTesting" : "getSongList";
        ParseConnection.sendRequest(apiEndpoint, "appVersion", Application.version.Replace(".", string.Empty),"bin_format", "true").OnSuccess(response =>
        {
            try
            {
                List<SongData> songList = SongData.parseSongListFromServer(response);
                Log("getSongListFromServer song count = " + songList.Count);
                // An empty parsed list leaves the current song list and cache untouched.
                if (songList.Count == 0)
                {
                    return;
                }
                // Walks backwards so RemoveAt does not skip entries. It keeps songs with revision
                // -99 and songs marked fromDevice or fromBuiltin, and drops the rest before the
                // new server list is added.
                for (int i = SongData.songList.Count - 1; i >= 0; i--)
                {
                    if (SongData.songList[i].revision != -99 && !SongData.songList[i].fromDevice && !SongData.songList[i].fromBuiltin)
                    {
                        SongData.songList.RemoveAt(i);
                    }
                }
                // Cached new songs are loaded before the server list is appended, then the
                // combined list is sorted and reordered before the raw response is cached and the
                // songbook reloaded.
                SongData.loadNewSongsCached();
                SongData.songList.AddRange(songList);
                SongData.sortSongList();
				SongData.checkToReorderSongs();
                PlayerPrefs.SetString("song_list_from_server", response);
                PlayerPrefs.Save();
                QuaroNor.UI.Songbook.reloadSongList();
            }
            catch (System.Exception e)
            {
                // Any exception during parsing or list rebuilding is only logged; the list may
                // already have been partly changed by then.
                Debug.LogError("getSongListFromServer: error:" + e.Message);
            }
        }).OnError((string reason, string error) =>
        {
            Debug.LogError("getSongListFromServer: reason = " + reason + ", error = " + error);
        });
    }

    public static void getIAPProducts()
    {
        // Android calls "getIAPProducts"; every other platform calls the iOS endpoint.
        string apiEndpoint = "getIAPProductsForIOS";
        if (Application.platform == RuntimePlatform.Android)
            apiEndpoint = "getIAPProducts";
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            Log(apiEndpoint);
            ParseConnection.sendRequest(apiEndpoint, (Dictionary<string, string>)null).OnSuccess(response =>
            {
                onComplete();
                try
                {
                    Log("getIAPProducts response = " + response);
                    List<IAPProduct> iapProducts = IAPProduct.parse(response);
                    Log("iap products count = " + iapProducts.Count);
                    // An empty product list keeps the existing IAPManager.products and cached
                    // response.
                    if (iapProducts.Count == 0)
                    {
                        return;
                    }
                    // Adds an ad-free non-consumable product entry to the server list before it
                    // replaces IAPManager.products, and stores the raw response under
                    // "iap_products".
                    iapProducts.Add(new IAPProduct(IAPManager.AD_FREE_PRODUCT_ID, 0, UnityEngine.Purchasing.ProductType.NonConsumable));
                    IAPManager.products = iapProducts;
                    PlayerPrefs.SetString("iap_products", response);
                    PlayerPrefs.Save();
                }
                catch (Exception e)
                {
                    Debug.LogError("getIAPProducts: error: " + e);
                }
            }).OnError((string reason, string error) =>
            {
                onComplete();
                Debug.LogError("getIAPProducts: reason = " + reason + ", error = " + error);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Calls onSuccess only when the request succeeds; on error it just logs, so callers get no
    /// call in that case.
    /// </summary>
    public static void getLanguageRevision(System.Action<LanguageResponse> onSuccess)
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            Log("getLanguageRevision");
            ParseConnection.sendRequest("getLanguageRevision", (Dictionary<string, string>)null).OnSuccess(response =>
            {
                onComplete();
                var success = JsonReader.Deserialize<LanguageResponse>(response);
                onSuccess(success);
            }).OnError((string reason, string error) =>
            {
                onComplete();
                Debug.LogError("getLanguageRevision: reason = " + reason + ", error = " + error);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }
    
    /// <summary>
    /// Prefixes "encrypted/" unless the id already contains "encrypted" anywhere; "song1" becomes
    /// "encrypted/song1". The parsed list is cached only when it is not null, the cache time is
    /// stored either way, and callback gets null on error.
    /// </summary>
    public static void getWorldLeaderboard(string songId, System.Action<List<Record>> callback)
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            if (!songId.Contains("encrypted"))
            {
                songId = "encrypted/" + songId;
            }
            ParseConnection.sendRequest("getWorldLeaderboard", "songId", songId).OnSuccess(response =>
            {
                onComplete();
                List<Record> records = Score.parseListRecord(response);
                if (records != null)
                {
                    Score.saveListRecord("world_leaderboard" + songId, response);
                }
                Score.saveCacheTimeListRecord("world_leaderboard_cache_" + songId);
                callback(records);
            }).OnError((reason, error) =>
            {
                onComplete();
                callback(null);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }
    
    /// <summary>
    /// Works like the world board but also sends the current country code, and caches under the
    /// country leaderboard keys.
    /// </summary>
    public static void getCountryLeaderboard(string songId, System.Action<List<Record>> callback)
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            if (!songId.Contains("encrypted"))
            {
                songId = "encrypted/" + songId;
            }
            ParseConnection.sendRequest("getCountryLeaderboard", "songId", songId, "countryCode", RegionHelper.getCountryCode()).OnSuccess(response =>
            {
                onComplete();
                List<Record> records = Score.parseListRecord(response);
                if (records != null)
                {
                    Score.saveListRecord("country_leaderboard" + songId, response);
                }
                Score.saveCacheTimeListRecord("country_leaderboard_cache_" + songId);
                callback(records);
            }).OnError((reason, error) =>
            {
                onComplete();
                callback(null);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Sent directly, not through the queue, as a JSON body of friend ids and the prefixed song id.
    /// A successful parse clears that song's friend-rank cache before storing the list; errors pass
    /// null to callback.
    /// </summary>
    public static void getFriendLeaderboard(string songId, List<string> facebookIds, System.Action<List<Record>> callback)
    {
        if (!songId.Contains("encrypted"))
        {
            songId = "encrypted/" + songId;
        }
        var body = new FriendLeaderboardRequest()
        {
            facebookIds = facebookIds,
            songId = songId
        };
        var jsonParams = JsonWriter.Serialize(body);
        ParseConnection.sendRequestWithUploadHandler("getFriendLeaderboard", jsonParams).OnSuccess(response =>
        {
            List<Record> records = Score.parseListRecord(response);
            if (records != null)
            {
                Score.deleteCacheOfFriendRank(songId);
                Score.saveListRecord("friend_leaderboard" + songId, response);
            }
            Score.saveCacheTimeListRecord("friend_leaderboard_cache_" + songId);
            callback(records);
        }).OnError((reason, error) =>
        {
            Log("getFriendLeaderboard: reason = " + reason + ", error = " + error);
            callback(null);
        });
    }

    /// <summary>
    /// Fetches only when logged in to Facebook and nothing is cached under "friend_leaderboard"
    /// plus the id as given. The request includes the player's own Facebook id.
    /// </summary>
    public static void checkToFetchFriendLeaderboard(string songId)
    {
        if (!FacebookHelper.isLoggedIn())
        {
            return;
        }
        string previousRecord = PlayerPrefs.GetString("friend_leaderboard" + songId, null);
        if (string.IsNullOrEmpty(previousRecord))
        {
            FacebookHelper.getFBFriends(delegate (List<FacebookFriend> friends) 
            {
                // No friends means no request; the empty callback below means the only effect of a
                // fetch is the caching done by getFriendLeaderboard.
                if (friends.Count == 0)
                {
                    return;
                }
                List<string> ids = new List<string>();
                foreach (FacebookFriend item in friends)
                {
                    ids.Add(item.id);
                }
                ids.Add(FacebookHelper.getFacebookId());
                ParseClient.getFriendLeaderboard(songId, ids, delegate(List<Record> records) {
                });
            });
        }
    }

    public static void checkToUpdateFacebookId()
    {
        // For Facebook users with no stored facebookId, sends providerUid as the id.
        // updateUserFacebookId calls back on both success and error, so User.main.facebookId is
        // filled in either way.
        if (User.main.isFacebookUser() && string.IsNullOrEmpty(User.main.facebookId))
        {
            updateUserFacebookId(User.main.providerUid, delegate() {
                User.main.facebookId = FacebookHelper.getFacebookId();
            });
        }
    }

    /// <summary>
    /// A signed-out player returns here without the callback running.
    /// </summary>
    internal static void updateUserFacebookId(string facebookId, System.Action callback)
    {
        if (!User.isSignedIn())
        {
            return;
        }
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("updateUserFacebookId", new Dictionary<string, string>()
            {
                { "uid", User.main.id},
                { "facebookId" , facebookId}
            }).OnSuccess(response =>
            {
                onComplete();
                Log("update user facebookId success: " + facebookId);
                PlayerPrefs.SetString("user_facebook_id", facebookId);
                PlayerPrefs.Save();
                callback();
            }).OnError((reason, error) =>
            {
                onComplete();
                callback();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Not queued. The value -1 is passed through unchanged; otherwise 30000 is added, so 60000
    /// from the server reaches callback as 90000. Both branches sync the challenge caches first,
    /// and an error passes 0.
    /// </summary>
    public static void getChallengeRemainingTime(Action<long> callback)
    {
        ParseConnection.sendRequest("getChallengeRemainingTime", (Dictionary<string, string>)null).OnSuccess(response =>
        {
            var dict = JsonReader.Deserialize<Dictionary<string, ChallengeRemainingTime>>(response);
            var remainingTimeObj = dict["result"];
            if (remainingTimeObj.remainingTime == -1)
            {
                ChallengeHelper.syncChallengeCaches(remainingTimeObj.challengeId, remainingTimeObj.oldChallengeId);
                callback(-1);
            }
            else
            {
                ChallengeHelper.syncChallengeCaches(remainingTimeObj.challengeId, remainingTimeObj.oldChallengeId);
                remainingTimeObj.remainingTime += 30000;
                Debug.Log("getChallengeRemainingTime: " + response + " - " + remainingTimeObj.remainingTime);
                callback(remainingTimeObj.remainingTime);
            }
        }).OnError((reason, error) =>
        {
            callback(0);
        });
    }

    public static void getChallengeData(Action<ChallengeData> callback)
    {
        // The uid is only sent when signed in. The parameters are built at call time, not when the
        // queued action runs.
        Dictionary<string, string> requestParams = null;
        if (User.isSignedIn())
        {
            requestParams = new Dictionary<string, string>()
            {
                { "uid", User.main.id}
            };
        }
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("getCurrentChallengeDataWithRecord", requestParams).OnSuccess(response =>
            {
                onComplete();
                var dict = JsonReader.Deserialize<Dictionary<string, ChallengeData>>(response);
                var challengeData = dict["result"];
                // A challengeId of 0 is treated as a server error and callback gets null.
                if (challengeData.challengeId != 0)
                {
                    Debug.Log("get challenge data success: ");
                    // Example: 90000 from the server becomes 120000, and 120 is cached as seconds,
                    // before the raw response is cached and callback runs.
                    challengeData.remainingTime += 30000;
                    ChallengeHelper.syncChallengeCaches(challengeData.challengeId, challengeData.oldChallengeId);
                    ChallengeHelper.cacheRemainingTimeSeconds(challengeData.remainingTime / 1000);
                    ChallengeHelper.cacheChallengeData(response);
                    callback(challengeData);
                }
                else
                {
                    Debug.Log("Server error: getChallengeData: challengeId = 0");
                    callback(null);
                }
            }).OnError((reason, error) =>
            {
                onComplete();
                callback(null);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Signed-out players fall back to getChallengeData. Otherwise the server may return either the
    /// current challenge or an older one.
    /// </summary>
    public static void getChallengeDataOldBeforeNew(Action<ChallengeData> callback)
    {
        if (!User.isSignedIn())
        {
            getChallengeData(callback);
            return;
        }
        
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("getChallengeDataOldBeforeNew", "uid", User.main.id).OnSuccess(response =>
            {
                onComplete();
                var dict = JsonReader.Deserialize<Dictionary<string, ChallengeData>>(response);
                var challengeData = dict["result"];
                if (challengeData.challengeId != 0)
                {
                    Debug.Log("getChallengeDataOldBeforeNew success: ");
                    // A current challenge is cached like in getChallengeData and the old challenge
                    // cache is marked final. An older one is itself marked final, the
                    // current-challenge cache is cleared, and it is stored as the old challenge.
                    if (challengeData.isCurrent)
                    {
                        challengeData.remainingTime += 30000;
                        ChallengeHelper.syncChallengeCaches(challengeData.challengeId, challengeData.oldChallengeId);
                        ChallengeHelper.cacheRemainingTimeSeconds(challengeData.remainingTime / 1000);
                        ChallengeHelper.cacheChallengeData(response);
                        ChallengeHelper.setOldChallengeDataToFinal(true);
                    }
                    else
                    {
                        challengeData.isFinal = true;
                        ChallengeHelper.clearCurrentChallengeDataCache();
                        ChallengeHelper.cacheOldChallengeData(challengeData);
                    }
                    callback(challengeData);
                }
                else
                {
                    Debug.Log("Server error: getChallengeDataOldBeforeNew: challengeId = 0");
                    callback(null);
                }
            }).OnError((reason, error) =>
            {
                onComplete();
                callback(null);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Caches the records only when there is at least one, but passes an empty list through to
    /// callback. Null is passed when the response or its result is missing, or on error.
    /// </summary>
    public static void getChallengeRecords(long challengeId, Action<List<ChallengeRecord>> callback)
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("getChallengeRecords", "challengeId", challengeId).OnSuccess(response =>
            {
                onComplete();
                var rsp = JsonReader.Deserialize<ChallengeRecordResponse>(response);
                if (rsp != null && rsp.result != null)
                {
                    Debug.Log("getChallengeRecords: record count = " + rsp.result.Count);
                    if (rsp.result.Count > 0)
                    {
                        ChallengeHelper.cacheChallengeRecords(rsp.result);
                    }
                    callback(rsp.result);
                }
                else
                {
                    callback(null);
                }
            }).OnError((reason, error) =>
            {
                onComplete();
                callback(null);
            });
        });
        sendingQueue.enqueue(delegateAction);
    }
    
    /// <summary>
    /// Sends three scores and the completion value; challengeId goes out as a string by
    /// concatenation. The response is ignored apart from signalling completion.
    /// </summary>
    public static void updateChallengeRecord(long challengeId, MyRecord newRecord, int completion)
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("updateChallengeRecord", new Dictionary<string, string>()
            {
                { "uid", User.main.id},
                { "challengeId", ""+challengeId},
                { "score1", newRecord.score1.ToString()},
                { "score2", newRecord.score2.ToString()},
                { "score3", newRecord.score3.ToString()},
                { "completion", completion.ToString()}
            }).OnSuccess(response =>
            {
                onComplete();
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Sends the same fields as updateChallengeRecord, but reads the returned leaderboard. When it
    /// is non-empty, it caches the records and raises "ChallengeLeaderboardUpdated".
    /// </summary>
    public static void updateChallengeRecord_v2(long challengeId, MyRecord newRecord, int completion)
    {
        var delegateAction = new DelegateAction().delegateStart((Action onComplete) =>
        {
            ParseConnection.sendRequest("updateChallengeRecord_v2", new Dictionary<string, string>()
            {
                { "uid", User.main.id},
                { "challengeId", ""+challengeId},
                { "score1", newRecord.score1.ToString()},
                { "score2", newRecord.score2.ToString()},
                { "score3", newRecord.score3.ToString()},
                { "completion", completion.ToString()}
            }).OnSuccess(response =>
            {
                onComplete();
                var dict = JsonReader.Deserialize<Dictionary<string, UpdateChallengeRecordResponse>>(response);
                var res = dict["result"];
                if (res.records != null && res.records.Count > 0)
                {
                    ChallengeHelper.cacheChallengeRecords(res.records);
                    EventManager.TriggerEvent(new GameEvent("ChallengeLeaderboardUpdated"));
                }
            }).OnError((reason, error) =>
            {
                onComplete();
            });
        });
        sendingQueue.enqueue(delegateAction);
    }

    /// <summary>
    /// Not queued. A successful response is handled the same way as in getChallengeData: 30000 is
    /// added, seconds are cached, the data is stored, and challengeId 0 or an error gives null.
    /// </summary>
    public static void setClaimedToRecord(long challengeId, Action<ChallengeData> callback)
    {
        ParseConnection.sendRequest("setClaimedToRecord", "uid", User.main.id, "challengeId", challengeId).OnSuccess(response =>
        {
            var dict = JsonReader.Deserialize<Dictionary<string, ChallengeData>>(response);
            var challengeData = dict["result"];
            if (challengeData.challengeId != 0)
            {
                Debug.Log("setClaimedToRecord success: ");
                challengeData.remainingTime += 30000;
                ChallengeHelper.syncChallengeCaches(challengeData.challengeId, challengeData.oldChallengeId);
                ChallengeHelper.cacheRemainingTimeSeconds(challengeData.remainingTime / 1000);
                ChallengeHelper.cacheChallengeData(response);
                callback(challengeData);
            }
            else
            {
                Debug.Log("Server error: setClaimedToRecord: challengeId = 0");
                callback(null);
            }
        }).OnError((reason, error) =>
        {
            callback(null);
        });
    }

    /// <summary>
    /// Shape of a successful signup body: result.code picks the branch and result.user carries the
    /// account.
    /// </summary>
    private class SignupResponseSuccess
    {
        public class Signup
        {
            public int code;
            public ParseUser user;
        }
        public Signup result;
    }

    /// <summary>
    /// Shape of a diamond error body. CODE_NOT_ENOUGH_DIAMOND is an instance field set to 1010, not
    /// a constant, and is compared with code.
    /// </summary>
    private class DiamondResponseError
    {
        public class Error
        {
            public int current;
            public int amount;
            public string message;
        }
        public int code;
        public Error error;

        public int CODE_NOT_ENOUGH_DIAMOND = 1010;
    }

    /// <summary>
    /// JSON body for setUserPurchasedBalls; JsonWriter turns the field names into the keys sent.
    /// </summary>
    private class PurchasedBallRequest
    {
        public List<int> ballIds;
        public string uid;
    }

    /// <summary>
    /// JSON body for updateUserInfo, carrying the signup parameters under "data".
    /// </summary>
    private class UserInfoRequest
    {
        public string uid;
        public Dictionary<String, String> data;
    }

    /// <summary>
    /// JSON body for setUserUnlockedSongs.
    /// </summary>
    private class UnlockedSongRequest
    {
        public List<string> songIds;
        public string uid;
    }

    /// <summary>
    /// JSON body for getFriendLeaderboard; songId is already prefixed when it is set.
    /// </summary>
    private class FriendLeaderboardRequest
    {
        public List<string> facebookIds;
        public string songId;
    }
}
