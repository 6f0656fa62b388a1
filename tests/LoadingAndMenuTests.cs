// Loading page, Menu, ModeSelect, Dummy and back key tests.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoadingAndMenuTests
{
    [Fact]
    public void LoadingPageChecksAssetsAndVersionThenDownloadsTheBundleIntoTheMenu()
    {
        using (Harness h = new Harness("LoadingPage"))
        {
            List<float> slider = new List<float>();
            Image[] shots = Enumerable.Range(0, 5).Select(i => Harness.Find<Image>("Shot" + i)).ToArray();
            // Samples the slider before every frame step until the scene leaves LoadingPage or 30
            // s of scene time pass, so the checks below see the whole progress run.
            while (Headless.ActiveScene == "LoadingPage" && Time.timeSinceLevelLoad < 30f)
            {
                slider.Add(Harness.Find<Slider>("ProgressSlider").value);
                Headless.Step();
            }
            Assert.All(shots, s => Assert.True(s.enabled));
            // Pairs each sample with the next: 0.1, 0.3, 0.3, 0.7 passes, while any drop fails.
            Assert.True(slider.Zip(slider.Skip(1), (a, b) => b >= a).All(up => up));
            // At least one sample must land strictly between 0.6 and 0.8, so the bar may not jump
            // over that band in a single frame.
            Assert.Contains(slider, v => v > 0.6f && v < 0.8f);
            // The server thread appends to Log, so reads take its lock.
            lock (h.Server.Log)
            {
                // Contains on a string collection needs an entry equal to the whole text, not a
                // substring.
                Assert.Contains("GET /assets/Android/", h.Server.Log);
                Assert.Contains("GET /assets/Android/scenes", h.Server.Log);
            }
            h.ToMenu();
        }
    }

    [Fact]
    public void AnOutdatedClientOpensTheBadVersionPanelWithTheStoreLink()
    {
        // No scene is loaded yet, so the version can be changed before LoadingPage first runs.
        using (Harness h = new Harness(null))
        {
            h.Server.Version = "0.4.0";
            h.Restart("LoadingPage");
            Assert.True(h.Until(() => Harness.Find("BadVersionPanel") != null, 10f));
            h.Do("click StoreButton", "wait 5");
            Assert.Contains("OpenURL: https://store.example/google/dash_of_tanks", h.Log.ToString());
            Assert.Equal("LoadingPage", Headless.ActiveScene);
        }
    }

    [Fact]
    public void ADownloadErrorShowsTheWifiErrorInTheDeviceLanguageAndReloadsOnTheFastPath()
    {
        // Set before the harness loads the page and restored in finally, since the language is
        // static and would carry into later tests.
        Application.systemLanguage = SystemLanguage.Russian;
        try
        {
            // The server is not started, so the first downloads fail until Start below.
            using (Harness h = new Harness("LoadingPage", false))
            {
                Assert.True(h.Until(() => Harness.Text("ErrorText") != "", 5f));
                Assert.Equal(Localization.GetText("wifi_error"), Harness.Text("ErrorText"));
                // The prefix check shows the Russian entry was picked, which the equality above
                // alone would not prove.
                Assert.StartsWith("Нет", Harness.Text("ErrorText"));
                h.Server.Start();
                h.ToMenu();
                Assert.Contains("[ads] interstitial", h.Log.ToString());
            }
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void FirstLaunchPlayGoesStraightIntoTheTutorialGameAndBackGoesToTheNextScene()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            h.Do("click PlayButton", "wait 1");
            Assert.Equal("Game", Headless.ActiveScene);
            Assert.True(BaseProfile.instance.tutorial);
            h.Do("key escape");
            Assert.Equal("ModeSelect", Headless.ActiveScene);
        }
    }

    [Fact]
    public void LaterPlayOpensModeSelectWhoseBattleGoesThroughTheLoadingScreen()
    {
        using (Harness h = new Harness(null))
        {
            // Stored before the Menu starts, so Play opens ModeSelect instead of the tutorial
            // game.
            PlayerPrefs.SetInt("firstGameLaunch", 0);
            h.Restart("Menu");
            h.ToMenu();
            h.Do("click SettingsButton");
            Assert.NotNull(Harness.Find("SoundPanel"));
            h.Do("click PlayButton", "click BattleButton");
            Assert.Equal("Dummy", Headless.ActiveScene);
            Image[] shots = Enumerable.Range(0, 5).Select(i => Harness.Find<Image>("Shot" + i)).ToArray();
            Assert.True(h.Until(() => shots.Count(s => s.enabled) == 2, 3f));
            // Music stays muted on the Dummy screen and is back at full volume once Game is
            // active.
            Assert.Equal(0f, NTMusic.volume);
            Assert.True(h.Until(() => Headless.ActiveScene == "Game", 5f));
            Assert.Equal(1f, NTMusic.volume);
            Assert.False(BaseProfile.instance.tutorial);
        }
    }
}
