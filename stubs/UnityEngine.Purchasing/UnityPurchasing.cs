// Stand-in for UnityEngine.Purchasing.UnityPurchasing (Unity IAP): initialises at once against the billing stand-in (StoreStandIn); with no product defined it fails, as Unity IAP does.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            StoreStandIn.Store store = new StoreStandIn.Store(listener, builder.products);
            listener.OnInitialized(store, store);
        }
    }
}
