/*
 * Holds one catalogue entry: its id, display name and icon path, the CloudOnce achievement that
 * stores its progress, the progress count maxLevel at which it is complete, and the diamondReward
 * paid out when it is claimed.
 */
using UnityEngine;

namespace QuaroNor
{
    public class AchievementItemData
    {
        public string name;
        public string iconFilePath;
        public int diamondReward;
        public int maxLevel;


        public CloudOnce.Internal.UnifiedAchievement achievement;
        public string id;

        public AchievementItemData(string id, string name, CloudOnce.Internal.UnifiedAchievement achievement, string icon, int maxLevel, int diamond)
        {
            this.id = id;
            this.name = name;
            this.achievement = achievement;
            this.iconFilePath = icon;
            this.maxLevel = maxLevel;
            this.diamondReward = diamond;
        }
    }
}
