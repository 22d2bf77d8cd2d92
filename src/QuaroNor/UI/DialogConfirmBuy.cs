/*
 * Confirmation dialog for buying a ball with diamonds. Start fills the icon, name and price from
 * the static ballData. If the user has enough diamonds, buying plays a sound, subtracts the price,
 * activates the ball, refreshes the diamond display and ball items, then closes. If not, it loads
 * the diamond store scene on top and passes it the price. Closing unloads this dialog's own scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using DG.Tweening;


namespace QuaroNor.UI
{
    public class DialogConfirmBuy : Dialog
    {
        public Image ballImage;
        public Text ballName;
        public Text numberDiamond;
        /// <summary>
        /// Static, so it must be set before this dialog's Start runs, and all instances share it.
        /// </summary>
        public static BallData ballData;
        public AudioClip audioOnPurchaseSuccess;

        protected override void Start()
        {
            base.Start();
            ballImage.sprite = Resources.Load<Sprite>("balls/preview/" + ballData.iconName);
            ballName.text = ballData.ballName;
            // GetComponentInChildren also checks numberDiamond's own object, so the price goes to
            // the first Text found there or below.
            numberDiamond.GetComponentInChildren<Text>().text = "" + ballData.diamondSpent;
        }


        public void onClickButtonBuy()
        {
            // Equal amounts pass: 100 diamonds buys a 100-diamond ball and leaves 0.
            if (User.main.diamonds >= ballData.diamondSpent)
            {
                SoundManager.instance.playClip(audioOnPurchaseSuccess);
                Diamond.updateUserDiamond(-ballData.diamondSpent);
                BallHelper.setActive(ballData);
                FindObjectOfType<DiamondUIDirector>().updateUI();
                ItemBallSingleScript.updateAllObjects();
                closeDialog();

            }
            else {
                // Skips loading while a store is already open, so a second copy of the store scene
                // is never stacked.
                if (FindObjectOfType<DialogDiamondStoreScript>() == null)
                {
                    RubyAnalytics.logEventActionLabel("diamond_shop_open", "location", "Shop", "item", "ball");
                    SoundManager.playSoundOnClick();
                    StartCoroutine(showDiamondStore());
                }
            }

        }

        IEnumerator showDiamondStore()
        {
            // Waiting for the load to finish lets the next line find the store's script.
            yield return SceneManager.LoadSceneAsync("TwistTheBall-PlatformJumper/Scene/DiamondStore", LoadSceneMode.Additive);
            FindObjectOfType<DialogDiamondStoreScript>().setRequirement(DialogDiamondStoreScript.RequirementType.BUY_BALL, ballData.diamondSpent);
        }

        void fadeIn()
        {
            TransformEffect.zoomAndFadeIn(new Transform[] { transform });
        }

        /// <summary>
        /// Unloads the dialog's whole scene by path rather than destroying only this object.
        /// </summary>
        protected override void removeSelf()
        {
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogConfirmBuyBall");
        }
    }
}
