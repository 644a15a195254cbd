// Stand-in for the Google Play billing plug-in and the store behind it. Billing is supported, and
// a purchase fails as unpaid unless a test's own call has set StorePays; nothing else sets it.
using System;
using System.Collections.Generic;
using System.Linq;

public class GooglePurchase
{
    public string productId;
    public string orderId;
}

public class GoogleSkuInfo
{
    public string productId;
}

public static class GoogleIAB
{
    internal static bool StorePays;
    private static Dictionary<string, GooglePurchase> _Owned = new Dictionary<string, GooglePurchase>();
    private static int _Orders;

    internal static void Reset()
    {
        StorePays = false;
        _Owned.Clear();
        _Orders = 0;
    }

    /// <summary>
    /// This stub raises billingSupportedEvent at once, inside init and whatever the key, whereas
    /// the plug-in reports billing support later, once the store has answered.
    /// </summary>
    public static void init(string publicKey) { GoogleIABManager.BillingSupported(); }

    public static void queryInventory(string[] skus)
    {
        GoogleIABManager.QueryInventorySucceeded(_Owned.Values.ToList(), skus.Select(sku => new GoogleSkuInfo { productId = sku }).ToList());
    }

    public static void purchaseProduct(string sku)
    {
        if (!StorePays)
        {
            GoogleIABManager.PurchaseFailed("Purchase of " + sku + " was not paid");
            return;
        }
        GooglePurchase purchase = new GooglePurchase { productId = sku, orderId = "order." + ++_Orders };
        _Owned[sku] = purchase;
        GoogleIABManager.PurchaseSucceeded(purchase);
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase;
        if (_Owned.Remove(sku, out purchase))
            GoogleIABManager.ConsumePurchaseSucceeded(purchase);
        else
            GoogleIABManager.ConsumePurchaseFailed(sku + " is not owned");
    }
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void Reset()
    {
        billingSupportedEvent = null;
        billingNotSupportedEvent = queryInventoryFailedEvent = purchaseFailedEvent = consumePurchaseFailedEvent = null;
        queryInventorySucceededEvent = null;
        purchaseSucceededEvent = consumePurchaseSucceededEvent = null;
    }

    internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
    internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
    internal static void PurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
    internal static void PurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
    internal static void ConsumePurchaseSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
    internal static void ConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
}
