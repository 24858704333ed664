// Stand-in for UnityEngine.Purchasing.PurchaseFailureReason (Unity IAP).
namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined
    }
}
