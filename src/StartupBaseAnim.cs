/*
 * No-op base for startup animations; these never invoke onComplete.
 */
using UnityEngine;
using DG.Tweening;

public class StartupBaseAnim : MonoBehaviour {
	public virtual void show(TweenCallback onComplete = null) {
	}
	public virtual void hide(TweenCallback onComplete = null) {
	}
}
