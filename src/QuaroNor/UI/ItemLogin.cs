/*
 * Handles the login click: on iPhone it sets LoginHelper's indicator flag and calls logInFacebook
 * directly, while other platforms load the login dialog scene additively.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuaroNor.UI {
	public class ItemLogin : MonoBehaviour {
		public void onClickButtonLogin() {
			SoundManager.playSoundOnClick();
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				LoginHelper.showIndicatorBackground = true;
				LoginHelper.logInFacebook();
			}
			else {
				SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogLogin", LoadSceneMode.Additive);
			}
		}
	}
}
