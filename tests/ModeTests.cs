using System.IO;
using System.Linq;
using Rewired;
using Xunit;

/// <summary>
/// The game modes that the match settings offer, each played to the winner its rules give; and the
/// modifiers that the settings screen edits, saved to modifiers.json, loaded at start and restored.
/// </summary>
public class ModeTests : GameTest
{
    static bool MatchOver => UI.GetCurrentMenu() is UIMenuMatchEnd;

    static int PointsOf(int row) => GM.matchScores[row].Points;

    static int TotalPoints => GM.matchScores.Values.Sum(s => s.Points);

    /// <summary>Lines of an input script for keyboard player 0, at times from now (format of InputDevice).</summary>
    void Input(params string[] lines)
    {
        string path = Path.Combine(dataPath, "input.txt");
        File.WriteAllLines(path, lines.Select(l =>
        {
            int space = l.IndexOf(' ');
            float at = Now + float.Parse(l.Substring(0, space), System.Globalization.CultureInfo.InvariantCulture);
            return at.ToString(System.Globalization.CultureInfo.InvariantCulture) + " 0" + l.Substring(space);
        }));
        InputDevice.Load(path);
    }

    /// <summary>From boot to the match settings' first page: join, add bots, hold to start.</summary>
    void ToMatchSettings(int bots)
    {
        Run(2f);
        Input("0 press UISubmit", "1.5 press UISubmit", "2.5 press Dash", "4 press Dash");
        Run(4.5f);
        for (int i = 0; i < bots; i++)
        {
            Input("0 axis UIHorizontal 1 0.1");
            Run(0.4f);
        }
        Input("0 hold Dash 1.5");
        Run(2.5f);
        Assert.IsType<UIMenuMatchSettings>(UI.GetCurrentMenu());
    }

    [Fact]
    public void DeathmatchBySurvivalScoresOnlyTheLastStanding()
    {
        StartMatch(bots: 3, scoreGoal: 2, configure: () =>
        {
            Settings.SelectMatchType(0);
            Settings.SelectVictoryCondition(1);
        });

        Assert.True(PlayUntil(() => MatchOver, 300f));

        Assert.True(PointsOf(GM.matchWinners.Single()) >= 2);
        Assert.True(TotalPoints <= GM.roundNumber);
        Assert.True(GM.players.Sum(p => p.metadata.TotalKills) > TotalPoints);
    }

    [Fact]
    public void TeamUpPlaysTeamsChosenOnTheTeamsPage()
    {
        ToMatchSettings(bots: 3);
        // Team up, then the keyboard player pushes left onto team one and the bots are balanced.
        Input("0 axis UIVertical -1 0.1", "0.5 press UISubmit", "1.5 axis \"Move Horizontal\" -1 0.2");
        Run(3.5f);
        var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
        UILobbyPlayer[] ready = lobby.uiPlayers.Where(p => p.readyState == UILobbyPlayer.ReadyState.Ready).ToArray();
        Assert.Equal(1, ready.Single(p => p.playerType == PlayerType.Human).team);
        Assert.Equal(2, ready.Count(p => p.team == 1));
        Assert.Equal(2, ready.Count(p => p.team == 2));

        // Continue, bot difficulty, start (without the warm-up round, which waits for the idle player).
        Settings.MatchSettings.includeTutorial = false;
        Input("0 press UISubmit", "1 press UISubmit", "2 press UISubmit");
        Run(3f);
        Assert.True(PlayUntil(() => GM.players.Count == 4, 10f));
        Settings.matchScoreGoal = 2;
        Assert.True(PlayUntil(() => MatchOver, 400f));

        Assert.Equal(new[] { 1, 2 }, GM.matchScores.Keys.OrderBy(k => k));
        Assert.All(GM.players, p => Assert.Equal(lobby.uiPlayers[p.playerID].team, p.team));
        Assert.True(PointsOf(GM.matchWinners.Single()) >= 2);
    }

    [Fact]
    public void TeamsPageHidesContinueWhenAPlayerLeavesTheirTeam()
    {
        ToMatchSettings(bots: 1);
        Input("0 axis UIVertical -1 0.1", "0.5 press UISubmit", "1.5 axis \"Move Horizontal\" -1 0.2");
        Run(3.5f);
        var teams = (UIMatchSettingTeamsModule)((UIMenuMatchSettings)UI.GetCurrentMenu()).GetCurrentMatchSettingModule();
        Assert.True(teams.continueButton.activeSelf);

        var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
        lobby.uiPlayers.Single(p => p.readyState == UILobbyPlayer.ReadyState.Ready && p.playerType == PlayerType.Human).SetTeam(0);
        Run(0.5f);

        Assert.False(teams.continueButton.activeSelf);
    }

    [Fact]
    public void GoldenDiscHeldToTheGoalWinsEachRound()
    {
        StartMatch(bots: 3, scoreGoal: 2, configure: () =>
        {
            Settings.SelectMatchType(2);
            Settings.MatchSettings.includeTutorial = true;
        });

        // The tutorial level is a deathmatch rule: a golden disc match opens on a real level.
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Assert.False(Singleton<LevelManager>.Instance.level.isTutorialLevel);
        Assert.Equal(12f, GM.goldenGoalScore);
        // A short hold time from here on keeps the test short.
        Settings.goalTimeStart = GM.goldenGoalScore = 4f;
        Assert.True(PlayUntil(() => GM.activeDiscs.Any(d => d.IsGoldenDisc), 5f));
        Assert.True(PlayUntil(() => MatchOver, 600f));

        // One point a round, to the one who held the disc for the round's goal time.
        Assert.Equal(GM.roundNumber, TotalPoints);
        Assert.True(PointsOf(GM.matchWinners.Single()) >= 2);
    }

    [Fact]
    public void HideAndSeekGivesEachHiderAPointToItselfOrTheSeeker()
    {
        StartMatch(bots: 3, scoreGoal: 3, configure: SelectHideAndSeek);

        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Player seeker = GM.players.Single(p => p.IsSeeker);
        Assert.True(GM.IsInHidingPhase);
        Assert.Equal(GM.GetNumSeekAttempts(), seeker.seekAttemptsRemaining);
        Assert.True(PlayUntil(() => !GM.IsInHidingPhase, 15f));
        Assert.True(PlayUntil(() => MatchOver, 600f));

        // No tie-breaker here: everyone at the goal shares the win.
        Assert.Equal(GM.roundNumber * (GM.players.Count - 1), TotalPoints);
        Assert.Equal(GM.matchScores.Keys.Where(k => PointsOf(k) >= 3).OrderBy(k => k), GM.matchWinners.OrderBy(k => k));
    }

    [Fact]
    public void ModifiersAreSavedLoadedAtStartAndRestored()
    {
        string file = Path.Combine(dataPath, "modifiers.json");
        ToMatchSettings(bots: 1);
        // Free for all, Medium, Modify rules; friendly fire on; back to the rules page.
        Input("0 press UISubmit", "1 press UISubmit", "2 axis UIVertical -1 0.1", "2.5 press UISubmit",
            "3.5 axis UIVertical -1 0.1", "3.8 axis UIVertical -1 0.1", "4.1 axis UIVertical -1 0.1",
            "4.6 axis UIHorizontal 1 0.1", "5.5 press UICancel");
        Run(6.5f);
        Assert.True(Settings.MatchSettings.friendlyFire);
        Assert.Contains("\"friendlyFire\":true", File.ReadAllText(file));

        GameScene.Open(dataPath);
        Run(2f);
        Assert.True(Settings.MatchSettings.friendlyFire);

        // Back on the modifiers page: Restore defaults, below the thirteen settings.
        ToMatchSettings(bots: 1);
        Input("0 press UISubmit", "1 press UISubmit", "2 axis UIVertical -1 0.1", "2.5 press UISubmit");
        Run(3.5f);
        for (int i = 0; i < 13; i++)
        {
            Input("0 axis UIVertical -1 0.1");
            Run(0.3f);
        }
        Assert.Equal("Restore Defaults", UI.eventSystem.currentSelectedGameObject.name);
        Input("0 press UISubmit");
        Run(1f);
        Assert.False(Settings.MatchSettings.friendlyFire);
        Assert.Contains("\"friendlyFire\":false", File.ReadAllText(file));
    }
}
