/*
 * Keeps the game's options, match settings and unlocked items in one singleton that survives scene
 * loads, loading and saving each through DataManager. It pushes options into Unity's screen
 * settings, the AudioManager, Rewired input and I2 localization. Loads are asynchronous: each Load
 * method gives DataManager a callback that replaces the held object, using a fresh default when
 * the result is null. Keyboard bindings travel both ways: stored keys are written into every
 * Rewired player's keyboard maps, then read back from the first player that holds the map. The
 * match-setup methods record mode, victory condition and bots, which PrepareMatchLength turns into
 * a score goal.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class SettingsManager : Singleton<SettingsManager>
{
    [SerializeField]
    private GameOptions _gameOptions = new GameOptions();
    /// <summary>
    /// GetAvailableResolutions clears and refills this shared list on every call, so a list
    /// returned earlier changes with the next call.
    /// </summary>
    private List<Resolution> availableResolutions = new List<Resolution>();
    /// <summary>
    /// Awake sets this to PC; ApplyGraphicsOptions uses its 1280x720 default only when this is
    /// Switch.
    /// </summary>
    public Platform currentPlatform;

    [SerializeField]
    public MatchSettings MatchSettings = new MatchSettings();
    private MatchSettings customMatchSettings = new MatchSettings();

    public enum Platform
    {
        PC, Switch, Xbox
    }

    public enum MatchType
    {
        DeathMatch, GoldenDisc, KingOfTheHill, HideAndSeek
    }

    public enum BotDifficulty
    {
        easy, medium, hard, impossible
    }

    /// <summary>
    /// Logs an error when the options are null but still returns null, so a caller that
    /// dereferences the result will throw.
    /// </summary>
    public GameOptions GameOptions
    {
        get
        {
            if (_gameOptions == null)
            {
                Debug.LogError("GameOptions are null");
            }
            return _gameOptions;
        }
        set
        {
            _gameOptions = value;
        }
    }
    /// <summary>
    /// A team match uses the team-up condition whatever its type, and a non-team GoldenDisc match
    /// uses its own condition. Every other case, including KingOfTheHill and HideAndSeek, uses the
    /// deathmatch condition. SelectVictoryCondition writes with the same precedence.
    /// </summary>
    public VictoryCondition GetVictoryCondition
    {
        get
        {
            if (teamMatch)
            {
                return MatchSettings.victoryConditionTeamUp;
            }
            else if (matchType == MatchType.GoldenDisc)
            {
                return MatchSettings.victoryConditionGoldenBoomerang;
            }

            return MatchSettings.victoryConditionDeathMatch;
        }
    }

    /// <summary>
    /// Starts at 10; PrepareMatchLength overwrites it for each of the three known match lengths.
    /// </summary>
    public int matchScoreGoal = 10;
    public MatchType matchType;
    public bool teamMatch;
    public int numBots;
    public int numPlayers;
    public BotDifficulty botDifficulty = BotDifficulty.medium;
    public bool tieBreaker;
    public bool showcaseMode;
    public bool limitSeekAttempts = true;

    public float goalTimeStart;
    public static float goalTimeMin = 1;
    public float roundDuration;

    public bool trailerMode;
    public bool localizationMode;
    public bool demoMode;
    public bool debugMode;

    public bool announceDLCOne;
    public bool announceDLCTwo;

    private List<GameObjectLocalization> gameObjectLocalizations = new List<GameObjectLocalization>();

    /// <summary>
    /// These are declared const so they can serve as case labels in the switches that copy
    /// bindings.
    /// </summary>
    const int Action_ID_MoveHorizontal = RewiredConsts.Action.Move_Horizontal;
    const int Action_ID_MoveVertical = RewiredConsts.Action.Move_Vertical;
    const int Action_ID_Dash = RewiredConsts.Action.Dash;
    const int Action_ID_Swipe = RewiredConsts.Action.Swipe;
    const int Action_ID_Throw = RewiredConsts.Action.Throw;
    const int Action_ID_Back = RewiredConsts.Action.Back;
    const int Action_ID_UISubmit = RewiredConsts.Action.UISubmit;
    const int Action_ID_UICancel = RewiredConsts.Action.UICancel;
    const int Action_ID_UITabLeft = RewiredConsts.Action.UITabLeft;
    const int Action_ID_UITabRight = RewiredConsts.Action.UITabRight;
    const int Action_ID_UIRestore = RewiredConsts.Action.UIRestore;

    /// <summary>
    /// These hold Rewired category ids, which GetKeyboardMap compares with each map's categoryId.
    /// </summary>
    public static int Rewired_MapID_Keyboard_One = RewiredConsts.Category.KeyboardOne;
    public static int Rewired_MapID_Keyboard_Two = RewiredConsts.Category.KeyboardTwo;
    public static int Rewired_MapID_Keyboard_UI = RewiredConsts.Category.UI;

    [SerializeField]
    public UnlockedItems UnlockedItems = new UnlockedItems();

    /// <summary>
    /// Keeps the manager alive across scene loads and always starts on PC; any other platform has
    /// to be set on the public field afterwards.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        currentPlatform = Platform.PC;
    }
    #region Game Options

    public void LoadOptions(System.Action<GameOptions> OnOptionsLoaded)
    {
        // The internal handler is placed first in the combined delegate. When the caller's
        // callback runs, the options are already stored and language, graphics and sound are
        // already applied.
        System.Action<GameOptions> onLoaded = this.OnOptionsLoaded;
        onLoaded += OnOptionsLoaded;

        Singleton<DataManager>.Instance.LoadOptionsFromDisk(onLoaded);
    }

    /// <summary>
    /// A null load becomes default options. Controller settings and key bindings are not applied
    /// here; ApplyControllerOptions and ApplyKeyBindings must be called separately.
    /// </summary>
    private void OnOptionsLoaded(GameOptions loadedOptions)
    {
        if (loadedOptions == null)
        {
            loadedOptions = new GameOptions();
        }

        _gameOptions = loadedOptions;

        ApplyLocalizationOption();
        ApplyGraphicsOptions();
        ApplySoundOptions();
    }

    public void SaveOptions(System.Action<bool> OnOptionsSaved)
    {
        Singleton<DataManager>.Instance.SaveOptionsToDisk(_gameOptions, OnOptionsSaved);
    }

    /// <summary>
    /// Replaces the held options with DataManager's defaults, without applying or saving them.
    /// </summary>
    public void RestoreDefaultOptions()
    {
        _gameOptions = Singleton<DataManager>.Instance.RestoreDefaultOptions();
    }

    /// <summary>
    /// Only consecutive entries with the same width and height are collapsed, such as one size
    /// listed at several refresh rates. For example, 1280x720, 1920x1080, 1920x1080 yields
    /// 1280x720, 1920x1080. A size that reappears after a different size is listed again.
    /// </summary>
    public List<Resolution> GetAvailableResolutions()
    {
        if (availableResolutions != null) availableResolutions.Clear();

        Resolution[] resolutions = Screen.resolutions;

        int lastWidth = 0;
        int lastHeight = 0;

        for (int i = 0; i < resolutions.Length; i++)
        {
            if (resolutions[i].width != lastWidth || resolutions[i].height != lastHeight)
            {
                availableResolutions.Add(resolutions[i]);
                lastWidth = resolutions[i].width;
                lastHeight = resolutions[i].height;
            }
        }

        return availableResolutions;
    }

    public void ApplyGraphicsOptions()
    {
        List<Resolution> availableResolutions = GetAvailableResolutions();

        // With no resolutions reported nothing changes, including the stored width and height.
        if (availableResolutions.Count == 0)
        {
            Debug.LogWarning("No available resolutions found on this screen!");
            return;
        }

        // Zero in either dimension means no resolution was ever chosen. On Switch, the 1280x720
        // default goes on to be validated and applied. On other platforms, the current screen
        // resolution is stored and the method returns without calling SetResolution.
        if (GameOptions.graphicsResolutionWidth == 0 || GameOptions.graphicsResolutionHeight == 0)
        {
            if (currentPlatform == Platform.Switch)
            {
                GameOptions.graphicsResolutionWidth = 1280;
                GameOptions.graphicsResolutionHeight = 720;
            }
            else
            {
                GameOptions.graphicsResolutionWidth = Screen.currentResolution.width;
                GameOptions.graphicsResolutionHeight = Screen.currentResolution.height;
                return;
            }
        }

        bool foundValidResolution = false;
        int savedResolutionWidth = 0;
        int savedResolutionHeight = 0;

        // The stored size is accepted only if it exactly matches a size the screen reports.
        for (int i = 0; i < availableResolutions.Count; i++)
        {
            if (availableResolutions[i].width == GameOptions.graphicsResolutionWidth && availableResolutions[i].height == GameOptions.graphicsResolutionHeight)
            {
                savedResolutionWidth = availableResolutions[i].width;
                savedResolutionHeight = availableResolutions[i].height;
                foundValidResolution = true;
                break;
            }
        }

        // An unmatched size, such as 3840x2160 saved on another monitor, is replaced by the
        // current screen resolution for this call only; GameOptions keeps the saved values.
        if (!foundValidResolution)
        {
            Debug.Log("Saved resolution " + GameOptions.graphicsResolutionWidth + " x " + GameOptions.graphicsResolutionHeight + " is not valid on this screen, using current screen resolution " + Screen.currentResolution.width + " x " + Screen.currentResolution.height);
            savedResolutionWidth = Screen.currentResolution.width;
            savedResolutionHeight = Screen.currentResolution.height;
        }

        Debug.Log("Set resolution to " + savedResolutionWidth + " x " + savedResolutionHeight);

        // SetResolution is called only when the size or the fullscreen mode differs from what the
        // screen has now.
        if (Screen.currentResolution.width != savedResolutionWidth ||
            Screen.currentResolution.height != savedResolutionHeight ||
            Screen.fullScreenMode != GameOptions.graphicsFullscreen)
        {
            Screen.SetResolution(savedResolutionWidth, savedResolutionHeight, GameOptions.graphicsFullscreen);
        }
    }

    public void ApplySoundOptions()
    {
        Singleton<AudioManager>.Instance.SetMusicBusVolume(GameOptions.musicVolume);
        Singleton<AudioManager>.Instance.SetSFXBusVolume(GameOptions.sfxVolume);
    }

    /// <summary>
    /// Does nothing unless the XInput flag differs from Rewired's setting. After changing it,
    /// Rewired is reset, lobby players are reset if a lobby menu exists, and every player is
    /// reassigned to the event system, in that order.
    /// </summary>
    public void ApplyControllerOptions()
    {
        if (ReInput.configuration.useXInput != GameOptions.xinput)
        {
            ReInput.configuration.useXInput = GameOptions.xinput;
            Singleton<GameManager>.Instance.ResetRewired();

            var lobby = (Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby);
            if (lobby != null)
            {
                lobby.ResetAllPlayers();
            }
            Singleton<UIManager>.Instance.AssignAllPlayersToEventSystem();
        }
    }

    /// <summary>
    /// Handles keyboard one and keyboard two the same way. With custom bindings, the keys are
    /// pushed into every Rewired player's map for that keyboard. They are then read back from the
    /// first player holding the map, so fallbacks filled in during the push end up in GameOptions.
    /// Without custom bindings, Rewired's current keys are copied into GameOptions, and the copy
    /// marks them as custom.
    /// </summary>
    public void ApplyKeyBindings()
    {
        if (GameOptions.keyboardOneBindings.useCustomBindings)
        {
            // A UIRestore of None marks bindings saved before the UI keys existed. Restore is
            // seeded from Throw and TabRight from Swipe; once the custom keys are in Rewired, the
            // result is written back from Rewired.
            if (GameOptions.keyboardOneBindings.UIRestore == KeyCode.None)
            {
                GameOptions.keyboardOneBindings.UIRestore = GameOptions.keyboardOneBindings.Throw;
                GameOptions.keyboardOneBindings.UITabRight = GameOptions.keyboardOneBindings.Swipe;
                // This migration gives TabLeft no key.
                GameOptions.keyboardOneBindings.UITabLeft = KeyCode.None;
            }

            foreach (Rewired.Player rwPlayer in ReInput.players.Players)
            {
                // Every player's map for this keyboard is rewritten, not only the map of the first
                // player that holds it.
                ReplaceKeyboardMapWithCustomBindings(rwPlayer, Rewired_MapID_Keyboard_One, GameOptions.keyboardOneBindings);
            }
            SaveRewiredKeyBindingsToSettingsManager(Rewired_MapID_Keyboard_One, GameOptions.keyboardOneBindings);
        }
        else
        {
            Debug.LogWarning("Custom Bindings not initialized for keyboard one. Saving Rewired defaults into GameOptions.");
            SaveRewiredKeyBindingsToSettingsManager(Rewired_MapID_Keyboard_One, GameOptions.keyboardOneBindings);
        }

        if (GameOptions.keyboardTwoBindings.useCustomBindings)
        {
            if (GameOptions.keyboardTwoBindings.UIRestore == KeyCode.None)
            {
                GameOptions.keyboardTwoBindings.UIRestore = GameOptions.keyboardTwoBindings.Throw;
                GameOptions.keyboardTwoBindings.UITabRight = GameOptions.keyboardTwoBindings.Swipe;
                GameOptions.keyboardTwoBindings.UITabLeft = KeyCode.None;
            }

            foreach (Rewired.Player rwPlayer in ReInput.players.Players)
            {
                ReplaceKeyboardMapWithCustomBindings(rwPlayer, Rewired_MapID_Keyboard_Two, GameOptions.keyboardTwoBindings);
            }
            SaveRewiredKeyBindingsToSettingsManager(Rewired_MapID_Keyboard_Two, GameOptions.keyboardTwoBindings);
        }
        else
        {
            Debug.LogWarning("Custom Bindings not initialized for keyboard two. Saving Rewired defaults into GameOptions.");
            SaveRewiredKeyBindingsToSettingsManager(Rewired_MapID_Keyboard_Two, GameOptions.keyboardTwoBindings);
        }
    }

    /// <summary>
    /// Reloads Rewired's default keyboard maps for every player, then copies the first holder's
    /// keys into both KeyBindings sets, which also marks both as custom.
    /// </summary>
    public void LoadDefaultKeyBindings()
    {
        foreach (Rewired.Player rwPlayer in ReInput.players.Players)
        {
            RestoreDefaultKeyboardMaps(rwPlayer);
        }

        SaveRewiredKeyBindingsToSettingsManager(Rewired_MapID_Keyboard_One, GameOptions.keyboardOneBindings);
        SaveRewiredKeyBindingsToSettingsManager(Rewired_MapID_Keyboard_Two, GameOptions.keyboardTwoBindings);
    }

    /// <summary>
    /// Copies the key for each known action in the first holder's keyboard map for this category
    /// into keyBindings. Axis actions split by pole: a positive contribution is MoveRight or
    /// MoveUp, a negative one is MoveLeft or MoveDown. Unlisted actions are ignored, and when
    /// several elements share an action the last one wins. useCustomBindings is set only after a
    /// completed copy; the early returns leave keyBindings untouched.
    /// </summary>
    private void SaveRewiredKeyBindingsToSettingsManager(int mapID, KeyBindings keyBindings)
    {
        Rewired.Player firstPlayer = GetFirstPlayerWithKeyboardMap(mapID);
        if (firstPlayer == null)
        {
            Debug.LogError("No Rewired Players have a keyboard map for mapID " + mapID + " for some reason...");
            return;
        }

        ControllerMap rwPlayerKeyboardMap = GetKeyboardMap(firstPlayer, mapID);

        if (rwPlayerKeyboardMap == null)
        {
            Debug.Log("P" + firstPlayer.id + " keyboard map not found for mapID " + mapID);
            return;
        }

        foreach (ActionElementMap rwActionMap in rwPlayerKeyboardMap.AllMaps)
        {
            switch (rwActionMap.actionId)
            {
                case Action_ID_Dash:
                    keyBindings.Dash = rwActionMap.keyCode;
                    break;

                case Action_ID_Swipe:
                    keyBindings.Swipe = rwActionMap.keyCode;
                    break;

                case Action_ID_Throw:
                    keyBindings.Throw = rwActionMap.keyCode;
                    break;

                case Action_ID_Back:
                    keyBindings.Back = rwActionMap.keyCode;
                    break;

                case Action_ID_MoveHorizontal:
                    if (rwActionMap.axisContribution == Pole.Positive)
                    {
                        keyBindings.MoveRight = rwActionMap.keyCode;
                    }
                    else
                    {
                        keyBindings.MoveLeft = rwActionMap.keyCode;
                    }
                    break;

                case Action_ID_MoveVertical:
                    if (rwActionMap.axisContribution == Pole.Positive)
                    {
                        keyBindings.MoveUp = rwActionMap.keyCode;
                    }
                    else
                    {
                        keyBindings.MoveDown = rwActionMap.keyCode;
                    }
                    break;

                case Action_ID_UISubmit:
                    keyBindings.UISubmit = rwActionMap.keyCode;
                    break;

                case Action_ID_UICancel:
                    keyBindings.UICancel = rwActionMap.keyCode;
                    break;

                case Action_ID_UITabLeft:
                    keyBindings.UITabLeft = rwActionMap.keyCode;
                    break;

                case Action_ID_UITabRight:
                    keyBindings.UITabRight = rwActionMap.keyCode;
                    break;

                case Action_ID_UIRestore:
                    keyBindings.UIRestore = rwActionMap.keyCode;
                    break;

                default:
                    break;
            }
        }

        keyBindings.useCustomBindings = true;
    }

    /// <summary>
    /// Returns the key of the first element for the action in the first holder's map, or None when
    /// the player, the map or the action is missing. For a move axis, this is whichever pole comes
    /// first in AllMaps.
    /// </summary>
    private KeyCode GetDefaultKeyBindingForAction(int mapID, int actionID)
    {
        Rewired.Player firstPlayer = GetFirstPlayerWithKeyboardMap(mapID);
        if (firstPlayer == null)
        {
            Debug.LogError("No Rewired Players have a keyboard map for mapID " + mapID + " for some reason...");
            return KeyCode.None;
        }

        ControllerMap rwPlayerKeyboardMap = GetKeyboardMap(firstPlayer, mapID);

        if (rwPlayerKeyboardMap == null)
        {
            Debug.Log("P" + firstPlayer.id + " keyboard map not found for mapID " + mapID);
            return KeyCode.None;
        }

        foreach (ActionElementMap rwActionMap in rwPlayerKeyboardMap.AllMaps)
        {
            if (rwActionMap.actionId == actionID)
            {
                return rwActionMap.keyCode;
            }
        }

        Debug.Log("No KeyCode found for actionID " + actionID + " in mapID " + mapID);
        return KeyCode.None;
    }

    /// <summary>
    /// Writes the stored keys into each matching element of this player's map for the category,
    /// using the same action and pole mapping as SaveRewiredKeyBindingsToSettingsManager in
    /// reverse. If this player lacks the map, it is logged and skipped.
    /// </summary>
    private void ReplaceKeyboardMapWithCustomBindings(Rewired.Player rwPlayer, int mapID, KeyBindings keyBindings)
    {
        ControllerMap rwPlayerKeyboardMap = GetKeyboardMap(rwPlayer, mapID);

        if (rwPlayerKeyboardMap == null)
        {
            Debug.Log("P" + rwPlayer.id + " keyboard map not found for mapID " + mapID);
            return;
        }

        foreach (ActionElementMap rwActionMap in rwPlayerKeyboardMap.AllMaps)
        {
            switch (rwActionMap.actionId)
            {
                case Action_ID_Dash:
                    rwActionMap.keyCode = keyBindings.Dash;
                    break;

                case Action_ID_Swipe:
                    rwActionMap.keyCode = keyBindings.Swipe;
                    break;

                case Action_ID_Throw:
                    rwActionMap.keyCode = keyBindings.Throw;
                    break;

                case Action_ID_Back:
                    rwActionMap.keyCode = keyBindings.Back;
                    break;

                case Action_ID_MoveHorizontal:
                    if (rwActionMap.axisContribution == Pole.Positive)
                    {
                        rwActionMap.keyCode = keyBindings.MoveRight;
                    }
                    else
                    {
                        rwActionMap.keyCode = keyBindings.MoveLeft;
                    }
                    break;

                case Action_ID_MoveVertical:
                    if (rwActionMap.axisContribution == Pole.Positive)
                    {
                        rwActionMap.keyCode = keyBindings.MoveUp;
                    }
                    else
                    {
                        rwActionMap.keyCode = keyBindings.MoveDown;
                    }
                    break;

                case Action_ID_UISubmit:
                    rwActionMap.keyCode = keyBindings.UISubmit;
                    break;

                case Action_ID_UICancel:
                    rwActionMap.keyCode = keyBindings.UICancel;
                    break;

                case Action_ID_UITabLeft:
                    rwActionMap.keyCode = keyBindings.UITabLeft;
                    break;

                case Action_ID_UITabRight:
                    // A missing TabRight key falls back to Swipe, and a missing Restore key falls
                    // back to Throw. The fallback is also written into keyBindings itself.
                    if (keyBindings.UITabRight == KeyCode.None) keyBindings.UITabRight = keyBindings.Swipe;
                    rwActionMap.keyCode = keyBindings.UITabRight;
                    break;

                case Action_ID_UIRestore:
                    if (keyBindings.UIRestore == KeyCode.None) keyBindings.UIRestore = keyBindings.Throw;
                    rwActionMap.keyCode = keyBindings.UIRestore;
                    break;

                default:
                    break;
            }
        }

        // Removes the player's keyboard-0 map in this category with layout 0, then adds the edited
        // map object for keyboard 0.
        rwPlayer.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, rwPlayerKeyboardMap.categoryId, 0);
        rwPlayer.controllers.maps.AddMap(ControllerType.Keyboard, 0, rwPlayerKeyboardMap);
    }

    /// <summary>
    /// Reloads Rewired's default keyboard maps for this player, then enables the player's maps in
    /// the UI category.
    /// </summary>
    private void RestoreDefaultKeyboardMaps(Rewired.Player rwPlayer)
    {
        rwPlayer.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        rwPlayer.controllers.maps.SetMapsEnabled(true, Rewired_MapID_Keyboard_UI);

    }

    /// <summary>
    /// Scans players in Rewired's order and returns the first one with a keyboard map in this
    /// category, or null if none has one.
    /// </summary>
    public Rewired.Player GetFirstPlayerWithKeyboardMap(int mapID)
    {
        foreach (Rewired.Player rwPlayer in ReInput.players.Players)
        {
            if (GetKeyboardMap(rwPlayer, mapID) != null)
            {
                return rwPlayer;
            }
        }

        return null;
    }

    /// <summary>
    /// The mapID argument is compared with the map's categoryId, so it is a category id. Returns
    /// the first keyboard map in that category, or null.
    /// </summary>
    public ControllerMap GetKeyboardMap(Rewired.Player rwPlayer, int mapID)
    {
        foreach (ControllerMap rwMap in rwPlayer.controllers.maps.GetAllMaps())
        {
            if (rwMap.controllerType == ControllerType.Keyboard && rwMap.categoryId == mapID)
            {
                return rwMap;
            }
        }

        return null;
    }
    #endregion

    #region Match settings

    /// <summary>
    /// In demo mode this returns at once, without loading and without invoking the callback. Here
    /// the caller's callback is placed first, so it runs before this manager swaps in the loaded
    /// settings and receives the raw result, which may be null.
    /// </summary>
    public void LoadModifiedMatchSettings(System.Action<MatchSettings> OnMatchSettingsLoaded)
    {
        if (demoMode) return;

        OnMatchSettingsLoaded += this.OnMatchSettingsLoaded;

        Singleton<DataManager>.Instance.LoadMatchSettingsFromDisk(OnMatchSettingsLoaded);
    }

    private void OnMatchSettingsLoaded(MatchSettings loadedMatchSettings)
    {
        // A null load becomes fresh default settings.
        if (loadedMatchSettings == null)
        {
            loadedMatchSettings = new MatchSettings();
        }

        MatchSettings = loadedMatchSettings;
        customMatchSettings = loadedMatchSettings;
    }

    public void SaveModifiedMatchSettings(System.Action<bool> OnMatchSettingsSaved)
    {
        // Saves customMatchSettings. After a load or restore this is the object MatchSettings
        // refers to; before any load the two are separate objects.
        Singleton<DataManager>.Instance.SaveMatchSettingsToDisk(customMatchSettings, OnMatchSettingsSaved);
    }

    public void RestoreDefaultMatchSettings(System.Action<bool> OnMatchSettingsSaved)
    {
        // Both references get one new default object, which is then saved.
        MatchSettings = customMatchSettings = new MatchSettings();
        SaveModifiedMatchSettings(OnMatchSettingsSaved);
    }

    // This sets canStealOpponentDiscs to true or false and sets the dependent setting to the same value.
    // Dependent setting dashDisarmsOpponents is always the same value.

    public void ToggleStealOpponentDiscs(bool toggle)
    {
        if (toggle)
        {
            MatchSettings.canStealOpponentDiscs = true;
            MatchSettings.dashDisarmsOpponents = true;
        }
        else
        {
            MatchSettings.canStealOpponentDiscs = false;
            MatchSettings.dashDisarmsOpponents = false;
        }
    }

    public void ToggleFriendlyFire(bool toggle)
    {
        if (toggle)
        {
            MatchSettings.friendlyFire = true;
        }
        else
        {
            MatchSettings.friendlyFire = false;
        }
    }

    #endregion

    #region Match modifiers

    /// <summary>
    /// Turns the chosen length into matchScoreGoal, and convention mode forces Short. GoldenDisc
    /// uses a fixed goal. HideAndSeek scales with participants as k*(players+bots-1)+1, where k is
    /// 3, 4 or 5 by length; 3 players and 1 bot at Medium give 4*3+1 = 13. Other modes use the
    /// smaller goal when fewer than three take part or in non-team survival, and otherwise a team
    /// or free-for-all goal; a Short four-player non-team kills match gets 15. Any other length
    /// leaves the goal unchanged.
    /// </summary>
    public void PrepareMatchLength()
    {
        // matchType, teamMatch, numPlayers, numBots and the victory condition must already be set,
        // since all of them feed the goal.
        MatchLength matchLength = MatchSettings.matchLength;

        if (GameOptions.conventionMode)
        {
            matchLength = MatchLength.Short;
        }

        switch (matchLength)
        {
            default:
                // Do nothing
                break;

            case MatchLength.Short:
                if (matchType == MatchType.GoldenDisc)
                {
                    matchScoreGoal = 5;
                }
                else if (matchType == MatchType.HideAndSeek)
                {
                    matchScoreGoal = 3 * (numPlayers + numBots - 1) + 1;
                }
                else if (numPlayers + numBots < 3 || (GetVictoryCondition == VictoryCondition.Survival && !teamMatch))
                {
                    matchScoreGoal = 10;
                }
                else if (teamMatch)
                {
                    matchScoreGoal = 12;
                }
                else
                {
                    matchScoreGoal = 15;
                }
                break;

            case MatchLength.Medium:
                if (matchType == MatchType.GoldenDisc)
                {
                    matchScoreGoal = 7;
                }
                else if (matchType == MatchType.HideAndSeek)
                {
                    matchScoreGoal = 4 * (numPlayers + numBots - 1) + 1;
                }
                else if (numPlayers + numBots < 3 || (GetVictoryCondition == VictoryCondition.Survival && !teamMatch))
                {
                    matchScoreGoal = 14;
                }
                else if (teamMatch)
                {
                    matchScoreGoal = 14;
                }
                else
                {
                    matchScoreGoal = 16;
                }
                break;

            case MatchLength.Long:
                if (matchType == MatchType.GoldenDisc)
                {
                    matchScoreGoal = 10;
                }
                else if (matchType == MatchType.HideAndSeek)
                {
                    matchScoreGoal = 5 * (numPlayers + numBots - 1) + 1;
                }
                else if (numPlayers + numBots < 3 || (GetVictoryCondition == VictoryCondition.Survival && !teamMatch))
                {
                    matchScoreGoal = 16;
                }
                else if (teamMatch)
                {
                    matchScoreGoal = 20;
                }
                else
                {
                    matchScoreGoal = 24;
                }
                break;
        }
    }

    /// <summary>
    /// Index 0 is free-for-all deathmatch, 1 is team deathmatch, and 2 is GoldenDisc, or
    /// HideAndSeek in debug mode. Any other index leaves the type and team flag as they were; no
    /// index selects KingOfTheHill.
    /// </summary>
    public void SelectMatchType(int index)
    {
        switch (index)
        {
            default:
                // do nothing
                break;

            case 0:
                matchType = MatchType.DeathMatch;
                teamMatch = false;
                break;

            case 1:
                matchType = MatchType.DeathMatch;
                teamMatch = true;
                break;

            case 2: // Golden Boomerang (Disc)
                if (debugMode)
                {
                    matchType = MatchType.HideAndSeek;
                    teamMatch = false;
                }
                else
                {
                    matchType = MatchType.GoldenDisc;
                    teamMatch = false;
                }
                break;
        }
    }

    /// <summary>
    /// Index 1 means Survival, and any other index means Kills. The value goes into the slot
    /// GetVictoryCondition reads for the current mode, so the match type and team flag must be
    /// chosen first.
    /// </summary>
    public void SelectVictoryCondition(int index)
    {
        VictoryCondition victoryCondition = VictoryCondition.Kills;

        switch (index)
        {
            case 0:
                victoryCondition = VictoryCondition.Kills;
                break;

            case 1:
                victoryCondition = VictoryCondition.Survival;
                break;
        }

        if (teamMatch)
        {
            MatchSettings.victoryConditionTeamUp = victoryCondition;
        }
        else if (matchType == MatchType.GoldenDisc)
        {
            MatchSettings.victoryConditionGoldenBoomerang = victoryCondition;
        }
        else
        {
            MatchSettings.victoryConditionDeathMatch = victoryCondition;
        }
    }

    /// <summary>
    /// Indices 0 to 3 map to easy through impossible; any other index leaves the difficulty
    /// unchanged.
    /// </summary>
    public void SelectBotDifficulty(int index)
    {
        switch (index)
        {
            default:
                // Do nothing
                break;

            case 0:
                botDifficulty = BotDifficulty.easy;
                break;

            case 1:
                botDifficulty = BotDifficulty.medium;
                break;

            case 2:
                botDifficulty = BotDifficulty.hard;
                break;

            case 3:
                botDifficulty = BotDifficulty.impossible;
                break;
        }
    }

    /// <summary>
    /// Stored as given; nothing here clamps the value.
    /// </summary>
    public void SelectNumberOfBots(int val)
    {
        numBots = val;
    }

    #endregion

    #region match victory conditions

    /// <summary>
    /// For survival, the starting goal time shrinks with the GameManager's player count: 12, 11, 10
    /// and 9 for 3 to 6 players, and 14 for any other count. Kills uses 5. Any other condition
    /// leaves goalTimeStart unchanged.
    /// </summary>
    public void SetupGoldenDisc()
    {
        if (GetVictoryCondition == VictoryCondition.Survival)
        {
            goalTimeStart = 14f;
            if (Singleton<GameManager>.Instance.players.Count == 3) goalTimeStart = 12f;
            else if (Singleton<GameManager>.Instance.players.Count == 4) goalTimeStart = 11f;
            else if (Singleton<GameManager>.Instance.players.Count == 5) goalTimeStart = 10f;
            else if (Singleton<GameManager>.Instance.players.Count == 6) goalTimeStart = 9f;
        }
        else if (GetVictoryCondition == VictoryCondition.Kills)
        {
            goalTimeStart = 5;
        }
    }

    /// <summary>
    /// Uses fixed values, whatever the player count or victory condition.
    /// </summary>
    public void SetupKingOfTheHill()
    {
        goalTimeStart = 5;
        roundDuration = 45;
    }

    #endregion

    #region Localization Options

    /// <summary>
    /// Uses the SystemLanguage enum name as the language string, so SystemLanguage.German becomes
    /// German, and passes it to ChangeLanguage.
    /// </summary>
    public void LoadSystemLanguage()
    {
        SystemLanguage language = Application.systemLanguage;

        string languageString = language.ToString();
        if (string.IsNullOrEmpty(languageString))
        {
            Debug.LogError("System language returned an empty string for some reason!");
            return;
        }

        Debug.Log("Load system language:" + languageString);
        ChangeLanguage(languageString);
    }

    /// <summary>
    /// An empty or null name falls back to the system language, which calls back here with a
    /// non-empty enum name, so the recursion ends after one step. A name I2 knows becomes current,
    /// and GameOptions stores the name I2 then reports rather than the argument. An unknown name
    /// only logs a warning and keeps the current language. Registered objects are refreshed on
    /// every path.
    /// </summary>
    public void ChangeLanguage(string newLanguage)
    {
        if (string.IsNullOrEmpty(newLanguage))
        {
            LoadSystemLanguage();
        }
        // Set the language
        else if (I2.Loc.LocalizationManager.HasLanguage(newLanguage, true, true, true) == true)
        {
            I2.Loc.LocalizationManager.CurrentLanguage = newLanguage;
            GameOptions.language = I2.Loc.LocalizationManager.CurrentLanguage;
        }
        else
        {
            Debug.LogWarning("Language " + newLanguage + " not found in i2!");
        }

        // Update internal texts
        for (int i = 0; i < gameObjectLocalizations.Count; i++)
        {
            gameObjectLocalizations[i].UpdateLanguage();
        }
    }

    /// <summary>
    /// Maps a menu index to an I2 language name and must stay the inverse of
    /// GetCurrentLanguageIndex. Index 0, and any index outside 1 to 18, gives English.
    /// </summary>
    public string GetLanguageString(int value)
    {
        string languageToSet = "English";

        switch (value)
        {
            case 1:
                languageToSet = "Japanese";
                break;
            case 2:
                languageToSet = "ChineseSimplified";
                break;
            case 3:
                languageToSet = "ChineseTraditional";
                break;
            case 4:
                languageToSet = "Korean";
                break;
            case 5:
                languageToSet = "German";
                break;
            case 6:
                languageToSet = "French";
                break;
            case 7:
                languageToSet = "Italian";
                break;
            case 8:
                languageToSet = "Spanish";
                break;
            case 9:
                languageToSet = "SpanishSpain";
                break;
            case 10:
                languageToSet = "Portuguese";
                break;
            case 11:
                languageToSet = "PortuguesePT";
                break;
            case 12:
                languageToSet = "Turkish";
                break;
            case 13:
                languageToSet = "Polish";
                break;
            case 14:
                languageToSet = "Dutch";
                break;
            case 15:
                languageToSet = "Russian";
                break;
            case 16:
                languageToSet = "Ukranian";
                break;
            case 17:
                languageToSet = "Greek";
                break;
            case 18:
                languageToSet = "Catalan";
                break;
        }

        return languageToSet;
    }

    /// <summary>
    /// Inverse of GetLanguageString. A current language missing from the table logs a warning and
    /// reports index 0, which is English.
    /// </summary>
    public int GetCurrentLanguageIndex()
    {
        switch (I2.Loc.LocalizationManager.CurrentLanguage)
        {
            case "English":
                return 0;
            case "Japanese":
                return 1;
            case "ChineseSimplified":
                return 2;
            case "ChineseTraditional":
                return 3;
            case "Korean":
                return 4;
            case "German":
                return 5;
            case "French":
                return 6;
            case "Italian":
                return 7;
            case "Spanish":
                return 8;
            case "SpanishSpain":
                return 9;
            case "Portuguese":
                return 10;
            case "PortuguesePT":
                return 11;
            case "Turkish":
                return 12;
            case "Polish":
                return 13;
            case "Dutch":
                return 14;
            case "Russian":
                return 15;
            case "Ukranian":
                return 16;
            case "Greek":
                return 17;
            case "Catalan":
                return 18;
            default:
                Debug.LogWarning("Current language not found!");
                return 0;
        }
    }

    /// <summary>
    /// Reads the field directly; the default empty language makes a first launch follow the system
    /// language.
    /// </summary>
    public void ApplyLocalizationOption()
    {
        ChangeLanguage(_gameOptions.language);
    }

    /// <summary>
    /// Appends without checking for duplicates, and nothing here removes entries. ChangeLanguage
    /// calls UpdateLanguage on each entry, so a duplicate is updated twice.
    /// </summary>
    public void RegisterGameObjectLocalization(GameObjectLocalization goLoc)
    {
        gameObjectLocalizations.Add(goLoc);
    }

    #endregion

    #region UnlockedItems

    public void LoadUnlockedItems(System.Action<UnlockedItems> OnUnlockedItemsLoadedCallback)
    {
        // The wrapper stores the result first and then invokes the optional caller callback with
        // the same value. That value may be null even when the held items are kept.
        Singleton<DataManager>.Instance.LoadUnlockedItemsFromDisk(new System.Action<UnlockedItems>
                ((UnlockedItems unlockedItems) =>
        {
            OnUnlockedItemsLoaded(unlockedItems);
            OnUnlockedItemsLoadedCallback?.Invoke(unlockedItems);
        }));
    }

    /// <summary>
    /// A null load keeps the items already held, and creates a default set only when none exist.
    /// </summary>
    private void OnUnlockedItemsLoaded(UnlockedItems loadedUnlockedItems)
    {
        if (loadedUnlockedItems != null)
        {
            UnlockedItems = loadedUnlockedItems;
        }
        else
        {
            if(UnlockedItems == null)
            {
                Debug.Log("WARNING - all the unlocked data was null, creating default UnlockedItems object - this should not " +
                    "occur ");

                UnlockedItems = new UnlockedItems();

            }
        }
    }

    public void SaveUnlockedItems(System.Action<bool> OnUnlockedItemsSaved)
    {
        Singleton<DataManager>.Instance.SaveUnlockedItemsToDisk(UnlockedItems, OnUnlockedItemsSaved);
    }

    #endregion
}
