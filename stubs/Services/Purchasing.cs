// Stand-in for Unity IAP (UnityEngine.Purchasing, .Extension, .Security): a billing stand-in with no real store.
// Initialize answers a frame later with the builder's products, each with a fixed price derived from its id.
// Every purchase answers unpaid (OnPurchaseFailed, PaymentDeclined) unless a test has called
// StandInStore.MarkPaid(productId); then ProcessPurchase gets a receipt, the store's transaction, that
// CrossPlatformValidator accepts because the store issued it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (string s in stores) byStore[s] = id; }
        internal string For(string store) { string id; return byStore.TryGetValue(store, out id) ? id : null; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        ConfigurationBuilder() { }
        /// <summary>
        /// Every module argument is ignored and the builder always targets StandInStore.Name, the
        /// Google Play name, while Unity IAP chooses the store from the modules passed in.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.RemoveAll(p => p.id == id);
            string storeId = storeIDs == null ? null : storeIDs.For(StandInStore.Name);
            products.Add(new ProductDefinition(id, storeId ?? id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        internal ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        internal ProductMetadata(string price) { localizedPriceString = price; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        internal Product(ProductDefinition d, ProductMetadata m) { definition = d; metadata = m; availableToPurchase = true; }
    }

    public class ProductCollection
    {
        readonly Product[] products;
        internal ProductCollection(Product[] products) { this.products = products; }
        public Product[] all { get { return (Product[])products.Clone(); } }
        public Product WithID(string id)
        {
            return products.FirstOrDefault(p => p.definition.id == id) ?? products.FirstOrDefault(p => p.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            ProductDefinition[] defs = builder.products.ToArray();
            NextFrame.Post(() =>
            {
                // Initialization always succeeds a frame later and OnInitializeFailed is never
                // called, unlike Unity IAP, which can report a failure such as
                // PurchasingUnavailable.
                var c = new StandInStore.Controller(listener, defs);
                listener.OnInitialized(c, c);
            });
        }
    }

    // Stand-in only: the store's side. Products are paid only through MarkPaid, which tests call.
    public static class StandInStore
    {
        internal const string Name = GooglePlay.Name;
        static readonly Dictionary<string, int> paid = new Dictionary<string, int>();
        static readonly HashSet<string> owned = new HashSet<string>();
        // The transactions this store issued, receipt to product: what the validator accepts.
        internal static readonly Dictionary<string, string> issued = new Dictionary<string, string>();

        static StandInStore() { EngineLoop.Cleared += () => { paid.Clear(); owned.Clear(); issued.Clear(); }; }

        // Lets the next purchase of this product (general id) succeed; each call pays for one purchase.
        public static void MarkPaid(string productId)
        {
            int n;
            paid.TryGetValue(productId, out n);
            paid[productId] = n + 1;
        }

        static bool TakePayment(string productId)
        {
            int n;
            if (!paid.TryGetValue(productId, out n) || n <= 0) return false;
            if (n == 1) paid.Remove(productId); else paid[productId] = n - 1;
            return true;
        }

        static string Price(string id)
        {
            string[] tiers = { "0.99 $", "1.99 $", "2.99 $", "4.99 $", "9.99 $" };
            int h = 0;
            foreach (char ch in id) h = (h * 31 + ch) & 0x7fffffff;
            return tiers[h % tiers.Length];
        }

        static string MakeReceipt(Product p)
        {
            // The receipt is only this bare transaction id, where Unity IAP gives a JSON string
            // that wraps the store name, transaction id and store payload.
            string tx = "GPA." + Guid.NewGuid().ToString("N");
            issued[tx] = p.definition.storeSpecificId;
            return tx;
        }

        internal class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            readonly ProductCollection collection;

            internal Controller(IStoreListener listener, ProductDefinition[] defs)
            {
                this.listener = listener;
                collection = new ProductCollection(defs.Select(d => new Product(d, new ProductMetadata(Price(d.id)))).ToArray());
                foreach (Product p in collection.all)
                    if (p.definition.type != ProductType.Consumable && owned.Contains(p.definition.id)) p.receipt = MakeReceipt(p);
            }

            public ProductCollection products { get { return collection; } }

            public T GetExtension<T>() where T : IStoreExtension { return this is T ? (T)(object)this : default(T); }

            public void InitiatePurchase(Product product)
            {
                NextFrame.Post(() =>
                {
                    if (product == null || !collection.all.Contains(product) || !product.availableToPurchase)
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    else if (product.definition.type != ProductType.Consumable && owned.Contains(product.definition.id))
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
                    else if (!TakePayment(product.definition.id))
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    else
                    {
                        if (product.definition.type != ProductType.Consumable) owned.Add(product.definition.id);
                        product.receipt = MakeReceipt(product);
                        PurchaseProcessingResult r = listener.ProcessPurchase(new PurchaseEventArgs(product));
                        if (r == PurchaseProcessingResult.Complete && product.definition.type == ProductType.Consumable) product.receipt = null;
                    }
                });
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                NextFrame.Post(() =>
                {
                    foreach (Product p in collection.all)
                        if (p.definition.type != ProductType.Consumable && owned.Contains(p.definition.id))
                        {
                            p.receipt = MakeReceipt(p);
                            listener.ProcessPurchase(new PurchaseEventArgs(p));
                        }
                    if (callback != null) callback(true);
                });
            }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public string transactionID { get; internal set; }
        public GooglePurchaseState purchaseState { get; internal set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public string transactionID { get; internal set; }
        public string originalTransactionIdentifier { get; internal set; }
        public DateTime subscriptionExpirationDate { get; internal set; }
        public DateTime cancellationDate { get; internal set; }
        public int quantity { get; internal set; }
    }

    // The key material the validator is built with; the stand-in validator needs none.
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// All three arguments are ignored, whereas Unity IAP's validator uses the Google key, the
        /// Apple root certificate and the bundle id to check a receipt's signature and origin.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        // Accepts a transaction the store stand-in issued.
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            string product;
            if (unityIAPReceipt == null || !StandInStore.issued.TryGetValue(unityIAPReceipt, out product))
                throw new IAPSecurityException("Receipt was not issued by the store: " + unityIAPReceipt);
            // purchaseDate is the moment of validation, not the purchase time that Unity IAP reads
            // from the store's receipt, and there is always exactly one entry.
            return new IPurchaseReceipt[] { new GooglePlayReceipt { productID = product, purchaseDate = DateTime.UtcNow, transactionID = unityIAPReceipt, purchaseState = GooglePurchaseState.Purchased } };
        }
    }
}
