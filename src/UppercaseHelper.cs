/*
 * Rewrites a UI Text's casing according to the selected method. It runs one frame after Start,
 * when values change in the editor, or for every active instance through updateAllObjects.
 */
using Lean.Localization;
using System.Collections;
using UnityEngine;

public class UppercaseHelper : MonoBehaviour
{
    [SerializeField]
    private Method method;

	// Use this for initialization
	private IEnumerator Start()
    {
        // Waiting one frame lets changes made to the text during that first frame be included.
        yield return null;

        updateUI();
	}

	protected virtual void OnValidate()
    {
        updateUI();
    }

	public void updateUI()
	{
		if (gameObject.GetComponent<UnityEngine.UI.Text>() != null)
		{
			var text = gameObject.GetComponent<UnityEngine.UI.Text>().text;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			// For "hello WORLD": FirstLetter gives "Hello world"; FirstLetterFull gives "Hello
			// WORLD", because ToTitleCase leaves all-caps words alone; All gives "HELLO WORLD";
			// None gives "hello world".
			switch (method)
			{
				case Method.FirstLetter:
							gameObject.GetComponent<UnityEngine.UI.Text>().text = text.Substring(0, 1).ToUpper(LeanLocalization.CurrentCulture) + text.Substring(1).ToLower(LeanLocalization.CurrentCulture);
							break;
				case Method.FirstLetterFull:
							gameObject.GetComponent<UnityEngine.UI.Text>().text = LeanLocalization.CurrentCulture.TextInfo.ToTitleCase(text);
							break;
				case Method.All:
							// Uses the thread's current culture, not the LeanLocalization culture
							// that the other cases use.
							gameObject.GetComponent<UnityEngine.UI.Text>().text = text.ToUpper();
							break;
				case Method.None:
							gameObject.GetComponent<UnityEngine.UI.Text>().text = text.ToLower(LeanLocalization.CurrentCulture);
							break;
			}
		}
	}

	public static void updateAllObjects()
	{
		// FindObjectsOfType returns only active objects, so inactive texts keep their old casing.
		UppercaseHelper[] allTexts = (UppercaseHelper[])GameObject.FindObjectsOfType(typeof(UppercaseHelper));
		foreach (UppercaseHelper t in allTexts)
		{
				t.updateUI();
		}
	}

    #region private data
    [SerializeField]
    private enum Method
    {
        None,
        FirstLetter,
        FirstLetterFull,
        All
    }
    #endregion
}
