/*
 * Animates a list of objects in a staggered sequence. Each 0.3-second tween starts 0.15 seconds
 * after the one before it and activates its object when it begins. A shared counter fires the
 * callback once all the tweens complete, so three objects finish at 0.6 seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class TweenUtils {
	private static float timeEffect = 0.3f;
	private static float timeDelay = 0.15f;

	public static void scaleObjects(List<GameObject> objects, float amount, Ease easing, bool from, TweenCallback callback = null) {
		int count = 0;

		// With an empty list no tween completes, so the callback never runs.
		for (int i = 0; i < objects.Count; ++i) {
			GameObject obj = objects [i];
			Tweener tween = obj.transform.DOScale (amount, timeEffect).SetDelay (i*timeDelay).SetEase (easing).OnStart (()=>{
				obj.SetActive (true);
			}).OnComplete (()=>{
				count++;
				if (count == objects.Count && callback != null)
					callback();
			});

			// From animates from the given value to the current one; otherwise the value is added
			// to the current one.
			if (from) {
				tween.From ();
			} else {
				tween.SetRelative ();	
			}
		}
	}

	public static void moveObjects(List<GameObject> objects, float distance, Ease easing, bool from, TweenCallback callback = null) {
		int count = 0;

		for (int i = 0; i < objects.Count; ++i) {
			GameObject obj = objects [i];
			// Only the local X coordinate moves.
			Tweener tween = obj.transform.DOLocalMoveX (distance, timeEffect).SetDelay (i*timeDelay).SetEase (easing).OnStart (()=>{
				obj.SetActive (true);
			}).OnComplete (()=>{
				count++;
				if (count == objects.Count && callback != null)
					callback();
			});

			if (from) {
				tween.From ();
			} else {
				tween.SetRelative ();	
			}
		}
	}
}
