/*
 * Builds the free shop: a grid of balls that cost no diamonds and a list of songs whose type is
 * "ads", then slides them into view. When Device.matchedWidthWidth is 0, Start first initialises
 * device, song and user data. It then adds the items and rebuilds the layout before grouping rows
 * for a staggered entry. Grid children are paired two per row, and each row rises 0.1s after the
 * previous one. Going back runs the exit animation, then the songbook's entry effect, and unloads
 * this scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using QuaroNor.UI;

namespace QuaroNor.UI
{
public class FreeShop : ShopGeneral
{

	public GameObject ballItemPrefab, songItemPrefab;

	public Transform verticleGroup, gridviewBall, freeDiamondIcons, buttonBack;
	public CanvasGroup fadingGroup;
	public AudioClip ballSelectingAudio, gemsAudio, rewardAudio, audioOnPurchaseSuccess;

	float listviewPosYIn, buttonBackPosXIn, totalDiamondsPosXIn;



	/// <summary>
	/// One list per entry row; its index i gives the row a delay of i*0.1s in
	/// startAppearanceEffect.
	/// </summary>
	private List<List<Transform>> translateObjects = new List<List<Transform>>();

	void Start()
	{
		if (Device.matchedWidthWidth == 0)
		{
			Device.initialize();
			SongData.buildSongList();
			User.initializeMainUser();
		}
		GameSystem.currentScene = "FreeShop";
		addItemBalls();
		addItemSongs();
		// Rebuilt right away so the steps that follow read laid-out positions.
		LayoutRebuilder.ForceRebuildLayoutImmediate(verticleGroup.GetComponent<RectTransform>());
		addTranslateObjects();
		setupAppearanceValues();
		startAppearanceEffect();
	}

	private void addTranslateObjects()
	{
		for (int i = 0; i < verticleGroup.childCount; i++)
		{
			Transform t = verticleGroup.GetChild(i);
			if (!t.gameObject.activeSelf)
			{
				continue;
			}

			if (verticleGroup.GetChild(i).Equals(gridviewBall))
			{
				for (int j = 0; j < gridviewBall.childCount; j++)
				{
					// Even children start a new row and odd children join it, so six balls give
					// three rows of two; each entry is the item's first child, which is what
					// moves.
					if (j % 2 == 0)
					{
						translateObjects.Add(new List<Transform> { gridviewBall.GetChild(j).GetChild(0) });
					}
					else
					{
						translateObjects[translateObjects.Count - 1].Add(gridviewBall.GetChild(j).GetChild(0));
					}
				}
			}
			else
			{
				translateObjects.Add(new List<Transform> { verticleGroup.GetChild(i).GetChild(0) });
			}
		}
	}

	protected override void setupAppearanceValues()
	{
		listviewPosYIn = verticleGroup.parent.localPosition.y;
		buttonBackPosXIn = buttonBack.localPosition.x;

		setDisappeared();
	}
	/// <summary>
	/// Pushes every row down by one screen height and the back button 400 to the left, and hides
	/// the fading group, ready for startAppearanceEffect. The list container goes back to its saved
	/// Y.
	/// </summary>
	public void setDisappeared()
	{
		foreach (List<Transform> children in translateObjects)
		{
			foreach (Transform c in children)
			{
				c.localPosition += Vector3.down * Device.matchedHeightHeight;
			}
		}
		Vector3 vp = verticleGroup.parent.localPosition;
		vp.y = listviewPosYIn;
		verticleGroup.parent.localPosition = vp;
		buttonBack.localPosition += Vector3.left * 400;
		fadingGroup.alpha = 0;
	}

	/// <summary>
	/// Each row moves to local Y 0 whatever its current offset; with five rows the last one starts
	/// 0.4s in. onComplete is tied to the back button's 0.3s tween.
	/// </summary>
	public override void startAppearanceEffect(TweenCallback onComplete = null)
	{
		buttonBack.DOLocalMoveX(buttonBackPosXIn, 0.3f).OnComplete(onComplete);
		fadingGroup.DOFade(1, 0.3f);
		for (int i = 0; i < translateObjects.Count; i++)
		{
			foreach (Transform child in translateObjects[i])
			{
				child.DOLocalMoveY(0, 0.35f).SetDelay(i * 0.1f);
			}
		}
	}

	/// <summary>
	/// Moves the whole list container down one screen height rather than the rows; onComplete
	/// follows this 0.35s tween, the longest one.
	/// </summary>
	public override void startDisappearanceEffect(TweenCallback onComplete = null)
	{
		buttonBack.DOLocalMoveX(buttonBackPosXIn - 400, 0.3f).SetEase(Ease.InQuad);
		fadingGroup.DOFade(0, 0.3f);

		verticleGroup.parent.DOLocalMoveY(listviewPosYIn - Device.matchedHeightHeight, 0.35f)
			.SetEase(Ease.InQuad).OnComplete(onComplete);
	}

	/// <summary>
	/// Uses the new-price ball list when remote config enables it, and adds eggs only when it does
	/// not. Only entries with diamondSpent 0 and an id other than 0 are shown.
	/// </summary>
	private void addItemBalls()
	{
		List<BallData> listBall = BallHelper.ballList;
		if (RemoteConfig.getInstance().getConfigNewPricing())
		{
			listBall = BallHelper.ballListNewPrice;
		}
		foreach (BallData d in listBall)
		{
			if (d.diamondSpent == 0 && d.id != 0)
			{
				var realGO = Instantiate(ballItemPrefab, gridviewBall);
				realGO.SetActive(true);
				realGO.GetComponent<ItemBallSingleScript>().setData(d);
			}
		}

		if (!RemoteConfig.getInstance().getConfigNewPricing())
		{
			foreach (BallData d in BallHelper.eggList)
			{
				if (d.diamondSpent == 0 && d.id != 0)
				{
					var realGO = Instantiate(ballItemPrefab, gridviewBall);
					realGO.SetActive(true);
					realGO.GetComponent<ItemBallSingleScript>().setData(d);
				}
			}
		}
	}

	private void addItemSongs()
	{
		foreach (SongData d in SongData.songList)
		{
			if (d.type.Equals("ads"))
			{
				var realGO = Instantiate(songItemPrefab, verticleGroup);
				realGO.SetActive(true);
				realGO.GetComponent<SongHolder>().setSongData(d);
			}
		}
	}

	internal void runEffectCollectingDiamond(Transform item, System.Action callback = null)
	{
		print("runEffectCollectingDiamond");
		SoundManager.instance.playClip(rewardAudio);
		Transform originTransform = item.transform.GetChild(0).Find("Icon Group");
		for (int i = 0; i < originTransform.childCount; i++)
		{
			Transform child = originTransform.GetChild(i);
			if (child.gameObject.activeSelf && child.childCount > 0)
			{
				originTransform = child;
			}
		}
		GameObject originTarget = FindObjectOfType<DiamondUIDirector>().gameObject;
		Transform targetHolder = GameObject.Find("Diamond Holder").transform;
		Transform targetTransform = Instantiate(originTarget, targetHolder, true).transform;

		targetTransform.GetComponentInChildren<Text>().text = originTarget.GetComponentInChildren<Text>().text;
		LayoutRebuilder.ForceRebuildLayoutImmediate(targetTransform.GetComponent<RectTransform>());
		originTarget.SetActive(false);

		Transform clone = Instantiate(originTransform, targetHolder, true).transform;
		Vector3 positionDiamondIcon = targetTransform.Find("Icon").position;
		Vector3 localPos = targetHolder.InverseTransformPoint(positionDiamondIcon);
		float animTime = 0.4f;
		clone.DOScale(2, animTime);
		clone.DOLocalMove(Vector3.zero, animTime).OnComplete(() =>
		{
			float delay = 0;
			for (int i = clone.childCount - 1; i >= 0; i--)
			{
				int _i = i;
				Transform diamondIcon = clone.GetChild(i);
				delay += 0.2f;
				diamondIcon.DOScale(0.4f, animTime).SetEase(Ease.InExpo).SetDelay(delay);
				// Halved because the clone sits at zero in the holder, scaled by 2.
				diamondIcon.DOLocalMoveX(localPos.x / 2, animTime).SetDelay(delay).SetEase(Ease.Linear);
				diamondIcon.DOLocalMoveY(localPos.y / 2, animTime).SetDelay(delay).OnComplete(() =>
				{
					diamondIcon.GetComponent<Image>().DOFade(0, 0.2f);
					if (_i == 0)
					{
						DiamondUIDirector.updateAllObjects();
						originTarget.SetActive(true);
						Destroy(targetTransform.gameObject);
						Destroy(clone.gameObject);
					}

					if (_i == clone.childCount - 1)
					{
						SoundManager.instance.playClip(gemsAudio);
						if (callback != null)
						{
							callback();
						}
					}
				});
			}
		});
	}

	/// <summary>
	/// The songbook's entry effect starts only after this shop's exit tween completes, and the
	/// scene is unloaded in the same callback.
	/// </summary>
	public override void goback()
	{
		SongPreviewer.instance.stop();
		SoundManager.playSoundOnClick();
		startDisappearanceEffect(() =>
		{
			FindObjectOfType<Songbook>().startAppearanceEffect();
			SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/FreeShop");
		});
	}

	/// <summary>
	/// Loaded additively, so the shop scene stays loaded beneath the confirm dialog.
	/// </summary>
	internal void ShowDialogConfirmBuy()
	{
		SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogConfirmBuyBall", LoadSceneMode.Additive);
	}
}
}
