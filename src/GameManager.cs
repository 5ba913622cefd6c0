using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EpicTransition;
using Rewired;
using LORNEMEX_CrossPlatformAdapter;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds all the 'conductor' level logic for the arena.
/// Controlls the flow of rounds and matches, as well as managing cleanup.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    public enum GameState
    {
        Menu,
        Playing,
        Paused,
        TransitionOut,
        TransitionIn,
        Loading
    }

    public bool canPlatformSaveGifs;
    public GameState gameState;
    public bool testMode;
    public bool abortLoading;

    [Header("Characters")]
    public Character[] characters;

    public List<CharacterType> demoCharacters;

    public List<CharacterType> dlcOneCharacters;

    public List<CharacterType> dlcTwoCharacters;

    public Dictionary<int, Color[]> characterColors = new Dictionary<int, Color[]>();

    public Color[] char0colours = new Color[] { new Color(1, 0.42f, 0.42f),
                                                new Color(1, 0.42f, 0.42f),
                                                new Color(0.7f, 0.42f, 1f) };
    public Color[] char1colours = new Color[] { new Color(1, 0.81f, 0.42f),
                                                new Color(1, 0.81f, 0.42f),
                                                new Color(0.53f, 0.4f, 0.95f) };
    public Color[] char2colours = new Color[] { new Color(0.64f, 0.9f, 0.38f),
                                                new Color(1, 0.71f, 0.42f),
                                                new Color(0.52f, 0.7f, 0.95f) };
    public Color[] char3colours = new Color[] { new Color(0.51f, 0.53f, 1f),
                                                new Color(1, 0.58f, 0.48f),
                                                new Color(0.51f, 0.53f, 1f) };
    public Color[] char4colours = new Color[] { new Color(1, 0.42f, 0.42f),
                                                new Color(1, 0.42f, 0.42f),
                                                new Color(0.7f, 0.42f, 1f) };
    public Color[] char5colours = new Color[] { new Color(1, 0.81f, 0.42f),
                                                new Color(1, 0.81f, 0.42f),
                                                new Color(0.53f, 0.4f, 0.95f) };

    public Dictionary<CharacterType, string> characterNames = new Dictionary<CharacterType, string>()
    {
        { CharacterType.None, "character_none" },
        // starter block
        { CharacterType.Eggplant, "character_eggplant" },
        { CharacterType.Avocado, "character_avocado" },
        { CharacterType.Banana, "character_banana" },
        { CharacterType.Milk, "character_milk" },
        { CharacterType.Watermelon, "character_watermelon" },
        { CharacterType.Donut, "character_donut" },
        { CharacterType.Coffee, "character_coffee" },
        // second block
        { CharacterType.PaddlePop, "character_icecream" },
        { CharacterType.Bacon, "character_bacon" },
        { CharacterType.Bread, "character_bread" },
        { CharacterType.Carrot, "character_carrot" },
        { CharacterType.Sushi, "character_sushi" },
        { CharacterType.Ramen, "character_ramen" },
        { CharacterType.HotSauce, "character_hotsauce" },
        // first dlc
        { CharacterType.Burger, "character_burger" },
        { CharacterType.Pineapple, "character_pineapple" },
        { CharacterType.BubbleTea, "character_bubbletea" },
        { CharacterType.Chips, "character_chips" },
        { CharacterType.Jelly, "character_jelly" },
        { CharacterType.SaltAndPepper, "character_saltandpepper" },
        { CharacterType.Grapes, "character_grapes" },
        { CharacterType.Chocolate, "character_chocolate" }
    };

    [SerializeField]
    private Hat[] hatLibrary;

    public Color goldenDiscColor;

    public Color hazardColor;
    
    IEnumerator playersLeftStandingRoutine;
    IEnumerator killAllDecoysRoutine;
    bool isKillingAllDecoys;
    
    [Header("Round")]
    public Player playerPrefab;
    public Disc discPrefab;
    public Decoy decoyPrefab;
    public Javelin javelinPrefab;
    public List<Player> players = new List<Player>();
    public List<Disc> activeDiscs = new List<Disc>();
    public List<GameObject> activeExplosives = new List<GameObject>(128);
    public List<GameObject> activeFires = new List<GameObject>();
    public List<GameObject> activeSlimes = new List<GameObject>();
    public List<Decoy> activeDecoys = new List<Decoy>();
    public PowerupBar[] powerupBars = new PowerupBar[6];
    public HintBar[] hintBars = new HintBar[6];
    public AlertBar[] alertBars = new AlertBar[6];
    public SeekAttemptBar seekAttemptBar;
    public List<Enemy> enemies = new List<Enemy>();
    public int roundNumber;
    public int spawnPointOffset;
    public GIFRecorder gifRecorder;

    // round timers and features
    public float roundTimer = 0f;
    public float matchTimer = 0f;
    public bool suddenDeathStarted = false;
    public float goldenGoalScore = 0f;
    private Player lastGoldenPlayer = null;
    public bool decoysInMatch = false;
    private int seekerIndex = 0;
    private float hideTimer = 0f;
    private float seekTimer = 0f;
    private float hideDuration = 10f;
    public Player lastHiderKilled = null;

    #region Powerups
    [Header("Powerups")]
    public GameObject powerupPrefab;

    public List<GameObject> spawnedPowerups = new List<GameObject>();

    public LayerMask layersToAvoidWhenSpawningClose;

    public LayerMask layersToAvoidWhenSpawningFar;

    #endregion

    #region Spawnable Objects
    [Header("Spawnable objects")]
    public GameObject discTrailPrefab;

    public Explosion explosionPrefab;

    public Explosion explosionFreezePrefab;
    
    public Explosion explosionFirePrefab;
    #endregion

    #region Particles
    [Header("Particles")]
    public VFXRico VFXRico;

    public VFXRico newVFXRico;

    public GameObject impactLine;

    public GameObject impactLineMini;
    #endregion

    #region Scoring
    [Header("Scoring")]
    public Player lastPlayerStanding;

    public Dictionary<int, MatchScore> matchScores = new Dictionary<int, MatchScore>();

    public List<int> matchWinners = new List<int>();

    public Dictionary<int, int> crowns = new Dictionary<int, int>();

    public List<CharacterType> nextCharactersToUnlock = new List<CharacterType>();

    public List<KeyValuePair<CharacterType, HatType>> nextHatsToUnlock = new List<KeyValuePair<CharacterType, HatType>>();
    #endregion

    #region UI
    [Header("UI")]
    private UnityEngine.UI.Text UIHelperText;

    public GameObject[] controllers = new GameObject[6];

    public GameObject UIGameplay;

    public GameObject UIPowerupCanvasPrefab;

    public GameObject UIOffscreenPointer;

    public UICircleWipe transitionCircleWipe;

    public UICircleWipe victoryCircleWipe;

    #region Debug
    private bool loadLevelCheatPressed = false;
    private bool loadLevelCheatFirstNumberPressed = false;
    private List<int> loadLevelNumbers = new List<int>(2);
    public Canvas levelNumberCanvas;
    public UnityEngine.UI.Text levelNumberText;
    #endregion
    #endregion

    private AchievementManager achievementManager;
    
    // for timing how long controllers have been disconnected for
    static float disconnectedControllerCheckDelay = 1f;
    float disconnectedControllerTimestamp = 0f;
    bool checkForDisconnectedControllers = false;

    IEnumerator spawnGoldenDiscRoutine;

    GameState lastState;
    IEnumerator pauseRecordingRoutine;

    /// <summary>
    /// The total amount of time the Seeker character has to kill the Hider characters
    /// </summary>
    private float SeekDuration => Singleton<SettingsManager>.Instance.MatchSettings.hideAndSeekTimeLimit switch
    {
        HideAndSeekTimeLimit.Short => 30,
        HideAndSeekTimeLimit.Medium => 55,
        HideAndSeekTimeLimit.Long => 130,
        _ => 50
    };

    /// <summary>
    /// Is the game in the Hider's hiding phase
    /// </summary>
    public bool IsInHidingPhase => Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && hideTimer < hideDuration;
    /// <summary>
    /// Is the game in the Seeker's seeking phase
    /// </summary>
    public bool IsInSeekingPhase => Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && hideTimer >= hideDuration && seekTimer < SeekDuration;
    /// <summary>
    /// Is the game in the reveal phase (after the seeking phase)
    /// </summary>
    public bool IsInRevealPhase => Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && hideTimer >= hideDuration && seekTimer >= SeekDuration;
    
    bool GetButtonDownAllPlayers(string name) {
        IList<Rewired.Player> rewiredPlayers = ReInput.players.Players;

        for (int i = 0; i < rewiredPlayers.Count; i++)
        {
            if (rewiredPlayers[i].GetButtonDown(name))
            {
                return true;
            }
        }

        return false;
    }

    float GetAxisAllPlayers(string name)
    {
        IList<Rewired.Player> rewiredPlayers = ReInput.players.Players;

        for (int i = 0; i < rewiredPlayers.Count; i++)
        {
            if (Mathf.Abs(rewiredPlayers[i].GetAxis(name)) > 0.1f)
            {
                return rewiredPlayers[i].GetAxis(name);
            }
        }

        return 0f;
    }

    /// <summary>
    /// Called when a controller connection state is changed for a player
    /// </summary>
    /// <param name="args"></param>
    void OnControllerConnected(ControllerStatusChangedEventArgs args) {
        // Platform checks come after the pause so Switch and Xbox still pause but show no alert
        // menu here.
        Debug.Log(args.controller.hardwareName);

        // automatically pause play when controller is connected or disconnected
        if (gameState == GameState.Playing || gameState == GameState.TransitionIn || gameState == GameState.TransitionOut)
        {
            Singleton<UIManager>.Instance.Pause();
        }

        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch || Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Xbox)
        {
            return;
        }

        UIMenuBase currentMenu = Singleton<UIManager>.Instance.GetCurrentMenu();

        // if the currently active menu is an alert menu, pop it 
        // (probably because we had just disconnected the controller and this is an immediate reconnection after)
        if (currentMenu != null && currentMenu.MenuID == UIMenuBase.MenuType.Alert && currentMenu is UIMenuAlert)
        {
            // need to clear remaining events reference
            currentMenu.Init();
            (currentMenu as UIMenuAlert).ControllerConnected();
        }
        else
        {
            UIMenuBase alertMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Alert);
            Singleton<UIManager>.Instance.AddOverlayMenu(alertMenu);
            if (alertMenu is UIMenuAlert)
            {
                (alertMenu as UIMenuAlert).ControllerConnected();
            }
        }
    }

    /// <summary>
    /// Called when a controller connection state is changed for a player
    /// </summary>
    /// <param name="args"></param>
    void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // Switch only records when the first disconnect happened; Update handles it after a delay.
        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
        {
            if (!checkForDisconnectedControllers)
            {
                disconnectedControllerTimestamp = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
                checkForDisconnectedControllers = true;
            }

            return;
        }

        if (gameState == GameState.Loading)
        {
            // ignore for now and assume the game will update once we try to start/select something
            return;
        }

        // automatically pause play when controller is connected or disconnected
        if (gameState == GameState.Playing || gameState == GameState.TransitionIn || gameState == GameState.TransitionOut)
        {
            Singleton<UIManager>.Instance.Pause();
        }

        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Xbox)
        {
            return;
        }

        UIMenuBase alertMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Alert);

        Singleton<UIManager>.Instance.AddOverlayMenu(alertMenu);

        if (alertMenu is UIMenuAlert)
        {
            (alertMenu as UIMenuAlert).ControllerDisconnected();
        }
    }

    public void OnGameOverlayActivated()
    {
        // automatically pause play when controller is connected or disconnected
        if (gameState == GameState.Playing || gameState == GameState.TransitionIn || gameState == GameState.TransitionOut)
        {
            Singleton<UIManager>.Instance.Pause();
        }

        // disable all input to buttons during Steam overlay
        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
    }

    public void OnGameOverlayClosed()
    {
        // re-enable input to buttons after Steam overlay closed
        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
    }

    /// <summary>
    /// Check that the Rewired player has at least one joystick of a known hardware type
    /// </summary>
    /// <returns></returns>
    public bool DoesPlayerHaveValidJoystick(Rewired.Player rewiredPlayer)
    {
        if (rewiredPlayer == null)
        {
            return false;
        }
            
        if (rewiredPlayer.controllers.joystickCount > 0)
        {
            // An empty hardware GUID means an unknown device; its joysticks are cleared so a
            // replacement can be assigned.
            if (rewiredPlayer.controllers.Joysticks[0].hardwareTypeGuid == System.Guid.Empty)
            {
                Debug.Log("Unknown controller detected");
                // clear for updates when controller is potentially replaced
                rewiredPlayer.controllers.ClearControllersOfType(ControllerType.Joystick);

                return false;
            }
            
            return true;
        }

        return false;
    }

    void Start()
    {
        // initialize some stuff that the frontend needs, since the frontend is now directly loaded without the loading scene
        if (!SceneManager.GetSceneByName("LoadingScene").isLoaded)
        {
            if (Singleton<SettingsManager>.Instance == null)
            {
                gameObject.AddComponent<SettingsManager>();
            }

            if (Singleton<DataManager>.Instance == null)
            {
                gameObject.AddComponent<DataManager>();
            }

            StartCoroutine(DelayedStart());
        }
    }

    IEnumerator DelayedStart()
    {
        Singleton<DataManager>.Instance.LoadPlatformData();
        Singleton<SettingsManager>.Instance.LoadOptions(null);
        Setup();
        
        // setup UIManager after Setup() above, because SettingsManager creates a new UIManager
        yield return null;
        Singleton<UIManager>.Instance.Init();
    }

    /// <summary>
    /// Sets up optimized references/data stores and warms up several object pools for performance reasons.
    /// </summary>
    public void Setup()
    {
        // Turns off automatic transform syncing for 2D physics, so moved transforms reach physics
        // only on the next sync.
        Physics2D.autoSyncTransforms = false;

        ResetRewired();
        
        Singleton<DecalManager>.Instance.Setup();
        Singleton<ParticleManager>.Instance.Setup();

        playersLeftStandingRoutine = CheckPlayersLeftStanding();

        if (!testMode)
            gifRecorder = Singleton<Camera3D>.Instance.GetComponent<GIFRecorder>();

        if (!Singleton<SettingsManager>.Instance.trailerMode)
            levelNumberCanvas.enabled = false;

        // Dictionary.Add throws on duplicate keys, so Setup must run only once per GameManager.
        characterColors.Add(0, char0colours);
        characterColors.Add(1, char1colours);
        characterColors.Add(2, char2colours);
        characterColors.Add(3, char3colours);
        characterColors.Add(4, char4colours);
        characterColors.Add(5, char5colours);

        powerupBars = UIGameplay.GetComponentsInChildren<PowerupBar>();
        foreach (var powerupBar in powerupBars)
        {
            powerupBar.IsDisplayed = false;
        }
        hintBars = UIGameplay.GetComponentsInChildren<HintBar>();
        alertBars = UIGameplay.GetComponentsInChildren<AlertBar>();

        // apply settings now that everything is setup
        Singleton<SettingsManager>.Instance.ApplySoundOptions();
        Singleton<SettingsManager>.Instance.ApplyControllerOptions();
        Singleton<SettingsManager>.Instance.ApplyKeyBindings();

        // warm up cache
        VFXRico.CreatePool(36); // 3x the current maximum of 12 concurrent rico effects
        impactLine.CreatePool(12);
        impactLineMini.CreatePool(12);
        // Pool sizes set the maximum preloaded count; more than this would create new objects
        // during play.
        discPrefab.CreatePool(72); // 9 discs * 8 players shouldn't need more than this
        discTrailPrefab.CreatePool(72);
        explosionPrefab.CreatePool(72);
        explosionFirePrefab.CreatePool(72);
        explosionFreezePrefab.CreatePool(72);

        decoyPrefab.CreatePool(6); // max of 6 decoys at a time in this game

        // one initial pool for each character (these are pretty heavy objects, so doing it as few times as needed)
        foreach (var character in characters)
        {
            // shared pool for players and decoys
            character.CreatePool(6); 
        }
            
        victoryCircleWipe.Reset();
        transitionCircleWipe.Reset();

        canPlatformSaveGifs = true;

        achievementManager = gameObject.AddComponent<SteamAchievementManager>();

        gameObject.AddComponent<SteamUpdater>();

        // end of frontend load
        System.GC.Collect(); 
    }

    public void ResetRewired()
    {
        // Subscribing again adds a second handler; OnDisable removes only one pair.
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }
    
    public void ResetGame()
    {
        if (gameState == GameState.Loading)
        {
            abortLoading = true;

            StartCoroutine(ResetGameAfterLoadComplete());
        }
        else
        {
            CompleteResetGame();
        }
    }

    /// <summary>
    /// To be run once the level (if any) has been successfully aborted and it's safe to reset the game without breaking things
    /// </summary>
    IEnumerator ResetGameAfterLoadComplete()
    {
        // wait until the current level load has been aborted
        while (abortLoading && gameState == GameState.Loading)
        {
            yield return null;
        }

        abortLoading = false;

        CompleteResetGame();
    }

    void CompleteResetGame()
    {
        Singleton<LevelManager>.Instance.StopAllCoroutines();
        ExitMatch();
        CleanUpPlayers();
        Singleton<UIManager>.Instance.PopAllMenus();
        Singleton<UIManager>.Instance.uiLoadingOverlay.Close();
        Unpause();
        gameState = GameState.Menu;

        // refresh data
        Singleton<DataManager>.Instance.LoadPlatformData();
        Singleton<SettingsManager>.Instance.LoadSystemLanguage();
        Singleton<SettingsManager>.Instance.ApplySoundOptions();
        Singleton<SettingsManager>.Instance.ApplyGraphicsOptions();
        Singleton<SettingsManager>.Instance.ApplyControllerOptions();

        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;

        Singleton<UIManager>.Instance.Init();
        // Stops this object's coroutines last, including any reset-wait coroutine that called
        // this.
        StopAllCoroutines();
    }

    void Update()
    {
        // for dev testing
        if (Singleton<SettingsManager>.Instance.debugMode)
        {
            if (Input.GetKeyDown(KeyCode.M))
            {
                StartCoroutine(SkipToNextLevel());
            }

            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.H))
                {
                    Singleton<SettingsManager>.Instance.limitSeekAttempts = !Singleton<SettingsManager>.Instance.limitSeekAttempts;
                    Debug.Log($"Limit seek attempts: {Singleton<SettingsManager>.Instance.limitSeekAttempts}");
                }
            }

            if (Input.GetKey(KeyCode.BackQuote))
            {
                if (!levelNumberCanvas.enabled)
                {
                    levelNumberCanvas.enabled = true;
                    levelNumberText.text = Singleton<LevelManager>.Instance.GetCurrentLevelIndex().ToString();
                }
            }
            else
            {
                levelNumberCanvas.enabled = false;
            }
            
            if (Input.GetKeyDown(KeyCode.Insert))
            {
                UIMenuUnlocked menu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Unlocked) as UIMenuUnlocked;
                menu.UnlockHat(new KeyValuePair<CharacterType, HatType>(CharacterType.Bacon, HatType.Glasses));
                Singleton<UIManager>.Instance.AddOverlayMenu(menu);
            }

            if (Input.GetKeyDown(KeyCode.H))
            {
                Debug.Log("Unlocking all hats...");

                int unlockedHatCount = 0;

                while (UnlockHat())
                {
                    unlockedHatCount++;
                }
                Debug.Log($"Unlocked {unlockedHatCount} hats");
            }

            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                Debug.Log("Saving unlocked items to disk...");

                Singleton<SettingsManager>.Instance.SaveUnlockedItems(null);
            }
        }

        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
        {
            // Switch has a proper controller-disconnected notification event -- dont show controller in system applet until after a reasonable ammount of time has passed, since the notification event is a better method of checking
            if (checkForDisconnectedControllers && gameState != GameState.Loading && Singleton<TimeKeeper>.Instance.TimeSinceUnscaled(disconnectedControllerTimestamp) >= disconnectedControllerCheckDelay)
            {
                checkForDisconnectedControllers = false;

                for (int i = 0; i < ReInput.players.playerCount; i++)
                {
                    if (ReInput.players.GetPlayer(i).controllers.joystickCount == 0)
                    {
                        // show joy-cons system applet
                        UIMenuBase currentMenu = Singleton<UIManager>.Instance.GetCurrentMenu();

                        // automatically pause play when controller is connected or disconnected
                        if (gameState == GameState.Playing || gameState == GameState.TransitionIn || gameState == GameState.TransitionOut)
                        {
                            Singleton<UIManager>.Instance.Pause();
                        }
                        else if (currentMenu != null &&
                                 currentMenu.MenuID != UIMenuBase.MenuType.Instructions &&
                                 currentMenu.MenuID != UIMenuBase.MenuType.Pause &&
                                 currentMenu.MenuID != UIMenuBase.MenuType.RoundEnd &&
                                 currentMenu.MenuID != UIMenuBase.MenuType.RoundTitles)
                        {
                            // if we're currently in a menu, don't allow the system applet overlay to be triggered
                            break;
                        }

                        // pass the player count in case of re-connection
                        bool didOpenApplet = Singleton<UIManager>.Instance.ShowSwitchControllerApplet(ReInput.controllers.joystickCount > 4 ? 6 : 4);

                        if (didOpenApplet && currentMenu != null)
                        {
                            // update button prompts to fix layout
                            // (Rewired doesn't seem to be notified that the device was disconnected, so the buttons don't update automatically)
                            currentMenu.UpdateMasterButtonPrompts();
                        }

                        // the check of whether the player is approved to use the applet is made after the applet is opened, so might not happen here
                        break;
                    }
                }
            }
        }

        // round timers
        if (gameState == GameState.Playing)
        {
            roundTimer += Time.deltaTime;
            // Sudden death only starts in DeathMatch mode on a non-tutorial level with more than one
            // opponent left, and once per round; the boundary stops shrinking when under 2 remain.
            if (roundTimer > Singleton<SettingsManager>.Instance.MatchSettings.suddenDeathTime
                && !suddenDeathStarted
                && Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch
                && Singleton<LevelManager>.Instance.level != null
                && !Singleton<LevelManager>.Instance.level.isTutorialLevel
                && !Singleton<LevelManager>.Instance.isLevelBoundaryShrinking
                && OpponentsLeftStandingNow() > 1)
            {
                suddenDeathStarted = true;
                Singleton<LevelManager>.Instance.StartShrinkingLevelBoundary(Singleton<LevelManager>.Instance.GetRandomPointInLevelBounds());
            }

            if (Singleton<LevelManager>.Instance.isLevelBoundaryShrinking && OpponentsLeftStandingNow() < 2)
            {
                Singleton<LevelManager>.Instance.StopShrinkingLevelBoundary();
            }

            // The three phase checks run in order in one frame, so the seeking timer can start the
            // same frame the hiding phase ends.
            if (IsInHidingPhase)
            {
                hideTimer += Time.deltaTime;

                // Hide timer ("hide 5")
                Singleton<UIManager>.Instance.SetSeekTimer((hideDuration - hideTimer) + 1, 6f, players.Where(x => x.IsHider).ToList());

                if (hideTimer >= hideDuration)
                {
                    foreach (var player in players)
                    {
                        // Hiders still visible when hiding ends are stopped and forced into
                        // disguise, with a long disguise time.
                        if (player.IsHider && !player.IsHidden && player.actorState == Actor.ActorState.Alive)
                        {
                            player.velocity = Vector2.zero;
                            player.IsDisguised = true;
                            player.timeInCurrentDisguise = 100f;
                        }
                    }
                    // Do this event as a coroutine, since it happens at a really specific time and we need to wait for a few frames sometimes
                    StartCoroutine(StartSeekingPhase());
                }
            }

            if (IsInSeekingPhase)
            {
                seekTimer += Time.deltaTime;

                // Seek timer ("seek 5")
                Singleton<UIManager>.Instance.SetSeekTimer((SeekDuration - seekTimer) + 1, targetPoints: 11, flashPlayers: players.Where(x => x.IsSeeker).ToList());

                // HidersWin sets seekTimer to SeekDuration, which leaves the seeking phase and
                // enters reveal.
                if (seekTimer >= SeekDuration)
                {
                    HidersWin();
                    if (Singleton<SettingsManager>.Instance.limitSeekAttempts) seekAttemptBar.HideSeekAttemptBar();
                }
            }

            if (IsInRevealPhase)
            {
                Singleton<UIManager>.Instance.HideSeekTimer();
            }
        }

        // Showcase mode exits on any of these actions; otherwise a new Start press can take over a
        // bot, but only during play.
        if (gameState == GameState.Playing || gameState == GameState.TransitionOut || gameState == GameState.TransitionIn)
        {
            // check for unclaimed inputs and give them to any available AIs
            if (Singleton<SettingsManager>.Instance.showcaseMode)
            {
                for (int i = 0; i < ReInput.players.playerCount; i++)
                {
                    if (ReInput.players.GetPlayer(i).GetButtonDown(RewiredConsts.Action.Start)
                        || ReInput.players.GetPlayer(i).GetButtonDown(RewiredConsts.Action.Dash)
                        || ReInput.players.GetPlayer(i).GetButtonDown(RewiredConsts.Action.Swipe)
                        || ReInput.players.GetPlayer(i).GetButtonDown(RewiredConsts.Action.Throw))
                    {
                        Singleton<UIManager>.Instance.ExitShowcase();
                        return;
                    }
                }
            }
            else if (Singleton<SettingsManager>.Instance.numBots > 0 && gameState == GameState.Playing)
            {
                for (int i = 0; i < ReInput.players.playerCount; i++)
                {
                    if (ReInput.players.GetPlayer(i).GetButtonDown("Start"))
                    {
                        // we only need to check that the Rewired player isn't already represented in the arena
                        if (!IsRewiredPlayerAlreadyAssigned(ReInput.players.GetPlayer(i)))
                        {
                            PlayerAI aiController = FindAvailableAI();
                            if (aiController != null)
                            {
                                StartCoroutine(TakeOverAI(aiController, ReInput.players.GetPlayer(i)));
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Humans are matched by their RewiredController; bots have none and never match.
    /// </summary>
    bool IsRewiredPlayerAlreadyAssigned(Rewired.Player rewiredPlayer)
    {
        {
            for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
            {
                RewiredController controller = Singleton<GameManager>.Instance.players[i].GetComponent<RewiredController>();
                if (controller != null && controller.rewiredPlayer == rewiredPlayer)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Attempt to locate a player (by priority): 
    /// 1) A bot that is still alive,
    /// 2) Other Bot (whichever one is found first) 
    /// </summary>
    /// <returns></returns>
    PlayerAI FindAvailableAI()
    {
        // Living bots come first so a joining player takes over a bot still in the round.
        PlayerAI result;

        // first find any living bots
        {
            for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
            {
                result = Singleton<GameManager>.Instance.players[i].GetComponent<PlayerAI>();
                if (result != null && Singleton<GameManager>.Instance.players[i].actorState == Actor.ActorState.Alive)
                {
                    return result;
                }
            }
        }

        // then try any other bots as a last resort
        {
            for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
            {
                result = Singleton<GameManager>.Instance.players[i].GetComponent<PlayerAI>();
                if (result != null)
                {
                    return result;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Waits a frame so the Start press that triggered this does not also count as input for the
    /// taken-over player; also waits out any pause.
    /// </summary>
    IEnumerator TakeOverAI(PlayerAI aiController, Rewired.Player rewiredPlayer)
    {
        // wait until next frame so inputs await processing
        yield return null;

        // don't continue until we've resumed from a potential pause being triggered before the next update loop
        while (gameState == GameState.Paused) yield return null;

        // assume control from AI
        aiController.gameObject.AddComponent<RewiredController>();
        aiController.gameObject.GetComponent<RewiredController>().rewiredID = rewiredPlayer.id;
        aiController.GetComponent<Player>().DropInPlayer();

        // remove the old AI controller, since new player is controlling
        aiController.RemoveComponent();

        // Keeps the bot and human counts in step with the takeover.
        Singleton<SettingsManager>.Instance.numBots -= 1;
        Singleton<SettingsManager>.Instance.numPlayers += 1;
    }

    // called from Disc class, or when a hazard touches a Player
    public void UpdateGoldenDiscScore(Player player, float playerScore, bool isHoldingGoldenDisc)
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc && gameState == GameState.Playing)
        {
            // Reaching goldenGoalScore scores a point; otherwise each handover of the golden disc
            // to a new holder lowers the target by 2%, down to goalTimeMin.
            if (playerScore >= goldenGoalScore)
            {
                AddGoldenDiscPoint(player);
            }
            else if (isHoldingGoldenDisc && player != lastGoldenPlayer)
            {
                // Example: a goal of 10 becomes 9.8 after one handover, 9.604 after two.
                if (lastGoldenPlayer != null && goldenGoalScore > SettingsManager.goalTimeMin)
                {
                    goldenGoalScore = Mathf.Max(goldenGoalScore * 0.98f, SettingsManager.goalTimeMin);
                }
                lastGoldenPlayer = player;
            }
        }
    }

    // called from UI 'back out of match' button
    public void ExitMatch()
    {
        CleanUpRound();
        Singleton<LevelManager>.Instance.UnloadCurrentLevel();

        // restore timescale after startup
        Singleton<TimeKeeper>.Instance.ResetTimeScale();
    }
    
    public Character GetCharacterPrefab(CharacterType type)
    {
        for (int i = 0; i < characters.Length; i++)
        {
            if (characters[i].characterType == type)
            {
                return characters[i];
            }
        }

        Debug.LogError("Character " + type + " prefab not found");
        return null;
    }

    #region DLC

    /// <summary>
    /// Looks up installation by the enum name, so DLC IDs must keep names matching the platform DLC
    /// names.
    /// </summary>
    public bool IsDLCUnlocked(DownloadableContentID dlcID, bool debugLog = false)
    {
        if (dlcID == DownloadableContentID.None)
        {
            // should always be true for everyone
            return true;
        }

        string dlcName = Enum.GetName(typeof(DownloadableContentID), dlcID);

        if (dlcName == null)
        {
            return false;
        }
        
        return BelveNix.DlcPlatformManager.Instance.IsInstalled(dlcName, debugLog);
    }

    /// <summary>
    /// Slightly different check here, this time we're checking whether we should *lock* dlc hats or characters based on whether the player has *removed* the dlc
    /// </summary>
    public void UnlockDLCItems()
    {
        if (IsDLCUnlocked(DownloadableContentID.FreshFlavorsPack, true))
        {
            // loop through all hats in the library
            for (int i = 0; i < hatLibrary.Length; i++)
            {
                if (hatLibrary[i].dlcID == DownloadableContentID.FreshFlavorsPack)
                {
                    // this hat is part of the first dlc, so check each character
                    for (int j = 0; j < characters.Length; j++)
                    {
                        // call this function return whether the hats should be unlocked
                        if (CanCharacterWearHat(characters[j].characterType, hatLibrary[i].hatType))
                        {
                            // this hat can be worn, unlock it for this character
                            UnlockHatForCharacter(characters[j].characterType, hatLibrary[i].hatType, false);
                        }
                    }
                }
            }

            // loop through all characters
            for (int i = 0; i < characters.Length; i++)
            {
                // first check if the character is unlocked (these are saved between sessions)
                if (!Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Contains(characters[i].characterType))
                {
                    // check if character is dlc
                    if (dlcOneCharacters.Contains(characters[i].characterType))
                    {
                        // add the character
                        Debug.Log("Unlocking DLC character " + characters[i].characterType);
                        Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Add(characters[i].characterType);
                        // tag this character as a 'new unlock' so it gets highlighted in the UI (only once)
                        Singleton<SettingsManager>.Instance.UnlockedItems.newCharactersToHighlight.Add(characters[i].characterType);
                    }
                }
            }
        }
        else
        {
            // loop through the saved character hat data
            for (var i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
            {
                // loop through each hat (start from the top as we're removing items)
                for (int j = Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count - 1; j >= 0; j--)
                {
                    CharacterType charID = Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType;
                    
                    // call this function return whether the hats should be unlocked
                    if (!CanCharacterWearHat(charID, (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j]))
                    {
                        // this hat cannot be worn, remove it
                        Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.RemoveAt(j);
                    }
                }
            }
        }
        
        if (IsDLCUnlocked(DownloadableContentID.JustDessertsPack, true))
        {
            // loop through all characters
            for (int i = 0; i < characters.Length; i++)
            {
                // first check if the character is unlocked (these are saved between sessions)
                if (!Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Contains(characters[i].characterType))
                {
                    // check if character is dlc
                    if (dlcTwoCharacters.Contains(characters[i].characterType))
                    {
                        // add the character
                        Debug.Log("Unlocking DLC character " + characters[i].characterType);
                        Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Add(characters[i].characterType);
                        // tag this character as a 'new unlock' so it gets highlighted in the UI (only once)
                        Singleton<SettingsManager>.Instance.UnlockedItems.newCharactersToHighlight.Add(characters[i].characterType);
                    }
                }
            }
        }
    }

    #endregion

    #region Character utilities

    /// <summary>
    /// Demo mode only allows demo characters; DLC characters depend on the installed pack, not
    /// saved unlocks.
    /// </summary>
    public bool IsCharacterUnlocked(CharacterType type)
    {
        if (Singleton<SettingsManager>.Instance.demoMode)
        {
            return demoCharacters.Contains(type);
        }
        else if (dlcOneCharacters.Contains(type))
        {
            if (IsDLCUnlocked(DownloadableContentID.FreshFlavorsPack))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if (dlcTwoCharacters.Contains(type))
        {
            if (IsDLCUnlocked(DownloadableContentID.JustDessertsPack))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Contains(type);
        }
    }

    /// <summary>
    /// Determines whether this character is considered a DLC item (whether or not it has been unlocked)
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    bool IsCharacterInDLC(CharacterType type)
    {
        if (dlcOneCharacters.Contains(type))
        {
            return true;
        }
        else if (dlcTwoCharacters.Contains(type))
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Hat utilities

    public Hat GetHat(HatType targetHatType)
    {
        for (int i = 0; i < hatLibrary.Length; i++)
        {
            if (hatLibrary[i].hatType == targetHatType)
            {
                return hatLibrary[i];
            }
        }

        return null;
    }

    public bool IsHatUnlockedForCharacter(CharacterType characterType, HatType hatType)
    {
        // Characters with no saved entry are treated as having no hats.
        UnlockedCharacterHats characterHats = Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.FirstOrDefault(x => x.characterType == characterType);
        if (characterHats == null)
        {
            return false;
        }
        return characterHats.unlockedHats.Contains((int)hatType);
    }

    /// <summary>
    /// Stops at the first entry for the character; an already unlocked hat returns without saving.
    /// saveData false leaves saving to the caller when several hats are unlocked.
    /// </summary>
    public void UnlockHatForCharacter(CharacterType characterType, HatType hatType, bool saveData = true)
    {
        bool foundCharType = false;

        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            // if the saved character matches the target character, check if we need to add it
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                foundCharType = true;

                // if the array doesn't contain the hat, add it
                if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Contains((int)hatType))
                {
                    // target hat is already unlocked, exit this function
                    return;
                }
                else
                {
                    Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Add((int)hatType);

                    // add hat type to global list
                    if (!Singleton<SettingsManager>.Instance.UnlockedItems.hatTypesUnlockedSoFar.Contains((int)hatType))
                    {
                        Singleton<SettingsManager>.Instance.UnlockedItems.hatTypesUnlockedSoFar.Add((int)hatType);
                    }

                    if (saveData)
                    {
                        Singleton<SettingsManager>.Instance.SaveUnlockedItems(success => {
                            Debug.Log("WARNING - Finished saving unlocked items data with result: " + success + " ");
                        });
                    }
                    else
                    {
                        // (it's run saving across multiple hats below the unlock threshold for a character, calling
                        // all at once for efficiency)
                    }

                    return;
                }
            }
        }

        // When the character has no entry, a new one is added with this hat; hatTypesUnlockedSoFar
        // is not updated and nothing is saved here.
        if (!foundCharType)
        {
            // if no character type found, add it - this shouldn't happen because we assign the 'none' hat go all character types, but just checking for resilience
            Debug.Log("Character type " + characterType + " not found in save file, adding character type");
            Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Add(new UnlockedCharacterHats(characterType));
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count - 1].characterType == characterType)
            {
                Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count - 1].unlockedHats.Add((int)hatType);
            }
        }
    }

    /// <summary>
    /// On Switch only wearable hats are counted; elsewhere the raw saved count is returned,
    /// including hats that cannot be worn.
    /// </summary>
    public int NumHatsUnlockedForCharacter(CharacterType characterType)
    {
        // on switch, only count hats the player is allowed to use
        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
        {
            int numHats = 0;

            for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
            {
                // if the saved character matches the target character, check if we need to add it
                if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
                {
                    for (int j = 0; j < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i]
                             .unlockedHats.Count; j++)
                    {
                        if (CanCharacterWearHat(characterType,
                                (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i]
                                    .unlockedHats[j]))
                        {
                            numHats += 1;
                        }
                    }

                    break;
                }
            }

            return numHats;
        }
        else
        {
            UnlockedCharacterHats characterHats =
                Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.FirstOrDefault(x =>
                    x.characterType == characterType);

            if (characterHats != null && characterHats.unlockedHats != null)
            {
                return characterHats.unlockedHats.Count;
            }

            // fallback
            return 0;
        }

    }

    public bool CanCharacterWearHat(CharacterType characterType, HatType hatType)
    {
        
        // assert that this hat is equippable
        if (hatType == HatType.Crown)
        {
            Debug.LogWarning("Don't equip crowns using CanCharacterWearHat() check!");
            return false;
        }
        
        // base case
        if (hatType == HatType.None)
        {
            return true;
        }
        
        // get the full hat data
        Hat targetHat = GetHat(hatType);

        if (targetHat == null)
        {
            return false;
        }

        // check banned hats
        if (targetHat.bannedCharacters.Contains(characterType))
        {
            return false;
        }

        // dlc check
        if (!IsDLCUnlocked(targetHat.dlcID))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the next wearable hat after currentHat in saved order, or None when currentHat is
    /// last or missing; callers wrap round from None.
    /// </summary>
    public HatType GetNextUnlockedHatForCharacter(CharacterType characterType, HatType currentHat)
    {
        bool isPastTargetHat = false;

        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                for (int j = 0; j < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count; j++)
                {
                    if (isPastTargetHat && CanCharacterWearHat(characterType, (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j]))
                    {
                        // return the next unlocked hat past the current hat that can be worn
                        // (skipping hats that don't suite the character)
                        return (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j];
                    }
                    else if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j] == (int)currentHat)
                    {
                        // once we find the current hat, begin increasing
                        isPastTargetHat = true;
                    }
                }

                break;
            }
        }

        return HatType.None;
    }

    /// <summary>
    /// Same as the next-hat search but walking backwards through the saved order.
    /// </summary>
    public HatType GetPreviousUnlockedHatForCharacter(CharacterType characterType, HatType currentHat)
    {
        bool isPastTargetHat = false;

        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                for (int j = Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count - 1; j >= 0; j--)
                {
                    if (isPastTargetHat && CanCharacterWearHat(characterType, (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j]))
                    {
                        // return the next unlocked hat past the current hat that can be worn
                        // (skipping hats that don't suite the character)
                        return (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j];
                    }
                    else if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j] == (int)currentHat)
                    {
                        // once we find the current hat, begin increasing
                        isPastTargetHat = true;
                    }
                }

                break;
            }
        }

        return HatType.None;
    }

    public HatType GetLastUnlockedHatForCharacter(CharacterType characterType)
    {
        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                var lastHatIndex = Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count - 1;

                for (int j = lastHatIndex; j >= 0; j--) {
                    if (CanCharacterWearHat(characterType, (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j])) {
                        return (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j];
                    }
                }
                break;
            }
        }

        return HatType.None;
    }

    /// <summary>
    /// Counts wearable hats before targetHat; when it is missing, returns the total wearable count.
    /// </summary>
    public int GetUnlockedHatIndex(CharacterType characterType, HatType targetHat)
    {
        int visibleHatCount = 0;

        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                for (int j = 0; j < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count; j++)
                {
                    if ((HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j] == targetHat)
                    {
                        return visibleHatCount;
                    }
                    else if (CanCharacterWearHat(characterType, (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j]))
                    {
                        visibleHatCount += 1;
                    }
                }

                break;
            }
        }

        return visibleHatCount;
    }

    /// <summary>
    /// Only a hat already in the character's list is stored; anything else stores None.
    /// </summary>
    public void SaveLastSelectedHat(CharacterType characterType, HatType targetHat)
    {
        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                for (int j = 0; j < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count; j++)
                {
                    if ((HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[j] == targetHat)
                    {
                        // save data
                        Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].lastSelectedHat = targetHat;
                        return;
                    }
                }

                // if we didn't find the target hat, something went wrong, so save the 'none' hat by default
                Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].lastSelectedHat = HatType.None;
                return;
            }
        }
    }

    public HatType GetLastSelectedHatForCharacter(CharacterType characterType)
    {
        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                return Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].lastSelectedHat;
            }
        }

        return HatType.None; // equivalent
    }

    public int GetNumUnlockedHatsForCharacter(CharacterType characterType)
    {
        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                return Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count;
            }
        }

        return 0;
    }

    float GetRatioOfHatsUnlockedForCharacter(CharacterType characterType)
    {
        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                // don't include the none hat in skewing this value, so subtract 1 before dividing
                return (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count - 1) / ((float)hatLibrary.Length - 1);
            }
        }

        return 0f;
    }

    #endregion

    #region Unlocked items

    public bool AreAnyCharactersLeftToUnlock()
    {
        // Counts every enum name minus one for None, so characters not in the roster still count
        // as lockable.
        int characterCount = System.Enum.GetNames(typeof(CharacterType)).Length - 1;

        if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Count < characterCount)
        {
            Debug.Log("There are still characters left to unlock...");
            return true;
        }
        else
        {
            Debug.Log("All characters have been unlocked");
            return false;
        }
    }

    public CharacterType GetRandomLockedCharacter()
    {
        List<CharacterType> lockedCharList = new List<CharacterType>();
        for (int i = 0; i < characters.Length; i++)
        {
            if (!Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Contains(characters[i].characterType))
            {
                // make sure DLC characters aren't unlocked
                if (!IsCharacterInDLC(characters[i].characterType))
                {
                    lockedCharList.Add(characters[i].characterType);
                }
            }
        }

        // if there are results, pick one at random
        if (lockedCharList.Count > 0)
        {
            return lockedCharList[UnityEngine.Random.Range(0, lockedCharList.Count)];
        }

        return CharacterType.None;
    }

    public HatType GetRandomLockedHatForCharacter(CharacterType characterType)
    {
        // start at a random index
        int randomOffsetIndex = UnityEngine.Random.Range(0, hatLibrary.Length);
        for (int i = 0; i < hatLibrary.Length; i++)
        {
            // - modulo means the loop wraps around to continue unlocking hats
            int randomIndex = (i + randomOffsetIndex) % hatLibrary.Length;
            
            if (hatLibrary[randomIndex].hatType != HatType.None && hatLibrary[randomIndex].hatType != HatType.Crown && !Singleton<GameManager>.Instance.IsHatUnlockedForCharacter(characterType, hatLibrary[randomIndex].hatType) && hatLibrary[randomIndex].dlcID == DownloadableContentID.None)
            {
                // until enough hat types have been unlocked, prefer hats that haven't been unlocked by another character yet
                if (Singleton<SettingsManager>.Instance.UnlockedItems.hatTypesUnlockedSoFar.Count < 10 && Singleton<SettingsManager>.Instance.UnlockedItems.hatTypesUnlockedSoFar.Contains((int)hatLibrary[randomIndex].hatType))
                {
                    Debug.Log(String.Format("Skipping {0} because it has already been unlocked by another character", hatLibrary[randomIndex].hatType));
                    // this hat has already been unlocked - continue the loop to spend unlocking the next one; eventually we'll return to the random start index and wrap all around once.
                    continue;
                }

                if (CanCharacterWearHat(characterType, hatLibrary[randomIndex].hatType))
                {
                    return hatLibrary[randomIndex].hatType;
                }
            }
        }

        // return 'default' value if nothing found
        return HatType.None;
    }

    public HatType GetRandomUnlockedHatForCharacter(CharacterType characterType)
    {
        HatType newHat = HatType.None;

        // Random.Range with ints excludes the upper bound, so index 0 (expected to be None) is
        // skipped; with one or zero hats the range is empty and returns 1, wrapped by the modulo
        // below.
        int targetIndex = UnityEngine.Random.Range(1, GetNumUnlockedHatsForCharacter(characterType));
        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].characterType == characterType)
            {
                targetIndex %= Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats.Count;
                newHat = (HatType)Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacterHats[i].unlockedHats[targetIndex];
            }
        }
        
        return newHat;
    }
    
    public bool UnlockCharacter(bool elementOfChance = true)
    {
        int matchesPerChanceIntervalForNewCharacter = 2;
        float chanceOfUnlockingNewCharacter = 100f;
        
        if (elementOfChance)
        {
            // Chance rises with matches since last unlock modulo 3: 0 matches gives 0%, 1 gives
            // 50%, 2 gives 100%, 3 wraps back to 0%.
            chanceOfUnlockingNewCharacter = (1f / matchesPerChanceIntervalForNewCharacter) * (Singleton<SettingsManager>.Instance.UnlockedItems.matchesPlayedSinceLastCharacterUnlock % (matchesPerChanceIntervalForNewCharacter + 1)) * 100f;
        }

        if (!AreAnyCharactersLeftToUnlock())
        {
            Debug.Log("No characters left to unlock");
        }
        
        Debug.Log("Chance of unlocking new character: " + chanceOfUnlockingNewCharacter);

        if (Chance.PercentageTrue(chanceOfUnlockingNewCharacter))
        {
            // try to get a new character
            var targetCharacter = GetRandomLockedCharacter();

            if (targetCharacter != CharacterType.None) {
                nextCharactersToUnlock.Add(targetCharacter);

                Singleton<SettingsManager>.Instance.UnlockedItems.matchesPlayedSinceLastCharacterUnlock = 0;
                if (!Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Contains(targetCharacter))
                {
                    Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Add(targetCharacter);
                    // tag this character as a 'new unlock' so it gets highlighted in the UI (only once)
                    Singleton<SettingsManager>.Instance.UnlockedItems.newCharactersToHighlight.Add(targetCharacter);
                    Debug.Log("Next character to unlock is: " + targetCharacter);
                }

                return true;
            }

            return false;
        }

        return false;
    }
    
    public bool UnlockHat()
    {
        Debug.Log("-------- Unlocking hat logic follows --------");

        // create a candidate list based on before/after win and participation
        List<CharacterType> candidateCharacters = new List<CharacterType>(16);

        // manage metadata and scores, and candidate offset for this round
        int candidateOffset = UnityEngine.Random.Range(0, Singleton<SettingsManager>.Instance.numPlayers);

        // add human players first (in the player list)
        for (int i = 0; i < players.Count; i++)
        {
            // Offset is drawn from numPlayers but wrapped by players.Count, so the order stays
            // within the list.
            int index = (candidateOffset + i) % players.Count;
            
            // && binds tighter than ||, so match winners qualify even in single-player games;
            // humans only qualify when there is more than one player.
            if (Singleton<SettingsManager>.Instance.numPlayers > 1 && players[index].playerType == PlayerType.Human || matchWinners.Contains(GetRowID(players[index])))
            {
                // skip x% of players who are closer to unlocking new hats
                if (Chance.PercentageTrue(Easing.EaseOut(GetRatioOfHatsUnlockedForCharacter(players[index].character.characterType)) * 70f))
                {
                    Debug.Log("Skipped " + players[index].character.characterType + " based on " + (Easing.EaseOut(GetRatioOfHatsUnlockedForCharacter(players[index].character.characterType)) * 70f) + "% chance");
                    continue;
                }

                candidateCharacters.Add(players[index].character.characterType);
            }
        }

        // 50% chance to override player order with order based on least number of unlocked hats first, first
        if (Chance.PercentageTrue(50f) && candidateCharacters.Count > 1)
        {
            Debug.Log("Human players sorted by least number of hats");

            // move the character with the least number of unlocked hats to the front
            int minHats = int.MaxValue;
            int minHatsCharacterIndex = 0;
            for (int i = 0; i < candidateCharacters.Count; i++)
            {
                int numUnlockedHats = NumHatsUnlockedForCharacter(candidateCharacters[i]);

                Debug.Log(String.Format("{0} has {1} hats", candidateCharacters[i], numUnlockedHats));

                if (numUnlockedHats < minHats)
                {
                    minHats = numUnlockedHats;
                    minHatsCharacterIndex = i;
                }
            }

            if (minHatsCharacterIndex > 0)
            {
                CharacterType tempCharacter = candidateCharacters[minHatsCharacterIndex];

                candidateCharacters.RemoveAt(minHatsCharacterIndex);
                candidateCharacters.Insert(0, tempCharacter);

                Debug.Log(String.Format("{0} moved to the front of the list!", tempCharacter));
            }
        }
        else
        {
            Debug.Log("Human players sorted randomly");
        }
        
        // then add bots (again, in the player list only)
        candidateOffset = UnityEngine.Random.Range(0, players.Count);
        for (int i = 0; i < players.Count; i++)
        {
            int index = (candidateOffset + i) % players.Count;
            
            if (players[index].character.characterType != CharacterType.None && !candidateCharacters.Contains(players[index].character.characterType))
            {
                if (Chance.PercentageTrue(Easing.EaseOut(GetRatioOfHatsUnlockedForCharacter(players[index].character.characterType)) * 75f)) { continue; }
                candidateCharacters.Add(players[index].character.characterType);
            }
        }

        // then add the remaining unlocked characters
        candidateOffset = UnityEngine.Random.Range(0, Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Count);
        for (int i = 0; i < Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Count; i++)
        {
            int index = (candidateOffset + i) % Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters.Count;
            
            if (!candidateCharacters.Contains(Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters[index]))
            {
                candidateCharacters.Add(Singleton<SettingsManager>.Instance.UnlockedItems.unlockedCharacters[index]);
            }
        }

        // loop through each character in the candidate list and get a random locked hat for the first one that has any left
        bool foundHat = false;
        HatType unlockedHat = HatType.None;
        CharacterType unlockedCharacter = CharacterType.None;
        
        for (int i = 0; i < candidateCharacters.Count; i++)
        {
            unlockedHat = Singleton<GameManager>.Instance.GetRandomLockedHatForCharacter(candidateCharacters[i]);

            if (unlockedHat != HatType.None)
            {
                unlockedCharacter = candidateCharacters[i];
                foundHat = true;
                break;
            }
        }

        if (foundHat && unlockedCharacter != CharacterType.None && unlockedHat != HatType.None)
        {
            nextHatsToUnlock.Add(new KeyValuePair<CharacterType, HatType>(unlockedCharacter, unlockedHat));
            Singleton<GameManager>.Instance.UnlockHatForCharacter(unlockedCharacter, unlockedHat);
            Debug.Log(String.Format("Unlocked {0} for {1}", unlockedHat, unlockedCharacter));

            return true;
        }

        return false;
    }
    
    public void ClearNextItemsToUnlock()
    {
        nextHatsToUnlock.Clear();
        nextCharactersToUnlock.Clear();
    }

    #endregion

    public void AddLobbyBots()
    {
    }

    public void RemoveLobbyBots()
    {
    }

    /// <summary>
    /// Rematches reuse and reset existing players; otherwise only lobby players marked Ready are
    /// created. With no players the match is cancelled before any level loads.
    /// </summary>
    public IEnumerator StartMatch(bool rematch)
    {
        Singleton<TimeKeeper>.Instance.ResetTimeScale();

        matchWinners.Clear();
        Singleton<SettingsManager>.Instance.tieBreaker = false;
        matchTimer = 0f;

        decoysInMatch = false;

        if (rematch)
        {
            foreach (var player in players)
            {
                player.gameObject.SetActive(true);
                player.Init(0, true, false);
                player.WipeMetadata();
            }
        }
        else
        {
            UIMenuLobby lobbyMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
            if (lobbyMenu == null)
            {
                Debug.LogError("Could not find UIMenuLobby! Aborting game start");
            }

            // only create players who have marked themselves ready
            for (int i = 0; i < lobbyMenu.uiPlayers.Length; i++)
            {
                if (lobbyMenu.uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Ready)
                {
                    CreatePlayer(lobbyMenu.uiPlayers[i]);
                }
            }
        }

        if (players.Count == 0)
        {
            // cancel before starting match
            Singleton<UIManager>.Instance.QuitMatch();
            Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
            Singleton<UIManager>.Instance.uiLoadingOverlay.Close();
            yield break;
        }
        
        // Build match's golden disc modifiers
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            Singleton<SettingsManager>.Instance.SetupGoldenDisc();
        }
        
        // Build match's king of the hill modifiers
        if(Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.KingOfTheHill)
        {
            Singleton<SettingsManager>.Instance.SetupKingOfTheHill();
        }

        InitMatchScores();

        if (!rematch)
        {
            Singleton<LevelManager>.Instance.BuildMatchPlaylist(rematch);
        }
        
        yield return StartCoroutine(LoadNextRound());
        Singleton<AudioManager>.Instance.PlayGameplayMusic();
        StartRound(rematch);
    }

    void CreatePlayer(UILobbyPlayer lobbyPlayer)
    {
        // Spawned far off-screen, spaced by player ID, until PrepareRound places them on spawn
        // points.
        Player player = Instantiate(playerPrefab,
            new Vector3(1000 + lobbyPlayer.playerID * 10, 1000 + lobbyPlayer.playerID * 10, Actor.zPos),
            Quaternion.identity);

        players.Add(player);
        player.interpolatedTransform.ForgetPreviousTransforms();

        if (lobbyPlayer.playerType == PlayerType.Human)
        {
            player.gameObject.AddComponent<RewiredController>();
            // note - may be null if the player hasn't been assigned on the lobby screen, which is only valid in a non-rewired testing mode
            if (lobbyPlayer.rewiredPlayer == null)
            {
                // Without a Rewired player the controller falls back to Rewired ID 0.
                player.GetComponent<RewiredController>().rewiredID = 0;
            }
            else
            {
                player.GetComponent<RewiredController>().rewiredID = lobbyPlayer.playerID;
            }
        }
        else
        {
            player.gameObject.AddComponent<PlayerAI>().InitPathSettings();
        }

        player.playerType = lobbyPlayer.playerType;
        player.playerID = lobbyPlayer.playerID;
        player.team = lobbyPlayer.team;
        player.SetupCharacter(lobbyPlayer.character);


        GameObject offscreenPointer = Instantiate(Singleton<GameManager>.Instance.UIOffscreenPointer,
            new Vector3(0f, 0f, -2f),
            Quaternion.identity);
        offscreenPointer.transform.SetParent(GameManager.Instance.UIGameplay.transform, false);
        offscreenPointer.GetComponent<OffscreenPointer>().AssignTarget(player);
    }

    public void CreateDecoy(Player player)
    {
        // The decoy ignores collisions with its owner so it does not start out stuck inside them.
        Decoy decoy = Singleton<GameManager>.Instance.decoyPrefab.Spawn(null, player.transform.position, Quaternion.identity);
        Physics2D.IgnoreCollision(decoy.physicsCollider, player.physicsCollider);

        activeDecoys.Add(decoy);

        decoy.interpolatedTransform.ForgetPreviousTransforms();

        decoy.owner = player;
        decoy.activePowerup = player.activePowerup;
        decoy.playerType = PlayerType.Bot;
        decoy.playerID = player.playerID;
        decoy.team = player.team;
        
        decoy.SetupCharacter(player.character);
        // Decoys always start with at least one disc.
        decoy.Init(Mathf.Max(1, player.HasDiscs), true, false);

        DecoyAI ai = decoy.gameObject.GetComponent<DecoyAI>();
        if (ai != null)
        {
            ai.InitPathSettings();
            ai.Init();
            
            // initial dash direction is mostly AWAY from player forward direction
            Vector2 forceDir = UnityEngine.Random.insideUnitCircle.normalized;
            // Directions more than about 60 degrees towards the player's forward are flipped, so
            // the dash heads mostly behind the player.
            if (Vector2.Dot(forceDir, player.transform.up) > 0.5f)
            {
                forceDir *= -1f;
            }
            
            ai.ForceDash(forceDir);
        }

        if (!decoysInMatch)
        {
            decoysInMatch = true;
        }

        Singleton<Camera3D>.Instance.AddCameraTarget(decoy.transform, 1f, 1f);
    }

    public IEnumerator LoadNextRound()
    {
        // Sets Loading so disconnect handling and ResetGame defer; ResetGame sets abortLoading,
        // which this checks once LoadNewLevel returns.
        gameState = GameState.Loading;
        yield return StartCoroutine(Singleton<LevelManager>.Instance.LoadNewLevel());

        if (abortLoading)
        {
            gameState = GameState.Menu;
            Debug.Log("Aborted loading here");
            yield break;
        }

        yield return StartCoroutine(PrepareRound());
    }

    IEnumerator PrepareRound()
    {
        suddenDeathStarted = false;
        roundTimer = 0f;
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            goldenGoalScore = Singleton<SettingsManager>.Instance.goalTimeStart;
            lastGoldenPlayer = null;
        }
        else if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.KingOfTheHill)
        {
            crowns.Clear();
            crowns.Add(1, 0);
            crowns.Add(2, 0);
        }
        else if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            // roundNumber is reset to 0 in InitMatchScores, so each match picks a fresh random
            // seeker and later rounds cycle through the list.
            if (roundNumber == 0)
            {
                // start with a random seeker
                seekerIndex = UnityEngine.Random.Range(0, players.Count);
            }
            else
            {
                // cycle seeker after each round
                seekerIndex = (seekerIndex + 1) % players.Count;
            }
        }

        if (abortLoading)
        {
            Debug.Log("Aborted loading here");
            yield break;
        }

        // Random 0 or 1, used to vary spawn layout and by LevelManager when initialising the
        // level.
        spawnPointOffset = UnityEngine.Random.Range(0, 2);

        StartCoroutine(Singleton<LevelManager>.Instance.InitNewLevel(spawnPointOffset));

        int spawnIndex = 0;
        int spawnPointCount = 0;
        int teamIndex = UnityEngine.Random.Range(1,3);
        int firstTableCounter = 0;
        int secondTableCounter = 0;

        for (int i = 0; i < players.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.tieBreaker && !matchWinners.Contains(GetRowID(players[i])))
            {
                players[i].actorState = Actor.ActorState.Dead;
                players[i].DisableColliders();
                players[i].gameObject.SetActive(false);
                continue;
            }

            // Two players use every other spawn point, starting from the 0 or 1 offset, so they
            // are spaced evenly when the level has at least 4.
            if (players.Count == 2 ||
                (Singleton<SettingsManager>.Instance.tieBreaker && matchWinners.Count == 2))
            {
                // evenly spaced for 2 players
                if (Singleton<LevelManager>.Instance.level.playerSpawnPoints.Count > 3)
                {
                    spawnIndex = spawnPointOffset + spawnPointCount * 2; // if not, opposite corners
                }
            }

            if (Singleton<SettingsManager>.Instance.teamMatch &&
                Singleton<LevelManager>.Instance.level.playerSpawnPoints.Count > 5)
            {
                // teamIndex is 1 or 2 at random, so which team gets the first table varies per
                // round; both tables cover indices 0-5, so levels need at least 6 spawns.
                if (players[i].team == teamIndex)
                {
                    switch (firstTableCounter)
                    {
                        // this allows the 0-5 spawns to be arranged in whatever way we choose
                        case 0:
                            spawnIndex = 0;
                            break;
                        case 1:
                            spawnIndex = 1;
                            break;
                        case 2:
                            spawnIndex = 4;
                            break;
                        case 3:
                            spawnIndex = 5;
                            break;
                        case 4:
                            spawnIndex = 3;
                            break;
                        case 5:
                            spawnIndex = 2;
                            break;
                    }

                    firstTableCounter++;
                }
                else
                {
                    switch (secondTableCounter)
                    {
                        // same reasoning as above, but accomodating for spawn offsetting
                        case 0:
                            spawnIndex = 2;
                            break;
                        case 1:
                            spawnIndex = 3;
                            break;
                        case 2:
                            spawnIndex = 5;
                            break;
                        case 3:
                            spawnIndex = 4;
                            break;
                        case 4:
                            spawnIndex = 1;
                            break;
                        case 5:
                            spawnIndex = 0;
                            break;
                    }

                    secondTableCounter++;
                }
            }

            // Out-of-range indices fall back to spawn 0 so the list access cannot throw; players
            // may then share a spot.
            if (spawnIndex >= Singleton<LevelManager>.Instance.level.playerSpawnPoints.Count)
            {
                Debug.LogError("spawnIndex is greater than spawn point count!");
                spawnIndex = 0;
            }

            players[i].transform.SetParent(null);
            players[i].transform.position = new Vector3(Singleton<LevelManager>.Instance.level.playerSpawnPoints[spawnIndex].position.x, Singleton<LevelManager>.Instance.level.playerSpawnPoints[spawnIndex].position.y, Actor.zPos);
            players[i].GetComponent<InterpolatedTransform>().ForgetPreviousTransforms();
            spawnPointCount++; // used just for offsetting the positioning
            spawnIndex++; // just incremenets spawn

            // roundNumber is still the pre-increment value here, so only the first round passes
            // true.
            players[i].Init(0, roundNumber == 0, false);
            hintBars[i].Init(players[i]);
            players[i].GetComponent<PlayerInput>().Init(hintBars[i]);
            alertBars[i].Init(players[i]);

            if (players[i].GetComponent<PlayerAI>())
            {
                players[i].GetComponent<PlayerAI>().Init();
            }

            if (players[i].IsSeeker)
            {
                seekAttemptBar.Init(players[i]);
            }
        }


        Singleton<LevelManager>.Instance.StartMovingObjects();
        roundNumber ++;
        Singleton<CameraFX>.Instance.ResetCamera();
        Singleton<UIManager>.Instance.EnableGameplayCanvas();
        victoryCircleWipe.Reset();
        isKillingAllDecoys = false;
    }

    public void StartRound(bool rematch = false)
    {
        gameState = GameState.TransitionIn;

        StartCoroutine(StartRoundSequence(rematch));
    }

    /// <summary>
    /// Runs the round intro in realtime waits so a zero timescale cannot stall it; play only begins
    /// once titles finish and the game is not paused, and state becomes Playing before anyone is
    /// told to Go.
    /// </summary>
    IEnumerator StartRoundSequence(bool rematch)
    {
        Singleton<UIManager>.Instance.HideSeekTimer();
        StartCoroutine(transitionCircleWipe.TransitionOut(true));
        
        Singleton<AudioManager>.Instance.SetGameplayMusicState(AudioManager.GameplayMusicState.Match);


        yield return new WaitForSecondsRealtime(0.1f);

        // track skipped indicies, so we don't spawn twice
        List<int> alreadySpawnedIndicies = new List<int>();
        
        Singleton<Camera3D>.Instance.AddAllSceneryToCamera();

        // reset stored data
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            lastHiderKilled = null;
            hideTimer = 0f;
            seekTimer = 0f;
        }

        // do any required special spawn events
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            // spawn the Seeker first, so they are prominent in the Seeker introduction
            for (int i = 0; i < players.Count; i++)
            {
                // start with the Seeker
                if (players[i].IsSeeker)
                {
                    alreadySpawnedIndicies.Add(i);
                    yield return StartCoroutine(SpawnPlayer(players[i]));

                    yield return ShowSeeker(GetSeeker());
                    break;
                }
            }
        }
        else if (!Singleton<SettingsManager>.Instance.teamMatch)
        {
            // spawn the leading player first, if it's a free for all
            for (int i = 0; i < players.Count; i++)
            {
                // start with the leading player
                if (IsLeadingPlayer(players[i]))
                {
                    alreadySpawnedIndicies.Add(i);
                    yield return StartCoroutine(SpawnPlayer(players[i]));
                    break;
                }
            }
        }
        
        // do regular spawning events
        for (int i = 0; i < players.Count; i++)
        {
            // skip any indicies that have already spawned (indicated spawn events at start of round above)
            if (alreadySpawnedIndicies.Contains(i))
            {
                continue;
            }

            yield return StartCoroutine(SpawnPlayer(players[i]));
        }

        if (!Singleton<SettingsManager>.Instance.showcaseMode && !Singleton<SettingsManager>.Instance.trailerMode)
        {
            if (Singleton<LevelManager>.Instance.level.isTutorialLevel || (!rematch && !Singleton<SettingsManager>.Instance.MatchSettings.includeTutorial && Singleton<LevelManager>.Instance.matchIndex == 1))
            {
                yield return new WaitForSecondsRealtime(0.3f);

                UIMenuInstructions helpMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Instructions) as UIMenuInstructions;
                if (helpMenu != null)
                {
                    Singleton<UIManager>.Instance.PushMenu(helpMenu, true);
                    helpMenu.ShowInstructionPanels();

                    while (Singleton<UIManager>.Instance.GetCurrentMenu() != null && Singleton<UIManager>.Instance.GetCurrentMenu().MenuID == UIMenuBase.MenuType.Instructions)
                    {
                        yield return null;
                    }

                    // delay standard titles a little more than usual, so they aren't slamming into each other
                    yield return new WaitForSecondsRealtime(0.2f);
                }
            }
        }

        // skip title and gong display in showcase
        if (!Singleton<SettingsManager>.Instance.showcaseMode && !Singleton<SettingsManager>.Instance.trailerMode)
        {
            UIMenuRoundTitles menuRoundTitles = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundTitles) as UIMenuRoundTitles;
            if (menuRoundTitles != null)
            {
                Singleton<UIManager>.Instance.PushMenu(menuRoundTitles, true);

                if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
                {
                    yield return new WaitForSecondsRealtime(0.3f);
                    menuRoundTitles.ShowHideTitle();
                }
                else
                {
                    menuRoundTitles.ShowRoundTitles();
                }
                
                while (menuRoundTitles.titlesShowing)
                {
                    yield return null;
                }

                // don't allow play to start until unpaused
                while (gameState == GameState.Paused)
                {
                    yield return null;
                }
            }
        }
        else
        {
            Singleton<TimeKeeper>.Instance.PauseTime();
            
            // initial delay in showcase
            yield return new WaitForSecondsRealtime(1f);
            
            Singleton<TimeKeeper>.Instance.UnPauseTime();
        }

        gameState = GameState.Playing;

        for (int i = 0; i < players.Count; i++)
        {
            if (Singleton<SettingsManager>.Instance.tieBreaker && !matchWinners.Contains(GetRowID(players[i])))
            {
                continue;
            }

            if (players[i].IsSeeker)
            {
                // enable laucher collider
                players[i].gameObject.layer = LayerMask.NameToLayer("PlayerInsides");
                
                players[i].seekAttemptsRemaining = GetNumSeekAttemptsForPlayer(players[i]);
                
                // limitSeekAttempts is derived from the match setting every round, overriding the
                // debug toggle.
                Singleton<SettingsManager>.Instance.limitSeekAttempts = !(Singleton<SettingsManager>.Instance.MatchSettings.hideAndSeekAttempts == HideAndSeekAttempts.Unlimited);

                // don't make the seeker move, since it's a hide and seek match type
                continue;
            }
            
            players[i].Go();
        }

        foreach (PowerupBar pb in powerupBars)
        {
            pb.HideBar(0.2f);
        }

        if (Singleton<SettingsManager>.Instance.GameOptions.recordReplays)
        {
            gifRecorder.StartRecording();
        }

        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            SpawnGoldenDisc(0.25f);
        }
        
        if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
        {
            Singleton<LevelManager>.Instance.StartSpawningPowerups();
        }
    }

    /// <summary>
    /// Gets the Seeker's allowed number of attempts
    /// </summary>
    /// <returns></returns>
    public int GetNumSeekAttempts()
    {
        switch (Singleton<SettingsManager>.Instance.MatchSettings.hideAndSeekAttempts)
        {
            case HideAndSeekAttempts.Few:
                // One extra attempt per hider. Example: 4 players on Few gives 3 + 3 = 6;
                // Normal and any other setting give 6 + 3 = 9.
                return 3 + (players.Count - 1);
            
            default:
            case HideAndSeekAttempts.Normal:
                return 6 + (players.Count - 1);
        }
    }

    public int GetNumSeekAttemptsForPlayer(Player player)
    {
        int bonusGuesses = 0;
        
        // A seeker trailing the best score by 4 or more gets 2 extra attempts.
        if (IsALosingPlayer(player, 4))
        {
            bonusGuesses += 2;
        }
        
        return GetNumSeekAttempts() + bonusGuesses;
    }

    IEnumerator SpawnPlayer(Player player)
    {
        if (Singleton<SettingsManager>.Instance.tieBreaker) {
            // Matches GetRowID: in a tie breaker only players whose row won may spawn.
            if (!matchWinners.Contains(Singleton<SettingsManager>.Instance.teamMatch ? player.team : player.playerID)) {
                yield break;
            }
        }
        Vector3 playerPos = player.transform.position;
        player.GetReady();
        // Shorter staggered spawn gap once more than 4 actors take part.
        yield return new WaitForSeconds(Singleton<SettingsManager>.Instance.numPlayers + Singleton<SettingsManager>.Instance.numBots > 4 ? 0.35f : 0.4f);
        int playerIndex = players.IndexOf(player);
        

        if (player.playerType == PlayerType.Bot && !Singleton<SettingsManager>.Instance.showcaseMode && !Singleton<SettingsManager>.Instance.trailerMode)
        {
            player.alertBar.ShowAlert(AlertBar.AlertType.PlayerID);
            
        }
        // Convention mode only: a human idle for more than 2 rounds is handed to the AI.
        if (player.GetComponent<PlayerInput>().roundsSinceLastInputReceived > 2 && !Singleton<SettingsManager>.Instance.trailerMode && Singleton<SettingsManager>.Instance.GameOptions.conventionMode) // assume current rewired controller has been knocked / fallen off
        {
            Debug.Log("too many rounds since last input");
            player.DropInAI();
            yield return new WaitForSeconds(2f);
        }
        else
        {
            if(IsLeadingPlayer(player))
            {
                player.character.SetFacialExpression(FacialExpression.happy, 0.7f);
            }
            if (player.alertBar.currentAlert != AlertBar.AlertType.None) {
                if (powerupBars[playerIndex].GetNumIcons(player.activePowerup) > 0 || player.IsPlayerEligibleForAutobalanceShield()) {
                    yield return new WaitForSeconds(Singleton<SettingsManager>.Instance.numPlayers + Singleton<SettingsManager>.Instance.numBots > 4 ? 0.4f : 0.5f);
                    player.alertBar.HideAlert();
                }
                else {
                    player.alertBar.HideAlert(0.7f);
                    yield return new WaitForSeconds(0.2f);
                }
            }
        }

        // some spawn events happen differently for different match types
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            yield break;
        }

        powerupBars[playerIndex].gameObject.SetActive(true);
        powerupBars[playerIndex].transform.position = playerPos;
        powerupBars[playerIndex].Init(player, player.IsPlayerEligibleForAutobalanceShield());

        // Waits 0.1s per powerup icon shown so the bar can animate before the next spawn.
        yield return new WaitForSeconds(powerupBars[playerIndex].iconsShowing * 0.1f);
    }

    /// <summary>
    /// Delay by some small amount (0.4 seconds) if any additional effects need to occur on the round end, such as slowmo on points
    /// </summary>
    public void SpawnGoldenDisc(float delay = 0.4f)
    {
        if (spawnGoldenDiscRoutine != null)
        {
            StopCoroutine(spawnGoldenDiscRoutine);
        }

        spawnGoldenDiscRoutine = SpawnGoldenDiscAfterDelay(delay);
        StartCoroutine(spawnGoldenDiscRoutine);
    }

    IEnumerator SpawnGoldenDiscAfterDelay(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // try to spend up to 3 seconds finding a good spawn
        int attempts = 0;
        Vector3 discSpawnPos = Vector3.zero;
        // One attempt per frame, 180 frames being about 3 seconds at 60fps; the fallback is set on
        // the last try because the loop exits before any further search.
        while (attempts < 180 && !Singleton<LevelManager>.Instance.FindSuitableDiscSpawnPoint(out discSpawnPos))
        {
            if (attempts == 179)
            {
                // find a statue spawn point as a last resort, or center if we can't find one on the last try
                if (Singleton<LevelManager>.Instance.level != null && Singleton<LevelManager>.Instance.level.playerSpawnPoints.Count > 0)
                {
                    // Integer Random.Range excludes its upper bound, so the last spawn point is
                    // never chosen.
                    discSpawnPos = Singleton<LevelManager>.Instance.level.playerSpawnPoints[UnityEngine.Random.Range(0, Singleton<LevelManager>.Instance.level.playerSpawnPoints.Count - 1)].position;
                }
                else
                {
                    discSpawnPos = Vector3.zero;
                }
            }

            attempts++;
            yield return null;
        }

        Disc goldenDisc = Singleton<GameManager>.Instance.discPrefab.Spawn(discSpawnPos, Quaternion.identity);
        goldenDisc.throwDirection = Vector2.zero;
        goldenDisc.aimPower = 0f;
        goldenDisc.Init(true);
        activeDiscs.Add(goldenDisc);

        Singleton<Camera3D>.Instance.Shake(0.2f, 0.2f);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/spawn_golden_boomerang", discSpawnPos);
    }

    // called when dying or at end of round - mostly tidying up
    public void CleanUpRound()
    {
        // reset seeker flags
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            lastHiderKilled = null;
            hideTimer = 0f;
            seekTimer = 0f;
        }

        foreach (var player in players)
        {
            // stop input events until they are respawned
            player.DisableActor();
            SceneManager.MoveGameObjectToScene(player.gameObject, SceneManager.GetActiveScene());
        }

        CleanUpDiscs();
        CleanUpExplosives();
        CleanUpFires();
        CleanUpSlimes();
        CleanUpPowerups();
        CleanUpDecoys();
        Singleton<ParticleManager>.Instance.CleanUpParticles();
        Singleton<DecalManager>.Instance.CleanUpDecals();
        Singleton<CellManager>.Instance.CleanUp();

        foreach (PowerupBar pb in powerupBars)
        {
            pb.IsDisplayed = false;
        }
        
        foreach (AlertBar ab in alertBars)
        {
            ab.HideAlert(0f);
        }
        
        seekAttemptBar.HideSeekAttemptBar();
    }

    void CleanUpDiscs()
    {
        foreach (Disc disc in activeDiscs)
        {
            Singleton<Camera3D>.Instance.RemoveCameraTarget(disc.transform);
            Destroy(disc.gameObject);
        }

        activeDiscs.Clear();
    }

    void CleanUpExplosives()
    {
        foreach (GameObject explosion in activeExplosives)
        {
            Singleton<Camera3D>.Instance.RemoveCameraTarget(explosion.transform);
            explosion.Recycle();
        }

        activeExplosives.Clear();
    }
    void CleanUpPowerups() {
        foreach (GameObject powerup in spawnedPowerups) {
            Destroy(powerup);
        }
        spawnedPowerups.Clear();
    }
    
    void CleanUpDecoys()
    {
        foreach (Decoy decoy in activeDecoys)
        {
            Singleton<Camera3D>.Instance.RemoveCameraTarget(decoy.transform);
            decoy.gameObject.Recycle();
        }
        
        activeDecoys.Clear();
    }

    public void CleanUpPlayers()
    {
        foreach (Player player in players)
        {
            Singleton<Camera3D>.Instance.RemoveCameraTarget(player.transform);
            Destroy(player.gameObject);
        }

        players.Clear();
    }

    void CleanUpFires()
    {
        foreach (GameObject fire in activeFires)
        {
            fire.Recycle();
        }

        activeFires.Clear();
    }
    
    void CleanUpSlimes()
    {
        foreach (GameObject slime in activeSlimes)
        {
            slime.Recycle();
        }

        activeSlimes.Clear();
    }

    /// <summary>
    /// Put a player back into the game by teleporting them to a random spawn site
    /// </summary>
    /// <returns></returns>
    public void RespawnPlayer(Player candidate, float delay = 0.5f)
    {
        // Delay grows with player count. Example: 0.5 with 4 players gives 0.5 + 4 x 0.5 x 0.25 =
        // 1.0 seconds.
        StartCoroutine(RespawnPlayerAfterDelay(candidate, delay + (Singleton<GameManager>.Instance.players.Count * delay * 0.25f)));
    }

    IEnumerator RespawnPlayerAfterDelay(Player player, float delay)
    {
        // Longer delays evaporate the player 0.3s before the move and abandon the respawn if the
        // round stopped playing meanwhile; short delays skip both.
        if (delay > 0.3f)
        {
            yield return new WaitForSeconds(delay - 0.3f);
            
            player.Evaporate();
            
            yield return new WaitForSeconds(0.3f);

            while (gameState == GameState.Paused) yield return null;

            if (gameState != GameState.Playing) yield break;
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }
        
        if (!Singleton<LevelManager>.Instance.level.isTutorialLevel || player.hasCompletedTutorial)
        {
            player.transform.position = Singleton<LevelManager>.Instance.FindRandomPlayerRespawnPoint();
            player.interpolatedTransform.ForgetPreviousTransforms();
        }
        else
        {
            player.transform.position = Singleton<LevelManager>.Instance.FindNearestRespawnPoint(player.transform.position);
            player.interpolatedTransform.ForgetPreviousTransforms();
        }

        // invincibiltiy time should start after they land
        player.Init(0, false, true);

        // on kill, mark ai in aggro mode + calm down the player
        if (player.GetComponent<PlayerAI>())
        {
            player.GetComponent<PlayerAI>().Init();
        }

        // return all powerups to last used powerup
        if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
        {
            int index = players.IndexOf(player);
            powerupBars[index].transform.position = player.transform.position;
            powerupBars[index].Init(player, false);
            powerupBars[index].HideBar(1f);
        }

        Singleton<Camera3D>.Instance.AddCameraTarget(player.transform, 1f);
    }

    #region Object and Scoring Utilities

    public bool AreOpponents(GameObject object1, GameObject object2)
    {
        if (object1.CompareTag("Player") && object2.CompareTag("Player"))
        {
            return AreOpponents(object1.GetComponent<Player>(), object2.GetComponent<Player>());
        }
        if (object1.CompareTag("Player") && object2.CompareTag("Disc"))
        {
            return AreOpponents(object1.GetComponent<Player>(), object2.GetComponent<Disc>());
        }
        if (object1.CompareTag("Disc") && object2.CompareTag("Player"))
        {
            return AreOpponents(object2.GetComponent<Player>(), object1.GetComponent<Disc>());
        }

        return false;
    }

    public bool AreOpponents(Actor actor, Disc disc)
    {
        if (disc.DiscOwner == null)
        {
            return false;
        }

        return AreOpponents(disc.DiscOwner,actor);
    }
    
    public bool AreOpponents(Actor actor, Projectile projectile)
    {
        if (projectile.owner == null)
        {
            return false;
        }

        return AreOpponents(projectile.owner,actor);
    }

    public bool AreOpponents(Actor actor1, Actor actor2)
    {
        Player p1 = actor1 as Player;
        Player p2 = actor2 as Player;
        
        // if neither tested object is a player, they aren't opponents
        if (p1 == null && p2 == null)
        {
            return false;
        }

        // if only one of them is a player, assume the other object should be considered a valid target
        if (p1 == null || p2 == null)
        {
            return true;
        }

        if (p1.team == 0 || p2.team == 0)
        {
            // any independent agents are always an opponent to test
            return true;
        }

        if (p1.team == p2.team)
        {
            // friendly fire due to matching teams
            return false;
        }

        {
            // opponent
            return true;
        }
    }


    #endregion

    public void Pause()
    {
        // pause recordings
        PauseRecording();

        // Stores the pre-pause state so Unpause can restore it; pausing twice would store Paused
        // itself.
        lastState = gameState;
        gameState = GameState.Paused;
        Singleton<TimeKeeper>.Instance.PauseTime();

        Singleton<Camera3D>.Instance.xrayCamera.gameObject.SetActive(false);
    }

    public void Unpause()
    {
        gameState = lastState;
        Singleton<TimeKeeper>.Instance.UnPauseTime();
        UnPauseRecording();

        Singleton<Camera3D>.Instance.xrayCamera.gameObject.SetActive(true);

        // some pause events require special handling
        if (IsInHidingPhase)
        {
            Player seeker = GetSeeker();

            if (seeker != null)
            {
                seeker.playerInput.SetVibration(0.1f);
            }
        }
    }

    public void PauseRecording(float delay = 0f)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.recordReplays) return;

        if (pauseRecordingRoutine != null)
        {
            StopCoroutine(pauseRecordingRoutine);
        }

        // A delayed pause replaces any pending one; UnPauseRecording also cancels it.
        if (delay > 0)
        {
            pauseRecordingRoutine = PauseRecordingIn(delay);
            StartCoroutine(pauseRecordingRoutine);
        }
        else
        {
            gifRecorder.PauseRecording();
        }
    }

    public void UnPauseRecording()
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.recordReplays) return;

        if (pauseRecordingRoutine != null)
        {
            StopCoroutine(pauseRecordingRoutine);
        }

        gifRecorder.UnPauseRecording();
    }

    IEnumerator PauseRecordingIn(float delay)
    {
        Debug.Log(String.Format("PK: pause recording in {0} seconds", delay));

        yield return new WaitForSecondsRealtime(delay);

        gifRecorder.PauseRecording();
    }
    
    public void PauseAndBakeRecording()
    {
        gifRecorder.PauseRecording();
        gifRecorder.SaveRecordingToDisk();
    }
    
    #region Scoring

    // called when creating new match
    void InitMatchScores()
    {
        matchScores.Clear();
        roundNumber = 0;

        if (Singleton<SettingsManager>.Instance.teamMatch)
        {
            for (int i = 1; i < 3; i++)
            {
                matchScores.Add(i, new MatchScore {Points = 0, Suicides = 0, TeamKills = 0, Total = 0, Rank = 0});
            }
        }
        else
        {
            foreach (var player in players)
            {
                matchScores.Add(player.playerID, new MatchScore {Points = 0, Suicides = 0, TeamKills = 0, Total = 0, Rank = 0});
            }
        }

        UIMenuRoundEnd menuRoundEnd = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundEnd) as UIMenuRoundEnd;
        if (menuRoundEnd != null)
        {
            menuRoundEnd.ResetScores();
        }
    }

    // called from Player after they die - update score and count suicides as negatives
    public void AddPlayerKill(Player player, bool killerWasOpponent = true)
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && player.IsHider)
        {
            // in hide and seek, killing a hider does not give any points
            return;
        }
        
        if (OpponentsLeftStandingNow() <= 1)
        {
            Singleton<AudioManager>.Instance.PlaySting();
        }
        
        // if in a free for all deathmatch, update score immediately
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch
            && Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Kills
            && !Singleton<LevelManager>.Instance.level.isTutorialLevel)
        {
            int playerID = GetRowID(player);

            if (killerWasOpponent)
            {
                // In tie breakers the first kill by an opponent ends the match for that player at
                // once.
                matchScores[playerID].Points += 1;

                if (Singleton<SettingsManager>.Instance.tieBreaker)
                {
                    matchWinners.Clear();
                    matchWinners.Add(playerID);
                    Singleton<AudioManager>.Instance.WinMatch();
                    StartCoroutine(EndMatch());
                    return;
                }
                else if (PlayerJustWonDeathMatch(player))
                {
                    if (!matchWinners.Contains(playerID))
                    {
                        matchWinners.Add(playerID);
                        
                        if (matchWinners.Count == 1)
                        {
                            // Ends early only if nobody else could still reach the goal this round
                            // and the winner is alive and not burning or frozen, since those could
                            // still kill them.
                            if (!AnotherPlayerCouldWinDeathMatchThisRound(player) && !player.isOnFire && !player.IsFrozen && player.actorState == Actor.ActorState.Alive)
                            {
                                Debug.Log("end match early");
                                StartCoroutine(EndMatch());
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // only used in evaluation screen, not for determining round/game victory
                matchScores[playerID].TeamKills += 1;
            }
        }

        // see if this death ends the round
        StopCoroutine(playersLeftStandingRoutine);
        playersLeftStandingRoutine = CheckPlayersLeftStanding();
        StartCoroutine(playersLeftStandingRoutine);

        if (Singleton<LevelManager>.Instance.level != null)
        {
            Singleton<LevelManager>.Instance.level.MakeStatuesReactToKill();
        }
    }

    // called from Disc class, or when a hazard touches a Player
    public void AddGoldenDiscPoint(Player winningPlayer)
    {
        int playerID = winningPlayer.playerID;

        // add point
        matchScores[playerID].Points += 1;

        if (matchScores[playerID].Points >= Singleton<SettingsManager>.Instance.matchScoreGoal)
        {
            if (!matchWinners.Contains(playerID))
            {
                matchWinners.Add(playerID);
            }
        }

        gameState = GameState.TransitionOut;
        StartCoroutine(EndGoldenDiscRound(winningPlayer));
        winningPlayer.WinMatch();
    }
    
    // called from when a hider is found in Hide & Seek mode
    public void AddHideAndSeekPoint(Player player)
    {
        int playerID = player.playerID;
        
        // add point
        matchScores[playerID].Points += 1;

        if (matchScores[playerID].Points >= Singleton<SettingsManager>.Instance.matchScoreGoal)
        {
            if (!matchWinners.Contains(playerID))
            {
                matchWinners.Add(playerID);
            }
        }
    }

    // called from Player after they die - update score and count suicides as negatives
    public void AddPlayerSuicide(Player player)
    {
        if (OpponentsLeftStandingNow() <= 1)
        {
            Singleton<AudioManager>.Instance.PlaySting();
        }
        
        // if in a free for all deathmatch, update match score first in case we need to zero out the disc count
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch
            && !Singleton<LevelManager>.Instance.level.isTutorialLevel
            && Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Kills
            && !Singleton<SettingsManager>.Instance.tieBreaker)
        {
            int playerID = GetRowID(player);

            matchScores[playerID].Suicides += 1;

            // A suicide that drops a winner back under the goal removes them from matchWinners.
            if (matchWinners.Contains(playerID) && matchScores[playerID].Points - matchScores[playerID].Suicides - matchScores[playerID].TeamKills < Singleton<SettingsManager>.Instance.matchScoreGoal)
            {
                // tie is broken by tie breaker match - this might break logic elsewhere in the future (we'll see)
                matchWinners.Remove(playerID);
            }
        }

        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && player.IsSeeker)
        {
            // if a seeker suicides, do nothing - hider state win is checked later
            return;
        }

        // see if this death ends the round
        StopCoroutine(playersLeftStandingRoutine);
        playersLeftStandingRoutine = CheckPlayersLeftStanding();
        StartCoroutine(playersLeftStandingRoutine);

        if (Singleton<LevelManager>.Instance.level != null)
        {
            Singleton<LevelManager>.Instance.level.MakeStatuesReactToKill();
        }
    }

    // called from Player after they die - update score and count suicides as negatives
    public void AddPlayerDeath(Player player)
    {
        if (OpponentsLeftStandingNow() <= 1)
        {
            Singleton<AudioManager>.Instance.PlaySting();
        }
        
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && player.IsSeeker)
        {
            // if a seeker dies, do nothing - hider state win is checked later
            return;
        }
        
        // see if this death ends the round
        StopCoroutine(playersLeftStandingRoutine);
        playersLeftStandingRoutine = CheckPlayersLeftStanding();
        StartCoroutine(playersLeftStandingRoutine);
    }

    // sometimes deaths are considered suicides because of the order of events. this will remove them in that case
    public void PreventNegativeScores()
    {
        if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Survival)
        {
            return;
        }
        
        // prevent negative scores
        foreach (KeyValuePair<int, MatchScore> row in matchScores)
        {
            // Cuts team kills first and then suicides until points cover penalties; if points are
            // below zero this never ends.
            while (matchScores[row.Key].Points < matchScores[row.Key].Suicides + matchScores[row.Key].TeamKills)
            {
                if (matchScores[row.Key].TeamKills > 0)
                {
                    matchScores[row.Key].TeamKills -= 1;
                }
                else if (matchScores[row.Key].Suicides > 0)
                {
                    matchScores[row.Key].Suicides -= 1;
                }
            }
        }
    }
    
    /// <summary>
    /// Keeps only the winners tied for the best net score; the high score starts at 0, so winners
    /// with negative totals are never removed.
    /// </summary>
    void RemoveLosingMatchWinners()
    {
        // don't let the losing player have an equal score to the winning player
        // (happens rarely due to ties / failures to properly identify match point conditions somehow)
        int highScore = 0;
        
        for (int i = 0; i < players.Count; i++)
        {
            int playerID = GetRowID(players[i]);
            if (matchWinners.Contains(playerID))
            {
                int totalScore = matchScores[playerID].Points - matchScores[playerID].Suicides - matchScores[playerID].TeamKills;
                if (totalScore > highScore)
                {
                    highScore = totalScore;
                }
            }
        }
        
        // check again to delist any players that didn't have the highscore
        for (int i = 0; i < players.Count; i++)
        {
            int playerID = GetRowID(players[i]);
            if (matchWinners.Contains(playerID))
            {
                int totalScore = matchScores[playerID].Points - matchScores[playerID].Suicides - matchScores[playerID].TeamKills;
                if (totalScore < highScore)
                {
                    matchWinners.Remove(playerID);
                }
            }
        }
    }

    /// <summary>
    /// In team matches this returns the team number, so matchScores holds keys 1 and 2 instead of
    /// player IDs.
    /// </summary>
    public int GetRowID(Player player)
    {
        if (!Singleton<SettingsManager>.Instance.teamMatch)
        {
            return player.playerID;
        }
        else
        {
            // team id currently overlaps with player id
            return player.team;
        }
    }

    /// <summary>
    /// Stops every coroutine on this object, including the check that called it, so anything after
    /// EndRound in a coroutine never runs; scores are tidied before the display starts.
    /// </summary>
    void EndRound(bool transitionWipe = true)
    {
        Debug.Log("End round");
        
        // end seeker logic if it hasn't ended
        UIMenuRoundTitles menuRoundTitles = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundTitles) as UIMenuRoundTitles;
        if (menuRoundTitles != null)
        {
            menuRoundTitles.UIResponse_Close();
        }

        Singleton<TimeKeeper>.Instance.SetTimeScale(0f);
        gameState = GameState.Menu;
        
        Singleton<UIManager>.Instance.DisableGameplayCanvas();
        
        StopAllCoroutines();

        PreventNegativeScores();

        matchTimer += roundTimer;

        // automatically adjust if there's a tie encountered somehow
        if (matchWinners.Count > 1)
        {
            RemoveLosingMatchWinners();
        }

        StartCoroutine(DisplayRoundScores(transitionWipe));
    }

    IEnumerator DisplayRoundScores(bool transitionWipe = true)
    {
        Singleton<TimeKeeper>.Instance.SetTimeScale(0f);
        Singleton<AudioManager>.Instance.StopAllWorldSounds();

        if (transitionWipe)
        {
            Transform focusTarget = null;

            // Only focuses the wipe on the survivor when exactly one remains.
            if (OpponentsLeftStandingNow() == 1 && lastPlayerStanding != null)
            {
                focusTarget = lastPlayerStanding.transform;
            }

            yield return StartCoroutine(transitionCircleWipe.TransitionIn(focusTarget));
        }

        if (killAllDecoysRoutine != null)
        {
            StopCoroutine(killAllDecoysRoutine);
        }

        // wipe is traveling in realtime
        gameState = GameState.Menu;
        Singleton<TimeKeeper>.Instance.SetTimeScale(1f);

        if (!Singleton<SettingsManager>.Instance.showcaseMode && !Singleton<SettingsManager>.Instance.trailerMode)
        {
            UIMenuRoundEnd menu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundEnd) as UIMenuRoundEnd;
            if (menu != null)
            {
                Singleton<UIManager>.Instance.PushMenu(menu, true);
            }
        }

        victoryCircleWipe.Reset();
        CleanUpRound();

        // showcase / trailer loading continuation (after transition has occurred)
        if (Singleton<SettingsManager>.Instance.showcaseMode || Singleton<SettingsManager>.Instance.trailerMode)
        {
            if (matchWinners.Count > 0)
            {
                StartCoroutine(EndMatch());
            }
            else
            {
                yield return StartCoroutine(LoadNextRound());
                StartRound();
            }
        }
    }

    /// <summary>
    /// In test mode, immediately load specified indicated level
    /// </summary>
    /// <returns></returns>
    public IEnumerator JumpToLevel(int levelID)
    {
        LevelAsset targetLevelAsset = Singleton<LevelManager>.Instance.GetLevelAssetByIndex(levelID);
        if (targetLevelAsset == null)
        {
            yield break;
        }
        
        Singleton<LevelManager>.Instance.InsertLevelNextInPlaylist(targetLevelAsset);
        
        Singleton<TimeKeeper>.Instance.SetTimeScale(0f);
        yield return StartCoroutine(transitionCircleWipe.TransitionIn(null)); // wipe is traveling in realtime
        gameState = GameState.Menu;
        Singleton<TimeKeeper>.Instance.SetTimeScale(1f);
        victoryCircleWipe.Reset();

        CleanUpRound();

        yield return StartCoroutine(LoadNextRound());
        StartRound();
    }

    /// <summary>
    /// In test mode, immediately end round and load next level
    /// </summary>
    /// <returns></returns>
    public IEnumerator SkipToNextLevel()
    {
        Singleton<TimeKeeper>.Instance.SetTimeScale(0f);
        yield return StartCoroutine(transitionCircleWipe.TransitionIn(null)); // wipe is traveling in realtime
        gameState = GameState.Menu;
        Singleton<TimeKeeper>.Instance.SetTimeScale(1f);
        victoryCircleWipe.Reset();

        CleanUpRound();

        yield return StartCoroutine(LoadNextRound());
        StartRound();
    }

    bool PlayerJustWonDeathMatch(Player player)
    {
        int playerID = GetRowID(player);
        
        // check to see if the player would have already won if they weren't dead
        if (matchScores[playerID].Points - matchScores[playerID].Suicides - matchScores[playerID].TeamKills >= Singleton<SettingsManager>.Instance.matchScoreGoal)
        {
            return true;
        }

        return false;
    }

    bool PlayerCouldWinDeathMatchThisRound(Player player)
    {
        if (player.actorState == Actor.ActorState.Dead)
        {
            return false;
        }
        else
        {
            // Same row as GetRowID, so team matches share a score row.
            int playerID = Singleton<SettingsManager>.Instance.teamMatch ? player.team : player.playerID;
            
            int currentScore = matchScores[playerID].Points - matchScores[playerID].Suicides - matchScores[playerID].TeamKills;

            // check score of players who can still fight to see if they *could* win this round
            int remainingPossibleKills = 0;
            for (int i = 0; i < players.Count; i++)
            {
                // Counts every other living opponent as a possible kill this round.
                if (players[i] != player && players[i].actorState != Actor.ActorState.Dead)
                {
                    if (!AreOpponents(player, players[i]))
                    {
                        continue;
                    }
                    
                    remainingPossibleKills += 1;
                }
            }

            if (currentScore + remainingPossibleKills >= Singleton<SettingsManager>.Instance.matchScoreGoal)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    
    bool AnotherPlayerCouldWinDeathMatchThisRound(Player player)
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] == player)
            {
                continue;
            }
            
            if (PlayerCouldWinDeathMatchThisRound(players[i]))
            {
                return true;
            }
        }

        return false;
    }

    // starts the endgame sequence if the one of the conditions are met
    IEnumerator CheckPlayersLeftStanding()
    {
        // golden disc matches end whenever someone scores a disc (this happens immediately on disc score)
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            yield break;
        }
        else if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.KingOfTheHill)
        {
            // don't end the round just because no players remain
            yield break;
        }
        else if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            int hidersLeft = HidersLeftStandingNow();
            
            // - check for seeker victory conditions here, since AddPlayerSuicide() and AddPlayerKill() dont need to trigger on every death
            if (this.IsInRevealPhase)
            {
                // add seeker score results by taking hider's score and give it to the seeker
                Player seeker = GetSeeker();
                foreach (var player in players)
                {
                    // only update hider scores
                    if (!player.IsHider)
                    {
                        continue;
                    }

                    // only adds a point for hiders that got hidden
                    if (player.actorState == Actor.ActorState.Alive)
                    {
                        AddHideAndSeekPoint(player);
                    }
                    else
                    {
                        AddHideAndSeekPoint(seeker);
                    }
                }

                // only show and display hider victory text if there are still hiders left
                if (hidersLeft > 0)
                {
                    // show hidden player victory text
                    UIMenuRoundTitles menuRoundTitles = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundTitles) as UIMenuRoundTitles;
                    if (menuRoundTitles != null)
                    {
                        Singleton<UIManager>.Instance.PushMenu(menuRoundTitles, true);
                        menuRoundTitles.ShowHidersWinTitle();
                    }

                    foreach (var player in players)
                    {
                        player.canWalk = false;
                        player.playerInput.StartVibration(0.7f, 0.2f);
                    }

                    foreach (var player in players)
                    {
                        if (player.IsHider && player.actorState == Actor.ActorState.Alive)
                        {
                            // show seeker particle effect quickly before reveal. I'd use an animation instead, if one were available
                            player.ShowSeekerPFX();
                            yield return new WaitForSecondsRealtime(1f);
                            player.RevealHider();
                            yield return new WaitForSecondsRealtime(0.5f);
                        }
                    }

                    // stop recording a few moments after the last player dies (because it's weird as hell otherwise, cropping off seeker expressions)
                    PauseRecording(0f);
                }
            }
            else if (IsInSeekingPhase)
            {
                // if the seeker killed the last hider, ensure their victory state is declared (AddHideAndSeekPoint())
                if (hidersLeft == 0)
                {
                    seekTimer = SeekDuration;
                    
                    // add seeker score results by taking hider's score and give it to the seeker
                    Player seeker = GetSeeker();
                    foreach (var player in players)
                    {
                        // only update hider scores
                        if (!player.IsHider)
                        {
                            continue;
                        }

                        // only give a point for hiders that got killed
                        AddHideAndSeekPoint(seeker);
                    }
                }
            }
        }

        // do these event before the wait, so we're never stuck waiting if somehow the player has been 'stopped'
        yield return new WaitForSeconds(0.15f);

        // kill decoys on last player standing
        if (OpponentsLeftStandingNow() <= 1 && !isKillingAllDecoys)
        {
            if (killAllDecoysRoutine != null)
            {
                StopCoroutine(killAllDecoysRoutine);
            }
            killAllDecoysRoutine = KillAllDecoys();
            StartCoroutine(killAllDecoysRoutine);
        }

        // don't end round until seeker reveal is complete!
        if (this.IsInRevealPhase && HidersLeftStandingNow() > 0)
        {
            // short buffer, since seeker already did their own delay in reveal
            yield return new WaitForSeconds(0.65f);
        }
        else if (Singleton<SettingsManager>.Instance.trailerMode)
        {
            // small buffer for seeing the last 
            yield return new WaitForSeconds(3f);
        }
        else
        {
            // give AddPlayerDeath() a chance to catch up
            yield return new WaitForSeconds(1.3f);
        }

        // stop recording/ snap webm file immediately if we know that this is the last player dying (check to ensure that it's still not the match winning decoy dying)
        if (Singleton<SettingsManager>.Instance.GameOptions.recordReplays && OpponentsLeftStandingNow() <= 1)
        {
            PauseRecording(0f);
        }

        // if someone still lives, or if tutorial level, end round
        if (OpponentsLeftStandingNow() <= 1)
        {
            Singleton<AudioManager>.Instance.SetGameplayMusicState(AudioManager.GameplayMusicState.RoundEnd);
            
            if (Singleton<SettingsManager>.Instance.showcaseMode || Singleton<SettingsManager>.Instance.trailerMode)
            {
                EndRound();
            }
            else
            {
                // add survival score if the player won the match
                if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Survival && !Singleton<LevelManager>.Instance.level.isTutorialLevel && lastPlayerStanding != null)
                {
                    int playerID = GetRowID(lastPlayerStanding);

                    // add point
                    matchScores[playerID].Points += 1;

                    if (matchScores[playerID].Points >= Singleton<SettingsManager>.Instance.matchScoreGoal && !matchWinners.Contains(playerID)) {
                        matchWinners.Add(playerID);
                    }
                }

                // add tiebreaker score if it's a tiebreaker match
                if (Singleton<SettingsManager>.Instance.tieBreaker && lastPlayerStanding != null)
                {
                    int playerID = GetRowID(lastPlayerStanding);
                    if (matchWinners.Contains(playerID))
                    {
                        matchWinners.Clear();
                        matchWinners.Add(playerID);
                    }
				}

				if (!Singleton<SettingsManager>.Instance.teamMatch && OpponentsLeftStandingNow() == 1){
					lastPlayerStanding.metadata.LastPlayerStanding += 1;
				}

                while (gameState == GameState.Paused)
                {
                    yield return null;
                }

                EndRound();
            }
        }
    }

    IEnumerator KillAllDecoys()
    {
        // wait a moment - there can be a delay in the decoys
        yield return new WaitForSecondsRealtime(0.2f);

        // Set only after the first wait, so a check in that 0.2s window could start a second run;
        // the newer run replaces the stored routine.
        isKillingAllDecoys = true;

        // stagger in case of any final particle effects
        for (int i = 0; i < activeDecoys.Count; i++)
        {
            if (activeDecoys[i] != null)
            {
                activeDecoys[i].Die(Actor.DeathType.outofbounds);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }
    }

    public void KillDecoy(Player player)
    {
        for (int i = 0; i < activeDecoys.Count; i++)
        {
            // only kill the decoy that came from the target player
            if (activeDecoys[i] != null && activeDecoys[i].actorState == Actor.ActorState.Alive && activeDecoys[i].owner == player)
            {
                StartCoroutine(KillDecoyAfterDelay(activeDecoys[i]));
            }
        }
    }

    // give time for last second hits to land and be counted
    IEnumerator KillDecoyAfterDelay(Decoy decoy)
    {
        yield return new WaitForSecondsRealtime(0.333f);

        // The decoy may already be dead or recycled after the delay, so it is checked again.
        if (decoy != null && decoy.gameObject.activeSelf && decoy.actorState == Actor.ActorState.Alive)
        {
            decoy.Die(Actor.DeathType.outofbounds);
        }
    }

    public bool AreDangersPresentForPlayer(Player player)
    {
        if (player.actorState == Actor.ActorState.Falling)
        {
            return true;
        }
        if (player.IsDashing)
        {
            return true;
        }
        if (Singleton<LevelManager>.Instance.level != null && Singleton<LevelManager>.Instance.level.isFallingApart)
        {
            return true;
        }
        if (!(Singleton<LevelManager>.Instance.IsInBounds(player.transform.position)))
        {
            return true;
        }
        if (activeExplosives.Count > 0)
        {
            return true;
        }
        if (AreAnyObstaclesMoving())
        {
            return true;
        }

        for (int i = 0; i < activeDiscs.Count; i++)
        {
            // other players' discs that aren't sitting dormant on the floor
            if (activeDiscs[i].DiscOwner != null && activeDiscs[i].DiscOwner != player &&
                activeDiscs[i].movement != Projectile.Movement.Dropped &&
                activeDiscs[i].movement != Projectile.Movement.Squished)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Get the current number of unaffected players (who share the last living player's team/character)
    /// </summary>
    /// <returns></returns>
    public int OpponentsLeftStandingNow()
    {
        // do some cleanup
        int playerCount = 0;
        lastPlayerStanding = null;

        if (this.IsInRevealPhase)
        {
            // since we've reached the reveal state in hide and seek mode, just treat all players as dead (so we know when to continue with round end logic)
            return 0;
        }
        
        if (Singleton<SettingsManager>.Instance.teamMatch)
        {
            // Indexed by team number; teams 1 and 2 are counted, team 0 players are tallied but
            // never counted as a team.
            int[] playersStandingPerTeam = new int[3];
            int teamsStanding = 0;

            foreach (var player in players)
            {
                // count players as alive if they haven't completed the tutorial on a tutorial level
                if (player.actorState != Actor.ActorState.Dead || (!player.hasCompletedTutorial && Singleton<LevelManager>.Instance.level.isTutorialLevel))
                {
                    lastPlayerStanding = player;
                    playersStandingPerTeam[player.team]++;
                    playerCount++;
                }
            }

            for (int i = 1; i < 3; i++)
            {
                teamsStanding += playersStandingPerTeam[i] > 0 ? 1 : 0;
            }

            // if a single team has been left standing, that counts as if the game is definitely over
            return teamsStanding;
        }
        else
        {
            foreach (var player in players)
            {
                // count players as alive if they haven't completed the tutorial on a tutorial level
                if (player.actorState != Actor.ActorState.Dead || (!player.hasCompletedTutorial && Singleton<LevelManager>.Instance.level.isTutorialLevel))
                {
                    lastPlayerStanding = player;
                    playerCount++;
                }
            }
        }

        return playerCount;
    }

    public int HidersLeftStandingNow()
    {
        int count = 0;
        
        foreach (var player in players)
        {
            // count the number of players that are alive and are labeled as hiders
            if (player.actorState != Actor.ActorState.Dead && player.IsHider)
            {
                count++;
            }
        }

        // store the last remaining hider (used for victory logic later in the round)
        if (count == 1)
        {
            foreach (var player in players)
            {
                if (player.actorState != Actor.ActorState.Dead && player.IsHider)
                {
                    lastHiderKilled = player;
                    break;
                }
            }
        }

        return count;
    }

    public bool AreAnyObstaclesMoving()
    {
        for (int i = 0; i < Singleton<LevelManager>.Instance.level.allMovingObstacles.Length; i++)
        {
            if (Singleton<LevelManager>.Instance.level.allMovingObstacles[i].movementState == MovingObstacle.MovementState.Moving)
            {
                return true;
            }
        }

        return false;
    }

    IEnumerator ShowSeeker(Player seeker)
    {
        gameState = GameState.TransitionIn;

        victoryCircleWipe.startColor = seeker.character.Color.SetAlpha(0.33f);
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/transition_in");
        StartCoroutine(victoryCircleWipe.TransitionIn(seeker.transform, 0.8f));
        
        // wait as the seeker traverses up from outside the level
        yield return StartCoroutine(MakePlayerWaveAfterDelay(seeker));
        
        // pause for the screen tranisition
        while (gameState == GameState.Paused)
        {
            yield return null;
        }

        UIMenuRoundTitles menuRoundTitles = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundTitles) as UIMenuRoundTitles;
        if (menuRoundTitles != null)
        {
            Singleton<UIManager>.Instance.PushMenu(menuRoundTitles, true);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show_seeker");
            menuRoundTitles.ShowSeekerTitle();
            
            while (menuRoundTitles.titlesShowing)
            {
                yield return null;
            }

            // don't allow hide & seek phases to start with the game in the paused state
            while (gameState == GameState.Paused)
            {
                yield return null;
            }
        }

        while (gameState == GameState.Paused)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Starts the Seeker hide and seek logic
    /// </summary>
    /// <returns></returns>
    IEnumerator StartSeekingPhase()
    {
        Player seeker = GetSeeker();
        
        // remove the wave effect and restore their collider
        seeker.HideSeekerPFX();
        seeker.playerInput.StopVibration(); // "Steady hand?"
        seeker.gameObject.layer = LayerMask.NameToLayer("Player");
        
        // start blender animation
        gameState = GameState.TransitionIn;

        victoryCircleWipe.startColor = seeker.character.Color.SetAlpha(0.33f);

        // ensure all hider players are frozen
        foreach (var player in players)
        {
            player.canWalk = false;

            if (player.IsHider)
            {
                player.canRotate = false;
                player.RotateSnapToLastInputMove();
            }
        }

        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/transition_in");
        StartCoroutine(victoryCircleWipe.TransitionIn(seeker.transform, 0.8f));
        
        // Gong!
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/gong");
        
        // wait as the seeker traverses up from outside the level
        yield return new WaitForSecondsRealtime(0.4f);
        
        // pause for the screen tranisition
        while (gameState == GameState.Paused)
        {
            yield return null;
        }

        UIMenuRoundTitles menuRoundTitles = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundTitles) as UIMenuRoundTitles;
        if (menuRoundTitles != null)
        {
            Singleton<UIManager>.Instance.PushMenu(menuRoundTitles, true);
            menuRoundTitles.ShowSeekTitle();
            
            while (menuRoundTitles.titlesShowing)
            {
                yield return null;
            }

            // don't allow hide & seek phases to start with the game in the paused state
            while (gameState == GameState.Paused)
            {
                yield return null;
            }
        }

        while (gameState == GameState.Paused)
        {
            yield return null;
        }
        
        // Un-gong!
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/transition_out");
        
        yield return StartCoroutine(victoryCircleWipe.TransitionOut(false, 0.8f));
        yield return new WaitForSeconds(0.4f);
        
        // seek phase has begun!
        foreach (var player in players)
        {
            if (player.actorState == Actor.ActorState.Alive)
            {
                player.Go();
            }
        }
        gameState = GameState.Playing;
    }
    
    IEnumerator MakePlayerWaveAfterDelay(Player player, float delay = 0.7f)
    {
        yield return new WaitForSecondsRealtime(delay);
        player.Wave(forceWave: true);
    }
    
    /// <summary>
    /// Called by seeker, so we can run "last second" checks on the attempt bar
    /// </summary>
    public void OnSeekAttempted(int seekAttemptsRemaining)
    {
        seekAttemptBar.PulseSeekBar();
        
        // Only the final attempt triggers the wait for discs in flight before hiders win.
        if (seekAttemptsRemaining == 0)
        {
            StartCoroutine(CheckLastSeekAttempt());
        }
    }

    /// <summary>
    /// Make sure this is called immediately after <see cref="OnSeekAttempted"/>
    /// </summary>
    /// <returns></returns>
    IEnumerator CheckLastSeekAttempt()
    {
        bool discsWereStillInTheAir = false;
        
        // if there are any active discs, wait until all discs have stopped moving, since they may show up all over the arena
        while (AreAnyActiveDiscsStillInTheAir())
        {
            discsWereStillInTheAir = true;
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);
        
        // maybe one is still near ya fam
        while (AreAnyActiveDiscsStillInTheAir())
        {
            discsWereStillInTheAir = true;
            yield return null;
        }
        
        if (discsWereStillInTheAir)
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (this.IsInSeekingPhase)
        { 
            HidersWin();
        }
    }

    /// <summary>
    /// Forces the reveal phase, clears all discs and restarts the players-left check, which scores
    /// the round.
    /// </summary>
    private void HidersWin()
    {
        // give up, "end match" on seeker
        seekTimer = SeekDuration;
        Singleton<TimeKeeper>.Instance.EndGoldenDiscRound();
        
        // kill all active discs in play, since they've run out of steam
        CleanUpDiscs();
        foreach (var player in players)
        {
            player.HasDiscs = 0;
        }
        
        StopCoroutine(playersLeftStandingRoutine);
        playersLeftStandingRoutine = CheckPlayersLeftStanding();
        StartCoroutine(playersLeftStandingRoutine);
    }
    /// <summary>
    /// Used for a few hide and seek events so the playing field clears up when starting or ending a round
    /// </summary>
    /// <returns></returns>
    bool AreAnyActiveDiscsStillInTheAir()
    {
        // Dropped discs lie dormant on the floor, as in AreDangersPresentForPlayer.
        if (activeDiscs.Count == 0)
        {
            return false;
        }
        else
        {
            foreach (var disc in activeDiscs)
            {
                switch (disc.movement)
                {
                    case Projectile.Movement.Thrown:
                    case Projectile.Movement.Homing:
                        return true;
                }
            }

            return false;
        }
    }


    // starts the endgame sequence if the one of the conditions are met
    IEnumerator EndGoldenDiscRound(Player winningPlayer)
    {
        // Uses realtime waits and holds through pauses so the recording is not cut off
        // mid-victory; StopAllCoroutines at the end also stops this routine, which is why the
        // score display starts afterwards.
        gameState = GameState.TransitionOut;
        Singleton<TimeKeeper>.Instance.EndGoldenDiscRound();
        
        // sound 2 of 2: Golden disc round sound
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/win_golden_boomerang");
        
        // brief pause before the disc victory borrowed from last player standing logic
        yield return new WaitForSecondsRealtime(0.5f);

        // don't allow activate more transition events while the game is paused
        while (gameState == GameState.Paused)
        {
            yield return null;
        }
        
        victoryCircleWipe.startColor = winningPlayer.character.Color.SetAlpha(0.33f);
        StartCoroutine(victoryCircleWipe.TransitionIn(winningPlayer.transform));
        
        yield return new WaitForSecondsRealtime(2f);
        
        // don't allow the gif recording to stop in the middle of a victory sequence
        while (gameState == GameState.Paused)
        {
            yield return null;
        }

        if (Singleton<SettingsManager>.Instance.GameOptions.recordReplays)
        {
            gifRecorder.PauseRecording();
        }

        // buffer between the end of the gif / camera effect and things finishing
        if (gameState != GameState.Paused)
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }
        
        // don't allow the round to end if the player pauses the game after the buffer ends
        while (gameState == GameState.Paused)
        {
            yield return null;
        }

        Singleton<TimeKeeper>.Instance.SetTimeScale(0f);
        gameState = GameState.Menu;
        StopAllCoroutines();
        
        PreventNegativeScores();

        StartCoroutine(DisplayRoundScores(false));
    }

    IEnumerator EndMatch()
    {
        gameState = GameState.TransitionOut;
        
        // only use the camera function if it's an actual score victory
        Player winningPlayer = null;
        // The camera focus and victory sound only apply to solo deathmatch winners who are still
        // alive.
        if (matchWinners.Count > 0 && Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Kills && !Singleton<SettingsManager>.Instance.teamMatch)
        {
            // mark the winner
            for (int i = 0; i < players.Count; i++)
            {
                if (matchWinners.Contains(players[i].playerID))
                {
                    if (players[i].actorState == Actor.ActorState.Alive)
                    {
                        players[i].WinMatch();
                        winningPlayer = players[i];
                    }
                }
            }
        }
        
        // show last points for a little longer due to match conclusion
        Singleton<TimeKeeper>.Instance.EndMatch();

        // don't allow activate more transition events while the game is paused
        while (gameState == GameState.Paused)
        {
            yield return null;
        }

        if (winningPlayer == null)
        {
            yield return new WaitForSecondsRealtime(2f);

            // don't allow the recording to stop in the middle of a victory sequence
            while (gameState == GameState.Paused)
            {
                yield return null;
            }

            if (Singleton<SettingsManager>.Instance.GameOptions.recordReplays)
            {
                gifRecorder.PauseRecording();
            }

            // buffer between the end of the gif / camera effect and things finishing
            if (gameState != GameState.Paused)
            {
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
        else
        {
            yield return new WaitForSecondsRealtime(0.5f);

            // don't allow the recording to stop in the middle of a victory sequence
            while (gameState == GameState.Paused)
            {
                yield return null;
            }

            victoryCircleWipe.startColor = winningPlayer.character.Color.SetAlpha(0.25f);
            
            // only play victory sound for a single winner
            if (matchWinners.Count == 1)
            {
                Singleton<AudioManager>.Instance.WinMatch();
            }

            StartCoroutine(victoryCircleWipe.TransitionIn(winningPlayer.transform));
            yield return new WaitForSecondsRealtime(1.5f);

            if (Singleton<SettingsManager>.Instance.GameOptions.recordReplays)
            {
                gifRecorder.PauseRecording();
            }

            // buffer between the end of the gif / camera effect and things finishing
            if (gameState != GameState.Paused)
            {
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }

        if (Singleton<SettingsManager>.Instance.showcaseMode)
        {
            // return to menu
            gameState = GameState.Menu;

            Singleton<UIManager>.Instance.DisableGameplayCanvas();
            Singleton<UIManager>.Instance.ExitShowcase();
            yield break;
        }

        // don't allow the round to end if the player pauses the game after the buffer ends
        while (gameState == GameState.Paused)
        {
            yield return null;
        }
        
        // With a focused winner the victory wipe has already covered the screen, so the transition
        // wipe is skipped.
        EndRound(winningPlayer != null ? false : true);
    }

    /// <summary>
    /// I suggest running this before the Instructions panel pops up but after ending the match
    /// </summary>
    public void GiveAwardsToPlayers()
    {
        // populate final scores
        for (int i = 0; i < players.Count; i++)
        {
            int rowID = GetRowID(players[i]);
            // The final score shown here leaves out team kills, unlike the totals used for
            // winning.
            players[i].metadata.FinalScore = matchScores[rowID].Points - matchScores[rowID].Suicides;
            players[i].awards.Clear();
        }

        // Hide & Seek awards
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            GiveEveryoneARank();
            return;
        }


        // Kills
        GiveEveryoneAwardsFor(MatchAward.DoubleKill, "DoubleKills");
        GiveEveryoneAwardsFor(MatchAward.TripleKill, "TripleKills");
        GiveEveryoneAwardsFor(MatchAward.NoDashes, "Dashes", false);

        // Setup the *Kills award
        GiveAwardsForTotalKills(0f, 7f);

        // Most:
        GiveAwardFor(MatchAward.GoodCatch, "DiscsCaught", true, 10, 2f);
        GiveAwardFor(MatchAward.LastPlayerStanding, "LastPlayerStanding", true, Mathf.Round(roundNumber / 3f), 1f);
        GiveAwardFor(MatchAward.MostUnarmed, "TimeDisarmed", true, 45f, 1f);
        GiveAwardFor(MatchAward.LeastDisarmed, "TimeDisarmed", false, 5f, 2f);
        GiveAwardFor(MatchAward.MostUnitsMoved, "MoveDistance", true, 500f, 100f);
        GiveAwardFor(MatchAward.LeastUnitsMoved, "MoveDistance", false, 1000f, 100f);
        
        GiveAwardFor(MatchAward.LongestKillDistance, "LongestKillDistance", true, 15f, 1f);
        GiveAwardFor(MatchAward.ShortestKillDistance, "LongestKillDistance", false, 8f, 1f, true);
        
        GiveAwardFor(MatchAward.MostBamboozled, "TimeBamboozled", true, 11f, 1f);
        GiveAwardFor(MatchAward.MostControlledKills, "ControlledKills", true, 1f, 1f);

        GiveAwardFor(MatchAward.MostDashes, "Dashes", true, 10f, 5f);
        GiveAwardFor(MatchAward.MostDashesOverHazards, "DashesOverHazards", true, 5f);
        
        GiveAwardFor(MatchAward.MostDeaths, "Deaths", true, roundNumber, 9f);
        
        GiveAwardFor(MatchAward.MostDisarmedByPlayers, "DisarmedByPlayers", true, 2f);
        
        GiveAwardFor(MatchAward.MostDiscsStolen, "DiscsStolen", true, 1f);
        GiveAwardFor(MatchAward.MostDodges, "Dodges", true, 2f);
        GiveAwardFor(MatchAward.MostExplosiveKills, "ExplosiveKills", true, 1f);
        GiveAwardFor(MatchAward.MostExplosiveSuicides, "ExplosiveSuicides", true, 0f);
        GiveAwardFor(MatchAward.MostFallSuicides, "FallSuicides", true, 2f);
        GiveAwardFor(MatchAward.MostFireKills, "FireKills", true);
        GiveAwardFor(MatchAward.MostFiresExtinguished, "FiresExtinguished", true);
        GiveAwardFor(MatchAward.MostFlippedSwitches, "FlippedSwitches", true, 8f);
        GiveAwardFor(MatchAward.MostFrozenKills, "FrozenKills", true);
        GiveAwardFor(MatchAward.MostKillsAfterDeath, "KillsAfterDeath", true);
        GiveAwardFor(MatchAward.MostKillsWhileBamboozled, "KillsWhileBamboozled", true);
        GiveAwardFor(MatchAward.MostKillsWhileDisarmed, "KillsWhileDisarmed", true);
        GiveAwardFor(MatchAward.MostOnFire, "TimeOnFire", true, 3f);
        GiveAwardFor(MatchAward.MostOrbitalThrows, "OrbitalThrows", true);
        GiveAwardFor(MatchAward.MostOutOfBoundsSuicides, "OutOfBoundsSuicides", true, 2f);
        GiveAwardFor(MatchAward.MostPlayersDisarmed, "PlayersDisarmed", true);
        GiveAwardFor(MatchAward.MostPowerupsCollected, "PowerupsCollected", true, 0, 2f);
        GiveAwardFor(MatchAward.MostPushes, "Pushes", true, 1f);
        GiveAwardFor(MatchAward.MostPushKills, "PushKills", true);
        GiveAwardFor(MatchAward.MostSpin, "SpinAngle", true, 540f);
        GiveAwardFor(MatchAward.MostSquishDeaths, "SquishDeaths", true);
        GiveAwardFor(MatchAward.MostSquishKills, "SquishKills", true);
        GiveAwardFor(MatchAward.MostTeamDeaths, "TeamDeaths", true);
        GiveAwardFor(MatchAward.MostTeamKills, "TeamKills", true);
        GiveAwardFor(MatchAward.MostTeleportKills, "TeleportKills", true);
        GiveAwardFor(MatchAward.MostTeleportDeaths, "TeleportDeaths", true);
        GiveAwardFor(MatchAward.MostThrowKills, "ThrowKills", true, 5f);
        GiveAwardFor(MatchAward.MostTimeAiming, "TimeAiming", true, 5f);
        GiveAwardFor(MatchAward.MostTimeDisguised, "TimeDisguised", true, 9f);
        GiveAwardFor(MatchAward.MostTimeInPlants, "TimeInPlants", true, 6f);
        GiveAwardFor(MatchAward.MostTimeOutOfBounds, "TimeOutOfBounds", true, 9f);
        GiveAwardFor(MatchAward.MostTimeSlimed, "TimeSlimed", true);
        GiveAwardFor(MatchAward.MostTimeHoldingGoldenDisc, "TimeHoldingGoldenDisc", true);
        
        // more complex awards
        GiveAwardFor(MatchAward.NeedlessViolence, "FinalScore", true, Singleton<SettingsManager>.Instance.matchScoreGoal);
        GiveEveryoneThrowAccuracyAwards(0.1f, 0.66f);
        GiveSpecialAwardFor(MatchAward.Swordsmanship);
        GiveSpecialAwardFor(MatchAward.OnlyMeleeKills);
        GiveSpecialAwardFor(MatchAward.MoreTeamKillsThanKills);
        GiveSpecialAwardFor(MatchAward.MostBlocks);
        GiveSpecialAwardFor(MatchAward.MostEfficient);
        GiveEveryonePacifistAwards();

        // consolation prizes for anyone who didn't win anything
        GiveEveryoneConsolationAwards();

        // give a close second award, and reserve space for adding the rank
        GiveCloseSecondAward();
        
        if (!Singleton<SettingsManager>.Instance.teamMatch)
        {
            GiveEveryoneARank();
        }

        // shuffle awards in place
        for (int i = 0; i < players.Count; i++)
        {
            for (int j = 0; j < players[i].awards.Count; j++)
            {
                MatchAward temp = players[i].awards[j];
                int randomIndex = UnityEngine.Random.Range(j, players[i].awards.Count);
                players[i].awards[j] = players[i].awards[randomIndex];
                players[i].awards[randomIndex] = temp;
            }

            // move the priority ones to the front
            for (int j = 0; j < players[i].awards.Count; j++)
            {
                if (players[i].awards[j].Priority)
                {
                    MatchAward temp = players[i].awards[j];
                    players[i].awards.RemoveAt(j);
                    players[i].awards.Insert(0, temp);
                }
            }

            // the local players' awards unlock the platform achievements they map to
            if (players[i].GetComponent<PlayerAI>() == null)
            {
                foreach (MatchAward award in players[i].awards)
                {
                    achievementManager.UnlockAchievementFromMatchAward(award);
                }
            }
        }
    }

    /// <summary>
    /// Scans players in order keeping a running best; a later player who beats the best by less
    /// than winningMargin voids the award. Example: minimum 10, margin 2, scores 12 then 13: 13 is
    /// not above 12 + 1, so nobody gets it.
    /// </summary>
    void GiveAwardFor(MatchAward award, string awardCondition, bool highestScore = true, float minimumScore = 0f, float winningMargin = 1f, bool zeroIsNotAllowed = false)
    {
        Player awarded = null;
        float compareScore = minimumScore;

        for (int i = 0; i < (players.Count); i++)
        {
            // WARNING: only public fields are supported via this method
            float playerScore = Convert.ToSingle(players[i].metadata.GetType().GetField(awardCondition).GetValue(players[i].metadata));
            if (highestScore)
            {
                if (playerScore >= compareScore)
                {
                    // The margin applies only once the best is above the minimum; the first player
                    // at or over the minimum wins it outright.
                    if (playerScore > (compareScore + ((compareScore > minimumScore) ? winningMargin - 1f : 0f)))
                    {
                        // good, we have a unique winner that passes!
                        awarded = players[i];
                    }
                    else
                    {
                        // toss both players, there is not enough of a margin!
                        awarded = null;
                    }

                    // reset the compare score to what we currently have
                    compareScore = playerScore;
                }
            }
            else
            {
                if (playerScore < compareScore)
                {
                    if (zeroIsNotAllowed && playerScore == 0f)
                    {
                        continue;
                    }

                    // Lowest-score branch: a tie or near tie voids the winner, same as the highest
                    // branch but subtracting the margin plus one.
                    if (playerScore < (compareScore - ((compareScore < minimumScore) ? winningMargin + 1f : 0f)))
                    {
                        // good, we have a unique loser that passes!
                        awarded = players[i];
                    }
                    else
                    {
                        // toss both players, there is not enough of a margin!
                        awarded = null;
                    }
                    
                    // reset the compare score to what we currently have
                    compareScore = playerScore;
                }
            }
        }
        
        if (awarded != null){
            awarded.awards.Add(award);
        }
    }

    void GiveEveryoneAwardsFor(MatchAward award, string awardCondition, bool highestScore = true, float minimumScore = 0f)
    {
        for (int i = 0; i < (players.Count); i++)
        {
            // WARNING: only public fields are supported via this method
            float playerScore = Convert.ToSingle(players[i].metadata.GetType().GetField(awardCondition).GetValue(players[i].metadata));
            if ((highestScore && playerScore > minimumScore) || (!highestScore && playerScore <= minimumScore))
            {
                players[i].awards.Add(award);
                if (players[i].awards.Contains(MatchAward.TripleKill) && players[i].awards.Contains(MatchAward.DoubleKill))
                {
                    players[i].awards.Remove(MatchAward.DoubleKill);
                }
            }
        }
    }

    void GiveEveryoneThrowAccuracyAwards(float minRatio = 0.5f, float maxRatio = 0.5f)
    {
        for (int i = 0; i < (players.Count); i++)
        {
            float throwKillRatio;
            if (players[i].metadata.Throws > 0)
            {
                 throwKillRatio = (float)(players[i].metadata.ThrowKills + players[i].metadata.Deflections) / players[i].metadata.Throws;
            }
            else
            {
                throwKillRatio = 0f;
            }
            
            if (throwKillRatio > 0f && throwKillRatio < minRatio)
            {
                players[i].awards.Add(MatchAward.InaccurateThrows);
            }
            else if (throwKillRatio > maxRatio)
            {
                players[i].awards.Add(MatchAward.AccurateThrows);
            }
        }
    }

    void GiveEveryonePacifistAwards()
    {
        for (int i = 0; i < (players.Count); i++)
        {
            if (players[i].metadata.Attacks + players[i].metadata.Throws + players[i].metadata.PushKills + players[i].metadata.SquishKills == 0)
            {
                players[i].awards.Add(MatchAward.Pacifist);
            }
        }
    }

    void GiveAwardsForTotalKills(float minimumScore = 0f, float winningMargin = 1f)
    {
        Player awarded = null;
        float compareScore = minimumScore;
        
        for (int i = 0; i < (players.Count); i++)
        {
            float playerScore = players[i].metadata.MeleeKills + players[i].metadata.PushKills + players[i].metadata.ThrowKills + players[i].metadata.TeamKills;
            
            if (playerScore == 0)
            {
                players[i].awards.Add(MatchAward.NoKills);
            }
            else if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Survival && players.Count > 2 && playerScore >= compareScore)
            {
                if (playerScore > (compareScore + ((compareScore > minimumScore) ? winningMargin - 1f : 0f)))
                {
                    // good, we have a unique winner that passes!
                    awarded = players[i];
                }
                else
                {
                    // toss both players, there is not enough of a margin!
                    awarded = null;
                }

                // reset the compare score to what we currently have
                compareScore = playerScore;
            }
        }
        
        if (awarded != null){
            awarded.awards.Add(MatchAward.MostKills);
        }
    }

    void GiveSpecialAwardFor(MatchAward award)
    {
        Player awarded = null;
        float compareScore = 0f;
        float playerScore = 0f;
        for (int i = 0; i < (players.Count); i++)
        {
            if (award == MatchAward.Swordsmanship && players[i].metadata.Attacks > 4)
            {
                // Integer division if these metadata fields are ints, so the ratio is 0 or a whole
                // number.
                playerScore = (players[i].metadata.MeleeKills + players[i].metadata.Blocks) / players[i].metadata.Attacks;
            }
            else if (award == MatchAward.OnlyMeleeKills)
            {
                playerScore = (players[i].metadata.ThrowKills == 0 && players[i].metadata.ExplosiveKills == 0 && players[i].metadata.PushKills == 0) ? players[i].metadata.MeleeKills : 0f;
            }
            else if (award == MatchAward.OnlyThrowKills)
            {
                playerScore = (players[i].metadata.MeleeKills == 0 && players[i].metadata.ExplosiveKills == 0 && players[i].metadata.PushKills == 0) ? players[i].metadata.ThrowKills : 0f;
            }
            else if (award == MatchAward.MoreTeamKillsThanKills)
            {
                playerScore = players[i].metadata.TeamKills - players[i].metadata.MeleeKills - players[i].metadata.PushKills - players[i].metadata.ThrowKills;
            }
            else if (award == MatchAward.MostBlocks)
            {
                playerScore = (players[i].metadata.Blocks + players[i].metadata.Deflections);
            }
            else if (award == MatchAward.MostEfficient && players[i].metadata.Throws + players[i].metadata.Attacks > 0)
            {
                // Same integer division concern; a ratio under 0.4 is zeroed so low efficiency
                // never wins.
                playerScore = ((players[i].metadata.TotalKills + players[i].metadata.Deflections + players[i].metadata.Blocks) / (players[i].metadata.Throws + players[i].metadata.Attacks));
                if (playerScore < 0.4f)
                {
                    playerScore = 0f;
                }
            }
            
            if (playerScore > compareScore)
            {
                if (playerScore > compareScore)
                {
                    // good, we have a unique winner that passes!
                    awarded = players[i];
                }
                else
                {
                    // toss both players, there is not enough of a margin!
                    awarded = null;
                }

                // reset the compare score to what we currently have
                compareScore = playerScore;
            }
        }
        
        if (awarded != null){
            awarded.awards.Add(award);
        }
    }

    void GiveCloseSecondAward()
    {
        // won't really work in team mode or with fewer than three players
        if (Singleton<SettingsManager>.Instance.teamMatch || players.Count < 3)
        {
            // Compares row IDs to player IDs, which only works outside team matches.
            return;
        }

        // otherwise loop through and get the top two non-zero scores
        int highestScore = 0;
        int winnerRowID = -1;
        int secondPlaceScore = 0;
        int secondPlaceRowID = -1;
        bool tiedForFirstOrSecond = false;

        foreach (var row in matchScores)
        {
            int totalScore = matchScores[row.Key].Points - matchScores[row.Key].Suicides - matchScores[row.Key].TeamKills;
            
            // A new leader pushes the old leader down to second place.
            if (totalScore > highestScore)
            {
                secondPlaceRowID = winnerRowID;
                secondPlaceScore = highestScore;
                highestScore = totalScore;
                winnerRowID = row.Key;
                
                tiedForFirstOrSecond = false;
            }
            else if (totalScore == highestScore)
            {
                tiedForFirstOrSecond = true;
            }
            else if (totalScore > secondPlaceScore)
            {
                secondPlaceScore = totalScore;
                secondPlaceRowID = row.Key;

                tiedForFirstOrSecond = false;
            }
            else if (totalScore == secondPlaceScore)
            {
                tiedForFirstOrSecond = true;
            }
        }
        
        // tie for first = no award
        // tie for second = also no award
        // no second = also no award
        if (tiedForFirstOrSecond || secondPlaceRowID == -1)
        {
            return;
        }

        // one person wins the award if they're within one point of the winner
        if (highestScore - secondPlaceScore < 2)
        {
            // we need to give it to the player corresponding to the row (assuming we're in free for all)
            // (this system doesn't technically work for team matches)
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i].playerID == secondPlaceRowID)
                {
                    players[i].awards.Add(MatchAward.CloseSecond);
                    
                    // done, since player ID should be unique
                    return;
                }
            }
        }
    }

    void GiveEveryoneConsolationAwards()
    {
        for (int i = 0; i < (players.Count); i++)
        {
            if (players[i].awards.Count == 0)
            {
                players[i].awards.Add(MatchAward.NoAward);
            }
        }
    }

    public GameObject GetPlayerWithLeastPowerups(bool livingPlayersOnly = false)
    {
        int compareNumPowerups = 999999;
        List<GameObject> losingPlayers = new List<GameObject>();

        for (int i = 0; i < players.Count; i++)
        {
            if (livingPlayersOnly && players[i].actorState != Actor.ActorState.Alive)
            {
                continue;
            }
            
            // Counts active powerup flags; with livingPlayersOnly and nobody alive, a random
            // player from the full list is returned.
            int numPlayerPowerups = EnumExt.CountSetFlags((ulong)players[i].activePowerup);

            if (numPlayerPowerups == compareNumPowerups)
            {
                losingPlayers.Add(players[i].gameObject);
            }
            else if (numPlayerPowerups < compareNumPowerups)
            {
                losingPlayers.Clear();
                losingPlayers.Add(players[i].gameObject);

                compareNumPowerups = numPlayerPowerups;
            }
        }

        // fallback
        if (losingPlayers.Count == 0)
        {
            losingPlayers.Add(players[UnityEngine.Random.Range(0, players.Count)].gameObject);
        }

        return losingPlayers[UnityEngine.Random.Range(0, losingPlayers.Count)].gameObject;
    }

    public GameObject GetPlayerWithMostPowerups(bool livingPlayersOnly = false)
    {
        int compareNumPowerups = 0;
        List<GameObject> winningPlayers = new List<GameObject>();

        for (int i = 0; i < players.Count; i++)
        {
            if (livingPlayersOnly && players[i].actorState != Actor.ActorState.Alive)
            {
                continue;
            }
            
            int numPlayerPowerups = EnumExt.CountSetFlags((ulong)players[i].activePowerup);

            if (numPlayerPowerups == compareNumPowerups)
            {
                winningPlayers.Add(players[i].gameObject);
            }
            else if (numPlayerPowerups > compareNumPowerups)
            {
                winningPlayers.Clear();
                winningPlayers.Add(players[i].gameObject);
                
                compareNumPowerups = numPlayerPowerups;
            }
        }

        // fallback
        if (winningPlayers.Count == 0)
        {
            winningPlayers.Add(players[UnityEngine.Random.Range(0, players.Count)].gameObject);
        }

        return winningPlayers[UnityEngine.Random.Range(0, winningPlayers.Count)].gameObject;
    }

    /// <summary>
    /// Use this to assign ranks to all insert-level players by sorting their total score
    /// </summary>
    private void GiveEveryoneARank()
    {
        UpdateMatchScoreTotals();
        int rank = 1;
        int oldPoints = 0;
        int oldRank = 0;

        // Tied totals share the rank of the first in the tie, and the next distinct total skips
        // ahead. Example: totals 5, 5, 3 give ranks 1, 1, 3. Starting oldPoints at 0 means a
        // leading total of 0 would get rank 0.
        foreach (KeyValuePair<int, MatchScore> row in matchScores.OrderByDescending(row => row.Value.Total))
        {
            if (row.Value.Total == oldPoints)
            {
                row.Value.Rank = oldRank; //used for cases with a tie
            }
            else
            {
                row.Value.Rank = rank;
            }
            
            oldPoints = row.Value.Total;
            oldRank = row.Value.Rank;
            rank++;
        }
    }

    /// <summary>
    /// Rather than assume the first player is the highest, make sure we calculate the max and check for a tie first.
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public bool IsLeadingPlayer(Player player)
    {
        if (Singleton<SettingsManager>.Instance.teamMatch)
        {
            return false;
        }

        // don't count a leader in two player matches
        if (players.Count < 3)
        {
            return false;
        }

        UpdateMatchScoreTotals();

        // populate all of the standings
        List<int> winningPlayers = new List<int>(6);
        int compareScore = 0;
        foreach (KeyValuePair<int, MatchScore> row in matchScores)
        {
            if (matchScores[row.Key].Total > compareScore)
            {
                winningPlayers.Clear();
                compareScore = matchScores[row.Key].Total;
            }
            if (matchScores[row.Key].Total >= compareScore)
            {
                winningPlayers.Add(row.Key);
            }
        }

        // exit if too many players share the top score
        if (winningPlayers.Count > matchScores.Count / 2f)
        {
            return false;
        }

        // now the winningPlayer array reflects the number of players, and only these indices are assigned a score
        if (winningPlayers.Contains(player.playerID))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    void UpdateMatchScoreTotals()
    {
        foreach (KeyValuePair<int, MatchScore> row in matchScores)
        {
            matchScores[row.Key].Total = matchScores[row.Key].Points - matchScores[row.Key].Suicides - matchScores[row.Key].TeamKills;
        }
    }

    public int PointsLeftToWin(Player candidate)
    {
        UpdateMatchScoreTotals();
        
        // update how much farther the player is to achieving victory
        int rowID = GetRowID(candidate);
        return Singleton<SettingsManager>.Instance.matchScoreGoal - matchScores[rowID].Total;
    }

    /// <summary>
    /// Scores are compared to the highest total, with a floor of 0. Example: best 7 and gap 4 means
    /// totals of 3 or less are losing.
    /// </summary>
    public bool IsALosingPlayer(Player candidate, int pointDifference = 4)
    {
        // failsafe required when players first join live gameplay
        UpdateMatchScoreTotals();
        
        // get highest score in room
        int highestScore = 0;
        foreach (KeyValuePair<int, MatchScore> row in matchScores)
        {
            if (matchScores[row.Key].Total > highestScore)
            {
                highestScore = matchScores[row.Key].Total;
            }
        }

        // in team matches, use the team's score instead of the separate characters
        int playerID;
        if (Singleton<SettingsManager>.Instance.teamMatch) {
            playerID =  candidate.team;
        } else {
            playerID = candidate.playerID;
        }
        
        // update how much farther the player is to achieving victory
        if (matchScores[playerID].Total <= highestScore - pointDifference)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    
    public List<GameObject> GetLosingPlayers(int pointDifference = 3)
    {
        UpdateMatchScoreTotals();
        List<GameObject> losingPlayers = new List<GameObject>();
        
        // get highest score in room
        int highestScore = 0;
        foreach (KeyValuePair<int, MatchScore> row in matchScores)
        {
            if (matchScores[row.Key].Total > highestScore)
            {
                highestScore = matchScores[row.Key].Total;
            }
        }

        for (int i = 0; i < players.Count; i++)
        {
            // update how much farther the player is to achieving victory
            int rowID = GetRowID(players[i]);
            if (matchScores[rowID].Total <= highestScore - pointDifference)
            {
                losingPlayers.Add(players[i].gameObject);
            }
        }

        return losingPlayers;
    }
    
    #endregion

    void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }


    /// <summary>
    /// Checks whether the current player is the seeker (and is in Hide and Seek mode)
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public bool IsPlayerSeeker (Player player)
    {
        if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
        {
            return false;
        }

        if (players.IndexOf(player) == seekerIndex)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds and returns the 'seeker' player (even if they are dead)
    /// </summary>
    /// <returns></returns>
    public Player GetSeeker ()
    {
        // Returns null only when seekerIndex is past the end of the list, which can happen if
        // players leave.
        if (seekerIndex >= players.Count)
        {
            return null;
        }

        return players[seekerIndex];
    }

    /// <summary>
    /// Get the next seeker, and check if it's a bot player
    /// </summary>
    /// <returns></returns>
    public bool IsNextSeekerABot ()
    {
        // ok because Next respects seeker rollover correctly
        return (players[(seekerIndex + 1) % players.Count].GetComponent<AI>()) != null;
    }
}
