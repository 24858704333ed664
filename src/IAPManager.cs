/*
 * Wraps an IAPStoreManager for scene code. Init creates the store manager, registers this
 * component's handlers with it and starts store setup. Store events then travel from the
 * purchasing system through IAPStoreManager into the matching methods here, and on to the actions
 * the caller supplied. The static instance is set in Awake, so calls through it work only after
 * this component has awoken. Initialization has to succeed before InitiatePurchase,
 * HasProductInCatalog or Restore are used, because they go through the store manager held in
 * iapStoreManager.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour
{
    public static IAPManager instance;
    public IAPStoreManager iapStoreManager;
    public Action onInitialized;
    public Action onInitFailed;
    public bool isIniting;
    public bool isInited;
    public Action<PurchaseEventArgs> onProcessPurchase;
    public Action<Product, PurchaseFailureReason> onPurchaseFailed;

    private void Awake()
    {
        instance = this;
    }

    public void Init(Action onInitialized, Action onInitFailed)
    {
        this.onInitialized = onInitialized;
        this.onInitFailed = onInitFailed;
        isIniting = true;
        // A store manager is created only when the shared slot is empty; while one exists, a call
        // updates only the callbacks and the flag above.
        if (IAPStoreManager.Instance == null)
        {
            IAPStoreManager.Instance = new IAPStoreManager();
            iapStoreManager = IAPStoreManager.Instance;
            iapStoreManager.RegistEvent(OnInitialized, OnInitializeFailed, ProcessPurchase, OnPurchaseFailed);
            iapStoreManager.Init();
        }
    }

    void OnInitialized()
    {
        isIniting = false;
        isInited = true;
        if (onInitialized != null)
        {
            onInitialized();
        }
    }

    void OnInitializeFailed(InitializationFailureReason reason)
    {
        isIniting = false;
        isInited = false;

        // Clearing the static slot as well lets the next Init call pass its null check and retry
        // from scratch.
        iapStoreManager = IAPStoreManager.Instance = null;

        if (onInitFailed != null)
        {
            onInitFailed();
        }
    }

    public void InitiatePurchase(string productID)
    {
        if (iapStoreManager.StoreController == null)
        {
            Debug.LogError("Purchase failed because Purchasing was not initialized correctly");
            return;
        }

        iapStoreManager.StoreController.InitiatePurchase(productID);
    }

    public bool HasProductInCatalog(string productID)
    {
        return iapStoreManager.HasProductInCatalog(productID);
    }

    public void RegistPurchaseEvent(Action<PurchaseEventArgs> onProcessPurchase, Action<Product, PurchaseFailureReason> onPurchaseFailed)
    {
        // Handlers are replaced, not added to, so only the last registered pair receives purchase
        // results.
        this.onProcessPurchase = onProcessPurchase;
        this.onPurchaseFailed = onPurchaseFailed;
    }

    public void RemovePurchaseEvent()
    {
        onProcessPurchase = null;
        onPurchaseFailed = null;
    }

    public void ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("ProcessPurchase");
        if (onProcessPurchase != null)
        {
            onProcessPurchase(e);
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("OnPurchaseFailed");
        if (onPurchaseFailed != null)
        {
            onPurchaseFailed(product, reason);
        }
    }

    public void Restore(Action<IAPUpdateData[]> onRestore)
    {
        iapStoreManager.Restore(onRestore);
    }
}

public class PurchaseFailResonGroup
{
    public Product product;
    public PurchaseFailureReason reason;
}
