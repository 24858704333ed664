// Stand-in for UnityEngine.Purchasing.IAppleExtensions (Unity IAP, App Store extension).
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);

        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
    }
}
