/*
 * Hides a CanvasGroup in Awake, then fades its alpha to 1 or 0 over 0.3 seconds.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class StartupFadeAnim : StartupBaseAnim {

	void Awake() {
		GetComponent<CanvasGroup>().alpha = 0;
	}

	public override void show(TweenCallback onComplete = null) {
		GetComponent<CanvasGroup>().DOFade (1, 0.3f).OnComplete (onComplete);
	}

	public override void hide(TweenCallback onComplete = null) {
		GetComponent<CanvasGroup>().DOFade (0, 0.3f).OnComplete (onComplete);
	}
}
