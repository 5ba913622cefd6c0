/*
 * Drives the options screen with keyboard player 0, as a player would, and checks both the live
 * settings and what reaches disk: options.json in the test's data folder and the saved unlocks.
 * Restart reopens the game scene on the same folder, so any value asserted after it must have been
 * saved and then loaded again. The step counts depend on the screen's order, with Language at the
 * top and Back and Restore Defaults reached by moving up from it.
 */
using System.IO;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The options screen and the saved data: language, volumes, key bindings, options.json,
/// restore defaults, save.data, the DLC announcement choice and ResetGame.
/// </summary>
public class OptionsTests : GameTest
{
    static GameObject Selected => UI.eventSystem.currentSelectedGameObject;

    static void Press(string action, float seconds = 0.5f)
    {
        InputDevice.Press(0, action, Now + 0.05f);
        Run(seconds);
    }

    /// <summary>
    /// Each step holds the axis for 0.1 seconds and then runs 0.3, so times gives that many single
    /// moves; three moves left on a volume slider lower it by 3.
    /// </summary>
    static void Move(string axis, float value, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            InputDevice.Axis(0, axis, value, Now + 0.05f, 0.1f);
            Run(0.3f);
        }
    }

    /// <summary>
    /// Keys go to the keyboard directly rather than through an action, for rebinding and for
    /// joining the lobby.
    /// </summary>
    static void Key(KeyCode key, float seconds = 0.5f)
    {
        InputDevice.Key(key, Now + 0.05f);
        Run(seconds);
    }

    /// <summary>Boots, leaves the splash and opens the options from the main menu.</summary>
    static void OpenOptions()
    {
        // From the main menu, one Down moves from Start to Options.
        Run(2f);
        Press("UISubmit", 1.5f);
        Move("UIVertical", -1f);
        Press("UISubmit", 1f);
        Assert.Equal("Language", Selected.name);
    }

    /// <summary>The options screen's Back button (one step up from the top of its list): saves and closes.</summary>
    static void BackFromTop()
    {
        Move("UIVertical", 1f);
        Assert.Equal("Back", Selected.name);
        Press("UISubmit", 1f);
    }

    /// <summary>Opens the scene again in the same data folder: the game's next start.</summary>
    void Restart()
    {
        // An instance method because dataPath belongs to the test instance; the scene opens on
        // that folder again.
        GameScene.Open(dataPath);
        Run(2f);
    }

    static float SnapshotValue(string snapshot, string parameter)
    {
        // Reads the parameter from the first live instance of the snapshot only, through its out
        // argument.
        FMODUnity.RuntimeManager.GetInstances(snapshot)[0].getParameterByName(parameter, out float value);
        return value;
    }

    static GameOptions SavedOptions(string folder)
    {
        // Parses options.json as it was written, so assertions on it see what the next start would
        // load.
        return JsonUtility.FromJson<GameOptions>(File.ReadAllText(Path.Combine(folder, "options.json")));
    }

    [Fact]
    public void LanguageOptionChangesLanguageAndLocalizedArt()
    {
        OpenOptions();
        // Right on Language moves from English to Japanese, and the main menu's logo swaps to its
        // JP art; Left below swaps both back.
        Move("UIHorizontal", 1f);

        Assert.Equal("Japanese", I2.Loc.LocalizationManager.CurrentLanguage);
        Assert.Equal("Japanese", Settings.GameOptions.language);
        Transform logo = UI.GetMenu(UIMenuBase.MenuType.Main).transform.Find("Wrapper/Logo");
        Assert.True(logo.Find("Logo Art JP").gameObject.activeSelf);
        Assert.False(logo.Find("Logo Art").gameObject.activeSelf);

        Move("UIHorizontal", -1f);

        Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
        Assert.True(logo.Find("Logo Art").gameObject.activeSelf);
        Assert.False(logo.Find("Logo Art JP").gameObject.activeSelf);
    }

    [Fact]
    public void VolumeSlidersSetTheAudioSnapshots()
    {
        OpenOptions();
        Move("UIVertical", -1f);
        // At its top end the slider stays where it is.
        Move("UIHorizontal", 1f);
        // Held right at 10, the music volume stays 10; two steps left give 8 and three steps on
        // SFX give 7, one unit per step, and each snapshot parameter equals its volume.
        Assert.Equal(10, Settings.GameOptions.musicVolume);
        Move("UIHorizontal", -1f, 2);
        Move("UIVertical", -1f);
        Move("UIHorizontal", -1f, 3);

        Assert.Equal(8f, SnapshotValue("snapshot:/MusicVolume", "musicBusVolume"));
        Assert.Equal(7f, SnapshotValue("snapshot:/SFXVolume", "sfxBusVolume"));
    }

    [Fact]
    public void ReboundSecondKeyboardKeyJoinsItsPlayerInTheLobby()
    {
        OpenOptions();
        // What the Second keyboard toggle writes (the toggles are UIPartsTests' ground).
        Settings.GameOptions.secondKeyboardAllowed = true;
        // Up from the top: Back, Restore Defaults, then keyboard two's actions from UIRestore to Dash.
        Move("UIVertical", 1f, 11);
        Assert.Equal("Keyboard Two Dash", Selected.name);
        Press("UISubmit");
        // Pressing M while Keyboard Two Dash waits for a key binds M to it.
        Key(KeyCode.M);
        // Ten steps down from Dash pass keyboard two's other eight actions and Restore Defaults to
        // reach Back, whose submit saves and closes; one Up on the main menu then reaches Start.
        Move("UIVertical", -1f, 10);
        Assert.Equal("Back", Selected.name);
        Press("UISubmit", 1f);
        Move("UIVertical", 1f);
        Press("UISubmit", 1f);
        var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
        Assert.Same(lobby, UI.GetCurrentMenu());

        // RightShift leaves slot 1 Available, while the newly bound M puts slot 1 into Selecting
        // and leaves slot 0 untouched.
        Key(KeyCode.RightShift);
        Assert.Equal(UILobbyPlayer.ReadyState.Available, lobby.uiPlayers[1].readyState);

        Key(KeyCode.M);
        Assert.Equal(UILobbyPlayer.ReadyState.Selecting, lobby.uiPlayers[1].readyState);
        Assert.Equal(UILobbyPlayer.ReadyState.Available, lobby.uiPlayers[0].readyState);
    }

    [Fact]
    public void OptionsSavedOnBackAreAppliedAtNextStart()
    {
        OpenOptions();
        // Display Mode is four steps below Language; one Right sets it to Windowed before four Ups
        // return to the top for Back.
        Move("UIVertical", -1f, 4);
        Assert.Equal("Display Mode", Selected.name);
        Move("UIHorizontal", 1f);
        Move("UIVertical", 1f, 4);
        BackFromTop();

        // The file must already hold Windowed before Restart; after it, both the loaded options
        // and Screen are windowed.
        Assert.Equal(FullScreenMode.Windowed, SavedOptions(dataPath).graphicsFullscreen);

        Restart();

        Assert.Equal(FullScreenMode.Windowed, Settings.GameOptions.graphicsFullscreen);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
    }

    [Fact]
    public void RestoreDefaultsBringsBackDefaultsAndDefaultKeys()
    {
        OpenOptions();
        // Changed and applied without the menu, so Restore Defaults has live sound and key state
        // to undo.
        Settings.GameOptions.musicVolume = 3;
        Settings.ApplySoundOptions();
        Settings.GameOptions.keyboardOneBindings.Dash = KeyCode.E;
        Settings.ApplyKeyBindings();
        // As at a start with the second keyboard on: the lobby hands keyboard two to the second slot.
        Settings.GameOptions.secondKeyboardAllowed = true;
        var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
        lobby.ResetAllPlayers();

        Move("UIVertical", 1f, 2);
        Assert.Equal("Restore Defaults", Selected.name);
        Press("UISubmit");

        // Restore Defaults must reset the options, the FMOD snapshot, the Rewired keyboard map and
        // options.json together.
        Assert.Equal(10, Settings.GameOptions.musicVolume);
        Assert.Equal(10f, SnapshotValue("snapshot:/MusicVolume", "musicBusVolume"));
        Assert.Equal(KeyCode.Space, Settings.GameOptions.keyboardOneBindings.Dash);
        ControllerMap map = Settings.GetKeyboardMap(ReInput.players.GetPlayer(0), SettingsManager.Rewired_MapID_Keyboard_One);
        Assert.Contains(map.AllMaps, m => m.actionId == RewiredConsts.Action.Dash && m.keyCode == KeyCode.Space);
        GameOptions saved = SavedOptions(dataPath);
        Assert.Equal(10, saved.musicVolume);
        Assert.Equal(KeyCode.Space, saved.keyboardOneBindings.Dash);

        // The restored keys stay with the first slot: Back, Play, and keyboard one's Space joins it.
        Move("UIVertical", -1f);
        Press("UISubmit", 1f);
        Move("UIVertical", 1f);
        Press("UISubmit", 1f);
        Key(KeyCode.Space);
        Assert.Equal(UILobbyPlayer.ReadyState.Selecting, lobby.uiPlayers[0].readyState);
    }

    [Fact]
    public void CustomKeysSavedWithoutMenuKeysStayAtNextStart()
    {
        Run(2f);
        // Keyboard one's keys as saved before the menu keys existed: custom, with no UIRestore.
        KeyBindings saved = Settings.GameOptions.keyboardOneBindings;
        saved.Dash = KeyCode.E;
        saved.UITabLeft = saved.UITabRight = saved.UIRestore = KeyCode.None;
        Settings.SaveOptions(null);

        Restart();

        KeyBindings keys = Settings.GameOptions.keyboardOneBindings;
        Assert.Equal(KeyCode.E, keys.Dash);
        // After the restart, Dash keeps the custom E and UITabLeft keeps None, while UIRestore,
        // saved as None, comes back as G.
        Assert.Equal(KeyCode.G, keys.UIRestore);
        Assert.Equal(KeyCode.None, keys.UITabLeft);
        ControllerMap map = Settings.GetKeyboardMap(ReInput.players.GetPlayer(0), SettingsManager.Rewired_MapID_Keyboard_One);
        Assert.Contains(map.AllMaps, m => m.actionId == RewiredConsts.Action.Dash && m.keyCode == KeyCode.E);
    }

    [Fact]
    public void SavedUnlocksAndLastHatsLoadAtNextStart()
    {
        Run(2f);
        // An unlocked character, a hat unlocked for one character and that character's last
        // selected hat, all written out before Restart.
        Settings.UnlockedItems.unlockedCharacters.Add(CharacterType.Sushi);
        GM.UnlockHatForCharacter(CharacterType.Banana, HatType.Chef);
        GM.SaveLastSelectedHat(CharacterType.Banana, HatType.Chef);
        Settings.SaveUnlockedItems(null);

        Restart();

        Assert.True(GM.IsCharacterUnlocked(CharacterType.Sushi));
        Assert.True(GM.IsHatUnlockedForCharacter(CharacterType.Banana, HatType.Chef));
        Assert.Equal(HatType.Chef, GM.GetLastSelectedHatForCharacter(CharacterType.Banana));
        // Unlocking Chef for Banana must not unlock it for Milk.
        Assert.False(GM.IsHatUnlockedForCharacter(CharacterType.Milk, HatType.Chef));
    }

    [Fact]
    public void HiddenDlcAnnouncementStaysHiddenAtNextStart()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        var main = (UIMenuMain)UI.GetMenu(UIMenuBase.MenuType.Main);
        Assert.True(main.dlcTwoAnnouncement.gameObject.activeSelf);
        // Left, then Down from Start reaches the announcement's Hide button.
        Move("UIHorizontal", -1f);
        Move("UIVertical", -1f);
        Assert.Equal("Hide", Selected.name);
        Press("UISubmit");

        // Hiding takes effect at once and is written to options.json without going through Back.
        Assert.False(main.dlcTwoAnnouncement.gameObject.activeSelf);
        Assert.True(SavedOptions(dataPath).hideDLCTwoAnnouncement);

        Restart();
        // Restart lands on the splash, so UISubmit is pressed again to reach the main menu; there
        // only the second announcement stays hidden.
        Press("UISubmit", 1.5f);
        main = (UIMenuMain)UI.GetMenu(UIMenuBase.MenuType.Main);

        Assert.False(main.dlcTwoAnnouncement.gameObject.activeSelf);
        Assert.True(main.dlcOneAnnouncement.gameObject.activeSelf);
    }

    [Fact]
    public void ResetGameReturnsToSplashWithSavedData()
    {
        OpenOptions();
        GM.UnlockHatForCharacter(CharacterType.Banana, HatType.Chef);
        Settings.UnlockedItems.totalMatchesPlayed = 5;

        // Called straight from the options screen; two seconds later the splash must be the
        // current menu.
        GM.ResetGame();
        Run(2f);

        Assert.Equal(UIMenuBase.MenuType.Splash, UI.GetCurrentMenu().MenuID);
        // The match count is back to 0 while the hat unlock survives, and the splash still leads
        // on to the main menu.
        Assert.Equal(0, Settings.UnlockedItems.totalMatchesPlayed);
        Assert.True(GM.IsHatUnlockedForCharacter(CharacterType.Banana, HatType.Chef));
        Press("UISubmit", 1.5f);
        Assert.Equal(UIMenuBase.MenuType.Main, UI.GetCurrentMenu().MenuID);
    }
}
