/*
 * The rate button plays the click sound, logs a rate_popup action, then opens rate-and-review.
 */
using UnityEngine;

namespace QuaroNor.UI {
public class ItemRate : MonoBehaviour {
        public void onClickButtonRate() {
			SoundManager.playSoundOnClick();
			RubyAnalytics.logEventAction("rate_popup", "rate");
            RateUsManager.rateAndReview();
        }
    }
}
