// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that is not rebuilt: it initialises with the
// products the shop adds, each with a price string, and answers every purchase unpaid (OnPurchaseFailed). Only a
// test's own call to UnityPurchasing.AnswerPaidForTest makes it answer paid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Mimics Unity IAP: Initialize calls OnInitialized at once with the products from AddProduct,
    /// and every purchase fails as declined unless a test has called AnswerPaidForTest(true).
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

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
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class MacAppStore { public const string Name = "MacAppStore"; }
    public static class WinRT { public const string Name = "WinRT"; }

    public class IDs
    {
        internal Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string s in stores) byStore[s] = id;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// Always true in this stub, whereas in Unity IAP it reflects what the store reports for
        /// the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal ProductCollection products = new ProductCollection();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        /// <summary>
        /// Each product gets its store id for this platform and a plain price string.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string store = Application.platform == RuntimePlatform.IPhonePlayer ? AppleAppStore.Name : GooglePlay.Name;
            string storeId;
            if (storeIDs == null || !storeIDs.byStore.TryGetValue(store, out storeId)) storeId = id;
            // Prices are made up from the product's position (99, 198, 297 and so on), not read
            // from a store as in Unity IAP.
            products.all.Add(new Product
            {
                definition = new ProductDefinition { id = id, storeSpecificId = storeId, type = type },
                metadata = new ProductMetadata { localizedPriceString = (99 * (products.all.Count + 1)) + " ₽" }
            });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        static bool answerPaid;

        /// <summary>
        /// For tests only: later purchases are answered paid, with a receipt.
        /// </summary>
        public static void AnswerPaidForTest(bool paid) { answerPaid = paid; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store { listener = listener, products = builder.products };
            // This stub calls back synchronously, whereas Unity IAP answers initialisation
            // asynchronously.
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public IStoreListener listener;
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product product)
            {
                Debug.Log("[billing stand-in] purchase of " + product.definition.id + (answerPaid ? ": paid" : ": unpaid"));
                if (!answerPaid)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = "test-receipt-" + product.definition.id;
                // The returned PurchaseProcessingResult is ignored here. In Unity IAP, Pending
                // keeps the purchase unconfirmed.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }

            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

            public void RestoreTransactions(Action<bool> callback) { callback(false); }
        }
    }
}
