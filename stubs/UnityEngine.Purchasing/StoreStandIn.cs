// Stand-in for the store's billing service behind Unity IAP (Google Play): answers unpaid; only a test's own ConfirmNextPurchase makes the next purchase confirm.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public static class StoreStandIn
    {
        internal const string StoreName = "GooglePlay";

        static readonly object s_Lock = new object();
        static readonly List<Purchase> s_Confirmed = new List<Purchase>();
        static bool s_ConfirmNext;

        class Purchase
        {
            public string ProductId;
            public string Receipt;
            public string Payload;
            public string PurchaseData;
        }

        // Tests only: the next InitiatePurchase of a known product is paid and confirmed.
        public static void ConfirmNextPurchase()
        {
            lock (s_Lock)
            {
                s_ConfirmNext = true;
            }
        }

        // True only for the receipt of a purchase confirmed here, its Payload, or the purchase data
        // (the Payload's "json", which the app sends as its receipt).
        public static bool IsConfirmed(string receiptOrPayload)
        {
            if (string.IsNullOrEmpty(receiptOrPayload))
            {
                return false;
            }
            lock (s_Lock)
            {
                foreach (Purchase p in s_Confirmed)
                {
                    if (receiptOrPayload == p.Receipt || receiptOrPayload == p.Payload || receiptOrPayload == p.PurchaseData)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        static string LastReceiptOf(string productId)
        {
            lock (s_Lock)
            {
                string receipt = null;
                foreach (Purchase p in s_Confirmed)
                {
                    if (p.ProductId == productId)
                    {
                        receipt = p.Receipt;
                    }
                }
                return receipt;
            }
        }

        // Pays for the product if a test asked for it; null (unpaid) otherwise.
        static string Pay(ProductDefinition definition)
        {
            lock (s_Lock)
            {
                if (!s_ConfirmNext)
                {
                    return null;
                }
                s_ConfirmNext = false;

                string token = Guid.NewGuid().ToString("N");
                string purchaseData = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "orderId", "GPA.STANDIN-" + (s_Confirmed.Count + 1) },
                    { "productId", definition.storeSpecificId },
                    { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                    { "purchaseState", 0 },
                    { "purchaseToken", token }
                });
                // Google Play signs the purchase data with an RSA key, but here the signature is
                // only a Base64 SHA-256 hash of the data, so a check against a real public key
                // will not accept it.
                string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(purchaseData)));
                string payload = JsonConvert.SerializeObject(new Dictionary<string, string> { { "json", purchaseData }, { "signature", signature } });
                string receipt = JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", StoreName }, { "TransactionID", token }, { "Payload", payload } });
                s_Confirmed.Add(new Purchase { ProductId = definition.id, Receipt = receipt, Payload = payload, PurchaseData = purchaseData });
                return receipt;
            }
        }

        // The controller, extension provider and App Store extension that UnityPurchasing.Initialize hands over.
        internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;

            public Store(IStoreListener listener, List<ProductDefinition> definitions)
            {
                this.listener = listener;
                Product[] all = new Product[definitions.Count];
                for (int i = 0; i < all.Length; i++)
                {
                    all[i] = new Product(definitions[i]) { receipt = LastReceiptOf(definitions[i].id) };
                }
                products = new ProductCollection(all);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                string receipt = Pay(product.definition);
                if (receipt == null)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = receipt;
                // Unity IAP keeps a purchase unfinished until it is confirmed when ProcessPurchase
                // returns Pending; here the result is ignored and nothing is kept pending.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>()
            {
                return this is T ? (T)(object)this : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                // Unity IAP's App Store restore sends each restorable purchase through
                // ProcessPurchase before the callback; this stub reports success at once and sends
                // none.
                callback(true);
            }

            // Each product gets the receipt of its last confirmed purchase; the app receipt lists
            // their transaction ids.
            public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
            {
                List<string> transactions = new List<string>();
                foreach (Product product in products.all)
                {
                    product.receipt = LastReceiptOf(product.definition.id);
                    if (product.hasReceipt)
                    {
                        transactions.Add((string)Newtonsoft.Json.Linq.JObject.Parse(product.receipt)["TransactionID"]);
                    }
                }
                successCallback(JsonConvert.SerializeObject(transactions));
            }
        }
    }
}
