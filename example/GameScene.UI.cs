/*
 * Builds the scene's whole menu interface in code. BuildUI creates the UIManager with its
 * EventSystem, canvases, overlays and glyph table, then calls one builder per menu and stores the
 * results in uiManager.menus. Each builder makes its menu through Menu and fills the menu's
 * Wrapper with labels, buttons and sliders from the shared helpers at the end. It wires clicks and
 * value changes to the menu or to SettingsManager, and links the selectables with Column, Row or
 * Nav. The options and match-settings pages collect "show" closures, so their sliders can be
 * refreshed from the current settings before the page is opened. BuildUI has to run first, because
 * the builders read uiManager and uiPrefabs.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The scene's UI: the UIManager with every menu, the EventSystem, the canvases, the lobby slots and
/// the small prefabs the menus instantiate. Buttons are wired to the menus' UIResponse_… methods
/// through onClick, and navigation between them is explicit, as a designer sets it.
/// </summary>
public static partial class GameScene
{
    /// <summary>
    /// Looks up the SettingsManager singleton on every read. The slider and button callbacks below
    /// use it only when they fire, so they reach whatever instance exists at that moment, not one
    /// captured while the UI was being built.
    /// </summary>
    static SettingsManager Settings
    {
        get { return Singleton<SettingsManager>.Instance; }
    }

    /// <summary>
    /// Set by BuildUI before any menu builder runs. The pause menu binds its Resume and Quit
    /// buttons to this instance's methods when the delegates are created, so it has to be assigned
    /// by then.
    /// </summary>
    static UIManager uiManager;
    /// <summary>
    /// Parent for the objects that menus instantiate at run time: score points, awards, dots and
    /// player icons. BuildUI sets it ahead of the builders that place prefabs under it.
    /// </summary>
    static Transform uiPrefabs;

    /// <summary>
    /// Order matters here. uiManager and uiPrefabs are assigned first because later builders read
    /// them. The options menu is built before the menu list so that its showValues callback and the
    /// openOptions action exist when the main and pause menus are built.
    /// </summary>
    static void BuildUI()
    {
        // The UIManager sits on the UI root itself, so GetComponent on the returned object finds
        // it straight away.
        var ui = Obj("UI", Root.transform, typeof(UIManager));
        uiManager = ui.GetComponent<UIManager>();
        uiPrefabs = Obj("UI Prefabs", Prefabs.transform).transform;

        // The EventSystem, its StandaloneInputModule and the player swapper share one object, so
        // one GetComponent call per field finds each of them.
        var eventSystemObject = Obj("EventSystem", ui.transform, typeof(EventSystem), typeof(StandaloneInputModule), typeof(UIEventSystemPlayerSwapper));
        uiManager.eventSystem = eventSystemObject.GetComponent<EventSystem>();
        uiManager.eventSystemPlayerSwapper = eventSystemObject.GetComponent<UIEventSystemPlayerSwapper>();

        // The glyph table is created before any menu, and so before any button prompt, is built.
        BuildControllerGlyphs(ui.transform);

        uiManager.mainMenuBGCamera = Child<Camera>(ui.transform, "Main Menu BG Camera");
        // The UI camera is looked up by a path under Root. Transform.Find returns null when that
        // path does not exist, which would leave cameraShakeTarget null.
        Transform uiCamera = Root.transform.Find("Main Camera/UI Camera");
        uiManager.cameraShakeTarget = uiCamera;

        var menuCanvas = UIObj("Menu Canvas", ui.transform, typeof(Canvas));
        Transform menus = UIObj("Menus", menuCanvas.transform).transform;
        // The zoom target is the same transform that every menu below is parented to.
        uiManager.zoomTarget = menus;
        var playersPanel = UIObj("Players Panel", menuCanvas.transform);
        // The players panel starts hidden. BuildLobby later fills it with one slot per lobby
        // player.
        playersPanel.SetActive(false);
        uiManager.buttonSubmitPFX = Child<ParticleSystem>(menuCanvas.transform, "Button Submit PFX");

        // The loading overlay has an Image and a "Loading..." label, is handed to uiManager, and
        // starts inactive.
        var loading = UIObj("Loading Overlay", menuCanvas.transform, typeof(Image), typeof(UILoadingOverlay));
        Label(loading.transform, "Text", "Loading...");
        uiManager.uiLoadingOverlay = loading.GetComponent<UILoadingOverlay>();
        loading.SetActive(false);

        // The gameplay HUD (GameScene.Gameplay) goes on the gameplay canvas.
        uiManager.gameplayCanvas = UIObj("Gameplay Canvas", ui.transform, typeof(Canvas)).GetComponent<Canvas>();
        // The screen transition canvas is separate from the menu canvas and the gameplay canvas.
        // It also hosts the seek timer, whose text starts empty.
        var transitionCanvas = UIObj("Screen Transition Canvas", ui.transform, typeof(Canvas));
        uiManager.screenTransitionCanvas = transitionCanvas.GetComponent<Canvas>();
        var seekTimer = UIObj("Seek Timer", transitionCanvas.transform);
        uiManager.seekTimer = seekTimer;
        uiManager.seekTimerText = Label(seekTimer.transform, "Seek Timer Text", "");

        // showOptionValues comes back through the out parameter. It reads the current options into
        // the sliders, so every path that opens the options screen calls it first.
        var optionsMenu = BuildOptionsMenu(menus, out Action showOptionValues);
        // The pause menu's Options button goes through this action. It refreshes the values first,
        // then pushes the options menu on top of the pause menu.
        UnityAction openOptions = () =>
        {
            showOptionValues();
            uiManager.PushMenu(optionsMenu, true);
        };

        // Each builder returns its finished menu, so the list holds thirteen menus, and the
        // options menu built above is added by reference.
        var list = new List<UIMenuBase>
        {
            BuildSplash(menus),
            BuildMainMenu(menus, showOptionValues),
            optionsMenu,
            BuildCredits(menus),
            BuildLobby(menus, playersPanel),
            BuildMatchSettings(menus),
            BuildPauseMenu(menus, openOptions),
            BuildRoundTitles(menus),
            BuildRoundEnd(menus),
            BuildMatchEnd(menus),
            BuildInstructions(menus),
            BuildUnlocked(menus),
            BuildAlert(menus),
        };
        // The list is copied into the manager's array once, after every builder has run.
        // EmptyArrays on the UI root then runs as the very last step.
        uiManager.menus = list.ToArray();
        EmptyArrays(ui);
    }

    #region Menus

    static UIMenuSplash BuildSplash(Transform menus)
    {
        // The splash menu's prompt object is both its "press any button" text and its initial
        // selection, so opening the splash menu selects that object.
        var splash = Menu<UIMenuSplash>(menus, "Splash", UIMenuBase.MenuType.Splash, out RectTransform wrapper);
        splash.logo = Rect(UIObj("Logo", wrapper, typeof(Image)));
        var prompt = UIObj("Button Prompt", wrapper, typeof(CanvasGroup));
        Label(prompt.transform, "Text", "Press any button");
        splash.buttonPrompt = Rect(prompt);
        splash.initialSelection = prompt;
        return splash;
    }

    static UIMenuMain BuildMainMenu(Transform menus, Action showOptionValues)
    {
        // The main menu: a demo title, the logo with its per-language art, five buttons and two
        // DLC announcements.
        var main = Menu<UIMenuMain>(menus, "Main", UIMenuBase.MenuType.Main, out RectTransform wrapper);
        main.demoTitle = UIObj("Demo Title", wrapper, typeof(Image));

        // The logo art has a Japanese version: the logo's GameObjectLocalization shows one of the
        // two, and UIMenuMain shows the DLC titles inside both.
        var logo = UIObj("Logo", wrapper, typeof(GameObjectLocalization)).GetComponent<GameObjectLocalization>();
        var logoArt = UIObj("Logo Art", logo.transform, typeof(Image));
        var logoArtJP = UIObj("Logo Art JP", logo.transform, typeof(Image));
        logo.defaultObject = logoArt;
        // The "Japanese" entry points at the JP art, and the default object is the regular art.
        logo.languageObjects = new[] { new GameObjectLocalization.LanguageObject { language = "Japanese", target = logoArtJP } };
        // Each DLC title is created twice, once under each version of the logo art, and the menu
        // gets a reference to all four.
        main.dlcOneTitle = UIObj("DLC One Title", logoArt.transform, typeof(Image));
        main.dlcTwoTitle = UIObj("DLC Two Title", logoArt.transform, typeof(Image));
        main.dlcOneTitleJP = UIObj("DLC One Title JP", logoArtJP.transform, typeof(Image));
        main.dlcTwoTitleJP = UIObj("DLC Two Title JP", logoArtJP.transform, typeof(Image));

        Transform buttons = UIObj("Buttons", wrapper).transform;
        var start = Button(buttons, "Start", "Play", main.UIResponse_Start);
        // Options refreshes the option sliders before asking the main menu to open the options
        // screen, the same order that openOptions uses for the pause menu.
        var options = Button(buttons, "Options", "Options", () =>
        {
            showOptionValues();
            main.UIResponse_Options();
        });
        var credits = Button(buttons, "Credits", "Credits", main.UIResponse_Credits);
        var wishlist = Button(buttons, "Wishlist", "Wishlist", main.UIResponse_Wishlist);
        var quit = Button(buttons, "Quit", "Quit", main.UIResponse_Quit);
        // Only Credits and Wishlist are stored as fields, because they are the pair whose
        // visibility depends on demo mode.
        main.btnCredits = credits;
        main.btnWishlist = wishlist;

        // The demo build shows Wishlist where the full game shows Credits (UIMenuMain.Awake hides
        // the other one).
        var settings = Root.transform.Find("GameManager").GetComponent<SettingsManager>();
        bool demo = settings.demoMode;
        // The column holds only the button that will be visible: in demo mode Start, Options,
        // Wishlist, Quit; otherwise Start, Options, Credits, Quit. The button left out gets no
        // explicit navigation from this call.
        Column(start, options, demo ? (Selectable)wishlist : credits, quit);
        // rightSideButtons and delayedTransforms both list all five buttons, whatever the mode.
        main.rightSideButtons = new Selectable[] { start, options, credits, wishlist, quit };
        main.delayedTransforms = new[] { Rect(start), Rect(options), Rect(credits), Rect(wishlist), Rect(quit) };
        main.initialSelection = start.gameObject;

        // Both announcements sit in the wrapper. Moving right from either one, or from its Hide
        // button, goes to Start.
        main.dlcOneAnnouncement = Announcement(wrapper, "DLC One Announcement", "Fresh Flavors Pack: out now!", main.UIResponse_ShowDLCOne, main.UIResponse_HideDLCOneAnnouncement, start);
        main.dlcTwoAnnouncement = Announcement(wrapper, "DLC Two Announcement", "Just Desserts Pack: out now!", main.UIResponse_ShowDLCTwo, main.UIResponse_HideDLCTwoAnnouncement, start);
        // Both packs are announced (the second first) until the player hides them or owns the pack.
        settings.announceDLCOne = true;
        settings.announceDLCTwo = true;
        return main;
    }

    /// <summary>
    /// A DLC announcement left of the main buttons: submit opens the store page, the button below
    /// it hides the announcement for good.
    /// </summary>
    static UIButton Announcement(Transform parent, string name, string text, UnityAction show, UnityAction hide, Selectable right)
    {
        // The announcement's own click opens the pack, and its child Hide button uses the popup
        // style.
        var announcement = Button(parent, name, text, show);
        var hideButton = Button(announcement.transform, "Hide", "Hide", hide, UIButtonStyle.Style.Popup);
        // Down from the announcement reaches Hide, and up from Hide returns to it. Neither has a
        // left target, so left does nothing on either.
        Nav(announcement, null, hideButton, null, right);
        Nav(hideButton, announcement, null, null, right);
        // Hide is a child of the announcement, so deactivating the announcement also hides its
        // Hide button. Both start inactive.
        announcement.gameObject.SetActive(false);
        return announcement;
    }

    static UIMenuCredits BuildCredits(Transform menus)
    {
        // The credits menu has a title, one line of text and a Back button that closes the menu.
        var credits = Menu<UIMenuCredits>(menus, "Credits", UIMenuBase.MenuType.Credits, out RectTransform wrapper);
        Label(wrapper, "Title", "Credits");
        Label(wrapper, "Lines", "Made with love. Thanks for playing!");
        var back = Button(wrapper, "Back", "Back", credits.UIResponse_Close);
        // Column with one item gives Back explicit navigation with every direction null, so the
        // selection cannot move off it.
        Column(back);
        credits.initialSelection = back.gameObject;
        return credits;
    }

    static UIMenuBase BuildPauseMenu(Transform menus, UnityAction openOptions)
    {
        // The pause menu is a plain UIMenuBase. Resume and Quit call the UIManager, and Options
        // uses the action handed in by BuildUI.
        var pause = Menu<UIMenuBase>(menus, "Pause", UIMenuBase.MenuType.Pause, out RectTransform wrapper);
        Label(wrapper, "Title", "Paused");
        // uiManager.Unpause is bound to the manager instance that exists now; this is why BuildUI
        // assigns uiManager before calling the builders.
        var resume = Button(wrapper, "Resume", "Resume", uiManager.Unpause);
        var options = Button(wrapper, "Options", "Options", openOptions);
        var quit = Button(wrapper, "Quit", "Quit match", uiManager.QuitMatch);
        Column(resume, options, quit);
        pause.initialSelection = resume.gameObject;
        return pause;
    }

    static UIMenuRoundTitles BuildRoundTitles(Transform menus)
    {
        var titles = Menu<UIMenuRoundTitles>(menus, "Round Titles", UIMenuBase.MenuType.RoundTitles, out RectTransform wrapper);
        // The title root has its own Canvas and holds the title text, which starts empty.
        var root = UIObj("Title Root", wrapper, typeof(Canvas));
        titles.titleRoot = Rect(root);
        titles.titleCanvas = root.GetComponent<Canvas>();
        titles.titleText = Label(root.transform, "Title Text", "");
        titles.goPFX = Child<ParticleSystem>(wrapper, "Go PFX");

        // One RoundTitleString is made per member of the RoundTitleType enum, in enum order. Each
        // key is "roundtitle_" followed by the member's lower-cased name, so a member named Abc
        // gives "roundtitle_abc". ToLowerInvariant keeps the key the same whatever the machine's
        // culture.
        var types = (UIMenuRoundTitles.RoundTitleType[])Enum.GetValues(typeof(UIMenuRoundTitles.RoundTitleType));
        titles.roundTitleStrings = new UIMenuRoundTitles.RoundTitleString[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            titles.roundTitleStrings[i] = new UIMenuRoundTitles.RoundTitleString
            {
                type = types[i],
                localizedString = "roundtitle_" + types[i].ToString().ToLowerInvariant(),
            };
        }
        return titles;
    }

    static UIMenuRoundEnd BuildRoundEnd(Transform menus)
    {
        var roundEnd = Menu<UIMenuRoundEnd>(menus, "Round End", UIMenuBase.MenuType.RoundEnd, out RectTransform wrapper);
        // The round-end wrapper gets a CanvasGroup, while the alert below puts its CanvasGroup on
        // the menu object itself.
        wrapper.gameObject.AddComponent<CanvasGroup>();
        roundEnd.replayScreen = UIObj("Replay Screen", wrapper, typeof(RawImage)).GetComponent<RawImage>();

        var content = UIObj("Content", wrapper, typeof(Canvas));
        roundEnd.content = content.GetComponent<Canvas>();
        // There are always exactly six score rows, named "Score Row 1" to "Score Row 6". Each has
        // a CanvasGroup, icon, name, point container and crown.
        roundEnd.uiScoreRows = new UIScoreRow[6];
        for (int i = 0; i < 6; i++)
        {
            var row = UIObj("Score Row " + (i + 1), content.transform, typeof(CanvasGroup), typeof(UIScoreRow)).GetComponent<UIScoreRow>();
            row.canvasGroup = row.GetComponent<CanvasGroup>();
            row.icon = UIObj("Icon", row.transform, typeof(Image)).GetComponent<Image>();
            row.nameLabel = Label(row.transform, "Name", "");
            row.pointContainer = UIObj("Points", row.transform).transform;
            row.crown = UIObj("Crown", row.transform, typeof(Image));
            roundEnd.uiScoreRows[i] = row;
        }
        // The score point template is parented under uiPrefabs, not under the menu, and its image
        // field points to its own Image.
        roundEnd.uiScorePointPrefab = UIObj("Score Point", uiPrefabs, typeof(Image), typeof(UIScorePoint)).GetComponent<UIScorePoint>();
        roundEnd.uiScorePointPrefab.image = roundEnd.uiScorePointPrefab.GetComponent<Image>();

        var warmUp = UIObj("Warm Up Message", wrapper);
        Label(warmUp.transform, "Text", "Warm-up round: no points");
        roundEnd.warmUpMessage = Rect(warmUp);

        Transform buttons = UIObj("Buttons", wrapper).transform;
        var quit = Button(buttons, "Quit", "Quit", roundEnd.UIResponse_Quit);
        var next = Button(buttons, "Continue", "Continue", roundEnd.UIResponse_Continue);
        var replay = Button(buttons, "Save Replay", "Save GIF", roundEnd.UIResponse_SaveReplay);
        // UIButtonReplay is added to the Save GIF button's own object, so one object carries both
        // the UIButton and the replay display with its thumbnail, progress bar and two icons.
        var replayButton = replay.gameObject.AddComponent<UIButtonReplay>();
        replayButton.thumbnailReplay = UIObj("Thumbnail", replay.transform, typeof(RawImage)).GetComponent<RawImage>();
        replayButton.progressBar = UIObj("Progress", replay.transform, typeof(Image)).GetComponent<Image>();
        replayButton.saveIcon = UIObj("Save Icon", replay.transform, typeof(Image));
        replayButton.savedIcon = UIObj("Saved Icon", replay.transform, typeof(Image));
        // Row gives left and right movement in the order Quit, Continue, Save GIF. Up and down are
        // null on all three.
        Row(quit, next, replay);
        roundEnd.quitButton = quit.gameObject;
        roundEnd.continueButton = next;
        // The continue spinner sits beside the buttons in the same container, not inside the
        // Continue button.
        roundEnd.continueSpinner = UIObj("Continue Spinner", buttons, typeof(Image));
        roundEnd.replayButton = replayButton;
        // Continue, not Quit, is selected when the menu opens.
        roundEnd.initialSelection = next.gameObject;
        return roundEnd;
    }

    static UIMenuMatchEnd BuildMatchEnd(Transform menus)
    {
        var matchEnd = Menu<UIMenuMatchEnd>(menus, "Match End", UIMenuBase.MenuType.MatchEnd, out RectTransform wrapper);
        matchEnd.replayScreen = UIObj("Replay Screen", wrapper, typeof(RawImage)).GetComponent<RawImage>();
        matchEnd.matchEndTitle = Label(UIObj("Title Banner", wrapper, typeof(Image)).transform, "Match End Title", "");
        // matchEndPlayers starts as an empty array.
        matchEnd.matchEndPlayers = new MatchEndPlayer[0];

        // One award template under uiPrefabs, an Image with an empty text child, is shared by all
        // six player cards.
        var awardPrefab = UIObj("Award", uiPrefabs, typeof(Image));
        Label(awardPrefab.transform, "Text", "");
        Transform players = UIObj("Players", wrapper).transform;
        matchEnd.uiPlayers = new UIMatchEndPlayer[6];
        // Six fixed cards named "Player 1" to "Player 6". Each card's character offset sits under
        // its circle, so it moves with the circle.
        for (int i = 0; i < 6; i++)
        {
            var card = UIObj("Player " + (i + 1), players, typeof(UIMatchEndPlayer)).GetComponent<UIMatchEndPlayer>();
            card.circle = UIObj("Circle", card.transform, typeof(Image)).GetComponent<Image>();
            card.characterOffset = UIObj("Character Offset", card.circle.transform).transform;
            card.playerLabel = Label(card.transform, "Player Label", "");
            card.awardContainer = UIObj("Awards", card.transform).transform;
            card.awardPrefab = awardPrefab;
            matchEnd.uiPlayers[i] = card;
        }

        // The progress bar is an Image with a UIProgressBar and a Fill child, which is assigned as
        // the bar's fill.
        var bar = UIObj("Progress Bar", wrapper, typeof(Image), typeof(UIProgressBar)).GetComponent<UIProgressBar>();
        bar.fill = UIObj("Fill", bar.transform, typeof(Image)).GetComponent<Image>();
        matchEnd.progressBar = bar;

        // The buttons container carries a UINavigationRefresher that is given the same three
        // buttons. Row only sets their starting navigation.
        var buttons = UIObj("Buttons", wrapper, typeof(UINavigationRefresher));
        var quit = Button(buttons.transform, "Quit", "Quit", matchEnd.UIResponse_Quit);
        var wishlist = Button(buttons.transform, "Wishlist", "Wishlist", matchEnd.UIResponse_Wishlist);
        var rematch = Button(buttons.transform, "Rematch", "Rematch", matchEnd.UIResponse_Rematch);
        Row(quit, wishlist, rematch);
        var refresher = buttons.GetComponent<UINavigationRefresher>();
        refresher.selectables = new Selectable[] { quit, wishlist, rematch };
        matchEnd.navigationRefresher = refresher;
        matchEnd.quitButton = quit.gameObject;
        matchEnd.wishlistButton = wishlist;
        matchEnd.rematchButton = rematch;
        matchEnd.rematchSpinner = UIObj("Rematch Spinner", buttons.transform, typeof(Image));
        // Rematch is the first selection, although Row puts it at the right-hand end.
        matchEnd.initialSelection = rematch.gameObject;
        return matchEnd;
    }

    static UIMenuInstructions BuildInstructions(Transform menus)
    {
        var instructions = Menu<UIMenuInstructions>(menus, "Instructions", UIMenuBase.MenuType.Instructions, out RectTransform wrapper);
        // One panel is built per string, so the panel count follows this array: three here. Every
        // panel starts hidden.
        string[] pages =
        {
            "Move with the stick, dash to dodge and knock discs away.",
            "Throw your disc and catch it on the way back. Hit the others to win the round.",
            "Pick up powerups to change your disc. Last one standing wins!",
        };
        instructions.instructionPanels = new GameObject[pages.Length];
        for (int i = 0; i < pages.Length; i++)
        {
            var panel = UIObj("Panel " + (i + 1), wrapper, typeof(Image));
            Label(panel.transform, "Text", pages[i]);
            panel.SetActive(false);
            instructions.instructionPanels[i] = panel;
        }
        return instructions;
    }

    static UIMenuUnlocked BuildUnlocked(Transform menus)
    {
        // The unlocked menu has an empty title and a Model parent for whatever the menu shows
        // there.
        var unlocked = Menu<UIMenuUnlocked>(menus, "Unlocked", UIMenuBase.MenuType.Unlocked, out RectTransform wrapper);
        unlocked.title = Label(wrapper, "Title", "");
        unlocked.modelParent = UIObj("Model", wrapper).transform;
        return unlocked;
    }

    static UIMenuAlert BuildAlert(Transform menus)
    {
        var alert = Menu<UIMenuAlert>(menus, "Alert", UIMenuBase.MenuType.Alert, out RectTransform wrapper);
        // The CanvasGroup goes on the alert object itself, not on its wrapper.
        alert.gameObject.AddComponent<CanvasGroup>();
        alert.background = UIObj("Background", wrapper, typeof(Image)).GetComponent<Image>();
        alert.header = Label(wrapper, "Header", "");
        alert.connectedGlyph = UIObj("Connected Glyph", wrapper, typeof(Image));
        alert.disconnectedGylph = UIObj("Disconnected Glyph", wrapper, typeof(Image));
        // These strings are the keys assigned to the alert, not displayed text. The colours are
        // given without alpha, so Unity's Color constructor makes them fully opaque.
        alert.connectedString = "alert_controller_connected";
        alert.disconnectedString = "alert_controller_disconnected";
        alert.connectedColor = new Color(0.36f, 0.75f, 0.45f);
        alert.disconnectedColor = new Color(0.9f, 0.33f, 0.33f);
        return alert;
    }

    #endregion

    #region Options

    /// <summary>
    /// Each name is written in its own language. The language slider shows languageNames[index] and
    /// passes that same index to GetLanguageString and reads it from GetCurrentLanguageIndex, so
    /// this order has to match SettingsManager's language indices.
    /// </summary>
    static readonly string[] languageNames =
    {
        "English", "日本語", "简体中文", "繁體中文", "한국어", "Deutsch", "Français", "Italiano", "Español (Latinoamérica)",
        "Español (España)", "Português (Brasil)", "Português (Portugal)", "Türkçe", "Polski", "Nederlands", "Русский",
        "Українська", "Ελληνικά", "Català",
    };

    /// <summary>
    /// Index 0 is "Off" and index 1 is "On". The toggles turn a slider value of 1 or more into
    /// true.
    /// </summary>
    static readonly string[] offOn = { "Off", "On" };

    /// <summary>
    /// The options screen (a plain menu): sliders and key bindings in a scrolling list, each wired
    /// to SettingsManager. showValues puts the current options on the sliders; the buttons that
    /// open the screen call it first.
    /// </summary>
    static UIMenuBase BuildOptionsMenu(Transform menus, out Action showValues)
    {
        // The options menu is a plain UIMenuBase. Its items live under the scroll view's content,
        // so long lists scroll.
        var options = Menu<UIMenuBase>(menus, "Options", UIMenuBase.MenuType.Options, out RectTransform wrapper);
        Label(wrapper, "Title", "Options");
        var scroll = UIObj("Scroll View", wrapper, typeof(ScrollRect));
        var viewport = UIObj("Viewport", scroll.transform);
        var content = UIObj("Content", viewport.transform);
        // A ScrollRect needs both its viewport and its content RectTransforms. Without them the
        // list cannot scroll.
        scroll.GetComponent<ScrollRect>().viewport = Rect(viewport);
        scroll.GetComponent<ScrollRect>().content = Rect(content);
        Transform list = content.transform;

        // items records the navigation order from top to bottom. shows collects one refresher per
        // slider, which showValues and Restore defaults run.
        var items = new List<Selectable>();
        var shows = new List<Action>();

        // With labels, the range comes from the labels, per Slider's summary. The chosen index is
        // turned into a language string and applied at once, and wrap lets the slider cycle from
        // the last language back to the first.
        var language = Slider<UISliderButtonNoLocalization>(list, "Language", "Language", languageNames, 0, 0,
            v => Settings.ChangeLanguage(Settings.GetLanguageString(v)));
        language.wrap = true;
        shows.Add(() => language.SetValue(Settings.GetCurrentLanguageIndex()));
        items.Add(language);

        // The volumes have no labels and an explicit 0–10 range. A change writes the field and
        // then applies the sound options, so the new level takes effect right away.
        var music = Slider<UISliderButtonFader>(list, "Music Volume", "Music", null, 0, 10, v =>
        {
            Settings.GameOptions.musicVolume = v;
            Settings.ApplySoundOptions();
        });
        shows.Add(() => music.SetValue(Settings.GameOptions.musicVolume));
        items.Add(music);

        var sfx = Slider<UISliderButtonFader>(list, "Sound Volume", "Sound effects", null, 0, 10, v =>
        {
            Settings.GameOptions.sfxVolume = v;
            Settings.ApplySoundOptions();
        });
        shows.Add(() => sfx.SetValue(Settings.GameOptions.sfxVolume));
        items.Add(sfx);

        // The resolution list is read once, at build time, and captured by both closures below, so
        // a slider index always refers to the same entry that produced its label.
        var resolutions = Root.transform.Find("GameManager").GetComponent<SettingsManager>().GetAvailableResolutions().ToArray();
        // Each label is width, " x ", height; for example a 1280 by 720 mode reads "1280 x 720".
        var resolutionLabels = Array.ConvertAll(resolutions, r => r.width + " x " + r.height);
        var resolution = Slider<UISliderButtonNoLocalization>(list, "Resolution", "Resolution", resolutionLabels, 0, 0, v =>
        {
            Settings.GameOptions.graphicsResolutionWidth = resolutions[v].width;
            Settings.GameOptions.graphicsResolutionHeight = resolutions[v].height;
            Settings.ApplyGraphicsOptions();
        });
        shows.Add(() =>
        {
            // A stored width or height of 0 or less falls back to the current screen size. If that
            // pair is not in the list, FindIndex returns -1 and Math.Max turns it into 0, so the
            // first listed resolution is shown.
            int width = Settings.GameOptions.graphicsResolutionWidth > 0 ? Settings.GameOptions.graphicsResolutionWidth : Screen.width;
            int height = Settings.GameOptions.graphicsResolutionHeight > 0 ? Settings.GameOptions.graphicsResolutionHeight : Screen.height;
            resolution.SetValue(Math.Max(0, Array.FindIndex(resolutions, r => r.width == width && r.height == height)));
        });
        items.Add(resolution);

        var fullscreen = Slider<UISliderButtonNoLocalization>(list, "Display Mode", "Display", new[] { "Fullscreen", "Windowed" }, 0, 0, v =>
        {
            // Value 0 maps to FullScreenWindow and 1 to Windowed. The show closure maps Windowed
            // back to 1 and every other mode to 0.
            Settings.GameOptions.graphicsFullscreen = v == 0 ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            Settings.ApplyGraphicsOptions();
        });
        fullscreen.wrap = true;
        fullscreen.allowOnSubmit = true;
        shows.Add(() => fullscreen.SetValue(Settings.GameOptions.graphicsFullscreen == FullScreenMode.Windowed ? 1 : 0));
        items.Add(fullscreen);

        // Each Toggle call adds its own refresher to shows and returns the selectable for the
        // column.
        items.Add(Toggle(list, shows, "Vibration", "Vibration", o => o.vibrationEnabled, (o, on) => o.vibrationEnabled = on));
        items.Add(Toggle(list, shows, "Screen Shake", "Screen shake", o => o.screenShakeEnabled, (o, on) => o.screenShakeEnabled = on));
        items.Add(Toggle(list, shows, "Freeze Frames", "Freeze frames", o => o.freezeFramesEnabled, (o, on) => o.freezeFramesEnabled = on));
        items.Add(Toggle(list, shows, "Slow Motion", "Slow motion", o => o.enableSlowMo, (o, on) => o.enableSlowMo = on));
        items.Add(Toggle(list, shows, "Record Replays", "Record replays", o => o.recordReplays, (o, on) => o.recordReplays = on));
        items.Add(Toggle(list, shows, "Button Hints", "Button hints", o => o.showButtonHints, (o, on) => o.showButtonHints = on));
        // Only the XInput toggle applies controller options at once. The other toggles only write
        // their field into GameOptions.
        items.Add(Toggle(list, shows, "XInput", "XInput controllers", o => o.xinput, (o, on) =>
        {
            o.xinput = on;
            Settings.ApplyControllerOptions();
        }));
        items.Add(Toggle(list, shows, "Second Keyboard", "Second keyboard player", o => o.secondKeyboardAllowed, (o, on) => o.secondKeyboardAllowed = on));
        items.Add(Toggle(list, shows, "Bots Wear Hats", "Bots wear hats", o => o.botsWearHats, (o, on) => o.botsWearHats = on));

        var bindings = new List<UIButtonBinding>();
        // Two passes, for keyboard one and keyboard two. Each pass adds a header, then one binding
        // button per KeyAction member in enum order, and the second pass passes keyboardTwo as
        // true.
        for (int keyboard = 0; keyboard < 2; keyboard++)
        {
            Label(list, "Keyboard " + (keyboard + 1) + " Header", "Keyboard " + (keyboard + 1));
            foreach (UIButtonBinding.KeyAction action in Enum.GetValues(typeof(UIButtonBinding.KeyAction)))
            {
                var binding = BindingButton(list, action, keyboard == 1);
                bindings.Add(binding);
                items.Add(binding);
            }
        }

        // The order matters: the options and key bindings are reset first, then applied and saved,
        // and only then is the UI refreshed. Running the refreshers any earlier would put the old
        // values back on the sliders.
        var restore = Button(list, "Restore Defaults", "Restore defaults", () =>
        {
            Settings.RestoreDefaultOptions();
            Settings.LoadDefaultKeyBindings();
            Settings.ApplyLocalizationOption();
            Settings.ApplyGraphicsOptions();
            Settings.ApplySoundOptions();
            Settings.ApplyControllerOptions();
            Settings.SaveOptions(null);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/restore_defaults");
            foreach (Action show in shows)
            {
                show();
            }
            // Bindings are not in shows, so each one is refreshed separately to pick up the
            // default keys that were just loaded.
            foreach (UIButtonBinding binding in bindings)
            {
                binding.Refresh();
            }
        });
        items.Add(restore);

        // Leaving the screen saves the options before closing the menu, so a change takes effect
        // at once and also persists.
        var back = Button(list, "Back", "Back", () =>
        {
            Settings.SaveOptions(null);
            options.UIResponse_Close();
        });
        items.Add(back);

        // The list wraps round, so Back is one step up from the top.
        Column(items.ToArray());
        // Nav replaces a selectable's whole navigation, so Language's down target has to be given
        // again as Music, and Back's up target as Restore defaults.
        Nav(language, back, music, null, null);
        Nav(back, restore, language, null, null);
        options.initialSelection = language.gameObject;
        // UIAutoScroller is added to the scroll view after the content and navigation exist.
        scroll.AddComponent<UIAutoScroller>();

        // When GameOptions is still null the call does nothing, so it can be made before the
        // options are loaded.
        showValues = () =>
        {
            if (Settings.GameOptions == null)
            {
                return;
            }
            foreach (Action show in shows)
            {
                show();
            }
        };
        return options;
    }

    /// <summary>
    /// An on/off option: left, right or submit flips it and writes it into the game options.
    /// </summary>
    static UISliderButton Toggle(Transform parent, List<Action> shows, string name, string text, Func<GameOptions, bool> get, Action<GameOptions, bool> set)
    {
        // The setter receives Settings.GameOptions as it is when the slider changes, so the toggle
        // always writes into the options object current at that moment.
        var toggle = Slider<UISliderButtonNoLocalization>(parent, name, text, offOn, 0, 0, v => set(Settings.GameOptions, v >= 1));
        toggle.wrap = true;
        toggle.allowOnSubmit = true;
        // Toggles use the LightBoolean style, while plain sliders keep whatever style their
        // UIButtonStyle starts with.
        toggle.GetComponent<UIButtonStyle>().style = UIButtonStyle.Style.LightBoolean;
        shows.Add(() => toggle.SetValue(get(Settings.GameOptions) ? 1 : 0));
        // Until a refresher runs, the toggle shows the default from a fresh GameOptions. Without
        // this it would show Slider's starting value, which is 0 (Off).
        toggle.value = get(new GameOptions()) ? 1 : 0;
        return toggle;
    }

    /// <summary>
    /// One key-binding button for one action on one keyboard, named "Keyboard One " or "Keyboard
    /// Two " plus the action's enum name. The action's name is also its visible text, and the key
    /// label starts empty.
    /// </summary>
    static UIButtonBinding BindingButton(Transform parent, UIButtonBinding.KeyAction action, bool keyboardTwo)
    {
        var go = UIObj((keyboardTwo ? "Keyboard Two " : "Keyboard One ") + action, parent, typeof(Image), typeof(UIButtonBinding), typeof(UIButtonStyleBinding));
        var binding = go.GetComponent<UIButtonBinding>();
        binding.targetGraphic = go.GetComponent<Image>();
        binding.action = action;
        binding.keyboardTwo = keyboardTwo;
        go.GetComponent<UIButtonStyleBinding>().text = Label(go.transform, "Action", action.ToString());
        binding.keyLabel = Label(go.transform, "Key", "");
        return binding;
    }

    #endregion

    #region Lobby

    static UIMenuLobby BuildLobby(Transform menus, GameObject playersPanel)
    {
        // The lobby menu holds the character grid, the player icon templates, the hold-to-start
        // prompt, the hat and alt-character prompts, the bots slider and one slot per lobby
        // player.
        var lobby = Menu<UIMenuLobby>(menus, "Lobby", UIMenuBase.MenuType.Lobby, out RectTransform wrapper);
        Label(wrapper, "Title", "Choose your character");
        lobby.playersPanel = playersPanel;

        // The grid: four rows of six; the cells take GameManager.characters in order at Setup, and
        // cells left without a character are hidden.
        Transform grid = UIObj("Character Grid", wrapper).transform;
        // gridColumns and the layout below both use six columns, so the 24 cells form four rows.
        lobby.gridColumns = 6;
        lobby.gridCells = new UICharacterGridCell[24];
        for (int i = 0; i < lobby.gridCells.Length; i++)
        {
            var cell = GridCell(grid, "Cell " + i);
            cell.index = i;
            // Cells are spaced 110 units apart, left to right and then downward; cell 13, for
            // example, is column 13 % 6 = 1 and row 13 / 6 = 2, so it sits at (110, -220).
            Rect(cell).anchoredPosition = new Vector2((i % 6) * 110f, -(i / 6) * 110f);
            lobby.gridCells[i] = cell;
        }

        // Both icon templates are built under uiPrefabs through PlayerIcon, with different
        // component types.
        lobby.lobbyPlayerPlayerIconPrefab = PlayerIcon<UIPlayerIcon>("Lobby Player Icon");
        lobby.characterGridPlayerIconPrefab = PlayerIcon<UICharacterGridPlayerIcon>("Character Grid Player Icon");

        var hold = UIObj("Hold To Start", wrapper, typeof(Image), typeof(ButtonPromptHold));
        // The hold fill starts empty, and the whole prompt starts hidden.
        UIObj("Fill", hold.transform, typeof(Image)).GetComponent<Image>().fillAmount = 0f;
        Label(hold.transform, "Text", "Hold to start");
        lobby.holdToStartPrompt = hold.GetComponent<ButtonPromptHold>();
        hold.SetActive(false);

        var hatPrompt = UIObj("Hat Prompt", wrapper);
        // Hat and alt prompts are built hidden. Their three ButtonPrompts replace the menu's empty
        // masterButtonPrompts array set by Menu.
        var hatLeft = Prompt(hatPrompt.transform, "Previous Hat", "UITabLeft");
        var hatRight = Prompt(hatPrompt.transform, "Next Hat", "UITabRight");
        Label(hatPrompt.transform, "Text", "Change hat");
        hatPrompt.SetActive(false);
        lobby.hatPrompt = hatPrompt;

        var altPrompt = UIObj("Alt Character Prompt", wrapper);
        var altKey = Prompt(altPrompt.transform, "Swap", "UIRestore");
        Label(altPrompt.transform, "Text", "Alt character");
        altPrompt.SetActive(false);
        lobby.altCharacterPrompt = altPrompt;
        lobby.masterButtonPrompts = new[] { hatLeft, hatRight, altKey };

        // Slot Back presses and the slider's onValueChanged are wired by UIMenuLobby.Setup.
        var bots = Slider<UISliderButton>(wrapper, "Bots", "Bots", null, 0, 5, null);
        // The bots slider has no labels and a range of 0–5, so it starts at 5 from Slider's value
        // = max. It is the only item in its column, so up and down stay on it.
        Column(bots);
        lobby.numBotsSlider = bots;
        lobby.initialSelection = bots.gameObject;
        lobby.changeHatPFX = Child<ParticleSystem>(wrapper, "Change Hat PFX");

        var dotPrefab = UIObj("Dot", uiPrefabs, typeof(Image)).GetComponent<Image>();
        // The loop goes by the length of lobby.uiPlayers, which UIMenuLobby sizes. Each slot is
        // parented to the players panel and shares one dot template under uiPrefabs.
        for (int i = 0; i < lobby.uiPlayers.Length; i++)
        {
            lobby.uiPlayers[i] = LobbyPlayer(playersPanel.transform, i, dotPrefab);
        }
        return lobby;
    }

    /// <summary>
    /// Every visible part of a cell sits under its Container, and the padlock starts hidden. The
    /// lobby grid and the team groups both build their cells here.
    /// </summary>
    static UICharacterGridCell GridCell(Transform parent, string name)
    {
        var cell = UIObj(name, parent, typeof(UICharacterGridCell)).GetComponent<UICharacterGridCell>();
        cell.container = Rect(UIObj("Container", cell.transform));
        cell.background = UIObj("Background", cell.container, typeof(Image)).GetComponent<Image>();
        cell.sprite = UIObj("Sprite", cell.container, typeof(Image)).GetComponent<Image>();
        cell.outline = UIObj("Outline", cell.container, typeof(Image)).GetComponent<Image>();
        cell.padlock = UIObj("Padlock", cell.container, typeof(Image));
        cell.padlock.SetActive(false);
        return cell;
    }

    static T PlayerIcon<T>(string name) where T : UIPlayerIcon
    {
        // The icon template lives under uiPrefabs. Its background is its own Image, and it bounces
        // its own RectTransform.
        var icon = UIObj(name, uiPrefabs, typeof(Image), typeof(T)).GetComponent<T>();
        icon.background = icon.GetComponent<Image>();
        icon.label = Label(icon.transform, "Label", "");
        icon.bounceTarget = Rect(icon);
        return icon;
    }

    /// <summary>
    /// A lobby slot: the circle with its join, ready and locked prompts and overlay, the model's
    /// parent and the hat dots below.
    /// </summary>
    static UILobbyPlayer LobbyPlayer(Transform panel, int index, Image dotPrefab)
    {
        // Slots are named from 1, so index 0 becomes "Player 1". The circle is fixed at 200 by
        // 200.
        var slot = UIObj("Player " + (index + 1), panel, typeof(UILobbyPlayer)).GetComponent<UILobbyPlayer>();
        slot.circle = UIObj("Circle", slot.transform, typeof(Image)).GetComponent<Image>();
        Rect(slot.circle).sizeDelta = new Vector2(200f, 200f);
        Transform circle = slot.circle.transform;

        // Each prompt object carries its ButtonPrompt itself: the slot looks it up while the prompt
        // may be hidden, and a lookup always searches the object it starts from.
        foreach (string prompt in new[] { "JoinPrompt", "ReadyPrompt", "LockedPrompt" })
        {
            // All three prompts use UILobbyPlayer.joinAction, and each one's text is its name
            // without "Prompt"; "ReadyPrompt", for example, becomes "Ready".
            Label(Prompt(circle, prompt, UILobbyPlayer.joinAction).transform, "Text", prompt.Replace("Prompt", ""));
        }
        // The locked overlay is an Image under the circle, and no field here points to it.
        UIObj("LockedOverlay", circle, typeof(Image));

        slot.characterOffset = UIObj("Character Offset", circle);

        // The hat dots use the shared dot template, and their cross starts hidden.
        var dots = UIObj("Hat Navigation", slot.transform, typeof(UIDotNavigation)).GetComponent<UIDotNavigation>();
        dots.dotPrefab = dotPrefab;
        dots.dotContainer = Rect(UIObj("Dots", dots.transform));
        dots.cross = UIObj("Cross", dots.transform, typeof(Image));
        dots.cross.SetActive(false);
        slot.hatNavigation = dots;
        return slot;
    }

    #endregion

    #region Match settings

    static UIMenuMatchSettings BuildMatchSettings(Transform menus)
    {
        // The match-settings menu is made of five modules, each on its own Canvas, built by
        // Module.
        var settings = Menu<UIMenuMatchSettings>(menus, "Match Settings", UIMenuBase.MenuType.MatchSettings, out RectTransform wrapper);

        // Game mode.
        var gameMode = Module<UIMatchSettingModule>(wrapper, "Game Mode", UIMatchSettingModule.MatchSetting.GameMode);
        // The three game-mode buttons pass 0, 1 and 2 to UIResponse_SelectMatchType, in the order
        // they appear.
        var freeForAll = Button(gameMode.transform, "Free For All", "Free for all", () => settings.UIResponse_SelectMatchType(0));
        var teams = Button(gameMode.transform, "Teams", "Team up", () => settings.UIResponse_SelectMatchType(1));
        var goldenDisc = Button(gameMode.transform, "Golden Disc", "Golden disc", () => settings.UIResponse_SelectMatchType(2));
        var padlock = UIObj("Padlock", goldenDisc.transform, typeof(Image));
        padlock.SetActive(false);
        var modeBack = Button(gameMode.transform, "Back", "Back", settings.UIResponse_Back);
        Column(freeForAll, teams, goldenDisc, modeBack);
        gameMode.initialSelection = freeForAll.gameObject;
        // The Golden Disc button gets a CanvasGroup, which becomes the module's only demo-locked
        // entry and replaces the empty array set by Module.
        gameMode.lockedButtonsInDemo = new[] { goldenDisc.gameObject.AddComponent<CanvasGroup>() };

        // Teams: players pick a side with the stick; Continue shows once both sides have players.
        var teamsModule = Module<UIMatchSettingTeamsModule>(wrapper, "Teams", UIMatchSettingModule.MatchSetting.Teams);
        var arrows = UIObj("Arrow Prompts", teamsModule.transform);
        // Each arrow object is created before its Find call, so Find reaches it, and an Image
        // child is put under each arrow.
        UIObj("ARW_Left", arrows.transform, typeof(UIArrow));
        UIObj("Image", arrows.transform.Find("ARW_Left"), typeof(Image));
        UIObj("ARW_Right", arrows.transform, typeof(UIArrow));
        UIObj("Image", arrows.transform.Find("ARW_Right"), typeof(Image));
        teamsModule.arrowPrompts = arrows;
        // Three groups of six cells each: players with no team, team one and team two.
        teamsModule.noTeamCharacterGridCells = TeamCells(teamsModule.transform, "No Team");
        teamsModule.teamOneCharacterGridCells = TeamCells(teamsModule.transform, "Team One");
        teamsModule.teamTwoCharacterGridCells = TeamCells(teamsModule.transform, "Team Two");
        var botsPrompt = UIObj("Bots Join Team Prompt", teamsModule.transform);
        Prompt(botsPrompt.transform, "Prompt", "UIRestore");
        teamsModule.botsJoinTeamPromptLabel = Label(botsPrompt.transform, "Text", "");
        teamsModule.botsJoinTeamPrompt = botsPrompt;
        var continueButton = Button(teamsModule.transform, "Continue", "Continue", settings.UIResponse_Next);
        Column(continueButton);
        // Continue starts inactive even though it is the module's initial selection.
        continueButton.gameObject.SetActive(false);
        teamsModule.continueButton = continueButton.gameObject;
        teamsModule.initialSelection = continueButton.gameObject;

        // Bot difficulty.
        var difficulty = Module<UIMatchSettingModule>(wrapper, "Bot Difficulty", UIMatchSettingModule.MatchSetting.BotDifficulty);
        string[] levels = { "Easy", "Medium", "Hard", "Impossible" };
        var difficultyButtons = new List<Selectable>();
        for (int i = 0; i < levels.Length; i++)
        {
            // The copy is needed because a C# for-loop shares one variable i across all its
            // passes. Without it every lambda would see i after the loop, 4, instead of its own
            // level from 0 to 3.
            int level = i;
            difficultyButtons.Add(Button(difficulty.transform, levels[i], levels[i], () => settings.UIResponse_SelectBotDifficulty(level)));
        }
        difficultyButtons.Add(Button(difficulty.transform, "Back", "Back", settings.UIResponse_Back));
        Column(difficultyButtons.ToArray());
        // Index 1 is the Medium button, which is selected when the module opens.
        difficulty.initialSelection = difficultyButtons[1].gameObject;

        // Modifiers (built before the rules page, whose Modify button shows their values first).
        var modifiers = Module<UIMatchSettingModule>(wrapper, "Modifiers", UIMatchSettingModule.MatchSetting.Modifiers);
        Action showModifiers = BuildModifiers(modifiers, settings);

        // Rules: start now, or change the modifiers.
        var rules = Module<UIMatchSettingRulesModule>(wrapper, "Rules", UIMatchSettingModule.MatchSetting.Rules);
        var start = Button(rules.transform, "Start", "Start match", settings.UIResponse_StartMatch);
        // Modify first loads the current settings into the modifier sliders, then moves on to the
        // next step.
        var modify = Button(rules.transform, "Modify", "Modify rules", () =>
        {
            showModifiers();
            settings.UIResponse_Next();
        });
        // The Modified badge is a child of the Modify button, with its own text.
        var badge = UIObj("Modified Badge", modify.transform, typeof(Image));
        Label(badge.transform, "Text", "Modified");
        rules.modifiedMatchSettingsBadge = badge;
        var rulesBack = Button(rules.transform, "Back", "Back", settings.UIResponse_Back);
        Column(start, modify, rulesBack);
        rules.initialSelection = start.gameObject;
        settings.startButton = start;

        // Each module in the array has already had its matchSetting set by Module.
        settings.modules = new UIMatchSettingModule[] { gameMode, teamsModule, difficulty, rules, modifiers };
        settings.initialSelection = freeForAll.gameObject;
        return settings;
    }

    /// <summary>
    /// The modifiers page: each slider writes SettingsManager.MatchSettings (read when the slider
    /// moves, since loading or restoring replaces the object). Returns the call that shows the
    /// current settings on the sliders.
    /// </summary>
    static Action BuildModifiers(UIMatchSettingModule page, UIMenuMatchSettings menu)
    {
        // items sets the page's navigation order from top to bottom, and shows collects one
        // refresher per slider.
        var items = new List<Selectable>();
        var shows = new List<Action>();

        var length = Slider<UISliderButtonNoLocalization>(page.transform, "Match Length", "Match length", new[] { "Short", "Medium", "Long" }, 0, 0,
            v => Settings.MatchSettings.matchLength = (MatchLength)v);
        shows.Add(() => length.SetValue((int)Settings.MatchSettings.matchLength));
        // The starting value is the default from a fresh MatchSettings, so the slider is correct
        // even before showAll runs.
        length.value = (int)new MatchSettings().matchLength;
        items.Add(length);

        var victory = Slider<UISliderButtonNoLocalization>(page.transform, "Victory Condition", "Win by", new[] { "Kills", "Survival" }, 0, 0,
            v => Settings.SelectVictoryCondition(v));
        shows.Add(() => victory.SetValue((int)Settings.GetVictoryCondition));
        items.Add(victory);

        var powerups = Slider<UISliderButtonNoLocalization>(page.transform, "Powerup Frequency", "Powerups", new[] { "Few", "Normal", "Many" }, 0, 0,
            v => Settings.MatchSettings.powerupSpawnFrequency = (PowerupSpawnFrequency)v);
        shows.Add(() => powerups.SetValue((int)Settings.MatchSettings.powerupSpawnFrequency));
        powerups.value = (int)new MatchSettings().powerupSpawnFrequency;
        items.Add(powerups);

        items.Add(MatchToggle(page.transform, shows, "Friendly Fire", "Friendly fire", m => m.friendlyFire, on => Settings.ToggleFriendlyFire(on)));
        items.Add(MatchToggle(page.transform, shows, "Steal Discs", "Steal discs", m => m.canStealOpponentDiscs, on => Settings.ToggleStealOpponentDiscs(on)));
        items.Add(MatchToggle(page.transform, shows, "Team Revives", "Team revives", m => m.teamRevives, on => Settings.MatchSettings.teamRevives = on));
        items.Add(MatchToggle(page.transform, shows, "Tutorial Level", "Tutorial level", m => m.includeTutorial, on => Settings.MatchSettings.includeTutorial = on));
        items.Add(MatchToggle(page.transform, shows, "Homing", "Homing discs", m => m.homingEnabled, on => Settings.MatchSettings.homingEnabled = on));
        // Edge protection is stored as a number: any value above 0 shows as On, and On writes 1
        // while Off writes 0.
        items.Add(MatchToggle(page.transform, shows, "Edge Protection", "Edge protection", m => m.edgeProtection > 0, on => Settings.MatchSettings.edgeProtection = on ? 1 : 0));
        items.Add(MatchToggle(page.transform, shows, "Knockback", "Disc knockback", m => m.discsHaveKnockback, on => Settings.MatchSettings.discsHaveKnockback = on));

        // Sudden death after 1, 2, 3 (the default) or 5 minutes of a round.
        float[] suddenDeathTimes = { 60f, 120f, 180f, 300f };
        var suddenDeath = Slider<UISliderButtonNoLocalization>(page.transform, "Sudden Death", "Sudden death", new[] { "1 min", "2 min", "3 min", "5 min" }, 0, 0,
            v => Settings.MatchSettings.suddenDeathTime = suddenDeathTimes[v]);
        // A stored time that is not in the table makes IndexOf return -1, and Mathf.Max turns that
        // into 0, so the slider shows "1 min".
        shows.Add(() => suddenDeath.SetValue(Mathf.Max(0, Array.IndexOf(suddenDeathTimes, Settings.MatchSettings.suddenDeathTime))));
        // The starting value is the index of the default time from a fresh MatchSettings.
        suddenDeath.value = Array.IndexOf(suddenDeathTimes, new MatchSettings().suddenDeathTime);
        items.Add(suddenDeath);

        // Hide and seek: the seeker's attempts and the seeking time.
        var attempts = Slider<UISliderButtonNoLocalization>(page.transform, "Seek Attempts", "Seek attempts", new[] { "Few", "Normal", "Unlimited" }, 0, 0,
            v => Settings.MatchSettings.hideAndSeekAttempts = (HideAndSeekAttempts)v);
        shows.Add(() => attempts.SetValue((int)Settings.MatchSettings.hideAndSeekAttempts));
        attempts.value = (int)new MatchSettings().hideAndSeekAttempts;
        items.Add(attempts);
        var seekTime = Slider<UISliderButtonNoLocalization>(page.transform, "Seek Time", "Seek time", new[] { "Short", "Medium", "Long" }, 0, 0,
            v => Settings.MatchSettings.hideAndSeekTimeLimit = (HideAndSeekTimeLimit)v);
        shows.Add(() => seekTime.SetValue((int)Settings.MatchSettings.hideAndSeekTimeLimit));
        seekTime.value = (int)new MatchSettings().hideAndSeekTimeLimit;
        items.Add(seekTime);

        // showAll runs every refresher in the order the sliders were added.
        Action showAll = () =>
        {
            foreach (Action show in shows)
            {
                show();
            }
        };
        // The menu's own reset runs first, and then showAll copies the restored settings onto the
        // sliders.
        items.Add(Button(page.transform, "Restore Defaults", "Restore defaults", () =>
        {
            menu.UIResponse_RestoreDefaults();
            showAll();
        }));
        items.Add(Button(page.transform, "Start", "Start match", menu.UIResponse_Next));
        items.Add(Button(page.transform, "Back", "Back", menu.UIResponse_Back));
        Column(items.ToArray());
        page.initialSelection = length.gameObject;
        // The caller keeps this refresher for its Modify button.
        return showAll;
    }

    static UISliderButton MatchToggle(Transform parent, List<Action> shows, string name, string text, Func<MatchSettings, bool> get, Action<bool> set)
    {
        // Unlike Toggle, the setter receives only the new bool. This lets entries call
        // SettingsManager methods such as ToggleFriendlyFire instead of writing a field.
        var toggle = Slider<UISliderButtonNoLocalization>(parent, name, text, offOn, 0, 0, v => set(v >= 1));
        toggle.wrap = true;
        toggle.allowOnSubmit = true;
        toggle.GetComponent<UIButtonStyle>().style = UIButtonStyle.Style.LightBoolean;
        shows.Add(() => toggle.SetValue(get(Settings.MatchSettings) ? 1 : 0));
        // The starting value comes from a fresh MatchSettings, so the toggle shows the default
        // until a refresher runs.
        toggle.value = get(new MatchSettings()) ? 1 : 0;
        return toggle;
    }

    static T Module<T>(Transform parent, string name, UIMatchSettingModule.MatchSetting setting) where T : UIMatchSettingModule
    {
        // The Canvas, the CanvasGroup and the module share one object. lockedButtonsInDemo starts
        // empty, and only the game-mode module replaces it.
        var module = UIObj(name, parent, typeof(Canvas), typeof(CanvasGroup), typeof(T)).GetComponent<T>();
        module.matchSetting = setting;
        module.canvas = module.GetComponent<Canvas>();
        module.lockedButtonsInDemo = new CanvasGroup[0];
        return module;
    }

    static UICharacterGridCell[] TeamCells(Transform parent, string name)
    {
        // A named group holding six grid cells, indexed 0 to 5 in creation order.
        Transform group = UIObj(name, parent).transform;
        var cells = new UICharacterGridCell[6];
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i] = GridCell(group, "Cell " + i);
            cells[i].index = i;
        }
        return cells;
    }

    #endregion

    #region Parts

    static RectTransform Rect(GameObject go)
    {
        // The cast is explicit, so it throws InvalidCastException if the object has a plain
        // Transform instead of a RectTransform.
        return (RectTransform)go.transform;
    }

    static RectTransform Rect(Component c)
    {
        return (RectTransform)c.transform;
    }

    /// <summary>
    /// A menu with its "Wrapper" child. The menu's own remembered selection starts as its initial
    /// one (or stays empty), so that opening it selects that.
    /// </summary>
    static T Menu<T>(Transform parent, string name, UIMenuBase.MenuType id, out RectTransform wrapper) where T : UIMenuBase
    {
        // Sets the menu's ID, gives it an empty masterButtonPrompts array that the lobby later
        // replaces, and hands back a "Wrapper" child that the builders fill.
        var menu = UIObj(name, parent, typeof(T)).GetComponent<T>();
        menu.MenuID = id;
        menu.masterButtonPrompts = new ButtonPrompt[0];
        wrapper = Rect(UIObj("Wrapper", menu.transform));
        return menu;
    }

    static TextMeshProUGUI Label(Transform parent, string name, string text)
    {
        // The label is a TextMeshProUGUI on its own child object, named after the part it labels.
        var label = UIObj(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// A menu button: an Image, the UIButton whose onClick calls the menu, its UIButtonStyle and the
    /// text on it.
    /// </summary>
    static UIButton Button(Transform parent, string name, string text, UnityAction onClick, UIButtonStyle.Style style = UIButtonStyle.Style.Light)
    {
        // The Image, UIButton and UIButtonStyle share one object, and the Image is the button's
        // target graphic.
        var go = UIObj(name, parent, typeof(Image), typeof(UIButton), typeof(UIButtonStyle));
        var button = go.GetComponent<UIButton>();
        button.targetGraphic = go.GetComponent<Image>();
        // A null onClick adds no listener, so the button is built but does nothing when pressed.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        var buttonStyle = go.GetComponent<UIButtonStyle>();
        buttonStyle.style = style;
        // The visible text is a child named "Label", and the style refers to it.
        buttonStyle.text = Label(go.transform, "Label", text);
        return button;
    }

    /// <summary>
    /// A slider option: its name, then the label showing its value (a fader also has a fill bar).
    /// Labels, when given, set the range.
    /// </summary>
    static T Slider<T>(Transform parent, string name, string text, string[] labels, int min, int max, Action<int> onChange) where T : UISliderButton
    {
        // The slider, its Image and its style share one object. The "Name" child shows the
        // option's name, and the "Value" child shows its value.
        var go = UIObj(name, parent, typeof(Image), typeof(T), typeof(UIButtonStyle));
        var slider = go.GetComponent<T>();
        slider.targetGraphic = go.GetComponent<Image>();
        go.GetComponent<UIButtonStyle>().text = Label(go.transform, "Name", text);
        slider.label = Label(go.transform, "Value", "");
        slider.labels = labels;
        slider.minValue = min;
        slider.maxValue = max;
        // The value starts at max: the bots slider (0–5) starts at 5, and sliders built with max 0
        // start at 0 unless their builder sets the value.
        slider.value = max;
        // Only fader sliders get a Fill child, which is an Image.
        if (slider is UISliderButtonFader)
        {
            (slider as UISliderButtonFader).fill = UIObj("Fill", go.transform, typeof(Image)).GetComponent<Image>();
        }
        // A null onChange adds no listener, which is how the lobby's bots slider is built.
        if (onChange != null)
        {
            slider.onValueChanged.AddListener(onChange);
        }
        return slider;
    }

    /// <summary>
    /// A button prompt: the controller glyph, or the key with its name for a keyboard player.
    /// </summary>
    static ButtonPrompt Prompt(Transform parent, string name, string action)
    {
        // The prompt keeps its action name and has two parts: a Glyph image, and a Key object that
        // holds the key's text.
        var prompt = UIObj(name, parent, typeof(ButtonPrompt)).GetComponent<ButtonPrompt>();
        prompt.action = action;
        prompt.glyph = UIObj("Glyph", prompt.transform, typeof(Image)).GetComponent<Image>();
        prompt.key = UIObj("Key", prompt.transform, typeof(Image));
        prompt.keyText = Label(prompt.key.transform, "Key Text", "");
        return prompt;
    }

    /// <summary>
    /// The glyph table that button prompts look a gamepad's buttons up in: one entry, the stand-in
    /// gamepad (whose element ids are the action ids), with a blank glyph for each action.
    /// </summary>
    static void BuildControllerGlyphs(Transform parent)
    {
        // Builds a single controller entry for the ControllerGlyphs table and writes it into the
        // component's controllers field by reflection.
        var glyphs = Obj("Controller Glyphs", parent, typeof(ControllerGlyphs)).GetComponent<ControllerGlyphs>();
        // Only non-public nested types are searched. GetNestedType returns null when no matching
        // type exists, and Array.CreateInstance then throws for a null type.
        const System.Reflection.BindingFlags nested = System.Reflection.BindingFlags.NonPublic;
        Type entryType = typeof(ControllerGlyphs).GetNestedType("ControllerEntry", nested);
        Type glyphType = typeof(ControllerGlyphs).GetNestedType("GlyphEntry", nested);

        // One glyph entry is made per const int field of RewiredConsts.Action, in the order the
        // fields are returned.
        var actions = new List<System.Reflection.FieldInfo>(ConstIntFields(typeof(RewiredConsts.Action)));
        Array entryGlyphs = Array.CreateInstance(glyphType, actions.Count);
        for (int i = 0; i < actions.Count; i++)
        {
            object glyph = Activator.CreateInstance(glyphType);
            // GetRawConstantValue reads the constant's value from its metadata, so each glyph's
            // element id is the action's numeric id. Its sprite is a blank one named after the
            // action.
            Set(glyph, "elementIdentifierId", actions[i].GetRawConstantValue());
            Set(glyph, "glyph", BlankSprite("Glyph " + actions[i].Name));
            entryGlyphs.SetValue(glyph, i);
        }

        // The joystick map is a ScriptableObject, so it is created through CreateInstance, not
        // with new.
        var gamepad = ScriptableObject.CreateInstance<Rewired.Data.Mapping.HardwareJoystickMap>();
        gamepad.Guid = Rewired.Joystick.StandInHardwareGuid;
        object entry = Activator.CreateInstance(entryType);
        Set(entry, "name", "Stand-in Gamepad");
        Set(entry, "joystick", gamepad);
        Set(entry, "glyphs", entryGlyphs);
        // The controllers array holds exactly this one entry.
        Array controllers = Array.CreateInstance(entryType, 1);
        controllers.SetValue(entry, 0);
        Set(glyphs, "controllers", controllers);
    }

    static void Nav(Selectable s, Selectable up, Selectable down, Selectable left, Selectable right)
    {
        // Explicit mode means only these targets are used. A null direction leaves the selection
        // where it is.
        s.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = up,
            selectOnDown = down,
            selectOnLeft = left,
            selectOnRight = right,
        };
    }

    /// <summary>A vertical list: up and down move along it; left and right stay.</summary>
    static void Column(params Selectable[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            // With items a, b, c: a has down b; b has up a and down c; c has up b. The ends get
            // null, so the list does not wrap unless Nav is called afterwards.
            Nav(items[i], i > 0 ? items[i - 1] : null, i < items.Length - 1 ? items[i + 1] : null, null, null);
        }
    }

    /// <summary>A horizontal row: left and right move along it.</summary>
    static void Row(params Selectable[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            // Same pattern sideways: the first item has no left target and the last no right
            // target, and up and down are null on all of them.
            Nav(items[i], null, null, i > 0 ? items[i - 1] : null, i < items.Length - 1 ? items[i + 1] : null);
        }
    }

    #endregion
}
