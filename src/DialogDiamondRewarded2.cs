/*
 * Plays the collect effect for a diamond reward dialog and unloads its scene when done.
 * closeDialog starts the effect only when noEffect is false, and removeSelf unloads the dialog
 * scene only when it is true, so exactly one of the two paths unloads a scene. The effect clones
 * the diamond counter into "Diamond Holder", flies each child of diamondGroup onto the clone's
 * icon, then restores the real counter and plays the gems sound.
 */
using DG.Tweening;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DialogDiamondRewarded2 : Dialog {
	public Text textTitle;
	public Text rewardValue;
	public Transform diamondGroup;
	public Transform diamondHolder;

	public AudioClip claimAudio;
	public AudioClip gemsAudio;

	/// <summary>
	/// Set to true here and not reassigned in this class, so closing normally skips the collecting
	/// effect.
	/// </summary>
	private bool noEffect = true;

    public void setDiamondAmount(int numDiamonds) {
        rewardValue.text = "+" + numDiamonds;
    }

    /// <summary>
    /// Forwards onComplete through a wrapper so a null callback is tolerated.
    /// </summary>
    public override void closeDialog (System.Action onComplete)
	{
		if (!noEffect)
            runEffectCollecting();
        base.closeDialog(() => {
            if (onComplete != null)
                onComplete();
        });
	}

	protected override void removeSelf()
    {
        if (noEffect)
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded2");
    }

	public void runEffectCollecting () {
		runEffectCollectingDiamond();
	}

	internal void runEffectCollectingDiamond() {
        SoundManager.instance.playClip(claimAudio);

        // Clones the live diamond counter under the holder with worldPositionStays true, so the
        // clone appears exactly where the original is drawn and can be animated over while the
        // original is hidden.
        Transform originTarget = FindObjectOfType<DiamondUIDirector>().gameObject.transform;
		Transform targetTransform = GameObject.Instantiate(originTarget.gameObject, GameObject.Find("Diamond Holder").transform, true).transform;
		Vector3 targetPos = targetTransform.Find("Icon").position;


		// Converts the clone's icon position into the holder's local space; the icons below are
		// moved in that space.
		Vector3 localPos = GameObject.Find("Diamond Holder").transform.InverseTransformPoint(targetPos);
		targetTransform.GetComponentInChildren<Text>().text = originTarget.GetComponentInChildren<Text>().text;	
		// Rebuilds the clone's layout at once, so its width matches the copied text before the
		// original is hidden.
		LayoutRebuilder.ForceRebuildLayoutImmediate(targetTransform.GetComponent<RectTransform>());
		originTarget.gameObject.SetActive(false);

		diamondGroup.SetParent(GameObject.Find("Diamond Holder").transform, true);
		float animTime = 0.4f;
		diamondGroup.DOScale(2, animTime);
		// After the 0.4 s move the group sits at the holder origin scaled by 2, so a child local
		// position of localPos/2 lands on localPos in holder space, the clone's icon.
		diamondGroup.DOLocalMove(Vector3.zero, animTime).OnComplete(delegate { 
			float countDelay = 0;
			// Children are sent last to first with delays growing by 0.2 s; with three children,
			// index 2 leaves at 0.2 s, index 1 at 0.4 s and index 0 at 0.6 s.
			for (int i = diamondGroup.childCount-1; i>=0; i--) {
				// Copies the index so each completion callback sees its own iteration's value
				// rather than the shared loop variable.
				var _i = i;
                Transform diamondIcon = diamondGroup.GetChild(i);
				countDelay += 0.2f;
				diamondIcon.DOScale(0.4f, animTime).SetEase(Ease.InExpo).SetDelay(countDelay);
				diamondIcon.DOLocalMoveX(localPos.x/2, animTime).SetDelay(countDelay).SetEase(Ease.Linear);
				diamondIcon.DOLocalMoveY(localPos.y/2, animTime).SetDelay(countDelay).OnComplete(delegate { 
					diamondIcon.GetComponent<Image>().DOFade(0, 0.2f);
					// Index 0 has the longest delay and finishes last, so the real counter is
					// restored and the clone and group are destroyed only after every icon has
					// arrived.
					if(_i == 0) {
						originTarget.gameObject.SetActive(true);
						Destroy(targetTransform.gameObject);
						Destroy(diamondGroup.gameObject);
					}
					// The last index finishes first, so the counter refresh, sound and scene
					// unload happen as the first icon arrives.
					if (_i == diamondGroup.childCount-1) {
                        DiamondUIDirector.updateAllObjects();
                        SoundManager.instance.playClip(gemsAudio);
                        SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded");
					}
				});
			}
		});
	}

	internal void setTitle(string title)
	{
		textTitle.text = title;
	}
}
