/*
 * Fills one leaderboard row from a Record with the user info and the score. The focus background
 * is switched on only when the record's user objectId equals the signed-in user's id. The caller
 * sets the rank text separately.
 */
using Lean.Localization;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    public UserInfoGroupDirector userInfo;

    public Text textScore;

    public Text textRank;
    
    public GameObject focusBg;

    private Record record;

    public void setData(Record record)
    {
        this.record = record;

        userInfo.setUser(record.user.castToUser());

        textScore.text = record.score.ToString();

        if (record.user.objectId != null && record.user.objectId.Equals(User.main.id)
            && focusBg != null)
        {
            focusBg.SetActive(true);
        }
    }

    public void cancelLoadAvatar()
    {
        userInfo.avatarImage.cancelLoad();
    }
}
