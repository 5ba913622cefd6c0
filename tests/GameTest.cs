using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Opens the example's scene in a data folder of the test's own and steps the loop.
/// </summary>
public abstract class GameTest
{
    protected readonly string dataPath;

    protected GameTest()
    {
        dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
        GameScene.Open(dataPath);
    }

    protected static GameManager GM => Singleton<GameManager>.Instance;

    protected static UIManager UI => Singleton<UIManager>.Instance;

    protected static SettingsManager Settings => Singleton<SettingsManager>.Instance;

    protected static void Run(float seconds)
    {
        Engine.RunSeconds(seconds);
    }

    /// <summary>Steps until the condition holds or the time runs out; true when it held.</summary>
    protected static bool RunUntil(System.Func<bool> condition, float maxSeconds)
    {
        for (float t = 0; t < maxSeconds; t += 1f / 60f)
        {
            if (condition())
            {
                return true;
            }
            Engine.Step();
        }
        return condition();
    }

    protected static float Now => Time.unscaledTime;

    /// <summary>Leaves the workshop (level 2) out of the playlist: the rounds are played on the arena.</summary>
    protected static void ArenaOnly()
    {
        Settings.MatchSettings.disabledLevelIndecies = new List<int> { 2 };
    }

    /// <summary>Leaves the arena (level 1) out of the playlist: the rounds are played on the workshop.</summary>
    protected static void WorkshopOnly()
    {
        Settings.MatchSettings.disabledLevelIndecies = new List<int> { 1 };
    }

    /// <summary>Picks Hide and Seek, as the third game-mode button does in debug mode.</summary>
    protected static void SelectHideAndSeek()
    {
        Settings.debugMode = true;
        Settings.SelectMatchType(2);
        Settings.debugMode = false;
    }

    /// <summary>
    /// Fills the lobby as players would have left it (the given slots ready, as bots or as the keyboard
    /// player 0) and hands the match to the game as the match settings' Start button does.
    /// </summary>
    protected static void StartMatch(int bots, int humans = 0, int scoreGoal = 3, System.Action configure = null)
    {
        Run(2f);
        var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
        Settings.MatchSettings.includeTutorial = false;
        for (int i = 0; i < lobby.uiPlayers.Length; i++)
        {
            UILobbyPlayer slot = lobby.uiPlayers[i];
            slot.playerID = i;
            slot.team = 0;
            if (i < humans + bots)
            {
                slot.playerType = i < humans ? PlayerType.Human : PlayerType.Bot;
                slot.character = GM.characters[(i * 3) % GM.characters.Length];
                slot.readyState = UILobbyPlayer.ReadyState.Ready;
            }
            else
            {
                slot.readyState = UILobbyPlayer.ReadyState.Disabled;
            }
        }
        configure?.Invoke();
        Settings.matchScoreGoal = scoreGoal;
        UI.StartCoroutine(UI.WaitForMatchStartThenClose(null, false));
    }

    /// <summary>
    /// Steps a match as its players would: the instructions and round-end screens are passed on with
    /// their buttons. Stops when the condition holds or the time runs out; true when it held.
    /// </summary>
    protected static bool PlayUntil(System.Func<bool> condition, float maxSeconds)
    {
        return RunUntil(() =>
        {
            if (condition())
            {
                return true;
            }
            UIMenuBase menu = UI.GetCurrentMenu();
            if (menu is UIMenuInstructions)
            {
                UI.PopMenu();
            }
            else if (menu is UIMenuRoundEnd roundEnd && roundEnd.continueButton.gameObject.activeInHierarchy && roundEnd.continueButton.interactable)
            {
                roundEnd.UIResponse_Continue();
            }
            return false;
        }, maxSeconds);
    }
}
