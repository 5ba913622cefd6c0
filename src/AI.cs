using System.Collections;
using System.Collections.Generic;
using MonsterLove.StateMachine;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Base of the bots (PlayerAI) and of the decoy's double (DecoyAI). It keeps the state machine,
/// the timers, perception (the best victim, threat and desire of the last scan), A* path
/// following and the safety check of a dash. The subclasses turn moveDir and their button
/// presses into the input component of their actor, the same fields a human's controller writes.
/// </summary>
public class AI : MonoBehaviour
{
    public enum AIState
    {
        Idle,
        Wandering,
        Diverting,
        Attacking,
        Collecting,
        Retrieving,
        Fleeing,
        FlickingSwitch,
        Seeking,
        Dead
    }

    public enum ThreatType
    {
        Player,
        Explosive,
        Fire
    }

    public enum DesirableType
    {
        DeadTeammate,
        DroppedDisc,
        Powerup
    }

    // Components

    public Actor actor;
    public Seeker seeker;
    /// <summary>
    /// State methods (Wandering_Enter, Attacking_Update, ...) of the subclass are bound by name;
    /// the StateMachineRunner added beside this component runs the current state's Update.
    /// </summary>
    public StateMachine<AIState> fsm;

    // Timers

    /// <summary>TakeAction runs when actionTimer passes actionDelay; each tick draws a new delay from the reaction times.</summary>
    public float actionTimer;
    public float actionDelay = 0.5f;
    /// <summary>Seconds since the last button press; the subclasses gate presses with inputDelay.</summary>
    public float inputTimer;
    public float inputDelay = 0.25f;
    /// <summary>
    /// A state may consume scanTimer itself (Attacking re-targets when it passes scanDelay);
    /// otherwise the base rescans points of interest at the end of the frame.
    /// </summary>
    public float scanTimer;
    public float scanDelay = 0.5f;
    /// <summary>Easy to impossible reaction times are set by SetDifficulty; these are the defaults.</summary>
    public float[] reactionTimes = new float[] { 0.41f, 0.52f, 0.63f };

    // Perception and mood

    public Player victimTarget;
    public GameObject threatTarget;
    public GameObject desireTarget;
    public float bestVictimSoFar;
    public float bestThreatSoFar;
    public float bestDesireSoFar;
    /// <summary>The pull to keep wandering; a victim, threat or desire must beat it to change state.</summary>
    public float ambientInterestLevel = 0.7f;
    public float ambientInterestMod = 1f;
    public float aggressionMod = 1f;
    public float nervousMod = 1f;
    public float greedyMod = 1f;
    /// <summary>Starts at the amount given to SetStateChangeReluctance and falls to 0 over its duration.</summary>
    public float stateChangeReluctance;
    private float reluctanceStart;
    private float reluctanceDuration;
    private float reluctanceTimer;

    // Path

    public Path path;
    public float pathLength;
    public int currentWaypoint;
    /// <summary>A waypoint closer than this counts as reached.</summary>
    public float nextWaypointDistance = 1.5f;
    public bool reachedEndOfPath = true;
    public GameObject targetObject;
    public Vector3 targetPosition;
    public Vector2 moveDir;
    /// <summary>How fast moveDir eases towards a new direction (a lerp factor per second).</summary>
    public float moveInputSpeed = 20f;
    /// <summary>How far a detour goes to the side.</summary>
    public float divertingDistance = 3f;
    private bool pathPending;

    // Actions

    public float attackRadius = 4f;
    public float throwRadius = 16f;
    public float throwRadiusAimed = 24f;
    /// <summary>Cosine of the half-angle of the cone in front that a throw target must be in.</summary>
    public float throwMinDotProduct = 0.95f;
    public float blockRadiusPlayers = 3f;
    public float blockRadiusDiscs = 7f;
    public float dashDistance;
    public RaycastHit2D raycastHit;
    public string reasonForLastDash;

    private bool isInitialized;

    /// <summary>Distance of a flee target from the bot.</summary>
    private const float fleeDistance = 10f;
    /// <summary>A path ending farther than this from targetPosition does not reach the target.</summary>
    private const float pathableTolerance = 2f;
    /// <summary>A hidden player is still seen this close.</summary>
    private const float seeHiddenDistance = 2f;
    private const float plantSearchRadius = 2.5f;
    private Collider2D[] nearbyPlants = new Collider2D[8];

    protected virtual void Awake()
    {
        actor = GetComponent<Actor>();
        seeker = GetComponent<Seeker>();
        fsm = StateMachine<AIState>.Initialize(this);
    }

    /// <summary>
    /// Called on spawn, respawn, revive and at the start of each round (the subclass then picks
    /// its first state). Clears targets and the path and sets the difficulty.
    /// </summary>
    public virtual void Init()
    {
        if (actor == null)
        {
            actor = GetComponent<Actor>();
        }

        isInitialized = true;

        SetDifficulty();

        actionTimer = 0f;
        actionDelay = GetRandomReactionTime();
        inputTimer = 0f;
        scanTimer = 0f;
        moveDir = Vector2.zero;

        targetObject = null;
        victimTarget = null;
        threatTarget = null;
        desireTarget = null;
        bestVictimSoFar = 0f;
        bestThreatSoFar = 0f;
        bestDesireSoFar = 0f;
        stateChangeReluctance = 0f;
        reluctanceStart = 0f;

        DestroyPath();
        targetPosition = transform.position;
    }

    /// <summary>
    /// Finds (or adds) the Seeker and resets its tag penalties. Called when the AI component is
    /// added to a bot and each time a decoy spawns.
    /// </summary>
    public void InitPathSettings()
    {
        seeker = GetComponent<Seeker>();

        if (seeker == null)
        {
            seeker = gameObject.AddComponent<Seeker>();
        }

        for (int i = 0; i < seeker.tagPenalties.Length; i++)
        {
            seeker.tagPenalties[i] = 0;
        }

        DestroyPath();
    }

    protected virtual void SetDifficulty()
    {
    }

    private void Update()
    {
        // Between levels there is nothing to look at or walk on.
        if (!isInitialized || actor == null || Singleton<LevelManager>.Instance.level == null)
        {
            return;
        }

        // The machine follows its actor into death; Init brings it back.
        if (actor.actorState == Actor.ActorState.Dead && fsm.State != AIState.Dead)
        {
            moveDir = Vector2.zero;
            fsm.ChangeState(AIState.Dead, StateTransition.Overwrite);
        }

        UpdateBehaviour();
    }

    /// <summary>
    /// Runs the timers and, while playing, the action tick. The current state's Update runs from
    /// the StateMachineRunner after this.
    /// </summary>
    protected virtual void UpdateBehaviour()
    {
        inputTimer += Time.deltaTime;
        actionTimer += Time.deltaTime;
        scanTimer += Time.deltaTime;

        if (reluctanceStart > 0f)
        {
            reluctanceTimer += Time.deltaTime;
            stateChangeReluctance = reluctanceDuration > 0f ? reluctanceStart * (1f - Mathf.Clamp01(reluctanceTimer / reluctanceDuration)) : 0f;
        }

        if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Playing)
        {
            moveDir = Vector2.zero;
            return;
        }

        if (fsm.State == AIState.Dead || actor.actorState != Actor.ActorState.Alive)
        {
            return;
        }

        if (actionTimer > actionDelay)
        {
            // The delay is drawn before acting, so an action may still lengthen the next wait.
            actionTimer = 0f;
            actionDelay = GetRandomReactionTime();
            TakeAction();
        }
    }

    private void LateUpdate()
    {
        if (!isInitialized || actor == null || fsm.State == AIState.Dead)
        {
            return;
        }

        // The state had its chance to consume the scan this frame; otherwise refresh perception.
        if (scanTimer > scanDelay && Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing)
        {
            scanTimer = 0f;
            ScanPointsOfInterest();
        }
    }

    protected virtual float GetRandomReactionTime()
    {
        if (reactionTimes == null || reactionTimes.Length == 0)
        {
            return 0.5f;
        }

        return reactionTimes[UnityEngine.Random.Range(0, reactionTimes.Length)];
    }

    /// <summary>The reluctance starts at amount and falls linearly to zero over duration seconds.</summary>
    protected void SetStateChangeReluctance(float amount, float duration)
    {
        reluctanceStart = amount;
        reluctanceDuration = duration;
        reluctanceTimer = 0f;
        stateChangeReluctance = amount;
    }

    #region Perception

    /// <summary>
    /// Forgets the last scan's targets and scans the fires; the subclass adds players, discs and
    /// powerups.
    /// </summary>
    protected virtual void ScanPointsOfInterest()
    {
        bestVictimSoFar = 0f;
        bestThreatSoFar = 0f;
        bestDesireSoFar = 0f;
        victimTarget = null;
        threatTarget = null;
        desireTarget = null;

        List<GameObject> fires = Singleton<GameManager>.Instance.activeFires;

        for (int i = 0; i < fires.Count; i++)
        {
            if (IsObjectStillThere(fires[i]))
            {
                ScanAsThreat(fires[i], ThreatType.Fire);
            }
        }
    }

    protected void ScanAsVictim(Player otherPlayer)
    {
        if (otherPlayer == null)
        {
            return;
        }

        float interest = GetInterestOfVictim(otherPlayer);

        if (interest > bestVictimSoFar)
        {
            bestVictimSoFar = interest;
            victimTarget = otherPlayer;
        }
    }

    protected void ScanAsThreat(GameObject threat, ThreatType threatType)
    {
        if (threat == null)
        {
            return;
        }

        float interest = GetInterestOfThreat(threat, threatType);

        if (interest > bestThreatSoFar)
        {
            bestThreatSoFar = interest;
            threatTarget = threat;
        }
    }

    protected void ScanAsDesirable(GameObject desirable, DesirableType desirableType)
    {
        if (desirable == null)
        {
            return;
        }

        float interest = GetInterestOfDesire(desirable, desirableType);

        if (interest > bestDesireSoFar)
        {
            bestDesireSoFar = interest;
            desireTarget = desirable;
        }
    }

    // Default interests fall off with distance over the arena diagonal and scale by mood.

    protected virtual float GetInterestOfVictim(Player otherPlayer)
    {
        if (!CanISeeTarget(otherPlayer))
        {
            return 0f;
        }

        return DistanceFalloff(otherPlayer.transform.position, 1f) * aggressionMod;
    }

    protected virtual float GetInterestOfThreat(GameObject threat, ThreatType threatType)
    {
        return DistanceFalloff(threat.transform.position, 2f) * nervousMod;
    }

    protected virtual float GetInterestOfDesire(GameObject desirable, DesirableType desirableType)
    {
        return DistanceFalloff(desirable.transform.position, 1f) * greedyMod;
    }

    private float DistanceFalloff(Vector3 position, float scale)
    {
        float diagonal = 50f;
        Level level = Singleton<LevelManager>.Instance.level;

        if (level != null && level.box != null)
        {
            diagonal = Mathf.Max(level.box.size.magnitude, 1f);
        }

        return Mathf.Max(1f - Vector2.Distance(transform.position, position) / diagonal * scale, 0f);
    }

    /// <summary>
    /// The default for bots without their own rules (decoys): move away from a threat that beats
    /// the ambient pull and the reluctance, otherwise wander.
    /// </summary>
    protected virtual void ConsiderChangingState()
    {
        if (threatTarget != null && bestThreatSoFar > ambientInterestLevel && bestThreatSoFar > stateChangeReluctance)
        {
            targetObject = null;
            targetPosition = GetFleePosition(threatTarget.transform.position);

            if (fsm.State == AIState.Diverting)
            {
                CreatePath();
            }
            else
            {
                fsm.ChangeState(AIState.Diverting, StateTransition.Safe);
            }

            return;
        }

        if (ambientInterestLevel > stateChangeReluctance)
        {
            fsm.ChangeState(AIState.Wandering, StateTransition.Safe);
        }
    }

    /// <summary>Whether the bot perceives the player: not disguised, and not hidden in plants unless very close.</summary>
    protected bool CanISeeTarget(Player target)
    {
        if (target == null)
        {
            return false;
        }

        if (target.IsDisguised)
        {
            return false;
        }

        if (IsTargetHiddenByPlants(target) && Vector2.Distance(transform.position, target.transform.position) > seeHiddenDistance)
        {
            return false;
        }

        return true;
    }

    /// <summary>Not destroyed, and not put away (pooled objects are deactivated).</summary>
    protected bool IsObjectStillThere(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    protected bool IsTargetHiddenByPlants(Player target)
    {
        return target != null && target.IsHidden;
    }

    /// <summary>The plant nearest to position within a short radius, or null.</summary>
    protected GameObject NearbyPlant(Vector3 position)
    {
        int count = Physics2D.OverlapCircleNonAlloc(position, plantSearchRadius, nearbyPlants, 1 << LayerMask.NameToLayer("Plant"));
        GameObject result = null;
        float nearest = float.MaxValue;

        for (int i = 0; i < count; i++)
        {
            float distance = Vector2.Distance(nearbyPlants[i].transform.position, position);

            if (distance < nearest)
            {
                nearest = distance;
                result = nearbyPlants[i].gameObject;
            }
        }

        return result;
    }

    /// <summary>
    /// Sets targetPosition for the current state: away from the threat when fleeing, else at the
    /// target object, else at the victim, else a random spot.
    /// </summary>
    protected void LocateTarget()
    {
        if (fsm.State == AIState.Fleeing)
        {
            GameObject threat = IsObjectStillThere(targetObject) ? targetObject : threatTarget;

            if (IsObjectStillThere(threat))
            {
                targetPosition = GetFleePosition(threat.transform.position);
            }
            else
            {
                SetRandomTargetPos();
            }

            return;
        }

        if (IsObjectStillThere(targetObject))
        {
            targetPosition = targetObject.transform.position;
        }
        else if (fsm.State == AIState.Attacking && victimTarget != null && victimTarget.actorState == Actor.ActorState.Alive)
        {
            targetPosition = victimTarget.transform.position;
        }
        else
        {
            SetRandomTargetPos();
        }
    }

    /// <summary>
    /// A point fleeDistance away from the threat; if straight away is out of bounds or on a
    /// hazard, directions turned up to 120 degrees either side are tried.
    /// </summary>
    private Vector3 GetFleePosition(Vector3 threatPosition)
    {
        Vector2 away = transform.position - threatPosition;

        if (away.sqrMagnitude < 0.0001f)
        {
            away = UnityEngine.Random.insideUnitCircle;
        }

        away = away.normalized;
        Vector3 first = transform.position + (Vector3)(away * fleeDistance);

        for (int i = 0; i <= 8; i++)
        {
            float angle = ((i + 1) / 2) * 30f * (i % 2 == 0 ? 1f : -1f);
            Vector2 direction = VectorExt.RotatePointAroundPivot(away, Vector2.zero, new Vector3(0f, 0f, angle));
            Vector3 candidate = transform.position + (Vector3)(direction.normalized * fleeDistance);

            if (IsGoodTargetPosition(candidate))
            {
                return candidate;
            }
        }

        return first;
    }

    private bool IsGoodTargetPosition(Vector3 position)
    {
        LevelManager levelManager = Singleton<LevelManager>.Instance;

        if (!levelManager.IsInBounds(position) || levelManager.IsPointOnHazard(position))
        {
            return false;
        }

        return Physics2D.OverlapCircle(position, actor.physicsColliderRadius, actor.obstacleLayer) == null;
    }

    #endregion

    #region Path

    /// <summary>
    /// Asks the Seeker for a path from here to targetPosition; OnPathComplete receives it. An
    /// unfinished path that already ends there is kept.
    /// </summary>
    protected void CreatePath()
    {
        if (seeker == null)
        {
            InitPathSettings();
        }

        if (!pathPending && path != null && !reachedEndOfPath && path.vectorPath.Count > 0 && Vector2.Distance(GetFinalWaypointPosition(), targetPosition) < 0.01f)
        {
            return;
        }

        pathPending = true;
        reachedEndOfPath = false;
        seeker.StartPath(transform.position, targetPosition, OnPathComplete);
    }

    /// <summary>Drops the path and any request still being computed.</summary>
    protected void DestroyPath()
    {
        if (seeker != null)
        {
            seeker.CancelCurrentPathRequest();
        }

        path = null;
        pathPending = false;
        pathLength = 0f;
        currentWaypoint = 0;
        reachedEndOfPath = true;
    }

    /// <summary>
    /// A detour: a point divertingDistance to the side of direction (the other side when that one
    /// is blocked), followed in the Diverting state, which then returns to the state before.
    /// </summary>
    protected void DivertPath(Vector3 direction)
    {
        Vector2 forward = direction;

        if (forward.sqrMagnitude < 0.0001f)
        {
            forward = transform.up;
        }

        forward = forward.normalized;
        Vector2 side = new Vector2(-forward.y, forward.x) * (UnityEngine.Random.Range(0, 2) == 0 ? 1f : -1f);
        Vector3 candidate = transform.position + (Vector3)(side * divertingDistance);

        if (!IsGoodTargetPosition(candidate))
        {
            candidate = transform.position - (Vector3)(side * divertingDistance);
        }

        targetPosition = candidate;

        if (fsm.State == AIState.Diverting)
        {
            CreatePath();
        }
        else
        {
            fsm.ChangeState(AIState.Diverting, StateTransition.Safe);
        }
    }

    protected virtual void OnPathComplete(Path p)
    {
        pathPending = false;
        currentWaypoint = 0;

        if (p.error)
        {
            // No way there: the state picks another target at its next update.
            path = null;
            pathLength = 0f;
            reachedEndOfPath = true;
            return;
        }

        path = p;
        pathLength = 0f;

        for (int i = 1; i < p.vectorPath.Count; i++)
        {
            pathLength += Vector2.Distance(p.vectorPath[i - 1], p.vectorPath[i]);
        }

        reachedEndOfPath = false;
    }

    /// <summary>
    /// Steers along the path. At its end moveDir eases to rest, reachedEndOfPath is set and
    /// pathEnd (if any) is called, once: not again while the bot stays there.
    /// </summary>
    protected void MoveOnPath(PathEndDelegate pathEnd = null)
    {
        bool hasPath = path != null && path.vectorPath != null && path.vectorPath.Count > 0;

        if (pathPending && (!hasPath || currentWaypoint >= path.vectorPath.Count))
        {
            // Waiting for the Seeker: keep the last heading.
            return;
        }

        if (hasPath)
        {
            Vector2 position = transform.position;

            while (currentWaypoint < path.vectorPath.Count && Vector2.Distance(position, path.vectorPath[currentWaypoint]) < nextWaypointDistance)
            {
                currentWaypoint++;
            }

            if (currentWaypoint < path.vectorPath.Count)
            {
                reachedEndOfPath = false;
                PushControllerTowardsNextWaypoint();
                return;
            }
        }

        bool arrived = !reachedEndOfPath;
        reachedEndOfPath = true;
        moveDir = Vector2.Lerp(moveDir, Vector2.zero, Mathf.Clamp01(moveInputSpeed * Time.deltaTime));

        if (pathEnd != null && arrived)
        {
            pathEnd();
        }
    }

    protected virtual void PushControllerTowardsNextWaypoint()
    {
        Vector2 toWaypoint = GetCurrentWaypointPosition() - transform.position;
        moveDir = Vector2.Lerp(moveDir, toWaypoint.normalized, moveInputSpeed * Time.deltaTime);
    }

    /// <summary>The waypoint being walked to; targetPosition when there is no path.</summary>
    protected Vector3 GetCurrentWaypointPosition()
    {
        if (path == null || path.vectorPath == null || path.vectorPath.Count == 0)
        {
            return targetPosition;
        }

        return path.vectorPath[Mathf.Clamp(currentWaypoint, 0, path.vectorPath.Count - 1)];
    }

    /// <summary>The end of the path; the bot's own position when there is no path.</summary>
    protected Vector3 GetFinalWaypointPosition()
    {
        if (path == null || path.vectorPath == null || path.vectorPath.Count == 0)
        {
            return transform.position;
        }

        return path.vectorPath[path.vectorPath.Count - 1];
    }

    /// <summary>Whether the current path really ends at targetPosition (not short of it).</summary>
    protected bool IsTargetPathable()
    {
        if (path == null || path.error || path.vectorPath == null || path.vectorPath.Count == 0)
        {
            return false;
        }

        return Vector2.Distance(GetFinalWaypointPosition(), targetPosition) <= pathableTolerance;
    }

    /// <summary>A random spot in the level box that is in bounds, off hazards and clear of obstacles.</summary>
    protected void SetRandomTargetPos()
    {
        Level level = Singleton<LevelManager>.Instance.level;
        Bounds bounds = (level != null && level.box != null) ? level.box.bounds : new Bounds(transform.position, new Vector3(20f, 20f, 0f));
        Vector3 candidate = transform.position;

        for (int i = 0; i < 20; i++)
        {
            candidate = new Vector3(UnityEngine.Random.Range(bounds.min.x, bounds.max.x), UnityEngine.Random.Range(bounds.min.y, bounds.max.y), transform.position.z);

            if (IsGoodTargetPosition(candidate))
            {
                break;
            }
        }

        targetPosition = candidate;
    }

    /// <summary>A random spot on the given moving floor (its centre if no sample lands on it).</summary>
    protected void SetRandomTargetPosOnMovingFloor(MovingFloor movingFloor)
    {
        if (movingFloor == null || movingFloor.collider == null)
        {
            SetRandomTargetPos();
            return;
        }

        Bounds bounds = movingFloor.collider.bounds;
        int floorMask = 1 << LayerMask.NameToLayer("MovingFloor");

        for (int i = 0; i < 10; i++)
        {
            Vector3 candidate = new Vector3(UnityEngine.Random.Range(bounds.min.x, bounds.max.x), UnityEngine.Random.Range(bounds.min.y, bounds.max.y), transform.position.z);

            if (Physics2D.OverlapPoint(candidate, floorMask) == movingFloor.collider)
            {
                targetPosition = candidate;
                return;
            }
        }

        targetPosition = new Vector3(bounds.center.x, bounds.center.y, transform.position.z);
    }

    #endregion

    #region Actions

    /// <summary>One action per tick of the action cadence; bots without actions do nothing.</summary>
    protected virtual void TakeAction()
    {
    }

    // Block, Attack and Throw restart the action cadence; the subclass presses the buttons.

    protected virtual void Block(GameObject go)
    {
        actionTimer = 0f;
    }

    /// <summary>
    /// Turns to face the target object or the victim when one is within reach in front, so the
    /// lunge goes its way (and moveDir, which lunge checks read, points at it).
    /// </summary>
    protected virtual void Attack()
    {
        actionTimer = 0f;

        GameObject target = null;

        if (IsObjectStillThere(targetObject))
        {
            target = targetObject;
        }

        if (victimTarget != null && victimTarget.actorState == Actor.ActorState.Alive && (target == null || Vector2.Distance(victimTarget.transform.position, transform.position) < Vector2.Distance(target.transform.position, transform.position)))
        {
            target = victimTarget.gameObject;
        }

        if (target == null)
        {
            return;
        }

        Vector2 offset = target.transform.position - transform.position;

        if (offset.magnitude <= attackRadius * 1.25f && offset.sqrMagnitude > 0.0001f && Vector2.Dot(offset.normalized, transform.up) > 0f)
        {
            moveDir = offset.normalized;
            actor.RotateSnapTo(moveDir);
        }
    }

    protected virtual void Throw(GameObject go)
    {
        actionTimer = 0f;
    }

    /// <summary>
    /// Whether a dash that way is possible and safe now (the actor's own dash check); the subclass
    /// then presses dash. trackFailedAttempts is for the subclass's count of failures.
    /// </summary>
    protected virtual bool Dash(Vector2 dashDirection, bool avoidObstacles = true, bool allowOutOfBounds = true, bool allowHazardInFrontOfEndPoint = true, bool trackFailedAttempts = true)
    {
        if (actor == null || actor.actorState == Actor.ActorState.Dead || actor.IsDashing)
        {
            return false;
        }

        if (dashDirection.sqrMagnitude < 0.0001f)
        {
            return false;
        }

        return actor.IsDashSafe(dashDirection.normalized, avoidObstacles, allowOutOfBounds, allowHazardInFrontOfEndPoint, true);
    }

    #endregion
}
