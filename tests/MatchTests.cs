using System.IO;
using System.Linq;
using Xunit;

/// <summary>A whole match: rounds, kills, scores, the winner, awards and the unlock progress saved.</summary>
public class MatchTests : GameTest
{
    [Fact]
    public void BotsMatchEndsWithWinnerAtGoalAndSavesProgress()
    {
        StartMatch(bots: 3, scoreGoal: 2);

        Assert.True(PlayToMatchEndButtons(600f));
        var matchEnd = (UIMenuMatchEnd)UI.GetCurrentMenu();

        Assert.Single(GM.matchWinners);
        Assert.True(GM.matchScores[GM.matchWinners[0]].Total >= 2);
        // The default deathmatch by kills scores each kill.
        Assert.All(GM.players, p => Assert.Equal(p.metadata.TotalKills, GM.matchScores[p.playerID].Points));
        Player winner = GM.players.First(p => p.playerID == GM.matchWinners[0]);
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation(GM.characterNames[winner.character.characterType]), matchEnd.matchEndTitle.text);
        Assert.True(GM.players.All(p => p.awards.Count > 0));
        // A medium match is a whole unlock: a locked character, now unlocked.
        int progress = Settings.UnlockedItems.totalProgress;
        Assert.Equal(1000, progress);
        CharacterType unlocked = Assert.Single(GM.nextCharactersToUnlock);
        Assert.True(GM.IsCharacterUnlocked(unlocked));

        // Rematch: a new match from the first round, scores back to nothing.
        matchEnd.UIResponse_Rematch();
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Assert.Equal(1, GM.roundNumber);
        Assert.Empty(GM.matchWinners);
        Assert.All(GM.matchScores.Values, s => Assert.Equal(0, s.Points));

        // The next start of the game, in the same data folder, goes on from the saved progress.
        Assert.True(File.Exists(Path.Combine(dataPath, "save.data")));
        GameScene.Open(dataPath);
        Run(3f);
        Assert.Equal(progress, Settings.UnlockedItems.totalProgress);
        Assert.Equal(1, Settings.UnlockedItems.totalMatchesPlayed);
        Assert.True(GM.IsCharacterUnlocked(unlocked));
    }

    [Fact]
    public void SuicidesCostAPointAndNoScoreEndsBelowZero()
    {
        StartMatch(bots: 4, scoreGoal: 3);
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Player[] p = GM.players.ToArray();

        Kill(p[1], p[0]);
        Kill(p[0], p[0]);
        Kill(p[2], p[2]);
        Assert.Equal(1, GM.matchScores[0].Points);
        Assert.Equal(1, GM.matchScores[0].Suicides);
        Assert.Equal(1, GM.matchScores[2].Suicides);
        Assert.Equal(0, GM.matchScores[1].Points + GM.matchScores[1].Suicides);

        // p3 is left standing: the round ends, and a suicide that would leave a score below
        // zero is dropped while one covered by a point stays.
        Assert.True(RunUntil(() => UI.GetCurrentMenu() is UIMenuRoundEnd, 10f));
        Assert.Equal(1, GM.matchScores[0].Suicides);
        Assert.Equal(0, GM.matchScores[2].Suicides);
        var roundEnd = (UIMenuRoundEnd)UI.GetCurrentMenu();
        Assert.True(RunUntil(() => roundEnd.continueButton.gameObject.activeInHierarchy, 10f));
        Assert.All(roundEnd.uiScoreRows.Take(4), row => Assert.Equal(0, row.rowScore.Total));
    }

    [Fact]
    public void TeamKillCountsAgainstTheKillersTeam()
    {
        StartMatch(bots: 4, scoreGoal: 3, configure: () =>
        {
            Settings.SelectMatchType(1);
            Settings.SelectVictoryCondition(0);
            var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
            for (int i = 0; i < 4; i++)
            {
                lobby.uiPlayers[i].team = i < 2 ? 1 : 2;
            }
        });
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Player[] p = GM.players.ToArray();

        Kill(p[2], p[0]);
        Kill(p[1], p[0]);
        Assert.Equal(1, GM.matchScores[1].Points);
        Assert.Equal(1, GM.matchScores[1].TeamKills);
        Kill(p[0], p[3]);

        // Red has no one standing: blue takes the round, and red's team kill ate its point.
        Assert.True(RunUntil(() => UI.GetCurrentMenu() is UIMenuRoundEnd, 10f));
        Assert.Equal(0, GM.matchScores[1].Points - GM.matchScores[1].Suicides - GM.matchScores[1].TeamKills);
        Assert.Equal(1, GM.matchScores[2].Points);
        Assert.Empty(GM.matchWinners);
    }

    [Fact]
    public void TieAtTheGoalLeadsToATieBreakerWonByTheFirstKill()
    {
        StartMatch(bots: 3, scoreGoal: 1);
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Player[] p = GM.players.ToArray();

        // p0 reaches the goal while p2 could still reach it: the round goes on, and p2 does.
        Kill(p[1], p[0]);
        Assert.Equal(GameManager.GameState.Playing, GM.gameState);
        Kill(p[0], p[2]);
        Assert.Equal(new[] { 0, 2 }, GM.matchWinners.OrderBy(id => id));

        // Continue plays a tie-breaker round between the two alone.
        Assert.True(RunUntil(() => UI.GetCurrentMenu() is UIMenuRoundEnd roundEnd && roundEnd.continueButton.gameObject.activeInHierarchy, 10f));
        ((UIMenuRoundEnd)UI.GetCurrentMenu()).UIResponse_Continue();
        Assert.True(RunUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Assert.True(Settings.tieBreaker);
        Assert.Equal(Actor.ActorState.Dead, p[1].actorState);
        Assert.Equal(Actor.ActorState.Alive, p[0].actorState);
        Assert.Equal(Actor.ActorState.Alive, p[2].actorState);

        Kill(p[0], p[2]);
        Assert.Equal(new[] { 2 }, GM.matchWinners);
        Assert.True(PlayUntil(() => UI.GetCurrentMenu() is UIMenuMatchEnd, 30f));
        Assert.Equal(new[] { 2 }, GM.matchWinners);
    }

    [Fact]
    public void MatchEndsEarlyWhenNoOneElseCanReachTheGoalThisRound()
    {
        StartMatch(bots: 4, scoreGoal: 2);
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing, 30f));
        Player[] p = GM.players.ToArray();

        // p0 reaches the goal with p3 still up, who has one kill left to make and needs two.
        Kill(p[1], p[0]);
        Kill(p[2], p[0]);
        Assert.Equal(GameManager.GameState.TransitionOut, GM.gameState);
        Assert.True(p[0].IsInvulnerable);

        Assert.True(PlayToMatchEndButtons(30f));
        Assert.Equal(new[] { 0 }, GM.matchWinners);
        Assert.Equal(0, GM.matchScores[3].Points);

        // Quit leaves the match for the main menu.
        ((UIMenuMatchEnd)UI.GetCurrentMenu()).UIResponse_Quit();
        Run(1f);
        Assert.IsType<UIMenuMain>(UI.GetCurrentMenu());
        Assert.Equal(GameManager.GameState.Menu, GM.gameState);
        Assert.Empty(GM.players);
    }

    /// <summary>Plays on until the match-end screen offers Rematch, closing the unlock overlay as a player would.</summary>
    static bool PlayToMatchEndButtons(float maxSeconds)
    {
        return PlayUntil(() =>
        {
            if (UI.GetCurrentMenu() is UIMenuUnlocked unlockedMenu)
            {
                unlockedMenu.UIResponse_Close();
            }
            return UI.GetCurrentMenu() is UIMenuMatchEnd matchEnd && matchEnd.rematchButton.gameObject.activeInHierarchy;
        }, maxSeconds);
    }

    /// <summary>The end of a hit: the victim blames the killer (itself for a suicide) and dies.</summary>
    static void Kill(Player victim, Player killer)
    {
        bool suicide = victim == killer;
        victim.SetKiller(killer, suicide ? Actor.KillerType.Suicide : Actor.KillerType.Disc, 0f);
        victim.Die(suicide ? Actor.DeathType.outofbounds : Actor.DeathType.disc);
    }
}
