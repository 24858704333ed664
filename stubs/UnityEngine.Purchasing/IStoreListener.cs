// Stand-in for UnityEngine.Purchasing.IStoreListener (Unity IAP).
namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }
}
