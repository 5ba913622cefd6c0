using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The levels: a round's level and spawn points, the bounds, the shrinking boundary, the tutorial.</summary>
public class LevelTests : GameTest
{
    static LevelManager Levels => Singleton<LevelManager>.Instance;

    static bool Playing => GM.gameState == GameManager.GameState.Playing;

    [Fact]
    public void RoundLoadsLevelAndPlacesEachPlayerOnOwnSpawnPoint()
    {
        StartMatch(bots: 4);
        Assert.True(PlayUntil(() => Playing, 30f));

        Level level = Levels.level;
        Assert.NotNull(level);
        Assert.False(level.isTutorialLevel);
        int[] spawns = GM.players.Select(p => level.playerSpawnPoints.FindIndex(s => Vector2.Distance(s.position, p.transform.position) < 0.5f)).ToArray();
        Assert.DoesNotContain(-1, spawns);
        Assert.Equal(4, spawns.Distinct().Count());
    }

    [Fact]
    public void ShrinkingBoundsPowerupLeavesOthersOutOfBoundsAndCreditsItsOwner()
    {
        StartMatch(bots: 1, humans: 1);
        Assert.True(PlayUntil(() => Playing, 30f));
        Player owner = GM.players.First(p => p.playerType == PlayerType.Bot);
        Player idle = GM.players.First(p => p.playerType == PlayerType.Human);
        Vector2 full = Levels.levelBoundary.size;
        Assert.True(Levels.IsInBounds(idle.transform.position));

        owner.StartPowerup(PowerupType.ShrinkingBounds);
        Run(2.2f);
        Assert.True(Levels.isLevelBoundaryShrinking);
        Assert.Same(owner, Levels.levelBoundaryOwner);
        Assert.True(Levels.levelBoundary.size.x < full.x * 0.7f);
        Assert.False(Levels.IsInBounds(idle.transform.position));

        // Left outside, the idle player lives out the countdown, then dies; the owner has the kill.
        Assert.Equal(Actor.ActorState.Alive, idle.actorState);
        Assert.True(RunUntil(() => idle.actorState == Actor.ActorState.Dead, 4f));
        Assert.Equal(0, idle.metadata.OutOfBoundsSuicides);
        Assert.Equal(1, owner.metadata.PushKills);
    }

    [Fact]
    public void SuddenDeathShrinksBoundaryInwardUntilStopped()
    {
        StartMatch(bots: 0, humans: 2, configure: () => Settings.MatchSettings.suddenDeathTime = 1f);
        Assert.True(PlayUntil(() => Playing, 30f));
        Vector2 full = Levels.levelBoundary.size;
        Bounds box = Levels.level.box.bounds;
        Vector3[] corners =
        {
            new Vector3(box.min.x + 1.5f, box.min.y + 1.5f, 0f), new Vector3(box.min.x + 1.5f, box.max.y - 1.5f, 0f),
            new Vector3(box.max.x - 1.5f, box.min.y + 1.5f, 0f), new Vector3(box.max.x - 1.5f, box.max.y - 1.5f, 0f),
        };
        Assert.All(corners, c => Assert.True(Levels.IsInBounds(c)));

        Assert.True(PlayUntil(() => Levels.isLevelBoundaryShrinking, 5f));
        Run(3f);
        Vector2 shrunk = Levels.levelBoundary.size;
        Assert.True(shrunk.x < full.x && shrunk.y < full.y);
        Run(3f);
        Assert.True(Levels.levelBoundary.size.x < shrunk.x);
        Assert.Contains(corners, c => !Levels.IsInBounds(c));

        Levels.StopShrinkingLevelBoundary();
        Run(3f);
        Assert.Equal(full, Levels.levelBoundary.size);
    }

    [Fact]
    public void TutorialRoundEndsOnceItsSwitchIsFlipped()
    {
        StartMatch(bots: 2, configure: () => Settings.MatchSettings.includeTutorial = true);
        Assert.True(PlayUntil(() => Playing, 30f));
        Level level = Levels.level;
        Assert.True(level.isTutorialLevel);
        Assert.All(GM.players, p => Assert.False(p.hasCompletedTutorial));
        Switch lever = level.allSwitches.Single();

        Assert.True(PlayUntil(() => GM.gameState != GameManager.GameState.Playing, 90f));
        Assert.Contains(GM.players, p => p.metadata.FlippedSwitches > 0);
        Assert.All(GM.players, p => Assert.True(p.hasCompletedTutorial));

        Assert.True(PlayUntil(() => Playing && Levels.level != level, 30f));
        Assert.False(Levels.level.isTutorialLevel);
    }
}
