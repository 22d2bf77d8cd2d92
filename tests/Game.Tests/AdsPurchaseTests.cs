using System.Linq;
using Evvezo.Utils;
using QuaroNor;
using QuaroNor.TwistTheBall;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Ads and in-app purchases: the diamond store, the remove-ads item, the free diamonds.</summary>
    public class AdsPurchaseTests : EngineTest
    {
        const string REWARDED = "TwistTheBall-PlatformJumper/Scene/DialogDiamondRewarded";
        /// <summary>
        /// Lists pack_2 (550) before pack_1 (100), yet the first test expects the rows in sibling
        /// order X100 then X550, so the store does not keep the server order.
        /// </summary>
        const string SERVER_PRODUCTS = "{\"result\":[{\"productId\":\"diamond_pack_2\",\"value\":550,\"productType\":\"Consumable\"}," +
            "{\"productId\":\"diamond_pack_1\",\"value\":100,\"productType\":\"Consumable\"}]}";

        /// <summary>What the boot leaves: the ads object (LoadingScene.initAds), the main user and
        /// the server's product list with the ad-free product (ParseClient.getIAPProducts).</summary>
        internal static AdsManager boot()
        {
            // Kept across scene loads, so the store, shop and round scenes opened later still find
            // this AdsManager.
            var ads = Kit.obj("AdsManager").AddComponent<AdsManager>();
            Object.DontDestroyOnLoad(ads.gameObject);
            // The interstitial request starts here, and tests then wait for
            // checkAllConditionsForIntersitial to turn true.
            ads.requestInterstitial();
            User.initializeMainUser();
            IAPManager.products = IAPProduct.parse(SERVER_PRODUCTS);
            IAPManager.products.Add(new IAPProduct(IAPManager.AD_FREE_PRODUCT_ID, 0, ProductType.NonConsumable));
            UiScenes.registerDialog();
            return ads;
        }

        /// <summary>
        /// Builds the rewarded dialog whenever its scene loads. The object is created inactive and
        /// only activated after every field is wired, so DialogDiamondRewarded's Awake and OnEnable
        /// already see them.
        /// </summary>
        internal static void registerDiamondRewarded()
        {
            StandIn.RegisterScene(REWARDED, () =>
            {
                var go = Kit.inactive("DialogDiamondRewarded");
                go.AddComponent<Image>();
                var panel = Kit.obj("Panel", go.transform);
                var dialog = go.AddComponent<DialogDiamondRewarded>();
                var got = Kit.text("GotReward", panel.transform);
                dialog.textGotReward = got.gameObject.AddComponent<LocalizedMappingText>();
                dialog.textGotReward.PhraseName = "you_got_reward";
                dialog.rewardValue = Kit.text("Value", panel.transform);
                dialog.diamondGroup = ShopScenes.diamonds("Diamonds", panel.transform, 5).transform;
                // The test taps this button through the dialog's first child, the Panel, so Claim
                // must stay under Panel.
                Kit.button("Claim", panel.transform).onClick.AddPersistentListener(dialog, "onClickButtonClose");
                go.SetActive(true);
            });
        }

        /// <summary>
        /// FindObjectsOfType returns rows in no set order, so callers sort by sibling index.
        /// </summary>
        static ItemBuyDiamond[] rows() { return Object.FindObjectsOfType<ItemBuyDiamond>(); }

        /// <summary>
        /// Looks the button up by child name, which throws if no child has that name.
        /// </summary>
        static Button button(Component c, string name) { return c.transform.Find(name).GetComponent<Button>(); }

        [Fact]
        public void TheStoreListsTheServerPacksAndOnlyAPaidPurchaseCreditsDiamondsThroughTheCollectingEffect()
        {
            boot();
            // pack_1 has no price set here, so it shows the default "$0.99".
            StandInStore.prices["diamond_pack_2"] = 4.99m;
            ShopScenes.registerStore();
            SongHolder.openDiamondStore();
            Assert.True(Kit.until(() => rows().Length == 2, 30));
            ItemBuyDiamond[] shown = rows().OrderBy(r => r.transform.GetSiblingIndex()).ToArray();
            Assert.Equal(new[] { "X100", "X550" }, shown.Select(r => r.textValue.text));
            Assert.Equal(new[] { "$0.99", "$4.99" }, shown.Select(r => r.textPrice.text));

            // No success was queued, so this purchase is declined: a one-button dialog reads
            // PaymentDeclined and the balance stays 0.
            Kit.tap(button(shown[1], "Buy"));
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 1, 30));
            Assert.Equal("PaymentDeclined", Object.FindObjectOfType<DialogSampleScript>().dialogBody.text);
            Kit.tap(UiScenes.dialogButtons()[0]);
            Assert.True(Kit.until(() => !SceneManager.GetSceneByName(UiScenes.DIALOG).isLoaded, 60));
            Assert.Equal(0, User.main.diamonds);
            // With no diamond counter on the screen the store only credits, and takes taps again.
            StandInStore.succeedNextPurchase();
            Kit.tap(button(shown[0], "Buy"));
            Assert.True(Kit.until(() => User.main.diamonds == 100, 30));
            Assert.False(Object.FindObjectOfType<DialogDiamondStoreScript>().touchBlocker.raycastTarget);

            // With the counter on screen, credit goes through the collecting effect: the balance
            // jumps to 650 (100 + 550) at once, and the label still reads 100 until the effect
            // ends.
            Text count = ShopScenes.counter();
            StandInStore.succeedNextPurchase();
            Kit.tap(button(shown[1], "Buy"));
            Assert.True(Kit.until(() => User.main.diamonds == 650, 30));
            Assert.Equal("100", count.text);
            Assert.True(Kit.until(() => count.text == "650" && count.gameObject.activeInHierarchy, 300));
            Assert.False(Object.FindObjectOfType<DialogDiamondStoreScript>().touchBlocker.raycastTarget);
            // After one more frame only a single DiamondUIDirector remains, so repeated purchases
            // do not pile them up.
            StandIn.Frame();
            Assert.Single(Object.FindObjectsOfType<DiamondUIDirector>());
        }

        [Fact]
        public void AnInterstitialLetsItsCallerGoOnAndTheNextWaitsOutTheInterval()
        {
            AdsManager ads = boot();
            // Waits for the interstitial requested in boot to load.
            Assert.True(Kit.until(() => ads.checkAllConditionsForIntersitial(), 10));
            bool done = false;
            // The 0.3 second argument is passed before the callback, and done proves the caller
            // gets control back after the ad.
            ads.StartCoroutine(ads.showInterstitial(0.3f, () => done = true));
            Assert.True(Kit.until(() => done, 60));
            Assert.Equal("interstitial", IronSourceStandIn.shownAds.Single());
            // The next interstitial reloads at once but stays blocked by the interval until
            // INTERSTITIAL_INTERVAL seconds pass.
            Assert.True(Kit.until(() => IronSource.Agent.isInterstitialReady(), 10));
            Assert.False(ads.checkAllConditionsForIntersitial());
            StandIn.RunSeconds(AdsManager.INTERSTITIAL_INTERVAL);
            Assert.True(ads.checkAllConditionsForIntersitial());
            // Exactly one view is counted for the single shown ad.
            Assert.Equal(1, UserProperties.totalInterstitialViews);
        }

        [Fact]
        public void BuyingRemoveAdsInTheShopStopsInterstitialsAndTheBanner()
        {
            Scenes.boot();
            AdsManager ads = boot();
            SongbookScene.register();
            ShopScenes.register();
            Kit.tap(SongbookScene.button(SongbookScene.open(), "Shop"));
            ShopScript shop = Kit.shown<ShopScript>();
            var item = shop.itemRemoveAds.GetComponent<ItemRemoveAdsScript>();
            // The price check also confirms the remove-ads row got its store price before it is
            // bought.
            Assert.True(Kit.until(() => item.textPrice.text == "$0.99" && ads.checkAllConditionsForIntersitial(), 60));
            // The diamond store opened and closed from the shop leaves the row listening.
            Kit.tap(SongbookScene.button(shop, "BuyMoreDiamond"));
            StandIn.RunSeconds(0.5f);
            Kit.tap(SongbookScene.button(Kit.shown<DialogDiamondStoreScript>(), "Close"));
            Assert.True(Kit.until(() => !SceneManager.GetSceneByName(ShopScenes.STORE).isLoaded, 120));
            // Shows the banner first, so the purchase is seen destroying a live banner.
            SingletonMono<AdsService>.Instance.displayOrLoadBanner();
            Assert.True(Kit.until(() => IronSourceStandIn.bannerState == "shown", 10));

            StandInStore.succeedNextPurchase();
            Kit.tap(SongbookScene.button(item, "Buy"));
            Assert.True(Kit.until(() => item.purchasedGroup.activeSelf, 30));
            Assert.False(item.buyGroup.activeSelf);
            Assert.False(ads.checkAllConditionsForIntersitial());
            Assert.Equal("destroyed", IronSourceStandIn.bannerState);
            // After the purchase, asking for a banner returns false, and five later frames leave
            // it destroyed, so nothing reloads it.
            Assert.False(SingletonMono<AdsService>.Instance.displayOrLoadBanner());
            StandIn.RunFrames(5);
            Assert.Equal("destroyed", IronSourceStandIn.bannerState);
        }

        [Fact]
        public void TheResultScreenShowsTheBannerAndDestroysItWhenThePlayerGoesHome()
        {
            Scenes.boot();
            // Created without boot, so no DontDestroyOnLoad and no product list.
            Kit.obj("AdsManager").AddComponent<AdsManager>().requestInterstitial();
            GameManager game = Scenes.startRound("sunrise_steps");
            // 1 minus the side picks the other of the two sides, so the tap lands away from the
            // second note.
            Scenes.touch(1 - game.mainTrack.notes[1].side);

            Assert.True(Kit.until(() => IronSourceStandIn.bannerState == "shown", 300));
            Summary summary = Object.FindObjectOfType<Summary>();
            Assert.True(Kit.until(() => summary.buttonHome.gameObject.activeInHierarchy, 600));
            Kit.tap(summary.buttonHome.GetComponent<Button>());
            // Unity's overloaded equality makes a destroyed Summary compare equal to null, so this
            // waits for the result screen to go.
            Assert.True(Kit.until(() => summary == null, 600));
            Assert.Equal("destroyed", IronSourceStandIn.bannerState);
        }

        [Fact]
        public void TheFreeDiamondsVideoCreditsItsDiamondsOnlyWhenAVideoCanBeShown()
        {
            boot();
            // The counter is placed before the store opens, so the reward later plays through the
            // collecting effect.
            Text count = ShopScenes.counter();
            ShopScenes.registerStore();
            registerDiamondRewarded();
            SongHolder.openDiamondStore();
            Assert.True(Kit.until(() => Object.FindObjectOfType<ItemGetDiamondFree>() != null, 10));
            var free = Object.FindObjectOfType<ItemGetDiamondFree>();
            StandIn.Frame();
            Assert.Equal("X5", free.value.text);

            // While videos are unavailable, Watch only shows a one-button dialog and no ad is
            // recorded.
            IronSourceStandIn.rewardedVideoUnavailable = true;
            StandIn.Frame();
            Kit.tap(button(free, "Watch"));
            Assert.True(Kit.until(() => UiScenes.dialogButtons().Length == 1, 30));
            Kit.tap(UiScenes.dialogButtons()[0]);
            Assert.True(Kit.until(() => !SceneManager.GetSceneByName(UiScenes.DIALOG).isLoaded, 60));
            Assert.Empty(IronSourceStandIn.shownAds);

            IronSourceStandIn.rewardedVideoUnavailable = false;
            Assert.True(Kit.until(() => AdsManager.isRewardedVideoAvailable(), 10));
            Kit.tap(button(free, "Watch"));
            Assert.True(Kit.until(() => Object.FindObjectOfType<DialogDiamondRewarded>() != null, 30));
            var dialog = Object.FindObjectOfType<DialogDiamondRewarded>();
            StandIn.Frame();
            Assert.Equal("+5", dialog.rewardValue.text);
            // The reward is shown as +5 but credited only after Claim.
            Assert.Equal(0, User.main.diamonds);
            // Gives the dialog half a second before Claim is tapped.
            StandIn.RunSeconds(0.5f);
            Kit.tap(button(dialog.transform.GetChild(0), "Claim"));
            Assert.True(Kit.until(() => !SceneManager.GetSceneByName(REWARDED).isLoaded, 300));
            Assert.Equal(5, User.main.diamonds);
            Assert.True(Kit.until(() => count.text == "5" && count.gameObject.activeInHierarchy, 300));
            // Only the rewarded video was shown, under the DefaultRewardedVideo placement.
            Assert.Equal("rewarded_video:DefaultRewardedVideo", IronSourceStandIn.shownAds.Single());
        }
    }
}
