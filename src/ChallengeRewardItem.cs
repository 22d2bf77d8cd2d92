/*
 * Labels one reward tier row, reading the tier's range as its first rank and the next tier's range
 * to find its upper bound.
 */
using System.Collections.Generic;
using QuaroNor.Parse;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeRewardItem : MonoBehaviour
{
    public Text rank;
    public GameObject diamondIcon;
    public GameObject giftboxIcon;
    public Text rewardValue;
    public Image glowBg;
    public void setData(int index, List<ChallengeReward> challengeRewards)
    {
        ChallengeReward challengeReward = challengeRewards[index];
        // Example with ranges [1, 2, 4, 11]: index 0 shows "First place", index 1 "Top 3", index 2
        // "Top 10", and the last index "10+".
        if (challengeReward.range == 1)
        {
            rank.text = "First place";
        }
        else if (index == challengeRewards.Count - 1)
        {
            rank.text = (challengeReward.range - 1) + "+";
        }
        else
        {
            rank.text = "Top " + (challengeRewards[index + 1].range - 1);
        }
        // The diamond amount is written only for the fourth row onward; the first three rows keep
        // their preset text.
        if (index >= 3)
        {
            rewardValue.text = "x" + challengeReward.diamond;
        }
    }

    internal void setGlow(bool isGlow)
    {
    }
}
