/*
 * Shrinks an object to 0.01 scale in Awake and zooms it back to its saved scale with an
 * overshooting ease.
 */
using UnityEngine;
using DG.Tweening;

public class StartupZoomAnim : StartupBaseAnim {
	private Vector3 startupScale;

	void Awake() {
		startupScale = transform.localScale;
		transform.localScale = Vector3.one*0.01f;
	}
	public override void show(TweenCallback onComplete = null) {
		transform.DOScale (startupScale, 0.3f).SetEase (Ease.InOutBack).OnComplete(onComplete);
	}

	public override void hide(TweenCallback onComplete = null) {
		// Hiding goes to a uniform 0.01, not to the original proportions.
		transform.DOScale (0.01f, 0.3f).SetEase (Ease.InOutBack).OnComplete(onComplete);
	}
}
