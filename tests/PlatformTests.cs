using System;
using System.IO;
using System.Linq;
using Rewired;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Pause, controllers coming and going in a round and in the lobby, replays saved as GIFs,
/// achievements from match awards, and the DLC packs gated by Steam ownership.
/// </summary>
public class PlatformTests : GameTest
{
    /// <summary>Presses an action of keyboard player 0 now and lets the game see it.</summary>
    static void Press(string action, float seconds = 0.5f)
    {
        InputDevice.Press(0, action, Now + 0.05f);
        Run(seconds);
    }

    static void Axis(string action, float value)
    {
        InputDevice.Axis(0, action, value, Now + 0.05f, 0.1f);
        Run(0.5f);
    }

    static UIMenuBase.MenuType? Current => UI.GetCurrentMenu()?.MenuID;

    static string Selected => UI.eventSystem.currentSelectedGameObject?.name;

    /// <summary>Plays until the round is on and its titles are gone.</summary>
    static void PlayUntilPlaying()
    {
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing && Current == null, 60f));
    }

    /// <summary>
    /// Opens the scene again with both packs owned: Steam knows the ownership before the game starts,
    /// so it is set as the engine resets (after the stand-in forgets the last test's ownership).
    /// </summary>
    void OpenOwningBothPacks()
    {
        Action own = () =>
        {
            foreach (uint appId in GameScene.DlcAppIds)
            {
                SteamApps.SetDlcOwned(appId, true);
            }
        };
        Engine.resetHooks.Add(own);
        try
        {
            GameScene.Open(dataPath + "-owned");
        }
        finally
        {
            Engine.resetHooks.Remove(own);
        }
    }

    [Fact]
    public void PauseButtonPausesResumeResumesQuitLeavesForMainMenu()
    {
        StartMatch(bots: 1, humans: 1, scoreGoal: 2);
        PlayUntilPlaying();

        Press("Start");
        Assert.Equal(GameManager.GameState.Paused, GM.gameState);
        Assert.Equal(UIMenuBase.MenuType.Pause, Current);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Resume", Selected);

        Press("UISubmit");
        Assert.Equal(GameManager.GameState.Playing, GM.gameState);
        Assert.Null(Current);
        Assert.Equal(1f, Time.timeScale);

        Press("Start");
        Axis("UIVertical", -1f);
        Axis("UIVertical", -1f);
        Assert.Equal("Quit", Selected);
        Press("UISubmit");
        Assert.Equal(GameManager.GameState.Menu, GM.gameState);
        Assert.Equal(UIMenuBase.MenuType.Main, Current);
        Assert.Empty(GM.players);
    }

    [Fact]
    public void ControllerComingOrGoingOrSteamOverlayInRoundPausesTheGame()
    {
        StartMatch(bots: 1, humans: 1, scoreGoal: 2);
        PlayUntilPlaying();
        var alert = (UIMenuAlert)UI.GetMenu(UIMenuBase.MenuType.Alert);

        // The Steam overlay pauses and holds menu input while it is open.
        SteamAPI.PostCallback(new GameOverlayActivated_t { m_bActive = 1 });
        Run(0.1f);
        Assert.Equal(GameManager.GameState.Paused, GM.gameState);
        Assert.Equal(UIMenuBase.MenuType.Pause, Current);
        Assert.False(UI.eventSystem.sendNavigationEvents);
        SteamAPI.PostCallback(new GameOverlayActivated_t { m_bActive = 0 });
        Run(0.1f);
        Assert.True(UI.eventSystem.sendNavigationEvents);
        Press("UISubmit");
        Assert.Equal(GameManager.GameState.Playing, GM.gameState);

        InputDevice.ConnectJoystick(1, Now + 0.05f);
        Run(0.5f);
        Assert.Equal(GameManager.GameState.Paused, GM.gameState);
        Assert.True(UI.IsOverlayMenu(alert));
        Assert.Equal("Controller Connected", alert.header.text);

        // The alert closes by itself over the pause menu, which resumes play.
        Run(2f);
        Assert.False(UI.IsOverlayMenu(alert));
        Assert.Equal(UIMenuBase.MenuType.Pause, Current);
        Press("UISubmit");
        Assert.Equal(GameManager.GameState.Playing, GM.gameState);

        InputDevice.DisconnectJoystick(0, Now + 0.05f);
        Run(0.5f);
        Assert.Equal(GameManager.GameState.Paused, GM.gameState);
        Assert.True(UI.IsOverlayMenu(alert));
        Assert.Equal("Controller Disconnected", alert.header.text);
    }

    [Fact]
    public void ControllerPluggedInWhileTheLobbyIsOpenJoinsItsSlot()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        Press("UISubmit", 1f);
        var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
        Assert.Equal(UIMenuBase.MenuType.Lobby, Current);
        Assert.Equal(UILobbyPlayer.ReadyState.Disabled, lobby.uiPlayers[1].readyState);

        // The alert closes by itself; then the gamepad's join press reaches its slot.
        InputDevice.ConnectJoystick(1, Now + 0.05f);
        Run(3f);
        InputDevice.Press(1, "Dash", Now + 0.05f);
        Run(0.5f);

        Assert.Equal(UILobbyPlayer.ReadyState.Selecting, lobby.uiPlayers[1].readyState);
    }

    [Fact]
    public void SaveReplayOnRoundEndWritesGifIntoDataFolder()
    {
        StartMatch(bots: 2, scoreGoal: 2);
        Assert.True(PlayUntil(() => UI.GetCurrentMenu() is UIMenuRoundEnd, 120f));
        var roundEnd = (UIMenuRoundEnd)UI.GetCurrentMenu();
        Assert.True(RunUntil(() => roundEnd.replayButton.gameObject.activeInHierarchy, 10f));
        Assert.NotEmpty(GM.gifRecorder.recorder.m_Frames);

        Axis("UIHorizontal", 1f);
        Assert.Equal("Save Replay", Selected);
        Press("UISubmit", 0.2f);

        // Back on Save GIF while the file is written: when the save ends, Continue is selected.
        Assert.Equal("Continue", Selected);
        InputDevice.Axis(0, "UIHorizontal", 1f, Now + 0.05f, 0.1f);
        Run(0.2f);
        Assert.Equal("Save Replay", Selected);
        Assert.True(RunUntil(() => roundEnd.replayButton.replaySaved, 10f));
        Assert.Equal("Continue", Selected);
        string gif = Directory.GetFiles(dataPath, "*.gif").Single();
        Assert.Equal(gif, GM.gifRecorder.m_LastFile);
        Assert.True(roundEnd.continueButton.gameObject.activeSelf);
    }

    [Fact]
    public void HumanAwardUnlocksItsAchievementOnceAndBotAwardsNone()
    {
        StartMatch(bots: 2, humans: 1, scoreGoal: 2);
        PlayUntilPlaying();
        Player human = GM.players.Single(p => p.playerType == PlayerType.Human);
        Player bot = GM.players.First(p => p.playerType == PlayerType.Bot);
        human.metadata.Dodges = 50;
        bot.metadata.TimeInPlants = 60f;

        Assert.True(PlayUntil(() => UI.GetCurrentMenu() is UIMenuMatchEnd, 300f));
        Run(1f);

        Assert.Contains(MatchAward.MostDodges, human.awards);
        Assert.Contains(MatchAward.MostTimeInPlants, bot.awards);
        SteamUserStats.GetAchievement("Artful_Dodger", out bool dodger);
        SteamUserStats.GetAchievement("Rambo", out bool rambo);
        Assert.True(dodger);
        Assert.False(rambo);

        // The same award at the next match end is not reported again.
        SteamUserStats.ClearAchievement("Artful_Dodger");
        GM.GiveAwardsToPlayers();
        Assert.Contains(MatchAward.MostDodges, human.awards);
        SteamUserStats.GetAchievement("Artful_Dodger", out dodger);
        Assert.False(dodger);
    }

    /// <summary>
    /// Keyboard player 0 joins the lobby, moves the cursor with the stick to the first DLC character
    /// (third row, first column) and presses ready; returns the slot.
    /// </summary>
    static UILobbyPlayer TryToReadyDlcCharacter()
    {
        Run(2f);
        Press("UISubmit", 1.5f);
        Press("UISubmit", 1f);
        Assert.Equal(UIMenuBase.MenuType.Lobby, Current);
        var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
        UILobbyPlayer slot = lobby.uiPlayers[0];

        Press("Dash");
        const int burgerCell = 12;
        for (int i = 0; i < 10 && slot.currentGridCell.index != burgerCell; i++)
        {
            int row = slot.currentGridCell.index / lobby.gridColumns;
            int column = slot.currentGridCell.index % lobby.gridColumns;
            if (row != burgerCell / lobby.gridColumns)
            {
                Axis("Move Vertical", row < burgerCell / lobby.gridColumns ? -1f : 1f);
            }
            else
            {
                Axis("Move Horizontal", column < burgerCell % lobby.gridColumns ? 1f : -1f);
            }
        }
        Assert.Equal(CharacterType.Burger, slot.currentGridCell.currentCharacter.characterType);
        Press("Dash");
        return slot;
    }

    [Fact]
    public void DlcContentStaysLockedUntilTestOwnsThePacks()
    {
        var main = (UIMenuMain)UI.GetMenu(UIMenuBase.MenuType.Main);
        UILobbyPlayer slot = TryToReadyDlcCharacter();
        Assert.Equal(UILobbyPlayer.ReadyState.Selecting, slot.readyState);
        Assert.True(main.dlcTwoAnnouncement.gameObject.activeSelf);
        Assert.False(main.dlcTwoTitle.activeSelf);
        Assert.False(GM.IsHatUnlockedForCharacter(CharacterType.Eggplant, HatType.Lemon));

        OpenOwningBothPacks();
        main = (UIMenuMain)UI.GetMenu(UIMenuBase.MenuType.Main);
        slot = TryToReadyDlcCharacter();
        Assert.Equal(UILobbyPlayer.ReadyState.Ready, slot.readyState);
        Assert.False(main.dlcTwoAnnouncement.gameObject.activeSelf);
        Assert.False(main.dlcOneAnnouncement.gameObject.activeSelf);
        Assert.True(main.dlcTwoTitle.activeSelf);
        Assert.True(GM.IsHatUnlockedForCharacter(CharacterType.Eggplant, HatType.Lemon));

        // The save written while the packs were owned does not own them.
        GameScene.Open(dataPath + "-owned");
        Run(2f);
        Assert.Contains(CharacterType.Burger, Settings.UnlockedItems.unlockedCharacters);
        Assert.False(GM.IsCharacterUnlocked(CharacterType.Burger));
        Assert.False(GM.IsHatUnlockedForCharacter(CharacterType.Eggplant, HatType.Lemon));
    }
}
