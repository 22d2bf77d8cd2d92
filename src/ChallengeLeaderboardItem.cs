/*
 * Fills one leaderboard row from a challenge record: user info, total score, a highlight when the
 * row belongs to the signed-in user, and a country flag loaded over the network. The rank label is
 * set by the caller after setData.
 */
using Parse = QuaroNor.Parse;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeLeaderboardItem : MonoBehaviour
{
    public UserInfoGroupDirector userInfo;
    public Text textScore;
    public Text textRank;
    public GameObject focusBg;
    public NetworkImage countryFlag;
    Parse.ChallengeRecord record;

    public void setData(Parse.ChallengeRecord record)
    {
        this.record = record;
        userInfo.setUser(record.user.castToUser());
        textScore.text = record.totalScores.ToString();

        // The highlight is turned on only when objectId is set, matches the main user and focusBg
        // is assigned; nothing here turns it off again.
        if (record.user.objectId != null && record.user.objectId.Equals(User.main.id) && focusBg != null)
        {
            focusBg.SetActive(true);
        }

        string country = record.user.country;
        // An empty country code or "xx" loads no flag.
        if (!string.IsNullOrEmpty(country) && !country.Equals("xx"))
        {
            string imageName = "flag_" + country + ".gif";
            countryFlag.load(new NetworkImageData("http://flagpedia.net/data/flags/small/" + country + ".png", imageName, "language_icon/", null));
        }
    }

    public void cancelLoadAvatar()
    {
        // Stops any pending avatar download for this row.
        userInfo.avatarImage.cancelLoad();
    }
}
