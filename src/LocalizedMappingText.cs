/*
 * Keeps a UI Text showing the translation of PhraseName, optionally filled with values through
 * string.Format, and enlarges the font by deltaSize when the current language is "RU". Awake
 * records the starting font size and fallback text. UpdateTranslation, updateValues and
 * updatePhraseName all end in formatLocalizedText, which rewrites the text and then refreshes the
 * uppercase helper and the parent horizontal layout. updateAllObjects re-applies translation to
 * every instance found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean.Localization;

[ExecuteInEditMode]
[DisallowMultipleComponent]
[RequireComponent(typeof(Text))]
public class LocalizedMappingText : LeanLocalizedBehaviour
{
	[Tooltip("If PhraseName couldn't be found, this text will be used")]
	public string FallbackText;
	public int deltaSize;
	/// <summary>
	/// Font size captured in Awake; the RU size is always computed from it, so repeated calls never
	/// add deltaSize twice.
	/// </summary>
	int orginalSize;
	public string[] values;



	public void formatLocalizedText()
	{

		// Only acts when a translation exists for PhraseName; otherwise the text set by
		// UpdateTranslation (the fallback) is left as is.
		if (LeanLocalization.GetTranslationText(PhraseName) != null)
		{
			if (LeanLocalization.CurrentLanguage.Equals("RU"))
			{
				GetComponent<Text>().fontSize = orginalSize + deltaSize;
			}
			else
			{
				GetComponent<Text>().fontSize = orginalSize;
			}

			// values must be non-null here; with values {"3"} a phrase "Level {0}" becomes "Level
			// 3".
			if (values.Length > 0)
			{
				GetComponent<Text>().text = string.Format(LeanLocalization.GetTranslationText(PhraseName), values);
			}
			else
			{
				GetComponent<Text>().text = LeanLocalization.GetTranslationText(PhraseName);
			}

            formatAlignment();
			
		}

	}

	public void updateValues(string[] values)
	{
		this.values = values;
		formatLocalizedText();
	}

	public void updatePhraseName(string phraseName)
	{
		PhraseName = phraseName;
		formatLocalizedText();
	}

	protected virtual void Awake()
	{
		orginalSize = GetComponent<Text>().fontSize;
		if (string.IsNullOrEmpty(FallbackText) == true)
			FallbackText = GetComponent<Text>().text;
	}

	public override void UpdateTranslation(LeanTranslation translation)
	{
		var text = GetComponent<Text>();

		if (translation != null)
		{
			text.text = translation.Text;
		}
		else
		{
			text.text = FallbackText;
		}

		// When a translation exists, this overwrites the text just set, applying values and font
		// size; otherwise the fallback text stays.
		formatLocalizedText();
	}

    void formatAlignment()
    {

        if (gameObject.GetComponent<UppercaseHelper>() != null)
        {
            gameObject.GetComponent<UppercaseHelper>().updateUI();
        }

		if(gameObject.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>() != null )
		{
			try
			{
				// Rebuilds the nearest parent horizontal layout at once so its sizes follow the
				// new text.
				UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>().GetComponent<RectTransform>());
			}
			catch(System.Exception e)
			{

			}
		}


    }

	public static void updateAllObjects()
	{
		LocalizedMappingText[] objects = GameObject.FindObjectsOfType<LocalizedMappingText>();
		foreach(LocalizedMappingText obj in objects)
		{
			obj.UpdateTranslation(LeanLocalization.GetTranslation(obj.PhraseName));
		}
	}
}
