/*
 * Connects the game to the Unity purchasing system as its store listener. Init turns the default
 * product catalog into a purchasing configuration and starts initialization. The listener methods
 * below store the controller on success and pass each store event on to the callbacks set through
 * RegistEvent. RegistEvent must be called before Init, since initialization results go only to
 * callbacks already stored. Restore asks the Apple extension to restore transactions and then
 * collects the receipts of owned products for the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPStoreManager : IStoreListener
{
    /// <summary>
    /// Shared slot that IAPManager reads and resets; this class never assigns it itself.
    /// </summary>
    private static IAPStoreManager instance;
    private ProductCatalog catalog;
    protected IStoreController controller;
    protected IExtensionProvider extensions;

    private Action onInitialize;
    private Action<InitializationFailureReason> onInitializeFailed;
    private Action<PurchaseEventArgs> onProcessPurchase;
    private Action<Product, PurchaseFailureReason> onPurchaseFailed;

    public void Init()
    {
        catalog = ProductCatalog.LoadDefaultCatalog();

        StandardPurchasingModule module = StandardPurchasingModule.Instance();
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
        foreach (ProductCatalogItem item in catalog.allProducts)
        {
            // A product with store-specific IDs is registered with each ID mapped to its store
            // name; a product without any is registered under its catalog id alone.
            if (item.allStoreIDs.Count > 0)
            {
                IDs ids = new IDs();
                foreach (StoreID storeID in item.allStoreIDs)
                {
                    ids.Add(storeID.id, storeID.store);
                }
                builder.AddProduct(item.id, item.type, ids);
            }
            else
            {
                builder.AddProduct(item.id, item.type);
            }
        }
        // Initialization is asynchronous; the result arrives later through OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    public void RegistEvent(Action onInitialize, Action<InitializationFailureReason> onInitializeFailed, Action<PurchaseEventArgs> onProcessPurchase, Action<Product, PurchaseFailureReason> onPurchaseFailed)
    {
        this.onProcessPurchase = onProcessPurchase;
        this.onPurchaseFailed = onPurchaseFailed;
        this.onInitializeFailed = onInitializeFailed;
        this.onInitialize = onInitialize;
    }

    public static IAPStoreManager Instance
    {
        get { return instance; }
        set { instance = value; }
    }

    public IStoreController StoreController
    {
        get { return controller; }
    }
    
    public IExtensionProvider ExtensionProvider
    {
        get { return extensions; }
    }

    public bool HasProductInCatalog(string productID)
    {
        // Linear scan of the loaded catalog, so Init must have run first; it checks only the
        // catalog, not whether the store returned the product.
        foreach (ProductCatalogItem item in catalog.allProducts)
        {
            if (item.id == productID)
            {
                return true;
            }
        }
        return false;
    }

    //IStoreListener
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Kept for StoreController, GetProduct and Restore, which see null until this callback
        // runs.
        this.controller = controller;
        this.extensions = extensions;
        if (onInitialize != null)
        {
            onInitialize();
        }
    }

    public void Restore(Action<IAPUpdateData[]> onRestore)
    {
        // Runs two steps on the Apple extension: restore transactions, then refresh the app
        // receipt, and only then read receipts from the controller's products. The caller's action
        // receives null whenever either step fails, the receipt is empty or no product has a
        // receipt. Otherwise it gets one entry per product that has a receipt.
        extensions.GetExtension<IAppleExtensions>().RestoreTransactions((isSuccess) =>
        {
            if (isSuccess)
            {
                extensions.GetExtension<IAppleExtensions>().RefreshAppReceipt(
                    (string receipt) =>
                    {
                        List<IAPUpdateData> receipts = null;
                        if (!String.IsNullOrEmpty(receipt))
                        {
                            receipts = new List<IAPUpdateData>();

                            Product[] products = controller.products.all;
                            for (int i = 0; i < products.Length; i++)
                            {
                                Debug.Log("products[i] " + products[i].definition.storeSpecificId + " " + products[i].receipt);
                                if (products[i].hasReceipt)
                                {
                                    IAPUpdateData data = new IAPUpdateData();
                                    // Example: a restored product with a receipt gives an entry
                                    // whose product_id is its store-specific id and whose receipt
                                    // is the Payload field of the receipt JSON; if that key is
                                    // missing, receipt stays unset.
                                    data.product_id = products[i].definition.storeSpecificId;

                                    Dictionary<string, string> json = PelraVio.JsonHandler.Deserialize<Dictionary<string, string>>(products[i].receipt);
                                    if (json.ContainsKey("Payload"))
                                    {
                                        data.receipt = json["Payload"];
                                    }

                                    receipts.Add(data);
                                }
                            }
                        }

                        if (onRestore != null)
                        {
                            if (receipts != null && receipts.Count > 0)
                            {
                                onRestore(receipts.ToArray());
                            }
                            else
                            {
                                onRestore(null);
                            }
                        }
                    },
                    () =>
                    {
                        if (onRestore != null)
                        {
                            onRestore(null);
                        }
                    }
                );
            }
            else
            {
                if (onRestore != null)
                {
                    onRestore(null);
                }
            }
        });
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        if (onInitializeFailed != null)
        {
            onInitializeFailed(error);
        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (onProcessPurchase != null)
        {
            onProcessPurchase(e);
        }
        // Returning Complete tells the purchasing system that the transaction is finished once the
        // callback returns, so the purchase is not held pending.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        if (onPurchaseFailed != null)
        {
            onPurchaseFailed(product, reason);
        }
    }

    public Product GetProduct(string productID)
    {
        // Returns null before initialization succeeds, when no controller exists yet.
        if (StoreController != null)
        {
            return StoreController.products.WithID(productID);
        }
        return null;
    }
}
