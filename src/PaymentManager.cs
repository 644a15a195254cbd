/*
 * Wraps Google Play in-app billing and handles one stored purchase at a time. Initialize creates
 * the persistent component, subscribes the static handlers and starts billing; a billing-supported
 * event enables payments and queries every item prototype that has a purchase id. MakePayment
 * stores the product and callback and shows a spinner. A successful purchase of that product is
 * then consumed, and only a successful consume reports true with the order id, while a failed
 * purchase or consume reports false. The stored name, callback and active flag are shared by all
 * handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PaymentManager : MonoBehaviour {

    private static PaymentManager _Instance;
    private static Texture _Spinner;
    /// <summary>
    /// Null until billing answers, which CanMakePayment treats as unavailable.
    /// </summary>
    private static bool? _IsCanMakePayment;
    private static bool _Active = false;
    private static string _PurchaseName;
    private static Action<bool, string> _PurchaseCallback;

    public static bool IsActive(){ return _Active; }

    public static bool CanMakePayment { get { return _IsCanMakePayment != null && _IsCanMakePayment.Value; } }

    public static void Initialize()
    {
        // A second call only logs, so the handlers are never subscribed twice.
        if (_Instance != null)
        {
            Debug.LogError("Redundant call of PaymentManager.Initialize.");
            return;
        }

        GameObject go = new GameObject("PaymentManager", typeof(PaymentManager));
        DontDestroyOnLoad(go);

        _Instance = go.GetComponent<PaymentManager>();

        _Active = false;

        _Spinner = (Texture)Resources.Load("Payment/Spinner");

        GoogleIABManager.billingSupportedEvent += HandleBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += HandleBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += HandleQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += HandleQueryInventoryFailed;
        GoogleIABManager.purchaseSucceededEvent += HandlePurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += HandlePurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += HandleConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += HandleConsumePurchaseFailed;

        GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
    }

    public static void MakePayment(string purchase, Action<bool, string> purchaseCallback)
    {
        Debug.Log("PaymentManager.MakePayment " + purchase);
        // Returns without invoking the callback when billing is unavailable or the manager is not
        // initialized.
        if (_Instance == null || !CanMakePayment)
            return;

        // Overwrites any previous purchase name and callback.
        _Active = true;
        _PurchaseName = purchase;
        _PurchaseCallback = purchaseCallback;
        GoogleIAB.purchaseProduct(purchase);
    }

    void OnGUI()
    {
        if (_Active && _Spinner != null)
        {
            GUI.depth = int.MinValue;

            Matrix4x4 initialMatrix = GUI.matrix;
            // Uses real time, so the spinner turns 300 degrees per second even when the game's
            // time scale is zero; the saved matrix is restored afterwards so other GUI is not
            // rotated.
            GUIUtility.RotateAroundPivot(Time.realtimeSinceStartup * 300 % 360, new Vector2(Screen.width / 2, Screen.height / 2));
            Rect rect = new Rect((Screen.width - _Spinner.width) / 2, (Screen.height - _Spinner.height) / 2, _Spinner.width, _Spinner.height);
            GUI.DrawTexture(rect, _Spinner, ScaleMode.ScaleToFit);
            GUI.matrix = initialMatrix;
        }
    }

    private static void HandleBillingSupported()
    {
        _IsCanMakePayment = true;

        List<string> products = new List<string>();
        foreach (Item prototype in Item.Prototypes)
        {
            if (!string.IsNullOrEmpty(prototype.Purchase))
                products.Add(prototype.Purchase);
        }
        GoogleIAB.queryInventory(products.ToArray());
    }

    private static void HandleBillingNotSupported(string error)
    {
        _IsCanMakePayment = false;
    }

    private static void HandleQueryInventorySucceeded(List<GooglePurchase> products, List<GoogleSkuInfo> skus)
    {       
    }

    private static void HandleQueryInventoryFailed(string error)
    {        
    }

    private static void HandlePurchaseSucceeded(GooglePurchase product)
    {
        Debug.Log("PaymentManager.HandlePurchaseSucceeded " + product.productId);
        // Purchases of other products are neither consumed nor reported here.
        if (_PurchaseName == product.productId)
            GoogleIAB.consumeProduct(product.productId);
    }

    private static void HandlePurchaseFailed(string error)
    {
        Debug.Log("PaymentManager.HandlePurchaseFailed " + _PurchaseName);
        if (_PurchaseCallback != null)
            _PurchaseCallback.Invoke(false, string.Empty);
        _Active = false;
    }

    private static void HandleConsumePurchaseSucceeded(GooglePurchase product)
    {
        Debug.Log("PaymentManager.HandleConsumePurchaseSucceeded " + product.productId);
        if (_PurchaseName == product.productId)
        {
            if (_PurchaseCallback != null)
                _PurchaseCallback.Invoke(true, product.orderId);
            _Active = false;
        }
    }

    private static void HandleConsumePurchaseFailed(string error)
    {
        Debug.Log("PaymentManager.HandleConsumePurchaseFailed " + _PurchaseName);
        if (_PurchaseCallback != null)
            _PurchaseCallback.Invoke(false, string.Empty);
        _Active = false;
    }
}
