/*
 * Dialog for a rewarded ball. It shows the ball's preview sprite and name, keeps its content
 * hidden until the dialog appears, then grows the content from 0.01 to its scene-set scale over
 * 0.2 seconds. On removal it unloads its own additive scene.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DialogBallRewarded : Dialog
{
	public Image ballImage;
	public Text ballName;
	public Transform content;

	void Awake()
	{
		if (content != null)
		{
			content.gameObject.SetActive(false);
		}
	}

	protected override void onDialogAppeared()
	{
		if (content != null)
		{
			// The end value is the x scale read before the tween starts, and it is applied to all
			// three axes.
			DOVirtual.Float(0.01f, content.localScale.x, 0.2f, (float scale) => { content.localScale = new Vector3(scale, scale, scale); })
				.OnStart(() =>
				{
					content.gameObject.SetActive(true);
				});
		}
	}

	public void setData(BallData ballData)
	{
		ballImage.sprite = Resources.Load<Sprite>("balls/preview/" + ballData.iconName);
		ballName.text = ballData.ballName;
	}

	protected override void removeSelf()
	{
		SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogBallRewarded");
	}
}
