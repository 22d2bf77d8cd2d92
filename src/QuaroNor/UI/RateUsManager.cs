using System;
using Lean.Localization;
using UnityEngine;

namespace QuaroNor.UI
{
    /// <summary>
    /// Asks for a rating once the player has had enough good rounds (counter 2) on enough
    /// different songs (counter 1), and never again after rating.
    /// </summary>
    public class RateUsManager : Popup
    {
        public const int GOOD_ROUNDS_TO_ASK = 3;
        public const int SONGS_TO_ASK = 2;
        private const string PREFS_RATED = "rate_us_rated";
        private const string PREFS_COUNTER_1 = "rate_us_counter1";
        private const string PREFS_COUNTER_2 = "rate_us_counter2";
        private const string PREFS_SONG_COUNTED = "rate_us_counted_";

        private static RateUsManager instance;

        public static RateUsManager getInstance()
        {
            if (instance == null)
            {
                instance = new RateUsManager();
            }
            return instance;
        }

        public bool needShowRateDialog()
        {
            return PlayerPrefs.GetInt(PREFS_RATED, 0) == 0
                && PlayerPrefs.GetInt(PREFS_COUNTER_1, 0) >= SONGS_TO_ASK
                && PlayerPrefs.GetInt(PREFS_COUNTER_2, 0) >= GOOD_ROUNDS_TO_ASK;
        }

        /// <summary>
        /// Counts each song once, the first time it earns stars.
        /// </summary>
        public void checkToIncreaseCounter1(string songFile)
        {
            if (PlayerPrefs.GetInt(PREFS_SONG_COUNTED + songFile, 0) == 1)
            {
                return;
            }
            PlayerPrefs.SetInt(PREFS_SONG_COUNTED + songFile, 1);
            PlayerPrefs.SetInt(PREFS_COUNTER_1, PlayerPrefs.GetInt(PREFS_COUNTER_1, 0) + 1);
            PlayerPrefs.Save();
        }

        public void increaseCounter2()
        {
            PlayerPrefs.SetInt(PREFS_COUNTER_2, PlayerPrefs.GetInt(PREFS_COUNTER_2, 0) + 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The rate dialog; asked again only after as many good rounds more.
        /// </summary>
        public void show(Action onDismiss)
        {
            PlayerPrefs.SetInt(PREFS_COUNTER_2, 0);
            PlayerPrefs.Save();
            DialogListener listener = DialogUtil.showDialog2Buttons(
                LeanLocalization.GetTranslationText("rate_us_title"),
                LeanLocalization.GetTranslationText("rate_us_message"),
                LeanLocalization.GetTranslationText("later"),
                LeanLocalization.GetTranslationText("rate"))
                .setOnButton2Click(rateAndReview);
            listener.onDismissed = onDismiss;
        }

        public static void rateAndReview()
        {
            PlayerPrefs.SetInt(PREFS_RATED, 1);
            PlayerPrefs.Save();
            Application.OpenURL(Constant.LINK_SHARE);
        }
    }
}
