/*
 * Drives whole rounds through the running game and checks the level side: spawn placement, the
 * level boundary under the shrinking powerup and sudden death, the tutorial round, the workshop's
 * ferry, teleportals and press, camera framing after an alert, explosion meshes, fire cells and
 * splash effects. Each test starts a match or round, applying settings in its configure callback,
 * then advances time with Run, RunUntil or PlayUntil and asserts on the LevelManager singleton
 * read through Levels. The bool returned by each waiting helper is asserted true, so the condition
 * must come about within the seconds given.
 */
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The levels: a round's level and spawn points, the bounds, the shrinking boundary, the tutorial,
/// the workshop's props.
/// </summary>
public class LevelTests : StandStillRoundTest
{
    /// <summary>
    /// Read afresh on each use, so a test always sees whichever instance holds the current level
    /// after rounds change.
    /// </summary>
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
        // For each player, the index of the spawn point within 0.5 units of it, or -1 from
        // FindIndex if there is none; with four spawn points, players on 2, 0, 3 and 1 pass, while
        // two players on spawn 1 give only three distinct values and fail.
        int[] spawns = GM.players.Select(p => level.playerSpawnPoints.FindIndex(s => Vector2.Distance(s.position, p.transform.position) < 0.5f)).ToArray();
        Assert.DoesNotContain(-1, spawns);
        Assert.Equal(4, spawns.Distinct().Count());
    }

    [Fact]
    public void ShrinkingBoundsPowerupLeavesOthersOutOfBoundsAndCreditsItsOwner()
    {
        // On the arena: the workshop (level 2) left out.
        StartMatch(bots: 1, humans: 1, configure: ArenaOnly);
        Assert.True(PlayUntil(() => Playing, 30f));
        // With one bot and one human, First picks each player by type; this test sends the human
        // no input, so it stays where it spawned.
        Player owner = GM.players.First(p => p.playerType == PlayerType.Bot);
        Player idle = GM.players.First(p => p.playerType == PlayerType.Human);
        Vector2 full = Levels.levelBoundary.size;
        Assert.True(Levels.IsInBounds(idle.transform.position));

        owner.StartPowerup(PowerupType.ShrinkingBounds);
        // After 2.2 seconds the boundary must still be shrinking, with its width below 70% of the
        // starting width, small enough to leave the idle player's spawn outside.
        Run(2.2f);
        Assert.True(Levels.isLevelBoundaryShrinking);
        Assert.Same(owner, Levels.levelBoundaryOwner);
        Assert.True(Levels.levelBoundary.size.x < full.x * 0.7f);
        Assert.False(Levels.IsInBounds(idle.transform.position));

        // Left outside, the idle player lives out the countdown, then dies; the owner has the kill.
        Assert.Equal(Actor.ActorState.Alive, idle.actorState);
        // The idle player must die within 4 more seconds; the death is credited to the boundary's
        // owner as a push kill and is not counted as an out-of-bounds suicide.
        Assert.True(RunUntil(() => idle.actorState == Actor.ActorState.Dead, 4f));
        Assert.Equal(0, idle.metadata.OutOfBoundsSuicides);
        Assert.Equal(1, owner.metadata.PushKills);
    }

    [Fact]
    public void SuddenDeathShrinksBoundaryInwardUntilStopped()
    {
        // A suddenDeathTime of 1 is set so the boundary begins shrinking within the 5 seconds
        // PlayUntil allows below.
        StartMatch(bots: 0, humans: 2, configure: () => Settings.MatchSettings.suddenDeathTime = 1f);
        Assert.True(PlayUntil(() => Playing, 30f));
        Vector2 full = Levels.levelBoundary.size;
        Bounds box = Levels.level.box.bounds;
        // Points 1.5 units inside each corner of the level box; all are in bounds at the full
        // size, and the shrinking must push at least one of them out.
        Vector3[] corners =
        {
            new Vector3(box.min.x + 1.5f, box.min.y + 1.5f, 0f), new Vector3(box.min.x + 1.5f, box.max.y - 1.5f, 0f),
            new Vector3(box.max.x - 1.5f, box.min.y + 1.5f, 0f), new Vector3(box.max.x - 1.5f, box.max.y - 1.5f, 0f),
        };
        Assert.All(corners, c => Assert.True(Levels.IsInBounds(c)));

        Assert.True(PlayUntil(() => Levels.isLevelBoundaryShrinking, 5f));
        // Two 3-second steps: after the first, both axes must be smaller; after the second, the
        // width must have gone on falling.
        Run(3f);
        Vector2 shrunk = Levels.levelBoundary.size;
        Assert.True(shrunk.x < full.x && shrunk.y < full.y);
        Run(3f);
        Assert.True(Levels.levelBoundary.size.x < shrunk.x);
        Assert.Contains(corners, c => !Levels.IsInBounds(c));

        // Stopping must bring the boundary back to exactly its starting size within 3 seconds, not
        // merely halt it where it is.
        Levels.StopShrinkingLevelBoundary();
        Run(3f);
        Assert.Equal(full, Levels.levelBoundary.size);
    }

    [Fact]
    public void TutorialRoundEndsOnceItsSwitchIsFlipped()
    {
        // The arena next: the workshop (level 2) left out.
        StartMatch(bots: 2, configure: () =>
        {
            Settings.MatchSettings.includeTutorial = true;
            ArenaOnly();
        });
        Assert.True(PlayUntil(() => Playing, 30f));
        Level level = Levels.level;
        Assert.True(level.isTutorialLevel);
        Assert.All(GM.players, p => Assert.False(p.hasCompletedTutorial));
        // Single also asserts that the tutorial level has exactly one switch.
        Switch lever = level.allSwitches.Single();

        // The bots get up to 90 seconds to end the tutorial round; afterwards at least one player
        // has flipped a switch and every player counts as having completed the tutorial.
        Assert.True(PlayUntil(() => GM.gameState != GameManager.GameState.Playing, 90f));
        Assert.Contains(GM.players, p => p.metadata.FlippedSwitches > 0);
        Assert.All(GM.players, p => Assert.True(p.hasCompletedTutorial));

        // The next round must load a different level, and that level is not a tutorial.
        Assert.True(PlayUntil(() => Playing && Levels.level != level, 30f));
        Assert.False(Levels.level.isTutorialLevel);
    }

    [Fact]
    public void WorkshopFloorCarriesTeleportalsSendAndSwitchedPressCrushesDecoy()
    {
        // Arena (level 1) left out: every round is on the workshop.
        Player bot = StartRound(bots: 1, configure: WorkshopOnly).Single();
        Level level = Levels.level;
        Assert.Equal("Workshop", level.name);

        // Set down on the ferry, the player rides it across the pool.
        MovingFloor ferry = level.allMovingFloors.Single();
        // Waits until the ferry is within 0.01 units of its waypoint 1, so it starts its run from
        // a known end before the player is put on it.
        Vector2 leftBank = ferry.waypoints[1].position;
        Assert.True(RunUntil(() => Vector2.Distance(ferry.transform.position, leftBank) < 0.01f, 8f));
        Place(human, ferry.transform.position.x, ferry.transform.position.y);
        // The offset shows whether the player rides along without sliding: once the ferry passes x
        // 1.9, the player must be parented to it, alive, and at the same offset within 0.05 units.
        Vector2 offset = human.transform.position - ferry.transform.position;
        Assert.True(RunUntil(() => ferry.transform.position.x > 1.9f, 5f));
        Assert.Same(ferry.transform, human.transform.parent);
        Assert.Equal(Actor.ActorState.Alive, human.actorState);
        Assert.True(Vector2.Distance(human.transform.position, (Vector2)ferry.transform.position + offset) < 0.05f);

        // Walking left into the left teleportal, the player comes out of the right one.
        Teleportal entry = level.allTeleportals[0];
        Teleportal exit = level.allTeleportals[1];
        // Two units right of the entry, with Move Horizontal held at -1 for 0.5 seconds from just
        // after now; the player must come within 1 unit of the exit inside 1 second, and leaving
        // the ferry has cleared its parent.
        Place(human, entry.transform.position.x + 2f, entry.transform.position.y);
        InputDevice.Axis(0, "Move Horizontal", -1f, Now + 0.05f, 0.5f);
        Assert.True(RunUntil(() => Vector2.Distance(human.transform.position, exit.transform.position) < 1f, 1f));
        Assert.Null(human.transform.parent);
        Assert.Equal(Actor.ActorState.Alive, human.actorState);

        // A still decoy of the bot waits between the press and the top wall; the player's disc
        // hits the switch, the press rises and the decoy dies under it, the kill the player's.
        MovingObstacle press = level.allMovingObstacles.Single();
        Switch lever = level.allSwitches.Single();
        GM.CreateDecoy(bot);
        Decoy decoy = GM.activeDecoys.Single();
        Object.Destroy(decoy.GetComponent<DecoyAI>());
        Run(0.5f);
        decoy.decoyInput.enabled = false;
        decoy.decoyInput.inputMove = Vector2.zero;
        // Set at the press's x and at y 9; the 0.2-second run after it shows the decoy survives at
        // that spot until the press moves.
        decoy.transform.position = new Vector3(press.transform.position.x, 9f, decoy.transform.position.z);
        Run(0.2f);
        Assert.Equal(Actor.ActorState.Alive, decoy.actorState);
        // Two units below the switch, so the upward throw from ThrowUp can hit it.
        Place(human, lever.transform.position.x, lever.transform.position.y - 2f);
        Run(0.1f);
        // Sampled inside the predicate on every step, so it holds the press's state at the step
        // the decoy died; Moving there ties the death to the rising press.
        MovingObstacle.MovementState stateAtDeath = MovingObstacle.MovementState.Stopped;
        ThrowUp();
        Assert.True(RunUntil(() =>
        {
            stateAtDeath = press.movementState;
            return decoy.actorState == Actor.ActorState.Dead;
        }, 2f));
        Assert.Equal(MovingObstacle.MovementState.Moving, stateAtDeath);
        // The kill goes to the player whose disc hit the switch, with MovingObstacle as the killer
        // type.
        Assert.Same(human, decoy.killer);
        Assert.Equal(Actor.KillerType.MovingObstacle, decoy.killerType);
    }

    [Fact]
    public void RoundAfterAControllerAlertIsFramedAsTheFirst()
    {
        Player bot = StartRound(bots: 1, configure: ArenaOnly).Single();
        Camera3D camera = Camera3D.Instance;
        // The camera's zoom ceiling in round 1, compared with round 2's at the end.
        float firstCeiling = camera.maximumZoom;

        // A gamepad plugged in shows the alert, which widens the field of view; play resumes.
        InputDevice.ConnectJoystick(1, Now + 0.05f);
        // Three seconds let the alert come up before UISubmit closes it; the field of view must
        // then reach exactly 17.5 within 1.5 seconds.
        Run(3f);
        InputDevice.Press(0, "UISubmit", Now + 0.05f);
        Assert.True(RunUntil(() => camera.gameCamera.fieldOfView == 17.5f, 1.5f));

        // The bot is shot and the round ends; the next, on the arena again, is framed as the first was.
        Place(human, -14f, -6f);
        // The bot stands 6 units straight above the human, in the path of the upward throw.
        Place(bot, -14f, 0f);
        ThrowUp();
        Assert.True(PlayUntil(() => GM.roundNumber == 2 && Playing, 30f));
        // Equal to 3 decimal places: xUnit rounds both values to that precision before comparing.
        Assert.Equal(firstCeiling, camera.maximumZoom, 3);
    }

    [Fact]
    public void ExplosionMeshClosesItsFan()
    {
        StartRound(bots: 1, configure: () =>
        {
            ArenaOnly();
            Settings.MatchSettings.homingEnabled = false;
        });
        human.StartPowerup(PowerupType.ExplosiveDisc);
        ThrowUp();
        Assert.True(RunUntil(() => GM.activeExplosives.Count > 0, 3f));
        // The mesh of the first live explosive; triangles holds three vertex indices per triangle,
        // so triangle t is entries 3t to 3t+2, and the test looks for one of the form (0, k, 1)
        // with k above 1, the closing wedge: with outline vertices 1 to 8 it is (0, 8, 1).
        int[] triangles = GM.activeExplosives[0].GetComponent<Explosion>().meshFilter.mesh.triangles;

        // A fan about the centre, vertex 0: its last wedge runs from the last outline vertex back to the first.
        Assert.Contains(Enumerable.Range(0, triangles.Length / 3), t => triangles[3 * t] == 0 && triangles[3 * t + 1] > 1 && triangles[3 * t + 2] == 1);
    }

    [Fact]
    public void ColliderPutsOutFireOnTheFerryWhereItHasMoved()
    {
        StartRound(bots: 1, configure: WorkshopOnly);
        MovingFloor ferry = Levels.level.allMovingFloors.Single();
        // Waits for the ferry to be within 0.01 units of waypoint 0, so the fire is laid where it
        // has arrived.
        Vector2 rightBank = ferry.waypoints[0].position;
        Assert.True(RunUntil(() => Vector2.Distance(ferry.transform.position, rightBank) < 0.01f, 8f));

        // Fire cells within radius 10 of the ferry's current position.
        CellManager.Instance.RegisterCellsWithinRadius(CellManager.CellType.Fire, ferry.transform.position, 10f, null, 1);
        Assert.True(CellManager.Instance.IsPositionTouchingCellType(ferry.transform.position, CellManager.CellType.Fire));
        // Only cells touching the collider where it now stands are put out; afterwards the ferry's
        // position no longer touches fire.
        CellManager.Instance.ExtinguishCellsTouchingCollider2D(ferry.collider, true);
        Assert.False(CellManager.Instance.IsPositionTouchingCellType(ferry.transform.position, CellManager.CellType.Fire));
    }

    [Fact]
    public void WaterEffectRecolouringItsChildrenPlaysWithNoLevelLoaded()
    {
        // No match is started: after 2 seconds of boot no level is loaded, which is the case this
        // test covers.
        Run(2f);
        Assert.Null(Levels.level);
        // Single asserts that the effect list has exactly one Splash entry; the flag is set on
        // that shared entry before PlayPFX reads it.
        ParticleManager.ParticleEffect splash = ParticleManager.Instance.particleEffectList.Single(e => e.type == PFXType.Splash);
        splash.recolorChildren = true;

        ParticleSystem played = ParticleManager.Instance.PlayPFX(PFXType.Splash, Vector3.zero, Color.red);
        // GetComponentsInChildren includes the root's own ParticleSystem, so the played system and
        // every child must start red.
        Assert.All(played.GetComponentsInChildren<ParticleSystem>(), p => Assert.Equal(Color.red, p.main.startColor.color));
    }
}
