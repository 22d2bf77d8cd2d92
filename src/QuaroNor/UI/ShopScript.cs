/*
 * Builds the shop screen and runs its enter and exit animations. ShopGeneral routes back-button
 * presses to goback while the object is enabled. ShopScript fills the grids with ball items, plus
 * egg items when new pricing is off, and groups every moving element into rows that slide up with
 * staggered delays. Start must add all items and capture positions in setupAppearanceValues before
 * the entrance effect runs. Leaving fades the screen, unloads the Shop scene and asks the Songbook
 * to reappear. The try-ball path instead hides the group so that appearFromInGame can bring it
 * back.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public abstract class ShopGeneral : MonoBehaviour, BackPressListener
    {
        protected abstract void setupAppearanceValues();
        public abstract void startAppearanceEffect(TweenCallback onComplete = null);
        public abstract void startDisappearanceEffect(TweenCallback onComplete = null);
        public abstract void goback();

        /// <summary>
        /// Always reports true after starting goback.
        /// </summary>
        public bool onBackPress()
        {
            goback();
            return true;
        }

        void OnEnable()
        {
            BackPressHandler.addListener(this);
        }

        void OnDisable()
        {
            BackPressHandler.removeListener(this);
        }
    }

    public class ShopScript : ShopGeneral
    {
        public Transform gridViewItemBalls;
        public Transform gridViewItemEggs;
        public GameObject itemRemoveAds;
        public GameObject prefabItemBall;
        public CanvasGroup topBar;
        public Transform buttonBack;
        public Transform listview;
        public Image topGradient;
        public Transform verticleGroup;
        public GameObject itemCategoryEgg;
        public Transform itemCategoryBall;

        /// <summary>
        /// Rows of transforms for the entrance animation. Each inner list moves together, and row i
        /// starts i*0.1 s after the first row.
        /// </summary>
        private List<List<Transform>> translateObjects = new List<List<Transform>>();

        private float buttonBackPosXIn;
        private float buttonBackPosXOut;
        private float listviewPosYIn;
        private float originVerticleGroupPosY;
        private float topGradientAlpha;
        public AudioClip ballSelectingAudio;
        public AudioClip jumpingAudioOnTryBall;
        public AudioClip audioOnPurchaseSuccess;

        void Start()
        {
            GameSystem.currentScene = "Shop";
            itemRemoveAds.SetActive(true);
            translateObjects.Add(new List<Transform> {
                itemRemoveAds.transform.GetChild(0)
            });

            // Pushes the remove-ads card down by one screen height, so its tween to local y 0
            // slides it up into place.
            itemRemoveAds.transform.GetChild(0).localPosition += Vector3.down * Device.matchedHeightHeight;

            addItemBalls();
            if (!RemoteConfig.getInstance().getConfigNewPricing())
                addItemEggs();
            setupAppearanceValues();

            startAppearanceEffect();
        }

        /// <summary>
        /// Captures the back button's resting x before moving it off to the left, so it must run
        /// once and before any appear effect. The top bar also starts transparent here.
        /// </summary>
        protected override void setupAppearanceValues()
        {
            buttonBackPosXIn = buttonBack.localPosition.x;
            buttonBackPosXOut = -0.75f * Device.expandedWidth;
            listviewPosYIn = listview.localPosition.y;
            topBar.alpha = 0;
            buttonBack.localPosition = Vector3.right * buttonBackPosXOut;
            originVerticleGroupPosY = listview.GetChild(0).localPosition.y;
        }

        public override void startAppearanceEffect(TweenCallback onComplete = null)
        {
            // Alpha is reset because both disappearance effects leave the group at 0.
            verticleGroup.GetComponent<CanvasGroup>().alpha = 1;
            fadeInTopBar();
            moveInListview(onComplete);
        }

        private void fadeInTopGradient()
        {
            topGradient.DOFade(topGradientAlpha, 0.3f);
        }

        private void fadeInTopBar(TweenCallback onComplete = null)
        {

            topBar.DOFade(1, 0.3f).OnComplete(() =>
            {
                // The back button slides in only after the top bar has faded in, and onComplete
                // fires when that slide ends.
                buttonBack.DOLocalMoveX(buttonBackPosXIn, 0.3f).OnComplete(onComplete);
            });
        }

        private void moveInListview(TweenCallback onComplete)
        {
            for (int i = 0; i < translateObjects.Count; i++)
            {
                for (int j = 0; j < translateObjects[i].Count; j++)
                {
                    Transform item = translateObjects[i][j];
                    // Every item tweens to local y 0, so the offset set in Start is the distance
                    // it travels. With new pricing on, the remove-ads row, the ball header and
                    // five balls make five rows, so the last row starts after 0.4 s.
                    Tweener t = item.DOLocalMoveY(0, 0.35f).SetDelay(i * 0.1f);
                    // The callback is attached to the first item of the last row, which starts
                    // last and, since all durations are equal, finishes last.
                    if (i == translateObjects.Count - 1 && j == 0)
                    {
                        t.OnComplete(onComplete);
                    }
                }
            }
        }

        public override void startDisappearanceEffect(TweenCallback onComplete)
        {
            fadeOutTopBar(null);
            fadeOutTopGradient();

            // Only the end of the group fade signals the caller. The top bar and gradient fades
            // run at the same time without being watched.
            verticleGroup.GetComponent<CanvasGroup>().DOFade(0, 0.2f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        public void startDisappearanceEffectOnTryBall(TweenCallback onComplete)
        {
            fadeOutTopBar(null);
            fadeOutTopGradient();

            verticleGroup.GetComponent<CanvasGroup>().DOFade(0, 0.2f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                // The group is deactivated here, and appearFromInGame undoes this by reactivating
                // it.
                verticleGroup.gameObject.SetActive(false);
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        private void fadeOutTopBar(TweenCallback onComplete)
        {
            buttonBack.DOLocalMoveX(buttonBackPosXOut, 0.3f);
            // The top bar waits 0.2 s, so the back button starts sliding out first.
            topBar.DOFade(0, 0.3f).SetDelay(0.2f).OnComplete(onComplete);
        }

        private void moveOutListview(TweenCallback onComplete)
        {
            // Moves the list one screen height below the resting y captured in
            // setupAppearanceValues.
            listview.DOLocalMoveY(listviewPosYIn - Device.matchedHeightHeight, 0.35f).OnComplete(onComplete);
        }

        private void fadeOutTopGradient()
        {
            topGradient.DOColor(Utils.setAlpha(Color.white, 0f), 0.3f);
        }

        public void onScrollListener(Vector2 position)
        {
            // deltaY is how far the list's first child has scrolled from its starting y. At 125
            // units the gradient alpha is 0.5, and from 250 units on it stays fully opaque. The
            // value is kept in topGradientAlpha so that fadeInTopGradient can restore it.
            float deltaY = listview.GetChild(0).localPosition.y - originVerticleGroupPosY;
            float alpha = Mathf.Clamp01(deltaY / 250.0f);
            topGradientAlpha = alpha;
            topGradient.color = Utils.setAlpha(Color.white, alpha);
        }

        private void addItemBalls()
        {
            Transform itemHeader = itemCategoryBall.transform.GetChild(0);
            translateObjects.Add(new List<Transform> {
                itemHeader
            });
            // The header gets its own row ahead of the balls, so it rises before them.
            itemHeader.localPosition += Vector3.down * Device.matchedHeightHeight;
            int index = 0;

            var ballList = BallHelper.ballList;
            if (RemoteConfig.getInstance().getConfigNewPricing())
                ballList = BallHelper.ballListNewPrice;

            foreach (BallData item in ballList)
            {

                GameObject gridItem = Instantiate(prefabItemBall, gridViewItemBalls);
                gridItem.transform.localScale = Vector3.one;

                //the starting position of the items
                Vector3 v = gridItem.transform.GetChild(0).localPosition;
                v.y = -Device.matchedHeightHeight;
                gridItem.transform.GetChild(0).localPosition = v;
                gridItem.GetComponent<ItemBallSingleScript>().setData(item);
                ++index;

                // An odd count opens a new row and an even count joins it, so balls rise in pairs.
                // For example, five balls give the rows [1,2], [3,4] and [5].
                if (index % 2 == 0)
                {
                    translateObjects[translateObjects.Count - 1].Add(gridItem.transform.GetChild(0));
                }
                else
                {
                    translateObjects.Add(new List<Transform> {
                        gridItem.transform.GetChild(0)
                    });
                }
            }
        }

        private void addItemEggs()
        {
            // The egg category is activated here, since Start only calls this method when new
            // pricing is off.
            itemCategoryEgg.SetActive(true);

            Transform itemHeader = itemCategoryEgg.transform.GetChild(0);
            translateObjects.Add(new List<Transform> {
                itemHeader
                });
            itemHeader.localPosition += Vector3.down * Device.matchedHeightHeight;
            int index = 0;

            var localEggList = BallHelper.eggList;

            foreach (BallData item in localEggList)
            {
                GameObject gridItem = Instantiate(prefabItemBall, gridViewItemEggs);
                gridItem.transform.localScale = Vector3.one;
                //the starting position of the items
                Vector3 v = gridItem.transform.GetChild(0).localPosition;
                v.y = -Device.matchedHeightHeight;
                gridItem.transform.GetChild(0).localPosition = v;
                gridItem.GetComponent<ItemBallSingleScript>().setData(item);
                index++;

                if (index % 2 == 0)
                {
                    // Eggs use the same pairing as the balls, and their rows are appended after
                    // the ball rows, so eggs rise last.
                    translateObjects[translateObjects.Count - 1].Add(gridItem.transform.GetChild(0));
                }
                else
                {
                    translateObjects.Add(new List<Transform> {
                    gridItem.transform.GetChild(0)
                });
                }
            }
        }

        public void removeItemNoAds()
        {
            Destroy(itemRemoveAds);
        }

        /// <summary>
        /// Reverses startDisappearanceEffectOnTryBall. It reactivates and shows the group, restores
        /// the gradient alpha last set by scrolling, and slides the list back to its captured
        /// resting y.
        /// </summary>
        public void appearFromInGame(TweenCallback onComplete)
        {
            fadeInTopBar();
            fadeInTopGradient();
            verticleGroup.gameObject.SetActive(true);
            verticleGroup.GetComponent<CanvasGroup>().alpha = 1;
            listview.DOLocalMoveY(listviewPosYIn, 0.35f).OnComplete(onComplete);
        }

        public void onClickBuyMoreDiamond()
        {
            // Returns early if a diamond store is already loaded, so repeated taps don't stack
            // another copy.
            if (FindObjectOfType<DialogDiamondStoreScript>() != null)
                return;
            SoundManager.playSoundOnClick();
            RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Shop", "item", "diamond");
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
        }

        internal void ShowDialogConfirmBuy()
        {
            SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogConfirmBuyBall", LoadSceneMode.Additive);
        }

        public override void goback()
        {
            SoundManager.playSoundOnClick();
            startDisappearanceEffect(() =>
            {
                // The Shop scene is unloaded only after the fade finishes, so the exit animation
                // plays before the shop is removed.
                SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Shop");
                FindObjectOfType<Songbook>().startAppearanceEffect();
            });
        }
    }
}
