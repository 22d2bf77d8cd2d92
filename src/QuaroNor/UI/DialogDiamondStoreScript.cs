/*
 * Shows the diamond purchase dialog. On start it saves the current scene name, registers for
 * purchase results, and builds one row per diamond product, resizing itself to fit. The rows come
 * from IAPManager once its init callback runs, or from local product data if that callback has not
 * run yet. A diamond purchase waits 0.5s, then flies the bought row's gem icons to the on-screen
 * gem counter, and afterwards rechecks any amount set by setRequirement, closing once it is
 * covered. Both closeDialog and removeSelf unregister the observer, and removeSelf also restores
 * the saved scene name and unloads the store scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facebook.Unity;

using QuaroNor.TwistTheBall;
using DG.Tweening;
using UnityEngine.Purchasing;

using Debug = UnityEngine.Debug;
namespace QuaroNor.UI
{
    public class DialogDiamondStoreScript : Dialog, PurchaseObserver
    {
        public const int freeDiamondPerClaim = 5;
        public Transform verticleGroup;
        public GameObject loadingIndicator;

        public Text title;
        public LocalizedMappingText requireTitle;
        public ItemGetDiamondFree itemDiamondFree;

        public Image touchBlocker;

        public GameObject prefabItemDiamond;

        public AudioClip audioOnPurchaseSuccess, gemsAudio, claimAudio;
        public enum RequirementType
        {
            CONTINUE_PLAY,
            UNLOCK_SONG,
            BUY_BALL
        }
        RequirementType requirementType;
        IAPManager iAPManager;
        /// <summary>
        /// Scene name that was current before the store opened; removeSelf writes it back to
        /// GameSystem.currentScene.
        /// </summary>
        private string lastScreen;
        float dialogHeight;
        float minDialogHeight = 800;
        float maxDialogHeight = 1400;

        private static void Log(object message)
        {
            Utils.Log("DialogDiamondStore", message);
        }

        private List<GameObject> listItems;

        System.Action closeCallback;
        /// <summary>
        /// Stays 0 until setRequirement runs, and updateRequirement acts only while it is above 0,
        /// so a purchase checks only a target that setRequirement gave.
        /// </summary>
        int requiredDiamond;

        /// <summary>
        /// Set by the IAPManager init callback after it builds rows; Start reads it to decide
        /// whether to fall back to local product data.
        /// </summary>
        bool isInited = false;

        protected override void Start()
        {
            base.Start();
            // Saved before it is overwritten so removeSelf can restore it.
            lastScreen = GameSystem.currentScene;
            GameSystem.currentScene = "ShopDiamond";
            // The base height is read from the first child before any items are added.
            // initItemDiamond sizes the dialog from this value.
            dialogHeight = transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.y;
            // The free-diamond row is shown and moved to the first position among its siblings.
            itemDiamondFree.gameObject.SetActive(true);
            itemDiamondFree.transform.SetAsFirstSibling();
            isInited = false;
            listItems = new List<GameObject>();            

            // From here on, purchase and product callbacks reach this dialog; closeDialog and
            // removeSelf undo the registration.
            PurchaseListener.register(this);
            // If init invokes the callback at once, isInited is already true at the check below
            // and the local fallback is skipped; otherwise rows are built from local data first
            // and rebuilt when the callback arrives.
            IAPManager.init(() =>
            {
                initItemDiamond(IAPManager.getListItemDiamondData());
                isInited = true;
            });

            if (!isInited)
            {
                ListIAPDiamondData data = IAPManager.getLocalDiamondData();
                // initItemDiamond checks data but not data.products, so a null product list is
                // filtered out here.
                if (data.products != null && data.products.Count > 0)
                {
                    initItemDiamond(data);
                }
            }
        }

        /// <summary>
        /// Switches the header from the plain title to the requirement text. It stores the type and
        /// target so updateRequirement can later refresh the shortfall or close the dialog.
        /// CONTINUE_PLAY keeps the default key.
        /// </summary>
        public void setRequirement(RequirementType type, int diamond)
        {
            title.gameObject.SetActive(false);
            requireTitle.gameObject.SetActive(true);

            // The key is chosen per requirement type, then filled with the remain value.
            string key = "diamond_required_to_continue";
            requirementType = type;
            requiredDiamond = diamond;

            // The shortfall shown to the player: 30 required with 12 held shows 18. It is zero or
            // negative if the balance already covers the target.
            int remain = requiredDiamond - User.main.diamonds;
            switch (type)
            {
                case RequirementType.UNLOCK_SONG:
                    key = "diamond_required_to_unlock";
                    break;
                case RequirementType.BUY_BALL:
                    key = "diamond_required_to_purchase";
                    break;
            }

            requireTitle.PhraseName = key;
            requireTitle.updateValues(new string[] { remain.ToString()});            
        }

        /// <summary>
        /// Runs after each purchase animation. With a target of 30 and 25 held it shows 5; with 30
        /// held the shortfall is 0 and the dialog closes without an onComplete.
        /// </summary>
        public void updateRequirement()
        {
            if (requiredDiamond > 0)
            {
                int remain = requiredDiamond - User.main.diamonds;
                if (remain > 0)
                {
                    requireTitle.updateValues(new string[] { remain.ToString() });
                }
                else
                {
                    // success to pass requirement
                    closeDialog(null);
                }
            }

        }

        /// <summary>
        /// Shows the plain title instead of the requirement text; requiredDiamond keeps its value.
        /// </summary>
        public void setDefault()
        {
            title.gameObject.SetActive(true);
            requireTitle.gameObject.SetActive(false);
        }

        /// <summary>
        /// Stores the single callback run when the dialog finishes closing; a later call replaces
        /// the earlier one.
        /// </summary>
        public void setListener(System.Action listener)
        {
            closeCallback = listener;
        }

        /// <summary>
        /// Replaces the rows from any earlier call, so it can run first with local data and again
        /// with store data. A null or empty list returns early and leaves the loading indicator and
        /// existing rows in place.
        /// </summary>
        private void initItemDiamond(ListIAPDiamondData data)
        {
            if (data == null || data.products.Count == 0)
            {
                return;
            }

            Destroy(loadingIndicator);
            if (listItems.Count > 0)
            {
                // Removing from the end keeps RemoveAt from shifting the indexes still to be
                // visited.
                for (int i = listItems.Count - 1; i >= 0; i--)
                {
                    Destroy(listItems[i]);
                    listItems.RemoveAt(i);
                }
            }
            foreach (var d in data.products)
            {
                GameObject itemHolder = Instantiate(prefabItemDiamond, verticleGroup);
                itemHolder.GetComponent<ItemBuyDiamond>().setData(d);
                listItems.Add(itemHolder);
            }

            // The prefab is sized for three rows. Each extra row adds one row height and fewer
            // rows shrink it. For example, base 1000, 5 products and a row of 150 give 1300, and
            // the result is clamped to 800..1400. dialogHeight stays the base, so a second call
            // sizes the dialog from it again.
            float height = dialogHeight + (data.products.Count - 3) * prefabItemDiamond.GetComponent<RectTransform>().sizeDelta.y;
            setBackgroundHeight(Mathf.Clamp(height, minDialogHeight, maxDialogHeight));
        }

        public IAPManager getIAPManager()
        {
            return iAPManager;
        }

        public void onPurchaseSuccess(string productId)
        {
            onPurchaseSuccess(productId, null);
        }
        /// <summary>
        /// Rebuilds the rows when products finish loading, replacing any rows built from local
        /// data.
        /// </summary>
        public void onProductInited()
        {
            initItemDiamond(IAPManager.getListItemDiamondData());
        }
        /// <summary>
        /// Ignores products that are not diamond products. It finds the row of the bought product
        /// and picks an animation by scene: the game summary screen has its own counter, and any
        /// other scene uses the first DiamondUIDirector found. Once icons arrive, the requirement
        /// is rechecked and callback runs.
        /// </summary>
        public void onPurchaseSuccess(string productId, System.Action callback = null)
        {
            if(!IAPManager.isDiamondProduct(productId)) {
                return;
            }

            Log("DialogDiamondStoreScript.onPurchaseSuccess: " + productId);
            SoundManager.instance.playClip(audioOnPurchaseSuccess);
            // Children without ItemBuyDiamond are skipped; if no row matches, itemIndex stays 0
            // and the first child's icons are animated.
            int itemIndex = 0;
            for (int i = 0; i < verticleGroup.childCount; i++)
            {
                ItemBuyDiamond item = verticleGroup.GetChild(i).GetComponent<ItemBuyDiamond>();
                if(item != null && item.data.productId.Equals(productId))
                {
                    itemIndex = i;
                    break;
                }
            }

            // Input stays blocked until the last icon lands (_i == 0).
            touchBlocker.raycastTarget = true;
            // With no gem counter in the scene there is nothing to fly to, so the requirement is
            // only rechecked and input is let through again.
            if(transform == null || FindObjectOfType<DiamondUIDirector>() == null) {
                updateRequirement();
                touchBlocker.raycastTarget = false;
            }else if (FindObjectOfType<TwistTheBall.Summary>() != null)
            {
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    runEffectCollectingDiamondFromSceneSummary(itemIndex, () =>
                    {
                        updateRequirement();
                        if (callback != null)
                        {
                            callback();
                        }
                    });
                });
            }
            else
            {
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    runEffectCollectingDiamond(itemIndex, () =>
                    {
                        updateRequirement();
                        if (callback != null)
                        {
                            callback();
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Clones the bought row's icons, grows them at the holder's centre, then sends each icon
        /// in turn toward the summary's gem icon. Meanwhile a copy of the summary's gem group
        /// stands in for the hidden original. When the last icon lands, the original returns with
        /// its director, counts refresh, and the dialog may close.
        /// </summary>
        private void runEffectCollectingDiamondFromSceneSummary(int index, System.Action callback = null)
        {
            SoundManager.instance.playClip(claimAudio);
            Transform originTransform = verticleGroup.GetChild(index).Find("Icon Group");
            // Steps into an active child that has children of its own, so the clone below copies
            // that nested icon set rather than the group itself.
            for (int i = 0; i < originTransform.childCount; i++)
            {
                Transform child = originTransform.GetChild(i);
                if (child.gameObject.activeSelf && child.childCount > 0)
                {
                    originTransform = child;
                }
            }
            Summary summary = FindObjectOfType<QuaroNor.TwistTheBall.Summary>();
            Transform targetHolder = GameObject.Find("Diamond Holder").transform;
            GameObject originTarget = summary.diamondGroup;
            // The director is removed at once, before cloning, so the copy doesn't refresh the
            // displayed count early. It is re-added to both objects when the animation ends.
            DestroyImmediate(originTarget.GetComponentInChildren<DiamondUIDirector>());
            GameObject targetObject = Instantiate(originTarget);
            Transform targetTransform = targetObject.transform;
            originTarget.SetActive(false);

            targetTransform.SetParent(targetHolder);
            targetTransform.localScale = Vector3.one;
            Vector3 position = summary.root.InverseTransformPoint(summary.transformTotalDiamonds.position);
            Vector3 localPos = summary.root.InverseTransformPoint(summary.transformTotalDiamonds.Find("Icon").position);
            Log("localPos = " + localPos);
            targetTransform.localPosition = position; // move target position to it's original

            // Passing true keeps the clone at its world position over the bought row, and the
            // tween below then moves it to the holder's centre.
            Transform clone = Instantiate(originTransform, targetHolder, true).transform;
            float animTime = 0.4f;
            clone.DOScale(2, animTime);
            clone.DOLocalMove(Vector3.zero, animTime).OnComplete(() =>
            {
                float delay = 0;
                // Icons leave last child first, each 0.2s after the one before; with three icons
                // the delays are 0.2, 0.4 and 0.6s, so child 0 lands last.
                for (int i = clone.childCount - 1; i >= 0; i--)
                {
                    int _i = i;
                    Transform diamondIcon = clone.GetChild(i);
                    delay += 0.2f;
                    diamondIcon.DOScale(0.4f, animTime).SetEase(Ease.InExpo).SetDelay(delay);
                    diamondIcon.DOLocalMoveX(localPos.x / 2, animTime).SetDelay(delay).SetEase(Ease.Linear);
                    diamondIcon.DOLocalMoveY(localPos.y / 2, animTime).SetDelay(delay).OnComplete(() =>
                    {
                        diamondIcon.GetComponent<Image>().DOFade(0, 0.2f);
                        // Child 0 lands last, so cleanup waits for it. Directors go back on the
                        // original and the copy, counts refresh, the original is shown again, and
                        // the copy and clone are destroyed.
                        if (_i == 0)
                        {
                            originTarget.AddComponent<DiamondUIDirector>();
                            targetObject.AddComponent<DiamondUIDirector>();
                            DiamondUIDirector.updateAllObjects();
                            originTarget.SetActive(true);
                            Destroy(targetObject);
                            Destroy(clone.gameObject);
                            // When the balance now allows continuing, the dialog closes itself
                            // after 0.5s, unless it is already closed.
                            if (Diamond.canContinueWithDiamond())
                            {
                                DOVirtual.DelayedCall(0.5f, () =>
                                {
                                    if (this != null) closeDialog();
                                });
                            }
                            touchBlocker.raycastTarget = false;
                        }

                        // The highest index lands first, so the gems sound and callback fire on
                        // the first arrival, before cleanup.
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
        /// Runs the same fly-in as the summary variant. Here the target is the first
        /// DiamondUIDirector's object: a copy is placed under the holder at the same world position
        /// and shown in its place. The original stays hidden until child 0 lands.
        /// </summary>
        internal void runEffectCollectingDiamond(int index, System.Action callback = null)
        {
            Log("runEffectCollectingDiamond");
            SoundManager.instance.playClip(claimAudio);
            Transform originTransform = verticleGroup.GetChild(index).Find("Icon Group");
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
            Vector3 positionDiamondIcon = targetTransform.Find("Icon").position;
            Vector3 localPos = targetHolder.InverseTransformPoint(positionDiamondIcon);

            targetTransform.GetComponentInChildren<Text>().text = originTarget.GetComponentInChildren<Text>().text;

            LayoutRebuilder.ForceRebuildLayoutImmediate(targetTransform.GetComponent<RectTransform>());
            originTarget.SetActive(false);

            Transform clone = Instantiate(originTransform, targetHolder, true).transform;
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
                    // Halved because the clone sits at zero in the holder and is scaled by 2, so a
                    // child at p/2 in the clone's space appears at p in the holder's space, on the
                    // gem icon.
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
                            touchBlocker.raycastTarget = false;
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
        /// Runs for any failed product, not only diamonds, and shows the failure reason's enum
        /// name.
        /// </summary>
        public void onPurchaseFailure(UnityEngine.Purchasing.Product i, UnityEngine.Purchasing.PurchaseFailureReason p)
        {
            DialogUtil.showDialogConfirm("Error", p.ToString(), "OK");
        }
        /// <summary>
        /// Removes this purchase listener before the close animation.
        /// closeCallback runs before onComplete.
        /// </summary>
        public override void closeDialog(System.Action onComplete)
        {
            PurchaseListener.unregister(this);
            base.closeDialog(() =>
            {
                if (closeCallback != null)
                {
                    closeCallback();
                } AchievementNotification.zoomIn();
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }


        /// <summary>
        /// Unregisters here as well, so removal without closeDialog also stops callbacks, then
        /// restores the saved scene name and unloads the store scene.
        /// </summary>
        protected override void removeSelf()
        {
            PurchaseListener.unregister(this);
            GameSystem.currentScene = lastScreen;
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore");
        }
    }
    /// <summary>
    /// One store product shown on a row; multiples defaults to 1.
    /// </summary>
    public class ItemDiamondData
    {
        public int diamond;
        public float price;
        public string priceString;
        public string productId;
        public int index;
        public float multiples = 1;
    }
    /// <summary>
    /// Wraps the product list. products may be null, which Start checks before use.
    /// </summary>
    public class ListIAPDiamondData
    {
        public List<ItemDiamondData> products;
    }
}
