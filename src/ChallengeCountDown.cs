/*
 * Shows a challenge's remaining time in up to two text labels and counts it down once per
 * real-time second. The start value comes from ChallengeHelper's cache, or from ParseClient when
 * the cache holds zero or less. While counting, it raises one-shot warnings as the remainder first
 * drops to five minutes and to two minutes, then raises an Ended event after the loop finishes.
 * The two warning flags are never reset here, so each warning fires at most once per component
 * instance.
 */
using System.Collections;
using TapBattle;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeCountDown : MonoBehaviour
{
    public Text textCountDown;
    public Text textCountDown2;

    private bool calledEvent5Mins = false;
    private bool calledEvent2Mins = false;

    private void OnEnable() {
        startCountDown();
    }

    public void startCountDown() {
        var challengeRemainingTime =  ChallengeHelper.getRemainingTimeSeconds();
        print("challenge remainingTime = " + challengeRemainingTime);
        if(challengeRemainingTime <= 0)
        {
            // When the server replies -1, that value is cached, the challenge is disabled and no
            // countdown starts. Any other non-positive reply is not cached but still starts a
            // countdown; for example, -5000 ms gives countDown(-5), which skips the loop and fires
            // Ended at once.
            ParseClient.getChallengeRemainingTime((long timeMs) =>
            {
                // The reply may arrive after this component was destroyed, and Unity's overloaded
                // null check catches that before StartCoroutine runs.
                if (this != null)
                {
                    if(timeMs <= 0)
                    {
                        if (timeMs == -1)
                        {
                            ChallengeHelper.cacheRemainingTimeSeconds(-1);
                            EventManager.TriggerEvent(new GameEvent("DisableChallenge"));
                            return;
                        }
                    } else
                    {
                        ChallengeHelper.cacheRemainingTimeSeconds(timeMs / 1000);
                    }

                    print("getChallengeRemainingTime: timeMs = " + timeMs);
                    // Integer division drops the milliseconds: 90500 ms becomes 90 s.
                    StartCoroutine(countDown(timeMs / 1000));
                }
            });
        } else
        {
            StartCoroutine(countDown(challengeRemainingTime));
        }
    }

    public void stopCountDown() {
        StopAllCoroutines();
    }

	IEnumerator countDown(long seconds)
	{
		// Real-time waits and realtimeSinceStartup keep the count running while Time.timeScale is
		// slowed or zero.
		var delay = new WaitForSecondsRealtime(1);
		float startTime = Time.realtimeSinceStartup;
        long remaining = seconds;
        
		// The loop exits only after a pass computes a negative remainder. That value is displayed,
		// and Ended fires about a second after the display reaches zero.
		while (remaining >= 0)
        {
			float now = Time.realtimeSinceStartup;
			float elapsedTime = now - startTime;
            // The remainder comes from total elapsed time, not from decrementing, so late frames
            // cause no drift. For example, 125 s with 5.7 s elapsed gives 120, which fires
            // Remain2, and also fires Remain5 if it has not fired yet.
            remaining = seconds - (long)elapsedTime;
            // The remaining > 0 test stops the warnings at zero. A countdown that starts under 300
            // s fires Remain5 on its first pass.
            if (!calledEvent5Mins && remaining > 0 && remaining <= 300)
            {
                EventManager.TriggerEvent(new ChallengeEndingEvent(ChallengeEndingEventType.Remain5));
                calledEvent5Mins = true;
            }

            if (!calledEvent2Mins && remaining > 0 && remaining <= 120)
            {
                EventManager.TriggerEvent(new ChallengeEndingEvent(ChallengeEndingEventType.Remain2));
                calledEvent2Mins = true;
            }

            string remainTimeString = ChallengeHelper.exchangeRemainingTime(remaining);
            if (textCountDown != null && textCountDown.gameObject.activeInHierarchy)
            {
                textCountDown.text = remainTimeString;
            }

            if (textCountDown2 != null && textCountDown2.gameObject.activeInHierarchy)
            {
                textCountDown2.text = remainTimeString;
            }

			yield return delay;
		}
        EventManager.TriggerEvent(new ChallengeEndingEvent(ChallengeEndingEventType.Ended));
	}
}
