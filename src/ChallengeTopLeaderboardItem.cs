/*
 * Shows one top-rank leaderboard slot whose rank is set on the component. setData stores a record
 * and shows it with avatar, name, total score and country flag. setStateNoRecord switches the slot
 * to an empty placeholder. The crown is toggled only for rank 1 and only when a crown is assigned.
 */
using QuaroNor.Parse;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeTopLeaderboardItem : MonoBehaviour
{

    public int rank;

    public UserInfoGroupDirector userInfo;

    public Text textScore;

    public GameObject crown;

    public GameObject defaultAvatar;

    public GameObject avatarMask;

    public GameObject frameRank;

    public GameObject frameNoRank;

    public GameObject textRankNoRecord;

    public NetworkImage flag;

    private ChallengeRecord record;

    public void setData(ChallengeRecord record)
    {
        this.record = record;
        setStateRecord();
    }

    public void setStateRecord()
    {
        avatarMask.SetActive(true);
        userInfo.setUser(record.user.castToUser());
        userInfo.displayNameDirector.gameObject.SetActive(true);
        defaultAvatar.SetActive(false);
        frameRank.SetActive(true);
        frameNoRank.SetActive(false);
        if (rank == 1 && crown != null)
        {
            crown.SetActive(true);
        }
        textScore.text = record.totalScores.ToString();
        textScore.gameObject.SetActive(true);
        textRankNoRecord.SetActive(false);
        flag.gameObject.SetActive(true);
        string country = record.user.country;
        // "xx" and an empty country mean no flag is loaded, and the flag is hidden.
        if (!string.IsNullOrEmpty(country) && !country.Equals("xx"))
        {
            // The flag image is fetched by country code and cached under a name built from the
            // same code.
            string cacheName = "flag_" + country + ".gif";
            flag.load(new NetworkImageData("http://flagpedia.net/data/flags/small/" + country + ".png", cacheName, "language_icon/"));
        }
        else
        {
            flag.gameObject.SetActive(false);
        }
    }

    public void setStateNoRecord()
    {
        avatarMask.SetActive(false);
        userInfo.displayNameDirector.gameObject.SetActive(false);
        defaultAvatar.SetActive(true);
        frameRank.SetActive(false);
        frameNoRank.SetActive(true);
        // The placeholder frame's button is disabled so an empty slot does not respond to taps.
        frameNoRank.GetComponent<Button>().enabled = false;
        if (rank == 1 && crown != null)
        {
            crown.SetActive(false);
        }
        textScore.gameObject.SetActive(false);
        textRankNoRecord.SetActive(true);
        flag.gameObject.SetActive(false);
    }

    public void cancelLoadAvatar()
    {
        userInfo.avatarImage.cancelLoad();
    }

}
