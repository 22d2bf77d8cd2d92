/*
 * Unlocks a song that needs more stars. setData keeps the song and shows its title and price, and
 * setCallback must come before any button press because the callback is called without a null
 * check. With enough diamonds, the diamond button takes the price, records the unlock, logs it and
 * refreshes every diamond display before closing. With too few, it opens the diamond store and
 * leaves the dialog open. The ad button goes on only when a rewarded video is available, and only
 * the reward grants the 30-minute unlock.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    /// <summary>
    /// Opens a song that needs more stars: for diamonds (for good), or by a rewarded ad (for 30
    /// minutes). The callback gets "diamond" or "ad".
    /// </summary>
    public class DialogUnlockSong : Dialog
    {
        public Text songTitle;
        public Text priceText;

        private SongData songData;
        private Action<string> callback;

        private int unlockPrice
        {
            // Worked out on each read: a song price of 0 or less falls back to the remote setting,
            // so a price of 0 with a config of 50 gives 50.
            get { return songData.price > 0 ? songData.price : RemoteConfig.getInstance().getConfigSongUnlockPrice(); }
        }

        public void setData(SongData songData)
        {
            this.songData = songData;
            songTitle.text = songData.title;
            priceText.text = unlockPrice.ToString();
        }

        public void setCallback(Action<string> callback)
        {
            this.callback = callback;
        }

        public void onClickButtonDiamond()
        {
            SoundManager.playSoundOnClick();
            int price = unlockPrice;
            // For example, 15 diamonds against a price of 20 opens the store with nothing taken.
            if (User.main.diamonds < price)
            {
                StartCoroutine(showStore(price));
                return;
            }
            // The diamonds are taken first so that updateAllObjects shows the new count.
            Diamond.updateUserDiamond(-price);
            SongHelper.setUnlockedByDiamond(songData.songId);
            SongHelper.logEventSongStart(songData, "diamond");
            DiamondUIDirector.updateAllObjects();
            closeDialog(() => callback("diamond"));
        }

        public void onClickButtonWatchAds()
        {
            SoundManager.playSoundOnClick();
            if (AdsManager.checkRewardVideoIncludeErrorDialog())
            {
                FindObjectOfType<AdsManager>().ShowRewardedVideo("song", reward =>
                {
                    SongHelper.setUnlocked30Mins(songData.songId);
                    closeDialog(() => callback("ad"));
                });
            }
        }

        IEnumerator showStore(int price)
        {
            // The store's script can only be found after its scene has loaded. Its requirement is
            // the full price, not the shortfall.
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
            FindObjectOfType<DialogDiamondStoreScript>().setRequirement(DialogDiamondStoreScript.RequirementType.UNLOCK_SONG, price);
        }

        protected override void removeSelf()
        {
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogUnlockSong");
        }
    }
}
