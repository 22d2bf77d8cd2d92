/*
 * Daily reward popup with six diamond slots, whose state lives in PlayerPrefs: the last claim
 * date, the next slot to claim, and the slot whose video claim was used. Start picks the slot to
 * show, ticks the earlier slots and sets up the claim and watch buttons. A claim saves the reward,
 * then moves the card into "DiamondHolder", which is kept alive across the scene unload, and flies
 * its diamonds to the counter before calling onDismiss. Closing without a claim unloads the scene
 * and calls onDismiss once the slide-out finishes.
 */
using Evvezo.Utils;
using DG.Tweening;
using Lean.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static QuaroNor.UI.DiamondUIDirector;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaroNor.UI
{
	public class DailyRewardScene : MonoBehaviour, BackPressListener
	{
		/// <summary>
		/// Last claim date in yyyymmdd form, from DateTimeHelper.dateToNumber. A value of 0 or a
		/// missing key means no claim has been made.
		/// </summary>
		const string PREFS_CLAIM_DAILY = "prefs_claim_daily";
		/// <summary>
		/// Index of the slot to claim next. It wraps from 5 back to 0.
		/// </summary>
		const string PREFS_LAST_DAILY_REWARD = "prefs_last_daily_reward";
		/// <summary>
		/// Slot index at which the video claim was last used, or -1 if it never was.
		/// </summary>
		const string PREFS_LAST_DAILY_REWARD_WATCH_VIDEO = "PREFS_LAST_DAILY_REWARD_WATCH_VIDEO";

		public GameObject prefabTickIcon;
		public Sprite glowBg;
		public Transform transformRewardItems;

		public GameObject btnClaim;
		public GameObject btnWatch;
		public Text txtDes;
		Vector3 posCenter;

		public AudioClip audioOnOpenPopup;
		public AudioClip audioOnClaimReward;
		public AudioClip audioOnCollectDiamond;

		/// <summary>
		/// Entries follow the order of transformRewardItems' children. Start reads rewards[i] for
		/// every child, so there must be no more children than entries.
		/// </summary>
		private List<Reward> rewards = new List<Reward>
		{
			new Reward (Reward.TYPE_DIAMOND, 10),
			new Reward (Reward.TYPE_DIAMOND, 20),
			new Reward (Reward.TYPE_DIAMOND, 30),
			new Reward (Reward.TYPE_DIAMOND, 40),
			new Reward (Reward.TYPE_DIAMOND, 50),
			new Reward (Reward.TYPE_DIAMOND, 100)
		};

		/// <summary>
		/// Called once the popup is finished: after the slide-out when nothing was claimed, or
		/// after a claim's holder fades away.
		/// </summary>
		internal Action onDismiss;
		
		Transform rewardItem;
		/// <summary>
		/// Blocks a second claim and tells fadeOut whether it still has to call onDismiss.
		/// </summary>
		bool claimed = false;
		/// <summary>
		/// The slot on display. Once today's claim is taken, this is the slot just claimed, that is
		/// the stored index minus one.
		/// </summary>
		int rewardIndex;
		
		float animTime = 0.4f;
		private static void Log(object message)
		{
			float timeSinceStartup = Time.realtimeSinceStartup;
			QuaroNor.Utils.Log("DailyReward", timeSinceStartup + ":" + message);
		}
		
		/// <summary>
		/// Returns 2 while today's claim is open, 1 while the video claim of the slot shown (the one
		/// before the stored slot index, slot 5 for a stored 0) is not used, otherwise 0.
		/// </summary>
		public static int countUnclaimedReward()
		{
			if (hasDailyReward()) return 2;
			int index = PlayerPrefs.GetInt(DailyRewardScene.PREFS_LAST_DAILY_REWARD, 0);
			int indexWatchVideo = PlayerPrefs.GetInt(DailyRewardScene.PREFS_LAST_DAILY_REWARD_WATCH_VIDEO, -1);
			if (indexWatchVideo != (index == 0 ? 5 : index - 1)) return 1;
			return 0;
		}

		void Start()
		{
			GameSystem.currentScene = "DailyReward";
			DailyRewardScene.Log("Start");
			
			posCenter = btnClaim.transform.localPosition;
			// The claim button's position with x set to 0, used to centre it when it is shown
			// alone.
			posCenter.x = 0;

			// Asked before the index is read, because after a missed day it deletes the index.
			bool hasReward = hasDailyReward();
			rewardIndex = PlayerPrefs.GetInt(DailyRewardScene.PREFS_LAST_DAILY_REWARD, 0);

			if (!hasReward)
			{
				// Example: a stored index of 0 after a wrap becomes 5, the 100-diamond slot that
				// was just claimed.
				rewardIndex--;
				if (rewardIndex < 0) rewardIndex = rewards.Count - 1;
			}

			setupButtons();
			
			DailyRewardScene.Log("decorate start");
			for (int i = 0; i < rewardIndex; i++)
			{
				decorateClaimed(transformRewardItems.GetChild(i));
			}
			
			rewardItem = transformRewardItems.GetChild(rewardIndex);
			// Adding a Button to the card at runtime makes tapping the card act like the claim
			// button.
			rewardItem.Find("Main").gameObject.AddComponent<Button>().onClick.AddListener(onBtnClick);
			decorateClaimable(rewardItem);
			
			// If neither today's claim nor the video claim is open, the current slot gets a tick
			// as well.
			if (!(hasDailyReward() || needShowBtnWatchAds()))
			{
				decorateClaimed(rewardItem);
			}
			else
			{
				SoundManager.instance.playClip(audioOnOpenPopup);
			}
			DailyRewardScene.Log("decorate end");
			
			// Slot titles are shown 1-based, and each slot's amount text comes from rewards.
			for (int i = 0; i < transformRewardItems.childCount; i++)
			{
				transformRewardItems.GetChild(i).Find("Title").GetComponent<LocalizedMappingText>()
					.updateValues(new string[] {(i + 1).ToString()});
				
				transformRewardItems.GetChild(i).Find("Main/Text").GetComponent<Text>().text =
					rewards[i].number.ToString();
			}
			DailyRewardScene.Log("set amount end");
			fadeIn();
		}

		/// <summary>
		/// Chooses between four button states. Watch open with today's claim open gives "claim"
		/// plus "claim x2". Watch open without it gives "close" plus "claim again". No watch with
		/// today's claim open gives "claim" alone, and no watch without it gives "close".
		/// </summary>
		private void setupButtons()
		{
			DailyRewardScene.Log("setupButtons start");
			string claimLabel = LeanLocalization.GetTranslationText("claim");
			string desLabel = LeanLocalization.GetTranslationText("next_reward_available_in_tomorrow");
			if (needShowBtnWatchAds())
			{
				btnWatch.SetActive(true);
				Vector3 p = posCenter;
				// The claim button is mirrored to the opposite side of the centre from the watch
				// button.
				p.x = -btnWatch.transform.localPosition.x;
				btnClaim.transform.localPosition = p;
				desLabel = LeanLocalization.GetTranslationText("watch_ads_to_claim_reward_again");
				string claimWatchAdsLabel = LeanLocalization.GetTranslationText("claim_again");
				if (hasDailyReward())
				{
					desLabel = LeanLocalization.GetTranslationText("watch_ads_to_double_reward");
					claimWatchAdsLabel = LeanLocalization.GetTranslationText("claim_x2");
				}
				else
				{
					claimLabel = LeanLocalization.GetTranslationText("close");
				}
				
				btnWatch.GetComponentInChildren<Text>().text = claimWatchAdsLabel;
			}
			else
			{
				txtDes.text = LeanLocalization.GetTranslationText("next_reward_available_in_tomorrow");
				btnWatch.SetActive(false);
				btnClaim.transform.localPosition = posCenter;

				if (!hasDailyReward())
				{
					claimLabel = LeanLocalization.GetTranslationText("close");
				}
			}

			btnClaim.GetComponentInChildren<Text>().text = claimLabel;
			txtDes.text = desLabel;

			RunningText runningText = txtDes.transform.parent.GetComponent<RunningText>();
			if (runningText != null)
			{
				DOVirtual.DelayedCall(0.1f, () => { runningText.checkOverlap(); });
			}
			
			DailyRewardScene.Log("setupButtons end");
		}

		public void onBtnClick()
		{
			if (hasDailyReward())
			{
				claimReward(1, true);
			}
			else
			{
				SoundManager.playSoundOnClick();
				fadeOut();
			}
		}

		/// <summary>
		/// Records the video use for the slot shown. If today's claim is still open, it pays double
		/// and advances the index. Otherwise it pays the slot's amount again and leaves the stored
		/// index alone, for example another 40 for a slot already claimed.
		/// </summary>
		void claimWatchAdsReward()
		{
			if (hasDailyReward())
			{
				PlayerPrefs.SetInt(DailyRewardScene.PREFS_LAST_DAILY_REWARD_WATCH_VIDEO, rewardIndex);
				claimReward(2, true);
			}
			else
			{
				PlayerPrefs.SetInt(DailyRewardScene.PREFS_LAST_DAILY_REWARD_WATCH_VIDEO, rewardIndex);
				claimReward(1, false);
			}
		}

		public void onBtnWatchClick()
		{
			SoundManager.playSoundOnClick();
			// In the editor the reward is given without showing an ad.
			if (Device.isEditor())
			{
				claimWatchAdsReward();
				return;
			}

			if (AdsManager.checkRewardVideoIncludeErrorDialog())
			{
				// The callback's argument is ignored. The reward is paid whenever the ads manager
				// invokes the callback.
				FindObjectOfType<AdsManager>().ShowRewardedVideo("diamond", (t) => { claimWatchAdsReward(); });
			}
		}

		/// <summary>
		/// Loads the reward dialog additively, waits for it to finish, then gives it the amount,
		/// turns off its flight and sets claimWatchAdsReward as the action to run on close.
		/// </summary>
		private IEnumerator showDialogDiamondRewarded(int diamondAmount)
		{
			yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded",
				LoadSceneMode.Additive);
			DialogDiamondRewarded dialogDiamondRewarded = FindObjectOfType<DialogDiamondRewarded>();
			dialogDiamondRewarded.setDiamondAmount(diamondAmount);
			dialogDiamondRewarded.setNoEffect();
			dialogDiamondRewarded.setCallback(() => { claimWatchAdsReward(); });
		}

		void fadeIn()
		{
			TransformEffect.slideDownForCanvasMatchedWidth(transformRewardItems.parent);
			// From() makes the background fade in from transparent to the alpha it was set to.
			GetComponent<Image>().DOFade(0, 0.3f).From();
		}

		bool needShowBtnWatchAds()
		{
			int claimedIndex = PlayerPrefs.GetInt(DailyRewardScene.PREFS_LAST_DAILY_REWARD_WATCH_VIDEO, -1);
			// A stored -1 never matches a slot index, so the watch button shows until a video
			// claim is recorded for this slot.
			if (claimedIndex != rewardIndex) return true;
			else return false;
		}

		void decorateClaimed(Transform item)
		{
			// A claimed slot loses its amount text and gets a tick icon instead.
			Destroy(item.Find("Main/Text").gameObject);
			Instantiate(prefabTickIcon, item, false);
		}

		void decorateClaimable(Transform item)
		{
			item.GetComponentInChildren<Image>().sprite = glowBg;
		}


		public void claimReward(int multiply, bool increaseIndex)
		{
			if (claimed) return;
			// The day number sent to analytics is the stored index plus one, read before
			// saveTheReward changes it.
			RubyAnalytics.logEventAction("daily_reward_claim", "days",
				(PlayerPrefs.GetInt(PREFS_LAST_DAILY_REWARD, 0) + 1).ToString());
			claimed = true;
			saveTheReward(multiply, increaseIndex);
			SoundManager.instance.playClip(audioOnClaimReward);

			// show effect
			fadeOut();
			DOVirtual.DelayedCall(0.1f, () => { runEffectClaimReward(multiply); });
			DailyRewardNotification.updateUI();
		}

		private void runEffectClaimReward(int multiply)
		{
			Transform card = rewardItem.Find("Main");
			GameObject parent = GameObject.Find("DiamondHolder");
			if (multiply > 1)
			{
				// This only changes the number on the card. The amount actually paid is set in
				// saveTheReward by multiply.
				card.Find("Text").GetComponent<Text>().text = (rewards[rewardIndex].number * 2).ToString();
			}

			parent.transform.Find("TouchBlock").GetComponent<Image>().raycastTarget = true;
			// Keeps the holder, and the card now under it, alive while the DailyReward scene
			// unloads. The touch block enabled just before it catches raycasts during the
			// animation.
			DontDestroyOnLoad(parent);
			card.SetParent(parent.transform);
			// The card moves to the holder's origin at scale 2, which is why icon targets inside
			// it are halved.
			card.DOLocalMove(Vector3.zero, animTime);
			card.DOScale(2, animTime).OnComplete(() =>
			{
				if (rewards[rewardIndex].type.Equals(Reward.TYPE_DIAMOND))
				{
					claimDiamond(card, parent);
				}
				else
				{
					claimItem(card, parent);
				}
			});
		}

		private void claimDiamond(Transform card, GameObject parent)
		{
			DiamondUIDirector diamondUI = FindObjectOfType<DiamondUIDirector>();
			Vector3 mainUIPos = diamondUI.transform.Find("Icon").position;
			Vector3 localPos = GameObject.Find("Menu Songbook").transform.InverseTransformPoint(mainUIPos);

			Transform diamondGroup = card.Find("DiamondGroup");
			float allDelay = 0;
			bool needPlayGemsSound = true;
			// Icons leave from the highest index down, 0.15 s apart. The first to land plays the
			// gem sound once. Child 0 lands last: it refreshes the counter and fades the holder,
			// which is then destroyed before onDismiss runs.
			for (int i = diamondGroup.childCount - 1; i >= 0; i--)
			{
				int _i = i;
				Transform diamondIcon = diamondGroup.GetChild(i);
				allDelay += 0.15f;
				diamondIcon.DOScale(0.4f, animTime).SetEase(Ease.InBack).SetDelay(allDelay);
				diamondIcon.DOLocalMoveX(localPos.x / 2f, animTime).SetDelay(allDelay).SetEase(Ease.InCubic);
				diamondIcon.DOLocalMoveY(localPos.y / 2f, animTime).SetDelay(allDelay).OnComplete(() =>
				{
					diamondIcon.GetComponent<Image>().DOFade(0, 0.2f);
					if (_i == 0)
					{
						diamondUI.updateUI();
						parent.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() =>
						{
							Destroy(parent);
							if (onDismiss != null) onDismiss();
						});
					}

					if (needPlayGemsSound)
					{
						SoundManager.instance.playClip(audioOnCollectDiamond);
						needPlayGemsSound = false;
					}
				});
			}
		}

		private void claimItem(Transform card, GameObject parent)
		{
			GameObject menu = GameObject.Find("Menu Songbook");

			Transform footer = menu.transform.GetChild(0).Find("Footer");
			Transform collectBtn = footer.Find("Facebook");
			Vector3 localPos = GameObject.Find("Menu Songbook").transform.InverseTransformPoint(collectBtn.position);

			Transform itemGroup = card.Find("DiamondGroup");
			// Placing the group last among its siblings draws it above the rest of the card.
			itemGroup.SetAsLastSibling();

			itemGroup.DOScale(0.5f, animTime).SetEase(Ease.InBack);
			itemGroup.DOLocalMoveX(localPos.x / 2f, animTime).SetEase(Ease.InCubic);
			itemGroup.DOLocalMoveY(localPos.y / 2f, animTime).OnComplete(() =>
			{
				SoundManager.instance.playClip(audioOnCollectDiamond);
				for (int i = 0; i < itemGroup.childCount; i++)
				{
					itemGroup.GetChild(i).GetComponent<Image>().DOFade(0, 0.2f);
				}

				parent.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(() =>
				{
					Destroy(parent);
					if (onDismiss != null) onDismiss();
				});
			});
		}

		/// <summary>
		/// Pays the slot's amount times multiply, for example 50 × 2 = 100 for a doubled claim on
		/// slot 4. Item types credit nothing. It advances the stored index when asked, wrapping
		/// from 5 to 0, and always stores today as the claim date before saving.
		/// </summary>
		void saveTheReward(int multiply, bool increaseIndex)
		{
			Reward reward = rewards[rewardIndex];

			if (reward.type.Equals(Reward.TYPE_DIAMOND))
			{
				int amount = reward.number * multiply;
				Diamond.updateUserDiamond(amount);
				Diamond.logEventCurrencyIncome("daily", amount);
			}
			else if (reward.type.Equals(Reward.TYPE_ITEM_PERFECT))
			{
				// noop
			}
			else if (reward.type.Equals(Reward.TYPE_ITEM_ONETOUCH))
			{
				// noop
			}

			if (increaseIndex)
			{
				int newIndex = rewardIndex + 1;
				if (newIndex >= rewards.Count) newIndex = 0;
				PlayerPrefs.SetInt(DailyRewardScene.PREFS_LAST_DAILY_REWARD, newIndex);
			}

			// save claimed date
			int todayInNumber = DateTimeHelper.dateToNumber();
			PlayerPrefs.SetInt(PREFS_CLAIM_DAILY, todayInNumber);

			PlayerPrefs.Save();
		}

		void fadeOut()
		{
			TransformEffect.slideUpForCanvasMatchedWidth(transformRewardItems.parent).OnComplete(() =>
			{
				GameSystem.currentScene = "Songbook";
				SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DailyReward");
				// Closed without a claim: the next popup may show. A claim dismisses when its card lands.
				if (!claimed && onDismiss != null) onDismiss();
			});
			GetComponent<Image>().DOFade(0, 0.3f);
		}

		/// <summary>
		/// Reports whether today's claim is open. It also resets progress: with no stored date, or
		/// when the last claim was two or more days ago, the next-slot index is deleted, so the
		/// sequence starts again from slot 0.
		/// </summary>
		internal static bool hasDailyReward()
		{
			DailyRewardScene.Log("hasDailyReward start");
			bool result = false;
			int lastClaimDate = PlayerPrefs.GetInt(PREFS_CLAIM_DAILY, 0);
			if (lastClaimDate == 0)
			{
				PlayerPrefs.DeleteKey(PREFS_LAST_DAILY_REWARD);
				PlayerPrefs.Save();
				result = true;
			}
			else
			{
				// Time of day is dropped, so Days counts calendar days. A claim yesterday gives 1
				// (open), a claim today gives 0 (closed), and a claim two days ago gives 2 (open
				// and reset).
				DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				// Splits the stored yyyymmdd number back into year, month and day.
				DateTime lastClaimDay = new DateTime(lastClaimDate / 10000, (lastClaimDate / 100) % 100, lastClaimDate % 100);
				var diffResult = today - lastClaimDay;

				if (diffResult.Days > 1)
				{
					//reset daily reward if the last claim was two or more days ago
					PlayerPrefs.DeleteKey(PREFS_LAST_DAILY_REWARD);
					PlayerPrefs.DeleteKey(PREFS_CLAIM_DAILY);
					PlayerPrefs.Save();
				}
				result = diffResult.Days >= 1;
			}

			DailyRewardScene.Log("hasDailyReward result=" + result);
			return result;
		}


		void OnEnable()
		{
			// The popup listens for back presses only while it is enabled. A back press closes it
			// through fadeOut.
			BackPressHandler.addListener(this);
		}

		void OnDisable()
		{
			BackPressHandler.removeListener(this);
		}

		public bool onBackPress()
		{
			fadeOut();
			return true;
		}
	}
	
	/// <summary>
	/// One slot's reward: a type string, which is matched against the constants below, and an
	/// amount.
	/// </summary>
	class Reward
	{
		public const string TYPE_ITEM_PERFECT = "reward item perfect";
		public const string TYPE_ITEM_ONETOUCH = "reward item onetouch";
		public const string TYPE_DIAMOND = "reward diamond";
		public string type;
		public int number;

		public Reward(string type, int number)
		{
			this.type = type;
			this.number = number;
		}
	}
}
