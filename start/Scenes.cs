// The start's scene builders: each creates the objects and components a scene holds, sets their inspector fields and
// wires their buttons, as the engine does when it loads the scene.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Scenes : Build
{
    /// <summary>
    /// LoadingPage is first; Menu comes in the asset bundle; ModeSelect, Game and Dummy are build scenes.
    /// </summary>
    public static void Register()
    {
        Headless.RegisterScene("LoadingPage", LoadingPageScene);
        Headless.RegisterScene("Menu", MenuScene, true);
        Headless.RegisterScene("ModeSelect", ModeSelectScene);
        Headless.RegisterScene("Game", GameScene.Scene);
        Headless.RegisterScene("Dummy", DummyScene);
        Headless.RegisterScene("Examples", ExamplesScene);
    }

    static Image[] Shots(Component parent)
    {
        return Enumerable.Range(0, 5).Select(i => Add<Image>("Shot" + i, parent)).ToArray();
    }

    static void LoadingPageScene()
    {
        Camera();
        Canvas canvas = Add<Canvas>("Canvas", null);
        LoadingPageScript page = Add<LoadingPageScript>("LoadingPage", null);
        page.sceneAssetBundle = "scenes";
        page.sceneName = "Menu";
        page.progressUpdateSlider = Slider("ProgressSlider", canvas);
        page.errorText = Label("ErrorText", canvas);
        page.badVersionPanel = Popup<PopupPanel>("BadVersionPanel", canvas);
        Label("BadVersionText", page.badVersionPanel, "A new version of the game is out. Please update it.");
        page.storeButton = Button("StoreButton", page.badVersionPanel);
        page.shots = Shots(canvas);
    }

    static void ModeSelectScene()
    {
        Camera();
        Canvas canvas = Add<Canvas>("Canvas", null);
        ModeSelect mode = Add<ModeSelect>("ModeSelect", null);
        mode.nextScene = NTScene.Game;
        Button("BattleButton", canvas, () => mode.LoadScene(NTScene.Game.ToString()));
    }

    static void DummyScene()
    {
        Camera();
        Canvas canvas = Add<Canvas>("Canvas", null);
        Dummy dummy = Add<Dummy>("Dummy", null);
        Slider slider = Slider("LoadingSlider", canvas);
        dummy.onProgressUpdate = new TemplateExtensions.UnityFloatEvent();
        dummy.onProgressUpdate.AddListener(v => slider.value = v);
        dummy.shots = Shots(canvas);
    }

    static void MenuScene()
    {
        Camera();
        Canvas canvas = Add<Canvas>("Canvas", null);
        Add<LoginManager>("LoginManager", null);
        Add<ProfileManager>("ProfileManager", null);

        Menu menu = Add<Menu>("Menu", null);
        menu.nextScene = NTScene.ModeSelect;
        menu.playButton = Button("PlayButton", canvas);
        menu.settingsButton = Button("SettingsButton", canvas);
        menu.soundPanel = Popup<PopupPanel>("SoundPanel", canvas, true);

        InterfaceManager ui = Add<InterfaceManager>("InterfaceManager", null);
        GameObject top = Obj("Top", canvas);
        ui.goldLabel = Label("GoldLabel", top.transform);
        ui.metalLabel = Label("MetalLabel", top.transform);
        ui.levelLabel = Label("LevelLabel", top.transform);
        ui.expLabel = Label("ExpLabel", top.transform);
        ui.expSlider = Slider("ExpSlider", top.transform);
        ui.ratingLabel = Label("RatingLabel", top.transform);
        ui.ratingPad = Add<Image>("RatingPad", top.transform);
        ui.padsForRating = Enumerable.Range(0, 5).Select(i => Blank("pad" + i)).ToArray();
        ui.playerName = Add<InputField>("PlayerName", top.transform);

        // Tabs and their panels.
        NavigationButtonsLogic nav = Add<NavigationButtonsLogic>("Navigation", null);
        GameObject tabs = Obj("Tabs", canvas);
        nav.mainScreenToggle = Toggle("MainToggle", tabs.transform);
        nav.garageToggle = Toggle("GarageToggle", tabs.transform);
        Toggle trophiesToggle = Toggle("TrophiesToggle", tabs.transform);
        nav.shopToggle = Toggle("ShopToggle", tabs.transform);
        nav.toggles = new List<Toggle> { nav.garageToggle, trophiesToggle, nav.shopToggle };

        PopupPanel garage = Garage(canvas, nav.garageToggle);
        PopupPanel trophies = Trophies(canvas, garage.GetComponentInParent<GaragePanelController>());
        UnityIAPShop shop = Shop(canvas);
        nav.panels = new List<PopupPanel> { garage, trophies, shop.shopPopup.panel };

        // Info popups and the loading overlay.
        InfoPopupController info = Add<InfoPopupController>("InfoPopupController", null);
        info.connectionErrorPopup = Popup<PopupPanel>("ConnectionErrorPopup", canvas);
        Label("ConnectionErrorText", info.connectionErrorPopup, "No connection to the server. Retrying...");
        info.unknownErrorPopup = Popup<PopupPanel>("UnknownErrorPopup", canvas);
        Label("UnknownErrorText", info.unknownErrorPopup, "Something went wrong. Retrying...");
        info.upgradeLoserPopup = Popup<PopupPanel>("UpgradeLoserPopup", canvas, true);
        Label("UpgradeLoserText", info.upgradeLoserPopup, "Upgrade your army to win!");
        PopupPanel loser = info.upgradeLoserPopup;
        info.buttonUpgradeLoserPopup = new[] {
            Button("ToGarage", loser, () => { loser.ClosePanel(); nav.garageToggle.isOn = true; }).gameObject,
            Button("ToShop", loser, () => { loser.ClosePanel(); nav.shopToggle.isOn = true; }).gameObject };
        info.purchaseProgressPopup = shop.purchaseProgress;
        info.journalPopup = Popup<PopupPanel>("JournalPopup", canvas, true);
        Label("JournalText", info.journalPopup, "Your battles and the game's news are written here.");
        Button("JournalButton", canvas, () => info.ShowJournalPopup());
        info.tutorialPopup = Popup<PopupPanel>("TutorialPopup", canvas, true);
        Label("TutorialPopupText", info.tutorialPopup, "Learn to play in a short battle against a bot.");
        Button("PlayTutorialButton", info.tutorialPopup, ui.StartTutorialGame);
        Button("TutorialButton", canvas, () => info.ShowTutorialPopup());
        info.setNotificationsPopup = Popup<PopupPanel>("NotificationsPopup", canvas, true);
        Label("NotificationsText", info.setNotificationsPopup, "Turn on notifications to hear when a trophy is ready.");
        Button("NotificationsButton", menu.soundPanel, () => info.ShowNotificationsPopup());

        LoadingAtMainScript loading = Add<LoadingAtMainScript>("LoadingOverlay", canvas);
        loading.progressUpdateSlider = Slider("LoadingSlider", loading);
        loading.panelsToPreload = new[] { garage, trophies, shop.shopPopup.panel };
        info.mainPageLoader = loading;
    }

    static CardInCollectionScript CardView(string name, Component parent)
    {
        CardInCollectionScript card = Add<CardInCollectionScript>(name, parent);
        card.button = Button("CardButton", card);
        card.cardImage = card.button.image;
        card.levelText = Label("Level", card);
        card.countText = Label("Count", card);
        card.lockedMark = Label("Locked", card, "locked").gameObject;
        card.lockedMark.SetActive(false);
        return card;
    }

    static PopupPanel Garage(Canvas canvas, Toggle garageToggle)
    {
        // The controller stays active so it hears the profile load; its panel opens with the tab.
        GaragePanelController garage = Add<GaragePanelController>("Garage", canvas);
        PopupPanel panel = Popup<PopupPanel>("GaragePanel", garage);
        ScrollRect scroll = Add<ScrollRect>("GarageScroll", panel);
        RectTransform body = (RectTransform)Obj("ScrollBody", scroll).transform;
        scroll.content = body;
        garage.scrollBodyTransform = body;
        DynamicContentSizeFitter fitter = body.gameObject.AddComponent<DynamicContentSizeFitter>();
        fitter.fitVertical = true;
        fitter.addSpaceVertical = 40f;
        panel.onPanelOpened.AddListener(garage.DismissNotifySpot);
        panel.onPanelOpened.AddListener(garage.ScrollToTheTop);

        ScrollSnap snap = Add<ScrollSnap>("DeckPages", body);
        snap.content = (RectTransform)Obj("Pages", snap).transform;
        ((RectTransform)snap.transform).sizeDelta = new Vector2(1000f, 500f);
        garage.deckGrids = Enumerable.Range(0, 3).Select(i => (Transform)Add<LayoutElement>("Deck" + i, snap.content).transform).ToArray();
        garage.scrollSnap = snap;
        garage.avgCostText = Label("AvgCost", panel);
        garage.collectionGrid = Obj("Collection", body).transform;
        ((RectTransform)garage.collectionGrid).sizeDelta = new Vector2(1000f, 900f);
        garage.lockedCardsGrid = Obj("LockedCards", body).transform;
        ((RectTransform)garage.lockedCardsGrid).sizeDelta = new Vector2(1000f, 600f);

        ScrollRectUpButton up = Add<ScrollRectUpButton>("UpButton", panel);
        up.gameObject.AddComponent<Image>();
        up.scrollRect = scroll;
        up.visibleDelta = 300f;

        CardInCollectionScript template = CardView("Card", null);
        Headless.MakePrefab(template.gameObject);
        garage.cardTemplate = template;

        CardInfoPopupPanel cardInfo = Popup<CardInfoPopupPanel>("CardInfoPopup", canvas, true);
        cardInfo.cardImage = Add<Image>("Picture", cardInfo);
        cardInfo.nameText = Label("Name", cardInfo);
        cardInfo.statsText = Label("Stats", cardInfo);
        garage.cardInfoPopup = cardInfo;

        NotifySpotScript badge = Add<NotifySpotScript>("Badge", garageToggle, false);
        badge.thisCanvasGroup = badge.gameObject.AddComponent<CanvasGroup>();
        badge.text = Label("BadgeCount", badge);
        garage.notifySpot = badge;
        return panel;
    }

    static TrophyObject Trophy(string name, Component parent)
    {
        TrophyObject trophy = Add<TrophyObject>(name, parent);
        trophy.button = Button(name + "Button", trophy);
        trophy.titleText = Label("Title", trophy);
        trophy.timerText = Label("Timer", trophy);
        return trophy;
    }

    static PopupPanel Trophies(Canvas canvas, GaragePanelController garage)
    {
        TrophyManager manager = Add<TrophyManager>("TrophyManager", null);
        PopupPanel panel = Popup<PopupPanel>("TrophiesPanel", canvas);
        manager.freeTrophy = Trophy("FreeTrophy", panel);
        manager.winTrophy = Trophy("WinTrophy", panel);
        manager.slotTrophy = Enumerable.Range(2, 4).Select(i => Trophy("Slot" + i, panel)).ToArray();

        StartTrophyDialogPopup dialog = Popup<StartTrophyDialogPopup>("StartTrophyDialog", canvas, true);
        dialog.messageText = Label("Message", dialog);
        dialog.confirmButton = Button("ConfirmStart", dialog);
        manager.startTrophyDialogPopup = dialog;

        OpenTrophyPopup open = Popup<OpenTrophyPopup>("OpenTrophyPopup", canvas, true);
        open.onClosePanel.AddListener(garage.RefreshAndSetNotifySpot);
        open.lootGrid = Obj("Loot", open).transform;
        LootInTrophy row = Add<LootInTrophy>("LootRow", null);
        row.lootImage = Add<Image>("LootImage", row);
        row.lootCount = Label("LootCount", row);
        Headless.MakePrefab(row.gameObject);
        open.lootSpacer = row;
        manager.openTrophyPopup = open;
        return panel;
    }

    static UnityIAPShop Shop(Canvas canvas)
    {
        UnityIAPShop shop = Add<UnityIAPShop>("Shop", canvas);
        shop.purchaseProgress = Popup<PopupPanel>("PurchaseProgress", canvas);
        Label("PurchaseProgressText", shop.purchaseProgress, "Purchase in progress...");
        shop.purchaseFailedPopup = Popup<PopupPanel>("PurchaseFailedPopup", canvas, true);
        Label("PurchaseFailedText", shop.purchaseFailedPopup, "The purchase failed.");
        shop.onProductPurchased = new UnityIAPShop.UnityPurchaseEvent();

        PopupPanel panel = Popup<PopupPanel>("ShopPanel", shop);
        UnityIAPShopPopup popup = panel.gameObject.AddComponent<UnityIAPShopPopup>();
        popup.consumableButtons = UnityIAPShop.idConsumable.Select(id => ShopButton("Buy" + id.TrimStart('+'), panel)).ToArray();
        popup.nonconsumableButtons = new[] { ShopButton("BuyNoAds", panel) };
        popup.subscriptionButtons = new IAButton[0];
        Button("RestoreButton", panel, shop.RestorePurchases);
        shop.shopPopup = popup;
        return shop;
    }

    static IAButton ShopButton(string name, Component panel)
    {
        IAButton b = Add<IAButton>(name, Obj(name + "Holder", panel).transform);
        b.button = Button(name + "Button", b);
        b.price = Label("Price", b);
        b.description = Label("Description", b);
        return b;
    }

    /// <summary>
    /// A plain scene for the notification bar's and the ScrollSnap's examples (the game itself never shows them).
    /// </summary>
    static void ExamplesScene()
    {
        Camera();
        Add<GUITexture>("TestBackground", null);
        Add<ExampleScript>("ExampleScript", null);

        Canvas canvas = Add<Canvas>("Canvas", null);
        ScrollSnap snap = Add<ScrollSnap>("ExamplePages", canvas);
        snap.content = (RectTransform)Obj("Pages", snap).transform;
        LayoutElement page = Add<LayoutElement>("NewPage", null);
        Headless.MakePrefab(page.gameObject);
        snap.PushLayoutElement(Object.Instantiate(page));
        Set(Button("AddPage", canvas).gameObject.AddComponent<AddElement>(), "layoutElementPrefab", page);
        Set(Button("RemovePage", canvas).gameObject.AddComponent<RemoveElement>(), "layoutElementPrefab", page);
    }
}
