using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>The bots: chasing and throwing at an opponent, fleeing an explosive, stopping when dead.</summary>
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
        StartMatch(bots: 1, humans: 1, configure: () => Settings.MatchSettings.disabledLevelIndecies = new List<int> { 2 });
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
        StartMatch(bots: 1, humans: 1, configure: () => Settings.MatchSettings.disabledLevelIndecies = new List<int> { 2 });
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

        // The attacker turns to flee: the disc is the threat it saw, and it runs off.
        Assert.True(RunUntil(() => ai.fsm.State == AI.AIState.Fleeing, 1f));
        Assert.Same(disc.gameObject, ai.threatTarget);
        float before = Distance(bot, human);
        Run(0.4f);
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
}
