// Stands in for Unity IAP (UnityEngine.Purchasing). The store answers unpaid: Initialize reports
// OnInitializeFailed, so nothing can be bought. Only a test may set StoreAnswersPaidForTests; then the
// store initialises with the products of the builder and every purchase goes to ProcessPurchase.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0 }

    public enum InitializationFailureReason { PurchasingUnavailable = 0 }

    public enum PurchaseFailureReason { PurchasingUnavailable = 0 }

    public enum PurchaseProcessingResult { Complete = 0 }

    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = string.Empty;
        public string localizedTitle { get; internal set; } = string.Empty;
        public string localizedDescription { get; internal set; } = string.Empty;
        public string isoCurrencyCode { get; internal set; } = string.Empty;
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();

        public Product[] all { get { return list.ToArray(); } }

        public Product WithID(string id)
        {
            return list.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new ProductCollection();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules passed in are ignored in this stub; Unity IAP uses them to choose and
            // set up the store.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // Every product gets its id as its store-specific id, empty metadata and
            // availableToPurchase true, and the type is ignored; in Unity IAP these come from the
            // store once it has initialised.
            products.list.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = id }, availableToPurchase = true });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // For tests only; nothing in the game or the host sets it.
        public static bool StoreAnswersPaidForTests;

        private class Store : IStoreController, IExtensionProvider
        {
            public IStoreListener listener;
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product product)
            {
                if (StoreAnswersPaidForTests)
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                else
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
            }
        }

        /// <summary>
        /// The listener is called back before Initialize returns, unlike Unity IAP, where
        /// initialisation completes asynchronously.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (!StoreAnswersPaidForTests)
            {
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
                return;
            }
            Store store = new Store { listener = listener, products = builder.products };
            listener.OnInitialized(store, store);
        }
    }
}
