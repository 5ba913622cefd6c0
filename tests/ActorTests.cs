using System.Linq;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Actor: what a thrown disc, a swing and a disarm do to a player, and who is credited; the character's
/// hat and melee discs. The players stand in the arena's left column x = -14, open floor from wall to wall.
/// </summary>
public class ActorTests : StandStillRoundTest
{
    [Fact]
    public void OpponentsThrownDiscKillsAndCreditsThrower()
    {
        Player bot = StartRound(bots: 1)[0];
        Place(human, -14f, -6f);
        Place(bot, -14f, 4f);

        ThrowUp();
        Assert.True(RunUntil(() => bot.actorState == Actor.ActorState.Dead, 2f));

        Assert.Same(human, bot.killer);
        Assert.Equal(Actor.KillerType.Disc, bot.killerType);
        Assert.Equal(1, human.killsThisRound);
        Assert.Equal(Actor.ActorState.Alive, human.actorState);
    }

    [Fact]
    public void TeammatesDiscKillsOnlyWithFriendlyFire()
    {
        Player[] bots = StartRound(bots: 2, () =>
        {
            Settings.SelectMatchType(1);
            var lobby = (UIMenuLobby)UI.GetMenu(UIMenuBase.MenuType.Lobby);
            lobby.uiPlayers[0].team = 1;
            lobby.uiPlayers[1].team = 1;
            lobby.uiPlayers[2].team = 2;
        });
        Player mate = bots[0];
        Place(bots[1], 14f, -6f);
        Place(human, -14f, -6f);
        Place(mate, -14f, 4f);

        // The disc flies through the teammate and back to the thrower's hand.
        ThrowUp();
        Assert.True(RunUntil(() => human.HasDiscs > 0, 4f));
        Assert.Equal(Actor.ActorState.Alive, mate.actorState);

        Settings.ToggleFriendlyFire(true);
        Place(human, -14f, -6f);
        ThrowUp();
        Assert.True(RunUntil(() => mate.actorState == Actor.ActorState.Dead, 2f));
        Assert.Same(human, mate.killer);
    }

    [Fact]
    public void InvulnerableOrDashingPlayerIsNotKilled()
    {
        Player bot = StartRound(bots: 1)[0];
        Place(human, -14f, -6f);
        Place(bot, -14f, 4f);

        // As a spawn-in or a shield hit leaves it.
        bot.IsInvulnerable = true;
        ThrowUp();
        Assert.True(RunUntil(() => human.HasDiscs > 0, 4f));
        Assert.Equal(Actor.ActorState.Alive, bot.actorState);

        bot.IsInvulnerable = false;
        Place(human, -14f, -6f);
        ThrowUp();
        Disc disc = human.thrownDiscs[0];
        Assert.True(RunUntil(() => Vector2.Distance(disc.transform.position, bot.transform.position) < 2.5f, 1f));
        // Straight at the disc, as PlayerInput calls it.
        Assert.True(bot.Dash());
        Assert.True(RunUntil(() => disc.transform.position.y > bot.transform.position.y + 1.5f, 1f));
        Assert.Equal(Actor.ActorState.Alive, bot.actorState);
        Assert.Equal(1, bot.metadata.Dodges);
    }

    [Fact]
    public void SwingKillsAndDisarmDropsTheDisc()
    {
        Player[] bots = StartRound(bots: 2);
        Place(human, -14f, -6f);
        Place(bots[0], -12.8f, -6f);
        Place(bots[1], 14f, -6f);

        InputDevice.Axis(0, "Move Horizontal", 1f, Now + 0.05f, 0.2f);
        InputDevice.Press(0, "Swipe", Now + 0.1f, 0.05f);
        Assert.True(RunUntil(() => bots[0].actorState == Actor.ActorState.Dead, 1f));
        Assert.Same(human, bots[0].killer);
        Assert.Equal(Actor.KillerType.Melee, bots[0].killerType);
        Assert.Equal(1, human.HasDiscs);

        // Past the swing's cooldown and the kill's slow motion, the disc is thrown away and the
        // empty-handed swing is a disarm lunge.
        Run(1f);
        Place(human, -14f, 2f);
        ThrowUp();
        Assert.Equal(0, human.HasDiscs);
        Place(bots[1], human.transform.position.x - 1.2f, human.transform.position.y);
        InputDevice.Axis(0, "Move Horizontal", -1f, Now + 0.05f, 0.2f);
        InputDevice.Press(0, "Swipe", Now + 0.1f, 0.05f);
        Assert.True(RunUntil(() => bots[1].HasDiscs == 0, 1f));
        Assert.Equal(Actor.ActorState.Alive, bots[1].actorState);
        Disc dropped = GM.activeDiscs.Single(d => d.DiscOwner == bots[1]);
        Assert.Equal(Projectile.Movement.Dropped, dropped.movement);
    }

    [Fact]
    public void CharacterWithOneMeleeDiscIsShownAndHidden()
    {
        StartRound(bots: 1);
        Character character = Object.Instantiate(GM.characters[0]);
        character.rightDisc = null;
        character.InitCharacter(Character.CharacterMode.Gameplay);

        character.Reset();
        Assert.True(character.IsVisible);
        character.FallInHazard();
        Assert.False(character.IsVisible);
        Assert.All(character.GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));
    }

    [Fact]
    public void HatSwappedThenSlicedOffLeavesTheNewHatsDebris()
    {
        StartRound(bots: 1);
        Character character = human.character;
        character.AddHat(HatType.Chef);
        character.Slice(Vector3.up);
        Run(0.5f);

        // The crown takes the chef's hat's place and is knocked off in the same frame.
        character.AddHat(HatType.Crown);
        character.Slice(Vector3.up);
        Run(0.1f);
        Assert.Contains(Object.FindObjectsOfType<HatDebris>(), d => d.name.StartsWith("HatDebrisCrown") && d.gameObject.activeInHierarchy);
    }

    [Fact]
    public void HatWithoutAPrefabIsWornAndRemoved()
    {
        StartRound(bots: 1);
        Character character = human.character;
        Assert.Null(character.CurrentHat);
        GM.GetHat(HatType.Chef).hatPrefab = null;

        character.AddHat(HatType.Chef);
        Assert.Equal(HatType.Chef, character.CurrentHat.hatType);
        Assert.Equal(Vector3.zero, character.GetHatInstancePos());
        character.RemoveCurrentHat();
        Assert.Null(character.CurrentHat);
    }
}
