using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Player : Actor
{
    /// <summary>
    /// Compared against Bot in SlowDownForHazards so bots skip edge assist; DropInAI sets it to Bot
    /// and DropInPlayer sets it to Human.
    /// </summary>
    public PlayerType playerType;
    /// <summary>
    /// Last frame's position, used by Update to measure distance moved for the MoveDistance stat
    /// and for putting out fire by running.
    /// </summary>
    private Vector3 positionLastFrame;
    /// <summary>
    /// Incremented on the killer in Die when the victim is someone else, and reset by Init only on
    /// a fresh spawn, so it survives respawns within the round.
    /// </summary>
    public int killsThisRound;
    /// <summary>
    /// Length of the current kill streak counted by RecordKill; it restarts when the gap since
    /// timeOfLastKill exceeds recentKillMaxTime.
    /// </summary>
    private int numRecentKills;
    private float timeOfLastKill;

    [Header("Player input")]
    public PlayerInput playerInput;

    [Header("Player colliders")]
    public Collider2D shieldCollider;
    /// <summary>
    /// Live only while IsDisarming is true, so the disarm swing can hit only during that window.
    /// </summary>
    public Collider2D disarmCollider;
    /// <summary>
    /// Turned on while dashing with DashThroughWalls and turned off by CalculateDash once the dash
    /// ends outside any obstacle.
    /// </summary>
    public Collider2D insidesCollider;
    /// <summary>
    /// Enabled by Init and turned off by DisableColliders; its trigger callbacks feed disc and
    /// powerup pickups.
    /// </summary>
    public Collider2D pickupCollider;
    /// <summary>
    /// Switched on by EnableDeathColliderAfterDelay after certain deaths and off again by Init and
    /// DisableActor; Revive moves the player to where it sits.
    /// </summary>
    public Collider2D deathCollider;
    /// <summary>
    /// Animator of the shield child, found in Start; IsShielded only drives it while it is active
    /// and enabled.
    /// </summary>
    private GameObject discMeleeGhost;
    private Animator shieldAnimator;

    [Header("Player appearance")]
    public GameObject shield;
    private GameObject retrievePFX;
    private GameObject controlledPFX;
    private Canvas bamboozledTimeUI;
    private Image bamboozledTimeUIClock;
    protected Canvas slimeTimeUI;
    protected Image slimeTimeUIClock;
    private Canvas goldenTimeUI;
    private Image goldenTimeUIClock;
    private Canvas reviveTimeUI;
    private Image reviveTimeUIClock;
    public ParticleSystem revivingPFX;
    private Animator outOfBoundsEffect;
    public OutOfBoundsArrow outOfBoundsArrow;
    /// <summary>
    /// Looping revive-charge sound started by AddReviveTime on the first step of a revive and
    /// stopped and released by FixedUpdate, Init or Revive when the charge ends.
    /// </summary>
    private FMOD.Studio.EventInstance reviveSFXInstance;
    public ParticleSystem meleeTrailRight;
    public ParticleSystem meleeTrailLeft;
    /// <summary>
    /// Right trail's start lifetime and delay as authored, read once in Start, so Attack can
    /// rescale them by timeScaler without losing the originals.
    /// </summary>
    protected float meleeTrailDefaultLifetime;
    protected float meleeTrailDefaultDelay;
    public ParticleSystem seekerPFX;
    public ParticleSystem hiderPFX;

    [Header("Player states")]
    [SerializeField]
    private bool _isHidden;
    /// <summary>
    /// Read by the IsDisarming setter to spot the true-to-false edge that restores the held-disc
    /// visuals.
    /// </summary>
    private bool _isDisarming;
    [SerializeField]
    private int _hasDiscs;
    private bool _isDisarmed;
    /// <summary>
    /// Reset to one by Init and by every Update when no attack cooldown is running; a melee swing
    /// sets it to zero and a disarm swing spends it.
    /// </summary>
    public int disarmsLeft;
    [SerializeField]
    private bool _isShielded;
    /// <summary>
    /// hasCreatedDecoy limits CreateDecoy to one decoy until Init clears the flag on a fresh spawn,
    /// on a golden-disc respawn or with resetPowerups.
    /// </summary>
    public Decoy decoy;
    public bool hasCreatedDecoy;
    /// <summary>
    /// Backing field for HasJustSwappedDiscs; Init writes it directly because the coroutine that
    /// would clear it has just been stopped.
    /// </summary>
    protected bool _hasJustSwappedDiscs;

    /// <summary>
    /// HasGoldenDisc moves between No, IsHolding, IsThrown and IsDropped; its setter keeps the
    /// effects, UI, aim colour and audio loop in step with the state.
    /// </summary>
    [Header("Golden boomerang")]
    [SerializeField]
    private HoldingGoldenDisc _hasGoldenDisc;
    /// <summary>
    /// The holder's golden disc while it is in flight, so TriggerDisc can fire its orbit even
    /// though it is not in thrownDiscs.
    /// </summary>
    public Disc thrownGoldenDisc;
    /// <summary>
    /// Seconds of golden-disc holding counted by RunGoldenDiscTimer toward goldenGoalScore; losing
    /// the disc takes 5% of the goal off it, so it can go below zero.
    /// </summary>
    public float goldenHoldTime;
    /// <summary>
    /// Kills credited while the golden disc is involved, used as the score when the victory
    /// condition is Kills.
    /// </summary>
    public int goldenDiscKills;
    public Transform goldenDiscPFX;
    public GameObject goldenPlayerPFX;
    public GameObject goldenWinPFX;
    private FMOD.Studio.EventInstance goldenDiscAudioLoop;
    public ParticleSystem timeImmunePFX;
    public ParticleSystem illuminatePFX;
    public ParticleSystem skullPFX;

    [Header("Player appearance")]
    public bool isInTheLead;
    public AlertBar alertBar;
    /// <summary>
    /// Set on a fresh tutorial spawn; in convention mode Update hands the player to the AI after 20
    /// seconds without input in the tutorial.
    /// </summary>
    public bool dropInAIOnTimeOut;

    [Header("Player combat")]
    public float outOfBoundsTimer;
    public bool isOutOfBounds;
    public GameObject discPrefab;
    public Grenade grenadePrefab;
    /// <summary>
    /// Holds only the most recently started disc respawn coroutine, so Init, Die and Teleport can
    /// stop that one before it hands out a disc.
    /// </summary>
    private IEnumerator respawnDiscRoutine;

    /// <summary>
    /// activePowerup is a bit mask of PowerupType flags combined with |= and removed with &amp;= ~,
    /// tested through EnumExt.HasPowerup.
    /// </summary>
    [Header("Powerups")]
    [BitMask(typeof(PowerupType))]
    public PowerupType activePowerup;
    /// <summary>
    /// powerupTimeLimit, powerupTimer and isPowerupTimerOn run only the reverse-inputs timer and
    /// its clock UI.
    /// </summary>
    private float powerupTimeLimit;
    private float powerupTimer;
    private bool isPowerupTimerOn;
    /// <summary>
    /// Hits the shield can still take; StartShield sets it to one, so the first hit pops the
    /// shield.
    /// </summary>
    public int shieldHitsLeft;
    /// <summary>
    /// Discs reserved by RespawnDiscRoutine but not yet in hand; every room check adds it to
    /// HasDiscs so the total never passes two.
    /// </summary>
    public int pendingDiscs;
    /// <summary>
    /// miniDiscsCollected counts mini discs picked up toward miniDiscsRequired; reaching the last
    /// one turns the set into one full disc.
    /// </summary>
    public int miniDiscsCollected;
    public int miniDiscsRequired;
    /// <summary>
    /// Grows while the player holds aim without aiming and has discs out; above zero it slows the
    /// player, plays retrieve effects and blocks throwing.
    /// </summary>
    public float retrieveCharge;
    public Disguise[] disguises;
    /// <summary>
    /// Disguise props and their animator; IsDisguised and TurnOnDisguise keep exactly one prop
    /// active while disguised.
    /// </summary>
    public Animator disguiseAnimator;
    public Transform disguiseObstacle;
    /// <summary>
    /// Seconds spent standing still with the Disguise powerup; the disguise starts when it reaches
    /// disguiseStartDuration.
    /// </summary>
    public float disguiseTimer;
    /// <summary>
    /// _isDisguised is written only through IsDisguised, whose setter returns early when the value
    /// does not change.
    /// </summary>
    [SerializeField]
    private bool _isDisguised;
    private bool _isInTheShadows;
    /// <summary>
    /// Grace period after TimeImmune starts, during which Update does not check whether the slow
    /// motion has ended.
    /// </summary>
    private float timeImmuneTimer;
    private const float timeImmuneDuration = 1.5f;
    /// <summary>
    /// Fire-out progress: Update adds distance run over dashDistance times 0.24, and at one the
    /// fire is put out, so roughly 4.2 dash lengths of running put it out.
    /// </summary>
    private float extinguishAmount;
    public ParticleSystem moveFasterPFX;
    /// <summary>
    /// Time of the last skull particle; Die also stamps it, which delays the first skull by
    /// skullPFXDelay after death.
    /// </summary>
    private float timeOfLastSkullPFX;
    /// <summary>
    /// Set by Teleport so Update can leave the teleport jump out of the running distance that puts
    /// out fire.
    /// </summary>
    public float lastTeleportTimestamp;
    /// <summary>
    /// Only spent when the hide-and-seek setting limitSeekAttempts is on; each throw or melee costs
    /// one and at zero both are refused.
    /// </summary>
    public int seekAttemptsRemaining;
    /// <summary>
    /// Time spent in the current disguise prop; reset by BreakDisguise and SwitchDisguise.
    /// </summary>
    public float timeInCurrentDisguise;

    public override bool IsDashing
    {
        get { return base.IsDashing; }
        set { base.IsDashing = value; }
    }

    public override bool IsAiming
    {
        get { return base.IsAiming; }
        set { base.IsAiming = value; }
    }

    /// <summary>
    /// Setting false when already false returns before touching the animator, so the per-frame
    /// false from Update costs nothing, while true is reapplied every frame the player wades.
    /// </summary>
    public bool IsHidden
    {
        get { return _isHidden; }
        set
        {
            if (!_isHidden && !value)
            {
                return;
            }
            _isHidden = value;
            if (character.anim.isActiveAndEnabled)
            {
                character.anim.SetBool("IsHiddenByPlants", value);
            }
            character.SquashTallHat(value);
            if (value)
            {
                shield.transform.localScale = new Vector3(3f, 3f, 1f);
                return;
            }
            shield.transform.localScale = Vector3.one * 3f;
        }
    }

    /// <summary>
    /// On the frame an attack ends, the hand discs and mini-disc display are refreshed from the
    /// current disc count, because the swing animation showed them differently.
    /// </summary>
    public override bool IsAttacking
    {
        get { return base.IsAttacking; }
        set
        {
            if (base.IsAttacking && !value)
            {
                character.SetMeleeDiscs(_hasDiscs);
                CheckNumMiniDiscs();
            }
            base.IsAttacking = value;
        }
    }

    /// <summary>
    /// The disarm collider follows the value on every set, but the trigger and face play on each
    /// true set and the hand-disc refresh only on the true-to-false edge.
    /// </summary>
    public bool IsDisarming
    {
        get { return _isDisarming; }
        set
        {
            disarmCollider.enabled = value;
            if (value)
            {
                character.anim.SetTrigger("AttackDisarm");
                character.SetFacialExpression(FacialExpression.aggressive, 0.7f);
            }
            else if (_isDisarming != value)
            {
                character.SetMeleeDiscs(_hasDiscs);
                CheckNumMiniDiscs();
            }
            _isDisarming = value;
        }
    }

    /// <summary>
    /// No clamp here: callers keep the value between zero and two; equal values return early so the
    /// animator and hand discs are not reset.
    /// </summary>
    public int HasDiscs
    {
        get { return _hasDiscs; }
        set
        {
            if (_hasDiscs == value)
            {
                return;
            }
            character.anim.SetInteger("HasDiscs", value);
            character.SetMeleeDiscs(value);
            _hasDiscs = value;
        }
    }

    /// <summary>
    /// Only a real change shows or hides the teleport hint; Update clears the flag whenever the
    /// player holds a disc.
    /// </summary>
    public bool IsDisarmed
    {
        get { return _isDisarmed; }
        set
        {
            if (_isDisarmed == value)
            {
                return;
            }
            _isDisarmed = value;
            if (_isDisarmed)
            {
                playerInput.ConsiderShowingTeleportHint();
                return;
            }
            playerInput.ConsiderHidingTeleportHint();
        }
    }

    /// <summary>
    /// Has no equality check, so every set reapplies the shield object, collider and animator; the
    /// animator is skipped when inactive because setting a parameter on a disabled Animator is not
    /// useful.
    /// </summary>
    public bool IsShielded
    {
        get { return _isShielded; }
        set
        {
            if (shieldAnimator.isActiveAndEnabled)
            {
                shieldAnimator.SetBool("IsOn", value);
            }
            shield.SetActive(value);
            shieldCollider.enabled = value;
            _isShielded = value;
        }
    }

    public override bool IsSlimed
    {
        get { return base.IsSlimed; }
        set
        {
            // The base setter runs first and updates _isSlimed, which is then read; being slimed
            // also ends any disguise.
            base.IsSlimed = value;
            if (_isSlimed)
            {
                slimeTimeUI.enabled = true;
                slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
                BreakDisguise();
                return;
            }
            slimeTimeUI.enabled = false;
            slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
        }
    }

    public override bool IsFrozen
    {
        get { return base.IsFrozen; }
        set
        {
            base.IsFrozen = value;
            if (_isFrozen == value)
            {
                return;
            }
            // Freezing hides the slime clock and shows the chip-out hint; leaving the frozen state
            // clears the clock only when the player is no longer slimed, since the slime clock is
            // shared with the slimed state.
            if (value)
            {
                slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
                slimeTimeUIClock.fillAmount = 0f;
                playerInput.ConsiderShowingChipOutHint();
                return;
            }
            if (!IsSlimed)
            {
                slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
                slimeTimeUIClock.fillAmount = 0f;
            }
            playerInput.ConsiderHidingChipOutHint();
        }
    }

    /// <summary>
    /// Setting true starts a half-second coroutine that sets it back to false; a second true while
    /// already true is ignored, so timers never stack.
    /// </summary>
    public bool HasJustSwappedDiscs
    {
        get { return _hasJustSwappedDiscs; }
        set
        {
            if (_hasJustSwappedDiscs == value)
            {
                return;
            }
            if (value)
            {
                StartCoroutine(JustSwappedDiscsTimer(0.5f));
            }
            _hasJustSwappedDiscs = value;
        }
    }

    /// <summary>
    /// Leaving for No or IsDropped costs 5% of the goal score; for example a goal of 60 takes 3
    /// seconds off goldenHoldTime, and the holding effects, aim colour and audio loop turn off
    /// whenever the state is not IsHolding.
    /// </summary>
    public HoldingGoldenDisc HasGoldenDisc
    {
        get { return _hasGoldenDisc; }
        set
        {
            if (_hasGoldenDisc == value)
            {
                return;
            }
            // A change from IsThrown to IsHolding is the holder catching their own throw, so the
            // collect sound plays only on a fresh pickup.
            if (value == HoldingGoldenDisc.IsHolding && _hasGoldenDisc != HoldingGoldenDisc.IsThrown)
            {
                Singleton<AudioManager>.Instance.PlayOneShotAndSetParameterAt("event:/powerups/collect_golden_boomerang", "playerID", playerID, transform.position);
            }
            _hasGoldenDisc = value;
            ToggleGoldenDiscPFX();
            goldenDiscPFX.gameObject.SetActive(_hasGoldenDisc == HoldingGoldenDisc.IsHolding);
            goldenPlayerPFX.SetActive(_hasGoldenDisc == HoldingGoldenDisc.IsHolding || _hasGoldenDisc == HoldingGoldenDisc.IsThrown);
            if (_hasGoldenDisc == HoldingGoldenDisc.IsHolding)
            {
                goldenTimeUI.enabled = true;
                goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
                // The aim line takes the golden colour with zero alpha, matching what Aim applies
                // when aiming starts with the golden disc.
                aimAssistantRenderer.material.color = ColorExt.SetAlpha(Singleton<GameManager>.Instance.goldenDiscColor, 0f);
                goldenDiscAudioLoop = Singleton<AudioManager>.Instance.PlayLooping("event:/powerups/charge_golden_boomerang", transform);
            }
            else if (_hasGoldenDisc == HoldingGoldenDisc.No || _hasGoldenDisc == HoldingGoldenDisc.IsDropped)
            {
                goldenHoldTime -= Singleton<GameManager>.Instance.goldenGoalScore * 0.05f;
                goldenTimeUI.enabled = false;
                goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
            }
            if (_hasGoldenDisc != HoldingGoldenDisc.IsHolding && goldenDiscAudioLoop.isValid())
            {
                Singleton<AudioManager>.Instance.StopLooping(goldenDiscAudioLoop, true);
            }
        }
    }

    /// <summary>
    /// Entering picks a prop, hides the character and the shield or frozen block, and triggers the
    /// animator; leaving resets disguiseTimer and shows them again.
    /// </summary>
    public bool IsDisguised
    {
        get { return _isDisguised; }
        set
        {
            if (_isDisguised == value)
            {
                return;
            }
            _isDisguised = value;
            if (_isDisguised)
            {
                // Random.Range with ints excludes the upper bound, so the fallback index is 1 to
                // Length-1 and index 0 is never chosen at random.
                int disguiseIndex = Random.Range(1, disguises.Length);
                Level level = Singleton<LevelManager>.Instance.level;
                if (level != null)
                {
                    // The level's nearest disguise type within 15 units wins; with none nearby a
                    // random type from the level's list is used, and with an empty list the random
                    // index stands.
                    DisguiseType nearestType = level.GetNearestDisguise(transform.position, 15f);
                    if (nearestType == DisguiseType.None && level.availableDisguiseTypes.Length != 0)
                    {
                        nearestType = level.availableDisguiseTypes[Random.Range(0, level.availableDisguiseTypes.Length)];
                    }
                    if (nearestType != DisguiseType.None)
                    {
                        // The loop does not break, so when several props share the type the last
                        // matching index is used.
                        for (int i = 0; i < disguises.Length; i++)
                        {
                            if (disguises[i].type == nearestType)
                            {
                                disguiseIndex = i;
                            }
                        }
                    }
                }
                TurnOnDisguise(disguiseIndex);
                character.IsVisible = false;
                if (IsShielded)
                {
                    shield.SetActive(false);
                }
                else if (IsFrozen)
                {
                    frozenBlockAnimator.SetBool("IsOn", false);
                }
            }
            else
            {
                disguiseTimer = 0f;
                character.IsVisible = true;
                if (IsShielded)
                {
                    shield.SetActive(true);
                }
                else if (IsFrozen)
                {
                    frozenBlockAnimator.SetBool("IsOn", true);
                }
            }
            // Off is reset before On so a stale Off trigger from an earlier exit cannot play right
            // after the On.
            if (disguiseAnimator.isActiveAndEnabled)
            {
                if (_isDisguised)
                {
                    disguiseAnimator.ResetTrigger("Off");
                    disguiseAnimator.SetTrigger("On");
                    return;
                }
                disguiseAnimator.SetTrigger("Off");
            }
        }
    }

    /// <summary>
    /// Activates only the prop at disguiseIndex and deactivates the rest; rocks, bamboo and pottery
    /// get a random scale so repeated disguises differ, and rocks are moved down by the obstacle's
    /// y scale.
    /// </summary>
    private void TurnOnDisguise(int disguiseIndex)
    {
        for (int i = 0; i < disguises.Length; i++)
        {
            if (i == disguiseIndex)
            {
                disguises[i].gameObject.SetActive(true);
                if (disguises[i].type == DisguiseType.Rock || disguises[i].type == DisguiseType.RockJungle)
                {
                    disguises[i].gameObject.transform.localScale = new Vector3(Random.Range(0.4f, 0.5f), Random.Range(0.75f, 1f), Random.Range(0.4f, 0.5f));
                    disguises[i].gameObject.transform.localPosition = new Vector3(0f, 0f, -disguiseObstacle.localScale.y);
                }
                else if (disguises[i].type == DisguiseType.Bamboo)
                {
                    float width = Random.Range(0.8f, 1.25f);
                    // Bamboo uses one random width for x and z and a separate random height, so
                    // the stalk stays round in plan.
                    disguises[i].gameObject.transform.localScale = new Vector3(width, Random.Range(0.8f, 1.25f), width);
                }
                else if (disguises[i].type == DisguiseType.Pottery)
                {
                    float scale = Random.Range(0.95f, 1.2f);
                    disguises[i].gameObject.transform.localScale = new Vector3(scale, scale, scale);
                }
            }
            else
            {
                disguises[i].gameObject.SetActive(false);
            }
        }
    }

    public bool IsInTheShadows
    {
        get { return _isInTheShadows; }
        set
        {
            // Burning, frozen, dashing or aiming players cannot hide in shadows, so the value is
            // forced to false before it is stored.
            if (isOnFire || IsFrozen || IsDashing || IsAiming)
            {
                value = false;
            }
            if (IsShielded)
            {
                shield.SetActive(!value);
            }
            _isInTheShadows = value;
            // Visibility is only touched while alive, so dying or falling players keep whatever
            // visibility their own handling set.
            if (actorState == Actor.ActorState.Alive)
            {
                character.IsVisible = !value;
            }
        }
    }

    public bool IsSeeker
    {
        get { return Singleton<GameManager>.Instance.IsPlayerSeeker(this); }
    }

    /// <summary>
    /// Always false outside hide-and-seek, whatever IsSeeker returns, so hider rules never apply in
    /// other modes.
    /// </summary>
    public bool IsHider
    {
        get
        {
            if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
            {
                return false;
            }
            return !IsSeeker;
        }
    }

    /// <summary>
    /// Stops this player's melee swing from hitting their own shield and their disarm swing from
    /// hitting their own damage collider.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        Physics2D.IgnoreCollision(meleeCollider, shieldCollider);
        Physics2D.IgnoreCollision(disarmCollider, damageCollider);
    }

    /// <summary>
    /// Creates the character model under appearance and links it back; this must happen before
    /// Start, which parents the retrieve effect to the character's left hand.
    /// </summary>
    public void SetupCharacter(Character setCharacter)
    {
        character = Instantiate(Singleton<GameManager>.Instance.GetCharacterPrefab(setCharacter.characterType), appearance);
        character.actor = this;
        character.equippedHat = setCharacter.equippedHat;
        character.InitCharacter(Character.CharacterMode.Gameplay);
    }

    public void WipeMetadata()
    {
        metadata = new PlayerMetadata();
    }

    /// <summary>
    /// The children are looked up before base.Start, and the trail defaults are read after it.
    /// </summary>
    protected override void Start()
    {
        playerInput = GetComponent<PlayerInput>();
        shieldAnimator = transform.Find("Appearance/Shield").GetComponent<Animator>();
        retrievePFX = transform.Find("Appearance/RetrievePFX").gameObject;
        controlledPFX = retrievePFX.transform.Find("Glow").gameObject;
        retrievePFX.transform.SetParent(character.leftHandJoint);
        retrievePFX.transform.localPosition = Vector3.zero;
        bamboozledTimeUI = transform.Find("UITimer").GetComponent<Canvas>();
        bamboozledTimeUIClock = transform.Find("UITimer/Time").GetComponent<Image>();
        slimeTimeUI = transform.Find("UISlimed").GetComponent<Canvas>();
        slimeTimeUIClock = transform.Find("UISlimed/Time").GetComponent<Image>();
        goldenTimeUI = transform.Find("UIGoldenTimer").GetComponent<Canvas>();
        goldenTimeUIClock = transform.Find("UIGoldenTimer/Time").GetComponent<Image>();
        reviveTimeUI = transform.Find("DeathCollider/UIRevive").GetComponent<Canvas>();
        reviveTimeUIClock = transform.Find("DeathCollider/UIRevive/Time").GetComponent<Image>();
        base.Start();
        meleeTrailDefaultLifetime = meleeTrailRight.main.startLifetime.constant;
        meleeTrailDefaultDelay = meleeTrailRight.main.startDelay.constant;
    }

    /// <summary>
    /// Resets a life: startDiscs is the disc count given, resetPowerups clears all powerups,
    /// respawn marks a mid-round respawn that also spawns in with brief invulnerability, and
    /// spawnNewDisc lets a respawn top discs up after 1.75 seconds.
    /// </summary>
    public void Init(int startDiscs = 0, bool resetPowerups = false, bool respawn = false, bool spawnNewDisc = true)
    {
        base.Init();
        insidesCollider.enabled = false;
        deathCollider.enabled = false;
        pickupCollider.enabled = true;
        damageCollider.enabled = true;
        gameObject.layer = LayerMask.NameToLayer("Player");
        powerupTimer = 0f;
        isPowerupTimerOn = false;
        goldenDiscPFX.gameObject.SetActive(false);
        goldenPlayerPFX.SetActive(false);
        goldenWinPFX.SetActive(false);
        canWalk = false;
        canRotate = false;
        isSpawningIn = true;
        attacksLeft = HasDiscs;
        disarmsLeft = 1;
        IsDisarmed = false;
        IsDisarming = false;
        pendingDiscs = 0;
        playerInput.inputThrowIsBlocked = false;
        retrieveCharge = 0f;
        timeScaler = 1f;
        timeImmuneTimer = 0f;
        timeImmunePFX.Stop();
        StopTemporaryPowerups();
        StopAiming();
        if (respawnDiscRoutine != null)
        {
            StopCoroutine(respawnDiscRoutine);
        }
        // Stops every coroutine on this player, including spawn-in, invulnerability, delayed death
        // colliders and disc respawns, before any new ones are started below.
        StopAllCoroutines();
        // The stopped swap timer can no longer clear its flag.
        _hasJustSwappedDiscs = false;
        if (Singleton<LevelManager>.Instance.level.isTutorialLevel && !respawn)
        {
            hasCompletedTutorial = false;
            dropInAIOnTimeOut = true;
        }
        HasDiscs = startDiscs;
        // Hides the hand discs that the HasDiscs setter just showed; the end of
        // TemporaryInvulnerability and the end of a melee or disarm swing show them again.
        character.SetMeleeDiscs(0);
        thrownDiscs.Clear();
        thrownGoldenDisc = null;
        HasGoldenDisc = HoldingGoldenDisc.No;
        SetAppearanceColors(character.Color);
        bamboozledTimeUI.GetComponent<Animator>().SetTrigger("Init");
        slimeTimeUI.GetComponent<Animator>().SetTrigger("Init");
        goldenTimeUI.GetComponent<Animator>().SetTrigger("Init");
        // The revive UI is only reinitialised on a fresh spawn, so a revive does not replay its
        // intro state.
        if (!respawn)
        {
            reviveTimeUI.GetComponent<Animator>().SetTrigger("Init");
        }
        // A revive charge still building when Init runs is cancelled along with its UI, particles
        // and looping sound.
        if (reviveTimer > 0f)
        {
            reviveTimer = 0f;
            reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
            revivingPFX.Stop();
            if (reviveSFXInstance.isValid())
            {
                reviveSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                reviveSFXInstance.release();
            }
        }
        if (skullPFX != null)
        {
            skullPFX.Clear();
        }
        character.anim.SetBool("IsRetrieving", false);
        retrievePFX.SetActive(false);
        controlledPFX.SetActive(false);
        disguiseAnimator.SetTrigger("Init");
        if (resetPowerups)
        {
            activePowerup = PowerupType.None;
            StopShield();
            powerupHistory.Clear();
            hasCreatedDecoy = false;
        }
        miniDiscsCollected = 0;
        miniDiscsRequired = 0;
        // Blame for any later death goes back to the player themself with no timer, so a fresh
        // life starts with no killer.
        SetKiller(this, Actor.KillerType.Suicide, 0f);
        // The character stays hidden until SpawnIn makes it visible.
        character.IsVisible = false;
        IsShielded = false;
        character.SetFacialExpression(character.spawnFace, 1.2f);
        if (!respawn)
        {
            goldenHoldTime = 0f;
            goldenDiscKills = 0;
            killsThisRound = 0;
            hasCreatedDecoy = false;
        }
        else
        {
            // For example a respawn holding one disc with ExtraDisc asks for two, but
            // RespawnDiscRoutine adds only one because the total is capped at two.
            if (spawnNewDisc && HasDiscs + pendingDiscs < 2)
            {
                RespawnDisc(1.75f, EnumExt.HasPowerup(activePowerup, PowerupType.ExtraDisc) ? 2 : 1);
            }
            if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
            {
                hasCreatedDecoy = false;
            }
            character.anim.ResetTrigger("Appear");
            character.anim.SetTrigger("Appear");
            IsInvulnerable = true;
            StartCoroutine(SpawnIn(true));
        }
        // Edge protection 0, 1 and 2 map to no, half and full edge assist; any other value leaves
        // edgeAssist as it was.
        switch (Singleton<SettingsManager>.Instance.MatchSettings.edgeProtection)
        {
            case 0:
                edgeAssist = 0f;
                break;
            case 1:
                edgeAssist = 0.5f;
                break;
            case 2:
                edgeAssist = 1f;
                break;
        }
    }

    /// <summary>
    /// Removes the part of a move that heads into a hazard: dashing, stunned and bot players are
    /// left alone, and with partial assist the check point is half a physics step ahead along the
    /// move.
    /// </summary>
    protected override Vector2 SlowDownForHazards(Vector2 moveAmount)
    {
        if (IsDashing || IsStunned || playerType == PlayerType.Bot)
        {
            return moveAmount;
        }
        Vector2 checkPosition = transform.position;
        if (edgeAssist < 0.95f)
        {
            checkPosition += moveAmount * Time.fixedDeltaTime * 0.5f;
        }
        int hazardCount;
        // The first radius is 1.5 physics radii, the second 0.4; hazardCount counts the hazard
        // points found.
        Vector2 hazardNormal = GetHazardNormal(checkPosition, physicsColliderRadius * 1.5f, physicsColliderRadius * 0.4f, out hazardCount);
        // No hazard nearby, or a move that points away from it (non-negative dot product), passes
        // through unchanged.
        if (hazardNormal == Vector2.zero || Vector2.Dot(hazardNormal, moveAmount) >= 0f)
        {
            return moveAmount;
        }
        Vector2 adjustedMove = moveAmount;
        // With full assist, a player already standing on a hazard is also pushed out along the
        // normal by half a step of move speed.
        if (edgeAssist >= 0.95f && Singleton<LevelManager>.Instance.IsPointOnHazard(checkPosition))
        {
            adjustedMove += hazardNormal * GetMoveSpeed() * Time.fixedDeltaTime * 0.5f;
        }
        float assistAmount = edgeAssist;
        // Partial assist scales with the number of hazard points found, clamped to 1..5; for
        // example edgeAssist 0.5 with 2 points gives 0.5 × 0.4 = 0.2.
        if (edgeAssist <= 0.95f)
        {
            float hazardFactor = Mathf.Clamp(hazardCount, 1, 5) / 5f;
            assistAmount = edgeAssist * hazardFactor;
        }
        // Continuing that example, a move of (0,-10) against a normal of (0,1) has a dot product
        // of -10, so the result is (0,-10) + 10 × 0.2 × (0,1) = (0,-8).
        return adjustedMove - Vector2.Dot(hazardNormal, moveAmount) * hazardNormal * assistAmount;
    }

    /// <summary>
    /// Starts the round spawn-in without temporary invulnerability; test mode skips it entirely,
    /// and each call counts one more round since the player last gave input.
    /// </summary>
    public void GetReady()
    {
        if (Singleton<GameManager>.Instance.testMode)
        {
            return;
        }
        character.anim.ResetTrigger("Appear");
        character.anim.SetTrigger("Appear");
        StartCoroutine(SpawnIn(false));
        playerInput.roundsSinceLastInputReceived++;
    }

    /// <summary>
    /// Spawn timeline: appear facing down with the shadow hidden for 0.2s, slam at
    /// groundSlamDelayOnSpawn, allow walking half a second later, and drop invulnerability after
    /// one more half second unless TemporaryInvulnerability owns it.
    /// </summary>
    private IEnumerator SpawnIn(bool temporaryInvulnerability = false)
    {
        character.IsVisible = true;
        RotateSnapTo(new Vector2(0f, -1f));
        shadow.SetActive(false);
        IsInvulnerable = true;
        character.anim.SetFloat("MoveSpeed", 0f);
        character.SetFacialExpression(character.spawnFace, 1f);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SpawnBurst, transform.position, null);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/spawnin_whoosh", transform.position);
        yield return new WaitForSeconds(0.2f);
        shadow.SetActive(true);
        // The 0.2 seconds already waited are subtracted, so the slam lands groundSlamDelayOnSpawn
        // after the spawn starts.
        yield return new WaitForSeconds(character.groundSlamDelayOnSpawn - 0.2f);
        // A Shield powerup kept across lives only turns the visual shield back on; without it a
        // losing player may receive a free autobalance shield.
        if (EnumExt.HasPowerup(activePowerup, PowerupType.Shield))
        {
            IsShielded = true;
        }
        else if (IsPlayerEligibleForAutobalanceShield())
        {
            StartShield(false);
        }
        // In hide-and-seek seekers lose every powerup while hiders lose the seeker effect and
        // receive Disguise.
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsSeeker)
            {
                ClearPowerups();
            }
            else
            {
                seekerPFX.gameObject.SetActive(false);
                StartPowerup(PowerupType.Disguise);
            }
        }
        // In debug mode on non-PC platforms, when the match does not already allow every powerup,
        // the player starts with all of the level's possible powerups.
        if (Singleton<SettingsManager>.Instance.debugMode && Singleton<SettingsManager>.Instance.currentPlatform != SettingsManager.Platform.PC && Singleton<SettingsManager>.Instance.MatchSettings.availablePowerups != Powerup.AllPowerups())
        {
            foreach (PowerupType powerup in Singleton<LevelManager>.Instance.possiblePowerups)
            {
                StartPowerup(powerup);
            }
        }
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.GroundSlam, transform.position, character.Color, transform);
        playerInput.StartVibration(0.5f, 0.2f);
        Singleton<Camera3D>.Instance.Shake(1.2f, 0.2f);
        if (temporaryInvulnerability)
        {
            StartCoroutine(TemporaryInvulnerability(timeImmuneDuration));
        }
        yield return new WaitForSeconds(0.5f);
        // If the round is not yet playing, walking stays off here and Go turns it on later;
        // rotation is allowed either way.
        if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
        {
            isSpawningIn = false;
            canWalk = true;
            character.anim.ResetTrigger("StopAppear");
            character.anim.SetTrigger("StopAppear");
        }
        canRotate = true;
        yield return new WaitForSeconds(0.5f);
        // With temporary invulnerability the TemporaryInvulnerability coroutine clears the flag
        // itself, so this only ends the spawn's own invulnerability.
        if (!temporaryInvulnerability)
        {
            IsInvulnerable = false;
        }
    }

    /// <summary>
    /// DOComplete finishes any running tween first, so a pending hide cannot deactivate the effect
    /// after it has been shown; From makes the scale tween run from 0 up to 1.
    /// </summary>
    public void ShowSeekerPFX()
    {
        seekerPFX.transform.DOComplete(false);
        seekerPFX.gameObject.SetActive(true);
        seekerPFX.transform.localScale = Vector3.one;
        seekerPFX.transform.DOScale(0f, 0.3f).From().SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Shrinks to zero over 0.3 seconds and only then deactivates, and does nothing when the effect
    /// is already inactive.
    /// </summary>
    public void HideSeekerPFX()
    {
        if (seekerPFX.gameObject.activeSelf)
        {
            seekerPFX.transform.DOComplete(false);
            seekerPFX.transform.DOScale(0f, 0.3f).SetEase(Ease.OutSine).OnComplete(() =>
            {
                seekerPFX.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// A free shield goes only to players without a Shield powerup, outside hide-and-seek, with
    /// autobalance on, whom GameManager counts as losing, and with room in powerupHistory.
    /// </summary>
    public bool IsPlayerEligibleForAutobalanceShield()
    {
        if (EnumExt.HasPowerup(activePowerup, PowerupType.Shield))
        {
            return false;
        }
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            return false;
        }
        return Singleton<SettingsManager>.Instance.MatchSettings.autoBalance && Singleton<GameManager>.Instance.IsALosingPlayer(this, 4) && powerupHistory.Count < maxActivePowerups;
    }

    /// <summary>
    /// Releases the player at round start and schedules the opening discs after combatDelayAtStart,
    /// or at once in trailer mode: one for hide-and-seek seekers, none for hiders, and one or two
    /// with ExtraDisc in other modes.
    /// </summary>
    public void Go()
    {
        isSpawningIn = false;
        canWalk = true;
        canRotate = true;
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsSeeker)
            {
                character.SetFacialExpression(FacialExpression.content, 0.7f);
            }
            else
            {
                character.SetFacialExpression(FacialExpression.worried, 0.7f);
            }
        }
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsSeeker)
            {
                RespawnDisc(Singleton<SettingsManager>.Instance.trailerMode ? 0f : combatDelayAtStart, 1);
                // Only seekers have their physics collider enabled here.
                physicsCollider.enabled = true;
            }
        }
        else
        {
            RespawnDisc(Singleton<SettingsManager>.Instance.trailerMode ? 0f : combatDelayAtStart, EnumExt.HasPowerup(activePowerup, PowerupType.ExtraDisc) ? 2 : 1);
        }
        if (Singleton<GameManager>.Instance.testMode)
        {
            return;
        }
        InitLeaderIcon();
        // A tutorial player who has not dashed yet gets the dash hint and no decoy hint.
        if (Singleton<LevelManager>.Instance.level.isTutorialLevel && !hasCompletedTutorial && metadata.Dashes == 0)
        {
            StartCoroutine(playerInput.ShowDashHint(3f, true));
            return;
        }
        if (EnumExt.HasPowerup(activePowerup, PowerupType.Decoy))
        {
            playerInput.ConsiderShowingDecoyHint();
        }
    }

    /// <summary>
    /// Input is copied before base.FixedUpdate so movement this step uses it.
    /// </summary>
    protected override void FixedUpdate()
    {
        inputMove = playerInput.inputMove;
        base.FixedUpdate();
        // gettingRevivedThisFrame is set by AddReviveTime when a teammate stands on this dead
        // player's death collider; once the charge reaches reviveDuration the player revives.
        if (gettingRevivedThisFrame)
        {
            gettingRevivedThisFrame = false;
            if (reviveTimer >= Actor.reviveDuration)
            {
                Revive();
                reviveTimer = 0f;
            }
        }
        else if (reviveTimer > 0f)
        {
            if (revivingPFX.isPlaying)
            {
                revivingPFX.Stop();
            }
            // Without help the charge drains four times faster than it fills; one second of help
            // drains away in a quarter second.
            reviveTimer -= Time.fixedDeltaTime * 4f;
            if (reviveTimer <= 0f)
            {
                reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
                revivingPFX.Stop();
                if (reviveSFXInstance.isValid())
                {
                    reviveSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    reviveSFXInstance.release();
                }
            }
        }
        else
        {
            reviveTimer = 0f;
        }
        // Once aiming is past half its start time, the last ten input directions are kept;
        // ThrowDisc compares the oldest with the current one to set spin.
        if (aimTimer > aimStartTime * 0.5f)
        {
            if (rotationQueue.Count >= 10)
            {
                rotationQueue.Dequeue();
            }
            rotationQueue.Enqueue(lastInputMove.normalized);
        }
    }

    protected override void Update()
    {
        base.Update();
        GameManager gameManager = Singleton<GameManager>.Instance;
        // In convention mode a tutorial player idle for more than 20 seconds during play or
        // transitions is replaced by the AI.
        if (dropInAIOnTimeOut && Singleton<SettingsManager>.Instance.GameOptions.conventionMode)
        {
            if (gameManager.gameState == GameManager.GameState.Playing || gameManager.gameState == GameManager.GameState.TransitionOut || gameManager.gameState == GameManager.GameState.TransitionIn)
            {
                playerInput.timeSinceLastInputReceived += Time.deltaTime;
                if (Singleton<LevelManager>.Instance.level.isTutorialLevel && !hasCompletedTutorial && playerInput.timeSinceLastInputReceived > 20f)
                {
                    Debug.Log("Spent too long in tutorial");
                    DropInAI();
                }
            }
        }
        if (EnumExt.HasPowerup(activePowerup, PowerupType.TimeImmune) && gameManager.gameState == GameManager.GameState.Playing)
        {
            // With TimeImmune the player runs at real speed during slow motion; for example
            // timeScale 0.25 gives timeScaler 4.
            timeScaler = Time.timeScale > 0f ? 1f / Time.timeScale : 1f;
            if (timeImmuneTimer > 0f)
            {
                timeImmuneTimer -= Time.deltaTime;
            }
            else if (Singleton<TimeKeeper>.Instance.targetScale - Time.timeScale < 0.4f)
            {
                timeImmuneTimer = 0f;
                activePowerup &= ~PowerupType.TimeImmune;
                timeScaler = 1f;
                timeImmunePFX.Stop();
            }
        }
        else
        {
            timeScaler = 1f;
        }
        moveFasterPFX.gameObject.SetActive(actorState == Actor.ActorState.Alive && !IsDisguised && EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster));
        // Bounds are only checked while playing and alive or falling; in menus or when dead the
        // warning state is cleared.
        if (gameManager.gameState == GameManager.GameState.Playing && actorState != Actor.ActorState.Dead)
        {
            CheckIfPlayerIsInBounds();
        }
        else if (gameManager.gameState == GameManager.GameState.Menu || actorState == Actor.ActorState.Dead)
        {
            if (isOutOfBounds)
            {
                isOutOfBounds = false;
                StopOutOfBoundsEffect();
            }
        }
        // A wading player slower than 12 units a second who is not attacking counts as hidden in
        // plants.
        if (isWading && velocity.magnitude < 12f && !IsAttacking)
        {
            IsHidden = true;
            metadata.TimeInPlants += Time.deltaTime;
        }
        else
        {
            IsHidden = false;
        }
        // Holding any disc clears the disarmed state.
        if (HasDiscs > 0)
        {
            IsDisarmed = false;
        }
        // While an attack cooldown runs the counts stay spent; otherwise one attack per disc and
        // one disarm are allowed.
        if (!isCoolingAttack)
        {
            attacksLeft = HasDiscs;
            disarmsLeft = 1;
        }
        RunReverseInputsTimer();
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            RunGoldenDiscTimer();
        }
        if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
        {
            goldenDiscPFX.position = character.rightDisc.transform.position;
        }
        // Vibration ramps from 0.5 to 1 as burnTimer approaches burnDuration; enough running or
        // standing on a wet floor puts the fire out.
        if (isOnFire && burnTimer < burnDuration)
        {
            metadata.TimeOnFire += Time.deltaTime;
            if (gameManager.gameState == GameManager.GameState.Playing)
            {
                playerInput.StartVibration(burnTimer / burnDuration * 0.5f + 0.5f, 0f);
            }
            if (extinguishAmount >= 1f || IsOnWetFloor)
            {
                ToggleFire(false, true);
                metadata.FiresExtinguished++;
            }
        }
        // The slime clock eases toward the remaining fraction at a rate of 30 per second rather
        // than jumping.
        if (isSlimeTiming && slimeTimer < Actor.slimeDuration)
        {
            if (!IsFrozen && IsSlimed)
            {
                slimeTimeUIClock.fillAmount = Mathf.Lerp(slimeTimeUIClock.fillAmount, 1f - Mathf.Clamp01(slimeTimer / Actor.slimeDuration), Time.deltaTime * 30f);
            }
            metadata.TimeSlimed += Time.deltaTime;
        }
        if (IsFrozen && freezeTimer < Actor.freezeDuration)
        {
            slimeTimeUIClock.fillAmount = 0f;
            metadata.TimeSlimed += Time.deltaTime;
        }
        if (reviveTimer > 0f)
        {
            reviveTimeUIClock.fillAmount = reviveTimer / Actor.reviveDuration;
            if (reviveSFXInstance.isValid())
            {
                reviveSFXInstance.setParameterByName("retrieveCharge", reviveTimeUIClock.fillAmount, false);
            }
        }
        // Retrieve vibration grows with charge: a charge of 1 gives 0.483 normally, or 0.25 with
        // ControlledDisc.
        if (retrieveCharge > 0f && gameManager.gameState == GameManager.GameState.Playing)
        {
            retrievePFX.SetActive(true);
            character.anim.SetBool("IsRetrieving", true);
            if (EnumExt.HasPowerup(activePowerup, PowerupType.ControlledDisc))
            {
                playerInput.StartVibration(retrieveCharge * 0.1f + 0.15f, 0f);
                controlledPFX.SetActive(true);
            }
            else
            {
                playerInput.StartVibration(retrieveCharge * 0.333f + 0.15f, 0f);
            }
        }
        else
        {
            StopRetrieve();
        }
        // Disguising allows speeds below 5.5 normally, or below speedLimit during the seeking
        // phase.
        float disguiseSpeedLimit = 5.5f;
        if (gameManager.IsInSeekingPhase)
        {
            disguiseSpeedLimit = speedLimit;
        }
        if (EnumExt.HasPowerup(activePowerup, PowerupType.Disguise) && velocity.magnitude < disguiseSpeedLimit && !IsStunned && !isShowingOff && !IsDashing && !isLunging && !IsFrozen && canWalk && !isSpawningIn && !IsHidden && gameManager.gameState == GameManager.GameState.Playing && actorState == Actor.ActorState.Alive)
        {
            // The disguise builds only while nearly still (below 0.5) for disguiseStartDuration,
            // counted in player time, and never starts during the reveal phase.
            if (!IsDisguised && velocity.magnitude < 0.5f)
            {
                disguiseTimer += Time.deltaTime * timeScaler;
                if (disguiseTimer >= disguiseStartDuration && !gameManager.IsInRevealPhase)
                {
                    IsDisguised = true;
                }
            }
        }
        else if (gameManager.gameState == GameManager.GameState.Playing)
        {
            // When the disguise conditions fail, only a living hider outside the hiding phase
            // keeps an existing disguise; everyone else loses it.
            if (!IsHider || actorState != Actor.ActorState.Alive || gameManager.IsInHidingPhase)
            {
                BreakDisguise();
            }
        }
        if (IsDisguised)
        {
            metadata.TimeDisguised += Time.deltaTime;
            timeInCurrentDisguise += Time.deltaTime;
        }
        // Character and shield animations run at the player's time scale, so a time-immune player
        // animates at real speed.
        character.anim.speed = timeScaler;
        shieldAnimator.speed = timeScaler;
        if (gameManager.gameState == GameManager.GameState.Menu || gameManager.gameState == GameManager.GameState.Paused || gameManager.gameState == GameManager.GameState.Loading)
        {
            playerInput.StopVibration();
        }
        metadata.MoveDistance += (transform.position - positionLastFrame).magnitude;
        // The teleport frame is skipped so the jump does not count as running off the fire.
        if (isOnFire && Singleton<TimeKeeper>.Instance.TimeSince(lastTeleportTimestamp) > Time.deltaTime && canUseTeleportal)
        {
            extinguishAmount += (transform.position - positionLastFrame).magnitude / dashDistance * 0.24f;
        }
        positionLastFrame = transform.position;
        if (IsDisarmed)
        {
            metadata.TimeDisarmed += Time.deltaTime;
        }
        UpdateLeaderIcon();
    }

    /// <summary>
    /// Reverse inputs flip the move input before the base walk uses it.
    /// </summary>
    protected override Vector2 CalculateWalk()
    {
        if (EnumExt.HasPowerup(activePowerup, PowerupType.ReverseInputs))
        {
            inputMove *= -1f;
            metadata.TimeBamboozled += Time.fixedDeltaTime;
        }
        return base.CalculateWalk();
    }

    /// <summary>
    /// Speed is built in order: base or unarmed speed, golden-disc and MoveFaster factors, aim and
    /// retrieve overrides, then wading, slime, hider and time factors.
    /// </summary>
    protected override float GetMoveSpeed()
    {
        float moveSpeed = IsDisarmed ? walkSpeedUnarmed : walkSpeed;
        // Holding the golden disc slows by 0.8 only without MoveFaster, and MoveFaster speeds up
        // by 1.4 only without the golden disc, so having both applies neither.
        if (HasGoldenDisc == HoldingGoldenDisc.IsHolding && !EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster))
        {
            moveSpeed *= 0.8f;
        }
        if (EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster) && HasGoldenDisc != HoldingGoldenDisc.IsHolding)
        {
            moveSpeed *= 1.4f;
        }
        if (IsAiming)
        {
            moveSpeed = aimSpeed;
        }
        else if (aimMoveLag > 0f)
        {
            // After aiming ends, aimMoveLag counts down over aimMoveLagDuration and the speed
            // eases back from aimSpeed.
            aimMoveLag -= Time.fixedDeltaTime * timeScaler * (1f / aimMoveLagDuration);
            moveSpeed = Mathf.Lerp(moveSpeed, aimSpeed, Easing.EaseOut(aimMoveLag));
        }
        if (retrieveCharge > 0f)
        {
            if (EnumExt.HasPowerup(activePowerup, PowerupType.ControlledDisc))
            {
                moveSpeed = controlledSpeed;
            }
            else
            {
                moveSpeed = retrieveSpeed;
            }
        }
        if (isWading)
        {
            moveSpeed *= wadeFactor;
        }
        if (IsSlimed)
        {
            moveSpeed *= slimedFactor;
        }
        if (IsHider && Singleton<GameManager>.Instance.IsInSeekingPhase)
        {
            moveSpeed *= hideFactor;
        }
        // Time scale boosts speed by at most 1.75; for example a walkSpeed of 10 with MoveFaster
        // gives 14, wading at 0.5 gives 7, and timeScaler 4 clamps to 1.75 for 12.25.
        moveSpeed *= Mathf.Clamp(timeScaler, 1f, 1.75f);
        return moveSpeed;
    }

    /// <summary>
    /// In hide-and-seek hiders may only dash during hiding and seekers only during seeking; a
    /// falling player past the fall affordance cannot dash.
    /// </summary>
    public override bool Dash()
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsHider && !Singleton<GameManager>.Instance.IsInHidingPhase || IsSeeker && !Singleton<GameManager>.Instance.IsInSeekingPhase)
            {
                return false;
            }
        }
        if (actorState == Actor.ActorState.Falling && fallTimer > fallAffordance)
        {
            return false;
        }
        // A successful teleport replaces the dash and can save a fall.
        if (!IsStunned && !isShowingOff && !isLunging && Teleport())
        {
            if (actorState == Actor.ActorState.Falling)
            {
                FallSaved();
            }
            character.SetFacialExpression(FacialExpression.aggressive, 0.7f);
            if (!hasCreatedDecoy && EnumExt.HasPowerup(activePowerup, PowerupType.Decoy))
            {
                CreateDecoy();
            }
            return true;
        }
        if (base.Dash())
        {
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/dash", transform.position);
            character.SetFacialExpression(FacialExpression.aggressive, 0.7f);
            if (EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster))
            {
                dashForce *= 1.25f;
                // Starting dashTimer partway through shortens the dash, because CalculateDash ends
                // it once dashTimer reaches dashDuration; a golden-disc holder's half start
                // overrides the MoveFaster value.
                dashTimer = dashDuration * 0.2f;
                dashCooldownTimer = dashCooldown * 0.6f;
            }
            if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
            {
                dashTimer = dashDuration * 0.5f;
            }
            if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
            {
                insidesCollider.enabled = true;
                // XOR takes the obstacle layer out of the collision mask, assuming it was in it;
                // CalculateDash puts it back with OR.
                collisionLayer = collisionLayer ^ obstacleLayer;
            }
            if (!hasCreatedDecoy && EnumExt.HasPowerup(activePowerup, PowerupType.Decoy))
            {
                CreateDecoy();
            }
            metadata.Dashes++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// At the dash end with DashThroughWalls, a player still inside an obstacle has the timer
    /// rewound to 40% and keeps moving in the dash direction until clear of it.
    /// </summary>
    protected override Vector2 CalculateDash()
    {
        if (IsDashing && dashTimer >= dashDuration)
        {
            if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
            {
                if (Physics2D.OverlapCircle(transform.position, 0.3f, obstacleLayer))
                {
                    dashTimer = dashDuration * 0.4f;
                    if (dashCooldownTimer < dashTimer)
                    {
                        dashCooldownTimer = dashDuration;
                    }
                    return dashDirection * currentDashAmt;
                }
                collisionLayer = collisionLayer | obstacleLayer;
            }
            insidesCollider.enabled = false;
        }
        return base.CalculateDash();
    }

    /// <summary>
    /// While phasing inside an obstacle the base hazard stop is skipped so the phase is not cut
    /// off.
    /// </summary>
    protected override void StopDashOnHazards()
    {
        if (stopDashOnHazards && !canWalk && !IsStunned && EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls) && Physics2D.OverlapCircle(transform.position, 0.3f, obstacleLayer))
        {
            return;
        }
        base.StopDashOnHazards();
    }

    /// <summary>
    /// Squish checks are skipped while dashing with DashThroughWalls, since the player may overlap
    /// walls.
    /// </summary>
    public override void CheckForSquishing(ref Vector3 newPosition, int recursionDepth = 0)
    {
        if (IsDashing && EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
        {
            return;
        }
        base.CheckForSquishing(ref newPosition, recursionDepth);
    }

    /// <summary>
    /// Contact with another player tries a disc swap first and stops there if the other is dead.
    /// </summary>
    public override void CollisionEnter2D(Vector2 normal, Collider2D collider)
    {
        base.CollisionEnter2D(normal, collider);
        if (actorState == Actor.ActorState.Dead)
        {
            return;
        }
        if (collider.CompareTag("Player"))
        {
            Actor otherActor = collider.GetComponent<Actor>();
            Player otherPlayer = otherActor as Player;
            SwapDiscsWithOtherPlayer(otherPlayer);
            if (otherActor.actorState == Actor.ActorState.Dead)
            {
                return;
            }
            // When bumping the golden-disc holder, blame for the player's death passes to the
            // holder, but only when the current blame is on the player themself or on that same
            // holder.
            if (otherPlayer != null && otherPlayer.HasGoldenDisc == HoldingGoldenDisc.IsHolding && killer != null)
            {
                if (killer == this || killer == otherActor)
                {
                    // The blame lasts 1.5s, or 3s when frozen.
                    SetKiller(otherActor, Actor.KillerType.GoldenDisc, IsFrozen ? 3f : 1.5f);
                }
            }
            if (otherActor.IsDashing)
            {
                playerInput.StartVibration(0.3f, 0.3f);
            }
            // A standing player hit by an opponent's dash loses one disc, dropped 2 units away
            // from the dasher; the slow motion plays outside golden-disc matches or when this
            // player holds the golden disc.
            if (!IsDashing)
            {
                if (otherActor.IsDashing && Singleton<SettingsManager>.Instance.MatchSettings.dashDisarmsOpponents && HasDiscs > 0)
                {
                    Vector3 dropDirection = -(collider.transform.position - transform.position).normalized;
                    if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || HasGoldenDisc == HoldingGoldenDisc.IsHolding)
                    {
                        Singleton<TimeKeeper>.Instance.SlowMoEffect(0.5f, 0.1f, 0.2f, false);
                    }
                    DropDisc(dropDirection * 2f, false);
                    metadata.DisarmedByPlayers++;
                }
            }
            else
            {
                metadata.Pushes++;
            }
        }
    }

    public override void StartPushback(Vector2 direction, float duration, float stunDuration = 0f)
    {
        base.StartPushback(direction, duration, stunDuration);
        // A stun shows the hurt face, except when frozen.
        if (stunDuration > 0f && !IsFrozen)
        {
            character.SetFacialExpression(FacialExpression.hurt, 0.7f);
        }
    }

    protected override void CooldownStun()
    {
        base.CooldownStun();
        // Once the stun has run pushStunDuration, the facial expression timer is shortened so the
        // hurt face ends.
        if (IsStunned && stunTimer >= pushStunDuration)
        {
            character.facialExpressionTimer = 0.1f;
        }
    }

    /// <summary>
    /// Entering the out-of-bounds area starts a 3 second countdown, or 3.75 while the boundary
    /// shrinks; coming back cancels it, and a later exit starts it fresh.
    /// </summary>
    private void CheckIfPlayerIsInBounds()
    {
        if (!Singleton<LevelManager>.Instance.IsInBounds(transform.position))
        {
            if (!isOutOfBounds)
            {
                isOutOfBounds = true;
                if (Singleton<LevelManager>.Instance.isLevelBoundaryShrinking)
                {
                    // outOfBoundsDuration is static, so this value is shared by every Player.
                    outOfBoundsDuration = 3.75f;
                }
                else
                {
                    outOfBoundsDuration = 3f;
                }
                outOfBoundsTimer = outOfBoundsDuration;
            }
        }
        else if (isOutOfBounds)
        {
            isOutOfBounds = false;
            playerInput.StopVibration();
        }
        if (isOutOfBounds)
        {
            if (outOfBoundsTimer > 0f && actorState == Actor.ActorState.Alive)
            {
                // danger eases in from 0 to 1 over the countdown.
                float danger = Easing.EaseIn(1f - outOfBoundsTimer / outOfBoundsDuration);
                outOfBoundsTimer -= Time.deltaTime;
                // The pulsing warning starts after the first 20% of the countdown, for example
                // after 0.6 seconds of 3.
                if (outOfBoundsTimer <= outOfBoundsDuration * 0.8f)
                {
                    StartOutOfBoundsEffect();
                    // sin(4.712389) is about -1, so the pulse starts at 0, and its rate rises from
                    // 3 to 20 radians per second as danger goes from 0 to 1.
                    float pulse = 0.5f + Mathf.Sin(4.712389f + (outOfBoundsDuration * 0.8f - outOfBoundsTimer) * (3f + danger * 17f)) * 0.5f;
                    // The warning sound plays once per pulse, when the pulse rises past 0.8.
                    if (pulse > 0.8f && character.DangerEffect <= 0.8f)
                    {
                        Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/death/outofbounds_warning", "pitch", danger, transform);
                    }
                    character.DangerEffect = pulse;
                    outOfBoundsArrow.alpha = pulse;
                }
                else
                {
                    character.DangerEffect = 0f;
                }
                playerInput.StartVibration(danger * 0.5f, 0f);
                metadata.TimeOutOfBounds += Time.fixedDeltaTime;
                return;
            }
            // When the countdown ends the player dies only if still outside the bounds.
            if (outOfBoundsTimer <= 0f)
            {
                playerInput.StopVibration();
                StopOutOfBoundsEffect();
                if (!Singleton<LevelManager>.Instance.IsInBounds(transform.position))
                {
                    Die(Actor.DeathType.outofbounds);
                }
            }
        }
        else
        {
            StopOutOfBoundsEffect();
        }
    }

    /// <summary>
    /// With team revives on, a free, living player standing on a dead teammate's death collider
    /// adds revive time to them on every physics step.
    /// </summary>
    public override void OnTriggerStay2D(Collider2D collider)
    {
        if (Singleton<SettingsManager>.Instance.MatchSettings.teamRevives && actorState == Actor.ActorState.Alive && canWalk && !IsFrozen && !IsStunned && collider.gameObject.layer == LayerMask.NameToLayer("PlayerDeath"))
        {
            Player deadPlayer = collider.transform.parent.GetComponent<Player>();
            if (deadPlayer != null && deadPlayer != this && deadPlayer.actorState == Actor.ActorState.Dead && !Singleton<GameManager>.Instance.AreOpponents(deadPlayer, this))
            {
                playerInput.StartVibration(deadPlayer.reviveTimer / Actor.reviveDuration, 0.1f);
                deadPlayer.AddReviveTime();
            }
        }
        base.OnTriggerStay2D(collider);
    }

    public override void OnTriggerEnter2D(Collider2D collider)
    {
        // With DashThroughWalls a teleportal is only entered from its front while moving against
        // its up vector; otherwise the base trigger handling is skipped entirely.
        if (canUseTeleportal && collider.CompareTag("Teleportal"))
        {
            moveFasterPFX.gameObject.SetActive(false);
            if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls))
            {
                if (Vector2.Dot((transform.position - collider.transform.position).normalized, collider.transform.up) < 0f || Vector2.Dot(velocity.normalized, collider.transform.up) >= 0f)
                {
                    return;
                }
            }
        }
        base.OnTriggerEnter2D(collider);
        // Touching a dead player's death collider tries a disc swap, which can take discs from a
        // dead teammate.
        if (collider.gameObject.layer == LayerMask.NameToLayer("PlayerDeath"))
        {
            Player deadPlayer = collider.transform.parent.GetComponent<Player>();
            if (deadPlayer != null && deadPlayer != this)
            {
                SwapDiscsWithOtherPlayer(deadPlayer);
            }
        }
    }

    public override void OnTriggerExit2D(Collider2D collider)
    {
        base.OnTriggerExit2D(collider);
        if (IsDashing && IsPositionOverHazard(transform.position))
        {
            metadata.DashesOverHazards++;
        }
    }

    /// <summary>
    /// A throw press first breaks the disguise and fires any charged orbiting discs, even when no
    /// disc is in hand.
    /// </summary>
    public bool ThrowDisc()
    {
        if (!Singleton<SettingsManager>.Instance.MatchSettings.canThrowDiscs)
        {
            return false;
        }
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
            {
                return false;
            }
        }
        BreakDisguise();
        if (!IsStunned && !isShowingOff)
        {
            TriggerDisc();
        }
        // A throw needs an attack left, a disc in hand, no retrieve charge and no stun, show-off
        // or freeze.
        if (attacksLeft > 0 && !IsStunned && !isShowingOff && !IsFrozen && HasDiscs > 0 && retrieveCharge == 0f)
        {
            if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && Singleton<SettingsManager>.Instance.limitSeekAttempts)
            {
                if (seekAttemptsRemaining > 0)
                {
                    seekAttemptsRemaining--;
                    Singleton<GameManager>.Instance.OnSeekAttempted(seekAttemptsRemaining);
                }
                else
                {
                    return false;
                }
            }
            attacksLeft--;
            // The disc spawns discSpawnDistance ahead; a circle cast from just behind the player
            // finds walls in the way.
            Vector2 spawnPosition = transform.position + transform.up * discSpawnDistance;
            RaycastHit2D hit = Physics2D.CircleCast(transform.position - transform.up * 0.1f, discPrefab.GetComponent<CircleCollider2D>().radius * discPrefab.transform.lossyScale.x, transform.up, discSpawnDistance * 2f, discPrefab.GetComponent<Disc>().obstacleLayer);
            if (hit)
            {
                // Against a wall the disc is placed at the cast circle's contact centre, pulled
                // 0.1 back toward the player.
                spawnPosition = hit.centroid - (hit.point - (Vector2)transform.position).normalized * 0.1f;
            }
            Disc disc = ObjectPoolExtensions.Spawn<Disc>(Singleton<GameManager>.Instance.discPrefab, (Vector3)spawnPosition + new Vector3(0f, 0f, -0.75f), transform.rotation);
            disc.DiscOwner = this;
            // The disc flies along the last input, or the facing when there is no input or the
            // player cannot walk.
            disc.throwDirection = lastInputMove.magnitude > 0f ? lastInputMove.normalized : (Vector2)transform.up;
            if (!canWalk)
            {
                disc.throwDirection = transform.up;
            }
            disc.aimPower = aimPower;
            disc.timeScaler = timeScaler;
            float spinAngle = 0f;
            // Spin is the signed angle from the current input to the oldest queued direction,
            // clamped to ±90; for example queued (1,0) and current (0,1) give 90, the cross
            // product's z is -1, so the spin is -90.
            if (rotationQueue.Count > 0)
            {
                spinAngle = Vector2.Angle(lastInputMove.normalized, rotationQueue.Peek());
                if (Vector3.Cross(lastInputMove.normalized, rotationQueue.Peek()).z < 0f)
                {
                    spinAngle = -spinAngle;
                }
                spinAngle = Mathf.Clamp(spinAngle, -90f, 90f);
            }
            disc.spinAngle = spinAngle;
            metadata.SpinAngle += Mathf.Abs(spinAngle);
            // The golden disc does not carry the thrower's powerups.
            if (HasGoldenDisc != HoldingGoldenDisc.IsHolding)
            {
                disc.discPowerup = activePowerup;
            }
            Singleton<GameManager>.Instance.activeDiscs.Add(disc);
            disc.Init(false, false, HasGoldenDisc == HoldingGoldenDisc.IsHolding);
            character.anim.SetFloat("AttackSpeed", 1.75f);
            // An explosive disc gets its grenade armed, but not with MultiDisc or for the golden
            // disc.
            if (EnumExt.HasPowerup(activePowerup, PowerupType.ExplosiveDisc) && !EnumExt.HasPowerup(activePowerup, PowerupType.MultiDisc) && HasGoldenDisc != HoldingGoldenDisc.IsHolding)
            {
                disc.grenadeInstance.gameObject.SetActive(true);
                disc.grenadeInstance.parentDisc = disc;
                disc.grenadeInstance.discOwner = this;
            }
            // With two discs the left hand throws first.
            if (HasDiscs == 2)
            {
                character.anim.SetTrigger("ThrowLeft");
            }
            else
            {
                character.anim.SetTrigger("ThrowRight");
            }
            character.SetFacialExpression(FacialExpression.idle, 0.7f);
            // The golden state changes before HasDiscs drops, so the setter sees the disc as
            // thrown.
            if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
            {
                HasGoldenDisc = HoldingGoldenDisc.IsThrown;
            }
            HasDiscs--;
            if (!Singleton<LevelManager>.Instance.level.isTutorialLevel)
            {
                metadata.Throws++;
            }
            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/combat/throw", "aimPower", aimPower, disc.transform);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drops one disc, or all held discs when dropAllDiscs is set; a player with no discs and no
    /// golden disc drops nothing.
    /// </summary>
    private void DropDisc(Vector3 dropDirection, bool dropAllDiscs = true)
    {
        if (HasDiscs == 0 && HasGoldenDisc != HoldingGoldenDisc.IsHolding)
        {
            return;
        }
        if (HasDiscs == 0 && HasGoldenDisc == HoldingGoldenDisc.IsHolding)
        {
            Debug.Log(character.name + " should not drop golden disc because they are not holding any discs! How did this happen?");
        }
        int discsToDrop = 1;
        // For a multiple drop the first direction is rotated -15 degrees and each later one +30,
        // so two discs land at -15 and +15 degrees.
        if (dropAllDiscs && HasDiscs > 1)
        {
            dropDirection = VectorExt.RotatePointAroundPivot(dropDirection, Vector3.zero, new Vector3(0f, 0f, -15f));
            discsToDrop = HasDiscs;
        }
        for (int i = 0; i < discsToDrop; i++)
        {
            float dropDistance = discSpawnDistance;
            RaycastHit2D hit = Physics2D.CircleCast(transform.position - dropDirection.normalized * 0.1f, discPrefab.GetComponent<CircleCollider2D>().radius * discPrefab.transform.lossyScale.x, dropDirection.normalized, discSpawnDistance, discPrefab.GetComponent<Disc>().obstacleLayer);
            if (hit)
            {
                // Against a wall the drop distance is pulled back by 0.5 so the disc
                // lands on the player's side.
                dropDistance = (hit.centroid - (Vector2)transform.position).magnitude - 0.5f;
            }
            // Dropped discs spawn 0.75 above the ground plane like thrown discs, with zero aim
            // power.
            Disc disc = ObjectPoolExtensions.Spawn<Disc>(Singleton<GameManager>.Instance.discPrefab, transform.position + new Vector3(0f, 0f, -0.75f) + dropDirection.normalized * dropDistance, Quaternion.Euler(dropDirection.normalized));
            disc.DiscOwner = this;
            disc.throwDirection = dropDirection;
            disc.aimPower = 0f;
            disc.discPowerup = activePowerup;
            disc.Init(true, false, HasGoldenDisc == HoldingGoldenDisc.IsHolding);
            Singleton<GameManager>.Instance.activeDiscs.Add(disc);
            character.anim.SetFloat("AttackSpeed", 0.75f);
            if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
            {
                HasGoldenDisc = HoldingGoldenDisc.IsDropped;
            }
            HasDiscs--;
            dropDirection = VectorExt.RotatePointAroundPivot(dropDirection, Vector3.zero, new Vector3(0f, 0f, 30f));
        }
    }

    /// <summary>
    /// Fires every charged orbiting disc the player has out, plus a thrown golden disc, and plays
    /// the swing animation once if any fired.
    /// </summary>
    public void TriggerDisc()
    {
        if (thrownDiscs.Count == 0 && thrownGoldenDisc == null)
        {
            return;
        }
        int triggeredCount = 0;
        for (int i = 0; i < thrownDiscs.Count; i++)
        {
            if (thrownDiscs[i].orbitIsCharged)
            {
                metadata.OrbitalThrows++;
                thrownDiscs[i].TriggerOrbiter();
                triggeredCount++;
            }
        }
        if (HasGoldenDisc == HoldingGoldenDisc.IsThrown && thrownGoldenDisc != null && thrownGoldenDisc.orbitIsCharged)
        {
            metadata.OrbitalThrows++;
            thrownGoldenDisc.TriggerOrbiter();
            triggeredCount++;
        }
        if (triggeredCount > 0)
        {
            character.anim.SetTrigger("AttackDisarm");
            character.SetFacialExpression(FacialExpression.aggressive, 0.7f);
        }
    }

    /// <summary>
    /// Aim is refused when throwing is off and, in hide-and-seek, for hiders or outside the seeking
    /// phase.
    /// </summary>
    public override void Aim()
    {
        if (!Singleton<SettingsManager>.Instance.MatchSettings.canThrowDiscs)
        {
            return;
        }
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
            {
                return;
            }
        }
        BreakDisguise();
        // aimTimer grows only with a disc in hand, no retrieve charge and no freeze.
        if (HasDiscs > 0 && retrieveCharge == 0f && !IsFrozen)
        {
            aimTimer += Time.deltaTime * timeScaler;
        }
        base.Aim();
        if (aimTimer >= aimStartTime)
        {
            metadata.TimeAiming += Time.deltaTime;
            if (!IsAiming)
            {
                character.SetFacialExpression(FacialExpression.focus, 0.7f);
                if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
                {
                    aimAssistantRenderer.material.color = ColorExt.SetAlpha(Singleton<GameManager>.Instance.goldenDiscColor, 0f);
                }
            }
            if (aimTimer >= aimDuration)
            {
                playerInput.StartVibration(0.1f, 0f);
            }
        }
        bool canRetrieve = Singleton<SettingsManager>.Instance.MatchSettings.canRetrieveDiscs || EnumExt.HasPowerup(activePowerup, PowerupType.ControlledDisc);
        // Holding with no aim built up, with discs out and room for another, charges a retrieve:
        // retrieveChargeDuration of 4 gives a charge of 1 after 4 seconds, and charging stops at
        // about 1.4.
        if (aimTimer == 0f && !IsDashing && !isLunging && canRetrieve)
        {
            if (thrownDiscs.Count > 0 && HasDiscs + pendingDiscs < 2)
            {
                if (retrieveCharge < 1.4)
                {
                    retrieveCharge += Time.deltaTime / retrieveChargeDuration * timeScaler;
                }
                metadata.TimeRetrieving += Time.deltaTime;
                character.SetFacialExpression(FacialExpression.retrieving, 0.7f);
                return;
            }
        }
        if (canRetrieve)
        {
            // With nothing to retrieve or no room, any charge is cancelled and a held throw is
            // blocked so its release does not throw.
            if (thrownDiscs.Count == 0 || HasDiscs + pendingDiscs > 1)
            {
                if (retrieveCharge > 0f)
                {
                    retrieveCharge = 0f;
                    if (playerInput.inputThrowHeld)
                    {
                        playerInput.inputThrowIsBlocked = true;
                        playerInput.inputThrowHeld = false;
                    }
                    character.SetFacialExpression(FacialExpression.idle, 0.7f);
                }
            }
        }
    }

    /// <summary>
    /// Ending aim clears the spin queue, blocks a held throw and cancels any retrieve charge,
    /// showing a worried face when disarmed.
    /// </summary>
    public override void StopAiming()
    {
        if (IsAiming)
        {
            playerInput.StopVibration();
        }
        base.StopAiming();
        rotationQueue.Clear();
        if (playerInput.inputThrowHeld)
        {
            playerInput.inputThrowIsBlocked = true;
            playerInput.inputThrowHeld = false;
        }
        if (retrieveCharge > 0f)
        {
            if (IsDisarmed)
            {
                character.SetFacialExpression(FacialExpression.worried, 0.7f);
            }
            else
            {
                character.SetFacialExpression(FacialExpression.idle, 0.7f);
            }
            retrieveCharge = 0f;
        }
    }

    /// <summary>
    /// Turns off the retrieve effects, animation and vibration, and clears any charge.
    /// </summary>
    private void StopRetrieve()
    {
        if (retrievePFX.activeSelf)
        {
            character.anim.SetBool("IsRetrieving", false);
            retrievePFX.SetActive(false);
            controlledPFX.SetActive(false);
            playerInput.StopVibration();
        }
        if (retrieveCharge > 0f)
        {
            character.anim.SetBool("IsRetrieving", false);
            playerInput.StopVibration();
            retrieveCharge = 0f;
        }
    }

    /// <summary>
    /// Teleports to a random thrown disc when TeleportDisc is active; a disc within 3 collider
    /// radii and in sight counts as success without moving, so Dash does not dash.
    /// </summary>
    public bool Teleport()
    {
        if (thrownDiscs.Count == 0 || !EnumExt.HasPowerup(activePowerup, PowerupType.TeleportDisc))
        {
            return false;
        }
        Disc targetDisc = thrownDiscs[Random.Range(0, thrownDiscs.Count)];
        if ((transform.position - targetDisc.transform.position).magnitude < physicsColliderRadius * 3f && IsInLineOfSight(targetDisc.transform.position))
        {
            return true;
        }
        // A target over a hazard is swapped for the first safe, unsquished disc; with one disc, or
        // no safe one, the teleport fails.
        if (IsPositionOverHazard(targetDisc.transform.position))
        {
            if (thrownDiscs.Count == 1)
            {
                return false;
            }
            bool foundSafeDisc = false;
            for (int i = 0; i < thrownDiscs.Count; i++)
            {
                if (!IsPositionOverHazard(thrownDiscs[i].transform.position) && thrownDiscs[i].movement != Projectile.Movement.Squished)
                {
                    targetDisc = thrownDiscs[i];
                    foundSafeDisc = true;
                    break;
                }
            }
            if (!foundSafeDisc)
            {
                return false;
            }
        }
        // Every other player overlapping the landing spot is telefragged and blamed on this
        // player, as a golden-disc kill when the target is the golden disc.
        int overlapCount = Physics2D.OverlapCircleNonAlloc(targetDisc.transform.position, physicsColliderRadius + 0.01f, teleportDestColliders, playerLayer);
        for (int i = 0; i < overlapCount; i++)
        {
            if (teleportDestColliders[i].gameObject != gameObject)
            {
                Player victim = teleportDestColliders[i].GetComponent<Player>();
                victim.SetKiller(this, targetDisc.IsGoldenDisc ? Actor.KillerType.GoldenDisc : Actor.KillerType.Telefrag, 0f);
                victim.Die(Actor.DeathType.telefrag);
            }
        }
        // A normal disc becomes collectable by its owner; an explosive one explodes instead.
        if (!EnumExt.HasPowerup(targetDisc.discPowerup, PowerupType.ExplosiveDisc))
        {
            targetDisc.canCollideWithOwner = true;
            targetDisc.canBePickedUp = true;
        }
        else
        {
            targetDisc.Explode(0.5f);
            // pendingDiscs above zero means a respawn routine was started, so respawnDiscRoutine
            // is set; it is restarted for 1.5 seconds with one disc.
            if (targetDisc.isMiniDisc && pendingDiscs > 0)
            {
                StopCoroutine(respawnDiscRoutine);
                pendingDiscs--;
                RespawnDisc(1.5f, 1);
            }
        }
        dustTrail.Stop();
        if (moveFasterPFX.gameObject.activeSelf)
        {
            moveFasterPFX.Stop();
        }
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Teleport, transform.position, character.Color, null);
        // The player is unparented, and interpolation history is cleared on both sides of the
        // move, so the jump is not smeared across frames.
        transform.SetParent(null, true);
        interpolatedTransform.ForgetPreviousTransforms();
        transform.position = new Vector3(targetDisc.transform.position.x, targetDisc.transform.position.y, transform.position.z);
        interpolatedTransform.ForgetPreviousTransforms();
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.TeleportExit, transform.position, character.Color, null);
        dustTrail.Play();
        if (moveFasterPFX.gameObject.activeSelf)
        {
            moveFasterPFX.Play();
        }
        // Landing clears fire cells with FireDisc, or ice cells with SlimeDisc, at the
        // destination.
        if (EnumExt.HasPowerup(activePowerup, PowerupType.FireDisc))
        {
            Singleton<CellManager>.Instance.ExtinguishCellsAt(transform.position, CellManager.CellType.Fire, true, 10);
        }
        if (EnumExt.HasPowerup(activePowerup, PowerupType.SlimeDisc))
        {
            Singleton<CellManager>.Instance.ExtinguishCellsAt(transform.position, CellManager.CellType.Ice, true, 10);
        }
        if (targetDisc.canBePickedUp)
        {
            if (targetDisc.isMiniDisc)
            {
                PickUpMiniDisc(targetDisc.GetComponent<Collider2D>());
            }
            else
            {
                PickUpDisc(targetDisc.GetComponent<Collider2D>());
            }
        }
        BreakDisguise();
        StopRetrieve();
        character.anim.SetTrigger("Teleport");
        if (IsDashing)
        {
            dashTrail.Stop();
            StopDash(true, false);
        }
        illuminatePFX.Play();
        // The attack cooldown is cleared so the player can act right after arriving.
        attackCooldownTimer = 0f;
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/teleport", transform.position);
        metadata.Teleports++;
        if (isWading)
        {
            NotifyPlantsOfDeath();
        }
        lastTeleportTimestamp = Singleton<TimeKeeper>.Instance.CurrentTime;
        return true;
    }

    /// <summary>
    /// True when at least one thrown disc is not over a hazard.
    /// </summary>
    public bool IsItSafeToTeleport()
    {
        for (int i = 0; i < thrownDiscs.Count; i++)
        {
            if (!IsPositionOverHazard(thrownDiscs[i].transform.position))
            {
                return true;
            }
        }
        return false;
    }

    public override bool Attack()
    {
        // A hider's attack button switches disguise and reports success even when not disguised.
        if (IsHider)
        {
            SwitchDisguise();
            return true;
        }
        if (!IsStunned && !isShowingOff && !IsAiming)
        {
            // A melee swing needs an attack left; without a weapon a disarm swing needs a disarm
            // left.
            if (attacksLeft > 0 || !HasWeapon() && CanDisarm())
            {
                BreakDisguise();
                // A frozen player chips at the ice instead of attacking.
                if (IsFrozen)
                {
                    ChipOutOfFrozen();
                    return true;
                }
                // No swing while dashing through walls and still inside an obstacle.
                if (EnumExt.HasPowerup(activePowerup, PowerupType.DashThroughWalls) && Physics2D.OverlapCircle(transform.position, 0.3f, obstacleLayer))
                {
                    return false;
                }
                if (HasWeapon())
                {
                    if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && Singleton<SettingsManager>.Instance.limitSeekAttempts)
                    {
                        if (seekAttemptsRemaining > 0)
                        {
                            seekAttemptsRemaining--;
                            Singleton<GameManager>.Instance.OnSeekAttempted(seekAttemptsRemaining);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    StopRetrieve();
                    ParticleSystem.MainModule trailMain = meleeTrailRight.main;
                    // Only the right trail is rescaled, by 1/timeScaler, so a time-immune player's
                    // trail plays faster.
                    trailMain.startLifetime = meleeTrailDefaultLifetime * 1f / timeScaler;
                    trailMain.startDelay = meleeTrailDefaultDelay * 1f / timeScaler;
                    // One attack left plays the right trail and two play the left.
                    if (attacksLeft == 1)
                    {
                        meleeTrailRight.Play();
                    }
                    else if (attacksLeft == 2)
                    {
                        meleeTrailLeft.Play();
                    }
                    // A melee swing uses up the disarm, so no disarm can follow in the same attack
                    // window.
                    disarmsLeft = 0;
                    base.Attack();
                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/melee", transform.position);
                    return true;
                }
                base.Attack();
                // A disarm swing cuts the lunge cooldown by 15% and spends both counters.
                lungeCooldownTimer *= 0.85f;
                IsDisarming = true;
                disarmsLeft--;
                attacksLeft = 0;
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/disarm", transform.position);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// In hide-and-seek only seekers during the seeking phase count as armed.
    /// </summary>
    protected override bool HasWeapon()
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
            {
                return false;
            }
        }
        return HasDiscs > 0;
    }

    /// <summary>
    /// Hiders and seekers outside the seeking phase can never disarm.
    /// </summary>
    protected override bool CanDisarm()
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            if (IsHider || !Singleton<GameManager>.Instance.IsInSeekingPhase)
            {
                return false;
            }
        }
        return disarmsLeft > 0;
    }

    protected override void GetNotifiedOfSuccessfulMeleeKill()
    {
        playerInput.StartVibration(0.7f, 0.3f);
        base.GetNotifiedOfSuccessfulMeleeKill();
        RecordKill();
    }

    /// <summary>
    /// Kills within recentKillMaxTime of the previous one build a streak; for example kills at 0,
    /// 1.0 and 2.1 seconds have gaps of 1.0 and 1.1, both within 1.2, giving a triple.
    /// </summary>
    public void RecordKill()
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            return;
        }
        if (Singleton<TimeKeeper>.Instance.TimeSince(timeOfLastKill) > recentKillMaxTime)
        {
            numRecentKills = 0;
        }
        timeOfLastKill = Singleton<TimeKeeper>.Instance.CurrentTime;
        numRecentKills++;
        if (numRecentKills == 2)
        {
            metadata.DoubleKills++;
            alertBar.ShowAlert(AlertBar.AlertType.DoubleKill, 1.5f, 0.1f);
            return;
        }
        // A third kill turns the double already counted into a triple, so each streak counts once
        // at its highest level.
        if (numRecentKills == 3)
        {
            metadata.DoubleKills--;
            metadata.TripleKills++;
            alertBar.ShowAlert(AlertBar.AlertType.TripleKill, 1.5f, 0.1f);
            Singleton<TimeKeeper>.Instance.FreezeFrame(0.2f);
            return;
        }
        if (numRecentKills > 3)
        {
            // Only the fourth kill moves the streak up; later kills of it show the alert again.
            if (numRecentKills == 4)
            {
                metadata.TripleKills--;
                metadata.MultiKills++;
            }
            alertBar.ShowAlert(AlertBar.AlertType.MultiKill, 1.5f, 0.1f);
            Singleton<TimeKeeper>.Instance.FreezeFrame(0.2f);
        }
    }

    /// <summary>
    /// The disarm window closes once the melee timer runs out.
    /// </summary>
    protected override void CooldownAttack()
    {
        base.CooldownAttack();
        if (meleeTimer <= 0f)
        {
            IsDisarming = false;
        }
    }

    protected override void InterruptAttack()
    {
        base.InterruptAttack();
        IsDisarming = false;
    }

    /// <summary>
    /// A frozen player keeps their disc; otherwise one disc drops 1.5 units along the disarm
    /// direction.
    /// </summary>
    public override void GetDisarmed(Vector3 disarmDirection)
    {
        base.GetDisarmed(disarmDirection);
        StopMeleeTrail();
        if (HasWeapon())
        {
            if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || HasGoldenDisc == HoldingGoldenDisc.IsHolding)
            {
                Singleton<TimeKeeper>.Instance.SlowMoEffect(0.5f, 0.1f, 0.2f, false);
            }
        }
        if (HasWeapon() && !IsFrozen)
        {
            DropDisc(disarmDirection.normalized * 1.5f, false);
            metadata.DisarmedByPlayers++;
        }
    }

    /// <summary>
    /// In golden-disc matches the holder or thrower of the golden disc is stunned for 1.125
    /// seconds.
    /// </summary>
    protected override float GetDisarmedStunDuration()
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            if (HasGoldenDisc == HoldingGoldenDisc.IsHolding || HasGoldenDisc == HoldingGoldenDisc.IsThrown)
            {
                return 1.125f;
            }
        }
        return base.GetDisarmedStunDuration();
    }

    protected override void GetStunned(Vector3 disarmDirection, float stunDuration = 0.66f)
    {
        base.GetStunned(disarmDirection, stunDuration);
        BreakDisguise();
        playerInput.StartVibration(0.5f, 0.5f);
    }

    /// <summary>
    /// Any hit while dashing counts as a dodge; while shielded the shield collider handles hits and
    /// the base damage handling is skipped.
    /// </summary>
    public override void OnDamageColliderTriggered(Collider2D collider)
    {
        if (IsDashing)
        {
            metadata.Dodges++;
        }
        if (IsShielded)
        {
            return;
        }
        base.OnDamageColliderTriggered(collider);
    }

    /// <summary>
    /// Only explosions overlapping a dashing player count as dodges here.
    /// </summary>
    public override void OnDamageColliderStay(Collider2D collider)
    {
        if (IsDashing)
        {
            if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFreeze") || collider.CompareTag("ExplosionFire"))
            {
                metadata.Dodges++;
            }
        }
        if (IsShielded)
        {
            return;
        }
        base.OnDamageColliderStay(collider);
    }

    public override void OnMeleeColliderTriggered(Collider2D collider)
    {
        if (actorState == Actor.ActorState.Dead)
        {
            return;
        }
        // A projectile not yet deflected skips the trail ahead; only thrown ones count as blocks,
        // with stronger vibration for a fully charged disc.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile") && !deflectedColliders.Contains(collider))
        {
            FastForwardMeleeTrail();
            Projectile projectile = collider.GetComponent<Projectile>();
            if (projectile.movement != Projectile.Movement.Dropped && !projectile.projectileStartedDropped)
            {
                metadata.Blocks++;
                Singleton<AudioManager>.Instance.PlaySting();
                Disc disc = projectile as Disc;
                if (disc != null && disc.aimPower >= 1f)
                {
                    playerInput.StartVibration(0.2f, 0.1f);
                }
                else
                {
                    playerInput.StartVibration(0.1f, 0.05f);
                }
            }
        }
        else if (collider.CompareTag("MeleeCollider"))
        {
            Vector3 toCollider = collider.transform.position - transform.position;
            // A clash through a wall is ignored.
            if (Physics2D.Raycast(transform.position, toCollider.normalized, toCollider.magnitude, obstacleLayer))
            {
                return;
            }
            metadata.Blocks++;
            Singleton<AudioManager>.Instance.PlaySting();
            playerInput.StartVibration(0.4f, 0.15f);
            FastForwardMeleeTrail();
            Player otherPlayer = collider.transform.parent.GetComponent<Actor>() as Player;
            // Both players get this callback, so only the side with the lower playerID, or facing
            // a non-player, plays the impact, shake and the freeze that applies when fewer than 3
            // opponents are standing.
            if (otherPlayer == null || otherPlayer.playerID < playerID)
            {
                CreateImpactLine(collider.transform.position);
                Singleton<Camera3D>.Instance.Shake(0.5f, 0.4f);
                if (Singleton<GameManager>.Instance.OpponentsLeftStandingNow() < 3)
                {
                    Singleton<TimeKeeper>.Instance.FreezeFrame(0.2f);
                }
            }
        }
        else if (collider.CompareTag("ShieldCollider"))
        {
            FastForwardMeleeTrail();
        }
        else if (collider.CompareTag("Switch"))
        {
            FlipSwitch(collider);
        }
        base.OnMeleeColliderTriggered(collider);
    }

    /// <summary>
    /// Skips a trail still in its first 0.125 seconds forward so an impact looks instant; the right
    /// trail is checked first and only one trail is changed.
    /// </summary>
    private void FastForwardMeleeTrail()
    {
        if (meleeTrailRight.isPlaying)
        {
            if (meleeTrailRight.time < 0.125f)
            {
                meleeTrailRight.Simulate(0.125f, true, true);
                meleeTrailRight.Play();
            }
        }
        else if (meleeTrailLeft.isPlaying)
        {
            if (meleeTrailLeft.time < 0.125f)
            {
                meleeTrailLeft.Simulate(0.125f, true, true);
                meleeTrailLeft.Play();
            }
        }
    }

    protected void StopMeleeTrail()
    {
        meleeTrailLeft.Stop();
        meleeTrailRight.Stop();
    }

    /// <summary>
    /// A disarm swing that lands on a player who is not dashing, invulnerable or shielded ends the
    /// disarmer's own attack, starts the cooldown and halves their speed; hide-and-seek turns it
    /// off.
    /// </summary>
    public void OnDisarmColliderTriggered(Collider2D collider)
    {
        if (collider.CompareTag("Switch"))
        {
            FlipSwitch(collider);
            return;
        }
        if (collider.CompareTag("Player"))
        {
            if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
            {
                return;
            }
            Actor otherActor = collider.GetComponent<Actor>();
            if (otherActor != null && !otherActor.IsDashing && !otherActor.IsInvulnerable && actorState != Actor.ActorState.Dead)
            {
                Player otherPlayer = otherActor as Player;
                if (otherPlayer != null && otherPlayer.IsShielded)
                {
                    return;
                }
                StartCoroutine(InterruptAttackDelayed());
                meleeTimer = 0f;
                isCoolingAttack = true;
                attackCooldownTimer = attackCooldownDuration;
                velocity *= 0.5f;
                playerInput.StartVibration(0.5f, 0.3f);
                metadata.PlayersDisarmed++;
            }
        }
    }

    private void FlipSwitch(Collider2D collider)
    {
        playerInput.StartVibration(0.4f, 0.15f);
        StopLunge(true);
        // Velocity is reflected at 1.5 times against the direction to the switch and added, scaled
        // by slideFactor.
        velocity += Vector2.Reflect(velocity * 1.5f, (collider.transform.position - transform.position).normalized) * slideFactor;
    }

    /// <summary>
    /// Ignored while dashing; while attacking, hits from the front half are left to the melee
    /// collider.
    /// </summary>
    public void OnShieldColliderTriggered(Collider2D collider)
    {
        if (IsDashing)
        {
            return;
        }
        if (IsAttacking)
        {
            if (Vector3.Dot((collider.transform.position - transform.position).normalized, transform.up) > 0f)
            {
                Debug.Log("Disc must have been deflected by melee collider, rejecting collision");
                return;
            }
        }
        Vector3 toCollider = collider.transform.position - transform.position;
        if (Physics2D.Raycast(transform.position, toCollider.normalized, toCollider.magnitude, obstacleLayer))
        {
            return;
        }
        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            Projectile projectile = collider.GetComponent<Projectile>();
            // Only other players' projectiles hurt the shield, and teammates' only with friendly
            // fire.
            if (projectile.owner != this && (Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire || Singleton<GameManager>.Instance.AreOpponents(projectile.owner, this)))
            {
                Disc disc = projectile as Disc;
                if (disc != null)
                {
                    SetKiller(disc.owner, disc.IsGoldenDisc ? Actor.KillerType.GoldenDisc : Actor.KillerType.Disc, 1.5f);
                }
                ShieldTakesDamage();
                Vector2 hitDirection = toCollider.normalized;
                // The ricochet effect sits 2.5 units toward the hit and is rotated by -90 degrees
                // so its up axis points along the hit.
                float angle = Mathf.Atan2(hitDirection.y, hitDirection.x) * Mathf.Rad2Deg - 90f;
                Vector2 ricoPosition = (Vector2)transform.position + hitDirection * 2.5f;
                Singleton<GameManager>.Instance.newVFXRico = ObjectPoolExtensions.Spawn<VFXRico>(Singleton<GameManager>.Instance.VFXRico, ricoPosition, Quaternion.AngleAxis(angle, Vector3.forward));
                Singleton<GameManager>.Instance.newVFXRico.Emit(character.Color, 90f);
                StopAiming();
                velocity = Vector2.zero;
                // timeFactor is the larger ratio of the two time scalers, always at least 1; for
                // example scalers of 1 and 4 give 4, so the pushback is four times stronger.
                float timeFactor = Mathf.Max(1f / timeScaler * projectile.timeScaler, 1f / projectile.timeScaler * timeScaler);
                // A fully charged disc bounces the player back with a 0.75 second stun; a weaker
                // one pushes along the disc's velocity, with a 0.2 second stun unless already
                // stunned.
                if (disc != null && disc.aimPower >= 1f)
                {
                    Singleton<Camera3D>.Instance.Shake(0.5f, 0.5f);
                    velocity = Vector2.Reflect(velocityStored, toCollider.normalized) * bounciness;
                    Vector2 pushback = -(velocityStored - projectile.velocityStored) * 1.2f * timeFactor;
                    StartPushback(pushback, 0.2f, 0.75f);
                    playerInput.StartVibration(0.4f, 0.15f);
                    if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || HasGoldenDisc == HoldingGoldenDisc.IsHolding)
                    {
                        Singleton<TimeKeeper>.Instance.SlowMoEffect(0.5f, 0.1f, 0.2f, false);
                    }
                }
                else
                {
                    StartPushback(projectile.velocityStored * timeFactor, 0.4f, IsStunned ? 0f : 0.2f);
                    playerInput.StartVibration(0.2f, 0.1f);
                }
            }
        }
        else if (collider.CompareTag("MeleeCollider"))
        {
            StopAiming();
            velocity = Vector2.zero;
            Actor attacker = collider.transform.parent.GetComponent<Actor>();
            float timeFactor = Mathf.Max(1f / timeScaler * attacker.timeScaler, 1f / attacker.timeScaler * timeScaler);
            Player attackingPlayer = attacker as Player;
            if (attackingPlayer != null)
            {
                SetKiller(attackingPlayer, Actor.KillerType.Melee, 1.5f);
            }
            ShieldTakesDamage();
            // A melee hit on the shield pushes 60 units away from the attacker, scaled by
            // timeFactor.
            StartPushback(-toCollider.normalized * 60f * timeFactor, 0.3f, IsStunned ? 0f : 0.325f);
            playerInput.StartVibration(0.2f, 0.1f);
        }
    }

    /// <summary>
    /// ShieldTakesDamage gives 0.85 seconds of invulnerability, so an explosion overlapping for
    /// many frames pops the shield at most once in that window.
    /// </summary>
    public void OnShieldColliderStay(Collider2D collider)
    {
        if (!IsDashing && !IsInvulnerable && IsShielded)
        {
            if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFreeze") || collider.CompareTag("ExplosionFire"))
            {
                velocity = Vector2.zero;
                StartPushback((transform.position - collider.transform.position).normalized * 40f * timeScaler, 0.5f, 0.6f);
                ShieldTakesDamage();
                SetKiller(collider.GetComponent<Explosion>().owner, Actor.KillerType.Explosion, 1.5f);
            }
        }
    }

    /// <summary>
    /// Hits left reaching zero turn the shield off; with the single hit that StartShield gives, the
    /// first hit ends it.
    /// </summary>
    public void ShieldTakesDamage()
    {
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ShieldPop, transform.position, character.Color, null);
        StartCoroutine(TemporaryInvulnerability(0.85f));
        shieldHitsLeft--;
        if (shieldHitsLeft <= 0)
        {
            Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_off", gameObject);
            StopShield();
        }
    }

    private IEnumerator ShieldTakesDamageDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        ShieldTakesDamage();
    }

    public override void OnPickupColliderTriggered(Collider2D collider)
    {
        base.OnPickupColliderTriggered(collider);
        if (!collider.CompareTag("Disc"))
        {
            return;
        }
        Disc disc = collider.GetComponent<Disc>();
        // The owner's own disc is ignored when two discs are held or reserved, unless it is the
        // golden disc, and until the disc allows contact with its owner.
        if (disc.DiscOwner == this)
        {
            if (HasDiscs + pendingDiscs > 1 && !disc.IsGoldenDisc)
            {
                return;
            }
            if (!disc.canCollideWithOwner)
            {
                return;
            }
            if (disc.isMiniDisc)
            {
                PickUpMiniDisc(collider);
                return;
            }
            PickUpDisc(collider);
            if (disc.movement != Projectile.Movement.Dropped)
            {
                metadata.DiscsCaught += 1;
            }
        }
        else if (!Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire && Singleton<SettingsManager>.Instance.MatchSettings.canCatchTeammatesDiscs && !Singleton<GameManager>.Instance.AreOpponents(disc.DiscOwner, this))
        {
            // A moving teammate disc shoves this player along its velocity, or 50 units away when
            // that is nearly zero, and blames the thrower for one second.
            if (disc.movement != Projectile.Movement.Dropped && disc.movement != Projectile.Movement.Squished)
            {
                float timeFactor = Mathf.Max(1f / timeScaler * disc.timeScaler, 1f / disc.timeScaler * timeScaler);
                Vector2 pushback = disc.velocityStored * timeFactor;
                if (pushback.magnitude < 1f)
                {
                    pushback = (transform.position - collider.transform.position).normalized * 50f;
                }
                SetKiller(disc.owner, Actor.KillerType.Disc, 1f);
                StartPushback(pushback, 0.2f, 0f);
            }
            // A teammate's disc is caught only with room for it, and never as a mini disc.
            if (HasDiscs + pendingDiscs > 1 || disc.isMiniDisc)
            {
                return;
            }
            HSBColor hsb = HSBColor.FromColor(character.Color);
            hsb.b -= 0.2f;
            Color spawnColor = HSBColor.ToColor(hsb);
            // With one disc held or reserved the effect plays on the left hand, otherwise on the
            // right.
            Transform discTransform = HasDiscs + pendingDiscs == 1 ? character.leftDisc.transform : character.rightDisc.transform;
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, discTransform.position, spawnColor, discTransform);
            PickUpDisc(collider);
            if (disc.movement != Projectile.Movement.Dropped)
            {
                metadata.DiscsCaught += 1;
            }
        }
        else if (Singleton<SettingsManager>.Instance.MatchSettings.canStealOpponentDiscs || disc.DiscOwner == null || !Singleton<GameManager>.Instance.AreOpponents(disc.DiscOwner, this) && Singleton<SettingsManager>.Instance.teamMatch)
        {
            if (disc.movement == Projectile.Movement.Dropped && !disc.isMiniDisc)
            {
                PickUpDisc(collider);
                metadata.DiscsStolen++;
            }
        }
    }

    /// <summary>
    /// Discs are re-checked every frame while overlapping, so a disc that becomes collectable
    /// during the overlap is picked up.
    /// </summary>
    public void OnPickupColliderStay(Collider2D collider)
    {
        if (collider.CompareTag("Powerup"))
        {
            if (actorState != Actor.ActorState.Dead)
            {
                Powerup powerup = collider.GetComponent<Powerup>();
                if (powerup.powerupState != Powerup.PowerupState.Collected)
                {
                    CollectPowerup(powerup);
                }
            }
        }
        else if (collider.CompareTag("Disc"))
        {
            OnPickupColliderTriggered(collider);
        }
    }

    /// <summary>
    /// A null collider spawns a disc from nothing, as respawns, ExtraDisc and swaps do; a dead
    /// player, or one falling past the affordance, gets nothing.
    /// </summary>
    public void PickUpDisc(Collider2D collider)
    {
        if (actorState == Actor.ActorState.Dead || actorState == Actor.ActorState.Falling && fallTimer > fallAffordance)
        {
            return;
        }
        Disc disc = null;
        if (collider != null)
        {
            disc = collider.GetComponent<Disc>();
            JiggleDisguise();
        }
        if (disc != null)
        {
            if (!disc.canBePickedUp)
            {
                return;
            }
            // Picking up the golden disc takes the golden state from every other player, and a
            // fresh pickup pushes nearby players and discs away.
            if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc && disc.IsGoldenDisc)
            {
                if (HasGoldenDisc == HoldingGoldenDisc.No || HasGoldenDisc == HoldingGoldenDisc.IsDropped)
                {
                    PushBackNearbyPlayersAndDiscs();
                }
                for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
                {
                    if (Singleton<GameManager>.Instance.players[i] != this)
                    {
                        Singleton<GameManager>.Instance.players[i].HasGoldenDisc = HoldingGoldenDisc.No;
                    }
                }
                // Unless it is the owner's own golden disc with at most one disc held, a regular
                // disc is given up so the golden disc replaces it; for example two regular discs
                // go to one and back to two with the golden disc.
                if (disc.DiscOwner != this || HasDiscs > 1)
                {
                    HasDiscs = Mathf.Max(0, HasDiscs - 1);
                }
                HasGoldenDisc = HoldingGoldenDisc.IsHolding;
                character.SetFacialExpression(FacialExpression.happy, 0.7f);
            }
            disc.GetPickedUp(false);
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/catch", transform.position);
        }
        isCoolingAttack = true;
        // The next attack waits only 0.05 seconds, or 0.1 with no disc and no MoveFaster.
        attackCooldownTimer = EnumExt.HasPowerup(activePowerup, PowerupType.MoveFaster) || HasDiscs > 0 ? 0.05f : 0.1f;
        // Catching one's own just-deflected disc recoils the player, falling back to 50 units away
        // when the relative speed is tiny.
        if (disc != null && disc.wasJustDeflected && disc.DiscOwner == this)
        {
            float timeFactor = Mathf.Max(1f / timeScaler * disc.timeScaler, 1f / disc.timeScaler * timeScaler);
            Vector2 pushback = -(velocityStored - disc.velocityStored) * 1.2f * timeFactor;
            if (pushback.magnitude < 1f)
            {
                pushback = (transform.position - collider.transform.position).normalized * 50f;
            }
            StartPushback(pushback, 0.1f, 0.15f);
        }
        else if (Singleton<SettingsManager>.Instance.MatchSettings.discsHaveKnockback && disc != null && disc.aimPower > 0.15f && disc.DiscOwner == this)
        {
            float timeFactor = Mathf.Max(1f / timeScaler * disc.timeScaler, 1f / disc.timeScaler * timeScaler);
            Vector2 pushback = -(velocityStored - disc.velocityStored) * timeFactor;
            if (pushback.magnitude < 1f)
            {
                pushback = (transform.position - collider.transform.position).normalized * 50f;
            }
            StartPushback(pushback, 0.02f, 0f);
        }
        HSBColor hsb = HSBColor.FromColor(character.Color);
        // A spawned disc's effect is 0.2 darker than the player colour; a real disc's uses a fixed
        // brightness of 0.2.
        if (disc == null)
        {
            hsb.b -= 0.2f;
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/disc_spawn", transform.position);
        }
        else
        {
            hsb.b = 0.2f;
        }
        Color spawnColor = HSBColor.ToColor(hsb);
        Transform discTransform = HasDiscs + pendingDiscs == 1 ? character.leftDisc.transform : character.rightDisc.transform;
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, discTransform.position, spawnColor, discTransform);
        // The count goes up only below two, and reservations are trimmed to the room left; for
        // example one held and one pending, then a catch, gives two held and none pending.
        if (HasDiscs < 2)
        {
            HasDiscs += 1;
            if (pendingDiscs > 0)
            {
                pendingDiscs = Mathf.Min(pendingDiscs, 2 - HasDiscs);
            }
        }
        CheckNumMiniDiscs();
        playerInput.StartVibration(0.7f, 0.1f);
    }

    /// <summary>
    /// Each mini disc counts toward miniDiscsRequired, and the last one turns into a full disc; for
    /// example with 3 required, the first two are counted and the third resets the count and picks
    /// up a disc.
    /// </summary>
    public void PickUpMiniDisc(Collider2D collider)
    {
        if (!collider.GetComponent<Disc>().canBePickedUp)
        {
            return;
        }
        // With nothing required or the set already complete, the display is cleared and the disc
        // is not taken.
        if (miniDiscsCollected >= miniDiscsRequired)
        {
            character.SetMiniDiscs(0);
            return;
        }
        if (miniDiscsCollected == miniDiscsRequired - 1)
        {
            miniDiscsCollected = 0;
            PickUpDisc(collider);
            Transform discTransform = HasDiscs == 2 ? character.leftDisc.transform : character.rightDisc.transform;
            HSBColor hsb = HSBColor.FromColor(character.Color);
            hsb.b -= 0.2f;
            Color spawnColor = HSBColor.ToColor(hsb);
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DiscSpawn, discTransform.position, spawnColor, discTransform);
            return;
        }
        if (miniDiscsCollected < miniDiscsRequired - 1)
        {
            character.SetMiniDiscs(_hasDiscs + 1);
            miniDiscsCollected++;
            collider.GetComponent<Disc>().GetPickedUp(false);
            playerInput.StartVibration(0.1f, 0.1f);
            Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/catch", transform.position);
        }
    }

    /// <summary>
    /// Shows the mini-disc display only while a set is part-way through.
    /// </summary>
    private void CheckNumMiniDiscs()
    {
        if (miniDiscsCollected >= miniDiscsRequired || miniDiscsCollected == 0)
        {
            character.SetMiniDiscs(0);
            return;
        }
        character.SetMiniDiscs(_hasDiscs + 1);
    }

    /// <summary>
    /// Swaps need team matches with swapping on, two teammates, neither on swap cooldown and
    /// neither invulnerable.
    /// </summary>
    public void SwapDiscsWithOtherPlayer(Player otherPlayer)
    {
        if (!Singleton<SettingsManager>.Instance.MatchSettings.canSwapDiscs || !Singleton<SettingsManager>.Instance.teamMatch || Singleton<GameManager>.Instance.AreOpponents(otherPlayer, this) || HasJustSwappedDiscs || otherPlayer.HasJustSwappedDiscs || otherPlayer.IsInvulnerable || IsInvulnerable)
        {
            return;
        }
        // Takes a disc from a living teammate who holds more and at least two, or from a dead
        // teammate holding two when revives are on and there is room; for example 0 against 2
        // becomes 1 and 1.
        if (otherPlayer.actorState == Actor.ActorState.Alive && otherPlayer.HasDiscs > HasDiscs && otherPlayer.HasDiscs > 1 || otherPlayer.actorState == Actor.ActorState.Dead && HasDiscs + pendingDiscs < 2 && Singleton<SettingsManager>.Instance.MatchSettings.teamRevives && otherPlayer.HasDiscs == 2)
        {
            // Both players are flagged for half a second so the disc does not bounce straight
            // back.
            HasJustSwappedDiscs = true;
            otherPlayer.HasJustSwappedDiscs = true;
            PickUpDisc(null);
            otherPlayer.HasDiscs--;
            otherPlayer.playerInput.StartVibration(0.7f, 0.1f);
            Debug.Log(character.name + " stole " + otherPlayer.character.name + "'s disc");
            return;
        }
        // Gives a disc to a living teammate holding fewer when this player holds at least two.
        if (otherPlayer.HasDiscs < HasDiscs && HasDiscs > 1 && otherPlayer.actorState == Actor.ActorState.Alive)
        {
            Debug.Log(character.name + " donated disc to " + otherPlayer.character.name);
            HasJustSwappedDiscs = true;
            otherPlayer.HasJustSwappedDiscs = true;
            otherPlayer.PickUpDisc(null);
            HasDiscs--;
            playerInput.StartVibration(0.7f, 0.1f);
        }
    }

    private IEnumerator JustSwappedDiscsTimer(float duration = 0.5f)
    {
        yield return new WaitForSeconds(duration);
        HasJustSwappedDiscs = false;
    }

    /// <summary>
    /// Skull particles are spaced at least skullPFXDelay apart and need the effect to be assigned.
    /// </summary>
    public void EmitSkullParticle()
    {
        if (Singleton<TimeKeeper>.Instance.TimeSince(timeOfLastSkullPFX) < skullPFXDelay)
        {
            return;
        }
        if (skullPFX != null)
        {
            skullPFX.Clear();
            skullPFX.transform.position = shadow.transform.position;
            ParticleSystem.MainModule skullMain = skullPFX.main;
            skullMain.startColor = character.Color;
            skullPFX.Emit(1);
            timeOfLastSkullPFX = Singleton<TimeKeeper>.Instance.CurrentTime;
        }
    }

    /// <summary>
    /// Pushes other players in line of sight within the radius away, scaled by clamp01((10 - d ×
    /// 0.5) / 10) × 25; for example a distance of 4 gives 0.8 × 25 = 20, and blame lasts 2 seconds.
    /// </summary>
    private void PushBackNearbyPlayers()
    {
        for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
        {
            Player otherPlayer = Singleton<GameManager>.Instance.players[i];
            if (otherPlayer != this)
            {
                Vector2 toPlayer = otherPlayer.transform.position - transform.position;
                if (toPlayer.magnitude < goldenDiscPushbackRadius && !Physics2D.Raycast(transform.position, toPlayer.normalized, toPlayer.magnitude, obstacleLayer))
                {
                    otherPlayer.StartPushback(toPlayer.normalized * Mathf.Clamp01((goldenDiscPushbackRadius - toPlayer.magnitude * 0.5f) / goldenDiscPushbackRadius) * 25f, 0.2f, 0f);
                    otherPlayer.SetKiller(this, Actor.KillerType.Push, 2f);
                }
            }
        }
    }

    /// <summary>
    /// Discs within the radius and in sight gain 80 speed outward; players get the same falloff at
    /// 100 with a 0.4 second stun.
    /// </summary>
    private void PushBackNearbyPlayersAndDiscs()
    {
        for (int i = 0; i < Singleton<GameManager>.Instance.activeDiscs.Count; i++)
        {
            Vector2 toDisc = Singleton<GameManager>.Instance.activeDiscs[i].transform.position - transform.position;
            if (toDisc.magnitude < goldenDiscPushbackRadius && !Physics2D.Raycast(transform.position, toDisc.normalized, toDisc.magnitude, obstacleLayer))
            {
                Singleton<GameManager>.Instance.activeDiscs[i].velocity += toDisc.normalized * 80f;
            }
        }
        for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
        {
            Player otherPlayer = Singleton<GameManager>.Instance.players[i];
            if (otherPlayer != this)
            {
                Vector2 toPlayer = otherPlayer.transform.position - transform.position;
                if (toPlayer.magnitude < goldenDiscPushbackRadius && !Physics2D.Raycast(transform.position, toPlayer.normalized, toPlayer.magnitude, obstacleLayer))
                {
                    otherPlayer.StartPushback(toPlayer.normalized * Mathf.Clamp01((goldenDiscPushbackRadius - toPlayer.magnitude * 0.5f) / goldenDiscPushbackRadius) * 100f, 0.4f, 0.4f);
                    // Called from PickUpDisc before the golden state becomes IsHolding, so those
                    // shoves are blamed as Push.
                    otherPlayer.SetKiller(this, HasGoldenDisc == HoldingGoldenDisc.IsHolding ? Actor.KillerType.GoldenDisc : Actor.KillerType.Push, 1.5f);
                }
            }
        }
    }

    /// <summary>
    /// The first revive step shows the revive UI, particles and loop; each call adds one physics
    /// step and marks the frame for FixedUpdate.
    /// </summary>
    public void AddReviveTime()
    {
        if (reviveTimer == 0f && actorState == Actor.ActorState.Dead)
        {
            reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
            revivingPFX.Play();
            reviveSFXInstance = Singleton<AudioManager>.Instance.PlayLooping("event:/combat/revive_charge", transform);
        }
        reviveTimer += Time.fixedDeltaTime;
        gettingRevivedThisFrame = true;
        playerInput.StartVibration(reviveTimer / Actor.reviveDuration, 0.1f);
    }

    /// <summary>
    /// Moves the player to the death collider and restarts the life with at least one disc, as a
    /// respawn without a new disc; an AI controller is restarted too.
    /// </summary>
    private void Revive()
    {
        playerInput.StartVibration(1f, 0.5f);
        transform.position = deathCollider.transform.position;
        Init(Mathf.Max(HasDiscs, 1), false, true, false);
        if (GetComponent<PlayerAI>())
        {
            GetComponent<PlayerAI>().Init();
        }
        reviveTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/combat/revive", transform.position);
        // A wider cone is used for the burst and then put back to 0 for later use.
        ParticleSystem.ShapeModule shape = revivingPFX.shape;
        shape.angle = 30f;
        revivingPFX.Emit(15);
        shape.angle = 0f;
        revivingPFX.Stop();
        if (reviveSFXInstance.isValid())
        {
            reviveSFXInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            reviveSFXInstance.release();
        }
        PushBackNearbyPlayers();
        Singleton<Camera3D>.Instance.AddCameraTarget(transform, 1f, 0f);
    }

    /// <summary>
    /// Unless forced, waving needs a living, free, walking player outside the reveal phase who is
    /// not a hider.
    /// </summary>
    public void Wave(bool forceWave = false)
    {
        if (!forceWave)
        {
            if (actorState != Actor.ActorState.Alive || IsStunned || IsFrozen || isShowingOff || IsDashing || isLunging || !canWalk || isSpawningIn || Singleton<GameManager>.Instance.IsInRevealPhase || IsHider)
            {
                return;
            }
        }
        // An input pointing mostly downward (dot with down of at least 0.2) is used as the pose
        // direction; otherwise the pose faces down.
        if (Vector2.Dot(lastInputMove, new Vector2(0f, -1f)) < 0.2f)
        {
            showOffDirection = new Vector2(0f, -1f);
        }
        else
        {
            showOffDirection = lastInputMove;
        }
        // With one or no opponents left standing the hero pose is tried first.
        if (Singleton<GameManager>.Instance.OpponentsLeftStandingNow() <= 1 && AttemptHeroPose())
        {
            return;
        }
        character.anim.SetFloat("MoveSpeed", 0f);
        character.anim.ResetTrigger("Wave");
        character.anim.SetTrigger("Wave");
        showOffTimer = 0f;
        showOffDuration = 0.5f;
        isShowingOff = true;
        character.SetFacialExpression(FacialExpression.happy, 1.3f);
    }

    /// <summary>
    /// The hero pose needs a still, free, living player in bounds, not over a hazard, and a level
    /// that is not falling apart; it lasts 2 seconds against the wave's 0.5.
    /// </summary>
    public bool AttemptHeroPose()
    {
        if (actorState != Actor.ActorState.Alive || inputMove.magnitude > 0.4f || IsStunned || IsFrozen || isShowingOff || IsDashing || !Singleton<LevelManager>.Instance.IsInBounds(transform.position) || IsPositionOverHazard(transform.position) || Singleton<LevelManager>.Instance.level.isFallingApart)
        {
            return false;
        }
        IsAiming = false;
        showOffDirection = new Vector2(0f, -1f);
        character.anim.SetFloat("MoveSpeed", 0f);
        character.anim.ResetTrigger("Hero");
        character.anim.SetTrigger("Hero");
        isShowingOff = true;
        showOffTimer = 0f;
        showOffDuration = 2f;
        return true;
    }

    /// <summary>
    /// Hides any alert on the bar, collects the powerup and starts whatever type it reports.
    /// </summary>
    private void CollectPowerup(Powerup powerup)
    {
        if (alertBar != null && alertBar.currentAlert != AlertBar.AlertType.None)
        {
            alertBar.HideAlert(0f);
        }
        PowerupType collectedType = powerup.GetCollected(this);
        Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/collect_power", gameObject);
        StartPowerup(collectedType);
        playerInput.StartVibration(0.5f, 0.5f);
        metadata.PowerupsCollected++;
    }

    /// <summary>
    /// Lasting powerups are added to the mask and history once; ReverseInputs, TimeImmune and
    /// ShrinkingBounds act at once and are not logged.
    /// </summary>
    public void StartPowerup(PowerupType newPowerup)
    {
        playerInput.StartVibration(0.2f, 0.1f);
        bool alreadyActive = EnumExt.HasPowerup(activePowerup, newPowerup);
        switch (newPowerup)
        {
            case PowerupType.MoveFaster:
            case PowerupType.DashThroughWalls:
            case PowerupType.ExplosiveDisc:
            case PowerupType.MultiDisc:
            case PowerupType.TeleportDisc:
            case PowerupType.Disguise:
            case PowerupType.ControlledDisc:
                if (!alreadyActive)
                {
                    activePowerup |= newPowerup;
                    powerupHistory.Add(newPowerup);
                }
                break;
            case PowerupType.Decoy:
                if (!alreadyActive)
                {
                    activePowerup |= newPowerup;
                    powerupHistory.Add(newPowerup);
                }
                if (!Singleton<GameManager>.Instance.decoysInMatch)
                {
                    Singleton<GameManager>.Instance.decoysInMatch = true;
                }
                playerInput.ConsiderShowingDecoyHint();
                break;
            // FireDisc and SlimeDisc exclude each other: adding one removes the other from the
            // mask and the history.
            case PowerupType.FireDisc:
                if (!alreadyActive)
                {
                    activePowerup |= newPowerup;
                    powerupHistory.Add(newPowerup);
                    if (EnumExt.HasPowerup(activePowerup, PowerupType.SlimeDisc))
                    {
                        powerupHistory.Remove(PowerupType.SlimeDisc);
                        activePowerup &= ~PowerupType.SlimeDisc;
                    }
                }
                break;
            case PowerupType.SlimeDisc:
                if (!alreadyActive)
                {
                    activePowerup |= newPowerup;
                    if (EnumExt.HasPowerup(activePowerup, PowerupType.FireDisc))
                    {
                        powerupHistory.Remove(PowerupType.FireDisc);
                        activePowerup &= ~PowerupType.FireDisc;
                    }
                    powerupHistory.Add(newPowerup);
                }
                break;
            case PowerupType.ReverseInputs:
                StartReverseInputsTimer(6f);
                break;
            // Shield is logged here, and StartShield sets its mask bit.
            case PowerupType.Shield:
                if (!alreadyActive)
                {
                    powerupHistory.Add(newPowerup);
                    StartShield(false);
                }
                break;
            case PowerupType.ExtraDisc:
                // ExtraDisc gives a disc right away when there is room, even when already active.
                if (pendingDiscs + HasDiscs < 2)
                {
                    PickUpDisc(null);
                }
                if (!alreadyActive)
                {
                    activePowerup |= newPowerup;
                    powerupHistory.Add(newPowerup);
                }
                break;
            case PowerupType.TimeImmune:
                activePowerup |= newPowerup;
                timeImmuneTimer = timeImmuneDuration;
                timeImmunePFX.Play();
                Singleton<TimeKeeper>.Instance.SlowMoTimeWarp(6.3f, 0.2f, 1f, 0.4f);
                break;
            case PowerupType.ShrinkingBounds:
                Singleton<LevelManager>.Instance.StartShrinkingLevelBoundary(transform.position, true, this);
                break;
        }
        // More than maxActivePowerups evicts the oldest; for example [MoveFaster, Decoy, FireDisc]
        // plus TeleportDisc removes MoveFaster from the list and the mask.
        if (!alreadyActive && powerupHistory.Count > maxActivePowerups && powerupHistory.Count > 0)
        {
            activePowerup &= ~powerupHistory[0];
            powerupHistory.RemoveAt(0);
        }
    }

    /// <summary>
    /// Ends the timed powerups and hides their UI, and breaks any disguise; lasting powerups stay.
    /// </summary>
    private void StopTemporaryPowerups()
    {
        activePowerup &= ~PowerupType.ReverseInputs;
        activePowerup &= ~PowerupType.TimeImmune;
        powerupTimer = 0f;
        if (IsSlimed || IsFrozen)
        {
            slimeTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
        }
        goldenTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
        BreakDisguise();
    }

    public void ClearPowerups()
    {
        StopTemporaryPowerups();
        activePowerup = PowerupType.None;
        powerupHistory.Clear();
    }

    /// <summary>
    /// A running timer restarts its animation instead of showing it again, and the full duration is
    /// restored.
    /// </summary>
    private void StartReverseInputsTimer(float duration)
    {
        activePowerup |= PowerupType.ReverseInputs;
        bamboozledTimeUI.enabled = true;
        if (powerupTimer > 0f)
        {
            bamboozledTimeUI.GetComponent<Animator>().SetTrigger("ResetTimer");
        }
        else
        {
            bamboozledTimeUI.GetComponent<Animator>().SetBool("IsVisible", true);
        }
        powerupTimeLimit = duration;
        powerupTimer = duration;
        isPowerupTimerOn = true;
    }

    /// <summary>
    /// The clock shows the fraction left and counts down in player time; at zero it hides and
    /// clears ReverseInputs.
    /// </summary>
    private void RunReverseInputsTimer()
    {
        if (isPowerupTimerOn)
        {
            if (powerupTimer > 0f)
            {
                bamboozledTimeUIClock.fillAmount = powerupTimer / powerupTimeLimit;
                powerupTimer -= Time.deltaTime * timeScaler;
                return;
            }
            bamboozledTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
            bamboozledTimeUIClock.fillAmount = 0f;
            powerupTimer = 0f;
            isPowerupTimerOn = false;
            activePowerup &= ~PowerupType.ReverseInputs;
            return;
        }
        bamboozledTimeUI.GetComponent<Animator>().SetBool("IsVisible", false);
        bamboozledTimeUIClock.fillAmount = 0f;
        powerupTimer = 0f;
    }

    private void StartShieldHitCounter(int count)
    {
        shieldHitsLeft = count;
    }

    /// <summary>
    /// A new shield takes one hit and puts out fire.
    /// </summary>
    public void StartShield(bool goldenShield = false)
    {
        activePowerup |= PowerupType.Shield;
        StartShieldHitCounter(1);
        IsShielded = true;
        Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_on", gameObject);
        if (isOnFire)
        {
            ToggleFire(false, true);
            metadata.FiresExtinguished++;
        }
    }

    /// <summary>
    /// Clears the shield from mask and history and turns the damage collider back on unless the
    /// player is dead.
    /// </summary>
    private void StopShield()
    {
        activePowerup &= ~PowerupType.Shield;
        if (powerupHistory.Contains(PowerupType.Shield))
        {
            powerupHistory.Remove(PowerupType.Shield);
        }
        shieldHitsLeft = 0;
        IsShielded = false;
        if (actorState != Actor.ActorState.Dead)
        {
            damageCollider.enabled = true;
        }
    }

    protected override void ToggleFire(bool onFire, bool extinguishPFX = false)
    {
        // Going out resets the fire-out progress; catching fire panics, ends any show-off and
        // breaks the disguise.
        if (isOnFire && !onFire)
        {
            playerInput.StopVibration();
            extinguishAmount = 0f;
        }
        if (!isOnFire && onFire)
        {
            character.SetFacialExpression(FacialExpression.panic, 0.7f);
            isShowingOff = false;
            BreakDisguise();
            extinguishAmount = 0f;
        }
        base.ToggleFire(onFire, extinguishPFX);
    }

    /// <summary>
    /// Dead players get no respawn, and only the latest routine is kept for later stopping.
    /// </summary>
    public void RespawnDisc(float waitTime, int numDiscs = 1)
    {
        if (actorState == Actor.ActorState.Dead)
        {
            return;
        }
        respawnDiscRoutine = RespawnDiscRoutine(waitTime, numDiscs);
        StartCoroutine(respawnDiscRoutine);
    }

    /// <summary>
    /// Discs are reserved at once so other room checks count them; for example one held with two
    /// asked reserves one, and after the wait it is delivered only if the player is alive and not
    /// falling past the affordance.
    /// </summary>
    private IEnumerator RespawnDiscRoutine(float waitTime, int numDiscs = 1)
    {
        if (HasDiscs + pendingDiscs < 2)
        {
            for (int i = 0; i < numDiscs; i++)
            {
                if (HasDiscs + pendingDiscs < 2)
                {
                    pendingDiscs++;
                }
            }
            yield return new WaitForSeconds(waitTime);
            if (actorState == Actor.ActorState.Dead || actorState == Actor.ActorState.Falling && fallTimer > fallAffordance)
            {
                yield break;
            }
            for (int i = 0; i < numDiscs; i++)
            {
                if (pendingDiscs > 0 && HasDiscs < 2)
                {
                    pendingDiscs--;
                    PickUpDisc(null);
                }
            }
        }
    }

    /// <summary>
    /// Counts real time, so slow motion does not lengthen it, and pausing freezes it; Round(elapsed
    /// × 40) % 2 switches visibility every 1/40 second, and leaving the alive state ends it early
    /// with the player shown.
    /// </summary>
    protected override IEnumerator TemporaryInvulnerability(float duration)
    {
        IsInvulnerable = true;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            if (actorState != Actor.ActorState.Alive)
            {
                character.IsVisible = true;
                character.SetMeleeDiscs(HasDiscs);
                yield break;
            }
            if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Paused)
            {
                elapsed += Time.unscaledDeltaTime;
            }
            character.IsVisible = Mathf.Round(elapsed * 40f) % 2f == 1f;
            BreakDisguise();
            yield return null;
        }
        character.IsVisible = true;
        character.SetMeleeDiscs(HasDiscs);
        IsInvulnerable = false;
        justBecomeVulernable = true;
    }

    public void Illuminate(float duration = 0.3f)
    {
    }

    private IEnumerator TemporaryIllumination(float duration = 0.16f)
    {
        if (Singleton<LevelManager>.Instance.level == null || !Singleton<LevelManager>.Instance.level.isDarkLevel)
        {
            yield break;
        }
        if (actorState == Actor.ActorState.Alive)
        {
            illuminatePFX.Play();
        }
        yield return new WaitForSeconds(0.0333f * timeScaler);
        yield return new WaitForSeconds(duration * timeScaler);
    }

    /// <summary>
    /// Freezing counts a fire put out and pops any shield.
    /// </summary>
    protected override void Freeze()
    {
        base.Freeze();
        if (isOnFire)
        {
            metadata.FiresExtinguished++;
        }
        if (IsShielded)
        {
            Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_off", gameObject);
            StopShield();
        }
        character.SetFacialExpression(FacialExpression.retrieving, 0.7f);
    }

    protected override void Unfreeze()
    {
        base.Unfreeze();
    }

    /// <summary>
    /// Drops the disguise and resets both disguise timers.
    /// </summary>
    private void BreakDisguise()
    {
        IsDisguised = false;
        disguiseTimer = 0f;
        timeInCurrentDisguise = 0f;
    }

    /// <summary>
    /// Moves to the prop after the active one, then steps forward until a type the level offers,
    /// checking each prop at most once; for example with 4 props and prop 1 active it tries 2, 3, 0
    /// and 1.
    /// </summary>
    private void SwitchDisguise()
    {
        if (!IsDisguised)
        {
            return;
        }
        timeInCurrentDisguise = 0f;
        int nextIndex = 0;
        for (int i = 0; i < disguises.Length; i++)
        {
            if (disguises[i].gameObject.activeSelf)
            {
                nextIndex = (i + 1) % disguises.Length;
                break;
            }
        }
        for (int i = 0; i < disguises.Length; i++)
        {
            if (Singleton<LevelManager>.Instance.level.availableDisguiseTypes.Contains(disguises[nextIndex].type))
            {
                break;
            }
            nextIndex = (nextIndex + 1) % disguises.Length;
        }
        TurnOnDisguise(nextIndex);
        if (disguiseAnimator.isActiveAndEnabled)
        {
            disguiseAnimator.ResetTrigger("Off");
            disguiseAnimator.SetTrigger("On");
        }
    }

    /// <summary>
    /// Drops a found hider's disguise with a wave, puff, sounds and vibration, and hides the seeker
    /// effect.
    /// </summary>
    public void RevealHider()
    {
        if (isWading)
        {
            NotifyPlantsOfDeath();
        }
        BreakDisguise();
        Wave(false);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/decoy_die", transform.position);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/spawn_golden_boomerang", transform.position);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.DecoyPuff, transform.position, character.Color, null);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.RevealHider, transform.position, character.Color, null);
        playerInput.StartVibration(0.3f, 0.1f);
        HideSeekerPFX();
    }

    private void JiggleDisguise()
    {
        if (IsDisguised)
        {
            disguiseAnimator.SetTrigger("Jiggle");
        }
    }

    private void CreateDecoy()
    {
        Singleton<GameManager>.Instance.CreateDecoy(this);
        hasCreatedDecoy = true;
        metadata.DecoysSpawned++;
    }

    /// <summary>
    /// Only runs while playing; a living holder gains one second per second, or a third of that out
    /// of bounds, until goldenGoalScore.
    /// </summary>
    private void RunGoldenDiscTimer()
    {
        GameManager gameManager = Singleton<GameManager>.Instance;
        if (gameManager.gameState != GameManager.GameState.Playing)
        {
            return;
        }
        if (HasGoldenDisc == HoldingGoldenDisc.IsHolding && actorState == Actor.ActorState.Alive)
        {
            if (goldenHoldTime < gameManager.goldenGoalScore)
            {
                if (isOutOfBounds)
                {
                    goldenHoldTime += Time.deltaTime * 0.333f;
                }
                else
                {
                    goldenHoldTime += Time.deltaTime;
                }
            }
            metadata.TimeHoldingGoldenDisc += Time.deltaTime;
        }
        else if (HasGoldenDisc == HoldingGoldenDisc.IsDropped && goldenHoldTime < 0f)
        {
            HasGoldenDisc = HoldingGoldenDisc.No;
        }
        if (goldenDiscAudioLoop.isValid())
        {
            if (goldenHoldTime < gameManager.goldenGoalScore)
            {
                Singleton<AudioManager>.Instance.SetEventInstanceParameter(goldenDiscAudioLoop, "retrieveCharge", goldenHoldTime / gameManager.goldenGoalScore);
            }
            else
            {
                Singleton<AudioManager>.Instance.StopLooping(goldenDiscAudioLoop, true);
            }
        }
        // Survival scores the hold time; Kills scores golden-disc kills.
        if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Survival)
        {
            gameManager.UpdateGoldenDiscScore(this, goldenHoldTime, HasGoldenDisc == HoldingGoldenDisc.IsHolding);
            goldenTimeUIClock.fillAmount = goldenHoldTime / gameManager.goldenGoalScore;
            return;
        }
        if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Kills)
        {
            gameManager.UpdateGoldenDiscScore(this, goldenDiscKills, HasGoldenDisc != HoldingGoldenDisc.No);
            goldenTimeUIClock.fillAmount = goldenDiscKills / gameManager.goldenGoalScore;
        }
    }

    /// <summary>
    /// The winner becomes invulnerable and, in golden-disc matches, gives up the golden disc for
    /// the win effect.
    /// </summary>
    public void WinMatch()
    {
        IsInvulnerable = true;
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            HasGoldenDisc = HoldingGoldenDisc.No;
            goldenWinPFX.SetActive(true);
        }
        playerInput.StartVibration(1f, 0.5f);
        character.SetFacialExpression(FacialExpression.happy, 0.7f);
        NotifyPlantsOfDeath();
    }

    public override void Die(Actor.DeathType deathType)
    {
        // A second death on a dead player, or a death outside play and the in transition, is
        // ignored.
        if (actorState == Actor.ActorState.Dead)
        {
            if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
            {
                Debug.Log("Golden disc player just got killed, but is already dead, so we are not dropping the golden disc");
            }
            return;
        }
        GameManager gameManager = Singleton<GameManager>.Instance;
        SettingsManager settings = Singleton<SettingsManager>.Instance;
        if (gameManager.gameState != GameManager.GameState.Playing && gameManager.gameState != GameManager.GameState.TransitionIn)
        {
            return;
        }
        // Disc, melee and fire deaths enable the death collider after 1 second, crushes, telefrags
        // and explosions after 0.5; other kinds, and frozen players, leave it off.
        if (!IsFrozen)
        {
            if (deathType == Actor.DeathType.disc || deathType == Actor.DeathType.melee)
            {
                StartCoroutine(EnableDeathColliderAfterDelay(1f));
                deathCollider.transform.localPosition = new Vector3(0f, -1f, 0f);
            }
            else if (deathType == Actor.DeathType.fire)
            {
                StartCoroutine(EnableDeathColliderAfterDelay(1f));
                deathCollider.transform.localPosition = new Vector3(0f, 1.25f, 0f);
            }
            else if (deathType == Actor.DeathType.squished || deathType == Actor.DeathType.telefrag || deathType == Actor.DeathType.explosion)
            {
                StartCoroutine(EnableDeathColliderAfterDelay(0.5f));
                deathCollider.transform.localPosition = Vector3.zero;
            }
        }
        base.Die(deathType);
        StopMeleeTrail();
        playerInput.StartVibration(1f, 0.5f);
        bool goldenDiscInvolved = HasGoldenDisc == HoldingGoldenDisc.IsHolding || HasGoldenDisc == HoldingGoldenDisc.IsThrown;
        if (killer != null && killer is Player)
        {
            // A self-death while the level boundary has an owner is credited to that owner.
            if (killer == this && Singleton<LevelManager>.Instance.levelBoundaryOwner != null)
            {
                killer = Singleton<LevelManager>.Instance.levelBoundaryOwner;
            }
            Player killerPlayer = killer as Player;
            if (killerPlayer != this)
            {
                gameManager.AddPlayerKill(killerPlayer, gameManager.AreOpponents(killerPlayer, this));
                killerPlayer.metadata.TotalKills++;
                killerPlayer.killsThisRound++;
            }
            else if (deathType == Actor.DeathType.fall)
            {
                gameManager.AddPlayerDeath(this);
            }
            else if (hasCompletedTutorial || !Singleton<LevelManager>.Instance.level.isTutorialLevel)
            {
                gameManager.AddPlayerSuicide(this);
            }
            // A melee kill by the golden-disc holder counts as a golden-disc kill.
            if (killerType == Actor.KillerType.Melee && killerPlayer.HasGoldenDisc == HoldingGoldenDisc.IsHolding)
            {
                killerType = Actor.KillerType.GoldenDisc;
            }
            if (killerType == Actor.KillerType.GoldenDisc)
            {
                killerPlayer.goldenDiscKills++;
            }
            if (!goldenDiscInvolved && killerPlayer != null)
            {
                if (killerPlayer.HasGoldenDisc == HoldingGoldenDisc.IsHolding || killerPlayer.HasGoldenDisc == HoldingGoldenDisc.IsThrown)
                {
                    goldenDiscInvolved = true;
                }
            }
        }
        // Respawns are scheduled for golden-disc, king of the hill, unfinished tutorials, and
        // hide-and-seek during hiding or for seekers before the reveal; other cases wait for the
        // round logic.
        if (settings.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            gameManager.RespawnPlayer(this, HasGoldenDisc == HoldingGoldenDisc.IsHolding || HasGoldenDisc == HoldingGoldenDisc.IsThrown ? 1f : 0.5f);
        }
        else if (settings.matchType == SettingsManager.MatchType.KingOfTheHill)
        {
            gameManager.RespawnPlayer(this, 0.4f);
        }
        else if (!hasCompletedTutorial && Singleton<LevelManager>.Instance.level.isTutorialLevel)
        {
            gameManager.RespawnPlayer(this, 0.5f);
            playerInput.StartCoroutine(playerInput.ShowDashHint(1.5f, false));
        }
        else if (gameManager.IsInHidingPhase || IsSeeker && !gameManager.IsInRevealPhase)
        {
            gameManager.RespawnPlayer(this, 0.5f);
        }
        if (settings.MatchSettings.deadDiscsArePublic || settings.matchType == SettingsManager.MatchType.GoldenDisc)
        {
            for (int i = 0; i < thrownDiscs.Count; i++)
            {
                thrownDiscs[i].OwnerJustDied();
            }
        }
        // Combat deaths drop the golden disc where the holder fell; crushes, falls and
        // out-of-bounds deaths spawn a new one after 0.4 seconds.
        if (HasGoldenDisc == HoldingGoldenDisc.IsHolding)
        {
            switch (deathType)
            {
                case Actor.DeathType.disc:
                case Actor.DeathType.melee:
                case Actor.DeathType.explosion:
                case Actor.DeathType.teamkill:
                case Actor.DeathType.telefrag:
                case Actor.DeathType.fire:
                    DropDisc(velocityStored.normalized * 0.1f, false);
                    break;
                case Actor.DeathType.squished:
                case Actor.DeathType.fall:
                case Actor.DeathType.outofbounds:
                    gameManager.SpawnGoldenDisc(0.4f);
                    break;
            }
            HasGoldenDisc = HoldingGoldenDisc.No;
        }
        // Stopping the routine loses its reservation, so pendingDiscs goes back to zero.
        if (respawnDiscRoutine != null)
        {
            StopCoroutine(respawnDiscRoutine);
            pendingDiscs = 0;
        }
        // If this was the only time-immune player during slow motion, the time scale is reset.
        if (EnumExt.HasPowerup(activePowerup, PowerupType.TimeImmune) && Singleton<TimeKeeper>.Instance.slowMo)
        {
            bool noOtherTimeImmune = true;
            for (int i = 0; i < gameManager.players.Count; i++)
            {
                if (gameManager.players[i] != this && EnumExt.HasPowerup(gameManager.players[i].GetComponent<Player>().activePowerup, PowerupType.TimeImmune))
                {
                    noOtherTimeImmune = false;
                    break;
                }
            }
            if (noOtherTimeImmune)
            {
                Singleton<TimeKeeper>.Instance.ResetTimeScale();
            }
        }
        if (!Singleton<LevelManager>.Instance.level.isTutorialLevel || hasCompletedTutorial)
        {
            if (settings.matchType != SettingsManager.MatchType.GoldenDisc || goldenDiscInvolved)
            {
                Singleton<TimeKeeper>.Instance.SlowMoEffect(0.5f, 0.5f, 0.2f, false);
            }
        }
        StopTemporaryPowerups();
        if (IsShielded)
        {
            Singleton<AudioManager>.Instance.PlayOneShotAttached("event:/powerups/shield_off", gameObject);
        }
        StopShield();
        if (hasCreatedDecoy)
        {
            gameManager.KillDecoy(this);
        }
        if (deathType == Actor.DeathType.disc || deathType == Actor.DeathType.melee)
        {
            character.facialExpressionTimer = 0.2f;
            ToggleFire(false, false);
        }
        else if (deathType == Actor.DeathType.fire)
        {
            character.facialExpressionTimer = 0.2f;
            character.SetFacialExpression(FacialExpression.dead, 0.7f);
            ToggleFire(false, false);
        }
        else if (deathType == Actor.DeathType.squished || deathType == Actor.DeathType.explosion || deathType == Actor.DeathType.telefrag)
        {
            ToggleFire(false, false);
            character.SetFacialExpression(FacialExpression.dead, 0.7f);
            character.IsVisible = true;
        }
        else
        {
            ToggleFire(false, true);
            physicsCollider.enabled = false;
            character.IsVisible = false;
        }
        // A kill by a teammate is relabelled as a team kill for the stats below; the golden drop
        // above has already used the real cause.
        if (killer != this && killer is Player && !gameManager.AreOpponents(killer as Player, this) && settings.teamMatch)
        {
            deathType = Actor.DeathType.teamkill;
        }
        if (killer != null)
        {
            if (deathType == Actor.DeathType.squished)
            {
                metadata.SquishDeaths++;
            }
            Player killingPlayer = killer as Player;
            // Deaths count unless the player killed themself.
            if (killingPlayer == null || killingPlayer != this)
            {
                metadata.Deaths++;
            }
            if (killingPlayer != null)
            {
                switch (deathType)
                {
                    case Actor.DeathType.disc:
                        killingPlayer.metadata.ThrowKills++;
                        killingPlayer.RecordKill();
                        break;
                    case Actor.DeathType.explosion:
                        if (killingPlayer == this)
                        {
                            metadata.ExplosiveSuicides++;
                        }
                        else
                        {
                            killingPlayer.metadata.ExplosiveKills++;
                            killingPlayer.RecordKill();
                        }
                        break;
                    case Actor.DeathType.fall:
                        if (killer == this)
                        {
                            metadata.FallSuicides++;
                        }
                        else
                        {
                            if (killerType == Actor.KillerType.Push)
                            {
                                killingPlayer.metadata.PushKills++;
                                killingPlayer.RecordKill();
                            }
                            if (killingPlayer.IsDisarmed)
                            {
                                killingPlayer.metadata.KillsWhileDisarmed += 1f;
                            }
                        }
                        break;
                    case Actor.DeathType.teamkill:
                        metadata.TeamDeaths++;
                        killingPlayer.metadata.TeamKills++;
                        break;
                    case Actor.DeathType.melee:
                        killingPlayer.metadata.MeleeKills++;
                        break;
                    case Actor.DeathType.outofbounds:
                        if (killer == this)
                        {
                            if (Singleton<LevelManager>.Instance.levelBoundaryOwner == null)
                            {
                                metadata.OutOfBoundsSuicides++;
                            }
                        }
                        else
                        {
                            if (!IsFrozen)
                            {
                                killingPlayer.metadata.PushKills++;
                            }
                            if (killingPlayer.IsDisarmed)
                            {
                                killingPlayer.metadata.KillsWhileDisarmed += 1f;
                            }
                            killingPlayer.RecordKill();
                        }
                        character.anim.SetFloat("MoveSpeed", 0f);
                        break;
                    case Actor.DeathType.squished:
                        if (killer != this)
                        {
                            killingPlayer.metadata.SquishKills++;
                            killingPlayer.RecordKill();
                        }
                        break;
                    case Actor.DeathType.telefrag:
                        metadata.TeleportDeaths++;
                        killingPlayer.metadata.TeleportKills++;
                        killingPlayer.RecordKill();
                        break;
                    case Actor.DeathType.fire:
                        if (fireOwner != null && fireOwner is Player && (fireOwner as Player) != this)
                        {
                            killingPlayer.metadata.FireKills++;
                        }
                        break;
                }
                if (IsFrozen)
                {
                    killingPlayer.metadata.FrozenKills++;
                    Unfreeze();
                }
                if (killer != this)
                {
                    if (deathType == Actor.DeathType.disc)
                    {
                        // Only disc kills update the longest kill distance, measured between
                        // killer and victim.
                        if (killingPlayer.metadata.LongestKillDistance < (killingPlayer.transform.position - transform.position).magnitude)
                        {
                            killingPlayer.metadata.LongestKillDistance = (killer.transform.position - transform.position).magnitude;
                        }
                    }
                    if (killingPlayer.actorState == Actor.ActorState.Dead)
                    {
                        killingPlayer.metadata.KillsAfterDeath++;
                    }
                    if (EnumExt.HasPowerup(killingPlayer.activePowerup, PowerupType.ReverseInputs))
                    {
                        killingPlayer.metadata.KillsWhileBamboozled++;
                    }
                    if (EnumExt.HasPowerup(activePowerup, PowerupType.TimeImmune))
                    {
                        killingPlayer.metadata.TimeImmuneKills++;
                    }
                    if (EnumExt.HasPowerup(killingPlayer.activePowerup, PowerupType.TimeImmune))
                    {
                        killingPlayer.metadata.KillsWhileTimeImmune++;
                    }
                }
            }
        }
        // Stamping now delays the first skull by skullPFXDelay.
        timeOfLastSkullPFX = Singleton<TimeKeeper>.Instance.CurrentTime;
        if (deathType == Actor.DeathType.disc || deathType == Actor.DeathType.melee || deathType == Actor.DeathType.explosion || deathType == Actor.DeathType.teamkill)
        {
            Singleton<TimeKeeper>.Instance.FreezeFrame(0.1f);
        }
        if (!Singleton<LevelManager>.Instance.level.isTutorialLevel || hasCompletedTutorial)
        {
            // In golden-disc matches, or deathmatch with more than one left, the camera stops
            // following; with exactly one left it zooms in on the kill.
            if (settings.matchType == SettingsManager.MatchType.GoldenDisc || settings.matchType == SettingsManager.MatchType.DeathMatch && gameManager.OpponentsLeftStandingNow() > 1)
            {
                Singleton<Camera3D>.Instance.RemoveCameraTarget(transform, 1.5f);
            }
            else if (gameManager.OpponentsLeftStandingNow() == 1)
            {
                Singleton<Camera3D>.Instance.ZoomInOnKill(transform);
            }
        }
        // Without replay recording, the screenshot for the replay screen is taken at the last
        // kill.
        if (!settings.GameOptions.recordReplays && gameManager.OpponentsLeftStandingNow() == 1)
        {
            Singleton<UIManager>.Instance.SaveScreenshotToReplayScreen();
        }
    }

    /// <summary>
    /// Blame on another player expires after killerTimer, counted in player time, and then falls
    /// back to self with no timer.
    /// </summary>
    protected override void RunKillerTimer()
    {
        if (killer != this)
        {
            if (killerTimer > 0f)
            {
                killerTimer -= Time.deltaTime * timeScaler;
                return;
            }
            SetKiller(this, Actor.KillerType.Suicide, 0f);
            killerTimer = 0f;
        }
    }

    /// <summary>
    /// Turns the death collider on after the delay, used by Die.
    /// </summary>
    private IEnumerator EnableDeathColliderAfterDelay(float delay = 1f)
    {
        yield return new WaitForSeconds(delay);
        deathCollider.enabled = true;
    }

    /// <summary>
    /// Besides the base colliders, pickups, disarm and shield stop too.
    /// </summary>
    public override void DisableColliders()
    {
        base.DisableColliders();
        pickupCollider.enabled = false;
        IsDisarming = false;
        shieldCollider.enabled = false;
    }

    public override void DisableActor()
    {
        base.DisableActor();
        deathCollider.enabled = false;
    }

    public override void StartFall()
    {
        base.StartFall();
        StopAiming();
        character.SetFacialExpression(FacialExpression.panic, 0.7f);
        character.IsVisible = true;
    }

    protected override void FallSaved()
    {
        base.FallSaved();
        character.SetFacialExpression(FacialExpression.idle, 0.7f);
    }

    /// <summary>
    /// The shield rim is darker by 0.4 and more saturated by 0.2, the inner colour uses brightness
    /// 0.1, and the move-faster and seeker effects use full brightness.
    /// </summary>
    private void SetAppearanceColors(Color targetColor)
    {
        Renderer shieldRenderer = shield.GetComponent<Renderer>();
        HSBColor hsb = HSBColor.FromColor(targetColor);
        hsb.b -= 0.4f;
        hsb.s += 0.2f;
        shieldRenderer.material.SetColor("_RimColor", HSBColor.ToColor(hsb));
        hsb.b = 0.1f;
        shieldRenderer.material.SetColor("_InnerColor", HSBColor.ToColor(hsb));
        (character as CharacterPlayer).SetTeam(team);
        ParticleSystem.MainModule main = dashTrail.main;
        main.startColor = targetColor;
        main = illuminatePFX.main;
        main.startColor = targetColor;
        main = retrievePFX.GetComponent<ParticleSystem>().main;
        main.startColor = targetColor;
        hsb = HSBColor.FromColor(targetColor);
        hsb.b = 1f;
        main = moveFasterPFX.main;
        main.startColor = HSBColor.ToColor(hsb);
        main = seekerPFX.main;
        main.startColor = HSBColor.ToColor(hsb);
        // Reapplied last so the golden colour replaces the player colour on the trails while
        // holding the golden disc.
        ToggleGoldenDiscPFX();
    }

    /// <summary>
    /// Holding the golden disc colours trails and retrieve effects gold; subtracting 0.2 from alpha
    /// makes the trails slightly transparent.
    /// </summary>
    private void ToggleGoldenDiscPFX()
    {
        character.IsHoldingGoldenDisc = HasGoldenDisc == HoldingGoldenDisc.IsHolding;
        Color discColor = HasGoldenDisc == HoldingGoldenDisc.IsHolding ? Singleton<GameManager>.Instance.goldenDiscColor : character.Color;
        ParticleSystem.MainModule main = meleeTrailRight.main;
        main.startColor = discColor - new Color(0f, 0f, 0f, 0.2f);
        main = meleeTrailLeft.main;
        main.startColor = discColor - new Color(0f, 0f, 0f, 0.2f);
        main = controlledPFX.GetComponent<ParticleSystem>().main;
        main.startColor = discColor;
        main = retrievePFX.GetComponent<ParticleSystem>().main;
        main.startColor = discColor;
    }

    private void ResetOutOfBoundsEffect()
    {
    }

    private void StartOutOfBoundsEffect()
    {
        outOfBoundsArrow.Enable();
    }

    private void StopOutOfBoundsEffect()
    {
        outOfBoundsArrow.Disable();
        character.DangerEffect = 0f;
    }

    /// <summary>
    /// Leader tracking applies only to deathmatch with more than two players and bots.
    /// </summary>
    private void InitLeaderIcon()
    {
        if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch && Singleton<SettingsManager>.Instance.numBots + Singleton<SettingsManager>.Instance.numPlayers > 2)
        {
            isInTheLead = Singleton<GameManager>.Instance.IsLeadingPlayer(this);
        }
        else
        {
            isInTheLead = false;
        }
        UpdateLeaderIcon();
    }

    private void UpdateLeaderIcon()
    {
    }

    /// <summary>
    /// Needs a controller; the controller is removed, an AI added, and the player and bot counts
    /// moved.
    /// </summary>
    public void DropInAI()
    {
        if (playerInput.rewiredController == null)
        {
            return;
        }
        Destroy(playerInput.rewiredController);
        PlayerAI playerAI = gameObject.AddComponent<PlayerAI>();
        playerAI.InitPathSettings();
        playerAI.Init();
        Singleton<SettingsManager>.Instance.numPlayers--;
        Singleton<SettingsManager>.Instance.numBots++;
        // The pathfinding graph loads when the first bot appears.
        if (Singleton<SettingsManager>.Instance.numBots == 1)
        {
            Singleton<LevelManager>.Instance.LoadPathfindingGraph();
        }
        Wave(false);
        playerType = PlayerType.Bot;
        if (Singleton<SettingsManager>.Instance.GameOptions.xinput)
        {
            alertBar.ShowAlert(AlertBar.AlertType.Disconnected, 2f, 0f);
        }
    }

    /// <summary>
    /// A living player who drops in pushes nearby players and discs away and is briefly
    /// invulnerable; convention mode also shows the instructions.
    /// </summary>
    public void DropInPlayer()
    {
        if (actorState == Actor.ActorState.Alive)
        {
            if (Singleton<SettingsManager>.Instance.GameOptions.conventionMode)
            {
                UIMenuInstructions instructions = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Instructions) as UIMenuInstructions;
                if (instructions != null)
                {
                    Singleton<UIManager>.Instance.PushMenu(instructions, true);
                    instructions.ShowInstructionPanels(this);
                }
            }
            PushBackNearbyPlayersAndDiscs();
            Wave(false);
            StartCoroutine(TemporaryInvulnerability(timeImmuneDuration));
        }
        playerType = PlayerType.Human;
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.GroundSlam, transform.position, character.Color, transform);
        playerInput.StartVibration(0.5f, 0.5f);
        Singleton<TimeKeeper>.Instance.SlowMoEffect(0.5f, 0.1f, 0.2f, false);
        Singleton<CameraFX>.Instance.UpdateVignette(0.75f);
        if (Singleton<SettingsManager>.Instance.GameOptions.xinput)
        {
            alertBar.ShowAlert(AlertBar.AlertType.Joined, 3f, Singleton<SettingsManager>.Instance.GameOptions.conventionMode ? 0.5f : 0f);
        }
    }

    /// <summary>
    /// Also stops this player's revive and golden-disc loops.
    /// </summary>
    protected override void StopAllSoundLoops()
    {
        base.StopAllSoundLoops();
        if (reviveSFXInstance.isValid())
        {
            Singleton<AudioManager>.Instance.StopLooping(reviveSFXInstance, true);
        }
        if (goldenDiscAudioLoop.isValid())
        {
            Singleton<AudioManager>.Instance.StopLooping(goldenDiscAudioLoop, true);
        }
    }

    /// <summary>
    /// metadata collects the per-player stats counted throughout; WipeMetadata replaces it.
    /// </summary>
    [Header("Player analytics")]
    [SerializeField]
    public PlayerMetadata metadata = new PlayerMetadata();
    public List<MatchAward> awards = new List<MatchAward>();
    /// <summary>
    /// Discs this player has thrown that are still out; teleport, retrieve and orbit triggers read
    /// it.
    /// </summary>
    public List<Disc> thrownDiscs = new List<Disc>();
    /// <summary>
    /// Starts true; Init sets it false only on a fresh tutorial spawn.
    /// </summary>
    public bool hasCompletedTutorial = true;
    /// <summary>
    /// Last ten input directions while aiming, used to give the throw its spin.
    /// </summary>
    private Queue<Vector2> rotationQueue = new Queue<Vector2>();
    /// <summary>
    /// powerupHistory lists lasting powerups oldest first so StartPowerup can evict the oldest past
    /// the limit.
    /// </summary>
    [SerializeField]
    public List<PowerupType> powerupHistory = new List<PowerupType>();
    private int maxActivePowerups = 3;
    private float retrieveChargeDuration = 4f;
    private float hideFactor = 0.33f;

    /// <summary>
    /// Static, so these values are shared by every Player.
    /// </summary>
    private static float recentKillMaxTime = 1.2f;
    private static float discSpawnDistance = 0.75f;
    private static float goldenDiscPushbackRadius = 10f;
    private static float combatDelayAtStart = 1.2f;
    public static float outOfBoundsDuration = 3f;
    public static float disguiseStartDuration = 0.2f;
    private static float skullPFXDelay = 0.3f;

    /// <summary>
    /// Pairs a prop object with the type used to match level disguises.
    /// </summary>
    [System.Serializable]
    public class Disguise
    {
        public DisguiseType type;
        public GameObject gameObject;
    }

    /// <summary>
    /// Each type is a distinct power of two; this code compares them only by equality and Contains.
    /// </summary>
    public enum DisguiseType
    {
        None = 0,
        Rock = 1,
        StoneLantern = 2,
        Crate = 4,
        Pottery = 8,
        PotPlant = 16,
        Bamboo = 32,
        FlagMast = 64,
        PlinthBoomerang = 128,
        OnsenBucket = 256,
        OnsenStool = 512,
        TikiTorch = 1024,
        RockJungle = 4096,
        ShrubGreen = 8192,
        ShrubOrange = 16384,
        ShrubRed = 32768,
        TemplePillar = 65536,
    }

    /// <summary>
    /// Golden disc states: not held, in hand, thrown by this player, or dropped by them.
    /// </summary>
    public enum HoldingGoldenDisc
    {
        No = 0,
        IsHolding = 1,
        IsThrown = 2,
        IsDropped = 3,
    }
}
