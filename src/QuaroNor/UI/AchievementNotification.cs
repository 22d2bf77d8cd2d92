using UnityEngine;
using QuaroNor.UI;
using UnityEngine.UI;
using DG.Tweening;

namespace QuaroNor.UI{
	/// <summary>
	/// Badge showing the number of unclaimed achievements; the last instance to start becomes the
	/// one the static methods use.
	/// </summary>
	public class AchievementNotification : MonoBehaviour
	{
		static  AchievementNotification instance;
		void Start(){
			instance = this;
			gameObject.SetActive (false);
		}
		/// <summary>
		/// Returns true only when the badge is showing a count, at full size; at zero it shrinks
		/// from full size and hides when the tween finishes.
		/// </summary>
		public static bool updateUI(){
			if (instance != null && instance.gameObject != null) {
				int number = AchievementHelper.countUnclaimedAchievements ();
				if (number == 0) {
					instance.transform.localScale = Vector3.one;
					instance.transform.DOScale (0.01f, .3f).SetEase (Ease.InBack).OnComplete (() => {
						instance.gameObject.SetActive(false);
					});
					return false;
				} else {
					// A shrink still running would hide the badge, and a finished one left it tiny.
					DOTween.Kill (instance.transform);
					instance.transform.localScale = Vector3.one;
					instance.gameObject.SetActive (true);
					instance.GetComponentInChildren<Text> (true).text=number+"";
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Pops the badge in from nearly zero scale, but only when there is something to count.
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
}
