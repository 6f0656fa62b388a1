/*
 * Fills shop buttons from the parent UnityIAPShop each time the popup is enabled. Prices come from
 * store metadata and consumable descriptions from the generic ids. Each button opens the progress
 * popup, buys its product by index and reports the click to analytics. UpdateButtons hides entries
 * that are already bought, and the shop also calls it after each purchase.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

[RequireComponent(typeof(PopupPanel))]
public class UnityIAPShopPopup : MonoBehaviour {
    public IAButton[] consumableButtons;
    public IAButton[] nonconsumableButtons;
    public IAButton[] subscriptionButtons;

    [HideInInspector]
    public UnityIAPShop shop;

    /// <summary>
    /// Looked up on first use and cached; RequireComponent keeps a PopupPanel on the same object.
    /// </summary>
    PopupPanel _panel;
    public PopupPanel panel {
        get {
            if (_panel == null) {
                _panel = GetComponent<PopupPanel>();
            }

            return _panel;
        }
    }

    void OnEnable()
    {
        shop = GetComponentInParent<UnityIAPShop>();
        // With no shop, or a shop that is not initialized, the buttons keep whatever text and
        // listeners they already had.
        if(shop == null || !shop.shopPresent)
            return;

            // Button indexes match the shop's id arrays, so each button array may be no longer
            // than its id array.
            for (int i = 0; i < consumableButtons.Length; ++i) {
        Product product = shop.GetConsumableData(i);
        if (consumableButtons[i].price != null) {
            consumableButtons[i].price.text = FixPriceString(product.metadata.localizedPriceString);
        }
        if (consumableButtons[i].description != null) {
            consumableButtons[i].description.text = UnityIAPShop.idConsumable[i];
        }

        if (consumableButtons[i].button != null) {
            // Copies the loop variable because every lambda in a for loop shares the one loop
            // variable; without the copy, each button would buy the index left after the loop
            // ends.
            int index = i;
            // Clearing the listeners first keeps a popup that is enabled again from stacking
            // several purchase handlers on one button.
            consumableButtons[i].button.onClick.RemoveAllListeners();
            consumableButtons[i].button.onClick.AddListener(() => {
                shop.purchaseProgress.OpenPanel(false);
                shop.BuyConsumable(index);
                AnalytiAll.EventManager.InappItemButtonClick(product.definition.id, product.definition.storeSpecificId);
            });
        }
    }

        for (int i = 0; i < nonconsumableButtons.Length; ++i) {
        Product product = shop.GetNonConsumableData(i);
        if (nonconsumableButtons[i].price != null) {
            nonconsumableButtons[i].price.text = FixPriceString(product.metadata.localizedPriceString);
        }

        if (nonconsumableButtons[i].button != null) {
            int index = i;
            nonconsumableButtons[i].button.onClick.RemoveAllListeners();
            nonconsumableButtons[i].button.onClick.AddListener(() => {
                shop.purchaseProgress.OpenPanel(false);
                shop.BuyNonConsumable(index);
                AnalytiAll.EventManager.InappItemButtonClick(product.definition.id, product.definition.storeSpecificId);
            });
        }
    }

        for (int i = 0; i < subscriptionButtons.Length; ++i) {
        Product product = shop.GetSubscriptionData(i);
        if (subscriptionButtons[i].price != null) {
            subscriptionButtons[i].price.text = FixPriceString(product.metadata.localizedPriceString);
        }

        if (subscriptionButtons[i].button != null) {
            int index = i;
            subscriptionButtons[i].button.onClick.RemoveAllListeners();
            subscriptionButtons[i].button.onClick.AddListener(() => {
                shop.purchaseProgress.OpenPanel(false);
                shop.BuySubscription(index);
                AnalytiAll.EventManager.InappItemButtonClick(product.definition.id, product.definition.storeSpecificId);
            });
        }
    }

        UpdateButtons();
    }

    public void UpdateButtons() {
        for (int i = 0; i < nonconsumableButtons.Length; ++i) {
            // Hides the button's parent object, so the whole entry disappears once it is bought;
            // this relies on shop having been set in OnEnable.
            nonconsumableButtons[i].transform.parent.gameObject.SetActive(!shop.IsNonConsumablePurchased(i));
        }
        for (int i = 0; i < subscriptionButtons.Length; ++i) {
            subscriptionButtons[i].transform.parent.gameObject.SetActive(!shop.IsSubscriptionPurchsed(i));
        }
    }

    /// <summary>
    /// Replaces every occurrence of the first literal with the second in the store's localized
    /// price text.
    /// </summary>
    public string FixPriceString(string s)
    {
        return s.Replace(@"₽", @"р.");
    }
}
