/*
 * Runs a Unity IAP store. InitBiller registers each generic product id with its per-store ids and
 * starts asynchronous initialization, and the IStoreListener callbacks then keep the controller
 * and record the outcome in shopPresent. A purchase starts from a Buy method or the ad cross
 * button, reaches the controller through BuyProductID and ends in ProcessPurchase. ProcessPurchase
 * grants the item by its index in the generic id arrays, refreshes the shop popup and notifies
 * listeners and analytics. A progress popup is opened before a purchase or restore and closed 30
 * frames after the result or after the failure popup closes.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class UnityIAPShop : MonoBehaviour, IStoreListener {
    /// <summary>
    /// Generic product ids. A product's position in these arrays is the index used by the Buy,
    /// Process and Get methods and by the popup's matching button arrays.
    /// </summary>
    static public readonly string[] idConsumable = new[] {
        "+80", "+550", "+1100", "+4000", "+8500", "+16000"
    };
    /// <summary>
    /// Index 0 is the item that ProcessNonConsumableProduct grants and that CrossClickedHandler
    /// buys.
    /// </summary>
    static public readonly string[] idNonConsumable = new[] {
        "NO ADS"
    };
    /// <summary>
    /// Empty, so no subscription is registered and BuySubscription rejects every index.
    /// </summary>
    static public readonly string[] idSubscription = new string[] {
    };

    /// <summary>
    /// Google Play ids paired by position with idConsumable, so index 0 maps "+80" to "80gold";
    /// store arrays without an initializer stay null and InitBiller skips them.
    /// </summary>
    readonly string[] idGPConsumable = new[] {
        "80gold", "550gold", "1100gold", "4000gold", "8500gold", "16000gold"
    };
    readonly string[] idIOSConsumable;
    readonly string[] idMacConsumable;
    readonly string[] idWPConsumable;

    readonly string[] idGPNonConsumable = new[] {
        "no_ads"
    };
    readonly string[] idIOSNonConsumable;
    readonly string[] idMacNonConsumable;
    readonly string[] idWPNonConsumable;

    readonly string[] idGPSubscription;
    readonly string[] idIOSSubscription;
    readonly string[] idMacSubscription;
    readonly string[] idWPSubscription;

    #region Inspector parameters

    /// <summary>
    /// When set, Awake marks the shop as absent and skips initialization, so the shop popup leaves
    /// its buttons unfilled.
    /// </summary>
    [Space]
    public bool disableInAppPurchase;
    /// <summary>
    /// When set, each failed initialization schedules InitBiller again after reinitTime seconds.
    /// </summary>
    public bool reinitOnFail;

    [Space]
    public UnityIAPShopPopup shopPopup;
    public PopupPanel purchaseProgress;
    public PopupPanel purchaseFailedPopup;

    [Space]
    public UnityPurchaseEvent onProductPurchased;

    #endregion

    [System.Serializable]
    public class UnityPurchaseEvent : UnityEngine.Events.UnityEvent<Product> {}

    /// <summary>
    /// Only OnInitialized sets these, and IsInitialized requires both to be non-null.
    /// </summary>
    IStoreController controller;
    IExtensionProvider extensions;
    readonly float reinitTime = 10f;

    public bool logDebug = true;

    /// <summary>
    /// True after a successful initialization and false after disabling or a failed initialization;
    /// UnityIAPShopPopup fills its buttons only while this is true.
    /// </summary>
    private bool _shopPresent;

    public bool shopPresent
    {
        get { return _shopPresent; }
        set { _shopPresent = value; }
    }

    /// <summary>
    /// Receives the matched consumable index from ProcessPurchase and only logs it.
    /// </summary>
    void ProcessConsumableProduct(int consumableIndex) {
        Debug.Log(@"Proccess consumable product! [" + consumableIndex + "]");
    }
    void ProcessNonConsumableProduct(int nonConsumableIndex) {
        switch(nonConsumableIndex) {
            case 0: // NO ADS
                AMEvents.Ad.Banner.DisableAd();
                break;
        }
    }
    /// <summary>
    /// Logs every index it receives as an error.
    /// </summary>
    void ProcessSubscriptionProduct(int subscriptionIndex) {
        Debug.LogError(@"Incorrect subscription product index! [" + subscriptionIndex + "]");
    }

    #region Unity MonoBehaviour
    
    /// <summary>
    /// The close listener on the failure popup starts the delayed close of the progress popup, so
    /// dismissing a purchase failure also clears the progress popup.
    /// </summary>
    void Awake() {
        if (logDebug) {
            Debug.Log(@"Awake Google IAP script");
        }

        if (disableInAppPurchase) {
            shopPresent = false;
            if (logDebug) {
                Debug.Log(@"Disabling InApp Purchase");
            }
        } else {
            purchaseFailedPopup.onClosePanel.AddListener(() => {
                StartCoroutine(ClosePurchaseProgressPopup());
            });

            InitBiller();
        }
    }

    /// <summary>
    /// Saves PlayerPrefs so the purchase flags written in ProcessPurchase are kept on disk,
    /// re-enables the ad cross and removes the CrossClicked handler that OnInitialized added.
    /// </summary>
    private void OnDestroy()
    {
        PlayerPrefs.Save();
        AMEvents.Ad.EnableCross(true);
        AMEvents.Ad.CrossClicked -= CrossClickedHandler;
    }
    #endregion

    #region IAP public methods
    /// <summary>
    /// Returns at once when already initialized, so a delayed retry from OnInitializeFailed does
    /// nothing after an earlier attempt has succeeded.
    /// </summary>
    public void InitBiller() {
        if (logDebug) {
            Debug.Log(@"Run InitBiller()");
        }

        if (IsInitialized()) {
            return;
        }
        if (logDebug) {
            Debug.Log("Starting shop initialization");
        }

        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);
        
        // For each generic id, adds the store id at the same index from every store array that
        // exists and is long enough; for example, index 2 registers "+1100" with "1100gold" for
        // GooglePlay.Name.
        for (int i = 0; i < idConsumable.Length; ++i) {
            var ids = new IDs();
            
            if (idGPConsumable != null && idGPConsumable.Length > i) {
                ids.Add(idGPConsumable[i], new string[] { GooglePlay.Name });
            }
            if (idIOSConsumable != null && idIOSConsumable.Length > i) {
                ids.Add(idIOSConsumable[i], new string[] { AppleAppStore.Name });
            }
            if (idMacConsumable != null && idMacConsumable.Length > i) {
                ids.Add(idMacConsumable[i], new string[] { MacAppStore.Name });
            }
            if (idWPConsumable != null && idWPConsumable.Length > i) {
                ids.Add(idWPConsumable[i], new string[] { WinRT.Name });
            }

            builder.AddProduct(idConsumable[i], ProductType.Consumable, ids);
        }

        for (int i = 0; i < idNonConsumable.Length; ++i) {
            var ids = new IDs();

            if (idGPNonConsumable != null && idGPNonConsumable.Length > i) {
                ids.Add(idGPNonConsumable[i], new string[] { GooglePlay.Name });
            }
            if (idIOSNonConsumable != null && idIOSNonConsumable.Length > i) {
                ids.Add(idIOSNonConsumable[i], new string[] { AppleAppStore.Name });
            }
            if (idMacNonConsumable != null && idMacNonConsumable.Length > i) {
                ids.Add(idMacNonConsumable[i], new string[] { MacAppStore.Name });
            }
            if (idWPNonConsumable != null && idWPNonConsumable.Length > i) {
                ids.Add(idWPNonConsumable[i], new string[] { WinRT.Name });
            }

            builder.AddProduct(idNonConsumable[i], ProductType.NonConsumable, ids);
        }

        for (int i = 0; i < idSubscription.Length; ++i) {
            var ids = new IDs();

            if (idGPSubscription != null && idGPSubscription.Length > i) {
                ids.Add(idGPSubscription[i], new string[] { GooglePlay.Name });
            }
            if (idIOSSubscription != null && idIOSSubscription.Length > i) {
                ids.Add(idIOSSubscription[i], new string[] { AppleAppStore.Name });
            }
            if (idMacSubscription != null && idMacSubscription.Length > i) {
                ids.Add(idMacSubscription[i], new string[] { MacAppStore.Name });
            }
            if (idWPSubscription != null && idWPSubscription.Length > i) {
                ids.Add(idWPSubscription[i], new string[] { WinRT.Name });
            }

            builder.AddProduct(idSubscription[i], ProductType.Subscription, ids);
        }
        
        if (logDebug) {
            Debug.Log(@"Run UnityPurchasing.Initialize()");
        }

        // Completes asynchronously through OnInitialized or OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Maps a button index to its generic id; an out-of-range index is only logged.
    /// </summary>
    public void BuyConsumable(int consumableIndex) {
        if (consumableIndex >= 0 && consumableIndex < idConsumable.Length) {
            BuyProductID(idConsumable[consumableIndex]);
        } else {
            if (logDebug) {
                Debug.Log("Buy Consumable FAIL. Incorrect consumable product index");
            }
        }
    }
    public void BuyNonConsumable(int nonConsumableIndex) {
        if (nonConsumableIndex >= 0 && nonConsumableIndex < idNonConsumable.Length) {
            BuyProductID(idNonConsumable[nonConsumableIndex]);
        } else {
            if (logDebug) {
                Debug.Log("Buy Non-Consumable FAIL. Incorrect non-consumable product index");
            }
        }
    }
    public void BuySubscription(int subscriptionIndex) {
        if (subscriptionIndex >= 0 && subscriptionIndex < idSubscription.Length) {
            BuyProductID(idSubscription[subscriptionIndex]);
        } else {
            if (logDebug) {
                Debug.Log("Buy Non-Consumable FAIL. Incorrect non-consumable product index");
            }
        }
    }

    /// <summary>
    /// Starts a store purchase only when the shop is initialized and the product exists and is
    /// available. The result arrives later in ProcessPurchase or OnPurchaseFailed. An exception is
    /// reported to analytics as a failed purchase for this id.
    /// </summary>
    public void BuyProductID(string productId) {
        try {
            if (IsInitialized()) {
                Product product = controller.products.WithID(productId);
                if (product != null && product.availableToPurchase) {
                    if (logDebug) {
                        Debug.Log("Purchasing product asychronously: " + product.definition.id);
                    }

                    controller.InitiatePurchase(product);
                } else {
                    if (logDebug) {
                        Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    }
                }
            } else {
                if (logDebug) {
                    Debug.Log("BuyProductID FAIL. Not initialized.");
                }
            }
        } catch (System.Exception e) {
            AnalytiAll.EventManager.InappPurchaseFailed(productId);
            Debug.LogError("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }
    /// <summary>
    /// Restores only on iPhone and macOS players through the Apple extension. The progress popup
    /// opened first is closed after the frame delay when the callback returns, or at once on other
    /// platforms. The callback's bool goes to analytics, and restored items arrive through
    /// ProcessPurchase.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized()) {
            Debug.LogError("RestorePurchases FAIL. Not initialized.");
            return;
        }

        purchaseProgress.OpenPanel(false);
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (logDebug) {
                Debug.Log("RestorePurchases started ...");
            }

            var apple = extensions.GetExtension<IAppleExtensions > ();
            apple.RestoreTransactions((result) => {
                StartCoroutine(ClosePurchaseProgressPopup());
                if (logDebug) {
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                }

                AnalytiAll.EventManager.InappPurchaseRestored(result);
            });
        } else {
            purchaseProgress.ClosePanel();
            if (logDebug) {
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current platform: " + Application.platform);
            }
        }
    }

    public bool IsInitialized() {
        return controller != null && extensions != null;
    }
    #endregion

    #region Extended IAP public methods

    /// <summary>
    /// Store callback after a successful Initialize. While ads are not disabled, it calls
    /// EnableCross(false) and UnlockCross and subscribes CrossClickedHandler; OnDestroy undoes the
    /// cross state and the subscription.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        this.controller = controller;
        this.extensions = extensions;
        shopPresent = true;
        if (logDebug) {
            Debug.Log("Shop initialization completed");
        }

        if (!AMEvents.Ad.Banner.IsAdDisabled()) {
            AMEvents.Ad.EnableCross(false);
            AMEvents.Ad.UnlockCross();
            AMEvents.Ad.CrossClicked += CrossClickedHandler;
        }
    }

    /// <summary>
    /// Opens the progress popup and then buys the non-consumable at index 0.
    /// </summary>
    public void CrossClickedHandler() {
        purchaseProgress.OpenPanel(false);
        BuyNonConsumable(0);
    }

    /// <summary>
    /// Clears shopPresent. With reinitOnFail set, Invoke calls InitBiller by name after reinitTime
    /// seconds (10), which repeats for each further failure.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error) {
        shopPresent = false;
        if (logDebug) {
            Debug.Log("Shop initialization failed!");
        }
        if (reinitOnFail) {
            Invoke("InitBiller", reinitTime);
        }
    }

    /// <summary>
    /// Matches the product's generic id against the array for its type and passes the index to the
    /// matching Process method; for a non-consumable it first writes IsPurchased_&lt;id&gt; = 1,
    /// for example IsPurchased_NO ADS. In every case it then refreshes the popup buttons, closes
    /// the progress popup after the delay, fires onProductPurchased and analytics, and returns
    /// Complete.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        if (logDebug) {
            Debug.Log("ProcessPurchase: " + e.purchasedProduct.definition.type.ToString() + " " + e.purchasedProduct.definition.id);
        }

        if (e.purchasedProduct.definition.type == ProductType.Consumable) {
            for (int i = 0; i < idConsumable.Length; ++i) {
                if (e.purchasedProduct.definition.id.Equals(idConsumable[i])) {
                    if (logDebug) {
                        Debug.Log("Purchase recieved: " + e.purchasedProduct.definition.id + " receipt: " + e.purchasedProduct.receipt);
                    }

                    ProcessConsumableProduct(i);
                }
            }
        } else if (e.purchasedProduct.definition.type == ProductType.NonConsumable) {
            for (int i = 0; i < idNonConsumable.Length; ++i) {
                if (e.purchasedProduct.definition.id.Equals(idNonConsumable[i])) {
                    if (logDebug) {
                        Debug.Log("Purchase recieved: " + e.purchasedProduct.definition.id + " receipt: " + e.purchasedProduct.receipt);
                    }

                    PlayerPrefs.SetInt(@"IsPurchased_" + idNonConsumable[i], 1);
                    ProcessNonConsumableProduct(i);
                }
            }
        } else if (e.purchasedProduct.definition.type == ProductType.Subscription) {
            for (int i = 0; i < idSubscription.Length; ++i) {
                if (e.purchasedProduct.definition.id.Equals(idSubscription[i])) {
                    if (logDebug) {
                        Debug.Log("Purchase recieved: " + e.purchasedProduct.definition.id + " receipt: " + e.purchasedProduct.receipt);
                    }

                    PlayerPrefs.SetInt(@"IsPurchased_" + idSubscription[i], 0);
                    ProcessSubscriptionProduct(i);
                }
            }
        } else {
            Debug.LogError("ProcessPurchase: FAIL. Unrecognized product: " + e.purchasedProduct.definition.id);
        }

        shopPopup.UpdateButtons();

        StartCoroutine(ClosePurchaseProgressPopup());

        // Callback
        onProductPurchased.Invoke(e.purchasedProduct);

        AnalytiAll.EventManager.InappPurchaseCompleted(e.purchasedProduct.definition.id);

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Reports every failure reason as a cancelled purchase and opens the failure popup, whose
    /// close listener from Awake then closes the progress popup.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
        if (logDebug) {
            Debug.Log("Purchase failed!");
        }
        AnalytiAll.EventManager.InappPurchaseCancelled(i.definition.id);
        purchaseFailedPopup.OpenPanel(false);
    }

    /// <summary>
    /// Has no index check and reads controller directly, so a caller must pass an index within
    /// idConsumable and call only after initialization.
    /// </summary>
    public Product GetConsumableData(int consumableIndex) {
        return controller.products.WithID(idConsumable[consumableIndex]);
    }

    public Product GetNonConsumableData(int nonConsumableIndex) {
        return controller.products.WithID(idNonConsumable[nonConsumableIndex]);
    }

    /// <summary>
    /// Counts a purchase if either the store product has a receipt or the PlayerPrefs flag written
    /// by ProcessPurchase is 1; either one alone is enough.
    /// </summary>
    public bool IsNonConsumablePurchased(int nonConsumableIndex) {
        return GetNonConsumableData(nonConsumableIndex).receipt != null || PlayerPrefs.GetInt(@"IsPurchased_" + idNonConsumable[nonConsumableIndex], 0) == 1;
    }

    public Product GetSubscriptionData(int subscriptionIndex) {
        return controller.products.WithID(idSubscription[subscriptionIndex]);
    }

    /// <summary>
    /// Applies the same test as IsNonConsumablePurchased, using the subscription ids.
    /// </summary>
    public bool IsSubscriptionPurchsed(int subscriptionIndex) {
        return GetSubscriptionData(subscriptionIndex).receipt != null || PlayerPrefs.GetInt(@"IsPurchased_" + idSubscription[subscriptionIndex], 0) == 1;
    }

    #endregion

    /// <summary>
    /// Waits for 30 end-of-frame yields, so the progress popup stays open about 30 more frames
    /// before it closes.
    /// </summary>
    System.Collections.IEnumerator ClosePurchaseProgressPopup() {
        for (int i = 0; i < 30; ++ i) {
            yield return new WaitForEndOfFrame();
        }
        purchaseProgress.ClosePanel();
    }
}
