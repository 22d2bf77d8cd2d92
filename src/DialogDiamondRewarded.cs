/*
 * Dialog that shows a diamond reward amount. On close it normally flies its diamond icons into an
 * on-screen diamond counter, then runs the callback and unloads its own additive scene. The
 * counter comes from a Summary scene when one is loaded, otherwise from the main
 * DiamondUIDirector. After setNoEffect, closing skips the flight: the callback runs once the base
 * close completes, and removeSelf unloads the scene. The caller sets the amount, the callback and,
 * if wanted, setNoEffect before the dialog is closed.
 */
using System;
using DG.Tweening;
using Lean.Localization;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DialogDiamondRewarded : Dialog
{
	public LocalizedMappingText textGotReward;
	public Text rewardValue;
	public Transform diamondGroup;
	public Transform diamondHolder;
	public AudioClip claimAudio;
	public AudioClip gemsAudio;
	
	/// <summary>
	/// Run when the diamonds arrive in the effect paths, or after the base close when noEffect is
	/// set.
	/// </summary>
	private Action callback;
	private bool noEffect;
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
			DOVirtual.Float(0.01f, content.localScale.x, 0.2f, (float scale) => { content.localScale = new Vector3(scale, scale, scale); })
				.OnStart(() =>
				{
					content.gameObject.SetActive(true);
				});
		}
	}

	public void setDiamondAmount(int numDiamonds)
	{
		rewardValue.text = "+" + numDiamonds;
		textGotReward.updateValues(new string[] {numDiamonds.ToString()});
	}

	public void setCallback(Action callback)
	{
		this.callback = callback;
	}

	public override void closeDialog(Action onComplete)
	{
		// The flight starts before the base close runs, so the icons move while the dialog closes.
		if (!noEffect)
		{
			runEffectCollecting();
		}

		base.closeDialog(() =>
		{
			// In the effect paths the animation already runs the callback, so here it runs only
			// when noEffect is set, and never twice.
			if (noEffect && callback != null) callback();
			if (onComplete != null) onComplete();
		});
	}

	protected override void removeSelf()
	{
		// With the effect on, the scene unload happens inside the animation's completion, so
		// removeSelf does nothing in that case.
		if (noEffect)
		{
			SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded");
		}
	}

	public void runEffectCollecting()
	{
		if (FindObjectOfType<Summary>() != null)
		{
			runEffectCollectingDiamondFromSceneSummary();
		}
		else
		{
			runEffectCollectingDiamond();
		}
	}

	internal void runEffectCollectingDiamond()
	{
		SoundManager.instance.playClip(claimAudio);
		// A copy of the counter is placed under "Diamond Holder" with the original's text, and its
		// layout is rebuilt at once. The copy stays visible while the original is hidden, and the
		// original is shown again when the last icon lands.
		GameObject originTarget = FindObjectOfType<DiamondUIDirector>().gameObject;
		Transform DiamondHolder = GameObject.Find("Diamond Holder").transform;
		Transform targetTransform = Instantiate(originTarget, DiamondHolder, true).transform;

		Vector3 mainUIPos = targetTransform.Find("Icon").position;
		// The target is in holder space. diamondGroup sits at the holder origin at scale 2, so
		// moving an icon to half this offset in group space lands it on the target, as long as
		// there is no rotation.
		Vector3 localPos = DiamondHolder.InverseTransformPoint(mainUIPos);
		targetTransform.GetComponentInChildren<Text>().text = originTarget.GetComponentInChildren<Text>().text;
		LayoutRebuilder.ForceRebuildLayoutImmediate(targetTransform.GetComponent<RectTransform>());
		originTarget.SetActive(false);

		diamondGroup.SetParent(DiamondHolder, true);

		float animTime = 0.4f;
		diamondGroup.DOScale(2, animTime);
		diamondGroup.DOLocalMove(Vector3.zero, animTime).OnComplete(() =>
		{
			float countDelay = 0;
			// Icons leave from the highest index down, each 0.2 s after the one before. With 3
			// icons, child 2 starts at 0.2 s, child 1 at 0.4 s and child 0 at 0.6 s, so child 0
			// lands last and does the cleanup.
			for (int i = diamondGroup.childCount - 1; i >= 0; i--)
			{
				int _i = i;
				Transform diamondIcon = diamondGroup.GetChild(i);
				countDelay += 0.2f;
				diamondIcon.DOScale(0.4f, animTime).SetEase(Ease.InBack).SetDelay(countDelay);
				diamondIcon.DOLocalMoveX(localPos.x / 2f, animTime).SetDelay(countDelay).SetEase(Ease.InCubic);
				diamondIcon.DOLocalMoveY(localPos.y / 2f, animTime).SetDelay(countDelay).OnComplete(() =>
				{
					diamondIcon.GetComponent<Image>().DOFade(0, 0.2f);
					if (_i == 0)
					{
						originTarget.SetActive(true);
						Destroy(targetTransform.gameObject);
						Destroy(diamondGroup.gameObject);
					}

					// The highest-index icon lands first. The counter refresh, the sound, the
					// callback and the scene unload therefore all start while the other icons are
					// still flying.
					if (_i == diamondGroup.childCount - 1)
					{
						DiamondUIDirector.updateAllObjects();
						SoundManager.instance.playClip(gemsAudio);
						if (callback != null) callback();
						SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded");
					}
				});
			}
		});
	}

	private void runEffectCollectingDiamondFromSceneSummary()
	{
		SoundManager.instance.playClip(claimAudio);
		Summary summary = FindObjectOfType<Summary>();
		Transform DiamondHolder = GameObject.Find("Diamond Holder").transform;
				
		GameObject originTarget = summary.diamondGroup;
		// The original loses its DiamondUIDirector before it is cloned, so neither copy has one
		// during the flight. Both get one back when the last icon lands.
		Destroy(originTarget.GetComponentInChildren<DiamondUIDirector>());
		GameObject targetObject = Instantiate(originTarget);
		Transform targetTransform = targetObject.transform;
		
		originTarget.SetActive(false);
		targetTransform.SetParent(DiamondHolder);
		targetTransform.localScale = Vector3.one;

		// The start point and the target are both taken in summary.root's space, and the start
		// point is used as the copy's local position under the holder.
		Vector3 startPos = summary.root.InverseTransformPoint(summary.transformTotalDiamonds.position); 
		Vector3 localPos = summary.root.InverseTransformPoint(summary.transformTotalDiamonds.Find("Icon").position);
		targetTransform.localPosition = startPos;
		
		diamondGroup.SetParent(DiamondHolder);
		
		float animTime = 0.4f;
		diamondGroup.DOScale(2, animTime);
		diamondGroup.DOLocalMove(Vector3.zero, animTime).OnComplete(() =>
		{
			float countDelay = 0;
			for (int i = diamondGroup.childCount - 1; i >= 0; i--)
			{
				int _i = i;
				Transform diamondIcon = diamondGroup.GetChild(i);
				countDelay += 0.2f;
				diamondIcon.DOScale(0.4f, animTime).SetEase(Ease.InBack).SetDelay(countDelay);
				diamondIcon.DOLocalMoveX(localPos.x / 2f, animTime).SetDelay(countDelay).SetEase(Ease.InCubic);
				diamondIcon.DOLocalMoveY(localPos.y / 2f, animTime).SetDelay(countDelay).OnComplete(() =>
				{
					diamondIcon.GetComponent<Image>().DOFade(0, 0.2f);
					// In this path the callback and the scene unload wait for child 0, the last
					// icon to land. Only the counter refresh and the sound happen at the first
					// landing.
					if (_i == 0)
					{
						originTarget.AddComponent<DiamondUIDirector>();
						targetObject.AddComponent<DiamondUIDirector>();
						originTarget.SetActive(true);
						
						Destroy(targetObject);
						Destroy(diamondGroup.gameObject);
						
						if (callback != null) callback();
						SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded");
					}

					if (_i == diamondGroup.childCount - 1)
					{
						DiamondUIDirector.updateAllObjects();
						SoundManager.instance.playClip(gemsAudio);
					}
				});
			}
		});
	}

	/// <summary>
	/// Must be called before closeDialog, because closeDialog reads the flag at once to decide
	/// whether to run the flight.
	/// </summary>
	internal void setNoEffect()
	{
		noEffect = true;
	}
}
