// Stand-in for Lean Localization (stubs/LeanLocalization): the localized components. Each one
// shows its phrase when it is enabled and again whenever LeanLocalization.CurrentLanguage is set.
// PhraseName is a plain field: setting it does not refresh the component by itself.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lean.Localization
{
    public abstract class LeanLocalizedBehaviour : MonoBehaviour
    {
        public string PhraseName;

        public abstract void UpdateTranslation(LeanTranslation translation);

        protected virtual void OnEnable() { refresh(); }

        internal void refresh()
        {
            try { UpdateTranslation(LeanLocalization.GetTranslation(PhraseName)); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>Puts the phrase into the Text beside it; an unknown phrase leaves FallbackText,
    /// or the text it has, in place.</summary>
    public class LeanLocalizedText : LeanLocalizedBehaviour
    {
        public string FallbackText;

        public override void UpdateTranslation(LeanTranslation translation)
        {
            Text text = GetComponent<Text>();
            if (text == null) return;
            if (translation != null) text.text = translation.Text;
            else if (!string.IsNullOrEmpty(FallbackText)) text.text = FallbackText;
        }
    }

    /// <summary>As LeanLocalizedText, with the phrase's {0}, {1}... filled from Args.</summary>
    public class LeanLocalizedTextArgs : LeanLocalizedBehaviour
    {
        public string FallbackText;
        public string[] Args = new string[0];

        public override void UpdateTranslation(LeanTranslation translation)
        {
            Text text = GetComponent<Text>();
            if (text == null) return;
            string format = translation != null ? translation.Text : FallbackText;
            if (string.IsNullOrEmpty(format)) return;
            try { text.text = Args != null && Args.Length > 0 ? string.Format(format, Args) : format; }
            catch (FormatException) { text.text = format; }
        }
    }
}
