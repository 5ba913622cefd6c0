/*
 * Teams panel of the match settings screen. It mirrors the lobby's ready players into three lists:
 * team 0 (no team), team 1 and team 2. Each list is shown in its own row of character grid cells.
 * AssignPlayerToTeam moves a player into the list that matches its team field and redraws the
 * grids. When a human joins a team, the AssignBotsToTeams coroutine places the ready bots, either
 * balancing both teams or putting every bot on team 2. CheckIfAllPlayersAreOnATeam then shows the
 * continue button once the lobby reports everyone on a team and both teams have members.
 */
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;


public class UIMatchSettingTeamsModule : UIMatchSettingModule
{
    private UIMenuLobby uiMenuLobby;

    public GameObject continueButton;
    /// <summary>
    /// Holds the pending ShowContinueButton coroutine, so a new request can stop the earlier one
    /// before it fires.
    /// </summary>
    private IEnumerator showContinueButtonRoutine;

    public GameObject arrowPrompts;
    private UIArrow leftArrow;
    private UIArrow rightArrow;

    [SerializeField]
    private List<UILobbyPlayer> noTeamMembers = new List<UILobbyPlayer>(6);
    [SerializeField]
    private List<UILobbyPlayer> teamOneMembers = new List<UILobbyPlayer>(6);
    [SerializeField]
    private List<UILobbyPlayer> teamTwoMembers = new List<UILobbyPlayer>(6);

    public UICharacterGridCell[] noTeamCharacterGridCells;
    public UICharacterGridCell[] teamOneCharacterGridCells;
    public UICharacterGridCell[] teamTwoCharacterGridCells;

    public GameObject botsJoinTeamPrompt;
    public TextMeshProUGUI botsJoinTeamPromptLabel;
    /// <summary>
    /// True balances bots across both teams; false sends every bot to team 2. ToggleBotTeams flips
    /// it.
    /// </summary>
    public bool botsJoinBothTeams = true;
    private IEnumerator assignBotsToTeamsRoutine;

    public override void Enable() {
        base.Enable();

        // Very lazy and naughty, giving this UI module an explicit reference to the UIMenuLobby. Basically,
        // since this is a custom UIMenuBase that handles the Teams match settings, we just need to plug into
        // the UIMenuLobby, which was already setup to handle assigning players' characters and teams, so we
        // don't want to have WAY TOOO many exceptions per character who is and isn't on a team.
        uiMenuLobby = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;

        if(arrowPrompts != null) {
            // Requires children named ARW_Left and ARW_Right under arrowPrompts.
            // CheckIfAllPlayersAreOnATeam and AssignPlayerToTeam call these arrows.
            leftArrow = arrowPrompts.transform.Find("ARW_Left").GetComponent<UIArrow>();
            rightArrow = arrowPrompts.transform.Find("ARW_Right").GetComponent<UIArrow>();
        }

        if(uiMenuLobby != null) {
            botsJoinTeamPrompt.SetActive(uiMenuLobby.GetNumBotUIPlayers() > 0);
            if(botsJoinBothTeams) {
                botsJoinTeamPromptLabel.text = LocalizationManager.GetTranslation("ui_bots_join_blue_team");
            }
            else {
                botsJoinTeamPromptLabel.text = LocalizationManager.GetTranslation("ui_bots_join_both_teams");
            }
        }

        // If this Module Setting was enabled with a bunch of players already ready, assign them to a team!
        CheckWhoIsOnWhichTeam();
        // Runs after CheckWhoIsOnWhichTeam because it reads the team lists that call has just
        // rebuilt.
        CheckIfAllPlayersAreOnATeam();
        UpdateBotsJoinTeamPrompt();
    }

    public override void Disable() {
        base.Disable();
    }

    void CheckWhoIsOnWhichTeam() {
        if(uiMenuLobby == null) {
            return;
        }

        // The lists are rebuilt from scratch rather than patched, so players who are no longer
        // ready drop out.
        noTeamMembers.Clear();
        teamOneMembers.Clear();
        teamTwoMembers.Clear();

        // Lazily just manually add each currently ready player to whichever team they're already among
        for(int i = 0; i < uiMenuLobby.uiPlayers.Length; i++) {
            if(uiMenuLobby.uiPlayers[i].readyState != UILobbyPlayer.ReadyState.Ready) {
                continue;
            }

            // Passing false keeps this rebuild from starting bot distribution. For human players,
            // AssignPlayerToTeam still rechecks the continue button.
            AssignPlayerToTeam(uiMenuLobby.uiPlayers[i], false);
        }
    }

    // Check if every player is on a team, and present the button so players can continue on if so
    void CheckIfAllPlayersAreOnATeam() {
        if(uiMenuLobby != null) {
            bool allPlayersOnTeam = uiMenuLobby.AreAllPlayersOnATeam();

            // Both teams need at least one member even when the lobby reports everyone on a team.
            // For example, with every player on team 1 the continue button stays hidden.
            if(allPlayersOnTeam && teamOneMembers.Count > 0 && teamTwoMembers.Count > 0) {
                if(showContinueButtonRoutine != null) {
                    StopCoroutine(showContinueButtonRoutine);
                }
                showContinueButtonRoutine = ShowContinueButton();
                StartCoroutine(showContinueButtonRoutine);
            }
            else {
                continueButton.gameObject.SetActive(false);
            }

            // The arrows are hidden as soon as the lobby reports all players on a team, whether or
            // not the button appears.
            leftArrow.SetVisible(!allPlayersOnTeam);
            rightArrow.SetVisible(!allPlayersOnTeam);
        }
    }

    IEnumerator ShowContinueButton() {
        yield return new WaitForSecondsRealtime(0.3f);
        // The state is checked again after the 0.3 second real-time wait because players may have
        // changed teams meanwhile. If so, the button stays hidden.
        if(!uiMenuLobby.AreAllPlayersOnATeam() || teamOneMembers.Count == 0 || teamTwoMembers.Count == 0)
            yield break;

        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show");

        continueButton.SetActive(true);
        // Killing earlier tweens and resetting the scale first means a restarted pop never begins
        // from a half-finished size. The From tween grows the button from 0.6 to 1 over 0.1
        // seconds.
        continueButton.transform.DOKill();
        continueButton.transform.localScale = Vector3.one;
        continueButton.transform.DOScale(0.6f, 0.1f).SetEase(Ease.OutBack).From();
    }

    void UpdateBotsJoinTeamPrompt() {
        if(uiMenuLobby != null) {
            botsJoinTeamPrompt.SetActive(uiMenuLobby.GetNumBotUIPlayers() > 0);

            if(botsJoinBothTeams) {
                botsJoinTeamPromptLabel.text = LocalizationManager.GetTranslation("ui_bots_join_both_teams");
            }
            else {
                botsJoinTeamPromptLabel.text = LocalizationManager.GetTranslation("ui_bots_join_blue_team");
            }
        }
    }

    public void AssignPlayerToTeam(UILobbyPlayer lobbyPlayer, bool updateBotTeams = true) {
        if(lobbyPlayer == null)
            return;

        // Remove the player from whatever team they're not on
        for(int t = 0; t < 3; t++) {
            if(t != lobbyPlayer.team) {
                RemovePlayerFromTeam(lobbyPlayer, t);
            }
        }

        // Retrieve the Team List we want to add this player to
        List<UILobbyPlayer> teamMembers = GetTeamMembers(lobbyPlayer.team);
        UICharacterGridCell[] teamGridCells = GetTeamGridCells(lobbyPlayer.team);
        if(teamMembers == null || teamGridCells == null)
            return;

        // A player already in the target list is left as is, with no sound, nudge or grid refresh.
        if(teamMembers.Contains(lobbyPlayer)) {
            Debug.Log("team already contains player");
            return;
        }

        teamMembers.Add(lobbyPlayer);

        if(lobbyPlayer.team == 1) {
            leftArrow.NudgeLeft();
            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/join_team_one", "playerID", lobbyPlayer.playerID);
        }
        else if(lobbyPlayer.team == 2) {
            rightArrow.NudgeRight();
            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/ui/join_team_two", "playerID", lobbyPlayer.playerID);
        }

        // Attempt to find an empty character cell to hook feedback to
        UICharacterGridCell animatedCell = null;
        // The first empty cell is found before the grid refresh, so it is the cell the new member
        // will fill. For example, with two members already shown, the third cell pops. Team 0
        // never gets a pop animation.
        if(lobbyPlayer.team != 0) {
            for(int i = 0; i < teamGridCells.Length; i++) {
                if(teamGridCells[i].currentCharacter == null) {
                    animatedCell = teamGridCells[i];
                    break;
                }
            }
        }

        UpdateTeamGridCells(lobbyPlayer.team, animatedCell);

        // Only humans joining a real team trigger bot rebalancing; a human leaving for team 0 only
        // rechecks the teams. Bots moved by the coroutine end up here too but skip this block.
        if(lobbyPlayer.playerType == PlayerType.Human) {
            // Distribute the Bots among the teams, as well!
            if(lobbyPlayer.team != 0 && uiMenuLobby != null && uiMenuLobby.GetNumBotUIPlayers() > 0 && updateBotTeams) {
                // The continue button stays hidden until the coroutine ends, which then calls
                // CheckIfAllPlayersAreOnATeam itself.
                continueButton.SetActive(false);

                if(assignBotsToTeamsRoutine != null) {
                    StopCoroutine(assignBotsToTeamsRoutine);
                }
                assignBotsToTeamsRoutine = AssignBotsToTeams();
                StartCoroutine(assignBotsToTeamsRoutine);
            }
            else {
                CheckIfAllPlayersAreOnATeam();
            }
        }
    }
    /// <summary>
    /// Removes the player from one team list if present, and always redraws that team's grid
    /// without any pop animation.
    /// </summary>
    public void RemovePlayerFromTeam(UILobbyPlayer lobbyPlayer, int team) {
        if(lobbyPlayer == null)
            return;

        // Retrieve the Team List we want to remove this player from
        List<UILobbyPlayer> teamMembers = GetTeamMembers(team);
        UICharacterGridCell[] teamGridCells = GetTeamGridCells(team);
        if(teamMembers == null || teamGridCells == null)
            return;

        UICharacterGridCell animatedCell = null;
        if(teamMembers.Contains(lobbyPlayer)) {
            teamMembers.Remove(lobbyPlayer);
        }

        UpdateTeamGridCells(team, animatedCell);
    }

    /// <summary>
    /// Cell i shows member i, and cells past the member count are emptied. For example, two members
    /// in four cells fill cells 0 and 1 and empty cells 2 and 3. For team 0, emptied cells are also
    /// hidden and filled cells shown, so the no-team row shrinks to its members.
    /// </summary>
    void UpdateTeamGridCells(int team, UICharacterGridCell animatedCell) {
        List<UILobbyPlayer> teamMembers = GetTeamMembers(team);
        UICharacterGridCell[] teamGridCells = GetTeamGridCells(team);
        if(teamGridCells == null)
            return;

        // Fill any empty grid slots
        for(int i = 0; i < teamGridCells.Length; i++) {
            bool isAnimatedCell = false;
            // Exception: apply a pop animation to this one particular grid cell
            if(animatedCell != null && teamGridCells[i] == animatedCell) {
                isAnimatedCell = true;
            }

            if(i >= teamMembers.Count) {
                teamGridCells[i].Empty(isAnimatedCell);

                if(team == 0) {
                    teamGridCells[i].gameObject.SetActive(false);
                }
            }
            else if(teamMembers[i] != null) {
                if(team == 0) {
                    teamGridCells[i].gameObject.SetActive(true);
                }

                teamGridCells[i].Fill(teamMembers[i], isAnimatedCell);
            }
        }
    }

    /// <summary>
    /// Maps team numbers 0, 1 and 2 to their lists. Any other number returns null, and callers stop
    /// when they get null.
    /// </summary>
    List<UILobbyPlayer> GetTeamMembers(int team) {
        if(team == 0) {
            return noTeamMembers;
        }
        else if(team == 1) {
            return teamOneMembers;
        }
        else if(team == 2) {
            return teamTwoMembers;
        }

        return null;
    }
    UICharacterGridCell[] GetTeamGridCells(int team) {
        if(team == 0) {
            return noTeamCharacterGridCells;
        }
        else if(team == 1) {
            return teamOneCharacterGridCells;
        }
        else if(team == 2) {
            return teamTwoCharacterGridCells;
        }

        return null;
    }

    private bool CanPlayerJoinTeam(UILobbyPlayer lobbyPlayer, int team) {
        return true;
    }

    /// <summary>
    /// Flipping the mode restarts bot distribution at once, and the continue button stays hidden
    /// until that run finishes.
    /// </summary>
    public void ToggleBotTeams() {
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/off");

        botsJoinBothTeams = !botsJoinBothTeams;

        UpdateBotsJoinTeamPrompt();

        continueButton.SetActive(false);

        if(assignBotsToTeamsRoutine != null) {
            StopCoroutine(assignBotsToTeamsRoutine);
        }
        assignBotsToTeamsRoutine = AssignBotsToTeams();
        StartCoroutine(assignBotsToTeamsRoutine);
    }

    IEnumerator AssignBotsToTeams() {
        // Navigation is off while bots move with real-time pauses, and only comes back on when the
        // loop completes. Both callers stop any earlier run before starting a new one, so the
        // newer run restores navigation when it finishes.
        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;

        for(int i = 0; i < uiMenuLobby.uiPlayers.Length; i++) {
            if(uiMenuLobby.uiPlayers[i].readyState != UILobbyPlayer.ReadyState.Ready)
                continue;

            if(uiMenuLobby.uiPlayers[i].playerType != PlayerType.Bot)
                continue;

            // Member counts are compared again for each bot. For example, team 1 with two members
            // and team 2 with one sends the bot to team 2. A bot already on the larger team is
            // moved as well.
            if(botsJoinBothTeams) {
                if(teamOneMembers.Count > teamTwoMembers.Count) {
                    if(uiMenuLobby.uiPlayers[i].team == 0) {
                        // The pause applies only to bots still on team 0, so their visible
                        // arrivals are spaced out, while bots switching between teams move at
                        // once.
                        yield return new WaitForSecondsRealtime(0.25f);
                    }
                    uiMenuLobby.uiPlayers[i].SetTeam(2);
                }
                else if(teamOneMembers.Count < teamTwoMembers.Count) {
                    if(uiMenuLobby.uiPlayers[i].team == 0) {
                        yield return new WaitForSecondsRealtime(0.25f);
                    }
                    uiMenuLobby.uiPlayers[i].SetTeam(1);
                }
                else {
                    // With equal counts, only unassigned bots are placed. Humans are counted per
                    // team, and the bot goes to the team with fewer humans; a tie, such as one
                    // human on each side, sends it to team 2. Bots already on a team keep their
                    // place.
                    if(uiMenuLobby.uiPlayers[i].team == 0) {
                        int numHumansOnTeamOne = 0;
                        int numHumansOnTeamTwo = 0;
                        for(int j = 0; j < teamOneMembers.Count; j++) {
                            if(teamOneMembers[j].playerType == PlayerType.Human) {
                                numHumansOnTeamOne++;
                            }
                        }
                        for(int j = 0; j < teamTwoMembers.Count; j++) {
                            if(teamTwoMembers[j].playerType == PlayerType.Human) {
                                numHumansOnTeamTwo++;
                            }
                        }

                        yield return new WaitForSecondsRealtime(0.2f);

                        if(numHumansOnTeamOne > numHumansOnTeamTwo) {
                            uiMenuLobby.uiPlayers[i].SetTeam(2);
                        }
                        else if(numHumansOnTeamOne < numHumansOnTeamTwo) {
                            uiMenuLobby.uiPlayers[i].SetTeam(1);
                        }
                        else {
                            uiMenuLobby.uiPlayers[i].SetTeam(2);
                        }
                    }
                }
            }
            else {
                // In single-team mode every ready bot goes to team 2, with a 0.2 second pause
                // before each bot not already there.
                if(uiMenuLobby.uiPlayers[i].team != 2) {
                    yield return new WaitForSecondsRealtime(0.2f);
                }
                uiMenuLobby.uiPlayers[i].SetTeam(2);
            }
        }

        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;

        // Rechecks the continue button once all bots have been placed.
        CheckIfAllPlayersAreOnATeam();
    }
}
