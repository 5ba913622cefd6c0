/*
 * Runs one player slot in the character-select lobby. The slot is bound to a Rewired player and an
 * input device, and each frame that player's input moves it through the ReadyState machine while
 * it browses the character grid and cycles hats. SetReadyState is where a state change swaps
 * prompts, circle sprites, colors and tweens, and it then asks UIMenuLobby to re-check whether
 * everyone is ready. SelectGridCell and SelectAltGridCell keep currentGridCell, the shown
 * character model and the prompts in step, and they notify the grid cells involved. While the
 * match settings menu shows its Teams module, Update maps left and right input to teams 1 and 2
 * instead. Rumble uses one tracked coroutine for short pulses and a direct intensity setter for
 * the held ready-charge feedback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;
using DG.Tweening;
using UnityEngine.EventSystems;

public class UILobbyPlayer : UIPlayer
{
    /// <summary>
    /// Light grey tint for the circle while the slot is not showing a readied character. At setup
    /// the icon gets this color times 0.9, which scales all four channels (0.85 becomes 0.765,
    /// alpha 1.0 becomes 0.9).
    /// </summary>
    private Color circleColorSelecting = new Color(0.85f, 0.85f, 0.85f, 1.0f);
    private static Vector3 modelEulerAngles = new Vector3(80.0f, 0.0f, 90.0f);
    /// <summary>
    /// A stick deflection beyond plus or minus 0.2 counts as a press. ChangeMovementAxesIntoButtons
    /// uses the same threshold to decide that an axis is still held, so one push produces one step.
    /// </summary>
    private static float deadZone = 0.2f;
    /// <summary>
    /// Rewired action names. Each call site picks the Switch variant when UIManager reports that
    /// this player has a Switch joystick, and the plain name otherwise.
    /// </summary>
    public static string joinAction = "Dash";
    public static string joinActionSwitch = "UISubmit";
    /// <summary>
    /// Back actions, chosen per call in the same way as the join actions. The generic UICancel
    /// action is also accepted, except from a KeyboardTwo slot.
    /// </summary>
    private static string backAction = "Back";
    private static string backActionSwitch = "UICancel";

    /// <summary>
    /// The lobby reads the alt-character swap and hat cycling from the UI actions: UIRestore swaps,
    /// UITabLeft and UITabRight cycle the hats.
    /// </summary>
    private const int swapActionId = RewiredConsts.Action.UIRestore;
    private const int prevAltActionId = RewiredConsts.Action.UITabLeft;
    private const int nextAltActionId = RewiredConsts.Action.UITabRight;

    /// <summary>
    /// Device the slot was bound to by AssignInputDevice. KeyboardTwo is the second keyboard map
    /// category. With None, Update returns before reading any input.
    /// </summary>
    public enum InputDevice
    {
        None,
        Joystick,
        Keyboard,
        KeyboardTwo
    }
    public InputDevice inputDevice;

    /// <summary>
    /// Disabled hides the slot, Available shows the join prompt, Selecting browses the grid, and
    /// Ready has locked in a character. Update switches its per-frame handling on this value.
    /// </summary>
    public enum ReadyState
    {
        Disabled,
        Available,
        Selecting,
        Ready
    }

    private UIMenuLobby uiMenuLobby;
    private bool isSelectingTeam = false;

    public Sprite circleSpriteDashed;
    public Sprite circleSpriteSolid;
    public Sprite circleSpriteFilled;
    public Sprite circleSpriteLocked;

    protected UIPlayerIcon playerIcon;
    private GameObject joinPrompt;
    private GameObject readyPrompt;
    private GameObject lockedPrompt;
    private GameObject lockedOverlay;
    public UIDotNavigation hatNavigation;


    /// <summary>
    /// Written only at the end of SetReadyState, so SetReadyState can compare the new state with
    /// the old one while it configures visuals.
    /// </summary>
    public UILobbyPlayer.ReadyState readyState;
    /// <summary>
    /// Cell this slot currently occupies. SelectGridCell and SelectAltGridCell keep it in step with
    /// the model shown, and a Selecting state re-entered from Ready reuses it.
    /// </summary>
    public UICharacterGridCell currentGridCell;

    /// <summary>
    /// Set by the press that joins the slot or marks it Ready. A later fresh press in Ready clears
    /// it, so the button press that changed the state cannot go straight into holding for the ready
    /// charge.
    /// </summary>
    private bool inputDashBlocked;
    /// <summary>
    /// Tracks only the continuous rumble started by SetVibration, so StopVibration can return early
    /// when none is active. Pulses from StartVibration leave it unchanged.
    /// </summary>
    private bool controllerIsVibrating;

    /// <summary>
    /// Previous-frame "axis held" flags. Every stick handler requires both flags to be false, so a
    /// held stick moves one step and must return inside the dead zone before it moves again.
    /// </summary>
    private bool xAxisInUse;
    private bool yAxisInUse;

    /// <summary>
    /// The pulse coroutine currently running, kept so StartVibration can stop it before starting
    /// another.
    /// </summary>
    private IEnumerator vibrationRoutine;

    /// <summary>
    /// Invoked only from the Available state, and only when no slot in the lobby is Ready or
    /// Selecting.
    /// </summary>
    public UnityEvent OnBackButtonPressed = new UnityEvent();

    /// <summary>
    /// Fetches the lobby menu before base setup, so uiMenuLobby is already set while the base class
    /// runs. The circle must have children named JoinPrompt, ReadyPrompt, LockedPrompt and
    /// LockedOverlay, or the .gameObject access after Find throws.
    /// </summary>
    public override void SetupUIPlayer(int playerID)
    {
        uiMenuLobby = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;

        base.SetupUIPlayer(playerID);

        circle.color = circleColorSelecting;
        circle.sprite = circleSpriteDashed;

        joinPrompt = circle.transform.Find("JoinPrompt").gameObject;
        readyPrompt = circle.transform.Find("ReadyPrompt").gameObject;
        lockedPrompt = circle.transform.Find("LockedPrompt").gameObject;
        lockedOverlay = circle.transform.Find("LockedOverlay").gameObject;
        lockedOverlay.SetActive(false);

        // The icon is created only once, so calling setup again reuses the existing icon.
        if (playerIcon == null)
        {
            playerIcon = Instantiate(uiMenuLobby.lobbyPlayerPlayerIconPrefab, circle.transform);
            playerIcon.SetColor(circleColorSelecting * 0.9f);
        }

        ScheduleLayoutUpdate();
        isSelectingTeam = false;
    }

    /// <summary>
    /// Rebinds the slot to the Rewired player for playerID and forces it back to Human; Update uses
    /// this to let a bot slot's own player reclaim it. AssignInputDevice may disable the slot.
    /// Otherwise any non-Disabled slot returns to Available, which releases its grid cell.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        rewiredPlayer = ReInput.players.GetPlayer(playerID);
        playerType = PlayerType.Human;
        playerIcon.SetPlayer(playerID, playerType);
        AssignInputDevice();
        isSelectingTeam = false;
        controllerIsVibrating = false;
        if (readyState != ReadyState.Disabled)
        {
            SetReadyState(ReadyState.Available);
        }
    }

    /// <summary>
    /// A joystick takes priority. Otherwise the player claims a keyboard map category through
    /// AssignKeyboardMapIfAvailable. With a second keyboard allowed, one slot gets map One and the
    /// next gets map Two. Without it, one slot claims One and also takes Two if Two is free. The
    /// device found then decides whether the slot is disabled, hidden or re-enabled, and sets the
    /// action shown on its prompts.
    /// </summary>
    public void AssignInputDevice()
    {
        inputDevice = InputDevice.None;
        if (rewiredPlayer.controllers.joystickCount >= 1)
        {
            inputDevice = InputDevice.Joystick;
        }
        else
        {
            // Turns off this player's own keyboard maps before claiming again. Without this, a map
            // enabled by an earlier assignment would stay on even if the player now ends up with
            // the other map or with none.
            rewiredPlayer.controllers.maps.SetMapsEnabled(false, SettingsManager.Rewired_MapID_Keyboard_One);
            rewiredPlayer.controllers.maps.SetMapsEnabled(false, SettingsManager.Rewired_MapID_Keyboard_Two);

            if (Singleton<SettingsManager>.Instance.GameOptions.secondKeyboardAllowed)
            {
                if (AssignKeyboardMapIfAvailable(SettingsManager.Rewired_MapID_Keyboard_One))
                    inputDevice = InputDevice.Keyboard;
                else if (AssignKeyboardMapIfAvailable(SettingsManager.Rewired_MapID_Keyboard_Two))
                    inputDevice = InputDevice.KeyboardTwo;
                else
                {
                    rewiredPlayer.controllers.hasKeyboard = false;
                    inputDevice = InputDevice.None;
                }
            }
            else
            {
                if (AssignKeyboardMapIfAvailable(SettingsManager.Rewired_MapID_Keyboard_One))
                {
                    // The result is ignored. If another player already holds map Two, this player
                    // still becomes Keyboard with only map One.
                    AssignKeyboardMapIfAvailable(SettingsManager.Rewired_MapID_Keyboard_Two);
                    inputDevice = InputDevice.Keyboard;
                }
                else
                {
                    rewiredPlayer.controllers.hasKeyboard = false;
                    inputDevice = InputDevice.None;
                }
            }
        }

        // Overwrites the false values written in the failure branches. A Joystick player always
        // ends with hasKeyboard false.
        rewiredPlayer.controllers.hasKeyboard = inputDevice == InputDevice.Keyboard || inputDevice == InputDevice.KeyboardTwo;

        // A human slot with no device is hidden at once and leaves its grid cell.
        if (playerType == PlayerType.Human && inputDevice == InputDevice.None)
        {
            SetReadyState(ReadyState.Disabled, true);
            SelectGridCell(null);
        }
        // Keyboard players are hidden when more than 3 joysticks are connected.
        else if (playerType == PlayerType.Human && (inputDevice == InputDevice.Keyboard || inputDevice == InputDevice.KeyboardTwo) && ReInput.controllers.joystickCount > 3)
        {
            // With more than three joysticks connected, a keyboard slot is hidden as well, and the
            // lobby is told so through keyboardPlayersAreHidden.
            if (uiMenuLobby != null)
            {
                uiMenuLobby.keyboardPlayersAreHidden = true;
            }
            SetReadyState(ReadyState.Disabled, true);
            SelectGridCell(null);
        }
        else if (inputDevice != InputDevice.None && playerType == PlayerType.Human && readyState == ReadyState.Disabled)
        {
            SetReadyState(ReadyState.Available);
        }

        if (inputDevice != InputDevice.None)
        {
            if (joinPrompt != null)
            {
                joinPrompt.GetComponentInChildren<ButtonPrompt>().Init(rewiredPlayer, Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? joinActionSwitch : joinAction);
            }

            if (readyPrompt != null)
            {
                readyPrompt.GetComponentInChildren<ButtonPrompt>().Init(rewiredPlayer, Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? joinActionSwitch : joinAction);
            }
        }
    }
    /// <summary>
    /// Claims keyboard map category mapID for this player unless another player that has a keyboard
    /// already has an enabled keyboard map of that category; on a claim the category is enabled.
    /// Off PC it always returns false, so keyboard slots end up None there. Example: player 0 holds
    /// map One, so player 1 asking for One gets false, then asking for Two gets true.
    /// </summary>
    private bool AssignKeyboardMapIfAvailable(int mapID)
    {
        // Only PC players can have their keyboard assigned.
        if (Singleton<SettingsManager>.Instance.currentPlatform != SettingsManager.Platform.PC)
        {
            return false;
        }
        for (int i = 0; i < ReInput.players.Players.Count; i++)
        {
            if (ReInput.players.Players[i] == rewiredPlayer)
            {
                continue;
            }

            if (ReInput.players.Players[i].controllers.hasKeyboard)
            {
                foreach (ControllerMap keyboardMap in ReInput.players.Players[i].controllers.maps.GetMaps(ControllerType.Keyboard, 0))
                {
                    if (keyboardMap.categoryId == mapID && keyboardMap.enabled)
                    {
                        return false;
                    }
                }
            }
        }

        rewiredPlayer.controllers.maps.SetMapsEnabled(true, mapID);
        return true;
    }

    /// <summary>
    /// Runs in three steps. Tweens run even when the state does not change: calling Disabled again
    /// still kills the tweens, and Ready again punches again. The method then returns if the state
    /// is the same. Otherwise it configures prompts and visuals for the new state, stores the
    /// state, and asks the lobby to re-check readiness only while the lobby is the current menu.
    /// </summary>
    public void SetReadyState(UILobbyPlayer.ReadyState newState, bool skipAnimation = false)
    {
        if (newState == ReadyState.Disabled)
        {
            playerIcon.SetActive(false);

            // Stops any running scale tween so the shrink below starts from the current scale and
            // no earlier pop keeps playing.
            circle.transform.DOKill();

            if (skipAnimation)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // The 0.1 second shrink calls Disable when it finishes. Disable re-checks the
                // state, so a slot re-enabled during the shrink is not hidden.
                circle.transform.DOScale(Vector3.one * 0.25f, 0.1f).OnComplete(Disable);
            }
        }
        else if (readyState == ReadyState.Disabled)
        {
            // Leaving Disabled reactivates the object, resets the scale, and pops the circle in
            // from half size to full with an OutBack ease (From reverses the tween).
            gameObject.SetActive(true);

            circle.transform.DOKill();
            circle.transform.localScale = Vector3.one;
            circle.transform.DOScale(Vector3.one * 0.5f, 0.2f).SetEase(Ease.OutBack).From();
        }
        else if (newState == ReadyState.Ready)
        {
            circle.transform.DOKill();
            circle.transform.localScale = Vector3.one;

            circle.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 2, 0);
        }

        // Up to here only animations have run. A repeated state changes no prompts and does not
        // notify the lobby.
        if (readyState == newState) return;
        switch (newState)
        {
            case UILobbyPlayer.ReadyState.Available:

                if (joinPrompt != null)
                {
                    joinPrompt.SetActive(true);
                }

                if (readyPrompt != null)
                {
                    readyPrompt.SetActive(false);
                }

                if (lockedPrompt != null)
                {
                    lockedPrompt.SetActive(false);
                }

                // Available releases the grid cell, clears the character model and hides hat
                // navigation, so another player can take the cell.
                SelectGridCell(null);

                circle.color = circleColorSelecting;
                circle.sprite = circleSpriteDashed;
                playerIcon.SetActive(false);
                SetCharacterModel(null);
                hatNavigation.Hide();
                break;
            case UILobbyPlayer.ReadyState.Selecting:
                if (joinPrompt != null)
                {
                    joinPrompt.SetActive(false);
                }

                playerIcon.SetActive(true);

                // Keeps the cell held before, for example when coming back from Ready. Otherwise
                // it takes a random free cell. If none is free, the slot stays Selecting with no
                // cell.
                if (currentGridCell != null)
                {
                    SelectGridCell(currentGridCell);
                }
                else if (uiMenuLobby != null)
                {
                    UICharacterGridCell randomGridCell = uiMenuLobby.GetRandomAvailableGridCell();
                    if (randomGridCell != null)
                    {
                        SelectGridCell(randomGridCell);
                    }
                }

                // readyState still holds the old state here, so the scale pop plays when joining
                // from Available but not when backing out of Ready.
                if (readyState != UILobbyPlayer.ReadyState.Ready)
                {
                    characterOffset.transform.DOScale(0.75f, 0.1f).SetEase(Ease.OutExpo).From();
                }
                if (character != null)
                {
                    character.anim.SetTrigger("Idle");
                    character.SetFacialExpression(character.idleFace, 0.7f);
                }
                break;
            case UILobbyPlayer.ReadyState.Ready:
                if (joinPrompt != null)
                {
                    joinPrompt.SetActive(false);
                }

                if (readyPrompt != null)
                {
                    readyPrompt.SetActive(false);
                }

                if (lockedPrompt != null)
                {
                    lockedPrompt.SetActive(false);
                }
                playerIcon.SetActive(true);
                // Ready visuals and the wave animation apply only when a cell is held. The cell is
                // told through OnReady, and the circle switches to the filled sprite in the cell's
                // character color.
                if (currentGridCell != null)
                {
                    currentGridCell.OnReady(this);
                    circle.color = currentGridCell.backgroundColorCharacter;
                    circle.sprite = circleSpriteFilled;
                    playerIcon.SetColor(currentGridCell.borderColor);

                    if (character != null)
                    {
                        character.anim.ResetTrigger("Idle");
                        character.anim.SetTrigger("Wave");
                        character.SetFacialExpression(character.victoryFace, 0.7f);
                    }
                }

                hatNavigation.Hide();
                break;
        }
        // Assigned after the switch because the cases above read the previous state.
        readyState = newState;

        if (uiMenuLobby != null)
        {
            UIMenuBase currentMenu = Singleton<UIManager>.Instance.GetCurrentMenu();
            if (currentMenu != null && currentMenu == uiMenuLobby)
            {
                uiMenuLobby.CheckIfAllPlayersAreReady();
            }
        }
    }

    /// <summary>
    /// Callback for the shrink tween. It deactivates the object only if the slot is still Disabled
    /// when the tween ends.
    /// </summary>
    protected override void Disable()
    {
        if (readyState == ReadyState.Disabled)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns the slot into a bot. It takes the given cell, or a random free one when the cell is
    /// null, then optionally picks a hat and marks the slot Ready. The hat loop starts from a
    /// random unlocked hat and runs at most numUnlockedHats + 1 times. It keeps the first hat that
    /// is unlocked and not worn by another Ready slot, and steps to the next hat otherwise. Example
    /// with 2 unlocked hats: it checks up to three hats, and if the third still clashes it falls
    /// back to HatType.None.
    /// </summary>
    public void SetBot(UICharacterGridCell gridCell)
    {
        gameObject.SetActive(true);
        playerType = PlayerType.Bot;
        playerIcon.SetPlayer(playerID, playerType);

        if (uiMenuLobby != null)
        {
            if (gridCell == null)
            {
                UICharacterGridCell randomGridCell = uiMenuLobby.GetRandomAvailableGridCell();
                if (randomGridCell != null)
                {
                    SelectGridCell(randomGridCell);
                }
            }
            else
            {
                SelectGridCell(gridCell);
            }
        }

        if (Singleton<SettingsManager>.Instance.GameOptions.botsWearHats && character != null)
        {
            character.equippedHat = Singleton<GameManager>.Instance.GetRandomUnlockedHatForCharacter(character.characterType);
            int numUnlockedHats = Singleton<GameManager>.Instance.GetNumUnlockedHatsForCharacter(character.characterType);
            for (int i = 0; i < numUnlockedHats + 1; i++)
            {
                if (!IsAnotherPlayerWearingMyHat() && Singleton<GameManager>.Instance.IsHatUnlockedForCharacter(character.characterType, character.equippedHat))
                {
                    break;
                }
                else
                {
                    if (i == numUnlockedHats)
                    {
                        character.equippedHat = HatType.None;
                        break;
                    }
                    else
                    {
                        character.equippedHat = Singleton<GameManager>.Instance.GetNextUnlockedHatForCharacter(character.characterType, character.equippedHat);
                    }
                }
            }
            character.SetHat();
        }
        SetReadyState(ReadyState.Ready);
    }

    /// <summary>
    /// Compares this slot's equipped hat with every other lobby slot, but only slots already in
    /// Ready count. Slots still selecting may wear the same hat.
    /// </summary>
    private bool IsAnotherPlayerWearingMyHat()
    {
        for (int i = 0; i < uiMenuLobby.uiPlayers.Length; i++)
        {
            if (uiMenuLobby.uiPlayers[i] == this)
            {
                continue;
            }

            if (uiMenuLobby.uiPlayers[i].readyState == ReadyState.Ready && uiMenuLobby.uiPlayers[i].character.equippedHat == character.equippedHat)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A real team change to 1 or 2 slides the model in: from 16 units to the right for team 1 and
    /// from 16 to the left for team 2. Colors are then set after base.SetTeam. Team 0 uses the
    /// cell's colors, and teams 1 and 2 use the team background and the character's team color. A
    /// change is also passed to the Teams module of the match settings menu, if that module is
    /// showing, so the player is reassigned there.
    /// </summary>
    public override void SetTeam(int team)
    {
        bool didTeamChange = false;
        if (this.team != team)
        {
            didTeamChange = true;
            if (team != 0)
            {
                characterOffset.transform.localPosition = Vector3.zero;
                if (team == 1)
                {
                    characterOffset.transform.DOLocalMove(new Vector2(16f, 0f), 0.15f).From();
                }
                else
                {
                    characterOffset.transform.DOLocalMove(new Vector2(-16f, 0f), 0.15f).From();
                }
            }
        }

        base.SetTeam(team);

        // With no team, the circle shows the character color only while Ready and the grey
        // selecting tint otherwise.
        if (currentGridCell != null && team == 0)
        {
            if (readyState == ReadyState.Ready)
            {
                circle.color = currentGridCell.backgroundColorCharacter;
            }
            else
            {
                circle.color = circleColorSelecting;
            }
            playerIcon.SetColor(currentGridCell.borderColor);
        }
        else if (team == 1)
        {
            circle.color = Singleton<ColorManager>.Instance.GetTeamBackgroundColor(team);
            playerIcon.SetColor(character.colorTeamOne);
        }
        else if (team == 2)
        {
            circle.color = Singleton<ColorManager>.Instance.GetTeamBackgroundColor(team);
            playerIcon.SetColor(character.colorTeamTwo);
        }

        if (didTeamChange)
        {
            UIMenuMatchSettings matchSettingsMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.MatchSettings) as UIMenuMatchSettings;
            if (matchSettingsMenu != null)
            {
                UIMatchSettingTeamsModule teamsModule = matchSettingsMenu.GetCurrentMatchSettingModule() as UIMatchSettingTeamsModule;
                if (teamsModule != null)
                {
                    teamsModule.AssignPlayerToTeam(this, true);
                }
            }
        }
    }

    /// <summary>
    /// Nothing is read without a device or while the event system is not sending navigation events.
    /// Match settings is handled first and returns early. The lobby branch then acts by ready state
    /// and refreshes the axis flags at the end.
    /// </summary>
    void Update()
    {
        if (inputDevice == InputDevice.None) return;

        if (!Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents) return;

        UIMenuBase currentMenu = Singleton<UIManager>.Instance.GetCurrentMenu();

        // On the Teams module, only humans act: left picks team 1, right picks team 2, and
        // UIRestore toggles bot teams. This branch refreshes the axis flags itself because it
        // returns before the end of Update.
        if (playerType == PlayerType.Human && currentMenu != null && currentMenu.MenuID == UIMenuBase.MenuType.MatchSettings)
        {
            UIMenuMatchSettings matchSettingsMenu = currentMenu as UIMenuMatchSettings;
            if (matchSettingsMenu != null && matchSettingsMenu.GetCurrentMatchSettingModuleType() == UIMatchSettingModule.MatchSetting.Teams)
            {
                // Check Teams
                if (rewiredPlayer.GetAxis("Move Horizontal") < -deadZone && !xAxisInUse && !yAxisInUse)
                {
                    SetTeam(1);
                }
                else if (rewiredPlayer.GetAxis("Move Horizontal") > deadZone && !xAxisInUse && !yAxisInUse)
                {
                    SetTeam(2);
                }

                // Check Bots
                UIMatchSettingTeamsModule teamsModule = matchSettingsMenu.GetCurrentMatchSettingModule() as UIMatchSettingTeamsModule;
                if (teamsModule != null && (rewiredPlayer.GetButtonDown("UIRestore")))
                {
                    teamsModule.ToggleBotTeams();
                }

                ChangeMovementAxesIntoButtons();
            }
            return;
        }
        else if (currentMenu != null && currentMenu.MenuID == UIMenuBase.MenuType.Lobby)
        {
            // When a bot slot's own Rewired player presses join or Start, the slot becomes human
            // again through Reset, and the bot sliders are refreshed. The return skips the rest of
            // this frame's handling.
            if (playerType == PlayerType.Bot)
            {
                if (rewiredPlayer.GetButtonDown(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? joinActionSwitch : joinAction) || rewiredPlayer.GetButtonDown("Start"))
                {
                    Reset();
                    if (uiMenuLobby != null)
                    {
                        uiMenuLobby.UpdateBotSliders();
                    }
                    return;
                }
            }

            // Switch Player Change Applet
            if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
            {
                if (rewiredPlayer.GetButtonDown("Start") && uiMenuLobby != null && Singleton<TimeKeeper>.Instance.TimeSinceUnscaled(uiMenuLobby.switchAppletTimestamp) > UIMenuLobby.switchAppletDelay)
                {
                    if (Singleton<UIManager>.Instance.ShowSwitchControllerApplet(6))
                    {
                        currentMenu.UpdateMasterButtonPrompts();
                    }
                    uiMenuLobby.switchAppletTimestamp = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
                }
            }

            // Player States
            switch (readyState)
            {
                // Join moves the slot to Selecting with a short rumble and the join sound.
                // inputDashBlocked is set, so the same press does not count toward the ready
                // charge later.
                case UILobbyPlayer.ReadyState.Available:
                    if (rewiredPlayer.GetButtonDown(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? joinActionSwitch : joinAction))
                    {
                        StartVibration(0.5f, 0.2f);
                        SetReadyState(UILobbyPlayer.ReadyState.Selecting);
                        inputDashBlocked = true;

                        if (uiMenuLobby != null)
                        {
                            uiMenuLobby.UpdateMasterButtonPrompts();
                        }

                        Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/join", "playerID", playerID, null);
                    }

                    // Back leaves the lobby only when no slot has joined; otherwise it does
                    // nothing here.
                    if (rewiredPlayer.GetButtonDown(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? backActionSwitch : backAction) ||
                        (inputDevice != InputDevice.KeyboardTwo && rewiredPlayer.GetButtonDown("UICancel")))
                    {
                        if (!uiMenuLobby.AreAnyPlayersReadyOrSelecting())
                        {
                            OnBackButtonPressed.Invoke();
                        }
                    }
                    // An Available slot has nothing to navigate, so any fresh stick push only
                    // punches the circle and plays the refusal sound.
                    if ((rewiredPlayer.GetAxis("Move Horizontal") < -deadZone || rewiredPlayer.GetAxis("Move Horizontal") > deadZone || rewiredPlayer.GetAxis("Move Vertical") > deadZone || rewiredPlayer.GetAxis("Move Vertical") < -deadZone) && !xAxisInUse && !yAxisInUse)
                    {
                        circle.transform.DOKill();
                        circle.transform.localScale = Vector3.one;
                        circle.transform.DOPunchScale(Vector3.one * 0.075f, 0.1f, 2, 0);
                        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/nope");
                    }
                    break;
                case UILobbyPlayer.ReadyState.Selecting:
                    // Join readies the slot only for an unlocked character. A locked character
                    // shakes the locked prompt and plays the refusal sound. With no cell nothing
                    // happens.
                    if (rewiredPlayer.GetButtonDown(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? joinActionSwitch : joinAction))
                    {
                        if (currentGridCell != null && Singleton<GameManager>.Instance.IsCharacterUnlocked(currentGridCell.currentCharacter.characterType))
                        {
                            StartVibration(0.75f, 0.2f);
                            SetReadyState(UILobbyPlayer.ReadyState.Ready);
                            // Saved after the state change, so the hat the character wears when
                            // readied is remembered as the last choice for that character.
                            Singleton<GameManager>.Instance.SaveLastSelectedHat(character.characterType, character.equippedHat);
                            inputDashBlocked = true;

                            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/ready", "playerID", playerID, null);

                            if (uiMenuLobby != null)
                            {
                                uiMenuLobby.UpdateHatPrompt(true);
                                uiMenuLobby.UpdateAltCharacterPrompt(true);
                            }
                        }
                        else if (currentGridCell != null)
                        {
                            StartVibration(0.75f, 0.1f);
                            lockedPrompt.transform.DOComplete();
                            lockedPrompt.transform.DOPunchPosition(new Vector3(-15, 0.0f, 0.0f), 0.4f, 15, 1.0f);
                            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/nope", "playerID", playerID, null);
                        }

                    }

                    // Back to Available releases the cell and clears the model.
                    if (rewiredPlayer.GetButtonDown(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? backActionSwitch : backAction) ||
                        (inputDevice != InputDevice.KeyboardTwo && rewiredPlayer.GetButtonDown("UICancel")))
                    {
                        SetReadyState(UILobbyPlayer.ReadyState.Available);
                        if (uiMenuLobby != null)
                        {
                            uiMenuLobby.UpdateMasterButtonPrompts();
                        }

                        Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/back", "playerID", playerID, null);
                    }

                    // The swap needs a held cell that has an alt character, and that alt character
                    // must be unlocked. The model then slides in from the right.
                    if (rewiredPlayer.GetButtonDown(swapActionId) && currentGridCell != null && currentGridCell.altCharacter != null && Singleton<GameManager>.Instance.IsCharacterUnlocked(currentGridCell.altCharacter.characterType))
                    {
                        Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/alt_character", "playerID", playerID, null);
                        SelectAltGridCell(currentGridCell);
                        SlideCharacterModelFromDirection(MoveDirection.Right);
                        if (uiMenuLobby != null)
                        {
                            uiMenuLobby.UpdateHatPrompt(true);
                            uiMenuLobby.UpdateAltCharacterPrompt(true);
                        }
                    }

                    // Each direction asks the lobby for the next free cell. A blocked move jiggles
                    // the current cell instead of moving. The horizontal and vertical checks are
                    // separate, and both read the axis flags from the previous frame.
                    if (uiMenuLobby != null && currentGridCell != null)
                    {
                        UICharacterGridCell nextGridCell = null;
                        if (rewiredPlayer.GetAxis("Move Horizontal") < -deadZone && !xAxisInUse && !yAxisInUse)
                        {
                            nextGridCell = uiMenuLobby.GetNextAvailableGridCell(currentGridCell, MoveDirection.Left);
                            if (nextGridCell != null)
                            {
                                SelectGridCell(nextGridCell);
                                SlideCharacterModelFromDirection(MoveDirection.Left);
                                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/select", "playerID", playerID, null);
                            }
                            else
                            {
                                currentGridCell.JiggleInDirection(MoveDirection.Left);
                            }
                        }
                        else if (rewiredPlayer.GetAxis("Move Horizontal") > deadZone && !xAxisInUse && !yAxisInUse)
                        {
                            nextGridCell = uiMenuLobby.GetNextAvailableGridCell(currentGridCell, MoveDirection.Right);
                            if (nextGridCell != null)
                            {
                                SelectGridCell(nextGridCell);
                                SlideCharacterModelFromDirection(MoveDirection.Right);
                                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/select", "playerID", playerID, null);
                            }
                            else
                            {
                                currentGridCell.JiggleInDirection(MoveDirection.Right);
                            }
                        }


                        if (rewiredPlayer.GetAxis("Move Vertical") > deadZone && !xAxisInUse && !yAxisInUse)
                        {
                            nextGridCell = uiMenuLobby.GetNextAvailableGridCell(currentGridCell, MoveDirection.Up);
                            if (nextGridCell != null)
                            {
                                SelectGridCell(nextGridCell);
                                SlideCharacterModelFromDirection(MoveDirection.Up);
                                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/select", "playerID", playerID, null);
                            }
                            else
                            {
                                currentGridCell.JiggleInDirection(MoveDirection.Up);
                            }
                        }
                        else if (rewiredPlayer.GetAxis("Move Vertical") < -deadZone && !xAxisInUse && !yAxisInUse)
                        {
                            nextGridCell = uiMenuLobby.GetNextAvailableGridCell(currentGridCell, MoveDirection.Down);
                            if (nextGridCell != null)
                            {
                                SelectGridCell(nextGridCell);
                                SlideCharacterModelFromDirection(MoveDirection.Down);
                                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/select", "playerID", playerID, null);
                            }
                            else
                            {
                                currentGridCell.JiggleInDirection(MoveDirection.Down);
                            }
                        }
                    }

                    // Hat cycling wraps at both ends. Left at index 0 jumps to the last unlocked
                    // hat. Right at index numUnlockedHats - 1 wraps to HatType.None and the start
                    // of the dots. With one or no unlocked hats it flashes a cross, and the break
                    // leaves the switch.
                    if ((rewiredPlayer.GetButtonDown(prevAltActionId) || rewiredPlayer.GetButtonDown(nextAltActionId)) && character != null)
                    {
                        int numUnlockedHats = Singleton<GameManager>.Instance.NumHatsUnlockedForCharacter(character.characterType);
                        int currentUnlockedHatIndex = Singleton<GameManager>.Instance.GetUnlockedHatIndex(character.characterType, character.equippedHat);
                        if (numUnlockedHats <= 1)
                        {
                            hatNavigation.FlashCross();
                            break;
                        }

                        HatType hatType = HatType.None;
                        bool didChangeHat = false;

                        if (rewiredPlayer.GetButtonDown(prevAltActionId))
                        {
                            if (currentUnlockedHatIndex > 0)
                            {
                                hatType = Singleton<GameManager>.Instance.GetPreviousUnlockedHatForCharacter(character.characterType, character.equippedHat);
                                hatNavigation.MoveLeft();
                                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/change_hat_left");
                            }
                            else
                            {
                                hatType = Singleton<GameManager>.Instance.GetLastUnlockedHatForCharacter(character.characterType);
                                hatNavigation.JumpToEnd(Singleton<GameManager>.Instance.GetUnlockedHatIndex(character.characterType, hatType));
                                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/change_hat_right");
                            }
                            didChangeHat = true;
                        }
                        else if (rewiredPlayer.GetButton(nextAltActionId))
                        {
                            if (currentUnlockedHatIndex < numUnlockedHats - 1)
                            {
                                hatType = Singleton<GameManager>.Instance.GetNextUnlockedHatForCharacter(character.characterType, character.equippedHat);
                                hatNavigation.MoveRight();
                                didChangeHat = true;
                                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/change_hat_right");
                            }
                            else
                            {
                                hatType = HatType.None;
                                hatNavigation.JumpToStart();
                                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/change_hat_left");
                            }
                            didChangeHat = true;
                        }

                        // A tab press only reaches here when one of the two branches above has set
                        // didChangeHat.
                        if (!didChangeHat)
                        {
                            break;
                        }

                        character.equippedHat = hatType;
                        character.SetHat();
                        character.BounceCurrentHat();

                        StartVibration(0.75f, 0.1f);
                        // The particle effect plays only when the hat was taken off, at the
                        // position GetHatInstancePos reports.
                        if (hatType == HatType.None && uiMenuLobby != null)
                        {
                            uiMenuLobby.PlayChangeHatPFX(character.GetHatInstancePos());
                        }

                        Singleton<GameManager>.Instance.SaveLastSelectedHat(character.characterType, character.equippedHat);
                    }
                    break;
                // Bots ignore input here. For a human, a fresh join press clears inputDashBlocked
                // and shakes the bot slider when more bots are needed. After that, holding join
                // adds unscaled frame time to the lobby's one shared ReadyCharge while all slots
                // are ready and no bots are missing, so every player who holds it adds time. The
                // rumble rises with the eased charge fraction times 0.5, and it stops at full
                // charge or when the player lets go.
                case UILobbyPlayer.ReadyState.Ready:
                    if (playerType != PlayerType.Bot)
                    {

                        if (rewiredPlayer.GetButtonDown(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? joinActionSwitch : joinAction))
                        {
                            inputDashBlocked = false;

                            if (uiMenuLobby != null)
                            {
                                uiMenuLobby.AreAllPlayersReady();
                            }

                            if (uiMenuLobby != null && uiMenuLobby.AreMoreBotsRequired())
                            {
                                StartVibration(0.75f, 0.1f);
                                uiMenuLobby.ShakeNumBotsSlider();
                            }
                        }

                        if (!inputDashBlocked && rewiredPlayer.GetButton(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? joinActionSwitch : joinAction) && uiMenuLobby != null && uiMenuLobby.AreAllPlayersReady() && !uiMenuLobby.AreMoreBotsRequired())
                        {
                            // increment ready charge
                            if (uiMenuLobby.ReadyCharge < UIMenuLobby.readyChargeDuration)
                            {
                                uiMenuLobby.ReadyCharge += Time.unscaledDeltaTime;
                                SetVibration(Easing.EaseOut(uiMenuLobby.ReadyCharge / UIMenuLobby.readyChargeDuration) * 0.5f);
                            }
                            // if we're ready to start, stop rumbling
                            if (uiMenuLobby.ReadyCharge >= UIMenuLobby.readyChargeDuration)
                            {
                                StopVibration();
                            }
                        }
                        else
                        {
                            StopVibration();
                        }

                        // Back from Ready returns to Selecting and keeps the same cell and model.
                        if (rewiredPlayer.GetButtonDown(Singleton<UIManager>.Instance.DoesPlayerHaveASwitchJoystick(rewiredPlayer) ? backActionSwitch : backAction) ||
                            (inputDevice != InputDevice.KeyboardTwo && rewiredPlayer.GetButtonDown("UICancel")))
                        {
                            SetReadyState(UILobbyPlayer.ReadyState.Selecting);
                            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/back", "playerID", playerID, null);

                            if (uiMenuLobby != null)
                            {
                                uiMenuLobby.UpdateHatPrompt(true);
                                uiMenuLobby.UpdateAltCharacterPrompt(true);
                            }
                        }
                    }
                    break;
            }
        }
        // Recorded after all handlers have run, so the next frame's checks see this frame's
        // deflection as already in use.
        ChangeMovementAxesIntoButtons();
    }

    /// <summary>
    /// True only when both players exist and this slot's Rewired player is the current master
    /// player.
    /// </summary>
    private bool IsMasterPlayer()
    {
        Rewired.Player masterPlayer = Singleton<UIManager>.Instance.GetCurrentMasterPlayer();
        if (masterPlayer == null || rewiredPlayer == null)
        {
            return false;
        }

        if (masterPlayer == rewiredPlayer)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Turns analog axes into edge-triggered presses. Example: the stick goes to 0.5, so a step is
    /// taken and the flag becomes true. It stays at 0.5, so no step is taken. It drops to 0.1, so
    /// the flag clears and the next push steps again.
    /// </summary>
    private void ChangeMovementAxesIntoButtons()
    {
        if (rewiredPlayer == null)
        {
            return;
        }
        xAxisInUse = Mathf.Abs(rewiredPlayer.GetAxis("Move Horizontal")) > deadZone;
        yAxisInUse = Mathf.Abs(rewiredPlayer.GetAxis("Move Vertical")) > deadZone;
    }

    /// <summary>
    /// Deselects the old cell before selecting the new one; passing null only clears
    /// currentGridCell. The model is rebuilt only when there is no model yet or the cell changes,
    /// so re-selecting the same cell keeps the equipped hat. A locked cell shows the locked sprite,
    /// overlay and prompt instead of the ready prompt.
    /// </summary>
    private void SelectGridCell(UICharacterGridCell targetGridCell)
    {
        if (currentGridCell != null && targetGridCell != currentGridCell)
        {
            currentGridCell.OnDeselect(this);
        }

        if (targetGridCell != null)
        {
            targetGridCell.OnSelect(this);

            if (character == null || targetGridCell != currentGridCell)
            {
                SetCharacterModel(targetGridCell.currentCharacter);
            }

            // Set after SetCharacterModel, and the hat navigation below reads character, so it
            // reflects the new model.
            currentGridCell = targetGridCell;

            if (playerIcon != null)
            {
                playerIcon.SetColor(targetGridCell.borderColor);
            }

            circle.color = circleColorSelecting;

            if (targetGridCell.lockState == UICharacterGridCell.LockState.Unlocked)
            {
                circle.sprite = circleSpriteDashed;
                lockedOverlay.SetActive(false);
            }
            else
            {
                circle.sprite = circleSpriteLocked;
                lockedOverlay.SetActive(true);
            }
            playerIcon.SetColor(targetGridCell.borderColor);

            if (readyPrompt != null)
            {
                readyPrompt.SetActive(targetGridCell.lockState == UICharacterGridCell.LockState.Unlocked);
            }

            if (lockedPrompt != null)
            {
                lockedPrompt.SetActive(targetGridCell.lockState == UICharacterGridCell.LockState.Locked);
            }

            if (uiMenuLobby != null)
            {
                uiMenuLobby.UpdateHatPrompt(true);
                uiMenuLobby.UpdateAltCharacterPrompt(true);
            }

            hatNavigation.Show(Singleton<GameManager>.Instance.NumHatsUnlockedForCharacter(targetGridCell.currentCharacter.characterType),
                    Singleton<GameManager>.Instance.GetUnlockedHatIndex(character.characterType, character.equippedHat));
        }
        else
        {
            currentGridCell = null;
        }
    }

    /// <summary>
    /// Stays on the same cell, so there is no deselect. The cell's OnSelectAltCharacter runs before
    /// currentCharacter is read, and the model comes from what the cell reports afterwards. When
    /// the visuals are set, BootAllOtherPlayersExceptMe runs on the cell. The hat prompt is not
    /// updated here; the caller in Update does that.
    /// </summary>
    private void SelectAltGridCell(UICharacterGridCell targetGridCell)
    {
        if (targetGridCell == null)
        {
            return;
        }

        targetGridCell.OnSelectAltCharacter();

        SetCharacterModel(targetGridCell.currentCharacter);
        currentGridCell = targetGridCell;

        if (playerIcon != null)
        {
            playerIcon.SetColor(targetGridCell.borderColor);
        }

        circle.color = circleColorSelecting;

        if (targetGridCell.lockState == UICharacterGridCell.LockState.Unlocked)
        {
            circle.sprite = circleSpriteDashed;
            lockedOverlay.SetActive(false);
        }
        else
        {
            circle.sprite = circleSpriteLocked;
            lockedOverlay.SetActive(true);
        }
        playerIcon.SetColor(targetGridCell.borderColor);

        if (readyPrompt != null)
        {
            readyPrompt.SetActive(targetGridCell.lockState == UICharacterGridCell.LockState.Unlocked);
        }

        if (lockedPrompt != null)
        {
            lockedPrompt.SetActive(targetGridCell.lockState == UICharacterGridCell.LockState.Locked);
        }

        if (uiMenuLobby != null)
        {
            uiMenuLobby.UpdateAltCharacterPrompt(true);
        }

        hatNavigation.Show(Singleton<GameManager>.Instance.NumHatsUnlockedForCharacter(targetGridCell.currentCharacter.characterType),
                Singleton<GameManager>.Instance.GetUnlockedHatIndex(character.characterType, character.equippedHat));
        targetGridCell.BootAllOtherPlayersExceptMe(this);
    }

    /// <summary>
    /// Moves the model to an offset and tweens it back to rest over 0.15 seconds. Horizontal
    /// offsets are 16 units and vertical ones are 8. Example: Left starts the model at (-16, 0).
    /// </summary>
    private void SlideCharacterModelFromDirection(MoveDirection direction)
    {
        Vector2 offset = Vector2.zero;
        switch (direction)
        {
            case MoveDirection.Left:
                offset = new Vector2(-1, 0f) * 16f;
                break;
            case MoveDirection.Right:
                offset = new Vector2(1f, 0f) * 16f;
                break;
            case MoveDirection.Up:
                offset = new Vector2(0f, 1f) * 8f;
                break;
            case MoveDirection.Down:
                offset = new Vector2(0f, -1f) * 8f;
                break;
        }

        characterOffset.transform.localPosition = Vector3.zero;
        characterOffset.transform.DOLocalMove(offset, 0.15f).From();
    }

    /// <summary>
    /// The parameter hides the field of the same name and serves only as the reference cell. If the
    /// lobby finds no free cell, the current selection is unchanged.
    /// </summary>
    public void SelectClosestAvailableGridCell(UICharacterGridCell currentGridCell)
    {
        if (currentGridCell == null || uiMenuLobby == null)
        {
            return;
        }

        UICharacterGridCell closestGridCell = uiMenuLobby.GetClosestAvailableGridCell(currentGridCell);
        if (closestGridCell != null)
        {
            SelectGridCell(closestGridCell);
        }
    }

    /// <summary>
    /// Does nothing when vibration is off in the game options.
    /// </summary>
    public void StartVibration(float intensity, float duration)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.vibrationEnabled) return;

        // Only the newest routine is kept in this field. Starting a new one stops the earlier
        // coroutine, so its end cannot cut the new vibration short.
        if (vibrationRoutine != null) StopCoroutine(vibrationRoutine);
        vibrationRoutine = Vibrate(intensity, duration);
        StartCoroutine(vibrationRoutine);
    }

    /// <summary>
    /// On Switch the pulse is weaker and shorter: 0.75 for 0.2 seconds becomes 0.375 for 0.05
    /// seconds. Joysticks are handled one after another, so each vibrating joystick buzzes for the
    /// whole duration before the next one starts. With a duration of 0 the motors are set, and
    /// after one frame the coroutine moves on without turning them off. WaitForSecondsRealtime
    /// ignores the time scale.
    /// </summary>
    private IEnumerator Vibrate(float intensity, float duration)
    {
        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch)
        {
            intensity *= 0.5f;
            duration *= 0.25f;
        }

        foreach (Joystick joystick in rewiredPlayer.controllers.Joysticks)
        {
            if (joystick.supportsVibration)
            {
                joystick.SetVibration(intensity, intensity);

                if (duration > 0f)
                {
                    yield return new WaitForSecondsRealtime(duration);
                    joystick.SetVibration(0f, 0f);
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    /// <summary>
    /// Sets a continuous rumble that lasts until StopVibration. The flag is set even when no
    /// joystick supports vibration.
    /// </summary>
    public void SetVibration(float intensity)
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.vibrationEnabled) return;

        foreach (Joystick joystick in rewiredPlayer.controllers.Joysticks)
        {
            if (joystick.supportsVibration)
            {
                joystick.SetVibration(intensity, intensity);
            }
        }
        controllerIsVibrating = true;
    }

    /// <summary>
    /// Runs only after SetVibration. Because it zeroes every vibrating joystick, it also cuts off a
    /// pulse started by StartVibration.
    /// </summary>
    public void StopVibration()
    {
        if (!controllerIsVibrating) return;

        foreach (Joystick joystick in rewiredPlayer.controllers.Joysticks)
        {
            if (joystick.supportsVibration)
            {
                joystick.SetVibration(0f, 0f);
            }
        }
        controllerIsVibrating = false;
    }

    /// <summary>
    /// Only slots that are not Disabled are scheduled for a layout update.
    /// </summary>
    protected override void ScheduleLayoutUpdateForAllPlayers()
    {
        if (uiMenuLobby == null || uiMenuLobby.uiPlayers == null)
        {
            return;
        }

        for (int i = 0; i < uiMenuLobby.uiPlayers.Length; i++)
        {
            if (uiMenuLobby.uiPlayers[i].readyState == ReadyState.Disabled)
            {
                continue;
            }

            uiMenuLobby.uiPlayers[i].ScheduleLayoutUpdate();
        }
    }

    /// <summary>
    /// Places the player icon on the circle's edge at angle 135, with a radius of half the circle's
    /// width. Example: a circle 200 units wide gives a radius of 100.
    /// </summary>
    protected override void UpdateLayout()
    {
        if (playerIcon == null || circle == null)
        {
            return;
        }

        RectTransform circleRectTransform = circle.GetComponent<RectTransform>();
        playerIcon.SetAnchoredPosition(VectorExt.GetPointOnCircle(135, circleRectTransform.rect.size.x / 2));

        base.UpdateLayout();
    }
}
