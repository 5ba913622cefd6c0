using System.Collections;
using System.Collections.Generic;
using MonsterLove.StateMachine;
using UnityEngine;

/// <summary>
/// Overrides the AI base class's scoring hooks, state choice, action choice and movement primitives
/// for a Player actor.
/// </summary>
public class PlayerAI : AI {
	// Bot behaviour modifiers

	public float bravery = 1f; 
	/// <summary>
	/// Seconds after a player's last teleport during which BestObjectToAttack and
	/// BestObjectToThrowAt skip that player; SetDifficulty sets it from 1.5 on easy down to 0 on
	/// impossible.
	/// </summary>
	private float timeSinceLastTeleportThreshold = 1f; 
	/// <summary>
	/// Nearest thrown-disc distance recorded at the previous stuck check; Retrieving_Enter resets
	/// it to float.MaxValue so the first comparison, MaxValue minus any finite distance, is never
	/// under the 3-unit delta and cannot report stuck.
	/// </summary>
	private float closestRetrieveDistanceLastCheck = float.MaxValue; 
	/// <summary>
	/// Reused hit buffer for OverlapCircleNonAlloc in IsRevivingTeammate, so no array is allocated
	/// per frame; its length of 6 caps how many dead-player colliders one check can see.
	/// </summary>
	private Collider2D[] touchingDeadPlayers = new Collider2D[6]; 
	/// <summary>
	/// Hide-and-seek candidates, refilled by ChooseNewHideAndSeekTarget only when empty, with
	/// disguised obstacles and living players; TryToAttackHider removes each one it has searched,
	/// so an entry is not revisited until the list runs dry and is rebuilt.
	/// </summary>
	private List<GameObject> hideAndSeekPotentialTargets = new List<GameObject>(); 

	/// <summary>
	/// Selects which emulated button PushButtonDown, HoldButtonDown and ReleaseButtonUp act on.
	/// </summary>
	private enum ButtonType {
        dash,
        attack,
        throwdisc,
    }

    // Components

    private PlayerInput playerInput; 
	/// <summary>
	/// The actor cast to Player in Awake; the "as" cast gives null for any other actor type, and
	/// nearly every method here dereferences it.
	/// </summary>
	private Player player; 

	// Behaviour parameters

	public float gettingBearingsTimer; 
	/// <summary>
	/// Bearings period set per difficulty in SetDifficulty; gettingBearingsTimer counts down from a
	/// random 75 to 100 percent of it, and while the timer runs the bot reacts slower, is held in
	/// Wandering, halves its proximity attack chance and skips aimed attacks and throws.
	/// </summary>
	private float gettingBearingsDuration; 
	/// <summary>
	/// Either 1 or 0.05 by a coin flip; during the first 15 percent of the bearings period it
	/// multiplies moveDir, so half of bots crawl at first and half move normally.
	/// </summary>
	private float gettingBearingsSpeed; 
	/// <summary>
	/// Idle's countdown: positive while turning to face targetPosition, then between 0 and -1 while
	/// the bot stands still and re-evaluates every frame.
	/// </summary>
	private float standingInPlaceTimer; 

	/// <summary>
	/// Consecutive failed Dash calls; any successful dash or teleport resets it, and a count above
	/// 7 on a tracked attempt triggers FindSafePlaceToDash.
	/// </summary>
	private int unsafeDashAttempts; 
	/// <summary>
	/// How much closer the nearest thrown disc must come between stuck checks in
	/// AreRetrievingDiscsStuck.
	/// </summary>
	private const float minRetrieveDistanceDelta = 3f; 
	/// <summary>
	/// Minimum seconds between stuck samples; AreRetrievingDiscsStuck returns false without
	/// measuring if called sooner.
	/// </summary>
	private const float retrieveDistanceCheckDuration = 0.4f; 
	private float timeOfLastRetrieveDistanceCheck; 

	/// <summary>
	/// Set on press and cleared by ReleaseButtonUp one frame later; attackPressed stops a second
	/// attack press landing before the first has been released.
	/// </summary>
	private bool dashPressed;
    private bool attackPressed;
	/// <summary>
	/// The running hold-throw coroutine, kept so a new hold or an early release can stop it first;
	/// two live holds would fight over inputThrowHeld.
	/// </summary>
	private IEnumerator holdThrowDownRoutine; 

	/// <summary>
	/// Written only by IsRevivingTeammate as a side result, and read by Collecting_Update right
	/// after that call.
	/// </summary>
	private bool isTeammateAlmostRevived;

	protected override void Awake()
    {
        // Runs first so actor is available before it is cast to Player below.
        base.Awake();
        this.playerInput = base.GetComponent<PlayerInput>();
        this.player = (this.actor as Player);
    }

    public override void Init()
    {
        // aggressionMod is zeroed after the mod coroutine starts, and the coroutine waits one
        // second before its first write, so GetInterestOfVictim returns 0 for that first second
        // and the bot will not choose Attacking.
        base.Init();
        base.StartCoroutine(this.RandomiseInterestMods());
        this.aggressionMod = 0f;
        // Every bot starts a round wandering; ConsiderChangingState moves it on once the bearings
        // timer runs out.
        this.fsm.ChangeState(AI.AIState.Wandering, StateTransition.Safe);
        this.unsafeDashAttempts = 0;
		// Clears hide-and-seek candidates left over from a previous round so
		// ChooseNewHideAndSeekTarget rebuilds them from the current level.
		this.hideAndSeekPotentialTargets.Clear();
    }

	/// <summary>
	/// Writes reaction times, input delay, bearings length and teleport threshold per difficulty,
	/// then rolls the bearings speed and starting timer; lower numbers make a faster bot.
	/// </summary>
	protected override void SetDifficulty()
	{
		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
		case SettingsManager.BotDifficulty.easy:
			// Three reaction times per difficulty; GetRandomReactionTime picks one of them at
			// random each time.
			this.reactionTimes[0] = 0.6f;
			this.reactionTimes[1] = 0.7f;
			this.reactionTimes[2] = 0.85f;
			this.inputDelay = 0.3f;
			this.gettingBearingsDuration = 8f;
			this.timeSinceLastTeleportThreshold = 1.5f;
			break;

		case SettingsManager.BotDifficulty.medium:
			this.reactionTimes[0] = 0.41f;
			this.reactionTimes[1] = 0.52f;
			this.reactionTimes[2] = 0.63f;
			this.inputDelay = 0.25f;
			this.gettingBearingsDuration = 4f;
			this.timeSinceLastTeleportThreshold = 0.75f;
			break;

		case SettingsManager.BotDifficulty.hard:
			this.reactionTimes[0] = 0.1f;
			this.reactionTimes[1] = 0.25f;
			this.reactionTimes[2] = 0.35f;
			this.inputDelay = 0.2f;
			this.gettingBearingsDuration = 2f;
			this.timeSinceLastTeleportThreshold = 0.25f;
			break;

		case SettingsManager.BotDifficulty.impossible:
			this.reactionTimes[0] = 0.07f;
			this.reactionTimes[1] = 0.13f;
			this.reactionTimes[2] = 0.2f;
			this.inputDelay = 0.1f;
			this.gettingBearingsDuration = 0.1f;
			this.timeSinceLastTeleportThreshold = 0f;
			break;
		}

		// Golden disc and king of the hill shorten the bearings period by a third, e.g. medium 4 s
		// becomes 2.64 s.
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc || Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.KingOfTheHill)
		{
			this.gettingBearingsDuration *= 0.66f;
		}

		this.gettingBearingsSpeed = ((Chance.PercentageTrue(50f)) ? 1f : 0.05f);
		// The timer starts between 75 and 100 percent of the period, e.g. hard with 2 s gives 1.5
		// to 2 s of confusion.
		this.gettingBearingsTimer = this.gettingBearingsDuration * UnityEngine.Random.Range(0.75f, 1f);
	}

	/// <summary>
	/// Hands the player back from bot control: clears every input field so no move or held button
	/// survives, stops aiming, drops the path and any pending path request, then destroys the state
	/// machine runner and this component.
	/// </summary>
	public void RemoveComponent()
	{
		// Coroutines are stopped explicitly only when returning to the menu.
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Menu)
		{
			base.StopAllCoroutines();
		}

		this.playerInput.inputIsEnabled = false;
		this.playerInput.inputMove = Vector2.zero;
		this.playerInput.inputDash = false;
		this.playerInput.inputAttack = false;
		this.playerInput.inputThrow = false;
		this.playerInput.inputThrowHeld = false;
		this.playerInput.inputThrowIsBlocked = false;
		this.player.StopAiming();
		this.DestroyPath();
		this.seeker.CancelCurrentPathRequest();
		UnityEngine.Object.Destroy(base.GetComponent<StateMachineRunner>());
		UnityEngine.Object.Destroy(this);
	}

	/// <summary>
	/// Per-frame update: returns at once when dead, otherwise refreshes dash distance, diverting
	/// distance, move speed and interest levels, handles aiming and stuck retrieves, runs the base
	/// update and copies moveDir into the input, then may attack anyone pressed close.
	/// </summary>
	protected override void UpdateBehaviour()
	{
		// Check not dead

		if (this.fsm.State == AIState.Dead)
		{
			// Dead bots write no input here, which is why Dead_Enter zeroes the input itself.
			return;
		}

		// Check dash distance

		if (this.player.activePowerup.HasPowerup(PowerupType.MoveFaster))
		{
			// The MoveFaster powerup lengthens the distance the bot plans its dashes with.
			this.dashDistance = this.actor.dashDistance * 1.037037f;
		}
		else
		{
			this.dashDistance = this.actor.dashDistance;
		}

		// An armed bot diverts 3 units and an unarmed one 5.
		if (this.player.HasDiscs > 0)
		{
			this.divertingDistance = 3f;
		}
		else
		{
			this.divertingDistance = 5f;
		}

		// Check if discs retrieving are stuck

		if (this.playerInput.inputThrowHeld && this.player.retrieveCharge > 0.2f && this.AreRetrievingDiscsStuck())
		{
			// Because of && short-circuiting, the stuck check is only sampled while a retrieve is
			// held with charge over 0.2, so its timer advances only then; when stuck the hold is
			// released and a new state is chosen.
			this.StopHoldingThrow();
			this.ScanPointsOfInterest();
			this.ConsiderChangingState();
		}

		// Check move speed

		if (this.player.activePowerup.HasPowerup(PowerupType.MoveFaster))
		{
			// moveInputSpeed is a Lerp rate per second, e.g. at 20 and 60 fps each frame moves the
			// input a third of the way to the desired direction; MoveFaster doubles it.
			this.moveInputSpeed = 40f;
		}
		else
		{
			this.moveInputSpeed = 20f;
		}

		// Check in bounds and adjust nervousness accordingly

		if (Singleton<LevelManager>.Instance.IsInBounds(base.transform.position))
		{
			// In bounds, ambient interest stays low so targets can beat it; out of bounds it is
			// 2.75 times the mod, which favours Wandering, and nervousMod is forced to 0.5 every
			// frame so threats weigh less until the bot is back.
			this.ambientInterestLevel = 0.7f * this.ambientInterestMod;
		}
		else
		{
			this.ambientInterestLevel = 2.75f * this.ambientInterestMod;
			this.nervousMod = 0.5f;
		}

		// Rotate towards target
		if (this.player.IsAiming && this.victimTarget != null && this.CanISeeTarget(this.victimTarget))
		{
			// While aiming at a visible victim, the input is eased toward the victim so the throw
			// lines up.
			this.moveDir = Vector2.Lerp(this.playerInput.inputMove, (this.victimTarget.transform.position - base.transform.position).normalized, this.moveInputSpeed * Time.deltaTime);

			// Rotate away from threats when preparing to throw
			
			if (Singleton<SettingsManager>.Instance.botDifficulty > SettingsManager.BotDifficulty.easy) 
			{
				if (this.threatTarget != null)
				{
					// Above easy, a throw in preparation is released when a visible threat within
					// 1.1 attack radii, in line of sight, comes close after at least half the
					// action delay has passed.
					if ((this.threatTarget.transform.position - base.transform.position).magnitude < this.attackRadius * 1.1f && this.player.IsInLineOfSight(this.threatTarget.transform.position) && this.CanISeeTarget(this.threatTarget.GetComponent<Player>()) && this.actionTimer > this.actionDelay * 0.5f)
					{
						this.StopHoldingThrow();
					}
				}
			}
		}

		// Move like a derp while finding our bearings

		if (this.gettingBearingsTimer > 0f)
		{
			// The timer only counts down while positive; once at or below 0 the bearings effects
			// stop.
			this.gettingBearingsTimer -= Time.deltaTime;

			// Scaling applies only while more than 85 percent of the period remains, e.g. with a 4
			// s period only while the timer is above 3.4 s, so a start rolled at 3.2 s never slows
			// the bot.
			if (this.gettingBearingsTimer > this.gettingBearingsDuration * 0.85f)
			{
				this.moveDir *= this.gettingBearingsSpeed;
			}
		}

		// Update move direction & buttons

		base.UpdateBehaviour();

		// Copied after the base update so the input carries this frame's final move direction.
		this.playerInput.inputMove.x = this.moveDir.x;
		this.playerInput.inputMove.y = this.moveDir.y;

		// Check proximity to any enemies and try to attack

		float checkProximityChance = 90f;

		// Chance per frame of checking for a nearby enemy: easy 60, medium 70, hard 80, impossible
		// keeps 90; in hide and seek easy and medium never check and hard checks at 20.
		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
			case SettingsManager.BotDifficulty.easy:
				checkProximityChance = 60f;
				if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
				{
					checkProximityChance = 0f;
				}
				break;

			case SettingsManager.BotDifficulty.medium:
				checkProximityChance = 70f;
				if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
				{
					checkProximityChance = 0f;
				}
				break;

			case SettingsManager.BotDifficulty.hard:
				checkProximityChance = 80f;
				if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
				{
					checkProximityChance = 20f;
				}
				break;

			default:
				break;
		}

		// Stand flatfooted if still confused

		if (this.gettingBearingsTimer > 0f)
		{
			// Halved while getting bearings, e.g. hard drops from 80 to 40.
			checkProximityChance *= 0.5f;
		}

		// Unarmed bots only try this on impossible.
		if (this.player.HasDiscs > 0 || Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.impossible)
		{
			if (Chance.PercentageTrue(checkProximityChance) && this.actionTimer > this.actionDelay * 0.5f)
			{
				// Triggers on the first other player, whatever its team or state, within 2.2
				// collider radii; BestObjectToAttack then decides whether there is a valid target,
				// and the loop ends after that one player either way.
				for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
				{
					if (!(Singleton<GameManager>.Instance.players[i] == this.player) && (Singleton<GameManager>.Instance.players[i].transform.position - this.transform.position).magnitude < this.player.physicsColliderRadius * 2.2f)
					{
						if (!(this.BestObjectToAttack() != null))
						{
							break;
						}

						this.Attack();
						// Resetting the action timer stops TakeAction-style checks that wait on
						// actionDelay from firing again right away.
						this.actionTimer = 0f;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks one reaction time uniformly (the int Range excludes its max) and stretches it by the
	/// remaining bearings fraction, e.g. medium 0.52 s with 2 of 4 s left gives 0.52 × 1.5 = 0.78
	/// s.
	/// </summary>
	protected override float GetRandomReactionTime()
	{
		return this.reactionTimes[UnityEngine.Random.Range(0, this.reactionTimes.Length)] * (1f + Mathf.Clamp01(this.gettingBearingsTimer / this.gettingBearingsDuration));
	}
    #region Bot States

    /// <summary>
    /// Wandering has no target object: it walks to random points and re-evaluates at each one.
    /// </summary>
    private void Wandering_Enter()
	{
		UnityEngine.Debug.Log("Enter state wandering");
		this.targetObject = null;
		this.SetRandomTargetPos();
		this.CreatePath();
		this.SetStateChangeReluctance(1.25f, 1.5f);
	}

	private void Wandering_Update()
	{
		// During the seeking phase of hide and seek, state is re-evaluated every frame, which
		// sends hiders into Dead and keeps seekers hunting.
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && Singleton<GameManager>.Instance.IsInSeekingPhase)
		{
			this.ConsiderChangingState();
		}

		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// At each path end the bot looks around, may change state, then picks the next random
			// point.
			if (this.reachedEndOfPath)
			{
				this.ScanPointsOfInterest();
				this.ConsiderChangingState();
				this.SetRandomTargetPos();
				this.CreatePath();
			}

			// DashAcrossHazards is passed as the handler for the path end.
			this.MoveOnPath(new PathEndDelegate(this.DashAcrossHazards));
		}
	}

	private void Diverting_Enter()
	{
		UnityEngine.Debug.Log("Enter state diverting");
		// Uses whatever targetPosition the caller already set, such as a jittered point from
		// ApproachTargetFromNewAngle or a moving-floor point from OnPathComplete.
		this.CreatePath();
		this.SetStateChangeReluctance(2f, 1f);
	}

	private void Diverting_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			this.MoveOnPath();

			if (this.reachedEndOfPath)
			{
				// Going back to LastState resumes the state that was active before the detour.
				this.fsm.ChangeState(this.fsm.LastState, StateTransition.Safe);
			}
		}
	}

	private void Attacking_Enter()
	{
		UnityEngine.Debug.Log("Enter state attacking");
		// Releases any held retrieve so the bot is not stuck charging while it closes in.
		if (this.player.retrieveCharge > 0f)
		{
			this.StopHoldingThrow();
		}

		this.LocateTarget();
		this.CreatePath();
		// Sets the seeker's penalty for tag index 2 to 100 while attacking, changing how paths
		// through that tag are costed.
		this.seeker.tagPenalties[2] = 100;
		this.SetStateChangeReluctance(1.5f, 2.5f);
	}

	/// <summary>
	/// Re-plans toward the victim whenever the path ends or scanTimer passes scanDelay, and gives
	/// up the chase when the victim is gone or dead.
	/// </summary>
	private void Attacking_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			if (this.reachedEndOfPath || this.scanTimer > this.scanDelay)
			{
				this.scanTimer = 0f;

				if (this.victimTarget != null && this.victimTarget.actorState == Actor.ActorState.Alive)
				{
					this.ScanPointsOfInterest();
					this.ConsiderChangingState();

					// Below impossible, a victim hidden by plants is searched for through nearby
					// plants 95 percent of the time instead of being chased directly.
					if (Singleton<SettingsManager>.Instance.botDifficulty != SettingsManager.BotDifficulty.impossible && this.IsTargetHiddenByPlants(this.victimTarget) && Chance.PercentageTrue(95f))
					{
						// && binds tighter than ||, so this retargets when the current target
						// still exists and is not a plant, or whenever the path has ended.
						if (this.IsObjectStillThere(this.targetObject) && !this.targetObject.CompareTag("Plant") || this.reachedEndOfPath)
						{
							this.targetObject = this.NearbyPlant(this.victimTarget.transform.position);
							this.LocateTarget();
							this.CreatePath();
						}

						// From cover the bot lunges 70 percent of the time, provided it is armed
						// and the lunge is safe.
						if (Chance.PercentageTrue(70f) && this.player.IsHidden && this.player.IsLungeSafe(this.moveDir) && this.player.HasDiscs > 0)
						{
							this.Attack();
						}
					}
					else
					{
						// Otherwise the path goes straight at the victim.
						this.targetObject = this.victimTarget.gameObject;
						this.LocateTarget();
						this.CreatePath();
					}
				}
				else
				{
					// Marking the path ended and clearing both targets before wandering lets the
					// rescan choose a fresh state at once.
					this.reachedEndOfPath = true;
					this.victimTarget = null;
					this.targetObject = null;
					this.fsm.ChangeState(AIState.Wandering, StateTransition.Safe);
					this.ScanPointsOfInterest();
					this.ConsiderChangingState();
				}
			}

			// TryToAttack runs when the path ends.
			this.MoveOnPath(new PathEndDelegate(this.TryToAttack));
		}
	}

	private void Attacking_Exit()
	{
		// Leaving Attacking releases any throw held while aiming or charging so the button does
		// not stay down in the next state.
		if (this.playerInput.inputThrowHeld)
		{
			if (this.player.IsAiming || this.player.retrieveCharge > 0f)
			{
				this.StopHoldingThrow();
			}
		}
	}

	private void Collecting_Enter()
	{
		UnityEngine.Debug.Log("Enter state collecting");
		// If the target vanished before the state began, the bot re-evaluates instead of pathing
		// to nothing.
		if (this.IsObjectStillThere(this.targetObject))
		{
			this.LocateTarget();
			this.CreatePath();
		}
		else
		{
			this.ScanPointsOfInterest();
			this.ConsiderChangingState();
		}
	}

	private void Collecting_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// Next to a dead teammate the bot stands still when the revive is in its last second,
			// whatever the danger, or when no enemy within 5 units threatens the spot.
			if (this.IsRevivingTeammate())
			{
				if (this.isTeammateAlmostRevived || this.IsPositionSafeToStandStill(base.transform.position, 5f))
				{
					this.moveDir = Vector2.zero;
					return;
				}
			}

			// Returning here skips MoveOnPath for this frame, so the new path is followed from the
			// next one.
			if (this.reachedEndOfPath)
			{
				this.ScanPointsOfInterest();
				this.ConsiderChangingState();
				this.LocateTarget();
				this.CreatePath();
				return;
			}
			else
			{
				// DashTowardsDroppedDisc runs when the path ends.
				this.MoveOnPath(new PathEndDelegate(this.DashTowardsDroppedDisc));
			}
		}
	}

	/// <summary>
	/// Returns true when the bot overlaps a dead teammate; also sets isTeammateAlmostRevived, reset
	/// first so a value from an earlier frame cannot linger.
	/// </summary>
	private bool IsRevivingTeammate()
	{
		this.isTeammateAlmostRevived = false;

		// Only team matches with revives enabled can have revivable teammates.
		if (!Singleton<SettingsManager>.Instance.teamMatch || !Singleton<SettingsManager>.Instance.MatchSettings.teamRevives)
		{
			return false;
		}

		// Circle of the bot's own collider radius against the PlayerDeath layer only; at most 6
		// hits fit in the buffer.
		int hitCount = Physics2D.OverlapCircleNonAlloc(base.transform.position, this.player.physicsColliderRadius, this.touchingDeadPlayers, 1 << LayerMask.NameToLayer("PlayerDeath"));

		for (int i = 0; i < hitCount; i++)
		{
			// Skips colliders without a root and the bot's own hierarchy.
			if (!(this.touchingDeadPlayers[i].transform.root == null) && !(this.touchingDeadPlayers[i].transform.root == base.transform))
			{
				Player player = this.touchingDeadPlayers[i].transform.root.GetComponent<Player>();

				// Returns on the first dead teammate found; any others are not examined.
				if (player != null && player.team == this.player.team && player.actorState == Actor.ActorState.Dead)
				{
					// Almost revived means inside the last second, e.g. with a 3 s revive, a timer
					// above 2.
					if (player.reviveTimer > Actor.reviveDuration - 1f)
					{
						this.isTeammateAlmostRevived = true;
					}

					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// A position is unsafe when out of bounds, when an alive, armed, unfrozen enemy within
	/// detectEnemyRadius has line of sight to it, or, above easy, when a moving enemy explosive or
	/// multi disc within 17 units has a clear line to it.
	/// </summary>
	private bool IsPositionSafeToStandStill(Vector3 position, float detectEnemyRadius)
	{
		if (!Singleton<LevelManager>.Instance.IsInBounds(position))
		{
			return false;
		}

		for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
		{
			// Teammates, the bot itself, dead, disarmed and frozen enemies are ignored.
			if (!(Singleton<GameManager>.Instance.players[i] == this.player) && Singleton<GameManager>.Instance.players[i].team != this.player.team && Singleton<GameManager>.Instance.players[i].actorState == Actor.ActorState.Alive && !Singleton<GameManager>.Instance.players[i].IsDisarmed && !Singleton<GameManager>.Instance.players[i].IsFrozen)
			{
				if ((Singleton<GameManager>.Instance.players[i].transform.position - position).magnitude < detectEnemyRadius && Singleton<GameManager>.Instance.players[i].IsInLineOfSight(position))
				{
					UnityEngine.Debug.Log("An enemy is standing too close to my fallen comrade");

					return false;
				}
			}
		}

		if (Singleton<SettingsManager>.Instance.botDifficulty > SettingsManager.BotDifficulty.easy)
		{
			foreach (Disc disc in Singleton<GameManager>.Instance.activeDiscs)
			{
				if (!(disc.owner == null) && !(disc.owner == this.player) && disc.owner.team != this.player.team && disc.movement != Projectile.Movement.Dropped && (disc.discPowerup.HasPowerup(PowerupType.ExplosiveDisc) || disc.discPowerup.HasPowerup(PowerupType.MultiDisc)) && (disc.transform.position - position).magnitude < 17f)
				{
					// An unblocked raycast on the Obstacle layer means nothing shields the
					// position from that disc.
					if (!Physics2D.Raycast(position, (disc.transform.position - position).normalized, (disc.transform.position - position).magnitude, 1 << LayerMask.NameToLayer("Obstacle")))
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	private void Fleeing_Enter()
	{
		UnityEngine.Debug.Log("Enter state fleeing");
		// Fleeing drops any held throw and the old path before locating where to run.
		this.StopHoldingThrow();
		this.path = null;
		this.LocateTarget();
		this.CreatePath();
		this.SetStateChangeReluctance(1.5f, 1f);
	}

	private void Fleeing_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// At each path end the bot rescans, may change state, and otherwise plans a fresh
			// escape path.
			if (this.reachedEndOfPath)
			{
				this.ScanPointsOfInterest();
				this.ConsiderChangingState();
				this.LocateTarget();
				this.CreatePath();
			}

			this.MoveOnPath(new PathEndDelegate(this.DashAcrossHazards));
		}
	}

	/// <summary>
	/// Chooses how to get thrown discs back: sometimes just walking after them, teleporting to
	/// them, or walking to random points while holding the throw button to recall them.
	/// </summary>
	private void Retrieving_Enter()
	{
		// Easy plays fair 60 percent of the time, medium 80, hard and impossible always.
		float fairPlayChance = 100f;

		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
			case SettingsManager.BotDifficulty.easy:
				fairPlayChance = 60f;
				break;

			case SettingsManager.BotDifficulty.medium:
				fairPlayChance = 80f;
				break;

			default:
				break;
		}
		// Retrieve emptihanded sometimes

		if (!Chance.PercentageTrue(fairPlayChance) || this.player.isOutOfBounds)
		{
			// In this branch and the explosive one no hold starts here; Retrieving_Update starts
			// one later at a path end if discs are still out.
			this.targetObject = null;
			this.LocateTarget();
		}
		else if (this.player.activePowerup.HasPowerup(PowerupType.TeleportDisc) && this.player.IsItSafeToTeleport())
		{
			// Teleporting to the disc replaces walking, so a new path is planned from the new
			// position.
			this.player.Teleport();
			this.CreatePath();
		}
		else if (this.player.activePowerup.HasPowerup(PowerupType.ExplosiveDisc))
		{
			this.targetObject = null;
			this.LocateTarget();
		}
		else
		{
			// Randomise target slightly so that desired disc always changes first

			this.SetRandomTargetPos();
			this.CreatePath();

			// This might take a while...

			if (this.holdThrowDownRoutine != null)
			{
				// Stops an earlier hold so only one coroutine drives inputThrowHeld.
				base.StopCoroutine(this.holdThrowDownRoutine);
			}

			// Holds for up to 5 s; HoldButtonDown ends at once without holding if the input delay
			// has not passed since the last press.
			this.holdThrowDownRoutine = HoldButtonDown(ButtonType.throwdisc, 5f);
			base.StartCoroutine(this.holdThrowDownRoutine);
			// Restarts stuck tracking for this retrieve.
			this.closestRetrieveDistanceLastCheck = float.MaxValue;
			// max value for a float
			this.timeOfLastRetrieveDistanceCheck = Singleton<TimeKeeper>.Instance.CurrentTime;
		}
	}

	/// <summary>
	/// Wanders between random points while the discs come back, restarts a 3 to 4 s hold at a path
	/// end if none is active, and re-evaluates once every thrown disc is back.
	/// </summary>
	private void Retrieving_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			this.MoveOnPath();

			if (this.reachedEndOfPath)
			{
				// We've arrived at the disc, not really...

				this.SetRandomTargetPos();
				// Only the random point changes; the discs are still recalled by the throw hold,
				// not by walking to them.
				this.CreatePath();

				if (!this.playerInput.inputThrowHeld && this.player.thrownDiscs.Count > 0)
				{
					if (this.holdThrowDownRoutine != null)
					{
						base.StopCoroutine(this.holdThrowDownRoutine);
					}

					this.holdThrowDownRoutine = HoldButtonDown(ButtonType.throwdisc, UnityEngine.Random.Range(3f, 4f));
					base.StartCoroutine(this.holdThrowDownRoutine);
				}
			}

			// No thrown discs left means the retrieve is over.
			if (this.player.thrownDiscs.Count == 0)
			{
				this.ScanPointsOfInterest();
				this.ConsiderChangingState();
			}
		}
	}

	/// <summary>
	/// Samples at most every 0.4 s and reports stuck when the nearest thrown disc came less than 3
	/// units closer since the last sample, e.g. 12 then 10 gives 2 and is stuck, 12 then 8 gives 4
	/// and is not; moving away also counts as stuck.
	/// </summary>
	private bool AreRetrievingDiscsStuck()
	{
		if (this.player.thrownDiscs.Count == 0)
		{
			return false;
		}

		// Calls inside the interval neither sample nor move the stored distance.
		if (Singleton<TimeKeeper>.Instance.TimeSince(this.timeOfLastRetrieveDistanceCheck) < retrieveDistanceCheckDuration)
		{
			return false;
		}

		this.timeOfLastRetrieveDistanceCheck = Singleton<TimeKeeper>.Instance.CurrentTime;

		float closestDistance = float.MaxValue;

		for (int i = 0; i < this.player.thrownDiscs.Count; i++)
		{
			float newDist = (this.player.thrownDiscs[i].transform.position - base.transform.position).magnitude;

			if (newDist < closestDistance)
			{
				closestDistance = newDist;
			}
		}

		if (this.closestRetrieveDistanceLastCheck - closestDistance < minRetrieveDistanceDelta)
		{
			// The new distance is stored on both outcomes so the next sample compares against this
			// one.
			this.closestRetrieveDistanceLastCheck = closestDistance;
			return true;
		}

		this.closestRetrieveDistanceLastCheck = closestDistance;

		return false;
	}
	private void FlickingSwitch_Enter()
	{
		UnityEngine.Debug.Log("Enter state flicking switch");

		if (this.IsObjectStillThere(this.targetObject))
		{
			// Stands 1.25 to 2.5 units from the switch, offset against its up direction.
			this.targetPosition = this.targetObject.transform.position - this.targetObject.transform.up * UnityEngine.Random.Range(1.25f, 2.5f);
			this.CreatePath();
		}
		else
		{
			this.ScanPointsOfInterest();
			this.ConsiderChangingState();
		}

		// Tries at once in case the switch is already in reach.
		this.TryToHitSwitch();
	}

	private void FlickingSwitch_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// At a path end, a hazard dash is tried first, then the approach point is moved in to
			// 0.5 units from the switch, or the target relocated if the switch is gone, and the
			// path rebuilt.
			if (this.reachedEndOfPath)
			{
				if (!this.DashAcrossHazards())
				{
					this.ScanPointsOfInterest();
					this.ConsiderChangingState();
				}

				// Check switch again in case we moved onto a new alternate path

				if (this.IsObjectStillThere(this.targetObject))
				{
					this.targetPosition = this.targetObject.transform.position - this.targetObject.transform.up * 0.5f;
					UnityEngine.Debug.DrawLine(base.transform.position, this.targetPosition, Color.blue, 1f);
				}
				else
				{
					this.LocateTarget();
				}

				this.CreatePath();
			}
			else
			{
				// While walking, TryToHitSwitch runs when the path ends.
				this.MoveOnPath(new PathEndDelegate(this.TryToHitSwitch));
			}
		}
	}

	private void Seeking_Enter()
	{
		if (this.IsObjectStillThere(this.targetObject))
		{
			// Aims 1 to 2 units short of the target along the line from the bot, e.g. a target 10
			// units away gives a point 8 to 9 units away on the near side.
			this.targetPosition = this.targetObject.transform.position - (this.targetObject.transform.position - base.transform.position).normalized * UnityEngine.Random.Range(1f, 2f);
			this.CreatePath();
		}
		else
		{
			this.ScanPointsOfInterest();
			this.ConsiderChangingState();
		}

		UnityEngine.Debug.Log("Enter state seeking");
	}

	private void Seeking_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			if (this.reachedEndOfPath)
			{
				// Same pattern as switches: try a hazard dash, else re-evaluate, then recompute
				// the near-side point around the possibly moved target.
				if (!this.DashAcrossHazards())
				{
					this.ScanPointsOfInterest();
					this.ConsiderChangingState();
				}

				// New hiding place / new player position in case the original target moved

				if (this.IsObjectStillThere(this.targetObject))
				{
					this.targetPosition = this.targetObject.transform.position - (this.targetObject.transform.position - base.transform.position).normalized * UnityEngine.Random.Range(1f, 2f);

					UnityEngine.Debug.DrawLine(base.transform.position, this.targetPosition, Color.blue, 1f);
				}
				else
				{
					this.ScanPointsOfInterest();
					this.ConsiderChangingState();
				}

				this.CreatePath();
			}
			else
			{
				// TryToAttackHider runs when the path ends.
				this.MoveOnPath(new PathEndDelegate(this.TryToAttackHider));
			}
		}
	}

	private void Idle_Enter()
	{
		UnityEngine.Debug.Log("Enter state idle");

		this.moveDir = Vector2.zero;
		// Forcing reachedEndOfPath makes Idle_Update use its standing branch instead of following
		// a path.
		this.reachedEndOfPath = true;
		this.targetObject = null;
		// Gives one second of turning toward targetPosition before the bot starts re-evaluating.
		this.standingInPlaceTimer = 1f;
		this.SetStateChangeReluctance(1.5f, 1f);
	}

	private void Idle_Update()
	{
		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			// Standing branch: first turns and settles for the timer's second, then stands and
			// re-evaluates every frame.
			if (this.reachedEndOfPath)
			{
				if (this.standingInPlaceTimer <= 0f)
				{
					// The timer falls from 0 to -1 and is then reset to 0 unless dashing, so it
					// cycles in that range while the bot keeps scanning.
					if (this.standingInPlaceTimer > -1f) // Be careful of overflowing this timer someday
					{
						this.standingInPlaceTimer -= Time.deltaTime;
					}
					else if (!this.actor.IsDashing)
					{
						this.standingInPlaceTimer = 0f;
					}

					this.moveDir = Vector2.zero;
					this.ScanPointsOfInterest();
					this.ConsiderChangingState();
					return;
				}

				// A dot below 0.9 means facing more than about 26 degrees off the target, so the
				// bot creeps toward it at a tenth of full input to turn.
				if (Vector2.Dot(this.transform.up, (this.targetPosition - this.transform.position).normalized) < 0.9f)
				{
					this.moveDir = (this.targetPosition - this.transform.position).normalized * 0.1f;
				}
				else
				{
					// Once facing the target, the input is eased to zero at three times the normal
					// rate.
					this.moveDir = Vector2.Lerp(this.actor.inputMove, Vector2.zero, this.moveInputSpeed * 3f * Time.deltaTime);
				}

				this.standingInPlaceTimer -= Time.deltaTime;
				return;
			}

			// Follows a path when one is active, with DashAcrossHazards at its end.
			this.MoveOnPath(new PathEndDelegate(this.DashAcrossHazards));
		}
	}

	private void Dead_Enter()
	{
		UnityEngine.Debug.Log("Enter state dead");

		// The input is zeroed here because UpdateBehaviour returns early while Dead and would
		// never copy moveDir.
		this.moveDir = Vector2.zero;
		this.reachedEndOfPath = true;
		this.targetObject = null;

		if (this.playerInput != null)
		{
			this.playerInput.inputMove.x = this.moveDir.x;
			this.playerInput.inputMove.y = this.moveDir.y;
		}
	}
	#endregion // Bot states.

	/// <summary>
	/// After the base scan, sorts every other player, active disc and spawned powerup into victims,
	/// threats and desirables for the base ScanAs* calls.
	/// </summary>
	protected override void ScanPointsOfInterest()
	{
		base.ScanPointsOfInterest();

		foreach (Player player in Singleton<GameManager>.Instance.players)
		{
			if (!(player == this.actor))
			{
				bool areOpponents = Singleton<GameManager>.Instance.AreOpponents(player, this.actor);

				// A living opponent is scored both as a victim and as a threat.
				if (player.actorState == Actor.ActorState.Alive && areOpponents)
				{
					this.ScanAsVictim(player);
					this.ScanAsThreat(player.gameObject, AI.ThreatType.Player);
				}
				else if (Singleton<SettingsManager>.Instance.teamMatch &&
						 Singleton<SettingsManager>.Instance.MatchSettings.teamRevives &&
						 player.actorState == Actor.ActorState.Dead &&
						 !areOpponents &&
						 Singleton<SettingsManager>.Instance.botDifficulty > SettingsManager.BotDifficulty.easy)
				{
					// Dead teammates become desirables only with team revives on and difficulty
					// above easy.
					this.ScanAsDesirable(player.gameObject, AI.DesirableType.DeadTeammate);
				}
			}
		}

		for (int i = 0; i < Singleton<GameManager>.Instance.activeDiscs.Count; i++)
		{
			Disc disc = Singleton<GameManager>.Instance.activeDiscs[i];

			// Dropped discs are worth collecting; moving explosive or multi discs are threats;
			// other moving discs are skipped.
			if (disc.movement == Projectile.Movement.Dropped)
			{
				this.ScanAsDesirable(disc.gameObject, AI.DesirableType.DroppedDisc);
			}
			else if (disc.discPowerup.HasPowerup(PowerupType.ExplosiveDisc) || disc.discPowerup.HasPowerup(PowerupType.MultiDisc))
			{
				this.ScanAsThreat(disc.gameObject, AI.ThreatType.Explosive);
			}
		}

		for (int j = 0; j < Singleton<GameManager>.Instance.spawnedPowerups.Count; j++)
		{
			this.ScanAsDesirable(Singleton<GameManager>.Instance.spawnedPowerups[j], AI.DesirableType.Powerup);
		}
	}

	protected override float GetInterestOfDesire(GameObject desirable, AI.DesirableType desirableType)
	{
		// Proximity is 1.25 minus distance over the level diagonal, clamped to 0..1, e.g. with a
		// 100-unit diagonal, 50 units away gives 0.75 and anything within 25 units gives 1.
		float proximity = Mathf.Min(Mathf.Max(1.25f - Vector2.Distance(base.transform.position, desirable.transform.position) / Singleton<LevelManager>.Instance.level.box.size.magnitude, 0f), 1f);
		// A dead teammate scores up to 4, e.g. proximity 1 on a safe spot while armed; a spot
		// unsafe within 17 units cuts it to 0.8 and being disarmed cuts it tenfold.
		if (desirableType == AI.DesirableType.DeadTeammate)
		{
			// Teammates lying over a hazard or out of bounds are never worth reaching.
			if (Singleton<LevelManager>.Instance.IsPositionOverHazard(desirable.transform.position, this.player.physicsColliderRadius))
			{
				return 0f;
			}

			if (!Singleton<LevelManager>.Instance.IsInBounds(desirable.transform.position))
			{
				return 0f;
			}

			float disarmedFactor = 1f;

			if (this.player.IsDisarmed)
			{
				disarmedFactor = 0.1f;
			}

			float safetyFactor = 1f;

			if (!this.IsPositionSafeToStandStill(desirable.transform.position, 17f))
			{
				safetyFactor = 0.2f;
			}

			return proximity * safetyFactor * disarmedFactor * 4f;
		}

		if (desirableType == AI.DesirableType.Powerup)
		{
			Powerup powerup = desirable.GetComponent<Powerup>();

			// An unlocked ReverseInputs powerup is worth nothing; other powerups score proximity ×
			// 1.5 × greedyMod.
			if (powerup.powerupState == Powerup.PowerupState.Unlocked && powerup.power == PowerupType.ReverseInputs)
			{
				return 0f;
			}

			return proximity * 1.5f * this.greedyMod;
		}
		else if (desirableType == AI.DesirableType.DroppedDisc)
		{
			Disc disc = desirable.GetComponent<Disc>();

			// A dropped golden disc scores 100, far above every other interest.
			if (disc.IsGoldenDisc)
			{
				return 100f;
			}

			// Explosive or burning discs, and unowned discs over a hazard, are worth nothing.
			if (disc.discPowerup.HasPowerup(PowerupType.ExplosiveDisc) || disc.isBurning || (disc.DiscOwner == null && this.player.IsPositionOverHazard(disc.transform.position)))
			{
				return 0f;
			}

			// Counts the bot's own discs that are still flying or returning, since they will come
			// back to it.
			int discsInFlight = 0;

			for (int i = 0; i < this.player.thrownDiscs.Count; i++)
			{
				if (this.player.thrownDiscs[i].movement == Projectile.Movement.Controlled || this.player.thrownDiscs[i].movement == Projectile.Movement.Returning)
				{
					discsInFlight++;
				}
			}

			// Bail out if this disc will push player past disc limit

			if (this.player.HasDiscs + discsInFlight > 1)
			{
				// e.g. holding 1 with none in flight gives 1 and the disc is considered; holding 1
				// with one returning gives 2 and it scores 0.
				return 0f;
			}

			float ownerFactor = 1f;

			// Ownership weights: own disc 4; unowned or stealable discs 4 when disarmed, 3
			// normally, 0.5 out of bounds or while holding the golden disc; a disc owned by anyone
			// else when stealing is off stays at 1, or 0 if its owner is dead.
			if (disc.DiscOwner != null && disc.DiscOwner == this.player)
			{
				ownerFactor = 4f;
			}
			else if (disc.DiscOwner == null || Singleton<SettingsManager>.Instance.MatchSettings.canStealOpponentDiscs)
			{
				if (this.player.IsDisarmed)
				{
					ownerFactor = 4f;
				}
				else if (!Singleton<LevelManager>.Instance.IsInBounds(desirable.transform.position))
				{
					ownerFactor = 0.5f;

					// Out-of-bounds discs beyond 40 units in x or 30 in y are too far to chase.
					if (Mathf.Abs(desirable.transform.position.x) > 40f || Mathf.Abs(desirable.transform.position.y) > 30f)
					{
						return 0f;
					}
				}
				else if (this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding || this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsThrown)
				{
					ownerFactor = 0.5f;
				}
				else
				{
					ownerFactor = 3f;
				}
			}
			else if (disc.DiscOwner != null && disc.DiscOwner.actorState == Actor.ActorState.Dead)
			{
				return 0f;
			}

			// A disc owned by a non-opponent such as a teammate is left alone.
			if (disc.DiscOwner != null && disc.DiscOwner != this.player && !Singleton<GameManager>.Instance.AreOpponents(this.player, disc))
			{
				return 0f;
			}

			// e.g. own disc at proximity 0.75 with greedyMod 1 scores 3.
			return proximity * this.greedyMod * ownerFactor;
		}
		else
		{
			return 0f;
		}
	}

	/// <summary>
	/// Scores a possible victim as the product of several factors; null or destroyed players and a
	/// disarmed bot give 0.
	/// </summary>
	protected override float GetInterestOfVictim(Player otherPlayer)
	{
		if (otherPlayer)
		{
			if (this.player.IsDisarmed)
			{
				return 0f;
			}

			float goldenDiscFactor = 1f;

			if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc)
			{
				// In golden disc, whoever carries or has thrown the golden disc scores a flat 10.
				if (otherPlayer.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding || otherPlayer.HasGoldenDisc == Player.HoldingGoldenDisc.IsThrown)
				{
					return 10f;
				}

				// Carrying the golden disc with kills as victory doubles interest; not having it
				// halves interest.
				if (this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding && Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Kills)
				{
					goldenDiscFactor = 2f;
				}
				else if (this.player.HasGoldenDisc == Player.HoldingGoldenDisc.No)
				{
					goldenDiscFactor = 0.5f;
				}
			}

			float armamentFactor;

			// Disarmed victims weigh 1.2, victims with fewer or equal discs 1, better-armed ones
			// 0.8.
			if (otherPlayer.IsDisarmed)
			{
				armamentFactor = 1.2f;
			}
			else if (otherPlayer.HasDiscs < this.player.HasDiscs)
			{
				armamentFactor = 1f;
			}
			else if (otherPlayer.HasDiscs == this.player.HasDiscs)
			{
				armamentFactor = 1f;
			}
			else
			{
				armamentFactor = 0.8f;
			}

			// 1 for a victim ahead, falling to 0.8 for one directly behind.
			float facingFactor = Mathf.Min(Vector2.Dot((otherPlayer.transform.position - base.transform.position).normalized, base.transform.up) * 0.2f + 1f, 1f);
			float lineOfSightFactor = (this.actor.IsInLineOfSight(otherPlayer.transform.position)) ? 1.1f : 1f;
			float visibilityFactor = (this.CanISeeTarget(otherPlayer)) ? 1f : 0.25f;
			// 1.5 minus distance over the diagonal, floored at 0, so it ranges from 0 up to 1.5.
			float distanceFactor = Mathf.Min(Mathf.Max(1.5f - Vector2.Distance(base.transform.position, otherPlayer.transform.position) / Singleton<LevelManager>.Instance.level.box.size.magnitude, 0f), 2f);
			float frozenFactor = (otherPlayer.IsFrozen) ? 1.3f : 1f;

			float leaderFactor = 1f;

			if (Singleton<GameManager>.Instance.IsLeadingPlayer(otherPlayer))
			{
				// The leader is favoured more the closer they are to winning, e.g. 2 points left
				// gives 2.5 − 0.4 = 2.1, and 7 or more left gives the floor of 1.25.
				leaderFactor = 2.5f - Mathf.Min(Singleton<GameManager>.Instance.PointsLeftToWin(otherPlayer) * 0.2f, 1.25f);
			}

			// aggressionMod is 0 until RandomiseInterestMods first runs, so every victim scores 0
			// then.
			return facingFactor * lineOfSightFactor * armamentFactor * distanceFactor * this.aggressionMod * leaderFactor * visibilityFactor * goldenDiscFactor * frozenFactor;
		}

		return 0f;
	}

	/// <summary>
	/// Scores players, explosive discs and fire as threats, each scaled by nervousMod; any other
	/// threat type scores 0.
	/// </summary>
	protected override float GetInterestOfThreat(GameObject threat, AI.ThreatType threatType)
	{
		if (threatType == AI.ThreatType.Player)
		{
			Player threatPlayer = threat.GetComponent<Player>();
			float armamentFactor = 1f;

			if (threatPlayer.IsDisarmed || threatPlayer.IsFrozen)
			{
				// A disarmed or frozen enemy is no threat; an enemy with more discs than the bot
				// keeps armamentFactor 1 because no branch handles that case.
				armamentFactor = 0f;
			}
			else if (this.player.IsDisarmed)
			{
				// A disarmed bot fears armed enemies most at 5.25; an unarmed one 2; better armed
				// than the enemy 0.8.
				armamentFactor = 5.25f;
			}
			else if (this.player.HasDiscs == 0)
			{
				armamentFactor = 2f;
			}
			else if (threatPlayer.HasDiscs < this.player.HasDiscs)
			{
				armamentFactor = 0.8f;
			}
			else if (threatPlayer.HasDiscs == this.player.HasDiscs)
			{
				armamentFactor = 1f;
			}

			float onFireFactor = 1f;

			if (threatPlayer.isOnFire && !this.player.isOnFire)
			{
				// A burning enemy is five times as threatening unless the bot is burning too.
				onFireFactor = 5f;
			}

			// 0.4 for a threat straight ahead and 0.5 directly behind, so unseen-side threats
			// weigh slightly more.
			float facingFactor = -Vector2.Dot((threat.transform.position - base.transform.position).normalized, base.transform.up) * 0.05f + 0.45f;
			float visibilityFactor = (this.CanISeeTarget(threatPlayer)) ? 1f : 0.5f;
			float lineOfSightFactor = (this.player.IsInLineOfSight(threat.transform.position)) ? 1f : 0.6f;

			float aimingFactor = 1f;

			// Doubles when the threat is aiming and the bot lies within about 75 degrees of its
			// facing.
			if (threatPlayer.IsAiming && Vector2.Dot(threat.transform.up, (base.transform.position - threat.transform.position).normalized) > 0.25f)
			{
				aimingFactor = 2f;
			}

			// 1 minus twice distance over the diagonal, so a threat beyond half the diagonal
			// scores 0, e.g. 20 units on a 100-unit diagonal gives 0.6.
			float distanceFactor = Mathf.Max(1f - Vector2.Distance(base.transform.position, threat.transform.position) / Singleton<LevelManager>.Instance.level.box.size.magnitude * 2f, 0f);

			return facingFactor * lineOfSightFactor * armamentFactor * distanceFactor * this.nervousMod * aimingFactor * visibilityFactor * onFireFactor;
		}

		if (threatType == AI.ThreatType.Explosive)
		{
			// Explosive discs score a flat 6 × nervousMod when within 17 units and in sight,
			// otherwise 1 × nervousMod at any distance.
			if (this.player.IsInLineOfSight(threat.transform.position) && Vector2.Distance(base.transform.position, threat.transform.position) < 17f)
			{
				return 6f * this.nervousMod;
			}

			return 1f * this.nervousMod;
		}
		else
		{
			if (threatType != AI.ThreatType.Fire)
			{
				return 0f;
			}

			float distanceFactor = Mathf.Max(1f - Vector2.Distance(base.transform.position, threat.transform.position) / Singleton<LevelManager>.Instance.level.box.size.magnitude * 2f, 0f);

			// Fire farther than a quarter of the diagonal is ignored; nearer fire scores by
			// direction, 0 ahead to 1 behind.
			if (distanceFactor < 0.5f)
			{
				return 0f;
			}

			return (-Vector2.Dot((threat.transform.position - base.transform.position).normalized, base.transform.up) * 0.5f + 0.5f) * distanceFactor * this.nervousMod;
		}
	}

	/// <summary>
	/// Chooses the next state. Hide and seek has its own rules and always returns; otherwise the
	/// tutorial, bearings, then the highest of desire, victim and threat, each having to beat the
	/// other two, ambient interest and reluctance by a strict comparison, so ties change nothing.
	/// </summary>
	protected override void ConsiderChangingState()
	{
		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
		{
			if (this.player.IsSeeker)
			{
				// Seekers wait until play has started and the hiding phase is over.
				if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing || Singleton<GameManager>.Instance.IsInHidingPhase)
				{
					return;
				}

				// An armed seeker no longer needs the disc it was collecting.
				if (this.fsm.State == AI.AIState.Collecting && this.player.HasDiscs > 0)
				{
					this.targetObject = null;
				}

				// An unarmed seeker with discs out goes after its first thrown disc.
				if (this.player.HasDiscs == 0 && this.player.thrownDiscs.Count > 0)
				{
					this.desireTarget = this.player.thrownDiscs[0].gameObject;
					this.targetObject = this.desireTarget;

					if (this.fsm.LastState != AI.AIState.Retrieving && 
						!this.player.activePowerup.HasPowerup(PowerupType.ExplosiveDisc) && 
						!this.player.isOutOfBounds && 
						this.player.IsDisarmed && 
						this.player.thrownDiscs.Count > 0 && 
						this.targetObject.CompareTag("Disc") && 
						this.player.IsInLineOfSight(this.targetObject.transform.position))
					{
						// Precedence groups this as (far and (a 10 or 33 percent roll or the disc
						// out of bounds)) or a dash toward it being unsafe; then retrieving is
						// chosen only if the threat is under half the desire.
						if ((this.targetObject.transform.position - base.transform.position).magnitude > this.dashDistance * 2f &&
							(Chance.PercentageTrue((this.player.GetBotDifficultySetting() == SettingsManager.BotDifficulty.easy) ? 10f : 33f) || !Singleton<LevelManager>.Instance.IsInBounds(this.targetObject.transform.position)) ||
							!this.player.IsDashSafe(this.targetObject.transform.position - base.transform.position, true, true, true, true))
						{
							if (this.bestThreatSoFar < this.bestDesireSoFar * 0.5f)
							{
								this.fsm.ChangeState(AI.AIState.Retrieving, StateTransition.Safe);
								return;
							}
						}
					}

					this.fsm.ChangeState(AI.AIState.Collecting, StateTransition.Safe);
					return;
				}

				// New enemies...

				foreach (Player player in Singleton<GameManager>.Instance.players)
				{
					// Any other living player that moves is taken as a revealed hider and attacked
					// at once, first in list order.
					if (!(player == this.player) && player.actorState == Actor.ActorState.Alive && player.velocity.magnitude > 0f)
					{
						this.victimTarget = player;
						this.targetObject = this.victimTarget.gameObject;
						this.fsm.ChangeState(AI.AIState.Attacking, StateTransition.Safe);
						return;
					}
				}

				// Check if there's nowhere to move

				if (this.targetObject == null)
				{
					// With nothing to search, a new hiding spot or player is chosen; the bot seeks
					// only if one was found.
					this.ChooseNewHideAndSeekTarget();
				}

				if (this.targetObject != null)
				{
					this.fsm.ChangeState(AI.AIState.Seeking, StateTransition.Safe);
				}
			}
			else
			{
				if (Singleton<GameManager>.Instance.IsInSeekingPhase)
				{
					// Hiders enter Dead during the seeking phase, so UpdateBehaviour stops
					// steering them and they stay still.
					this.fsm.ChangeState(AI.AIState.Dead, StateTransition.Safe);
					return;
				}

				if (Singleton<GameManager>.Instance.IsInHidingPhase)
				{
					this.fsm.ChangeState(AI.AIState.Wandering, StateTransition.Safe);
				}
			}

			return;
		}

		// On tutorial levels before completion, 66 percent of calls send the bot to the nearest
		// switch in line of sight.
		if (Singleton<LevelManager>.Instance.level.isTutorialLevel && !this.player.hasCompletedTutorial && Chance.PercentageTrue(66f))
		{
			this.targetObject = null;
			float closestDistance = float.MaxValue;

			for (int i = 0; i < Singleton<LevelManager>.Instance.level.allSwitches.Length; i++)
			{
				if ((base.transform.position - Singleton<LevelManager>.Instance.level.allSwitches[i].transform.position).magnitude < closestDistance && this.player.IsInLineOfSight(Singleton<LevelManager>.Instance.level.allSwitches[i].transform.position))
				{
					this.targetObject = Singleton<LevelManager>.Instance.level.allSwitches[i].gameObject;
					closestDistance = (base.transform.position - Singleton<LevelManager>.Instance.level.allSwitches[i].transform.position).magnitude;
				}
			}

			if (this.targetObject != null)
			{
				this.fsm.ChangeState(AI.AIState.FlickingSwitch, StateTransition.Safe);
				return;
			}
		}

		// Below impossible, a bot still getting its bearings is held in Wandering.
		if (this.gettingBearingsTimer > 0.1f && Singleton<SettingsManager>.Instance.botDifficulty != SettingsManager.BotDifficulty.impossible)
		{
			this.fsm.ChangeState(AI.AIState.Wandering, StateTransition.Safe);
			return;
		}

		// Desire also needs more than one opponent standing and a target at least one waypoint
		// distance away, so the bot does not switch to a target it is already on.
		if (this.bestDesireSoFar > this.bestVictimSoFar && this.bestDesireSoFar > this.bestThreatSoFar && this.bestDesireSoFar > this.ambientInterestLevel && this.bestDesireSoFar > this.stateChangeReluctance && Singleton<GameManager>.Instance.OpponentsLeftStandingNow() > 1 && this.desireTarget != null && Vector2.Distance(this.desireTarget.transform.position, base.transform.position) >= this.nextWaypointDistance)
		{
			this.targetObject = this.desireTarget;

			// Same retrieve-or-collect choice as for seekers: a disarmed bot whose visible thrown
			// disc is far or unsafe to dash to recalls it instead of walking.
			if (this.fsm.LastState != AI.AIState.Retrieving &&
				!this.player.activePowerup.HasPowerup(PowerupType.ExplosiveDisc) &&
				!this.player.isOutOfBounds &&
				this.player.IsDisarmed &&
				this.player.thrownDiscs.Count > 0 &&
				this.targetObject.CompareTag("Disc") &&
				this.player.IsInLineOfSight(this.targetObject.transform.position))
			{
				if ((this.targetObject.transform.position - base.transform.position).magnitude > this.dashDistance * 2f &&
					(Chance.PercentageTrue((this.player.GetBotDifficultySetting() == SettingsManager.BotDifficulty.easy) ? 10f : 33f) || !Singleton<LevelManager>.Instance.IsInBounds(this.targetObject.transform.position)) ||
					!this.player.IsDashSafe(this.targetObject.transform.position - base.transform.position, true, true, true, true))
				{
					if (this.bestThreatSoFar < this.bestDesireSoFar * 0.5f)
					{
						this.fsm.ChangeState(AI.AIState.Retrieving, StateTransition.Safe);
						return;
					}
				}
			}

			this.fsm.ChangeState(AI.AIState.Collecting, StateTransition.Safe);
			return;
		}

		if (this.bestVictimSoFar > this.bestDesireSoFar && this.bestVictimSoFar > this.bestThreatSoFar && this.bestVictimSoFar > this.ambientInterestLevel && this.bestVictimSoFar > this.stateChangeReluctance)
		{
			this.targetObject = this.victimTarget.gameObject;

			// Victims hidden by plants are approached through a nearby plant.
			if (this.IsTargetHiddenByPlants(this.victimTarget))
			{
				this.targetObject = this.NearbyPlant(this.victimTarget.transform.position);
			}

			this.fsm.ChangeState(AI.AIState.Attacking, StateTransition.Safe);
			return;
		}

		if (this.bestThreatSoFar > this.bestDesireSoFar && this.bestThreatSoFar > this.bestVictimSoFar && this.bestThreatSoFar > this.ambientInterestLevel && this.bestThreatSoFar > this.stateChangeReluctance)
		{
			// When already fleeing, the threat target is replaced only 33 percent of the time, so
			// flight direction stays steadier.
			if (this.fsm.State != AI.AIState.Fleeing || Chance.PercentageTrue(33f))
			{
				this.targetObject = this.threatTarget;
			}

			this.fsm.ChangeState(AI.AIState.Fleeing, StateTransition.Safe);
			return;
		}

		// With nothing standing out, the bot wanders if ambient interest beats reluctance;
		// otherwise the state is unchanged.
		if (this.ambientInterestLevel > this.stateChangeReluctance)
		{
			this.fsm.ChangeState(AI.AIState.Wandering, StateTransition.Safe);
		}
	}

	private void ChooseNewHideAndSeekTarget()
	{
		// Candidates are rebuilt only when the list is empty: active, disguised obstacles that are
		// in bounds and not over a hazard, then every other living player.
		if (this.hideAndSeekPotentialTargets.Count == 0)
		{
			for (int i = 0; i < Singleton<LevelManager>.Instance.level.allInteractiveObstacles.Length; i++)
			{
				InteractiveObstacle interactiveObstacle = Singleton<LevelManager>.Instance.level.allInteractiveObstacles[i];

				if (interactiveObstacle != null && interactiveObstacle.gameObject.activeSelf && interactiveObstacle.disguiseType != InteractiveObstacle.DisguiseType.None && Singleton<LevelManager>.Instance.IsInBounds(interactiveObstacle.gameObject.transform.position) && !Singleton<LevelManager>.Instance.IsPositionOverHazard(interactiveObstacle.transform.position, 0.5f))
				{
					this.hideAndSeekPotentialTargets.Add(interactiveObstacle.gameObject);
				}
			}

			foreach (Player player in Singleton<GameManager>.Instance.players)
			{
				if (!(player == this.player) && player.actorState == Actor.ActorState.Alive)
				{
					this.hideAndSeekPotentialTargets.Add(player.gameObject);
				}
			}
		}

		// Easy picks at random half the time, others a third; otherwise the pick must be within
		// throw radius.
		if (Chance.PercentageTrue((this.player.GetBotDifficultySetting() == SettingsManager.BotDifficulty.easy) ? 50f : 33f))
		{
			this.ChooseHideAndSeekTargetAtRandom();
			return;
		}

		this.ChooseHideAndSeekTargetNearby(this.throwRadius);
	}

	/// <summary>
	/// A visible living player is chosen outright; otherwise the list is walked in a ring from a
	/// random start for the first non-null obstacle, or living player when players are not avoided.
	/// </summary>
	private void ChooseHideAndSeekTargetAtRandom()
	{
		if (this.hideAndSeekPotentialTargets.Count > 0)
		{
			foreach (Player player in Singleton<GameManager>.Instance.players)
			{
				if (!(player == this.player) && player.actorState == Actor.ActorState.Alive && this.CanISeeTarget(player))
				{
					this.targetObject = player.gameObject;
					return;
				}
			}

			bool avoidPlayers = this.AvoidPlayersWhenChoosingHideAndSeekTargets();
			int startIndex = UnityEngine.Random.Range(0, this.hideAndSeekPotentialTargets.Count);
			// Fallback if no entry qualifies: the random start entry stays chosen even if it is a
			// player or null.
			this.targetObject = this.hideAndSeekPotentialTargets[startIndex];

			for (int i = 0; i < this.hideAndSeekPotentialTargets.Count; i++)
			{
				// Wraps around, e.g. 5 entries starting at 3 visits 3, 4, 0, 1, 2.
				int index = (i + startIndex) % this.hideAndSeekPotentialTargets.Count;

				if (!(this.hideAndSeekPotentialTargets[index] == null) && (!this.hideAndSeekPotentialTargets[index].CompareTag("Player") || (!avoidPlayers && this.hideAndSeekPotentialTargets[index].GetComponent<Player>().actorState == Actor.ActorState.Alive)))
				{
					this.targetObject = this.hideAndSeekPotentialTargets[index];
					return;
				}
			}
		}
	}

	/// <summary>
	/// Like the random choice, but an entry must also be within radius of the bot.
	/// </summary>
	private void ChooseHideAndSeekTargetNearby(float radius)
	{
		if (this.hideAndSeekPotentialTargets.Count > 0)
		{
			foreach (Player player in Singleton<GameManager>.Instance.players)
			{
				if (!(player == this.player) && player.actorState == Actor.ActorState.Alive && this.CanISeeTarget(player))
				{
					this.targetObject = player.gameObject;
					return;
				}
			}

			bool avoidPlayers = this.AvoidPlayersWhenChoosingHideAndSeekTargets();
			int startIndex = UnityEngine.Random.Range(0, this.hideAndSeekPotentialTargets.Count);
			this.targetObject = this.hideAndSeekPotentialTargets[startIndex];

			for (int i = 0; i < this.hideAndSeekPotentialTargets.Count; i++)
			{
				int index = (i + startIndex) % this.hideAndSeekPotentialTargets.Count;

				if (!(this.hideAndSeekPotentialTargets[index] == null))
				{
					if (this.hideAndSeekPotentialTargets[index].CompareTag("Player"))
					{
						if (avoidPlayers)
						{
							continue;
						}
						else
						{
							Player hiderPlayer = this.hideAndSeekPotentialTargets[index].GetComponent<Player>();

							// A player entry is skipped only if it has a Player component and is
							// not alive.
							if (hiderPlayer != null && hiderPlayer.actorState != Actor.ActorState.Alive)
							{
								continue;
							}
						}
					}

					// If no entry is in range, the target stays at the random pick.
					if (!((this.hideAndSeekPotentialTargets[index].transform.position - base.transform.position).magnitude > radius))
					{
						this.targetObject = this.hideAndSeekPotentialTargets[index];
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Decides whether seekers ignore player entries and only search hiding spots, loosening as
	/// seek attempts are used up.
	/// </summary>
	private bool AvoidPlayersWhenChoosingHideAndSeekTargets()
	{
		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
			case SettingsManager.BotDifficulty.easy:
				// Easy always searches spots only.
				return true;

			case SettingsManager.BotDifficulty.medium:
				// Medium avoids players while attempts exceed players minus one, e.g. with 4
				// players only while more than 3 remain.
				if (this.player.seekAttemptsRemaining > Singleton<GameManager>.Instance.players.Count - 1)
				{
					return true;
				}

				break;

			case SettingsManager.BotDifficulty.hard:
				// Hard avoids players while more than 80 percent of attempts remain, e.g. 9 or 10
				// of 10; impossible never avoids them.
				if (this.player.seekAttemptsRemaining > Singleton<GameManager>.Instance.GetNumSeekAttempts() * 0.8f)
				{
					return true;
				}
				break;

			default:
				break;
		}

		return false;
	}

	/// <summary>
	/// Picks the bot's action for this decision tick from a priority list; most successful actions
	/// return so only one happens.
	/// </summary>
	protected override void TakeAction()
	{
		// Easy skips a quarter of its decision ticks.
		if (Singleton<SettingsManager>.Instance.botDifficulty < SettingsManager.BotDifficulty.medium && Chance.PercentageTrue(25f))
		{
			return;
		}

		// Above easy a frozen bot presses attack 66 percent of the time; this does not return, so
		// other actions can follow.
		if (this.actor.IsFrozen && Singleton<SettingsManager>.Instance.botDifficulty > SettingsManager.BotDifficulty.easy && Chance.PercentageTrue(66f))
		{
			this.PushButtonDown(ButtonType.attack);
		}

		if (this.fsm.State == AI.AIState.FlickingSwitch && this.TryToHitSwitch())
		{
			return;
		}

		// When seeking with the target within attack radius and within about 78 degrees of facing,
		// 40 percent of ticks attack the hiding spot.
		if (this.fsm.State == AI.AIState.Seeking && (this.targetObject.transform.position - base.transform.position).magnitude <= this.attackRadius)
		{
			if (Vector2.Dot((this.targetObject.transform.position - base.transform.position).normalized, base.transform.up) > 0.2f && Chance.PercentageTrue(40f))
			{
				this.TryToAttackHider();
				return;
			}
		}

		if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek && (this.fsm.State == AI.AIState.Attacking || this.fsm.State == AI.AIState.Seeking))
		{
			// In hide and seek, the first living player within half attack radius and in front is
			// attacked.
			for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
			{
				if (!(Singleton<GameManager>.Instance.players[i] == this.player) && Singleton<GameManager>.Instance.players[i].actorState == Actor.ActorState.Alive)
				{
					if ((Singleton<GameManager>.Instance.players[i].transform.position - base.transform.position).magnitude <= this.attackRadius * 0.5f)
					{
						if (Vector2.Dot((Singleton<GameManager>.Instance.players[i].transform.position - base.transform.position).normalized, base.transform.up) > 0.2f)
						{
							Singleton<GameManager>.Instance.players[i].RotateSnapTo((Singleton<GameManager>.Instance.players[i].transform.position - base.transform.position).normalized);
							this.Attack();
							return;
						}
					}
				}
			}
		}

		// Seekers take no other actions.
		if (this.fsm.State == AI.AIState.Seeking)
		{
			return;
		}

		GameObject blockTarget = this.BestObjectToBlock();

		if (blockTarget != null)
		{
			// A block is taken 20, 50, 75 or 90 percent of the time from easy to impossible.
			if ((Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.easy && Chance.PercentageTrue(20f)) || (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.medium && Chance.PercentageTrue(50f)) || (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.hard && Chance.PercentageTrue(75f)) || (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.impossible && Chance.PercentageTrue(90f)))
			{
				this.Block(blockTarget);
				return;
			}
		}

		GameObject attackTarget = this.BestObjectToAttack();
		// Unarmed medium bots attack only 45 percent and unarmed easy bots never, unless attacking
		// or holding the golden disc, which always attack.
		float attackChance = 90f;

		if (this.player.HasDiscs == 0 && Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.medium)
		{
			attackChance = 45f;
		}
		else if (this.player.HasDiscs == 0 && Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.easy)
		{
			attackChance = 0f;
		}

		// No attacks or throws while getting bearings.
		if (attackTarget != null && this.gettingBearingsTimer <= 0f)
		{
			if (this.fsm.State == AI.AIState.Attacking || this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding || Chance.PercentageTrue(attackChance))
			{
				this.Attack();
				return;
			}
		}

		GameObject throwTarget = this.BestObjectToThrowAt();

		if (throwTarget != null && this.gettingBearingsTimer <= 0f)
		{
			// Outside Attacking, throws happen 75 percent of the time.
			if (this.fsm.State == AI.AIState.Attacking || Chance.PercentageTrue(75f))
			{
				if (this.player.HasDiscs > 1)
				{
					this.actionDelay *= 2f; // so that the bot waits with holding the disc
				}

				this.Throw(throwTarget);
				return;
			}
		}

		// Aiming a long throw has a chance of 4 × (1 + the difficulty's integer value) percent and
		// only applies to an armed bot attacking a known victim.
		if (this.player.HasDiscs > 0 && this.gettingBearingsTimer <= 0f && !this.playerInput.inputThrowHeld && Chance.PercentageTrue(4f * (1 + (int)Singleton<SettingsManager>.Instance.botDifficulty)) && this.fsm.State == AI.AIState.Attacking && this.victimTarget != null)
		{
			// The victim must be visible and beyond half the throw radius.
			if ((this.victimTarget.transform.position - base.transform.position).magnitude > this.throwRadius * 0.5f && this.CanISeeTarget(this.victimTarget))
			{
				// In golden disc, when neither side has the golden disc, 75 percent of these
				// throws are skipped.
				if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || this.victimTarget.HasGoldenDisc != Player.HoldingGoldenDisc.No || this.player.HasGoldenDisc != Player.HoldingGoldenDisc.No || !Chance.PercentageTrue(75f))
				{
					if (this.AimDisc(1f))
					{
						return;
					}
				}
			}
		}

		// Impossible bots skip the dash options 30 percent of the time.
		if (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.impossible && Chance.PercentageTrue(30f))
		{
			return;
		}

		// Looks half a dash ahead for a teleportal.
		this.raycastHit = Physics2D.Raycast(base.transform.position, base.transform.up, this.dashDistance * 0.5f, 1 << LayerMask.NameToLayer("Teleportal"));

		// 50 percent of the time the bot dashes into a teleportal marked safe for AIs and in
		// sight.
		if (!this.player.IsDashing && this.raycastHit && Chance.PercentageTrue(50f) && this.raycastHit.collider.GetComponent<Teleportal>().isSafeForAIs && this.actor.IsInLineOfSight(this.raycastHit.point))
		{
			if (this.Dash(this.player.lastRotation, false, true, true, true))
			{
				this.reasonForLastDash = "PlayerAI.cs:903 - dashed through teleportal";
				return;
			}
		}

		// When the target is in sight but unreachable by path and a hazard lies half a dash toward
		// it, 60 percent of ticks dash straight at it.
		if (!this.player.IsDashing && Chance.PercentageTrue(60f) && this.player.IsInLineOfSight(this.targetPosition) && !this.IsTargetPathable() && this.actor.IsPositionTouchingHazard(base.transform.position + (this.targetPosition - base.transform.position).normalized * this.dashDistance * 0.5f))
		{
			if (this.Dash((this.targetPosition - base.transform.position).normalized, true, false, false))
			{
				this.reasonForLastDash = "PlayerAI.cs:865 - dashed towards target because hazard in the way";
				return;
			}
		}

		// Out-of-bounds recovery when the path left, pathLength times the unwalked waypoint
		// fraction, exceeds velocityStored × fixedDeltaTime × outOfBoundsTimer, e.g. 40 units with
		// 5 of 20 waypoints done leaves 30; only for Wandering or Attacking, and only 25 percent
		// of the time on hard and impossible.
		if (this.player.isOutOfBounds && this.path != null && this.pathLength * (1f - Mathf.Clamp01((float)this.currentWaypoint / (float)this.path.vectorPath.Count)) > this.player.velocityStored.magnitude * Time.fixedDeltaTime * this.player.outOfBoundsTimer && (this.fsm.State == AI.AIState.Wandering || this.fsm.State == AI.AIState.Attacking) && (Singleton<SettingsManager>.Instance.botDifficulty < SettingsManager.BotDifficulty.hard || Chance.PercentageTrue(25f)))
		{
			Vector2 negativeHalfSize = -Singleton<LevelManager>.Instance.levelBoundary.size * 0.5f;
			// negativeHalfSize holds minus half the size, so each Range spans the full box between
			// its two edges.
			Vector2 dashTarget = (Vector2)Singleton<LevelManager>.Instance.levelBoundary.transform.position + new Vector2(UnityEngine.Random.Range(-negativeHalfSize.x, negativeHalfSize.x), UnityEngine.Random.Range(-negativeHalfSize.y, negativeHalfSize.y));
			// Rotates the random point by the boundary's rotation about its centre so it falls
			// inside a rotated boundary.
			dashTarget = VectorExt.RotatePointAroundPivot(dashTarget, Singleton<LevelManager>.Instance.levelBoundary.transform.position, Singleton<LevelManager>.Instance.levelBoundary.transform.eulerAngles);

			if (!this.player.IsDashing && this.Dash((dashTarget - (Vector2)base.transform.position).normalized, true, true, true))
			{
				this.reasonForLastDash = "PlayerAI.cs:881 - dashed to get back in bounds";
				return;
			}

			// If that dash fails, tries each moving floor in turn.
			for (int j = 0; j < Singleton<LevelManager>.Instance.level.allMovingFloors.Length; j++)
			{
				dashTarget = Singleton<LevelManager>.Instance.level.allMovingFloors[j].transform.position;

				if (!this.player.IsDashing && this.Dash((dashTarget - (Vector2)base.transform.position).normalized, true, true, true))
				{
					this.reasonForLastDash = "PlayerAI.cs:889 - dashed to get back in bounds";
					return;
				}
			}
		}

		// Free dashes are tried only with no transform parent, 33 percent of the time in bounds
		// and 50 percent out.
		if (!this.player.IsDashing && this.transform.parent == null && Chance.PercentageTrue(Singleton<LevelManager>.Instance.IsInBounds(this.transform.position) ? 33 : 50))
		{
			float facingDot = Vector2.Dot((this.targetPosition - base.transform.position).normalized, base.transform.up.normalized);
			Vector2 toTarget = this.targetPosition - base.transform.position;
			float distanceToTarget = toTarget.magnitude;

			// With DashThroughWalls and no sight of the target, a far, well-faced target gets a
			// dash in a random blend of target direction and facing; otherwise 25 percent dash
			// straight at it.
			if (this.player.activePowerup.HasPowerup(PowerupType.DashThroughWalls) && !this.player.IsInLineOfSight(this.targetPosition))
			{
				if (distanceToTarget > this.dashDistance * 0.75f && facingDot > 0.9f && this.Dash(Vector2.Lerp(toTarget.normalized, base.transform.up.normalized, UnityEngine.Random.Range(0f, 1f)), false, true, true))
				{
					this.reasonForLastDash = "PlayerAI.cs:920 - dashed through walls inaccurately";
					return;
				}

				if (Chance.PercentageTrue(25f) && this.Dash(toTarget.normalized, false, true, true))
				{
					this.reasonForLastDash = "PlayerAI.cs:924 - dashed through walls accurately";
					return;
				}
			}

			// Dashes along facing when the target is farther than a dash and the bot faces within
			// about 8 degrees of it, or about 41 degrees when fleeing; hard and impossible do this
			// only 25 percent of the time.
			if (distanceToTarget > this.dashDistance && (facingDot > 0.99f || (this.fsm.State == AI.AIState.Fleeing && facingDot > 0.75f)) && (Singleton<SettingsManager>.Instance.botDifficulty < SettingsManager.BotDifficulty.hard || Chance.PercentageTrue(25f)) && this.Dash(base.transform.up.normalized, true, true, true))
			{
				this.reasonForLastDash = "PlayerAI.cs:931 - Dashed to get closer to target, or to flee";
				return;
			}
		}

		if (this.player.HasDiscs == 0)
		{
			// An unarmed bot with a teleport disc but no explosive disc teleports 30 percent of
			// the time, or always when disarmed, if it is safe.
			if (this.player.activePowerup.HasPowerup(PowerupType.TeleportDisc) && !this.player.activePowerup.HasPowerup(PowerupType.ExplosiveDisc) && (Chance.PercentageTrue(30f) || this.player.IsDisarmed) && this.player.IsItSafeToTeleport())
			{
				this.player.Teleport();
				this.CreatePath();
			}
		}
	}

	/// <summary>
	/// Starts a throw hold and returns true when the bot is in bounds, not holding the golden disc
	/// and no obstacle is within 3 units; the hold itself still ends at once if the input delay has
	/// not passed.
	/// </summary>
	private bool AimDisc(float holdTime = 1f)
	{
		if (this.player.isOutOfBounds || this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding)
		{
			return false;
		}

		if (!Physics2D.OverlapCircle(base.transform.position, 3f, this.player.obstacleLayer))
		{
			if (this.player.activePowerup.HasPowerup(PowerupType.ExplosiveDisc))
			{
				// Explosive discs are held only 40 percent as long, e.g. 1 s becomes 0.4 s.
				holdTime *= 0.4f;
			}

			if (this.holdThrowDownRoutine != null)
			{
				base.StopCoroutine(this.holdThrowDownRoutine);
			}

			this.holdThrowDownRoutine = HoldButtonDown(ButtonType.throwdisc, holdTime);
			base.StartCoroutine(this.holdThrowDownRoutine);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Stops the hold and then releases, which fires a throw for one frame if the button was held
	/// or blocked; it does not cancel quietly.
	/// </summary>
	private void StopHoldingThrow()
	{
		if (this.holdThrowDownRoutine != null)
		{
			base.StopCoroutine(this.holdThrowDownRoutine);
		}

		base.StartCoroutine(ReleaseButtonUp(ButtonType.throwdisc));
	}

	/// <summary>
	/// Nearest opponent in sight within blockRadiusPlayers, then nearest dangerous disc within
	/// blockRadiusDiscs; any qualifying disc replaces a player result, even one nearer.
	/// </summary>
	private GameObject BestObjectToBlock()
	{
		GameObject result = null;
		float bestDistance = this.blockRadiusPlayers;

		foreach (Player player in Singleton<GameManager>.Instance.players)
		{
			if (!(player == this.player) && (player.transform.position - base.transform.position).magnitude <= bestDistance && player.actorState == Actor.ActorState.Alive && Singleton<GameManager>.Instance.AreOpponents(this.player, player) && this.player.IsInLineOfSight(player.transform.position) && this.CanISeeTarget(player))
			{
				bestDistance = (player.transform.position - base.transform.position).magnitude;
				result = player.gameObject;
			}
		}

		bestDistance = this.blockRadiusDiscs;

		foreach (Disc disc in Singleton<GameManager>.Instance.activeDiscs)
		{
			// A disc qualifies when an opponent's, still moving and not squished, in sight, and
			// either controlled or heading at the bot within about 41 degrees.
			if ((disc.transform.position - base.transform.position).magnitude <= bestDistance && disc.DiscOwner != null && disc.DiscOwner != this.player && disc.movement != Projectile.Movement.Dropped && disc.movement != Projectile.Movement.Squished && Singleton<GameManager>.Instance.AreOpponents(this.player, disc) && this.player.IsInLineOfSight(disc.transform.position) && (Vector2.Dot(disc.velocity.normalized, (base.transform.position - disc.transform.position).normalized) > 0.75 || disc.movement == Projectile.Movement.Controlled))
			{
				bestDistance = (disc.transform.position - base.transform.position).magnitude;
				result = disc.gameObject;
			}
		}

		return result;
	}

	/// <summary>
	/// Nearest valid player within attack radius, then a nearer decoy on easy and medium, then, if
	/// neither, sometimes the nearest active switch; the chance rolls make results vary between
	/// calls.
	/// </summary>
	private GameObject BestObjectToAttack()
	{
		GameObject result = null;
		float bestDistance = this.attackRadius;

		foreach (Player player in Singleton<GameManager>.Instance.players)
		{
			// Conditions: in golden disc with no golden holder 33 percent are skipped; a seeker
			// ignores still players other than its target; recent teleporters are ignored; the
			// target must be in front, alive, an opponent, visible, and in line of sight or pass a
			// 40 percent roll.
			if (!(player == this.player) && (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || player.HasGoldenDisc != Player.HoldingGoldenDisc.No || this.player.HasGoldenDisc != Player.HoldingGoldenDisc.No || !Chance.PercentageTrue(33f)) && (!this.player.IsSeeker || !(player.velocity.magnitude < 0.1f) || !(this.targetObject != null) || !(this.targetObject != player.gameObject)) && !(Singleton<TimeKeeper>.Instance.TimeSince(player.lastTeleportTimestamp) < this.timeSinceLastTeleportThreshold) && (player.transform.position - base.transform.position).magnitude <= bestDistance && Vector2.Dot((player.transform.position - base.transform.position).normalized, base.transform.up) > 0.2f && player.actorState == Actor.ActorState.Alive && Singleton<GameManager>.Instance.AreOpponents(player, this.player) && this.CanISeeTarget(player) && (this.player.IsInLineOfSight(player.transform.position) || Chance.PercentageTrue(40f)))
			{
				bestDistance = (player.transform.position - base.transform.position).magnitude;
				result = player.gameObject;
			}
		}

		// Check for decoys

		if (Singleton<SettingsManager>.Instance.botDifficulty <= SettingsManager.BotDifficulty.medium)
		{
			// Only easy and medium fall for decoys; a decoy must be nearer than the best player so
			// far.
			for (int i = 0; i < Singleton<GameManager>.Instance.activeDecoys.Count; i++)
			{
				Decoy decoy = Singleton<GameManager>.Instance.activeDecoys[i];

				if (!(decoy.owner == null) && !(decoy.owner == this.player) && (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || !Chance.PercentageTrue(33f)) && (decoy.transform.position - base.transform.position).magnitude <= bestDistance && Vector2.Dot((decoy.transform.position - base.transform.position).normalized, base.transform.up) > 0.2f && decoy.actorState == Actor.ActorState.Alive && Singleton<GameManager>.Instance.AreOpponents(decoy.owner, this.player) && (this.player.IsInLineOfSight(decoy.transform.position) || Chance.PercentageTrue(40f)))
				{
					bestDistance = (decoy.transform.position - base.transform.position).magnitude;
					result = decoy.gameObject;
				}
			}
		}

		if (result != null)
		{
			return result;
		}

		// After the tutorial, 60 percent of calls skip switches unless flicking switches.
		if (this.player.hasCompletedTutorial && Chance.PercentageTrue(60f) && this.fsm.State != AI.AIState.FlickingSwitch)
		{
			return null;
		}

		// Switches need to be within 0.75 attack radius, within 60 degrees of facing, in sight and
		// active.
		bestDistance = this.attackRadius * 0.75f;

		foreach (Switch @switch in Singleton<LevelManager>.Instance.level.allSwitches)
		{
			if ((@switch.transform.position - base.transform.position).magnitude <= bestDistance && Vector2.Dot((@switch.transform.position - base.transform.position).normalized, base.transform.up) > 0.5f && this.player.IsInLineOfSight(@switch.transform.position) && @switch.isActive)
			{
				bestDistance = (@switch.transform.position - base.transform.position).magnitude;
				result = @switch.gameObject;
			}
		}

		return result;
	}

	private GameObject BestObjectToThrowAt()
	{
		// Unarmed bots cannot throw, and golden disc carriers keep it 70 percent of the time.
		if (this.player.HasDiscs == 0)
		{
			return null;
		}

		if (this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding && Chance.PercentageTrue(70f))
		{
			return null;
		}

		GameObject result = null;
		// Picks the most centred target in the cone, since bestDot tightens to each chosen dot. Easier
		// bots widen the starting cone; multi-disc and similar throws widen it further.
		float bestDot = this.throwMinDotProduct;

		// e.g. from 0.8, easy widens to 0.5 and a multi-disc powerup then to 0.375.
		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
		case SettingsManager.BotDifficulty.easy:
			bestDot -= 0.3f;
			break;

		case SettingsManager.BotDifficulty.medium:
			bestDot -= 0.15f;
			break;

		default:
			break;
		}

		if (this.player.activePowerup.HasPowerup(PowerupType.ExplosiveDisc) || this.player.activePowerup.HasPowerup(PowerupType.MultiDisc) || this.player.activePowerup.HasPowerup(PowerupType.TeleportDisc) || this.player.HasDiscs > 1)
		{
			bestDot *= 0.75f;
		}

		float throwRange = this.throwRadius;

		// Hard and impossible at full aim power use the longer aimed throw range.
		if (Singleton<SettingsManager>.Instance.botDifficulty > SettingsManager.BotDifficulty.medium && this.player.aimPower == this.player.aimMaxPower)
		{
			throwRange = this.throwRadiusAimed;
		}

		foreach (Player player in Singleton<GameManager>.Instance.players)
		{
			// Same filters as BestObjectToAttack, but line of sight is checked to where the target
			// will be after the throw.
			if (!(player == this.player) && (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || player.HasGoldenDisc != Player.HoldingGoldenDisc.No || this.player.HasGoldenDisc != Player.HoldingGoldenDisc.No || !Chance.PercentageTrue(33f)) && (!this.player.IsSeeker || !(player.velocity.magnitude < 0.1f) || !(this.targetObject != null) || !(this.targetObject != player.gameObject)) && !(Singleton<TimeKeeper>.Instance.TimeSince(player.lastTeleportTimestamp) < this.timeSinceLastTeleportThreshold) && (player.transform.position - base.transform.position).magnitude <= throwRange && Vector2.Dot((player.transform.position - base.transform.position).normalized, base.transform.up) > bestDot && player.actorState == Actor.ActorState.Alive && Singleton<GameManager>.Instance.AreOpponents(player, this.player) && this.CanISeeTarget(player) && this.player.IsInLineOfSight(this.TargetLocationAfterThrow(player.gameObject)))
			{
				bestDot = Vector2.Dot((player.transform.position - base.transform.position).normalized, base.transform.up);
				result = player.gameObject;
			}
		}

		// Decoys again only fool easy and medium.
		if (Singleton<SettingsManager>.Instance.botDifficulty <= SettingsManager.BotDifficulty.medium)
		{
			for (int i = 0; i < Singleton<GameManager>.Instance.activeDecoys.Count; i++)
			{
				Decoy decoy = Singleton<GameManager>.Instance.activeDecoys[i];

				if (!(decoy.owner == null) && !(decoy.owner == this.player) && (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc || !Chance.PercentageTrue(33f)) && (decoy.transform.position - base.transform.position).magnitude <= throwRange && Vector2.Dot((decoy.transform.position - base.transform.position).normalized, base.transform.up) > bestDot && decoy.actorState == Actor.ActorState.Alive && Singleton<GameManager>.Instance.AreOpponents(decoy.owner, this.player) && this.player.IsInLineOfSight(this.TargetLocationAfterThrow(decoy.gameObject)))
				{
					bestDot = Vector2.Dot((decoy.transform.position - base.transform.position).normalized, base.transform.up);
					result = decoy.gameObject;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Predicts where an object with a Rigidbody2D will be when the throw arrives; others are aimed
	/// at directly.
	/// </summary>
	private Vector3 TargetLocationAfterThrow(GameObject go)
	{
		if (go.GetComponent<Rigidbody2D>())
		{
			float leadDistance = 27.32f;
			float leadTime = 0.74f;

			// Lead time 0.74 s is cut to 0 on easy, about 0.35 on medium and about 0.67 on hard,
			// and kept on impossible.
			switch (Singleton<SettingsManager>.Instance.botDifficulty)
			{
				case SettingsManager.BotDifficulty.easy:
					leadTime *= 0f;
					break;

				case SettingsManager.BotDifficulty.medium:
					leadTime *= 0.47f;
					break;

				case SettingsManager.BotDifficulty.hard:
					leadTime *= 0.9f;
					break;

				default:
					break;
			}

			// The lead is eased by distance over 27.32 units, so near targets get little lead.
			float leadFactor = Easing.EaseOut((go.transform.position - base.transform.position).magnitude / leadDistance);

			// e.g. velocity (10, 0) on hard with a lead factor of 0.5 moves the aim point about
			// 3.3 units ahead; the Vector2 becomes a Vector3 with z 0.
			return (Vector2)go.transform.position + go.GetComponent<Rigidbody2D>().velocity * leadTime * leadFactor;
		}

		return go.transform.position;
	}

	/// <summary>
	/// After the base block, releases any held throw, may teleport away from a disc, then lunges,
	/// dashes or teleports depending on whether the blocked object is ahead.
	/// </summary>
	protected override void Block(GameObject go)
	{
		base.Block(go);

		if (this.player.IsAiming || this.player.retrieveCharge > 0f)
		{
			// On hard and impossible the bot turns to face a blocked object within about 66
			// degrees before releasing.
			if (Singleton<SettingsManager>.Instance.botDifficulty > SettingsManager.BotDifficulty.medium && (Vector2.Dot((go.transform.position - base.transform.position).normalized, base.transform.up) > 0.4f))
			{
				this.moveDir = (go.transform.position - base.transform.position).normalized;
				this.player.RotateSnapTo(this.moveDir);
			}

			this.StopHoldingThrow();
		}

		// Teleport chance is 40 percent per step of the difficulty's integer value, and only when
		// the first thrown disc is more than 5 units from the blocked object.
		if (Chance.PercentageTrue((int)Singleton<SettingsManager>.Instance.botDifficulty * 40) && this.player.activePowerup.HasPowerup(PowerupType.TeleportDisc) && this.player.thrownDiscs.Count > 0 && this.player.IsItSafeToTeleport() && (go.transform.position - this.player.thrownDiscs[0].transform.position).magnitude > 5f)
		{
			UnityEngine.Debug.Log("blocked with a teleport");
			this.player.Teleport();
			this.CreatePath();
		}

		// Objects ahead or beside (dot above -0.1) are met with a lunge when armed; otherwise the
		// bot teleports, dashes forward or looks for a safe dash.
		if (Vector2.Dot((go.transform.position - base.transform.position).normalized, base.transform.up) > -0.1f)
		{
			// Armed bots lunge 80 percent of the time, or always when a dash would be unsafe,
			// provided the lunge itself is safe.
			if (this.player.HasDiscs > 0 && (Chance.PercentageTrue(80f) || !this.player.IsDashSafe(this.player.lastRotation, true, true, true, true)))
			{
				if (this.player.IsLungeSafe(this.moveDir))
				{
					this.PushButtonDown(ButtonType.attack);
				}
			}
			else
			{
				if (this.player.activePowerup.HasPowerup(PowerupType.TeleportDisc) && this.player.thrownDiscs.Count < 1 && this.player.IsItSafeToTeleport())
				{
					this.player.Teleport();
					this.CreatePath();
				}
				else
				{
					if (!this.player.IsDashing && this.Dash(this.player.transform.up, true, true, true, true))
					{
						this.reasonForLastDash = "blocked threat in front by dashing towards it";
					}
					else
					{
						this.FindSafePlaceToDash();
					}
				}
			}
		}
		else if (Chance.PercentageTrue(95f))
		{
			if (this.player.activePowerup.HasPowerup(PowerupType.TeleportDisc) && this.player.thrownDiscs.Count < 1 && this.player.IsItSafeToTeleport())
			{
				this.player.Teleport();
				this.CreatePath();
			}
			else if (this.player.IsDashSafe(this.player.transform.up))
			{
				// Threats behind are escaped 95 percent of the time, by teleport or a forward
				// dash.
				this.PushButtonDown(ButtonType.dash);
			}
		}
	}

	/// <summary>
	/// After the base attack: with exactly two discs it throws one 70 percent of the time,
	/// otherwise throws at the victim when a lunge is unsafe, otherwise lunges by chance.
	/// </summary>
	protected override void Attack()
	{
		base.Attack();

		float lungeChance = 100f;

		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
			case SettingsManager.BotDifficulty.easy:
				// Easy lunges 90 percent of the time, and only 9 percent when unarmed.
				lungeChance = 90f;
				if (this.player.HasDiscs == 0)
				{
					lungeChance *= 0.1f;
				}
				break;

			default:
				break;
		}

		if (this.player.HasDiscs == 2 && Chance.PercentageTrue(70f) && this.player.HasGoldenDisc != Player.HoldingGoldenDisc.IsHolding)
		{
			this.PushButtonDown(ButtonType.throwdisc);
		}
		else if (!this.player.IsLungeSafe(this.moveDir) && this.victimTarget != null)
		{
			this.Throw(this.victimTarget.gameObject);
		}
		else if (Chance.PercentageTrue(lungeChance))
		{
			this.PushButtonDown(ButtonType.attack);
		}
	}

	/// <summary>
	/// After the base throw, aims and throws with a difficulty-based accuracy; on a miss roll it
	/// may dash instead.
	/// </summary>
	protected override void Throw(GameObject go)
	{
		base.Throw(go);

		// Accuracy 80, 90, 95 and 100 percent from easy to impossible; multiple discs always
		// throw.
		float accuracyChance = 100f;

		switch (Singleton<SettingsManager>.Instance.botDifficulty)
		{
			case SettingsManager.BotDifficulty.easy:
				accuracyChance = 80f;
				break;

			case SettingsManager.BotDifficulty.medium:
				accuracyChance = 90f;
				break;

			case SettingsManager.BotDifficulty.hard:
				accuracyChance = 95f;
				break;

			default:
				break;
		}

		if (Chance.PercentageTrue(accuracyChance) || this.player.HasDiscs > 1)
		{
			Vector2 aimDirection = (this.TargetLocationAfterThrow(go) - base.transform.position).normalized;

			if (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.easy)
			{
				// Easy aims at the target with up to 30 degrees of error 66 percent of the time,
				// otherwise straight along its facing.
				if (Chance.PercentageTrue(66f))
				{
					aimDirection = VectorExt.RotatePointAroundPivot(aimDirection, Vector2.zero, new Vector3(0f, 0f, UnityEngine.Random.Range(-30f, 30f)));
				}
				else
				{
					aimDirection = this.player.transform.up;
				}
			}

			if (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.medium)
			{
				// Medium aims halfway between its facing and the target; the direction is not
				// renormalised.
				aimDirection = new Vector2((base.transform.up.x + aimDirection.x) * 0.5f, (base.transform.up.y + aimDirection.y) * 0.5f);
				this.player.RotateSnapTo(aimDirection);
			}
			else
			{
				this.player.RotateSnapTo(aimDirection);
			}

			// Already aiming means the throw is held, so releasing fires it; otherwise a tap
			// throws.
			if (this.player.IsAiming)
			{
				this.StopHoldingThrow();
			}
			else
			{
				this.PushButtonDown(ButtonType.throwdisc);
			}

			if (this.player.activePowerup.HasPowerup(PowerupType.FireDisc))
			{
				// Fire discs leave fire behind, so the bot diverts away shortly after throwing.
				base.StartCoroutine(this.DivertPathAfterThrow());
			}
		}
		else if (this.player.IsDashSafe(this.player.lastRotation, true, false, false, true))
		{
			// A missed-aim dash is 25 percent without a transform parent and 75 percent with one.
			if (Chance.PercentageTrue((this.player.transform.parent == null) ? 25f : 75f))
			{
				this.PushButtonDown(ButtonType.dash);
			}
		}
	}

	private IEnumerator DivertPathAfterThrow()
	{
		// Waits 0.1 s so the disc has left before the path is changed.
		yield return new WaitForSeconds(0.1f);

		if (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
		{
			this.DivertPath(this.transform.up);
		}
	}

	/// <summary>
	/// Any dash request becomes a teleport when one is available and safe, whatever the direction;
	/// otherwise the base checks the dash, and failures count toward FindSafePlaceToDash.
	/// </summary>
	protected override bool Dash(Vector2 dashDirection, bool avoidObstacles = true, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool trackFailedAttempts = true)
	{
		if (this.player.activePowerup.HasPowerup(PowerupType.TeleportDisc) && this.player.IsItSafeToTeleport())
		{
			this.player.Teleport();
			this.CreatePath();
			this.unsafeDashAttempts = 0;
			return true;
		}

		// The base is called without trackFailedAttempts; counting failures is done here.
		if (base.Dash(dashDirection, avoidObstacles, allowOutOfBounds, allowHazardInFrontOfEndPoint))
		{
			// The actor's move input is set to the dash direction before the dash button is
			// tapped.
			this.player.inputMove = dashDirection;
			this.PushButtonDown(ButtonType.dash);
			this.unsafeDashAttempts = 0;
			return true;
		}

		this.unsafeDashAttempts++;

		// After 8 failures in a row a tracked dash looks for any safe direction;
		// FindSafePlaceToDash passes false so its own failures cannot loop back into it.
		if (trackFailedAttempts && this.unsafeDashAttempts > 7)
		{
			this.FindSafePlaceToDash();
		}

		return false;
	}

	/// <summary>
	/// Path-end handler for Collecting; always returns false.
	/// </summary>
	private bool DashTowardsDroppedDisc()
	{
		// Only an unarmed bot dashes for a disc that still exists.
		if (this.IsObjectStillThere(this.targetObject) && this.targetObject.GetComponent<Disc>() && this.player.HasDiscs < 1)
		{
			Vector2 directionToTarget = (this.targetObject.transform.position - base.transform.position).normalized;

			// Dashes straight at the disc without obstacle avoidance, out-of-bounds ends or a
			// hazard past the end.
			if (!this.Dash(directionToTarget, true, false, false))
			{
				// When that fails, 75 percent of the time a disarmed bot with discs out and no
				// threat within 5 units recalls them, otherwise it tries a new angle.
				if (this.targetObject != null && Chance.PercentageTrue(75f) && this.player.IsInLineOfSight(this.targetObject.transform.position) && this.player.IsDisarmed && this.player.thrownDiscs.Count > 0 && (this.threatTarget == null || (this.threatTarget.transform.position - base.transform.position).magnitude > 5f))
				{
					this.fsm.ChangeState(AI.AIState.Retrieving, StateTransition.Safe);
				}
				else
				{
					this.ApproachTargetFromNewAngle();
				}
			}
		}
		else if (!this.DashAcrossHazards())
		{
			// No disc and no hazard to cross sends the bot wandering.
			this.fsm.ChangeState(AI.AIState.Wandering, StateTransition.Safe);
		}

		return false;
	}

	/// <summary>
	/// Path-end handler for Attacking: attacks a live victim within attack radius and about 75
	/// degrees of facing, else tries a hazard dash; re-evaluates state either way.
	/// </summary>
	private bool TryToAttack()
	{
		this.LocateTarget();

		if (this.victimTarget != null && this.victimTarget.actorState == Actor.ActorState.Alive && (this.victimTarget.transform.position - base.transform.position).magnitude <= this.attackRadius && Vector2.Dot((this.victimTarget.transform.position - base.transform.position).normalized, base.transform.up) > 0.25f)
		{
			this.Attack();
			this.ConsiderChangingState();
			return true;
		}

		this.DashAcrossHazards();
		this.ConsiderChangingState();
		return false;
	}

	/// <summary>
	/// Attacks the target when in reach and either at the path end or with the victim not behind;
	/// objects without a Switch component also count, and inactive switches are skipped.
	/// </summary>
	private bool TryToHitSwitch()
	{
		if (this.IsObjectStillThere(this.targetObject))
		{
			if (this.targetObject.GetComponent<Switch>() == null || this.targetObject.GetComponent<Switch>().isActive)
			{
				if ((this.targetObject.transform.position - base.transform.position).magnitude <= this.attackRadius && (this.reachedEndOfPath || (this.victimTarget != null && Vector2.Dot((this.victimTarget.transform.position - base.transform.position).normalized, base.transform.up) >= 0f)))
				{
					this.Attack();
					return true;
				}
			}
		}

		if (this.reachedEndOfPath)
		{
			// Ending the path without a hit or a hazard dash sends the bot wandering.
			if (!this.DashAcrossHazards())
			{
				this.fsm.ChangeState(AI.AIState.Wandering, StateTransition.Safe);
			}
		}

		return false;
	}

	/// <summary>
	/// Path-end handler for Seeking: at the path end the bot snaps to face the target, then attacks
	/// it if within 1.25 attack radii and not behind.
	/// </summary>
	private bool TryToAttackHider()
	{
		this.LocateTarget();

		if (this.reachedEndOfPath)
		{
			this.moveDir = (this.targetObject.transform.position - base.transform.position).normalized;
			this.playerInput.inputMove = this.moveDir;
			this.player.RotateSnapTo(this.moveDir);
		}

		if (this.targetObject != null && (this.targetObject.transform.position - base.transform.position).magnitude <= this.attackRadius * 1.25f && Vector2.Dot((this.targetObject.transform.position - base.transform.position).normalized, base.transform.up) >= 0f)
		{
			// Hiding spots are always struck; player targets only when alive.
			if (!this.targetObject.CompareTag("Player") || this.targetObject.GetComponent<Player>().actorState == Actor.ActorState.Alive)
			{
				this.Attack();
			}

			// Once reached, the spot is crossed off the candidate list and the target cleared so
			// the next choice differs.
			if (this.reachedEndOfPath)
			{
				if (this.hideAndSeekPotentialTargets.Contains(this.targetObject))
				{
					this.hideAndSeekPotentialTargets.Remove(this.targetObject);
				}

				this.targetObject = null;
			}

			this.ConsiderChangingState();
			return true;
		}

		// If no hazard dash is possible the target is dropped so ConsiderChangingState picks
		// another.
		if (!this.DashAcrossHazards())
		{
			this.targetObject = null;
		}

		this.ConsiderChangingState();
		return false;
	}

	/// <summary>
	/// Dashes along facing when a hazard lies one unit ahead and the target is more than 5 units
	/// away, with a chance of dashChance percent; dashChance is normally 10. Before the tutorial is
	/// complete it aims at an offset target in the switch and seeking states, dashChance by difficulty.
	/// </summary>
	private bool DashAcrossHazards()
	{
		// By default the dash is along facing, toward targetPosition.
		Vector2 toTarget = this.targetPosition - base.transform.position;
		Vector2 dashDirection = base.transform.up;

		// Expand search vector for dash so bot can cross overlapping hazards

		float dashChance = 10f;

		if (!this.player.hasCompletedTutorial)
		{
			if (this.fsm.State == AI.AIState.FlickingSwitch || this.fsm.State == AI.AIState.Seeking)
			{
				this.LocateTarget();
				toTarget = this.targetPosition + new Vector3(2f, -2f, 0f) - base.transform.position;
				dashDirection = toTarget;

				// Hard keeps the default 10 percent.
				switch (Singleton<SettingsManager>.Instance.botDifficulty)
				{
					case SettingsManager.BotDifficulty.easy:
						dashChance = 1f;
						break;
					case SettingsManager.BotDifficulty.medium:
						dashChance = 5f;
						break;

					case SettingsManager.BotDifficulty.impossible:
						dashChance = 50f;
						break;

					default:
						break;
				}
			}
		}

		if (this.player.IsDashing)
		{
			return false;
		}

		// Only a hazard one unit ahead in the dash direction triggers this.
		if (!this.player.IsPositionTouchingHazard((Vector2)base.transform.position + dashDirection.normalized))
		{
			return false;
		}

		// This roll succeeds with 100 - dashChance percent chance, which returns false, so a dash
		// happens only dashChance percent of the time.
		if (Chance.PercentageTrue(100f - dashChance))
		{
			return false;
		}

		// Targets within 5 units are not worth a dash.
		if (toTarget.magnitude <= 5f)
		{
			return false;
		}

		// Dashes without obstacle avoidance, out-of-bounds ends or a hazard beyond the end point.
		if (!this.Dash(dashDirection.normalized, false, false, false))
		{
			return false;
		}

		this.reasonForLastDash = "PlayerAI.cs:1351 - DashAcrossHazards()";

		return true;
	}

	/// <summary>
	/// Tries 16 directions 22.5 degrees apart from a random start, each at the invulnerable dash
	/// length, and takes the first whose end is off hazards, not on the moving floor it stands on,
	/// and accepted by Dash.
	/// </summary>
	private void FindSafePlaceToDash()
	{
		if (this.actor.IsDashing)
		{
			return;
		}

		// Resetting here lets Dash start counting afresh even if every direction fails.
		this.unsafeDashAttempts = 0;
		Vector2 dashOffset = Vector2.zero;
		float startAngle = UnityEngine.Random.Range(0f, 360f);

		for (int i = 0; i < 16; i++)
		{
			dashOffset = VectorExt.VectorFromAngle(22.5f * i + startAngle) * this.actor.dashDistanceInvulnerable;

			if (!Singleton<LevelManager>.Instance.IsPointOnHazard(dashOffset + (Vector2)base.transform.position))
			{
				// On a moving floor, a landing point on the same floor would not get the bot
				// anywhere new.
				if (!(this.transform.parent == null) && !(this.actor.movingFloor == null))
				{
					Collider2D collider2D = Physics2D.OverlapPoint(dashOffset + (Vector2)base.transform.position, 1 << LayerMask.NameToLayer("MovingFloor"));

					if (collider2D != null && collider2D == this.actor.movingFloor.collider)
					{
						continue;
					}
				}

				UnityEngine.Debug.DrawLine(base.transform.position, dashOffset + (Vector2)base.transform.position, Color.magenta, 0.5f);

				// trackFailedAttempts is false so a failure here does not re-enter this method.
				if (this.Dash(dashOffset, false, true, true, false))
				{
					this.reasonForLastDash = "Dashed to escape island I feel trapped on";
					this.ScanPointsOfInterest();
					this.ConsiderChangingState();
					break;
				}
			}
		}
	}

	/// <summary>
	/// After a successful path search during play, handles targets the path cannot reach by trying,
	/// in order, a retrieve, a hazard dash, a throw or aim, waiting when a dash from the last
	/// waypoint could reach, moving-floor moves, a nearby hide-and-seek target, then wandering.
	/// </summary>
	protected override void OnPathComplete(Pathfinding.Path p)
	{
		base.OnPathComplete(p);

		if (!p.error)
		{
			if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
			{
				return;
			}

			if (!this.IsTargetPathable())
			{
				// A disarmed collector with discs out and no threat within 5 units recalls them,
				// at once if in sight or 50 percent otherwise.
				if (this.targetObject != null && this.fsm.State == AI.AIState.Collecting && this.player.IsDisarmed && this.player.thrownDiscs.Count > 0 && (this.threatTarget == null || (this.threatTarget.transform.position - base.transform.position).magnitude > 5f))
				{
					if (this.player.IsInLineOfSight(this.targetObject.transform.position) || Chance.PercentageTrue(50f))
					{
						this.fsm.ChangeState(AI.AIState.Retrieving, StateTransition.Safe);
						return;
					}
				}

				if (this.DashAcrossHazards())
				{
					return;
				}

				// Armed bots not retrieving and not carrying the golden disc try to hit the
				// unreachable victim from range.
				if (this.player.HasDiscs > 0 && this.fsm.State != AI.AIState.Retrieving && this.player.HasGoldenDisc != Player.HoldingGoldenDisc.IsHolding)
				{
					GameObject throwTarget = this.BestObjectToThrowAt();

					// Attacking throws once at least a quarter of the action delay has passed.
					if (this.fsm.State == AI.AIState.Attacking && throwTarget != null && this.actionTimer > this.actionDelay * 0.25f)
					{
						this.Throw(throwTarget);
						return;
					}

					if (this.victimTarget != null)
					{
						if (this.fsm.State == AI.AIState.Attacking || this.fsm.State == AI.AIState.Diverting)
						{
							// Otherwise aims a 1 to 1.5 s throw when the visible live victim is
							// between 0.5 and 1.33 throw radii and no obstacle lies within 0.75
							// throw radius along the line.
							if (!this.playerInput.inputThrowHeld && this.inputTimer >= this.inputDelay && this.victimTarget != null && this.CanISeeTarget(this.victimTarget) && this.victimTarget.actorState == Actor.ActorState.Alive && (this.victimTarget.transform.position - base.transform.position).magnitude <= this.throwRadius * 1.33f && (this.victimTarget.transform.position - base.transform.position).magnitude > this.throwRadius * 0.5f && !Physics2D.Raycast(base.transform.position, (this.victimTarget.transform.position - base.transform.position).normalized, this.throwRadius * 0.75f, this.player.obstacleLayer) && this.AimDisc(UnityEngine.Random.Range(1f, 1.5f)))
							{
								return;
							}
						}
					}
				}

				// Returning here skips the wander fallback.
				if (this.path != null && this.path.vectorPath != null && this.actor.IsDashSafeFromPosition(this.GetFinalWaypointPosition(), (this.targetPosition - this.GetFinalWaypointPosition()).normalized, false, true, true, false))
				{
					return;
				}

				// The remaining fallbacks apply only after the tutorial is complete.
				if (this.player.hasCompletedTutorial)
				{
					if (this.transform.parent != null && this.actor.movingFloor != null)
					{
						// On a moving floor, 20 percent divert to a random point on that floor,
						// and otherwise 66 percent stand idle.
						if (this.fsm.State != AI.AIState.Diverting && Chance.PercentageTrue(20f))
						{
							this.SetRandomTargetPosOnMovingFloor(this.actor.movingFloor);
							this.fsm.ChangeState(AI.AIState.Diverting, StateTransition.Safe);
							return;
						}

						if (Chance.PercentageTrue(66f))
						{
							this.fsm.ChangeState(AI.AIState.Idle, StateTransition.Safe);
							return;
						}
					}

					// Half the time an unreachable seeker picks a target within a third of its
					// throw radius.
					if (this.player.IsSeeker && Chance.PercentageTrue(50f))
					{
						this.ChooseHideAndSeekTargetNearby(this.throwRadius * 0.33f);
						return;
					}

					this.fsm.ChangeState(AI.AIState.Wandering, StateTransition.Safe);
				}
			}
		}
	}

	/// <summary>
	/// Eases the input toward the next waypoint at moveInputSpeed per second.
	/// </summary>
	protected override void PushControllerTowardsNextWaypoint()
	{
		// Reversed controls take off/landing into account

		if (this.player.activePowerup.HasPowerup(PowerupType.ReverseInputs))
		{
			// With reversed inputs the easing is done in the un-reversed frame and negated, e.g.
			// desired (1, 0) settles on an input of (-1, 0), which the reversal turns back into
			// (1, 0).
			this.moveDir = -Vector2.Lerp(-this.playerInput.inputMove, (this.GetCurrentWaypointPosition() - base.transform.position).normalized, this.moveInputSpeed * Time.deltaTime);
			return;
		}

		this.moveDir = Vector2.Lerp(this.playerInput.inputMove, (this.GetCurrentWaypointPosition() - base.transform.position).normalized, this.moveInputSpeed * Time.deltaTime);
	}

	/// <summary>
	/// Jitters the target up to 5 units on each axis and detours; if the last state was already a
	/// detour, re-evaluates instead so detours do not chain.
	/// </summary>
	private void ApproachTargetFromNewAngle()
	{
		if (this.fsm.LastState != AI.AIState.Diverting)
		{
			this.targetPosition += new Vector3(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), 0f);
			this.fsm.ChangeState(AI.AIState.Diverting, StateTransition.Safe);
		}
		else
		{
			this.ConsiderChangingState();
		}
	}

	/// <summary>
	/// Re-rolls the interest mods once a second for as long as the component runs; values set here
	/// feed every GetInterestOf* score until the next roll.
	/// </summary>
	private IEnumerator RandomiseInterestMods()
	{
		for (; ; )
		{
			yield return new WaitForSeconds(1f);

			// Ambient interest ranges tighten and drop with difficulty: easy 1 to 2, impossible
			// 0.6 to 1.
			switch (Singleton<SettingsManager>.Instance.botDifficulty)
			{
				case SettingsManager.BotDifficulty.easy:
					this.ambientInterestMod = UnityEngine.Random.Range(1f, 2f);
					break;

				case SettingsManager.BotDifficulty.medium:
					this.ambientInterestMod = UnityEngine.Random.Range(0.9f, 1.5f);
					break;

				case SettingsManager.BotDifficulty.hard:
					this.ambientInterestMod = UnityEngine.Random.Range(0.8f, 1.2f);
					break;

				case SettingsManager.BotDifficulty.impossible:
					this.ambientInterestMod = UnityEngine.Random.Range(0.6f, 1f);
					break;

				default:
					break;
			}

			// Aggression is 0.6 to 1, plus 0.3 on hard and impossible, and up to doubled when
			// carrying the golden disc with kills as victory.
			this.aggressionMod = UnityEngine.Random.Range(0.6f, 1f);

			if (Singleton<SettingsManager>.Instance.botDifficulty > SettingsManager.BotDifficulty.medium)
			{
				this.aggressionMod += 0.3f;
			}

			if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Kills && (this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding || this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsThrown))
			{
				this.aggressionMod *= UnityEngine.Random.Range(1f, 2f);
			}

			// A golden disc carrier in survival gets 1 to 2 nervousness, others 0.8 to 1.2, and
			// easy adds 0.3.
			if (Singleton<SettingsManager>.Instance.GetVictoryCondition == VictoryCondition.Survival && (this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsHolding || this.player.HasGoldenDisc == Player.HoldingGoldenDisc.IsThrown))
			{
				this.nervousMod = UnityEngine.Random.Range(1f, 2f);
			}
			else
			{
				this.nervousMod = UnityEngine.Random.Range(0.8f, 1.2f);
			}

			if (Singleton<SettingsManager>.Instance.botDifficulty == SettingsManager.BotDifficulty.easy)
			{
				this.nervousMod += 0.3f;
			}

			this.greedyMod = UnityEngine.Random.Range(0.8f, 1.2f);

			// Reversed inputs make the bot far more prone to wander, e.g. hard ambient 0.8 to 1.2
			// becomes 4 to 6.
			if (this.player.activePowerup.HasPowerup(PowerupType.ReverseInputs))
			{
				this.nervousMod *= 1.5f;
				this.ambientInterestMod *= 5f;
			}

			// Retrieving bots are a quarter more nervous.
			if (this.fsm.State == AI.AIState.Retrieving)
			{
				this.nervousMod *= 1.25f;
			}
		}
	}

	/// <summary>
	/// Presses a button for one frame. Dash always presses; attack and throw are ignored while
	/// already down or before inputDelay has passed since the last press; each press resets
	/// inputTimer.
	/// </summary>
	private void PushButtonDown(ButtonType buttonType)
	{
		switch (buttonType)
		{
			case ButtonType.dash:
				this.inputTimer = 0f;
				this.playerInput.inputDash = true;
				this.dashPressed = true;
				break;

			case ButtonType.attack:
				if (this.attackPressed || this.inputTimer < this.inputDelay)
				{
					return;
				}

				this.inputTimer = 0f;
				this.playerInput.inputAttack = true;
				this.attackPressed = true;
				break;

			case ButtonType.throwdisc:
				if (this.playerInput.inputThrowHeld || this.inputTimer < this.inputDelay)
				{
					return;
				}

				this.inputTimer = 0f;
				this.playerInput.inputThrowHeld = true;
				break;

			default:
				break;
		}

		// StartCoroutine runs ReleaseButtonUp up to its first yield now, so a throw tap clears
		// inputThrowHeld and raises inputThrow for one frame straight away.
		base.StartCoroutine(ReleaseButtonUp(buttonType));
	}

	/// <summary>
	/// Holds the throw button for duration seconds and then throws, e.g. 1 s at 60 fps is about 60
	/// frames; other button types end at once.
	/// </summary>
	private IEnumerator HoldButtonDown(ButtonType buttonType, float duration)
	{
		float timer = 0f;

		switch (buttonType)
		{
			case ButtonType.throwdisc:
				// Within the input delay the hold never starts.
				if (this.inputTimer < this.inputDelay)
				{
					yield break;
				}

				this.inputTimer = 0f;

				if (this.playerInput.inputThrowIsBlocked)
				{
					// A blocked throw is first released, which fires a throw pulse, and the hold
					// waits for that to finish.
					yield return base.StartCoroutine(this.ReleaseButtonUp(ButtonType.throwdisc));
				}

				this.playerInput.inputThrowHeld = true;

				while (timer < duration)
				{
					timer += Time.deltaTime;

					// Ends early without throwing if something else already released the button.
					if (!this.playerInput.inputThrowHeld)
					{
						yield break;
					}

					yield return null;
				}

				// Release at the end of the hold: one frame of inputThrow.
				if (this.playerInput.inputThrowHeld)
				{
					this.playerInput.inputThrowHeld = false;
					this.playerInput.inputThrow = true;
					yield return null;
					this.playerInput.inputThrow = false;
				}
				break;
		}

		yield break;
	}

	/// <summary>
	/// Releases a button after it was pressed; dash and attack clear one frame later.
	/// </summary>
	private IEnumerator ReleaseButtonUp(ButtonType buttonType)
	{
		switch (buttonType)
		{
			case ButtonType.dash:
				yield return null;
				this.playerInput.inputDash = false;
				this.dashPressed = false;
				yield break;

			case ButtonType.attack:
				yield return null;
				this.playerInput.inputAttack = false;
				this.attackPressed = false;
				yield break;

			case ButtonType.throwdisc:
				// A throw that is neither held nor blocked needs no release; otherwise this fires
				// one frame of inputThrow.
				if (!this.playerInput.inputThrowHeld && !this.playerInput.inputThrowIsBlocked)
				{
					yield break;
				}

				this.playerInput.inputThrowHeld = false;
				this.playerInput.inputThrow = true;
				yield return null;
				this.playerInput.inputThrow = false;
				yield break;

			default:
				yield break;
		}
	}
}
