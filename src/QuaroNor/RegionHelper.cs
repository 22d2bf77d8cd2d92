using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace QuaroNor
{
    /// <summary>
    /// The player's country, taken from the device's region settings and kept in PlayerPrefs.
    /// </summary>
    public static class RegionHelper
    {
        private const string PREFS_COUNTRY_CODE = "region_country_code";
        private const string PREFS_COUNTRY_NAME = "region_country_name";

        /// <summary>
        /// Two-letter code such as "US"; empty while unknown.
        /// </summary>
        public static string getCountryCode()
        {
            return PlayerPrefs.GetString(PREFS_COUNTRY_CODE, "");
        }

        public static string getCountryName()
        {
            return PlayerPrefs.GetString(PREFS_COUNTRY_NAME, "");
        }

        /// <summary>
        /// Reads the device's region on the next frame, then calls back. A device set to no region
        /// leaves the country unknown.
        /// </summary>
        public static void detectCountry(MonoBehaviour behaviour, Action onDetected)
        {
            behaviour.StartCoroutine(detect(onDetected));
        }

        private static IEnumerator detect(Action onDetected)
        {
            yield return null;
            string culture = CultureInfo.CurrentCulture.Name;
            if (culture.Contains("-"))
            {
                RegionInfo region = new RegionInfo(culture);
                PlayerPrefs.SetString(PREFS_COUNTRY_CODE, region.TwoLetterISORegionName);
                PlayerPrefs.SetString(PREFS_COUNTRY_NAME, region.EnglishName);
                PlayerPrefs.Save();
            }
            Utils.Log("RegionHelper", "country = " + getCountryCode());
            if (onDetected != null)
            {
                onDetected();
            }
        }
    }

    /// <summary>
    /// Loads the phrases of the player's language (a downloaded file if there is one).
    /// </summary>
    public static class LanguageHelper
    {
        public static void loadLanguageFileFromLocal()
        {
            string languageCode = string.IsNullOrEmpty(User.main.languageCode) ? "EN" : User.main.languageCode;
            Lean.Localization.LeanLocalizationLoader.instance.LoadFromSource(languageCode);
            Lean.Localization.LeanLocalization.CurrentLanguage = languageCode;
        }
    }
}
