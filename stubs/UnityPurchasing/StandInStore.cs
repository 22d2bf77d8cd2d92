// Stand-in for Unity IAP (stubs/UnityPurchasing): the store behind UnityPurchasing. Not an SDK API.
// Initialize answers OnInitialized on a later frame with the products it was given (price
// "$0.99" unless a test sets one). Every purchase answers unpaid - OnPurchaseFailed(product,
// PaymentDeclined) on a later frame - unless the test itself called succeedNextPurchase().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        /// <summary>Prices in USD by product id, for a test to set before Initialize (default 0.99).</summary>
        public static readonly Dictionary<string, decimal> prices = new Dictionary<string, decimal>();
        /// <summary>Every answer given: "&lt;productId&gt;: purchased" or "&lt;productId&gt;: &lt;PurchaseFailureReason&gt;".</summary>
        public static readonly List<string> purchases = new List<string>();

        static bool succeedNext;
        static readonly HashSet<string> owned = new HashSet<string>();
        static Controller controller;
        static Runner runner;
        static int transactions;

        static StandInStore() { StandIn.onReset += reset; }

        static void reset()
        {
            prices.Clear(); purchases.Clear(); owned.Clear();
            succeedNext = false; controller = null; runner = null; transactions = 0;
        }

        /// <summary>Test hook: the next purchase is paid and goes to ProcessPurchase.</summary>
        public static void succeedNextPurchase() { succeedNext = true; }

        static void log(string message) { Debug.Log("[UnityIAP] " + message); }

        internal static void initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.definitions.ToList();
            log("Initialize with " + definitions.Count + " products: " + string.Join(", ", definitions.Select(d => d.id)));
            later(() =>
            {
                if (definitions.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
                controller = new Controller(listener, definitions.Select(makeProduct));
                listener.OnInitialized(controller, new Extensions());
            });
        }

        static Product makeProduct(ProductDefinition d)
        {
            decimal price;
            if (!prices.TryGetValue(d.id, out price)) price = 0.99m;
            var p = new Product(d, new ProductMetadata("$" + price.ToString("0.00", CultureInfo.InvariantCulture), price, "USD"));
            if (owned.Contains(d.id)) p.receipt = receiptFor(d.id, "restored");
            return p;
        }

        static string receiptFor(string id, string transaction)
        {
            // Uses the same three keys as Unity IAP's unified receipt, but the Payload is only the
            // product id, not the store's receipt data.
            return "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + transaction + "\",\"Payload\":\"" + id + "\"}";
        }

        static void answer(IStoreListener listener, Product product, PurchaseFailureReason reason)
        {
            purchases.Add(product.definition.id + ": " + reason);
            log("purchase of " + product.definition.id + " failed: " + reason);
            listener.OnPurchaseFailed(product, reason);
        }

        sealed class Extensions : IExtensionProvider { }

        sealed class Controller : IStoreController
        {
            readonly IStoreListener listener;
            readonly ProductCollection collection;
            Product pending;

            public Controller(IStoreListener listener, IEnumerable<Product> list)
            {
                this.listener = listener;
                collection = new ProductCollection(list);
            }

            public ProductCollection products { get { return collection; } }

            public void InitiatePurchase(Product product)
            {
                if (product == null) { Debug.LogError("[UnityIAP] InitiatePurchase: product is null"); return; }
                string id = product.definition.id;
                log("InitiatePurchase " + id);
                if (pending != null) { later(() => answer(listener, product, PurchaseFailureReason.ExistingPurchasePending)); return; }
                if (product.definition.type == ProductType.NonConsumable && owned.Contains(id))
                {
                    later(() => answer(listener, product, PurchaseFailureReason.DuplicateTransaction));
                    return;
                }
                bool paid = succeedNext;
                succeedNext = false;
                pending = product;
                later(() =>
                {
                    if (!paid) { pending = null; answer(listener, product, PurchaseFailureReason.PaymentDeclined); return; }
                    product.transactionID = "standin-" + (++transactions);
                    product.receipt = receiptFor(id, product.transactionID);
                    if (product.definition.type == ProductType.NonConsumable) owned.Add(id);
                    purchases.Add(id + ": purchased");
                    log("purchase of " + id + " paid (test hook), transaction " + product.transactionID);
                    PurchaseProcessingResult result = listener.ProcessPurchase(new PurchaseEventArgs(product));
                    // A Pending result leaves pending set, and this controller has no
                    // ConfirmPendingPurchase, unlike Unity IAP's IStoreController, so every later
                    // InitiatePurchase answers ExistingPurchasePending.
                    if (result == PurchaseProcessingResult.Complete) pending = null;
                });
            }
        }

        // ---- later frames ----

        static void later(Action action)
        {
            if (runner == null)
            {
                var go = new GameObject("[UnityIAP stand-in]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            runner.queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
        }

        sealed class Runner : MonoBehaviour
        {
            internal readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

            void Update()
            {
                var due = queue.Where(p => p.Key < Time.frameCount).ToList();
                queue.RemoveAll(p => p.Key < Time.frameCount);
                foreach (var p in due)
                {
                    try { p.Value(); }
                    catch (Exception e) { StandIn.logException(e); }
                }
            }
        }
    }
}
