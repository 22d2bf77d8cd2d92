/*
 * Slides an element in from one canvas width or height away. Start records the resting local
 * position, works out the off-screen position, and moves the element there. show tweens back to
 * rest over 0.3 seconds; hide returns it off-screen.
 */
using UnityEngine;
using DG.Tweening;

public class StartupMoveAnim : StartupBaseAnim {
	public enum MoveDirection {
		Left, Right, Up, Down
	}

	public MoveDirection moveFrom;
	internal Vector2 startupPosition;
	internal Vector2 animatingPostion;
	private bool isInitialized;

	void Start() {
		startupPosition = transform.localPosition;

		var canvas = GetComponentInParent<Canvas>();
		Vector2 canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;

		// For example, Left with a 1080-wide canvas and a resting x of 0 hides the element at x =
		// -1080. Converting through Vector2 also sets z to 0.
		if (moveFrom == MoveDirection.Left) {
			animatingPostion = startupPosition + Vector2.left * canvasSize.x;
		} else if (moveFrom == MoveDirection.Right) {
			animatingPostion = startupPosition + Vector2.right * canvasSize.x;
		} else if (moveFrom == MoveDirection.Up) {
			animatingPostion = startupPosition + Vector2.up * canvasSize.y;
		} else if (moveFrom == MoveDirection.Down) {
			animatingPostion = startupPosition + Vector2.down * canvasSize.y;
		}

		transform.localPosition = animatingPostion;
		isInitialized = true;
	}

	public override void show(TweenCallback onComplete = null) {
		if (!isInitialized) {
			// Before Start has run, the move is delayed by 0.1 seconds, giving Start the chance to
			// record the positions first.
			DOVirtual.DelayedCall (0.1f, () => {
				transform.DOLocalMove (startupPosition, 0.3f).OnComplete (onComplete);
			});
		} else {
			transform.DOLocalMove (startupPosition, 0.3f).OnComplete (onComplete);
		}
	}

	public override void hide(TweenCallback onComplete = null) {
		transform.DOLocalMove (animatingPostion, 0.3f).OnComplete (onComplete);
	}
}
