/*
 * Shows a per-song leaderboard with three tabs: friend, country and world. setSongData must be
 * called after loading. It checks cache-time validity for each tab, drops the country tab when no
 * country code is known, and opens the friend tab. Selecting a tab draws the stored list at once,
 * or a fallback holding only the local best score. If that tab's cache is invalid, it then asks
 * ParseClient for fresh records. The response is stored and redrawn only if that tab is still
 * current. The friend board is fetched using Facebook ids, and a login event or the connect button
 * triggers another fetch. Back fades the scene out and unloads it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using Lean.Localization;
using QuaroNor;
using QuaroNor.Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Google;
using Firebase.Analytics;

public class LeaderboardScene : MonoBehaviour, BackPressListener
{
    /// <summary>
    /// Writes each message through Utils.Log under a fixed tag.
    /// </summary>
    private static void Log(object message)
    {
        Utils.Log("RubyAnalytics", message);
    }

    public TopPlayerItem top1;
    public TopPlayerItem top2;
    public TopPlayerItem top3;

    public LeaderboardItem itemPrefab;

    public LeaderboardButton buttonFriend;
    public LeaderboardButton buttonCountry;
    public LeaderboardButton buttonWorld;

    public GameObject textLoading;

    public Transform verticalLayout;

    public Text sceneTitle;
    public NetworkImage countryFlag;

    public CanvasGroup fadeGroup;

    public GameObject FBConnectGroup;
    public GameObject itemInvite;
    public GameObject buttonInvite;

    public GameObject textMoreComming;

    /// <summary>
    /// Invoked after every friend leaderboard response, even when another tab is showing.
    /// </summary>
    internal Action onFriendRankUpdated;

    private SongData songData;

    /// <summary>
    /// Each list stays null until its tab is first selected. After that it is reused, so switching
    /// back to a tab does not read storage again.
    /// </summary>
    private List<Record> worldRecords;
    private List<Record> countryRecords;
    private List<Record> friendRecords;

    private LeaderboardButton selectedButton;

    private MenuTab currentTabId = MenuTab.World;

    private bool tabFriendEnabled;
    private bool tabCountryEnabled;

    /// <summary>
    /// Starts as the result of Score.isCacheTimeValid in setSongData. It turns true once a server
    /// response for that tab arrives; after that, selecting the tab draws the kept list without a
    /// request.
    /// </summary>
    private bool isWorldCacheValid;
    private bool isFriendCacheValid;
    private bool isCountryCacheValid;

    void Start()
    {
        // Hides the scene first so that startAppearanceEffect can fade it from 0 to 1 over 0.5 s.
        fadeGroup.alpha = 0;

        var countryCode = RegionHelper.getCountryCode();

        // The tab label and the flag image are set only when a country code exists. The image is
        // cached under a file name built from that code.
        if (!string.IsNullOrEmpty(countryCode))
        {
            var countryName = RegionHelper.getCountryName();

            buttonCountry.textLabel.text = countryName.ToUpper();

            var url = "http://flagpedia.net/data/flags/small/" + countryCode + ".png";
            var fileName = "flag_" + countryCode + ".gif";

            countryFlag.load(new NetworkImageData(url, fileName,
                                                  string.Empty));
        }

        startAppearanceEffect();
    }

    private void startAppearanceEffect()
    {
        fadeGroup.DOFade(1, 0.5f);
    }

    private System.Action onBackPressListener;

    public void setOnBackPressListener(System.Action listener)
    {
        onBackPressListener = listener;
    }

    public void setSongData(SongData songData)
    {
        this.songData = songData;
        sceneTitle.text = songData.title;

        tabFriendEnabled = false;
        // The country tab is offered only if a country code is available when the song data is
        // set.
        tabCountryEnabled = !string.IsNullOrEmpty(RegionHelper.getCountryCode());

        //check cache valid
        isCountryCacheValid = Score.isCacheTimeValid("country_leaderboard_cache_" + songData.file);
        isWorldCacheValid = Score.isCacheTimeValid("world_leaderboard_cache_" + songData.file);
        isFriendCacheValid = Score.isCacheTimeValid("friend_leaderboard_cache_" + songData.file);

        //enable 2 buttons
        buttonWorld.setStateReady();

        //only enable button country if has internet at startup
        if (tabCountryEnabled)
        {
            buttonCountry.setStateReady();
        }
        else
        {
            // Without the country tab, the friend and world buttons are widened to 500 and placed
            // side by side. Friend is centred at x = -250 and world at +250, so their inner edges
            // meet at 0.
            buttonCountry.gameObject.SetActive(false);
            var buttonNewSize = buttonWorld.GetComponent<RectTransform>().sizeDelta;
            buttonNewSize.x = 500;

            buttonWorld.GetComponent<RectTransform>().sizeDelta = buttonNewSize;
            buttonFriend.GetComponent<RectTransform>().sizeDelta = buttonNewSize;

            buttonFriend.transform.localPosition = Vector3.left * buttonNewSize.x / 2;
            buttonWorld.transform.localPosition = Vector3.right * buttonNewSize.x / 2;
        }

        // The friend tab is always the first tab shown.
        onSelectTabFriend();
    }

    public void onSelectTabWorld()
    {
        currentTabId = MenuTab.World;

        // Stops avatar loads that are still pending for the previous tab before the top slots are
        // filled again.
        cancelLoadAvatarInCurrentTab();

        buttonWorld.setStateSelected();

        //soft disable current selected button (if existed)
        if (selectedButton != null)
        {
            // The previously selected button goes back to ready. It is done after the new button
            // is marked selected.
            selectedButton.setStateReady();
        }

        //save to check and soft disable in the next time
        selectedButton = buttonWorld;

        if (worldRecords == null)
        {
            // The stored list is read only when none is held in memory, under a key formed from
            // the prefix and the song file.
            worldRecords = Score.loadListRecord("world_leaderboard" + songData.file);
        }

        //if cache exists, show it first
        if (worldRecords == null)
        {
            worldRecords = new List<Record>();
            checkToAddLocalRecord(worldRecords);
        }

        // Draws at once with the cached or fallback data. Passing the cache flag lets an empty
        // list show the loading text while a request is pending.
        updateUI(worldRecords, isWorldCacheValid);

        //fetch from server if cache is invalid
        if (!isWorldCacheValid)
        {
            // When the response is null, the local fallback is used instead. The redraw is skipped
            // if the user has moved to another tab, so a late response cannot overwrite that tab's
            // view.
            ParseClient.getWorldLeaderboard(songData.file,
                records =>
                {
                    isWorldCacheValid = true;
                    if (records == null)
                    {
                        records = new List<Record>();
                        checkToAddLocalRecord(records);
                    }

                    worldRecords = records;

                    if (currentTabId == MenuTab.World)
                    {
                        updateUI(records, true);
                    }
                });
        }
    }

    /// <summary>
    /// Adds a record only when the best score is above 0, so a score of 0 leaves the list empty.
    /// For a signed-in user the record gets a ParseUser built from User.main and is drawn like a
    /// server record. Otherwise it is flagged isLocalRecord, which TopPlayerItem shows as "Me" with
    /// the default avatar.
    /// </summary>
    private void checkToAddLocalRecord(List<Record> list)
    {
        int localScore = Score.loadBestScore(songData.file);
        if (localScore > 0)
        {
            Record record = new Record();
            record.score = localScore;

            if (User.isSignedIn())
            {
                var parseUser = new ParseUser();
                parseUser.objectId = User.main.id;
                parseUser.displayName = User.main.displayName;
                parseUser.providerUid = User.main.providerUid;
                parseUser.providerId = User.main.providerId;

                record.user = parseUser;
            }
            else
            {
                record.isLocalRecord = true;
            }

            list.Add(record);
        }
    }

    public void onSelectTabCountry()
    {
        currentTabId = MenuTab.Country;

        cancelLoadAvatarInCurrentTab();

        buttonCountry.setStateSelected();

        if (selectedButton != null)
        {
            selectedButton.setStateReady();
        }

        selectedButton = buttonCountry;

        if (countryRecords == null)
        {
            countryRecords = Score.loadListRecord("country_leaderboard" + songData.file);
        }

        //if cache exists, show it first
        if (countryRecords == null)
        {
            countryRecords = new List<Record>();
            checkToAddLocalRecord(countryRecords);
        }

        updateUI(countryRecords, isCountryCacheValid);

        Log("onselect tab country: iscache valid = " + isCountryCacheValid);
        //fetch from server if cache is invalid
        if (!isCountryCacheValid)
        {
            // Same flow as the world tab: a null response falls back to the local record, and the
            // redraw happens only while Country is still the current tab.
            ParseClient.getCountryLeaderboard(songData.file,
                records =>
                {
                    isCountryCacheValid = true;
                    if (records == null)
                    {
                        records = new List<Record>();
                        checkToAddLocalRecord(records);
                    }

                    countryRecords = records;

                    if (currentTabId == MenuTab.Country)
                    {
                        updateUI(records, true);
                    }
                });
        }
    }

    public void onSelectTabFriend()
    {
        currentTabId = MenuTab.Friend;

        cancelLoadAvatarInCurrentTab();

        buttonFriend.setStateSelected();

        if (selectedButton != null)
        {
            selectedButton.setStateReady();
        }

        selectedButton = buttonFriend;

        if (friendRecords == null)
        {
            friendRecords = Score.loadListRecord("friend_leaderboard" + songData.file);
        }
        // Same fallback as the other tabs when neither memory nor storage holds a friend list.
        if (friendRecords == null)
        {
            friendRecords = new List<Record>();
            checkToAddLocalRecord(friendRecords);
        }

        updateUI(friendRecords, isFriendCacheValid);


        //fetch from server if cache is invalid (once again)
        if (!isFriendCacheValid
            && FacebookHelper.isLoggedIn())
        {
            // The server is asked only when the cache is invalid and Facebook is logged in.
            // Otherwise the current list stays, and updateUI shows the connect group if Facebook
            // is not logged in.
            getFriendRecordsFromServer();
        }
    }

    private void cancelLoadAvatarInCurrentTab()
    {
        // Clears the shared avatar queue and cancels the three top-slot avatars. The list rows are
        // handled by updateUI, which destroys them.
        NetworkAvatar.clearQueue();

        top1.cancelLoadAvatar();
        top2.cancelLoadAvatar();
        top3.cancelLoadAvatar();
    }

    /// <summary>
    /// Rebuilds the whole tab view from records. Slot k (0–2) shows records[k] if it exists.
    /// Otherwise the friend tab shows an invite and other tabs show no-record. For example, two
    /// world records fill top1 and top2, top3 shows no-record, and the more-coming text appears
    /// because the count is below 4.
    /// </summary>
    private void updateUI(List<Record> records, bool isCacheValid)
    {
        textMoreComming.SetActive(false);

        textLoading.SetActive(false);
        //update top 3
        if (records.Count > 0)
        {

            top1.setData(records[0]);

            // The more-coming text appears for 1–3 records on the country and world tabs, never on
            // the friend tab.
            if (records.Count < 4 && currentTabId != MenuTab.Friend)
            {
                textMoreComming.SetActive(true); //show it when there is No more records
            }
        }
        else if (currentTabId == MenuTab.Friend)
        {
            //show text invite friends
            top1.setStateInvite();
        }
        else
        {
            top1.setStateNoRecord();

            //show textLoading if cache is invalid, else show more commings
            if (!isCacheValid)
            {
                textLoading.SetActive(true);
            }
            else
            {
                textMoreComming.SetActive(true); //show it when there is No more records
            }
        }

        if (records.Count > 1)
        {
            // The slot is reactivated here because it is not known to be active.
            top2.gameObject.SetActive(true);
            top2.setData(records[1]);
        }
        else if (currentTabId == MenuTab.Friend)
        {
            //show text invite friends
            top2.setStateInvite();
        }
        else
        {
            top2.setStateNoRecord();
        }

        if (records.Count > 2)
        {
            top3.gameObject.SetActive(true);
            top3.setData(records[2]);
        }
        else if (currentTabId == MenuTab.Friend)
        {
            //show text invite friends
            top3.setStateInvite();
        }
        else
        {
            top3.setStateNoRecord();
        }

        //clear list
        foreach (Transform itemTransform in verticalLayout)
        {
            //exception item invite
            if (!itemTransform.gameObject.Equals(itemInvite))
            {
                // Unity's Destroy takes effect at the end of the frame, so children can be
                // destroyed while iterating over them. The invite row is kept and reused.
                Destroy(itemTransform.gameObject);
            }
        }

        // The invite button, the connect group and the invite row are hidden first. Each is shown
        // again only in its own case below.
        buttonInvite.SetActive(false);
        FBConnectGroup.SetActive(false);

        itemInvite.SetActive(false);

        //Facebook connection group & list view
        if (currentTabId == MenuTab.Friend)
        {
            if (FacebookHelper.isLoggedIn())
            {
                // A logged-in friend tab with fewer than 4 records has no list rows, so the invite
                // button is shown instead.
                if (records.Count < 4)
                {
                    //button invite
                    buttonInvite.SetActive(true);
                }
            }
            else
            {
                //button connect
                itemInvite.SetActive(false);
                FBConnectGroup.SetActive(true);
            }
        }

        if (records.Count < 4)
        {
            return;
        }
        else
        {
            // Rows begin at index 3 because the first three records sit in the top slots. Rank is
            // list position + 1, so index 3 shows "4".
            for (int i = 3; i < records.Count; i++)
            {
                var item = Instantiate(itemPrefab, verticalLayout);
                item.gameObject.SetActive(true);

                item.setData(records[i]);

                item.textRank.text = (i + 1).ToString();
            }
            if (currentTabId == MenuTab.Friend)
            {
                itemInvite.SetActive(true);
                // Moving the invite row to the last sibling keeps it below the rows just created.
                itemInvite.transform.SetAsLastSibling();
            }
        }

    }

    public void onClickButtonInvite()
    {
        FacebookHelper.inviteFriends();
    }

    public void onClickButtonConnect()
    {
        // A signed-in user logs in to Facebook. On success their Facebook id is saved through
        // ParseClient, and friends are fetched. A Google user's id comes from the fetched profile,
        // and a Facebook user's id is the providerUid. A failed login does nothing.
        if (User.isSignedIn())
        {
            FacebookHelper.login(
                isSuccess =>
                {
                    if (!isSuccess) return;
                    // for google user
                    if (User.main.isGoogleUser())
                    {
                        FacebookHelper.fetchFBProfile(facebookUser =>
                        {
                            var facebookId = facebookUser.id;

                            ParseClient.updateUserFacebookId(facebookId,
                                                             getFriendRecordsFromServer);
                        },
                                                      () => { });
                    }

                    // for facebook user
                    else if (User.main.isFacebookUser())
                    {
                        var facebookId = User.main.providerUid;

                        ParseClient.updateUserFacebookId(facebookId,
                                                         getFriendRecordsFromServer);
                    }


                }
            );
        }
        else
        {
            // A user who is not signed in goes through the app login. onLoggedIn refetches friends
            // if that event is raised while this scene is enabled.
            LoginHelper.logInFacebook();   // Facebook connection only
        }
    }

    private void getFriendRecordsFromServer()
    {
        // The ids are the friends' Facebook ids plus the user's own id, so the user's own score
        // can appear on the friend board.
        FacebookHelper.getFBFriends
        (
            (friends) =>
            {
                List<string> facebookIds = new List<string>();

                if (friends != null && friends.Count > 0)
                {
                    foreach (FacebookFriend friend in friends)
                    {
                        facebookIds.Add(friend.id);
                    }
                }

                // add my id to list
                var myFacebookId = FacebookHelper.getFacebookId();

                Log("myFacebookId = " + myFacebookId);
                if (!string.IsNullOrEmpty(myFacebookId))
                {
                    facebookIds.Add(myFacebookId);
                }

                Log("getFriendRecordsFromServer: facebookIds = " + Utils.stringify(facebookIds));

                if (facebookIds.Count > 0)
                {
                    ParseClient.getFriendLeaderboard
                    (
                        songData.file,
                        facebookIds,
                        (records) =>
                        {
                            // After a response the friend cache counts as valid. A null result
                            // falls back to the local record, the list is redrawn only on the
                            // friend tab, and listeners are then notified.
                            isFriendCacheValid = true;

                            if (records == null)
                            {
                                records = new List<Record>();
                                checkToAddLocalRecord(records);
                            }

                            friendRecords = records;

                            if (currentTabId == MenuTab.Friend)
                            {
                                updateUI(records, true);
                            }

                            if (onFriendRankUpdated != null)
                            {
                                onFriendRankUpdated();
                            }
                        }
                    );
                }
                else
                {
                    // With no ids, no request is made. The friend list, if shown, is redrawn as
                    // valid, so the loading text does not show.
                    if (currentTabId == MenuTab.Friend)
                    {
                        updateUI(friendRecords, true);
                    }
                }
            }
        );

    }

    public bool onBackPress()
    {
        onClickButtonBack();
        return true;
    }

    public void onClickButtonBack()
    {
        startDisappearanceEffect(() =>
        {
            // The back listener runs after the 0.5 s fade-out, and then the scene is unloaded
            // asynchronously.
            onBackPressListener();

            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Leaderboard");
        });
    }

    private void startDisappearanceEffect(TweenCallback onComplete)
    {
        fadeGroup.DOFade(0, 0.5f).OnComplete(onComplete);
    }

    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable limits login events and back
        // presses to the time the scene is enabled.
        AuthListener.onLoggedIn += onLoggedIn;

        BackPressHandler.addListener(this);
    }

    private void OnDisable()
    {
        AuthListener.onLoggedIn -= onLoggedIn;

        BackPressHandler.removeListener(this);
    }

    private void onLoggedIn()
    {
        // Any login refetches the friend leaderboard, whichever tab is showing.
        getFriendRecordsFromServer();
    }

    private enum MenuTab
    {
        Friend,
        Country,
        World
    }
}
