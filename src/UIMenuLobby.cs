using System.Collections.Generic;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The lobby: six player slots that each read their own controller, the character grid they pick
/// from, bots, and the hold-to-start that leads on to the match settings once everyone is ready.
/// The slots live in playersPanel, outside this menu's object, so they stay on screen and keep
/// reading input on the match settings' Teams page; the panel shows from Init until Cleanup.
/// </summary>
public class UIMenuLobby : UIMenuBase
{
    public UILobbyPlayer[] uiPlayers = new UILobbyPlayer[6];
    public GameObject playersPanel;

    /// <summary>
    /// The grid, laid out row by row by each cell's index, gridColumns cells a row. The cells take
    /// GameManager.characters in order, leaving out the characters that are some cell's alt.
    /// </summary>
    public UICharacterGridCell[] gridCells;
    public int gridColumns = 6;

    public UIPlayerIcon lobbyPlayerPlayerIconPrefab;
    public UICharacterGridPlayerIcon characterGridPlayerIconPrefab;

    public bool keyboardPlayersAreHidden;

    /// <summary>
    /// Seconds of "join" held by ready players; it empties when nobody holds.
    /// </summary>
    public float ReadyCharge { get; set; }
    public static float readyChargeDuration = 1f;

    public static float switchAppletDelay = 1f;
    public float switchAppletTimestamp = -100f;

    public ButtonPromptHold holdToStartPrompt;
    public GameObject hatPrompt;
    public GameObject altCharacterPrompt;
    public UISliderButton numBotsSlider;
    public ParticleSystem changeHatPFX;

    private bool gridIsSetup;
    private float lastReadyCharge;
    private readonly Dictionary<int, UICharacterGridCell> cellsByIndex = new Dictionary<int, UICharacterGridCell>();

    public override void Setup()
    {
        base.Setup();

        // Once only: a cell cannot be set up twice, and listeners must not be added again when the
        // game is reset.
        if (gridIsSetup)
        {
            return;
        }
        gridIsSetup = true;
        SetupGrid();

        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null)
            {
                uiPlayers[i].OnBackButtonPressed.AddListener(UIResponse_Back);
            }
        }
        if (numBotsSlider != null)
        {
            numBotsSlider.onValueChanged.AddListener(SetNumBots);
        }
    }

    private void SetupGrid()
    {
        if (gridCells == null)
        {
            return;
        }
        List<UICharacterGridCell> cells = new List<UICharacterGridCell>(gridCells);
        cells.RemoveAll(cell => cell == null);
        cells.Sort((a, b) => a.index.CompareTo(b.index));

        HashSet<CharacterType> altCharacters = new HashSet<CharacterType>();
        foreach (UICharacterGridCell cell in cells)
        {
            if (cell.altCharacter != null)
            {
                altCharacters.Add(cell.altCharacter.characterType);
            }
        }

        Character[] characters = Singleton<GameManager>.Instance.characters;
        int next = 0;
        foreach (UICharacterGridCell cell in cells)
        {
            while (next < characters.Length && (characters[next] == null || altCharacters.Contains(characters[next].characterType)))
            {
                next++;
            }
            if (next >= characters.Length)
            {
                cell.gameObject.SetActive(false);
                continue;
            }
            cell.SetupCharacter(characters[next]);
            cellsByIndex[cell.index] = cell;
            next++;
        }
    }

    public override void Init()
    {
        base.Init();
        // Characters unlocked since the grid was set up (at a match end) lose their padlock.
        foreach (UICharacterGridCell cell in cellsByIndex.Values)
        {
            cell.CheckLockedState();
        }
        ShowPlayers();
        ZoomInWrapper();
    }

    void OnEnable()
    {
        ReInput.ControllerConnectedEvent += OnControllerConnected;
    }

    void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
    }

    /// <summary>
    /// A controller plugged in while the lobby shows goes to the slot of the player it was given
    /// to: that slot, left without a device, turns back on.
    /// </summary>
    private void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        foreach (UILobbyPlayer uiPlayer in uiPlayers)
        {
            if (uiPlayer != null && uiPlayer.readyState == UILobbyPlayer.ReadyState.Disabled && uiPlayer.rewiredPlayer.controllers.joystickCount > 0)
            {
                uiPlayer.AssignInputDevice();
            }
        }
    }

    public override void Resume()
    {
        base.Resume();
        ShowPlayers();
    }

    private void ShowPlayers()
    {
        if (playersPanel != null)
        {
            playersPanel.SetActive(true);
        }
        ReadyCharge = 0f;
        lastReadyCharge = 0f;
        Singleton<UIManager>.Instance.AssignAllPlayersToEventSystem();
        UpdateBotSliders();
        UpdateHatPrompt(false);
        UpdateAltCharacterPrompt(false);
        CheckIfAllPlayersAreReady();
    }

    public override void Cleanup()
    {
        base.Cleanup();
        ReadyCharge = 0f;
        lastReadyCharge = 0f;
        StopAllVibrations();
        if (playersPanel != null)
        {
            playersPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Back from the lobby (a slot's back press while nobody has joined): to the main menu.
    /// </summary>
    public void UIResponse_Back()
    {
        if (Singleton<UIManager>.Instance.GetCurrentMenu() != this)
        {
            return;
        }
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/back");
        UIResponse_Close();
    }

    /// <summary>
    /// Every slot back to its own player and device, nobody joined, no bots.
    /// </summary>
    public void ResetAllPlayers()
    {
        keyboardPlayersAreHidden = false;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null)
            {
                uiPlayers[i].SetupUIPlayer(i);
            }
        }
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null)
            {
                uiPlayers[i].Reset();
            }
        }
        ReadyCharge = 0f;
        lastReadyCharge = 0f;
        UpdateBotSliders();
        UpdateHatPrompt(false);
        UpdateAltCharacterPrompt(false);
        CheckIfAllPlayersAreReady();
    }

    void LateUpdate()
    {
        if (Singleton<UIManager>.Instance.GetCurrentMenu() != this)
        {
            ReadyCharge = 0f;
            lastReadyCharge = 0f;
            return;
        }

        if (!AreAllPlayersReady() || AreMoreBotsRequired())
        {
            ReadyCharge = 0f;
        }
        else if (ReadyCharge >= readyChargeDuration)
        {
            GoToMatchSettings();
            return;
        }
        else if (ReadyCharge <= lastReadyCharge)
        {
            // Nobody added to the charge this frame: the hold was let go.
            ReadyCharge = 0f;
        }
        lastReadyCharge = ReadyCharge;

        if (holdToStartPrompt != null)
        {
            holdToStartPrompt.SetFill(ReadyCharge / readyChargeDuration);
        }
    }

    /// <summary>
    /// Records who plays and opens the match settings.
    /// </summary>
    private void GoToMatchSettings()
    {
        ReadyCharge = 0f;
        lastReadyCharge = 0f;
        StopAllVibrations();

        int numHumans = 0;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null && uiPlayers[i].playerType == PlayerType.Human && uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Ready)
            {
                numHumans++;
            }
        }
        Singleton<SettingsManager>.Instance.numPlayers = numHumans;
        Singleton<SettingsManager>.Instance.SelectNumberOfBots(GetNumBotUIPlayers());

        UIMenuBase matchSettings = Singleton<UIManager>.Instance.GetMenu(MenuType.MatchSettings);
        if (matchSettings != null)
        {
            Singleton<UIManager>.Instance.PushMenu(matchSettings, true);
        }
    }

    private void StopAllVibrations()
    {
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null)
            {
                uiPlayers[i].StopVibration();
            }
        }
    }

    #region Ready state

    /// <summary>
    /// Shows the hold-to-start prompt while the lobby can start, and empties the charge otherwise.
    /// </summary>
    public void CheckIfAllPlayersAreReady()
    {
        bool canStart = AreAllPlayersReady() && !AreMoreBotsRequired();
        if (!canStart)
        {
            ReadyCharge = 0f;
        }
        if (holdToStartPrompt != null)
        {
            holdToStartPrompt.gameObject.SetActive(canStart);
        }
    }

    /// <summary>
    /// At least one human is ready and nobody is still choosing.
    /// </summary>
    public bool AreAllPlayersReady()
    {
        int humansReady = 0;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] == null)
            {
                continue;
            }
            if (uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Selecting)
            {
                return false;
            }
            if (uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Ready && uiPlayers[i].playerType == PlayerType.Human)
            {
                humansReady++;
            }
        }
        return humansReady > 0;
    }

    /// <summary>
    /// Whether any human has joined; bots do not keep the lobby from being left.
    /// </summary>
    public bool AreAnyPlayersReadyOrSelecting()
    {
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null && uiPlayers[i].playerType == PlayerType.Human &&
                (uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Selecting || uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Ready))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A match needs two players at least, bots included.
    /// </summary>
    public bool AreMoreBotsRequired()
    {
        int numReady = 0;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null && uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Ready)
            {
                numReady++;
            }
        }
        return numReady < 2;
    }

    public bool AreAllPlayersOnATeam()
    {
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null && uiPlayers[i].readyState == UILobbyPlayer.ReadyState.Ready && uiPlayers[i].team == 0)
            {
                return false;
            }
        }
        return true;
    }

    #endregion

    #region Bots

    public int GetNumBotUIPlayers()
    {
        int numBots = 0;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            if (uiPlayers[i] != null && uiPlayers[i].playerType == PlayerType.Bot)
            {
                numBots++;
            }
        }
        return numBots;
    }

    /// <summary>
    /// The bots slider's value: bots take the free slots from the last one down, and leave from
    /// the last one up. There are never more bots than free slots or free characters.
    /// </summary>
    public void SetNumBots(int numBots)
    {
        int numBotsNow = GetNumBotUIPlayers();
        for (int i = uiPlayers.Length - 1; i >= 0 && numBotsNow < numBots; i--)
        {
            UILobbyPlayer uiPlayer = uiPlayers[i];
            if (uiPlayer == null || uiPlayer.playerType != PlayerType.Human ||
                (uiPlayer.readyState != UILobbyPlayer.ReadyState.Available && uiPlayer.readyState != UILobbyPlayer.ReadyState.Disabled))
            {
                continue;
            }
            UICharacterGridCell gridCell = GetRandomAvailableGridCell();
            if (gridCell == null)
            {
                break;
            }
            uiPlayer.SetBot(gridCell);
            numBotsNow++;
        }
        for (int i = uiPlayers.Length - 1; i >= 0 && numBotsNow > numBots; i--)
        {
            if (uiPlayers[i] != null && uiPlayers[i].playerType == PlayerType.Bot)
            {
                uiPlayers[i].Reset();
                numBotsNow--;
            }
        }
        UpdateBotSliders();
    }

    /// <summary>
    /// Brings the bots slider and SettingsManager.numBots in line with the bot slots.
    /// </summary>
    public void UpdateBotSliders()
    {
        int numBots = GetNumBotUIPlayers();
        Singleton<SettingsManager>.Instance.SelectNumberOfBots(numBots);
        if (numBotsSlider != null)
        {
            numBotsSlider.SetValue(numBots);
        }
    }

    public void ShakeNumBotsSlider()
    {
        if (numBotsSlider == null)
        {
            return;
        }
        UIButtonStyle style = numBotsSlider.GetComponent<UIButtonStyle>();
        if (style != null)
        {
            style.Shake();
        }
        else
        {
            numBotsSlider.transform.DOComplete();
            numBotsSlider.transform.DOPunchPosition(new Vector3(-15f, 0f, 0f), 0.4f, 15, 1f);
        }
    }

    #endregion

    #region Prompts and effects

    /// <summary>
    /// The change-hat prompt shows while a choosing player's character has hats to cycle.
    /// </summary>
    public void UpdateHatPrompt(bool animate)
    {
        bool show = false;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            UILobbyPlayer uiPlayer = uiPlayers[i];
            if (uiPlayer != null && uiPlayer.playerType == PlayerType.Human && uiPlayer.readyState == UILobbyPlayer.ReadyState.Selecting &&
                uiPlayer.character != null && Singleton<GameManager>.Instance.NumHatsUnlockedForCharacter(uiPlayer.character.characterType) > 1)
            {
                show = true;
                break;
            }
        }
        SetPromptVisible(hatPrompt, show, animate);
    }

    /// <summary>
    /// The alt-character prompt shows while a choosing player is on a cell with an unlocked alt.
    /// </summary>
    public void UpdateAltCharacterPrompt(bool animate)
    {
        bool show = false;
        for (int i = 0; i < uiPlayers.Length; i++)
        {
            UILobbyPlayer uiPlayer = uiPlayers[i];
            if (uiPlayer != null && uiPlayer.playerType == PlayerType.Human && uiPlayer.readyState == UILobbyPlayer.ReadyState.Selecting &&
                uiPlayer.currentGridCell != null && uiPlayer.currentGridCell.altCharacter != null &&
                Singleton<GameManager>.Instance.IsCharacterUnlocked(uiPlayer.currentGridCell.altCharacter.characterType))
            {
                show = true;
                break;
            }
        }
        SetPromptVisible(altCharacterPrompt, show, animate);
    }

    private static void SetPromptVisible(GameObject prompt, bool show, bool animate)
    {
        if (prompt == null || prompt.activeSelf == show)
        {
            return;
        }
        prompt.SetActive(show);
        if (show && animate)
        {
            prompt.transform.DOComplete();
            prompt.transform.localScale = Vector3.one;
            prompt.transform.DOScale(0.6f, 0.1f).SetEase(Ease.OutBack).From();
        }
    }

    public void PlayChangeHatPFX(Vector3 position)
    {
        if (changeHatPFX == null)
        {
            return;
        }
        changeHatPFX.transform.position = position;
        changeHatPFX.Play();
    }

    #endregion

    #region Character grid

    /// <summary>
    /// A cell a player may move onto: shown, with a character, and not taken by a ready player.
    /// </summary>
    private static bool IsGridCellAvailable(UICharacterGridCell cell)
    {
        return cell != null && cell.gameObject.activeSelf && cell.currentCharacter != null &&
            cell.selectionState != UICharacterGridCell.SelectionState.Ready;
    }

    private UICharacterGridCell GetGridCell(int row, int column)
    {
        if (column < 0 || column >= gridColumns)
        {
            return null;
        }
        UICharacterGridCell cell;
        return cellsByIndex.TryGetValue(row * gridColumns + column, out cell) ? cell : null;
    }

    private int GetNumRows()
    {
        int maxIndex = -1;
        foreach (int index in cellsByIndex.Keys)
        {
            maxIndex = Mathf.Max(maxIndex, index);
        }
        return maxIndex / gridColumns + 1;
    }

    /// <summary>
    /// The nearest available cell from gridCell in that direction: along the row for left and
    /// right, and in the nearest row above or below (nearest column) for up and down. Null at the
    /// edge.
    /// </summary>
    public UICharacterGridCell GetNextAvailableGridCell(UICharacterGridCell gridCell, MoveDirection direction)
    {
        if (gridCell == null)
        {
            return null;
        }
        int row = gridCell.index / gridColumns;
        int column = gridCell.index % gridColumns;

        if (direction == MoveDirection.Left || direction == MoveDirection.Right)
        {
            int step = direction == MoveDirection.Left ? -1 : 1;
            for (int c = column + step; c >= 0 && c < gridColumns; c += step)
            {
                UICharacterGridCell cell = GetGridCell(row, c);
                if (IsGridCellAvailable(cell))
                {
                    return cell;
                }
            }
            return null;
        }

        if (direction == MoveDirection.Up || direction == MoveDirection.Down)
        {
            int step = direction == MoveDirection.Up ? -1 : 1;
            int numRows = GetNumRows();
            for (int r = row + step; r >= 0 && r < numRows; r += step)
            {
                UICharacterGridCell best = null;
                int bestDistance = int.MaxValue;
                for (int c = 0; c < gridColumns; c++)
                {
                    UICharacterGridCell cell = GetGridCell(r, c);
                    int distance = Mathf.Abs(c - column);
                    if (IsGridCellAvailable(cell) && distance < bestDistance)
                    {
                        best = cell;
                        bestDistance = distance;
                    }
                }
                if (best != null)
                {
                    return best;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The available cell nearest to gridCell on the grid (other than itself); ties go to the lower
    /// index.
    /// </summary>
    public UICharacterGridCell GetClosestAvailableGridCell(UICharacterGridCell gridCell)
    {
        if (gridCell == null)
        {
            return null;
        }
        int row = gridCell.index / gridColumns;
        int column = gridCell.index % gridColumns;

        UICharacterGridCell closest = null;
        float closestDistance = float.MaxValue;
        List<int> indices = new List<int>(cellsByIndex.Keys);
        indices.Sort();
        foreach (int index in indices)
        {
            UICharacterGridCell cell = cellsByIndex[index];
            if (cell == gridCell || !IsGridCellAvailable(cell))
            {
                continue;
            }
            float distance = new Vector2(index % gridColumns - column, index / gridColumns - row).sqrMagnitude;
            if (distance < closestDistance)
            {
                closest = cell;
                closestDistance = distance;
            }
        }
        return closest;
    }

    /// <summary>
    /// A random available cell whose character is unlocked, preferring cells nobody is on. Null
    /// when there is none.
    /// </summary>
    public UICharacterGridCell GetRandomAvailableGridCell()
    {
        List<UICharacterGridCell> unlocked = new List<UICharacterGridCell>();
        List<UICharacterGridCell> free = new List<UICharacterGridCell>();
        List<int> indices = new List<int>(cellsByIndex.Keys);
        indices.Sort();
        foreach (int index in indices)
        {
            UICharacterGridCell cell = cellsByIndex[index];
            if (!IsGridCellAvailable(cell) || !Singleton<GameManager>.Instance.IsCharacterUnlocked(cell.currentCharacter.characterType))
            {
                continue;
            }
            unlocked.Add(cell);
            if (cell.lobbyPlayersCurrentlySelecting.Count == 0)
            {
                free.Add(cell);
            }
        }
        List<UICharacterGridCell> candidates = free.Count > 0 ? free : unlocked;
        if (candidates.Count == 0)
        {
            return null;
        }
        return candidates[Random.Range(0, candidates.Count)];
    }

    #endregion
}
