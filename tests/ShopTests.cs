// Shop tests: the billing stand-in answers unpaid unless the test says paid.
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Returns a harness on the Menu with the shop open; the caller disposes it.
    /// </summary>
    static Harness ShopOpen()
    {
        Harness h = new Harness("Menu");
        h.ToMenu();
        h.Do("click ShopToggle");
        return h;
    }

    [Fact]
    public void ButtonsShowPricesAndAPurchaseEndsUnpaidInTheFailedPopupThatClosesTheProgress()
    {
        using (Harness h = ShopOpen())
        {
            Assert.Equal("99 р.", Harness.Text("Buy80/Price"));
            h.Do("click Buy80Button");
            Assert.NotNull(Harness.Find("PurchaseProgress"));
            // Progress and failed popup are open together; closing the failed one and waiting 2 s
            // removes the progress.
            Assert.NotNull(Harness.Find("PurchaseFailedPopup"));
            h.Do("click ClosePurchaseFailedPopup", "wait 2");
            Assert.Null(Harness.Find("PurchaseProgress"));
        }
    }

    [Fact]
    public void RestoreOnAndroidClosesTheProgressPopupAtOnce()
    {
        using (Harness h = ShopOpen())
        {
            h.Do("click RestoreButton");
            // On Android restore removes the progress at once and logs that it is not supported.
            Assert.Null(Harness.Find("PurchaseProgress"));
            Assert.Contains("Not supported on this platform", h.Log.ToString());
        }
    }

    [Fact]
    public void APaidNoAdsHidesItsButtonAndDisablesAds()
    {
        using (Harness h = ShopOpen())
        {
            // The paid answer is static, so finally turns it off even if the click throws, keeping
            // later tests unpaid.
            UnityPurchasing.AnswerPaidForTest(true);
            try
            {
                h.Do("click BuyNoAdsButton", "wait 2");
            }
            finally
            {
                UnityPurchasing.AnswerPaidForTest(false);
            }
            Assert.Null(Harness.Find("BuyNoAdsHolder"));
            Assert.True(AMEvents.Ad.Banner.IsAdDisabled());
            // The purchase flag is stored as 1 under IsPurchased_NO ADS.
            Assert.Equal(1, PlayerPrefs.GetInt("IsPurchased_NO ADS"));
            Assert.Null(Harness.Find("PurchaseProgress"));
        }
    }
}
