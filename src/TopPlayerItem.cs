/*
 * Drives one of the three top-rank slots through four states by toggling the same child objects.
 * The record state shows avatar, name, score and rank frame. The local-record state shows "Me",
 * the default avatar and the score. The no-record state shows the default avatar and the no-rank
 * frame. The invite state shows the invite icon and text. setData picks between the record and
 * local-record states based on isLocalRecord. Only the slot whose rank is 1 touches its crown.
 */
using Lean.Localization;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

public class TopPlayerItem : MonoBehaviour
{
    public int rank;

    public UserInfoGroupDirector userInfo;

    public Text textScore;

    public GameObject crown;
    public GameObject defaultAvatar;
    public GameObject iconInvite;
    public GameObject textInvite;

    public GameObject avatarMask;

    public GameObject frameRank;
    public GameObject frameNoRank;

    public GameObject textRankNoRecord;

    private Record record;

    public void setData(Record record)
    {
        // The record is stored first because setStateRecord reads this field rather than a
        // parameter.
        this.record = record;


        if (record.isLocalRecord)
        {
            setStateLocalRecord(record.score);
        }
        else
        {
            setStateRecord();
        }
    }

    public void setStateRecord()
    {
        avatarMask.SetActive(true);
        // record.user must not be null here, or the call throws. checkToAddLocalRecord gives
        // signed-in users a user and flags other users' records as local instead.
        userInfo.setUser(record.user.castToUser());
        userInfo.displayNameDirector.gameObject.SetActive(true);
        defaultAvatar.SetActive(false);
        iconInvite.SetActive(false);

        frameRank.SetActive(true);
        frameNoRank.SetActive(false);

        // The crown is shown only for rank 1. Other slots never change it.
        if (rank == 1)
        {
            crown.SetActive(true);
        }

        textScore.text = record.score.ToString();
        textScore.gameObject.SetActive(true);

        textInvite.SetActive(false);

        textRankNoRecord.SetActive(false);
    }

    public void setStateNoRecord()
    {
        avatarMask.SetActive(false);

        userInfo.displayNameDirector.gameObject.SetActive(false);
        defaultAvatar.SetActive(true);
        iconInvite.SetActive(false);

        frameRank.SetActive(false);
        frameNoRank.SetActive(true);
        // The no-rank frame's Button is disabled here, enabled by setStateInvite and disabled by
        // setStateLocalRecord. Of these three states, only the invite state leaves the frame
        // clickable.
        frameNoRank.GetComponent<Button>().enabled = false;

        if (rank == 1)
        {
            crown.SetActive(false);
        }

        textScore.gameObject.SetActive(false);
        textInvite.SetActive(false);

        textRankNoRecord.SetActive(true);
    }

    public void setStateInvite()
    {
        avatarMask.SetActive(false);
        
        userInfo.displayNameDirector.gameObject.SetActive(false);
        defaultAvatar.SetActive(false);
        iconInvite.SetActive(true);

        frameRank.SetActive(false);
        frameNoRank.SetActive(true);
        frameNoRank.GetComponent<Button>().enabled = true;

        if (rank == 1)
        {
            crown.SetActive(false);
        }

        textScore.gameObject.SetActive(false);
        textInvite.SetActive(true);
        
        textRankNoRecord.SetActive(false);
    }

    public void setStateLocalRecord(int score)
    {
        avatarMask.SetActive(false);
        userInfo.displayNameDirector.gameObject.SetActive(true);
        // Uses the localized "me" entry, with "Me" as the fallback text.
        userInfo.displayNameDirector.textObject.text = LeanLocalization.GetTranslationText("me", "Me");
        
        defaultAvatar.SetActive(true);
        iconInvite.SetActive(false);

        frameRank.SetActive(true);
        frameNoRank.SetActive(false);
        frameNoRank.GetComponent<Button>().enabled = false;

        if (rank == 1)
        {
            crown.SetActive(true);
        }

        // Takes the score as a parameter, so this state does not need a user on the record.
        textScore.text = score.ToString();
        textScore.gameObject.SetActive(true);

        textInvite.SetActive(false);

        textRankNoRecord.SetActive(false);
    }

    public void cancelLoadAvatar()
    {
        // Cancels any pending avatar load for this slot. The leaderboard calls this when it
        // switches tabs.
        userInfo.avatarImage.cancelLoad();
    }
}
