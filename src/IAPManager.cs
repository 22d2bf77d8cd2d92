/*
 * Keeps the static product list, starts Unity IAP with it, and turns store callbacks into game
 * effects and observer notices. loadProductsFromLocal must fill products before init, because init
 * does nothing while the list is empty. When the store answers in OnInitialized, the controller is
 * kept, store prices are saved to prefs for the getLocal readers, and observers are told through
 * PurchaseListener. Purchases go out through purchaseProduct and come back in ProcessPurchase or
 * OnPurchaseFailed, which credit the buyer and then notify observers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// A screen that shows products or sells them: it hears how purchases end.
/// </summary>
public interface PurchaseObserver
{
    void onPurchaseSuccess(string productId);
    void onPurchaseFailure(Product product, PurchaseFailureReason reason);
    void onProductInited();
}

/// <summary>
/// The in-app store: the products (the server's list, cached on the device), the store that
/// sells them, and what a purchase gives: diamonds, or no more ads.
/// </summary>
public class IAPManager : IStoreListener
{
    public const string AD_FREE_PRODUCT_ID = "remove_ads";
    private const string PREFS_PRODUCTS = "iap_products";
    private const string PREFS_DIAMOND_DATA = "iap_diamond_data";
    private const string PREFS_NON_CONSUMABLES = "iap_non_consumable_products";
    private const string PREFS_UNLOCK_ADS = "iap_unlock_ads";

    public static List<IAPProduct> products = new List<IAPProduct>();

    private static IAPManager instance;
    /// <summary>
    /// Non-null only after OnInitialized; it marks the store as ready for the methods that read
    /// prices or buy.
    /// </summary>
    private static IStoreController controller;
    /// <summary>
    /// Set while UnityPurchasing.Initialize is pending, so a second init call does not start
    /// another; cleared on either outcome, which lets a failed start be tried again.
    /// </summary>
    private static bool initializing;

    public static void Log(string message)
    {
        Utils.Log("IAPManager", message);
    }

    public static IAPManager getInstance()
    {
        if (instance == null)
        {
            instance = new IAPManager();
        }
        return instance;
    }

    /// <summary>
    /// The products of the last server list, and the ad-free product.
    /// </summary>
    public static void loadProductsFromLocal()
    {
        string cached = PlayerPrefs.GetString(PREFS_PRODUCTS, null);
        // No cache gives an empty list; the ad-free product is appended only to a non-empty list,
        // so an empty cache leaves nothing for init to register.
        products = string.IsNullOrEmpty(cached) ? new List<IAPProduct>() : IAPProduct.parse(cached);
        if (products.Count > 0)
        {
            products.Add(new IAPProduct(AD_FREE_PRODUCT_ID, 0, ProductType.NonConsumable));
        }
    }

    /// <summary>
    /// Calls back at once when the store is ready. Otherwise starts it, and the observers hear
    /// onProductInited when it is.
    /// </summary>
    public static void init(Action onInited)
    {
        // With the store ready, onInited runs at once; in every other path it is dropped and never
        // called.
        if (controller != null)
        {
            onInited();
            return;
        }
        if (initializing || products == null || products.Count == 0)
        {
            return;
        }
        initializing = true;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (IAPProduct product in products)
        {
            builder.AddProduct(product.productId, product.productType);
        }
        UnityPurchasing.Initialize(getInstance(), builder);
    }

    public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
    {
        controller = storeController;
        initializing = false;
        Product adFree = controller.products.WithID(AD_FREE_PRODUCT_ID);
        // A receipt on the ad-free product sets the unlock flag here, without waiting for
        // ProcessPurchase.
        if (adFree != null && adFree.hasReceipt)
        {
            setUnlockAds();
        }
        // Prices are saved now that the store has them, so getLocalDiamondData and
        // getLocalNonConsumableProducts can show them before the store is ready on a later run.
        PlayerPrefs.SetString(PREFS_DIAMOND_DATA, JsonWriter.Serialize(getListItemDiamondData()));
        PlayerPrefs.SetString(PREFS_NON_CONSUMABLES, JsonWriter.Serialize(getListNonConsumableProducts()));
        PlayerPrefs.Save();
        PurchaseListener.notifyOnProductInited();
    }

    public void OnInitializeFailed(InitializationFailureReason reason)
    {
        initializing = false;
        Log("OnInitializeFailed: " + reason);
    }

    public static bool isDiamondProduct(string productId)
    {
        // Only consumables count, so the NonConsumable ad-free product never matches.
        return products.Any(p => p.productId == productId && p.productType == ProductType.Consumable);
    }

    public static bool isUnlockAds()
    {
        // A missing key reads as 0, so ads stay on until setUnlockAds has run.
        return PlayerPrefs.GetInt(PREFS_UNLOCK_ADS, 0) == 1;
    }

    private static void setUnlockAds()
    {
        PlayerPrefs.SetInt(PREFS_UNLOCK_ADS, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The diamond packs with the store's prices, smallest first.
    /// </summary>
    public static ListIAPDiamondData getListItemDiamondData()
    {
        var data = new ListIAPDiamondData { products = new List<ItemDiamondData>() };
        foreach (IAPProduct product in products.Where(p => p.productType == ProductType.Consumable))
        {
            Product storeProduct = controller.products.WithID(product.productId);
            // index is read before the pack is added, so the packs get 0, 1, 2 in the order of
            // products; the store's decimal price is narrowed to float.
            data.products.Add(new ItemDiamondData
            {
                diamond = product.value,
                price = (float)storeProduct.metadata.localizedPrice,
                priceString = storeProduct.metadata.localizedPriceString,
                productId = product.productId,
                index = data.products.Count
            });
        }
        return data;
    }

    public static ListIAPDiamondData getLocalDiamondData()
    {
        string saved = PlayerPrefs.GetString(PREFS_DIAMOND_DATA, null);
        // An empty or missing cache gives an empty list rather than null.
        return string.IsNullOrEmpty(saved)
            ? new ListIAPDiamondData { products = new List<ItemDiamondData>() }
            : JsonReader.Deserialize<ListIAPDiamondData>(saved);
    }

    public static ListNonConsumableProducts getListNonConsumableProducts()
    {
        var data = new ListNonConsumableProducts { products = new List<NonComsumableProduct>() };
        foreach (IAPProduct product in products.Where(p => p.productType == ProductType.NonConsumable))
        {
            Product storeProduct = controller.products.WithID(product.productId);
            data.products.Add(new NonComsumableProduct
            {
                productId = product.productId,
                localizedPrice = storeProduct.metadata.localizedPriceString
            });
        }
        return data;
    }

    public static ListNonConsumableProducts getLocalNonConsumableProducts()
    {
        string saved = PlayerPrefs.GetString(PREFS_NON_CONSUMABLES, null);
        return string.IsNullOrEmpty(saved)
            ? new ListNonConsumableProducts { products = new List<NonComsumableProduct>() }
            : JsonReader.Deserialize<ListNonConsumableProducts>(saved);
    }

    /// <summary>
    /// The result comes later, to the PurchaseListener observers.
    /// </summary>
    public void purchaseProduct(string productId)
    {
        Log("purchaseProduct: " + productId);
        // Before the store is ready, or for an id it does not know, the failure is reported at
        // once with a null product and PurchasingUnavailable.
        Product product = controller == null ? null : controller.products.WithID(productId);
        if (product == null)
        {
            PurchaseListener.notifyOnPurchaseFailure(null, PurchaseFailureReason.PurchasingUnavailable);
            return;
        }
        controller.InitiatePurchase(product);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product product = args.purchasedProduct;
        string productId = product.definition.id;
        Log("ProcessPurchase: " + productId);
        // The ad-free purchase sets the flag and removes the banner; a diamond pack adds its
        // listed value, e.g. a pack with value 100 adds 100 diamonds.
        if (productId == AD_FREE_PRODUCT_ID)
        {
            setUnlockAds();
            Evvezo.Utils.SingletonMono<Evvezo.Utils.AdsService>.Instance.destroyBanner();
        }
        else if (isDiamondProduct(productId))
        {
            Diamond.updateUserDiamond(products.First(p => p.productId == productId).value);
        }
        // Every purchase, ad-free included, adds its local price to the spend total and is logged
        // before observers hear of it.
        UserProperties.totalMoneySpend += (float)product.metadata.localizedPrice;
        RubyAnalytics.logInAppEvent(product.metadata.localizedPrice.ToString(), "1", product.metadata.isoCurrencyCode);
        AchievementHelper.unlockAchievement("first_purchase");
        PurchaseListener.notifyOnPurchaseSuccess(productId);
        // Complete tells Unity IAP the purchase is finished, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Log("OnPurchaseFailed: " + product + ", " + reason);
        PurchaseListener.notifyOnPurchaseFailure(product, reason);
    }
}
