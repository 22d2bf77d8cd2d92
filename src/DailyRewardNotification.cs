using UnityEngine;
using QuaroNor.UI;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Badge showing the number of unclaimed daily rewards; it starts hidden until updateUI or zoomIn
/// reveals it.
/// </summary>
public class DailyRewardNotification : MonoBehaviour {
	static DailyRewardNotification instance;
	// Use this for initialization
	void Start () {
		instance = this;
		gameObject.SetActive (false);
	}
	/// <summary>
	/// At zero the badge shrinks from full size and is hidden when done; otherwise it is shown at
	/// full size with the count and true is returned.
	/// </summary>
	public static bool updateUI(){
		if (instance != null && instance.gameObject != null) {
			int number = QuaroNor.UI.DailyRewardScene.countUnclaimedReward ();
			if (number == 0) {
				instance.transform.localScale = Vector3.one;
				instance.transform.DOScale (0.01f, .3f).SetEase (Ease.InBack).OnComplete (() => {
					instance.gameObject.SetActive(false);
				});
				return false;
			} else {
				instance.transform.localScale = Vector3.one;
				instance.gameObject.SetActive (true);
				instance.GetComponentInChildren<Text> ().text=number+"";
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Pop-in animation that runs only when updateUI found unclaimed rewards.
	/// </summary>
	public static void zoomIn(){
		if (updateUI ()) {
			instance.gameObject.SetActive (true);
			instance.transform.localScale = Vector3.one * 0.01f;
			instance.transform.DOScale (1f, .3f).SetEase (Ease.OutBack);
		}	
	}
	public static void setInvisible(){
		if (instance != null && instance.gameObject != null) {
			instance.gameObject.SetActive (false);
		}	
	}
}
