using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The disc: its flight and return, the catch, and who may take a dropped disc. The players stand in
/// the arena's left column x = -14, open floor from wall to wall.
/// </summary>
public class DiscTests : StandStillRoundTest
{
    [Fact]
    public void ThrownDiscFliesReturnsAndIsCaught()
    {
        Player bot = StartRound(bots: 1)[0];
        Place(bot, 14f, -6f);
        Place(human, -14f, -6f);

        ThrowUp();
        Assert.Equal(0, human.HasDiscs);
        Disc disc = human.thrownDiscs.Single();
        Assert.Contains(disc, GM.activeDiscs);
        var seen = new List<Projectile.Movement>();
        Assert.True(RunUntil(() =>
        {
            if (seen.Count == 0 || seen[seen.Count - 1] != disc.movement)
            {
                seen.Add(disc.movement);
            }
            return human.HasDiscs == 1;
        }, 4f));

        Assert.Equal(new[] { Projectile.Movement.Thrown, Projectile.Movement.Homing }, seen);
        Assert.Empty(human.thrownDiscs);
        Assert.Empty(GM.activeDiscs);
        Assert.Equal(1, human.metadata.DiscsCaught);
    }

    /// <summary>Steps until the disc lies still, dropped.</summary>
    static bool RunUntilSettled(Disc disc)
    {
        return RunUntil(() => disc.movement == Projectile.Movement.Dropped && disc.velocity == Vector2.zero, 3f);
    }

    [Fact]
    public void OpponentsDroppedDiscIsStolenOnlyWhenAllowed()
    {
        Player bot = StartRound(bots: 1, () => Settings.MatchSettings.homingEnabled = false)[0];
        Place(bot, -14f, 8f);
        Place(human, 14f, -6f);

        // Without homing the bot's throw (down, as it spawned facing) comes to rest, dropped.
        Assert.True(bot.ThrowDisc());
        Disc disc = bot.thrownDiscs.Single();
        Assert.True(RunUntilSettled(disc));
        Place(human, disc.transform.position.x, disc.transform.position.y);
        Run(0.5f);
        Assert.Equal(1, human.HasDiscs);
        Assert.Contains(disc, GM.activeDiscs);

        Settings.ToggleStealOpponentDiscs(true);
        Run(0.2f);
        Assert.Equal(2, human.HasDiscs);
        Assert.DoesNotContain(disc, GM.activeDiscs);
        Assert.Empty(bot.thrownDiscs);
        Assert.Equal(1, human.metadata.DiscsStolen);
    }

    /// <summary>
    /// A bot at (-14, y) throws up and player 0, beside it, swings at it before the disc is back.
    /// </summary>
    Disc ThrowThenGetKilled(Player bot, float y)
    {
        Place(bot, -14f, y);
        Place(human, -12.8f, y);
        bot.RotateSnapTo(Vector2.up);
        Assert.True(bot.ThrowDisc());
        Disc disc = bot.thrownDiscs.Single();
        InputDevice.Axis(0, "Move Horizontal", -1f, Now + 0.05f, 0.2f);
        InputDevice.Press(0, "Swipe", Now + 0.1f, 0.05f);
        Assert.True(RunUntil(() => bot.actorState == Actor.ActorState.Dead, 1f));
        return disc;
    }

    [Fact]
    public void DeadOwnersDiscIsPublicOnlyWhenDeadDiscsArePublic()
    {
        // Two kills would end a match played to 2.
        Player[] bots = StartRound(bots: 3, () => Settings.MatchSettings.deadDiscsArePublic = false, scoreGoal: 3);
        Place(bots[1], 14f, 6f);
        Place(bots[2], 14f, -6f);

        Disc kept = ThrowThenGetKilled(bots[0], -6f);
        Assert.True(RunUntilSettled(kept));
        Assert.Same(bots[0], kept.DiscOwner);
        Place(human, kept.transform.position.x, kept.transform.position.y);
        Run(0.5f);
        Assert.Equal(1, human.HasDiscs);
        Assert.Contains(kept, GM.activeDiscs);

        Settings.MatchSettings.deadDiscsArePublic = true;
        Disc freed = ThrowThenGetKilled(bots[1], -2f);
        Assert.Null(freed.DiscOwner);
        Assert.True(RunUntilSettled(freed));
        Place(human, freed.transform.position.x, freed.transform.position.y);
        Run(0.5f);
        Assert.Equal(2, human.HasDiscs);
        Assert.DoesNotContain(freed, GM.activeDiscs);
    }

    [Fact]
    public void DiscIsNotCaughtBeforeItMayCollideWithOwner()
    {
        // Thrown point-blank at the top wall: it bounces straight back through the thrower.
        Disc disc = ThrowPointBlankAtTopWall();
        bool passedThrough = false;
        Assert.True(RunUntil(() =>
        {
            if (!disc.canCollideWithOwner && disc.velocity.y < 0f && Vector2.Distance(disc.transform.position, human.transform.position) < 1f)
            {
                passedThrough = true;
            }
            return disc.canCollideWithOwner;
        }, 1f));
        Assert.True(passedThrough);
        Assert.Equal(0, human.HasDiscs);
        Assert.True(RunUntil(() => human.HasDiscs == 1, 4f));
    }

    [Fact]
    public void RicochetBlastTakesTheDiscsColour()
    {
        Disc disc = ThrowPointBlankAtTopWall();
        Assert.True(RunUntil(() => disc.velocity.y < 0f, 1f));
        Color blast = GM.newVFXRico.particles[0].main.startColor.color, own = disc.projectileColor;
        Assert.Equal(new[] { own.r, own.g, own.b }, new[] { blast.r, blast.g, blast.b });
    }

    /// <summary>A round against one bot, far away; the human throws point-blank at the top wall.</summary>
    Disc ThrowPointBlankAtTopWall()
    {
        Player bot = StartRound(bots: 1)[0];
        Place(bot, 14f, -6f);
        Place(human, -14f, 9.4f);
        human.RotateSnapTo(Vector2.up);
        InputDevice.Press(0, "Throw", Now + 0.05f, 0.05f);
        Assert.True(RunUntil(() => human.thrownDiscs.Count > 0, 0.5f));
        return human.thrownDiscs.Single();
    }
}
