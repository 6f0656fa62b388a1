// Main page tests: login, profile, display and name, garage, trophies, tabs and focus, info popups.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Most tests build the harness with no scene, seed the profile, PlayerPrefs or server first, then
/// Restart into Menu and wait with ToMenu, so the Menu starts on that state.
/// </summary>
public class MainPageTests
{
    /// <summary>
    /// Calls a server method as a second client would, sending the form as a url-encoded body to
    /// url + "api/method/" + method and returning the reply text; UploadString throws a
    /// WebException on an error status.
    /// </summary>
    static string Post(string url, string method, string form)
    {
        using (WebClient w = new WebClient())
        {
            w.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return w.UploadString(url + "api/method/" + method, form);
        }
    }

    /// <summary>
    /// Passed to req_login so the server knows this device before the game logs in.
    /// </summary>
    static string DeviceId { get { return SystemInfo.deviceUniqueIdentifier + "_GOOGLEANDROID"; } }

    [Fact]
    public void NewDeviceGetsItsIdAndTheNextRunLogsInAsTheKnownUser()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            // Kept to check that the second run reuses the same id.
            string uid = BaseProfile.instance.uniqueid;
            Assert.Contains("Login Successful - New User", h.Log.ToString());
            Assert.Equal("user_1", BaseProfile.instance.playerName);

            // Restart saves PlayerPrefs and keeps the file and server, so this run finds the
            // stored id and logs in as an existing user.
            h.Restart("Menu");
            h.ToMenu();
            Assert.Equal(uid, BaseProfile.instance.uniqueid);
            Assert.Contains("Login Successful {exist: true}", h.Log.ToString());
            Assert.Equal(-1, BaseProfile.instance.numberGame);
        }
    }

    [Fact]
    public void KnownDeviceWithoutTheLocalIdTakesTheServersAndCountsAGame()
    {
        using (Harness h = new Harness(null))
        {
            // Registers the device on the server while the local profile still has no id, so the
            // game must take the server's UID.
            string uid = new AMUtils.AMJSONObject(Post(h.Server.Url, "req_login", "DEVICE_ID=" + DeviceId)).GetField("UID").str;
            // Set locally first; the login counts one game, so 2 becomes 3.
            BaseProfile.instance.numberGame = 2;
            h.Restart("Menu");
            h.ToMenu();
            Assert.Equal(uid, BaseProfile.instance.uniqueid);
            Assert.Equal(3, BaseProfile.instance.numberGame);
        }
    }

    [Fact]
    public void CustomLocalNameIsSentToTheServerThatHasAGeneratedOne()
    {
        using (Harness h = new Harness(null))
        {
            // Restart saves PlayerPrefs first, so this name is stored when the Menu starts.
            BaseProfile.instance.playerName = "Tank Boss";
            h.Restart("Menu");
            h.ToMenu();
            // set_name may still be pending when ToMenu returns, hence the wait; == 1 also rules
            // out a repeated send.
            Assert.True(h.Until(() => h.Requests("set_name") == 1));
            Assert.Equal("Tank Boss", BaseProfile.instance.playerName);
            lock (h.Server.Log) Assert.Contains(h.Server.Log, l => l.Contains("set_name") && l.Contains("NAME=Tank Boss"));
        }
    }

    [Fact]
    public void ConnectionErrorPopupShowsAndLoginRetriesUntilTheServerAnswers()
    {
        // The server is not started, so every login fails until Start below.
        using (Harness h = new Harness("Menu", false))
        {
            Assert.True(h.Until(() => Harness.Find("ConnectionErrorPopup") != null, 5f));
            h.Do("wait 7");
            // Seven seconds with at least three Login Error analytics lines shows the login
            // retrying on its own.
            Assert.True(h.Log.ToString().Split('\n').Count(l => l.Contains("[analytics] Login Error")) >= 3);
            h.Server.Start();
            h.ToMenu();
            Assert.Null(Harness.Find("ConnectionErrorPopup"));
        }
    }

    [Fact]
    public void ProfileLoadsResourcesCardsSetupsTablesAndTrophies()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            BaseProfile p = BaseProfile.instance;
            Assert.Equal(new[] { 500, 1200, 60, 450 }, new[] { p.gold, p.metal, p.exp, p.rating });
            Assert.Equal(13, p.playersDeck.allAvailableCards.Count);
            Assert.Equal(2, p.playersDeck.GetCardLevel(1));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 9 }, p.playersDeck.setup[0]);
            Assert.Equal(21, Balance.rows.Count);
            // The shop row for CARD1 costs exactly twice the deck's shop cost for card 1.
            Assert.Equal(2 * p.playersDeck.GetCardShopCost(1), ShopBalance.rows.Single(r => r.type == "CARD1").cost);
            Assert.Equal(5, TrophyBalance.rows.Count);
            Assert.True(GameTimer.instance.IsSynhronized);
            // Index 1 of slotTrophy is already Ready when the Menu loads.
            Assert.Equal(TrophyObject.ProgressStatus.Ready, TrophyManager.instance.slotTrophy[1].status);
        }
    }

    [Fact]
    public void LocalSetupsWinAndAreSentToTheServer()
    {
        using (Harness h = new Harness(null))
        {
            Deck deck = BaseProfile.instance.playersDeck;
            // Setup 0 is the reverse of the one a new device gets in the profile test above, so
            // the order shows which side won.
            deck.setup[0] = new[] { 9, 7, 6, 5, 4, 3, 2, 1 }.ToList();
            deck.setup[1] = new[] { 1, 5, 6, 8, 10, 12, 13, 14 }.ToList();
            deck.setup[2] = new[] { 2, 3, 4, 7, 8, 9, 13, 14 }.ToList();
            deck.SaveSetups();
            h.Restart("Menu");
            h.ToMenu();
            Assert.True(h.Until(() => h.Requests("set_army") == 1));
            // 9 first means the local setup was kept, not replaced by the server's, which starts
            // with 1.
            Assert.Equal(9, BaseProfile.instance.playersDeck.setup[0][0]);
            // get_army is read back directly to confirm the server now stores the local order.
            string army = Post(h.Server.Url, "get_army", "UID=" + BaseProfile.instance.uniqueid);
            Assert.Equal(9, (int)new AMUtils.AMJSONObject(army).GetField("items")[0][0].n);
        }
    }

    /// <summary>
    /// Points the game's serverURL at a FakeServer that logs in a new user u7 and answers
    /// get_resources with the given text; other methods answer 404. The next Harness constructor
    /// sets serverURL back.
    /// </summary>
    static FakeServer ProfileServer(string resources)
    {
        FakeServer fake = new FakeServer();
        fake.Replies["req_login"] = "{\"UID\": \"u7\", \"EXIST\": false, \"NAME\": \"user_7\"}";
        fake.Replies["get_resources"] = resources;
        LoginManager.serverURL = fake.Url;
        return fake;
    }

    /// <summary>
    /// null leaves get_army unanswered (404); the other case answers JSON with current but no
    /// items. Both must end in generated setups.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{\"current\": 1}")]
    public void WithoutServerSetupsAndTablesTheSetupsAreGeneratedAndTheTablesComeWithTheGame(string army)
    {
        using (Harness h = new Harness(null))
        {
            string cards = File.ReadAllText(Path.Combine(Headless.ResourcesPath, "cards.json"));
            // Builds a profile with gold 5, metal 6, no exp or rating, cards CARD1 to CARD9 at
            // count 1 and level 1, the item list from the game's own cards.json and an empty
            // trophy list, with no balance field.
            string profile = "{\"profile\": [{\"TYPE\": \"GOLD\", \"COUNT\": 5}, {\"TYPE\": \"METALL\", \"COUNT\": 6}, {\"TYPE\": \"XP\", \"COUNT\": 0}, {\"TYPE\": \"RATING\", \"COUNT\": 0}"
                + string.Concat(Enumerable.Range(1, 9).Select(i => ", {\"TYPE\": \"CARD" + i + "\", \"COUNT\": 1, \"LEVEL\": 1}"))
                + "], \"items\": " + new AMUtils.AMJSONObject(cards).GetField("items") + ", \"trophy\": {\"server_time\": \"1700000000000\", \"items\": []}}";
            using (FakeServer fake = ProfileServer(profile))
            {
                // Set before Restart, so the very first get_army request sees it.
                if (army != null) fake.Replies["get_army"] = army;
                h.Restart("Menu");
                h.ToMenu();
                Deck deck = BaseProfile.instance.playersDeck;
                // Only cards 1 to 9 exist, so each setup must be 8 different ids from that range.
                Assert.All(deck.setup, s => Assert.Equal(8, s.Distinct().Count(id => id >= 1 && id <= 9)));
                // The generated setup is saved comma-joined, e.g. 1,2,3,4,5,6,7,9, under setup0.
                Assert.Equal(string.Join(",", deck.setup[0]), PlayerPrefs.GetString("setup0"));
                // The 21 balance, 3 shop and 5 trophy rows come from the game's own tables, as the
                // log line below confirms.
                Assert.Equal(21, Balance.rows.Count);
                Assert.Equal(3, ShopBalance.rows.Count);
                Assert.Equal(5, TrophyBalance.rows.Count);
                Assert.Contains("no balance field) - use local", h.Log.ToString());
            }
        }
    }

    [Fact]
    public void BadProfileReplyOpensTheUnknownErrorAndRetries()
    {
        // The FakeServer is made after the harness, so its serverURL replaces the harness server
        // for the Restart below.
        using (Harness h = new Harness(null))
        using (FakeServer fake = ProfileServer("<html>oops</html>"))
        {
            h.Restart("Menu");
            Assert.True(h.Until(() => Harness.Find("UnknownErrorPopup") != null, 5f));
            // Seven more seconds must bring at least three get_resources attempts while the
            // loading overlay stays up.
            h.Do("wait 7");
            Assert.True(fake.Count("get_resources") >= 3);
            Assert.NotNull(Harness.Find("LoadingOverlay"));
        }
    }

    [Fact]
    public void LabelsFollowTheProfileAndTypedNamesAreSavedAndSent()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            // With exp 60 the labels show level 2 and 40/50.
            Assert.Equal(new[] { "500", "1200", "2", "40/50", "450" },
                new[] { "GoldLabel", "MetalLabel", "LevelLabel", "ExpLabel", "RatingLabel" }.Select(Harness.Text));
            // The bar matches the label: 40 / 50 = 0.8, compared to 3 decimals.
            Assert.Equal(0.8f, Harness.Find<Slider>("ExpSlider").value, 3);
            Assert.Equal("pad2", Harness.Find<Image>("RatingPad").sprite.name);
            // Labels follow the profile at once, without a frame step: exp 75 shows level 3 with
            // 5/100.
            BaseProfile.instance.exp = 75;
            Assert.Equal("3", Harness.Text("LevelLabel"));
            Assert.Equal("5/100", Harness.Text("ExpLabel"));

            h.Do("type PlayerName Tank Boss");
            Assert.True(h.Until(() => h.Requests("set_name") == 1));
            Assert.Equal("Tank Boss", PlayerPrefs.GetString("playerName"));
            // An empty typed name keeps the last one and sends no second set_name.
            h.Do("type PlayerName");
            Assert.Equal("Tank Boss", Harness.Find<InputField>("PlayerName").text);
            Assert.Equal(1, h.Requests("set_name"));
        }
    }

    /// <summary>
    /// Card ids under the named grid, in hierarchy order.
    /// </summary>
    static int[] CardIds(string grid)
    {
        return Harness.Find(grid).GetComponentsInChildren<CardInCollectionScript>().Select(c => c.id).ToArray();
    }

    [Fact]
    public void GarageShowsSetupsCollectionAndLockedCardsAndSwipingChangesTheSetup()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            // Badge 5 after a second, and opening the garage removes it.
            h.Do("wait 1");
            Assert.Equal("5", Harness.Text("BadgeCount"));
            h.Do("click GarageToggle", "wait 0.6");
            Assert.Null(Harness.Find("BadgeCount"));
            Deck deck = BaseProfile.instance.playersDeck;
            Assert.Equal(deck.setup[0], CardIds("Deck0"));
            Assert.Equal("4", Harness.Text("AvgCost"));
            // Order is ignored: the collection must hold every available card that is not in setup
            // 0.
            Assert.Equal(deck.allAvailableCards.Select(c => c.id).Except(deck.setup[0]).OrderBy(i => i), CardIds("Collection").OrderBy(i => i));
            Assert.Equal(5, CardIds("LockedCards").Length);

            // A 5-unit drag to the left moves to the next setup, index 1, whose average cost is
            // 3.8.
            h.Do("drag DeckPages -5 0");
            Assert.Equal(1, BaseProfile.instance.currentSet);
            Assert.Equal("3.8", Harness.Text("AvgCost"));
            // Show returns only what this call prints, as it slices the log from its length before
            // the call.
            Assert.Contains("swipe", h.Show());

            // A locked card prints a "wrong" line, while a collection card opens CardInfoPopup.
            h.Do("click LockedCards/Card(Clone)/CardButton");
            Assert.Contains("wrong", h.Show());
            h.Do("click Collection/Card(Clone)/CardButton");
            Assert.NotNull(Harness.Find("CardInfoPopup"));
            Assert.True(h.Until(() => h.Requests("set_army") == 1));
            // CURRENT is currentSet plus one: setup index 1 is sent as 2.
            lock (h.Server.Log) Assert.Contains(h.Server.Log, l => l.Contains("set_army") && l.Contains("CURRENT=2"));

            // Shown again while it still fades out, the badge stays.
            GaragePanelController.instance.notifySpot.Appear(2);
            GaragePanelController.instance.DismissNotifySpot();
            GaragePanelController.instance.notifySpot.Appear(3);
            h.Do("wait 0.6");
            Assert.Equal("3", Harness.Text("BadgeCount"));
        }
    }

    [Fact]
    public void OnAFreshDeviceTheGarageOpensOnTheServersCurrentSetup()
    {
        using (Harness h = new Harness(null))
        {
            string uid = new AMUtils.AMJSONObject(Post(h.Server.Url, "req_login", "DEVICE_ID=" + DeviceId)).GetField("UID").str;
            // Stores three setups with CURRENT=3 before the game runs; the ITEMS JSON is
            // url-encoded for the form body.
            Post(h.Server.Url, "set_army", "UID=" + uid + "&CURRENT=3&ITEMS=" + WebUtility.UrlEncode("[[1,2,3,4,5,6,7,9],[1,5,6,8,10,12,13,14],[2,3,4,7,8,9,13,14]]"));
            h.Restart("Menu");
            h.ToMenu();
            h.Do("click GarageToggle");
            // CURRENT=3 opens page index 2; a drag to the right then goes back to set 1.
            Assert.Equal(2, Harness.Find<ScrollSnap>("DeckPages").CurrentIndex);
            h.Do("drag DeckPages 5 0");
            Assert.Equal(1, BaseProfile.instance.currentSet);
        }
    }

    [Fact]
    public void TrophiesTickStartOneAtATimeAndOpenIntoLoot()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            h.Do("click TrophiesToggle");
            Assert.Equal("Start", Harness.Text("Slot2/Timer"));
            // Starting Slot2 runs the chest held in slotTrophy[0].
            h.Do("click Slot2Button", "click ConfirmStart", "wait 1");
            Assert.Equal(TrophyObject.ProgressStatus.InProgress, TrophyManager.instance.slotTrophy[0].status);
            string before = Harness.Text("Slot2/Timer");
            h.Do("wait 2");
            Assert.NotEqual(before, Harness.Text("Slot2/Timer"));
            // While one chest runs canStartProgress is false, so Slot4 opens no start dialog.
            Assert.False(TrophyObject.canStartProgress);
            h.Do("click Slot4Button");
            Assert.Null(Harness.Find("StartTrophyDialog"));

            // Total card count before opening; the Slot3 chest adds 40 gold (500 to 540), 90 metal
            // (1200 to 1290) and 6 cards.
            int cards = BaseProfile.instance.playersDeck.allAvailableCards.Sum(c => c.count);
            h.Do("click Slot3Button", "wait 1");
            Assert.Equal(540, BaseProfile.instance.gold);
            Assert.Equal(1290, BaseProfile.instance.metal);
            Assert.Equal(cards + 6, BaseProfile.instance.playersDeck.allAvailableCards.Sum(c => c.count));
            // The second Text under Loot shows the gold as +40.
            Assert.Equal("+40", Harness.Find("Loot").GetComponentsInChildren<Text>()[1].text);

            // Closing the loot refreshes the garage and its badge; a second chest lists its own rows only.
            h.Do("click CloseOpenTrophyPopup", "wait 1");
            GaragePanelController garage = GaragePanelController.instance;
            // Every card with a count shows its current deck count before the slash.
            Assert.All(garage.GetComponentsInChildren<CardInCollectionScript>(true).Where(c => c.countText.text != ""),
                c => Assert.StartsWith(BaseProfile.instance.playersDeck.GetCardCount(c.id) + "/", c.countText.text));
            Assert.Equal(5, garage.lockedCardsGrid.GetComponentsInChildren<CardInCollectionScript>(true).Count(c => c.gameObject.activeSelf));
            // The badge equals the number of upgradable cards in the collection grid.
            Assert.Equal(garage.collectionGrid.GetComponentsInChildren<CardInCollectionScript>(true).Count(c => c.isUpgradable).ToString(), Harness.Text("BadgeCount"));
            h.Do("click Slot5Button", "wait 1");
            // Sums every Loot text as an integer, 30 + 15 + 3 = 48; int.Parse accepts a leading
            // sign, as in +40.
            Assert.Equal(30 + 15 + 3, Harness.Find("Loot").GetComponentsInChildren<Text>().Sum(t => int.Parse(t.text)));

            // Twenty more seconds finish the running chest.
            h.Do("wait 20");
            Assert.Equal(TrophyObject.ProgressStatus.Ready, TrophyManager.instance.slotTrophy[0].status);
            // 3725 s is 1 h 2 min 5 s; the seconds are dropped.
            Assert.Equal("1h. 2m.", TrophyManager.TimeToString(3725));
        }
    }

    [Fact]
    public void LootRowsAreReusedShownAgainAndShowTheirImageWhenTheSpriteIsFound()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            OpenTrophyPopup popup = TrophyManager.instance.openTrophyPopup;
            // Three opens with 2, 1 and 2 rows; GetComponentsInChildren skips inactive objects, so
            // only rows still shown after the last open are counted.
            popup.OpenTrophyPanel(new Dictionary<string, int> { { "metal", 1 }, { "2", 2 } });
            popup.ClosePanel();
            popup.OpenTrophyPanel(new Dictionary<string, int> { { "3", 3 } });
            popup.ClosePanel();
            popup.OpenTrophyPanel(new Dictionary<string, int> { { "4", 4 }, { "5", 5 } });
            LootInTrophy[] rows = popup.lootGrid.GetComponentsInChildren<LootInTrophy>();
            Assert.Equal(new[] { "+4", "+5" }, rows.Select(r => r.lootCount.text));
            // Keys 4 and 5 must find a sprite, so both images are on.
            Assert.All(rows, r => Assert.True(r.lootImage.enabled));
        }
    }

    [Fact]
    public void ARefreshedTimerExpiresLikeAnAddedOne()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            TrophyManager manager = TrophyManager.instance;
            // The end time is in milliseconds: localTime plus 2 s, times 1000, e.g. 1700000000
            // gives 1700000002000.
            string end = ((manager.localTime + 2) * 1000).ToString();
            manager.slotTrophy[0].InitObject(2, "wood", "InProgress", string.Empty, end, "3", -1, -1);
            // Refreshing twice with the same end must still let the slot turn Ready after 3 s.
            manager.RefreshTimer("2", end);
            manager.RefreshTimer("2", end);
            h.Do("wait 3");
            Assert.Equal(TrophyObject.ProgressStatus.Ready, manager.slotTrophy[0].status);
        }
    }

    [Fact]
    public void TabsShowOnePanelAndTheMainToggleClosesIt()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            h.Do("click GarageToggle");
            Assert.NotNull(Harness.Find("GaragePanel"));
            h.Do("click ShopToggle");
            Assert.NotNull(Harness.Find("ShopPanel"));
            Assert.Null(Harness.Find("GaragePanel"));
            Assert.Contains("[analytics] inapp shop button click", h.Log.ToString());
            h.Do("click MainToggle");
            Assert.Null(Harness.Find("ShopPanel"));
        }
    }

    [Fact]
    public void LongAbsenceReloadsTheSceneAShortOneMovesTheTrophyClock()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            TrophyManager manager = TrophyManager.instance;
            long before = manager.localTime;
            h.Do("focus off", "wait 30", "focus on");
            // Thirty seconds out of focus move localTime by about 30; the range allows a second of
            // frame slack.
            Assert.InRange(manager.localTime - before, 29, 31);
            h.Do("focus off", "wait 130", "focus on");
            // 130 s reloads the scene; Unity's == reports the destroyed manager as null.
            Assert.True(manager == null);
            h.ToMenu();
        }
    }

    [Fact]
    public void AfterALostBattleTheUpgradePopupOpensOnce()
    {
        using (Harness h = new Harness(null))
        {
            // Flagged before the Menu starts; the popup shows on this run and not on the next.
            BaseProfile.instance.loseGame = true;
            h.Restart("Menu");
            h.ToMenu();
            Assert.NotNull(Harness.Find("UpgradeLoserPopup"));
            // Exactly one of the two targets is offered.
            Assert.Single(new[] { "ToGarage", "ToShop" }, n => Harness.Find(n) != null);
            h.Restart("Menu");
            h.ToMenu();
            Assert.Null(Harness.Find("UpgradeLoserPopup"));
        }
    }

    [Fact]
    public void TheJournalAndNotificationsPopupsOpenFromTheirButtonsAndClose()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            h.Do("click JournalButton");
            Assert.NotNull(Harness.Find("JournalPopup"));
            h.Do("click CloseJournalPopup", "click SettingsButton", "click NotificationsButton");
            Assert.Null(Harness.Find("JournalPopup"));
            Assert.NotNull(Harness.Find("NotificationsPopup"));
            h.Do("click CloseNotificationsPopup");
            Assert.Null(Harness.Find("NotificationsPopup"));
        }
    }
}
