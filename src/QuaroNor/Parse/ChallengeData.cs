/*
 * Plain data classes with public fields and no logic, describing timed challenges. ChallengeData
 * bundles three songs, current and old challenge ids, reward tiers, leaderboard records and the
 * player's own scores, plus display and claim flags. The response classes hold these lists under
 * the field names result, records and myRecord.
 */
using System.Collections.Generic;

namespace QuaroNor.Parse
{
    public class ChallengeData
    {
        public Song song1;
        public Song song2;
        public Song song3;
        public long challengeId;
        public long oldChallengeId;
        public long remainingTime;
        public List<ChallengeReward> rewards;
        public List<ChallengeRecord> records;
        /// <summary>
        /// Holds only the three per-song scores; unlike ChallengeRecord it has no user, challenge
        /// id or total.
        /// </summary>
        public MyRecord myRecord;
        public bool isCurrent;
        public string endTimeString;
        public bool isClaimedOldRecord;
        public int index;
        public int completion;
        public bool isFinal;
        public bool isClaimed;
    }

    public class ChallengeReward
    {
        public int diamond;
        public int giftbox;
        public int range;
    }

    public class ChallengeRemainingTime
    {
        public long remainingTime;
        public long challengeId;
        public long oldChallengeId;
    }

    public class ChallengeRecord
    {
        public ParseUser user;
        public string challengeId;
        public int score1;
        public int score2;
        public int score3;
        public int totalScores;
    }

    public class MyRecord
    {
        public int score1;
        public int score2;
        public int score3;
    }

    public class ChallengeRecordResponse
    {
        public List<ChallengeRecord> result;
    }

    public class UpdateChallengeRecordResponse
    {
        /// <summary>
        /// Carries the player's own record as a full ChallengeRecord, unlike
        /// ChallengeData.myRecord, which is a MyRecord.
        /// </summary>
        public ChallengeRecord myRecord;
        public List<ChallengeRecord> records;
    }
}
