// Stand-in for CloudOnce (stubs/CloudOnce): Cloud.SignIn signs in the game-services account the
// host configured (CloudOnceStandIn.Account, from CLOUDONCE_STANDIN_ACCOUNT="<id>"); with none it
// answers false. Achievements and leaderboards keep their state here, by id; as on the device,
// they change only while signed in. Callbacks are called at once.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CloudOnce
{
    public class CloudRequestResult<T>
    {
        public T Result { get; private set; }
        public string Error { get; private set; }
        public CloudRequestResult(T result, string error = null) { Result = result; Error = error; }
    }

    public static class Cloud
    {
        public static bool IsSignedIn { get { return CloudOnceStandIn.SignedInId != null; } }

        public static void SignIn(bool autoCloudLoad = true, UnityAction<bool> callback = null)
        {
            string account = CloudOnceStandIn.Account;
            bool ok = !string.IsNullOrWhiteSpace(account);
            if (ok) CloudOnceStandIn.SignedInId = account.Trim();
            Debug.Log("[CloudOnce] SignIn: " + (ok ? "signed in " + CloudOnceStandIn.SignedInId : "cancelled (no account)"));
            if (callback != null) callback(ok);
        }
    }

    /// <summary>The host's setting and the game-services state (not a CloudOnce API).</summary>
    public static class CloudOnceStandIn
    {
        /// <summary>The account that a sign-in gets; null or empty: sign-ins fail.</summary>
        public static string Account = Environment.GetEnvironmentVariable("CLOUDONCE_STANDIN_ACCOUNT");

        /// <summary>The signed-in account id, or null.</summary>
        public static string SignedInId { get; internal set; }

        /// <summary>Progress (0-100) of each achievement on the game service, by id.</summary>
        public static readonly Dictionary<string, double> AchievementProgress = new Dictionary<string, double>();
        /// <summary>Best submitted score of each leaderboard by id.</summary>
        public static readonly Dictionary<string, long> BestScores = new Dictionary<string, long>();

        static CloudOnceStandIn()
        {
            StandIn.onReset += () =>
            {
                Account = Environment.GetEnvironmentVariable("CLOUDONCE_STANDIN_ACCOUNT");
                SignedInId = null;
                AchievementProgress.Clear();
                BestScores.Clear();
            };
        }
    }
}

namespace CloudOnce.Internal
{
    public class UnifiedAchievement
    {
        public string ID { get; private set; }
        public string PlatformID { get; private set; }

        public UnifiedAchievement(string internalId, string platformId) { ID = internalId; PlatformID = platformId; }

        /// <summary>Progress (0-100) kept on the device, also while signed out.</summary>
        public double Progress { get { return PlayerPrefs.GetFloat("cloudonce_progress_" + ID, 0); } }
        /// <summary>Unlocked on the game service (only while signed in).</summary>
        public bool IsUnlocked { get { double p; return CloudOnceStandIn.AchievementProgress.TryGetValue(ID, out p) && p >= 100; } }

        public void Unlock(Action<CloudRequestResult<bool>> onComplete = null) { setProgress(100, "Unlock", onComplete); }

        /// <summary>Sets the progress to current/goal (it never goes back); unlocked at current >= goal.</summary>
        public void Increment(double current, double goal, Action<CloudRequestResult<bool>> onComplete = null)
        {
            if (goal <= 0) { done(onComplete, "Increment " + ID + ": goal must be above 0"); return; }
            setProgress(Math.Min(100, Math.Max(0, current / goal * 100)), "Increment " + current + "/" + goal, onComplete);
        }

        void setProgress(double percent, string what, Action<CloudRequestResult<bool>> onComplete)
        {
            PlayerPrefs.SetFloat("cloudonce_progress_" + ID, (float)Math.Max(Progress, percent));
            if (!Cloud.IsSignedIn) { done(onComplete, what + " " + ID + " kept on the device: not signed in"); return; }
            double service;
            CloudOnceStandIn.AchievementProgress.TryGetValue(ID, out service);
            CloudOnceStandIn.AchievementProgress[ID] = Math.Max(service, percent);
            Debug.Log("[CloudOnce] " + what + " " + ID + ": progress " + Progress + "%" + (IsUnlocked ? " (unlocked)" : ""));
            done(onComplete, null);
        }

        internal static void done(Action<CloudRequestResult<bool>> onComplete, string error)
        {
            if (error != null) Debug.Log("[CloudOnce] " + error);
            if (onComplete != null) onComplete(new CloudRequestResult<bool>(error == null, error));
        }
    }

    public class UnifiedLeaderboard
    {
        public string ID { get; private set; }
        public string PlatformID { get; private set; }

        public UnifiedLeaderboard(string internalId, string platformId) { ID = internalId; PlatformID = platformId; }

        /// <summary>The best score submitted to this leaderboard, 0 if none.</summary>
        public long BestScore { get { long s; return CloudOnceStandIn.BestScores.TryGetValue(ID, out s) ? s : 0; } }

        public void SubmitScore(long score, Action<CloudRequestResult<bool>> onComplete = null)
        {
            if (!Cloud.IsSignedIn) { UnifiedAchievement.done(onComplete, "Can't submit score " + score + " to " + ID + ": not signed in"); return; }
            if (!CloudOnceStandIn.BestScores.ContainsKey(ID) || score > BestScore) CloudOnceStandIn.BestScores[ID] = score;
            Debug.Log("[CloudOnce] SubmitScore " + score + " to " + ID + " (best " + BestScore + ")");
            UnifiedAchievement.done(onComplete, null);
        }
    }
}
