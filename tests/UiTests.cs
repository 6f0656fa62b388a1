// Notification bar and UI helper tests, each where the start shows it: the Examples scene and the garage.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
    /// <summary>
    /// Counts the lines of a Show() dump that begin with the GUI box marker, so a test can compare
    /// how many notification boxes are drawn.
    /// </summary>
    static int Boxes(string shown)
    {
        return shown.Split('\n').Count(l => l.StartsWith("[GUI box]"));
    }

    [Fact]
    public void TheExamplesButtonsPostMessagesAtMostThreeStandAndEachFadesAfterFourSeconds()
    {
        using (Harness h = new Harness("Examples"))
        {
            // Posts three messages back to back, then waits briefly so that all three are drawn
            // before the dump is taken.
            h.Do("wait 0.1", "click Basic Message", "click Achievement", "click Basic Message", "wait 0.1");
            string shown = h.Show();
            Assert.Equal(3, Boxes(shown));
            Assert.Contains("[GUI box] The Unity Notification Bar is easy to use", shown);
            Assert.Contains("[GUI box] UnityNotificationBar.UNotify('Your message');", shown);
            // A fourth post while three already stand must keep the count at three and push out
            // the oldest box, which is the one holding the "easy to use" text.
            h.Do("click Basic Message", "wait 2");
            shown = h.Show();
            Assert.Equal(3, Boxes(shown));
            Assert.DoesNotContain("easy to use", shown);
            // By now 7 seconds have passed since the last post, well past the four-second fade, so
            // every box must be gone.
            h.Do("wait 5");
            Assert.Equal(0, Boxes(h.Show()));
        }
    }

    [Fact]
    public void TheGaragesScrollListFitsItsContentShowsItsUpButtonPastItsDeltaAndOpensAtItsTop()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            h.Do("click GarageToggle");
            // After the garage opens, the scroll body's height must equal 2040.
            Assert.Equal(2040f, ((RectTransform)Harness.Find("ScrollBody").transform).sizeDelta.y);
            Button up = Harness.Find<Button>("UpButton");
            // The up button stays disabled while the list sits at its top.
            Assert.False(up.interactable);
            h.Do("drag GarageScroll 0 4");
            Assert.True(up.interactable);
            // A dragged list shows the up button at about a third of full opacity, checked to two
            // decimal places.
            Assert.Equal(1f / 3f, up.image.color.a, 2);
            h.Do("click UpButton", "wait 0.1");
            Assert.Equal(0f, ((RectTransform)Harness.Find("ScrollBody").transform).anchoredPosition.y);
            Assert.False(up.interactable);

            // Drags away from the top and then switches panels. Reopening the garage must put the
            // list back at its top.
            h.Do("drag GarageScroll 0 4", "click MainToggle", "click GarageToggle");
            Assert.Equal(0f, ((RectTransform)Harness.Find("ScrollBody").transform).anchoredPosition.y);
        }
    }

    [Fact]
    public void TheExamplesPageButtonsPushAndPopPagesOfTheirOwnScrollSnap()
    {
        using (Harness h = new Harness("Examples"))
        {
            Transform pages = Harness.Find("ExamplePages/Pages").transform;
            h.Do("click AddPage", "click AddPage");
            // Two AddPage clicks give three children, so the page list starts with a single page.
            Assert.Equal(3, pages.childCount);
            h.Do("click RemovePage");
            Assert.Equal(2, pages.childCount);
        }
    }

    [Fact]
    public void TheBadgeFadesInWithItsCountAndHidesForLessThanOne()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            h.Do("wait 1.5");
            NotifySpotScript badge = GaragePanelController.instance.notifySpot;
            badge.Appear(3);
            // The badge text is set straight away, before the fade-in starts.
            Assert.Equal("3", badge.text.text);
            h.Do("wait 0.25");
            // A quarter second into the fade, alpha must be partway, between 0.2 and 0.8. Half a
            // second later it must be fully opaque.
            Assert.InRange(badge.thisCanvasGroup.alpha, 0.2f, 0.8f);
            h.Do("wait 0.5");
            Assert.Equal(1f, badge.thisCanvasGroup.alpha);
            badge.Disappear();
            h.Do("wait 0.6");
            Assert.False(badge.gameObject.activeSelf);
            // A count below one hides the badge and leaves isShowing false.
            badge.Appear(0);
            Assert.False(badge.gameObject.activeSelf);
            Assert.False(badge.isShowing);
        }
    }

    [Fact]
    public void TheDeviceLanguageGivesItsCodeAndLocalizationFallsBackToEnglish()
    {
        // The system language and the localization state are global. The finally block puts both
        // back to English so that later tests are not affected.
        try
        {
            Application.systemLanguage = SystemLanguage.Belarusian;
            Assert.Equal("BY", LanguageHelper.Get2LetterISOCodeFromSystemLanguage());
            Application.systemLanguage = SystemLanguage.Russian;
            Localization.ResetLanguage(Localization.GetDeviceLang());
            Assert.Equal("Победа!", Localization.GetText("win"));
            Application.systemLanguage = SystemLanguage.German;
            Localization.ResetLanguage(Localization.GetDeviceLang());
            // German has no "win" entry of its own, so the lookup falls back to the English text.
            Assert.Equal("Victory!", Localization.GetText("win"));
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
            Localization.ResetLanguage("EN");
        }
    }
}
