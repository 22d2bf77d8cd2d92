/*
 * Shows one diamond pack in the store. setData writes the diamond amount and the price and turns
 * on one of three icon variants chosen by pack index. The buy button passes the stored product id
 * to IAPManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI {
    public class ItemBuyDiamond : MonoBehaviour {

        public Text textValue;
        public Text textPrice;
        public GameObject iconGroups;

        internal ItemDiamondData data;

        public void setData(ItemDiamondData data) {
            this.data = data;
            textValue.text = "X" + data.diamond;
            textPrice.text = data.priceString;
            // Index 0 shows the first icon and index 1 the second, and any other index shows the
            // third, so index 5 lights child 2.
            if (data.index == 0) {
                iconGroups.transform.GetChild(0).gameObject.SetActive(true);
                iconGroups.transform.GetChild(1).gameObject.SetActive(false);
                iconGroups.transform.GetChild(2).gameObject.SetActive(false);
            } else if (data.index == 1) {
                iconGroups.transform.GetChild(0).gameObject.SetActive(false);
                iconGroups.transform.GetChild(1).gameObject.SetActive(true);
                iconGroups.transform.GetChild(2).gameObject.SetActive(false);
            } else {
                iconGroups.transform.GetChild(0).gameObject.SetActive(false);
                iconGroups.transform.GetChild(1).gameObject.SetActive(false);
                iconGroups.transform.GetChild(2).gameObject.SetActive(true);
            }
        }

        public void onClickButtonBuy() {
            SoundManager.playSoundOnClick();
            // The row only starts the purchase and does not add any diamonds itself.
            IAPManager.getInstance().purchaseProduct(data.productId);
        }
    }
}
