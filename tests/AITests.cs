using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>The bots: chasing and throwing at an opponent, fleeing an explosive, stopping when dead, a seeker's targets.</summary>
public class AITests : GameTest
{
    static Player Human => GM.players.First(p => p.playerType == PlayerType.Human);

    static Player Bot => GM.players.First(p => p.playerType == PlayerType.Bot);

    static bool Playing => GM.gameState == GameManager.GameState.Playing;

    static float Distance(Component a, Component b)
    {
        return Vector2.Distance(a.transform.position, b.transform.position);
    }

    [Fact]
    public void BotMovesTowardOpponentAndThrowsAtIt()
    {
        // On the arena: the workshop (level 2) left out.
        StartMatch(bots: 1, humans: 1, configure: ArenaOnly);
        Assert.True(PlayUntil(() => Playing, 30f));
        Player bot = Bot, human = Human;
        PlayerAI ai = bot.GetComponent<PlayerAI>();

        Assert.True(PlayUntil(() => ai.fsm.State == AI.AIState.Attacking, 20f));
        Assert.Same(human, ai.victimTarget);
        float startDistance = Distance(bot, human);

        Assert.True(PlayUntil(() => bot.thrownDiscs.Count > 0, 10f));
        Disc disc = bot.thrownDiscs[0];
        Assert.True(Distance(bot, human) < startDistance);
        Vector2 toHuman = (human.transform.position - disc.transform.position).normalized;
        Assert.True(Vector2.Dot(disc.velocity.normalized, toHuman) > 0.8f);
    }

    [Fact]
    public void BotFleesAnExplosiveDisc()
    {
        // On the arena: the workshop (level 2) left out.
        StartMatch(bots: 1, humans: 1, configure: ArenaOnly);
        Assert.True(PlayUntil(() => Playing, 30f));
        Player bot = Bot, human = Human;
        PlayerAI ai = bot.GetComponent<PlayerAI>();
        human.StartPowerup(PowerupType.ExplosiveDisc);
        Assert.True(PlayUntil(() => ai.fsm.State == AI.AIState.Attacking && human.HasDiscs > 0, 20f));

        // The human turns along its side of the arena, past the bot, and throws.
        float across = -Mathf.Sign(human.transform.position.x);
        InputDevice.Axis(0, "Move Horizontal", across, Now + 0.02f, 0.1f);
        Run(0.15f);
        InputDevice.Press(0, "Throw", Now + 0.02f);
        Assert.True(RunUntil(() => human.thrownDiscs.Count > 0, 1f));
        Disc disc = human.thrownDiscs[0];

        // The attacker turns to flee: the disc is the threat it saw, and it runs off (on foot: the
        // disc flies past it, so it is not one to block and dash from).
        Assert.True(RunUntil(() => ai.fsm.State == AI.AIState.Fleeing, 1f));
        Assert.Same(disc.gameObject, ai.threatTarget);
        float before = Distance(bot, human);
        Run(0.6f);
        Assert.True(Distance(bot, human) > before + 2f);
    }

    [Fact]
    public void BotWhoseActorDiesStopsActingUntilNextRound()
    {
        StartMatch(bots: 4);
        Assert.True(PlayUntil(() => Playing, 30f));
        Player dead = null;
        Assert.True(PlayUntil(() => (dead = GM.players.FirstOrDefault(p => p.actorState == Actor.ActorState.Dead)) != null, 40f));
        Assert.True(Playing);
        PlayerAI ai = dead.GetComponent<PlayerAI>();
        PlayerInput input = dead.GetComponent<PlayerInput>();
        int round = GM.roundNumber;

        Run(0.1f);
        Assert.Equal(AI.AIState.Dead, ai.fsm.State);
        float actionTimer = ai.actionTimer;
        int actions = dead.metadata.Throws + dead.metadata.Attacks + dead.metadata.Dashes;
        Run(1f);
        Assert.Equal(AI.AIState.Dead, ai.fsm.State);
        Assert.Equal(Vector2.zero, input.inputMove);
        Assert.Equal(actionTimer, ai.actionTimer);
        Assert.Equal(actions, dead.metadata.Throws + dead.metadata.Attacks + dead.metadata.Dashes);

        // The next round brings it back.
        Assert.True(PlayUntil(() => GM.roundNumber > round && Playing, 60f));
        Vector3 spawn = dead.transform.position;
        Run(2f);
        Assert.NotEqual(AI.AIState.Dead, ai.fsm.State);
        Assert.True(Vector2.Distance(spawn, dead.transform.position) > 1f);
    }

    [Fact]
    public void SeekerMostlyPicksAHidingSpotWithinThrowRange()
    {
        // Hide and seek on the arena: the workshop (level 2) left out.
        StartMatch(bots: 3, configure: () =>
        {
            SelectHideAndSeek();
            ArenaOnly();
        });
        Assert.True(PlayUntil(() => GM.gameState == GameManager.GameState.Playing && GM.IsInSeekingPhase, 60f));
        Player seeker = GM.players.Single(p => p.IsSeeker);
        PlayerAI ai = seeker.GetComponent<PlayerAI>();
        // The hiders keep still in disguise at the far side.
        float y = 6f;
        foreach (Player hider in GM.players.Where(p => !p.IsSeeker))
        {
            hider.transform.position = new Vector3(14f, y -= 3f, hider.transform.position.z);
            hider.IsDisguised = true;
        }
        // Of the two crates, only the left one lies within throw range of the left column.
        GameObject near = Singleton<LevelManager>.Instance.level.allInteractiveObstacles.Single(o => o.transform.position.x < 0f).gameObject;

        int nearPicks = 0;
        for (int i = 0; i < 20; i++)
        {
            seeker.transform.position = new Vector3(-14f, 4f, seeker.transform.position.z);
            ai.targetObject = null;
            Assert.True(RunUntil(() => ai.targetObject != null, 6f));
            Assert.True(GM.IsInSeekingPhase);
            if (ai.targetObject == near)
            {
                nearPicks++;
            }
        }
        // Two picks in three look within range, where only the left crate lies; the rest are at random.
        Assert.True(nearPicks >= 14, nearPicks.ToString());
    }
}
