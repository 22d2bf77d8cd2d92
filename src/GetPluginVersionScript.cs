using UnityEngine;
using UnityEngine.UI;

public class GetPluginVersionScript : MonoBehaviour
{
	/// <summary>
	/// Filled in Start from the scene object named "PluginVersionText", which must carry a Text
	/// component.
	/// </summary>
	GameObject Text;

	// Use this for initialization
	void
	Start ()
	{
		// Get reference to the text component object
		Text = GameObject.Find ("PluginVersionText");

		// Get the plugin version and put it in the text
		Text.GetComponent<Text> ().text = IronSource.pluginVersion ();
	}

	// Update is called once per frame
	void
	Update ()
	{

	}

}
