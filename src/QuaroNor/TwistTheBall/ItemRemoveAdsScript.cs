/*
 * Drives the remove-ads shop item, which shows a buy group with a price until the ad-free product
 * is owned and then switches to the purchased group. On Start it registers as a purchase observer
 * and starts store initialisation. The price comes from locally stored product data, unless
 * initialisation has already finished, and onProductInited later rechecks ownership. A successful
 * purchase of the ad-free id switches the view and plays a sound.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace QuaroNor.TwistTheBall
{
    public class ItemRemoveAdsScript : MonoBehaviour, PurchaseObserver
    {
        public Text textPrice;
        bool isInited = false;

        public GameObject purchasedGroup;
        public GameObject buyGroup;
        public AudioClip audioOnPurchaseSuccess;
        /// <summary>
        /// The item starts in the unpurchased state so the buy group stays visible until ownership
        /// is confirmed.
        /// </summary>
        void Awake()
        {
            purchasedGroup.SetActive(false);
            buyGroup.SetActive(true);
        }

        // Start is called before the first frame update
        void Start()
        {
            PurchaseListener.register(this);
            IAPManager.init(() =>
            {
                isInited = true;
                //set data
                onProductInited();
            });

            // isInited can only be true here if the init callback already ran before init
            // returned. Otherwise the stored product list fills in the price while the store is
            // still loading.
            if (!isInited)
            {
                var data = IAPManager.getLocalNonConsumableProducts();
                IAPManager.Log("getLocalNonConsumableProducts: count=" + data.products.Count);

                setData(data);
            }
        }

        void OnDestroy()
        {
            // Unregistering matters because the listener's list is static and would otherwise keep
            // calling this destroyed object.
            PurchaseListener.unregister(this);
        }

        private void setPurchased()
        {
            IAPManager.Log("AD_FREE activated");
            purchasedGroup.SetActive(true);
            buyGroup.SetActive(false);
        }

        /**
            Set products for view
 * */
        void setData(ListNonConsumableProducts data)
        {
            if (data.products == null)
            {
                return;
            }

            // Only the first entry with the ad-free id is used. If no entry matches, the price
            // text keeps its current value.
            foreach (NonComsumableProduct p in data.products)
            {
                IAPManager.Log("checking non-consumable product:" + p.productId);
                if (IAPManager.AD_FREE_PRODUCT_ID.Equals(p.productId))
                {
                    IAPManager.Log("set data for item ad-free:" + p.localizedPrice);
                    if (textPrice != null)
                    {
                        textPrice.text = p.localizedPrice;
                    }
                    break;
                }
            }
        }

        public void onClickButtonBuy()
        {
            IAPManager.getInstance().purchaseProduct(IAPManager.AD_FREE_PRODUCT_ID);
            SoundManager.playSoundOnClick();
        }

        #region PurchaseObserver Implementation

        public void onPurchaseSuccess(string productId)
        {
            if (IAPManager.AD_FREE_PRODUCT_ID.Equals(productId))
            {
                setPurchased();

                //play sound
                SoundManager.instance.playClip(audioOnPurchaseSuccess);
            }
        }

        public void onPurchaseFailure(Product i, PurchaseFailureReason p)
        {
        }

        public void onProductInited()
        {
            if (IAPManager.isUnlockAds())
            {
                setPurchased();
            }
            else
            {
                var data = IAPManager.getListNonConsumableProducts();
                setData(data);
            }
        }
        #endregion
    }
}
