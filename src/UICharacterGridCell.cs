/*
 * Runs one cell of a lobby character-select grid. SetupCharacter must run first: it builds six
 * hidden player icons keyed by player ID, and later calls index that pool directly. OnSelect,
 * OnReady and OnDeselect track which lobby players are on the cell, show their icons, and scale
 * and recolour the cell. Fill and Empty instead show a team player's character with team colours.
 * UpdateColors derives the border and background tints from the current character's colour, and
 * OnSelectAltCharacter toggles between the base and alternate character.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;

public class UICharacterGridCell : MonoBehaviour
{
    public static Color backgroundColorNeutral = new Color(0.85f, 0.85f, 0.85f, 1.0f);
	/// <summary>
	/// Distance in UI units that the outline and alternate backdrop slide from when the alternate
	/// character is toggled.
	/// </summary>
	private static float altBackgroundOffset = 14f;
	public static float Selected_Scale = 1.15f;
	public static float Hidden_Scale = 0.5f;
	/// <summary>
	/// Only the alpha is lowered, so a locked portrait shows faded behind the padlock.
	/// </summary>
	private Color lockedColor = new Color(1f, 1f, 1f, 0.2f);
	private Color noBorder = new Color(0.9607f, 0.9411f, 0.9254f, 1f);

	public int index;
	public RectTransform container;
	public Image background;
	public Image outline;
	public Image sprite;

	private Character character;
	/// <summary>
	/// Yields the alternate only when one is assigned and toggled on; otherwise yields the base
	/// character.
	/// </summary>
	public Character currentCharacter { get { return (altCharacter != null && altCharacterSelected ? altCharacter : character); } }
	public Character altCharacter;
	private bool altCharacterSelected;

	public Color borderColor;
	public Color backgroundColorCharacter;

	public enum LockState { Unlocked, Locked }
	public LockState lockState = LockState.Unlocked;
	public GameObject padlock;

	public RectTransform altBackground;

	public Image newHint;
	public TextMeshProUGUI newHintText;

    public enum SelectionState { Hidden, Deselected, Selected, Ready }
    public SelectionState selectionState = SelectionState.Deselected;

    public List<UILobbyPlayer> lobbyPlayersCurrentlySelecting = new List<UILobbyPlayer>(6);
    public Dictionary<int, UICharacterGridPlayerIcon> playerIconPool = new Dictionary<int, UICharacterGridPlayerIcon>(6);
    public List<UICharacterGridPlayerIcon> activePlayerIcons = new List<UICharacterGridPlayerIcon>(6);

    private Sequence selectedTween;

	public void SetupCharacter(Character character)
	{
		this.character = character;
		sprite.enabled = true;
		outline.enabled = true;

        UIMenuLobby lobby = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
        if (lobby != null)
        {
            // One icon per possible player, created inactive so that selecting only needs to
            // activate one.
            for(int i = 0; i < 6; i++)
            {
                var icon = Instantiate(lobby.characterGridPlayerIconPrefab, container, false);
                icon.SetPlayer(i, PlayerType.Human);
                playerIconPool.Add(icon.playerID, icon);
                icon.SetActive(false);
            }
        }

		// Alt check runs first because it calls UpdateColors; the lock check then sets the final
		// sprite tint.
		CheckAltCharacter();
		CheckLockedState();
	}

	public void CheckAltCharacter()
	{
		// A locked alternate is treated the same as none, so its backdrop and new-hint stay
		// hidden.
		if(altCharacter == null || !GameManager.Instance.IsCharacterUnlocked(altCharacter.characterType))
		{
			if(altBackground != null)	
			{
				altBackground.gameObject.SetActive(false);
				newHint.gameObject.SetActive(false);
			}
		}
		else
		{
			if(altBackground != null)	altBackground.gameObject.SetActive(true);
		}

		UpdateColors();
	}

	public void CheckLockedState()
	{
		if(!GameManager.Instance.IsCharacterUnlocked(character.characterType))
			lockState = LockState.Locked;
		else
			lockState = LockState.Unlocked;

		if(lockState == LockState.Locked)
		{
            sprite.color = lockedColor;

			padlock.SetActive(true);
		}
		else
		{
			sprite.color = Color.white;

			padlock.SetActive(false);
        }
	}

	public void UpdateColors()
	{
		// Derives both tints from the character colour. With saturation 0.6 and brightness 1.0,
		// the border brightness caps at 0.88 and the background becomes brightness 0.97,
		// saturation 0.25. A greyish colour (saturation 0.2) caps at 0.7 instead, so pale borders
		// still read as dark.
		sprite.sprite = currentCharacter.lobbySpriteIdle;

		HSBColor hsbColor = HSBColor.FromColor(currentCharacter.Color);
		if(hsbColor.s > 25f / 100f)
		{
			hsbColor.b = Mathf.Min(hsbColor.b, 88f / 100f);
		}
		else
		{
			hsbColor.b = Mathf.Min(hsbColor.b, 70f / 100f);
		}
		borderColor = HSBColor.ToColor(hsbColor);

		hsbColor.b = 97f / 100f;
		hsbColor.s = Mathf.Min(hsbColor.s, 25f / 100f);
		backgroundColorCharacter = HSBColor.ToColor(hsbColor);

		outline.enabled = false;
		background.color = backgroundColorNeutral;

		// Treats the pool's keys as running 0 to Count-1.
		for(var i = 0; i < playerIconPool.Count; i++)
		{
			playerIconPool[i].SetColor(borderColor);
		}

        // The new-hint and Ready styling apply only when an unlocked alternate exists.
        if(altCharacter == null || !GameManager.Instance.IsCharacterUnlocked(altCharacter.characterType))	
			return;

		newHint.gameObject.SetActive(SettingsManager.Instance.UnlockedItems.newCharactersToHighlight.Contains(altCharacter.characterType));

        if(selectionState == SelectionState.Ready)
        {
            outline.enabled = false;
            background.color = backgroundColorCharacter;
            sprite.sprite = currentCharacter.lobbySpriteHappy;
            sprite.color = new Color(1f, 1f, 1f, 0.75f);
        }
	}

	/// <summary>
	/// Passing null clears the base character and blanks the cell. The team background comes from
	/// the player's team, not from the character.
	/// </summary>
	private void SetTeamCharacter(UILobbyPlayer lobbyPlayer)
	{
		if(lobbyPlayer == null)
		{
			//unselected
			character = null;
		}
		else
		{
			//selected
			character = lobbyPlayer.character;
		}

		if(character == null)
		{
			outline.enabled = false;
			background.color = backgroundColorNeutral;
			sprite.enabled = false;
		}
		else
		{
			sprite.enabled = true;
			sprite.sprite = currentCharacter.lobbySpriteIdle;
			sprite.color = Color.white;

			HSBColor hsbColor = HSBColor.FromColor(Singleton<ColorManager>.Instance.teamColors[lobbyPlayer.team]);
			hsbColor.b = 97f / 100f;
			hsbColor.s = Mathf.Min(hsbColor.s, 33f / 100f);
			outline.color = noBorder;

			background.color = Singleton<ColorManager>.Instance.GetTeamBackgroundColor(lobbyPlayer.team);
		}
	}
    
    public void OnSelect(UILobbyPlayer lobbyPlayer)
    {
		// Locked cells get no scale animation but are still marked Selected. The first selector
		// scales straight up; a later one dips to normal size first, so each arrival shows a
		// bounce.
		if(lockState == LockState.Unlocked)
		{
			if(lobbyPlayersCurrentlySelecting.Count == 0)
			{
				container.DOScale(Selected_Scale, 0.1f)
					.SetEase(Ease.OutBack);
			}
			else
			{
				DOTween.Sequence()
					.Append(container.DOScale(1f, 0.05f)
						.SetEase(Ease.OutQuad))
					.Append(container.DOScale(Selected_Scale, 0.1f)
						.SetEase(Ease.OutBack));
			}
		}

        selectionState = SelectionState.Selected;

		// A null player changes only the scale and state.
		if(lobbyPlayer == null)	return;

		if(!lobbyPlayersCurrentlySelecting.Contains(lobbyPlayer))
			lobbyPlayersCurrentlySelecting.Add(lobbyPlayer);

        // The dictionary indexer requires the player's ID to be in the pool built by
        // SetupCharacter.
        var icon = playerIconPool[lobbyPlayer.playerID];
        if(icon != null)
        {
            icon.SetActive(true);

            // Positions are recomputed only when the icon is newly added, since the layout depends
            // on list order.
            if(!activePlayerIcons.Contains(icon))
            {
                activePlayerIcons.Add(icon);
                UpdateAllPlayerIconPositions();
            }

            icon.SetPlayer(lobbyPlayer.playerID, lobbyPlayer.playerType);

            icon.StartBouncing();
        }

        if(lobbyPlayersCurrentlySelecting.Count > 0)
        {
            //Selected character
            outline.color = borderColor;
            outline.enabled = true;
        }
        
        //Selected bg
        background.color = backgroundColorNeutral;
        sprite.sprite = currentCharacter.lobbySpriteIdle;
    }

    /// <summary>
    /// Pops to Selected_Scale × 1.15 (about 1.32), then settles at Selected_Scale.
    /// </summary>
    public void OnReady(UILobbyPlayer lobbyPlayer)
    {   
        gameObject.SetActive(true);

        selectionState = SelectionState.Ready;

        DOTween.Sequence()
            .Append(container.DOScale(UICharacterGridCell.Selected_Scale * 1.15f, 0.1f)
                .SetEase(Ease.InQuad))
            .Append(container.DOScale(UICharacterGridCell.Selected_Scale, 0.1f)
                .SetEase(Ease.OutQuad));

        if(lobbyPlayer == null)	return;

		if(!lobbyPlayersCurrentlySelecting.Contains(lobbyPlayer))
			lobbyPlayersCurrentlySelecting.Add(lobbyPlayer);

        // Other players are moved off first, so the icon layout is recomputed with only this
        // player's icon.
        BootAllOtherPlayersExceptMe(lobbyPlayer);
        UpdateAllPlayerIconPositions();
        
        outline.enabled = false;
		background.color = backgroundColorCharacter;
        sprite.sprite = currentCharacter.lobbySpriteHappy;
		sprite.color = new Color(1f, 1f, 1f, 0.75f);

        //Stop bouncing
        playerIconPool[lobbyPlayer.playerID].StopBouncing();
	}
	
	/// <summary>
	/// The cell returns to Deselected and normal scale only when its last selector leaves. The
	/// background and sprite reset on every call.
	/// </summary>
	public void OnDeselect(UILobbyPlayer lobbyPlayer)
	{
		if(lobbyPlayer == null)	return;

		if(lobbyPlayersCurrentlySelecting.Contains(lobbyPlayer))
			lobbyPlayersCurrentlySelecting.Remove(lobbyPlayer);

        var icon = playerIconPool[lobbyPlayer.playerID];
        if(icon != null)
        {
            icon.SetActive(false);
            if(activePlayerIcons.Contains(icon))
            {
                activePlayerIcons.Remove(icon);
                UpdateAllPlayerIconPositions();
            }
        }

		if(lobbyPlayersCurrentlySelecting.Count == 0)
		{	
			selectionState = SelectionState.Deselected;
			container.DOScale(1, 0.15f);

            //Not Selected Character
			outline.enabled = false;
		}

		//Not selected BG
		background.color = backgroundColorNeutral;
        sprite.sprite = currentCharacter.lobbySpriteIdle;

		// Restores the locked fade that OnSelect and UpdateColors do not touch.
		if(lockState == LockState.Locked)
			sprite.color = lockedColor;
		else
			sprite.color = Color.white;
	}

	public void Fill(UILobbyPlayer lobbyPlayer, bool tween = true)
	{
		if(lobbyPlayer == null)
			return;

		SetTeamCharacter(lobbyPlayer);
		background.enabled = true;
		// Finishing any running tween first stops an earlier scale from fighting the new one.
		container.DOComplete();
		
		if(tween)
		{
			// Grows from half size to full.
			container.localScale = Hidden_Scale * Vector3.one;
			container.DOScale(Vector3.one, 0.125f)
				.SetEase(Ease.OutQuad);
		}
		else
			container.localScale = Vector3.one;
	}

	public void Empty(bool tween = true)
	{
		SetTeamCharacter(null);
		container.DOComplete();
		
		if(tween)
		{
			container.localScale = Vector3.one;
			// Shrinks to half size; the background is disabled only after the shrink finishes.
			container.DOScale(Hidden_Scale, 0.05f)
				.SetEase(Ease.InQuad)
				.OnComplete(HideCell);
		}
		else
			HideCell();
	}

	private void HideCell()
	{
		background.enabled = false;
	}

    /// <summary>
    /// Nudges the container 8 units toward the direction, then back to its local origin. Directions
    /// other than the four arrows give no movement.
    /// </summary>
    public void JiggleInDirection(MoveDirection direction)
    {
        var dir = Vector2.zero;

        switch (direction)
        {
            case MoveDirection.Left:
                dir = new Vector2(-1, 0f);
                break;
            case MoveDirection.Right:
                dir = new Vector2(1, 0f);
                break;
            case MoveDirection.Up:
                dir = new Vector2(0f, 1);
                break;
            case MoveDirection.Down:
                dir = new Vector2(0f, -1);
                break;
        }

        DOTween.Sequence()
            .Append(container.DOLocalMove(dir * 8f, 0.05f))
            .Append(container.DOLocalMove(Vector3.zero, 0.1f));
    }

    /// <summary>
    /// Works on a snapshot array, so the loop stays fixed even if the calls below change
    /// lobbyPlayersCurrentlySelecting. Every other selector is sent to its closest available cell.
    /// </summary>
    public void BootAllOtherPlayersExceptMe(UILobbyPlayer lobbyPlayer)
    {
        //Boot others from this cell if the player is ready
        var players = new UILobbyPlayer[lobbyPlayersCurrentlySelecting.Count];
        for (int i = 0; i < players.Length; i++)
            players[i] = lobbyPlayersCurrentlySelecting[i];
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != lobbyPlayer)
            {
                players[i].SelectClosestAvailableGridCell(this);
            }
        }
    }

    /// <summary>
    /// The slot index is the icon's place in activePlayerIcons. An inactive icon is skipped but
    /// still takes up its slot.
    /// </summary>
    void UpdateAllPlayerIconPositions()
    {
        for (int i = 0; i < activePlayerIcons.Count; i++)
        {
            if (!activePlayerIcons[i].isActive) continue;
            activePlayerIcons[i].SetPositionByIndex(this, i);
        }
    }

	/// <summary>
	/// Toggling clears the alternate's new-character highlight before colours are recomputed.
	/// </summary>
	public void OnSelectAltCharacter()
	{
        if(altCharacter == null || !GameManager.Instance.IsCharacterUnlocked(altCharacter.characterType))
            return;

        altCharacterSelected = !altCharacterSelected;

        if(SettingsManager.Instance.UnlockedItems.newCharactersToHighlight.Contains(altCharacter.characterType))
            SettingsManager.Instance.UnlockedItems.newCharactersToHighlight.Remove(altCharacter.characterType);

        UpdateColors();
        
        var outlineRT = outline.GetComponent<RectTransform>();
        outlineRT.DOComplete();
        // The outline slides from (14, 14) to its origin, while the alternate backdrop slides from
        // (-21, -21) to (14, 14), giving a swap effect.
        Vector3 offset = (Vector3.one * altBackgroundOffset);
        outlineRT.anchoredPosition = offset;
        outlineRT.DOAnchorPos(Vector3.zero, 0.2f)
            .SetEase(Ease.OutQuad);
        
        if(altBackground != null)
        {
            altBackground.DOComplete();
            offset = (Vector3.one * -altBackgroundOffset) * (1.5f);
            altBackground.anchoredPosition = offset;
            altBackground.DOAnchorPos(Vector2.one * altBackgroundOffset, 0.275f);
        }

        if(lobbyPlayersCurrentlySelecting.Count > 0)
        {
            //Selected character
            outline.color = borderColor;
            outline.enabled = true;
        }
        
        //Selected bg
        background.color = backgroundColorNeutral;
        sprite.sprite = currentCharacter.lobbySpriteIdle;
    }
}
