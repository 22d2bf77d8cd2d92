// Stand-in for Lean Localization (stubs/LeanLocalization): phrases by name for the current
// language, read from the game's language files (LeanLocalizationLoader); CurrentLanguage is saved
// in PlayerPrefs and setting it refreshes every enabled localized component.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Lean.Localization
{
    /// <summary>One phrase's text in the current language.</summary>
    public class LeanTranslation
    {
        public string Text;
        public LeanTranslation(string text) { Text = text; }
    }

    public static class LeanLocalization
    {
        const string PrefsKey = "LeanLocalization.CurrentLanguage";
        /// <summary>The language whose file the game ships (src/Resources/Localization/EN.txt); a
        /// phrase missing from another language falls back to it.</summary>
        const string DefaultLanguage = "EN";

        static readonly Dictionary<string, Dictionary<string, LeanTranslation>> languages = new Dictionary<string, Dictionary<string, LeanTranslation>>();
        static string currentLanguage;

        static LeanLocalization() { StandIn.onReset += () => { languages.Clear(); currentLanguage = null; }; }

        public static string CurrentLanguage
        {
            get
            {
                if (currentLanguage == null) currentLanguage = PlayerPrefs.GetString(PrefsKey, DefaultLanguage);
                return currentLanguage;
            }
            set
            {
                currentLanguage = value;
                PlayerPrefs.SetString(PrefsKey, value);
                Debug.Log("[LeanLocalization] CurrentLanguage = " + value);
                foreach (LeanLocalizedBehaviour b in UnityEngine.Object.FindObjectsOfType<LeanLocalizedBehaviour>())
                    if (b.isActiveAndEnabled) b.refresh();
            }
        }

        /// <summary>The culture of the current language code ("EN" -> en, "TR" -> tr); the invariant
        /// culture for a code .NET does not know.</summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                try { return CultureInfo.GetCultureInfo(CurrentLanguage.ToLowerInvariant()); }
                catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
            }
        }

        public static LeanTranslation GetTranslation(string phraseName)
        {
            if (phraseName == null) return null;
            LeanTranslation t;
            if (phrases(CurrentLanguage).TryGetValue(phraseName, out t)) return t;
            if (phrases(DefaultLanguage).TryGetValue(phraseName, out t)) return t;
            return null;
        }

        public static string GetTranslationText(string phraseName)
        {
            LeanTranslation t = GetTranslation(phraseName);
            return t != null ? t.Text : null;
        }

        public static string GetTranslationText(string phraseName, string fallback)
        {
            return GetTranslationText(phraseName) ?? fallback;
        }

        // The phrases live in the scene in Unity; here a language is loaded the first time it is asked for.
        static Dictionary<string, LeanTranslation> phrases(string code)
        {
            if (!languages.ContainsKey(code)) LeanLocalizationLoader.instance.LoadFromSource(code);
            return languages[code];
        }

        internal static void setPhrases(string code, Dictionary<string, LeanTranslation> table) { languages[code] = table; }
    }

    /// <summary>Loads a language file: the downloaded update under persistentDataPath/Localization
    /// if there is one, else the game's own Resources/Localization/CODE.</summary>
    public class LeanLocalizationLoader : MonoBehaviour
    {
        static LeanLocalizationLoader current;

        public static LeanLocalizationLoader instance
        {
            get
            {
                if (current == null)
                {
                    var go = new GameObject("LeanLocalizationLoader");
                    DontDestroyOnLoad(go);
                    current = go.AddComponent<LeanLocalizationLoader>();
                }
                return current;
            }
        }

        public void LoadFromSource(string languageCode)
        {
            string code = languageCode.ToUpperInvariant();
            string path = Path.Combine(Application.persistentDataPath, "Localization", code + ".txt");
            string text = null, source = path;
            if (File.Exists(path)) text = File.ReadAllText(path);
            else
            {
                source = "Resources/Localization/" + code;
                TextAsset asset = Resources.Load<TextAsset>("Localization/" + code);
                if (asset != null) text = asset.text;
            }
            var table = new Dictionary<string, LeanTranslation>();
            if (text == null) Debug.LogWarning("[LeanLocalization] no language file for " + code);
            else
            {
                foreach (string raw in text.Split('\n'))
                {
                    string line = raw.Trim().TrimStart('\uFEFF');
                    int eq = line.IndexOf('=');
                    if (line.Length == 0 || line.StartsWith("//") || eq <= 0) continue;
                    table[line.Substring(0, eq).Trim()] = new LeanTranslation(line.Substring(eq + 1).Trim().Replace("\\n", "\n"));
                }
                Debug.Log("[LeanLocalization] loaded " + table.Count + " phrases for " + code + " from " + source);
            }
            LeanLocalization.setPhrases(code, table);
            if (languageCode != code) LeanLocalization.setPhrases(languageCode, table);
        }
    }
}
