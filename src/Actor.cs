using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of Player and Decoy. Moves kinematically in FixedUpdate: a velocity is built from the input
/// through the virtual hooks, then the transform is swept against obstacle colliders with
/// CircleCast, and every new contact is raised as CollisionEnter2D. Also owns dash, aim, melee, the
/// damage routing of the DamageCollider, statuses (fire, slime, freeze, stun) and death.
/// </summary>
public class Actor : CollisionBehaviour
{
    public enum ActorState
    {
        Alive,
        Dead,
        Falling,
    }

    public enum DeathType
    {
        disc,
        melee,
        explosion,
        teamkill,
        telefrag,
        fire,
        squished,
        fall,
        outofbounds,
    }

    public enum KillerType
    {
        Suicide,
        Disc,
        Melee,
        Push,
        Explosion,
        GoldenDisc,
        Telefrag,
        MovingObstacle,
    }

    public static float zPos = 0f;
    public static float reviveDuration = 2f;
    public static float slimeDuration = 2.5f;
    public static float freezeDuration = 3f;

    [Header("Identity")]
    public ActorState actorState;
    public int team;
    public int playerID;
    public int characterID;
    public Character character;
    public Transform appearance;
    public GameObject shadow;
    public ParticleSystem dashTrail;
    public ParticleSystem dustTrail;
    public InterpolatedTransform interpolatedTransform;
    public Animator frozenBlockAnimator;
    public Renderer aimAssistantRenderer;

    [Header("Colliders")]
    public Collider2D physicsCollider;
    public float physicsColliderRadius;
    public Collider2D damageCollider;
    public Collider2D meleeCollider;
    public int playerLayer;
    public int obstacleLayer;
    public int collisionLayer;
    public Collider2D[] touchingObstacles = new Collider2D[16];
    public Collider2D[] teleportDestColliders = new Collider2D[8];
    public List<Collider2D> deflectedColliders = new List<Collider2D>();
    public MovingFloor movingFloor;

    [Header("Movement")]
    public Vector2 inputMove;
    public Vector2 lastInputMove;
    public Vector2 lastRotation = Vector2.up;
    public Vector2 velocity;
    public Vector2 velocityStored;
    public float speedLimit = 60f;
    public float walkSpeed = 10f;
    public float walkSpeedUnarmed = 11f;
    public float aimSpeed = 4f;
    public float retrieveSpeed = 6f;
    public float controlledSpeed = 3f;
    public float wadeFactor = 0.7f;
    public float slimedFactor = 0.5f;
    /// <summary>Share of the gap to the walking velocity closed each physics step (1 = no slide).</summary>
    public float slideFactor = 0.3f;
    /// <summary>Frozen actors lose this share of their speed per second.</summary>
    public float slideFactorMin = 0.5f;
    public float bounciness = 0.5f;
    public float turnSpeed = 1440f;
    public bool canWalk = true;
    public bool canRotate = true;
    public float timeScaler = 1f;
    public float edgeAssist;
    public bool isWading;
    public bool IsOnWetFloor;

    [Header("Dash")]
    public bool canDash = true;
    public float dashForce = 45f;
    public float dashDuration = 0.15f;
    public float dashCooldown = 0.5f;
    public float dashTimer;
    public float dashCooldownTimer;
    public Vector2 dashDirection;
    public float currentDashAmt;
    /// <summary>Whole distance of a dash, slide-out included; set from the dash values.</summary>
    public float dashDistance;
    /// <summary>Distance covered while the dash itself lasts (and dodges hits).</summary>
    public float dashDistanceInvulnerable;
    public bool stopDashOnHazards;

    [Header("Aim")]
    public float aimTimer;
    /// <summary>Hold time before a press counts as aiming; a release before it throws at power 0.</summary>
    public float aimStartTime = 0.12f;
    /// <summary>Hold time at which aimPower reaches aimMaxPower.</summary>
    public float aimDuration = 0.8f;
    public float aimPower;
    public float aimMaxPower = 1f;
    public float aimMoveLag;
    public float aimMoveLagDuration = 0.3f;

    [Header("Melee")]
    public int attacksLeft;
    public bool isCoolingAttack;
    public float attackCooldownTimer;
    public float attackCooldownDuration = 0.3f;
    public float meleeTimer;
    public float meleeDuration = 0.2f;
    public bool isLunging;
    public float lungeSpeed = 30f;
    public float lungeDuration = 0.12f;
    public float lungeCooldown = 0.35f;
    public float lungeCooldownTimer;

    [Header("Status")]
    public bool IsInvulnerable;
    public bool justBecomeVulernable;
    public bool isSpawningIn;
    public bool isShowingOff;
    public float showOffTimer;
    public float showOffDuration;
    public Vector2 showOffDirection;
    public bool IsStunned;
    public float stunTimer;
    /// <summary>Length of the stun in progress; stunTimer counts up to it.</summary>
    public float pushStunDuration;
    public bool isOnFire;
    public float burnTimer;
    public float burnDuration = 3f;
    public Actor fireOwner;
    [SerializeField]
    protected bool _isSlimed;
    public bool isSlimeTiming;
    public float slimeTimer;
    [SerializeField]
    protected bool _isFrozen;
    public float freezeTimer;
    public bool canUseTeleportal = true;

    [Header("Death")]
    public Actor killer;
    public KillerType killerType;
    public float killerTimer;
    public float fallTimer;
    /// <summary>Time into a fall during which a dash or teleport still saves the actor.</summary>
    public float fallAffordance = 0.15f;
    public float fallDuration = 0.5f;
    public float reviveTimer;
    public bool gettingRevivedThisFrame;

    private bool _isDashing;
    private bool _isAiming;
    private bool _isAttacking;
    private float dashForceDefault;
    private int collisionLayerDefault;
    private float lastAimTimer;
    private Vector2 lungeDirection;
    private float lungeTimer;
    private Vector2 pushVelocity;
    private float pushTimer;
    private float pushDuration;
    private Vector2 lastHitDirection;
    private Teleportal teleportalExit;
    private HashSet<Collider2D> contactsNow = new HashSet<Collider2D>();
    private HashSet<Collider2D> contactsLast = new HashSet<Collider2D>();
    private Collider2D[] groundColliders = new Collider2D[32];

    private const float skinWidth = 0.01f;
    private const float contactOffset = 0.05f;
    private const float pushBlameDuration = 1.5f;

    public virtual bool IsDashing
    {
        get { return _isDashing; }
        set { _isDashing = value; }
    }

    public virtual bool IsAiming
    {
        get { return _isAiming; }
        set { _isAiming = value; }
    }

    public virtual bool IsAttacking
    {
        get { return _isAttacking; }
        set { _isAttacking = value; }
    }

    public virtual bool IsSlimed
    {
        get { return _isSlimed; }
        set
        {
            _isSlimed = value;
            if (character != null)
            {
                character.IsSlimed = _isSlimed || _isFrozen;
            }
        }
    }

    public virtual bool IsFrozen
    {
        get { return _isFrozen; }
        set
        {
            _isFrozen = value;
            if (character != null)
            {
                character.IsSlimed = _isSlimed || _isFrozen;
            }
        }
    }

    #region LIFECYCLE

    /// <summary>
    /// Fills the layer masks and radius the prefab left empty. Runs before Start because a pooled
    /// decoy is initialised right after it is spawned.
    /// </summary>
    protected virtual void Awake()
    {
        if (obstacleLayer == 0)
        {
            obstacleLayer = LayerBit("Obstacle");
        }
        if (playerLayer == 0)
        {
            playerLayer = LayerBit("Player");
        }
        if (collisionLayer == 0)
        {
            collisionLayer = obstacleLayer;
        }
        collisionLayerDefault = collisionLayer | obstacleLayer;
        if (interpolatedTransform == null)
        {
            interpolatedTransform = GetComponent<InterpolatedTransform>();
        }
        if (physicsColliderRadius <= 0f)
        {
            CircleCollider2D circle = physicsCollider as CircleCollider2D;
            physicsColliderRadius = circle != null ? circle.radius * Mathf.Abs(transform.lossyScale.x) : 0.5f;
        }
        dashForceDefault = dashForce;
        UpdateDashDistances();
    }

    protected virtual void OnEnable()
    {
        contactsNow.Clear();
        contactsLast.Clear();
    }

    protected virtual void Start()
    {
        UpdateDashDistances();
    }

    /// <summary>
    /// Resets everything a round, a respawn or a revive starts from: alive, still, no dash, no
    /// attack, no status, blame on itself.
    /// </summary>
    public void Init()
    {
        actorState = ActorState.Alive;
        velocity = Vector2.zero;
        velocityStored = Vector2.zero;
        inputMove = Vector2.zero;
        IsDashing = false;
        dashTimer = 0f;
        dashCooldownTimer = 0f;
        currentDashAmt = 0f;
        dashForce = dashForceDefault;
        canDash = true;
        collisionLayer = collisionLayerDefault;
        isLunging = false;
        lungeTimer = 0f;
        IsAttacking = false;
        meleeTimer = 0f;
        isCoolingAttack = false;
        attackCooldownTimer = 0f;
        lungeCooldownTimer = 0f;
        deflectedColliders.Clear();
        if (meleeCollider != null)
        {
            meleeCollider.enabled = false;
        }
        aimTimer = 0f;
        lastAimTimer = 0f;
        aimPower = 0f;
        aimMoveLag = 0f;
        IsAiming = false;
        IsStunned = false;
        stunTimer = 0f;
        pushTimer = 0f;
        pushDuration = 0f;
        IsInvulnerable = false;
        justBecomeVulernable = false;
        isShowingOff = false;
        showOffTimer = 0f;
        if (isOnFire)
        {
            ToggleFire(false, false);
        }
        burnTimer = 0f;
        fireOwner = null;
        isSlimeTiming = false;
        slimeTimer = 0f;
        IsSlimed = false;
        if (IsFrozen)
        {
            Unfreeze();
        }
        freezeTimer = 0f;
        fallTimer = 0f;
        isWading = false;
        IsOnWetFloor = false;
        canUseTeleportal = true;
        teleportalExit = null;
        lastHitDirection = Vector2.zero;
        gettingRevivedThisFrame = false;
        contactsNow.Clear();
        contactsLast.Clear();
        SetKiller(this, KillerType.Suicide, 0f);
        if (physicsCollider != null)
        {
            physicsCollider.enabled = true;
        }
        if (damageCollider != null)
        {
            damageCollider.enabled = true;
        }
        if (character != null)
        {
            character.Reset();
            if (character.anim != null)
            {
                character.anim.SetBool("IsBurnt", false);
                character.anim.SetBool("IsOnFire", false);
                character.anim.SetBool("IsFalling", false);
                character.anim.SetFloat("MoveSpeed", 0f);
            }
        }
        if (frozenBlockAnimator != null)
        {
            frozenBlockAnimator.SetBool("IsOn", false);
        }
    }

    protected virtual void Update()
    {
        float step = Time.deltaTime * timeScaler;
        justBecomeVulernable = false;
        RunKillerTimer();
        CooldownAttack();
        CooldownStun();
        if (isShowingOff)
        {
            showOffTimer += step;
            if (showOffTimer >= showOffDuration)
            {
                isShowingOff = false;
            }
        }
        RunStatusTimers(step);
        canDash = actorState != ActorState.Dead && canWalk && !IsDashing && dashCooldownTimer <= 0f && !IsStunned && !IsFrozen;
        if (character != null && character.anim != null)
        {
            character.anim.SetFloat("MoveSpeed", actorState == ActorState.Alive ? velocity.magnitude : 0f);
        }
    }

    /// <summary>
    /// One physics step: ground statuses, velocity from walk, dash, lunge, pushback or slide, turn,
    /// sweep against obstacles, squish and actor overlaps, then the hazard check that starts a fall.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        contactsNow.Clear();
        if (actorState == ActorState.Dead)
        {
            velocity = Vector2.zero;
            SwapContacts();
            return;
        }
        float step = Time.fixedDeltaTime * timeScaler;
        Physics2D.SyncTransforms();
        UpdateMovingFloor();
        if (dashCooldownTimer > 0f)
        {
            dashCooldownTimer -= step;
        }
        if (lungeCooldownTimer > 0f)
        {
            lungeCooldownTimer -= step;
        }

        if (actorState == ActorState.Falling)
        {
            fallTimer += step;
            velocity *= Mathf.Clamp01(1f - 6f * Time.fixedDeltaTime);
            // A dash started within the affordance window calls FallSaved and leaves this branch.
            if (fallTimer >= fallAffordance + fallDuration)
            {
                Die(DeathType.fall);
            }
            if (actorState == ActorState.Falling)
            {
                MoveTo(MoveAndCollide(transform.position, velocity * Time.fixedDeltaTime));
            }
            SwapContacts();
            return;
        }

        CheckGround();

        if (isShowingOff && inputMove.magnitude > 0.5f)
        {
            isShowingOff = false;
        }
        bool mayWalk = canWalk && !isSpawningIn && !IsStunned && !IsFrozen && !isShowingOff && !isLunging;
        Vector2 walk = mayWalk ? CalculateWalk() : Vector2.zero;
        walk = SlowDownForHazards(walk);

        Vector2 dash = CalculateDash();
        if (IsDashing || dash != Vector2.zero)
        {
            velocity = dash;
        }
        else if (isLunging)
        {
            lungeTimer += step;
            float t = lungeTimer / lungeDuration;
            if (t >= 1f)
            {
                StopLunge(false);
            }
            else
            {
                velocity = lungeDirection * lungeSpeed * (1f - t) * timeScaler;
            }
        }
        else if (pushTimer < pushDuration)
        {
            pushTimer += step;
            velocity = Vector2.Lerp(pushVelocity * timeScaler, walk, Mathf.Clamp01(pushTimer / pushDuration));
        }
        else if (IsFrozen)
        {
            velocity *= Mathf.Clamp01(1f - slideFactorMin * Time.fixedDeltaTime);
        }
        else
        {
            velocity = Vector2.Lerp(velocity, walk, Mathf.Clamp01(slideFactor * timeScaler));
        }
        velocity = Vector2.ClampMagnitude(velocity, speedLimit);

        Turn(step);

        Vector3 newPosition = MoveAndCollide(transform.position, velocity * Time.fixedDeltaTime);
        CheckForSquishing(ref newPosition);
        MoveTo(newPosition);
        if (actorState == ActorState.Alive)
        {
            PenetrateActors();
        }
        StopDashOnHazards();
        velocityStored = velocity;

        if (actorState == ActorState.Alive && !IsDashing && !isSpawningIn && IsPlaying() && IsPositionOverHazard(transform.position))
        {
            StartFall();
        }
        SwapContacts();
    }

    #endregion

    #region MOVEMENT

    protected virtual Vector2 CalculateWalk()
    {
        return Vector2.ClampMagnitude(inputMove, 1f) * GetMoveSpeed();
    }

    protected virtual float GetMoveSpeed()
    {
        float speed = IsAiming ? aimSpeed : walkSpeed;
        if (isWading)
        {
            speed *= wadeFactor;
        }
        if (IsSlimed)
        {
            speed *= slimedFactor;
        }
        return speed * Mathf.Clamp(timeScaler, 1f, 1.75f);
    }

    /// <summary>Takes and returns a walking velocity; the base leaves it as it is.</summary>
    protected virtual Vector2 SlowDownForHazards(Vector2 moveAmount)
    {
        return moveAmount;
    }

    /// <summary>
    /// Turns toward the show-off direction, the dash or the stick, at turnSpeed degrees a second.
    /// </summary>
    private void Turn(float step)
    {
        if (inputMove.sqrMagnitude > 0.01f)
        {
            lastInputMove = inputMove;
        }
        if (!canRotate || IsFrozen || IsStunned)
        {
            return;
        }
        Vector2 face = isShowingOff ? showOffDirection : (IsDashing ? dashDirection : inputMove);
        if (face.sqrMagnitude > 0.01f)
        {
            float current = transform.eulerAngles.z;
            float delta = Mathf.DeltaAngle(current, Vector2.SignedAngle(Vector2.up, face));
            float maxTurn = turnSpeed * step;
            transform.rotation = Quaternion.Euler(0f, 0f, current + Mathf.Clamp(delta, -maxTurn, maxTurn));
        }
        lastRotation = transform.up;
    }

    public void RotateSnapTo(Vector2 direction)
    {
        if (direction.sqrMagnitude < 0.000001f)
        {
            return;
        }
        direction = direction.normalized;
        transform.rotation = Quaternion.Euler(0f, 0f, Vector2.SignedAngle(Vector2.up, direction));
        lastRotation = direction;
        lastInputMove = direction;
    }

    public void RotateSnapToLastInputMove()
    {
        RotateSnapTo(lastInputMove);
    }

    /// <summary>
    /// Sweeps the physics circle along move against collisionLayer (triggers ignored), sliding
    /// along what it hits, taking the pushed-into part out of the velocity and raising
    /// CollisionEnter2D for each newly touched collider.
    /// </summary>
    private Vector2 MoveAndCollide(Vector2 start, Vector2 move)
    {
        bool hitTriggers = Physics2D.queriesHitTriggers;
        Physics2D.queriesHitTriggers = false;
        Vector2 position = start;
        for (int i = 0; i < 3 && move.sqrMagnitude > 0.00000001f; i++)
        {
            float distance = move.magnitude;
            Vector2 direction = move / distance;
            RaycastHit2D hit = Physics2D.CircleCast(position, physicsColliderRadius, direction, distance + skinWidth, collisionLayer);
            if (!hit)
            {
                position += move;
                break;
            }
            float travel = Mathf.Max(0f, hit.distance - skinWidth);
            position += direction * travel;
            Vector2 normal = hit.normal;
            move = direction * (distance - travel);
            move -= Vector2.Dot(move, normal) * normal;
            float into = Vector2.Dot(velocity, normal);
            if (into < 0f)
            {
                velocity -= into * normal;
            }
            if (pushTimer < pushDuration)
            {
                pushVelocity = Vector2.Reflect(pushVelocity, normal) * bounciness;
            }
            Physics2D.queriesHitTriggers = hitTriggers;
            TouchCollider(normal, hit.collider);
            Physics2D.queriesHitTriggers = false;
        }
        Physics2D.queriesHitTriggers = hitTriggers;
        return position;
    }

    private void MoveTo(Vector3 position)
    {
        transform.position = new Vector3(position.x, position.y, transform.position.z);
        Physics2D.SyncTransforms();
    }

    private void TouchCollider(Vector2 normal, Collider2D collider)
    {
        if (collider == null || !contactsNow.Add(collider))
        {
            return;
        }
        if (!contactsLast.Contains(collider))
        {
            CollisionEnter2D(normal, collider);
        }
    }

    private void SwapContacts()
    {
        HashSet<Collider2D> previous = contactsLast;
        contactsLast = contactsNow;
        contactsNow = previous;
        contactsNow.Clear();
    }

    /// <summary>
    /// Pushes newPosition out of the obstacles it overlaps, a few passes deep. What is still
    /// overlapped after the last pass while a moving obstacle is involved squishes the actor.
    /// </summary>
    public virtual void CheckForSquishing(ref Vector3 newPosition, int recursionDepth = 0)
    {
        if (physicsCollider == null || !physicsCollider.enabled || actorState == ActorState.Dead)
        {
            return;
        }
        Vector3 current = transform.position;
        transform.position = new Vector3(newPosition.x, newPosition.y, current.z);
        Physics2D.SyncTransforms();
        bool hitTriggers = Physics2D.queriesHitTriggers;
        Physics2D.queriesHitTriggers = false;
        int overlaps = Physics2D.OverlapCircleNonAlloc(newPosition, physicsColliderRadius - skinWidth, touchingObstacles, obstacleLayer);
        Physics2D.queriesHitTriggers = hitTriggers;
        Vector2 correction = Vector2.zero;
        MovingObstacle mover = null;
        for (int i = 0; i < overlaps; i++)
        {
            Collider2D obstacle = touchingObstacles[i];
            ColliderDistance2D distance = obstacle.Distance(physicsCollider);
            if (distance.distance < 0f)
            {
                correction += distance.normal * distance.distance;
                if (obstacle.CompareTag("MovingObstacle"))
                {
                    MovingObstacle movingObstacle = obstacle.GetComponent<MovingObstacle>();
                    if (movingObstacle != null && movingObstacle.movementState == MovingObstacle.MovementState.Moving)
                    {
                        mover = movingObstacle;
                    }
                }
            }
        }
        transform.position = current;
        Physics2D.SyncTransforms();
        if (correction == Vector2.zero)
        {
            return;
        }
        if (recursionDepth < 3)
        {
            newPosition += (Vector3)correction;
            CheckForSquishing(ref newPosition, recursionDepth + 1);
            return;
        }
        // Still wedged after the passes: pressed between a moving obstacle and something else.
        if (mover != null && correction.magnitude > physicsColliderRadius * 0.1f)
        {
            Actor owner = mover.moveOwner;
            if (owner != null)
            {
                SetKiller(owner, KillerType.MovingObstacle, 1.5f);
            }
            lastHitDirection = correction;
            Die(DeathType.squished);
        }
    }

    /// <summary>
    /// Separates this actor from the live actors it overlaps on playerLayer (a dasher keeps its line
    /// and the one it hits gives way and is shoved, with the blame) and raises CollisionEnter2D for
    /// new contacts, dead bodies included.
    /// </summary>
    protected virtual void PenetrateActors()
    {
        if (physicsCollider == null || !physicsCollider.enabled)
        {
            return;
        }
        Vector2 position = transform.position;
        int overlaps = Physics2D.OverlapCircleNonAlloc(position, physicsColliderRadius + contactOffset, touchingObstacles, playerLayer);
        for (int i = 0; i < overlaps; i++)
        {
            Collider2D other = touchingObstacles[i];
            if (other.transform == transform || other.isTrigger)
            {
                continue;
            }
            Actor otherActor = other.GetComponent<Actor>();
            // A decoy and its owner ignore each other (GameManager.CreateDecoy).
            Decoy decoy = otherActor as Decoy;
            if (otherActor == null || (decoy != null && decoy.owner == this))
            {
                continue;
            }
            Vector2 away = position - (Vector2)other.transform.position;
            float distance = away.magnitude;
            Vector2 normal = distance > 0.0001f ? away / distance : -(Vector2)transform.up;
            if (otherActor.actorState != ActorState.Dead)
            {
                float overlap = physicsColliderRadius + otherActor.physicsColliderRadius - distance;
                if (overlap > 0f)
                {
                    float share = 0.5f;
                    if (otherActor.IsDashing && !IsDashing)
                    {
                        share = 1f;
                    }
                    else if (IsDashing && !otherActor.IsDashing)
                    {
                        share = 0f;
                    }
                    if (share > 0f)
                    {
                        position = MoveAndCollide(position, normal * overlap * share);
                    }
                }
                if (otherActor.IsDashing && !IsDashing && !contactsLast.Contains(other))
                {
                    StartPushback(otherActor.velocity, 0.2f, 0f);
                    if (otherActor is Player)
                    {
                        SetKiller(otherActor, KillerType.Push, pushBlameDuration);
                    }
                }
            }
            TouchCollider(normal, other);
        }
        MoveTo(position);
    }

    /// <summary>Rides a moving floor by parenting to it while standing on it.</summary>
    private void UpdateMovingFloor()
    {
        int floorMask = LayerBit("MovingFloor");
        Collider2D floor = floorMask != 0 ? Physics2D.OverlapPoint(transform.position, floorMask) : null;
        MovingFloor floorUnder = floor != null ? floor.GetComponent<MovingFloor>() : null;
        if (floorUnder != null)
        {
            if (transform.parent != floorUnder.transform && (transform.parent == null || movingFloor != null))
            {
                SetParentKeepingInterpolation(floorUnder.transform);
            }
            movingFloor = floorUnder;
        }
        else if (movingFloor != null)
        {
            if (transform.parent == movingFloor.transform)
            {
                SetParentKeepingInterpolation(null);
            }
            movingFloor = null;
        }
    }

    private void SetParentKeepingInterpolation(Transform newParent)
    {
        Transform oldParent = transform.parent;
        transform.SetParent(newParent, true);
        if (interpolatedTransform != null)
        {
            interpolatedTransform.ReparentPreviousTransforms(oldParent, newParent);
        }
    }

    public virtual void StartPushback(Vector2 direction, float duration, float stunDuration = 0f)
    {
        pushVelocity = direction;
        pushDuration = Mathf.Max(duration, 0.0001f);
        pushTimer = 0f;
        velocity = direction;
        StopLunge(false);
        if (stunDuration > 0f)
        {
            IsStunned = true;
            stunTimer = 0f;
            pushStunDuration = stunDuration;
            StopAiming();
        }
    }

    /// <summary>
    /// Counts the stun up to pushStunDuration. The stun ends on the call after the timer reaches
    /// it, so an override still sees the last stunned frame.
    /// </summary>
    protected virtual void CooldownStun()
    {
        if (!IsStunned)
        {
            return;
        }
        if (stunTimer >= pushStunDuration)
        {
            IsStunned = false;
            stunTimer = 0f;
            return;
        }
        stunTimer += Time.deltaTime * timeScaler;
    }

    #endregion

    #region HAZARDS

    public bool IsPositionOverHazard(Vector3 position)
    {
        return Singleton<LevelManager>.Instance.IsPositionOverHazard(position, physicsColliderRadius * 0.5f);
    }

    public bool IsPositionTouchingHazard(Vector3 position)
    {
        return IsPositionTouchingHazard((Vector2)position, physicsColliderRadius);
    }

    /// <summary>True when the point, or any of eight points around it at radius, has no floor.</summary>
    public bool IsPositionTouchingHazard(Vector2 position, float radius)
    {
        LevelManager levelManager = Singleton<LevelManager>.Instance;
        if (levelManager.IsPointOnHazard(position))
        {
            return true;
        }
        if (radius <= 0f)
        {
            return false;
        }
        for (int i = 0; i < 8; i++)
        {
            if (levelManager.IsPointOnHazard(position + (Vector2)(Quaternion.Euler(0f, 0f, i * 45f) * Vector3.up) * radius))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Samples eight directions on two rings. Returns the unit vector pointing away from the hazard
    /// samples (zero when none, or when they balance out) and how many samples were on a hazard.
    /// </summary>
    public Vector2 GetHazardNormal(Vector2 position, float radius, float innerRadius, out int hazardCount)
    {
        LevelManager levelManager = Singleton<LevelManager>.Instance;
        Vector2 towardHazard = Vector2.zero;
        hazardCount = 0;
        for (int i = 0; i < 8; i++)
        {
            Vector2 direction = Quaternion.Euler(0f, 0f, i * 45f) * Vector3.up;
            if (levelManager.IsPointOnHazard(position + direction * radius))
            {
                towardHazard += direction;
                hazardCount++;
            }
            if (levelManager.IsPointOnHazard(position + direction * innerRadius))
            {
                towardHazard += direction;
                hazardCount++;
            }
        }
        if (towardHazard.sqrMagnitude < 0.0001f)
        {
            return Vector2.zero;
        }
        return -towardHazard.normalized;
    }

    public bool IsInLineOfSight(Vector3 target)
    {
        Vector2 toTarget = target - transform.position;
        bool hitTriggers = Physics2D.queriesHitTriggers;
        Physics2D.queriesHitTriggers = false;
        bool blocked = Physics2D.Raycast(transform.position, toTarget.normalized, toTarget.magnitude, obstacleLayer);
        Physics2D.queriesHitTriggers = hitTriggers;
        return !blocked;
    }

    public bool IsDashSafe(Vector3 direction)
    {
        return IsDashSafe(direction, true, true, true, true);
    }

    public bool IsDashSafe(Vector3 direction, bool avoidObstacles, bool allowOutOfBounds, bool allowHazardInFrontOfEndPoint, bool allowHazardsAlongPath)
    {
        return IsDashSafeFromPosition(transform.position, direction, avoidObstacles, allowOutOfBounds, allowHazardInFrontOfEndPoint, allowHazardsAlongPath);
    }

    /// <summary>
    /// Whether a dash of dashDistance from position lands on floor. avoidObstacles: a wall in the
    /// way makes it unsafe (otherwise the dash ends at the wall); allowOutOfBounds: the landing may
    /// be outside the level bounds; allowHazardInFrontOfEndPoint: a hazard just past the landing is
    /// accepted; allowHazardsAlongPath: the dash may fly over hazards on the way.
    /// </summary>
    public bool IsDashSafeFromPosition(Vector3 position, Vector3 direction, bool avoidObstacles, bool allowOutOfBounds, bool allowHazardInFrontOfEndPoint, bool allowHazardsAlongPath)
    {
        Vector2 dir = direction;
        if (dir.sqrMagnitude < 0.000001f)
        {
            return false;
        }
        dir = dir.normalized;
        Vector2 start = position;
        float distance = dashDistance;
        bool hitTriggers = Physics2D.queriesHitTriggers;
        Physics2D.queriesHitTriggers = false;
        RaycastHit2D hit = Physics2D.CircleCast(start, physicsColliderRadius, dir, distance, obstacleLayer);
        Physics2D.queriesHitTriggers = hitTriggers;
        if (hit)
        {
            if (avoidObstacles)
            {
                return false;
            }
            distance = Mathf.Max(0f, hit.distance - skinWidth);
        }
        Vector2 end = start + dir * distance;
        if (IsPositionOverHazard(end))
        {
            return false;
        }
        if (!allowOutOfBounds && !Singleton<LevelManager>.Instance.IsInBounds(end))
        {
            return false;
        }
        if (!allowHazardInFrontOfEndPoint && IsPositionOverHazard(end + dir * physicsColliderRadius * 2f))
        {
            return false;
        }
        if (!allowHazardsAlongPath)
        {
            for (int i = 1; i < 4; i++)
            {
                if (IsPositionOverHazard(start + dir * distance * i / 4f))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool IsLungeSafe(Vector2 direction)
    {
        if (direction.sqrMagnitude < 0.000001f)
        {
            return true;
        }
        return !IsPositionOverHazard((Vector2)transform.position + direction.normalized * lungeSpeed * lungeDuration * 0.5f);
    }

    /// <summary>
    /// Statuses that come from what the actor stands on: plants (wading), wet floor, fire and ice
    /// cells of the CellManager grid, burning FireCells and slime puddles.
    /// </summary>
    private void CheckGround()
    {
        Vector2 position = transform.position;
        float probe = physicsColliderRadius * 0.5f;
        int plantMask = LayerBit("Plant");
        isWading = plantMask != 0 && Physics2D.OverlapCircle(position, probe, plantMask) != null;
        int wetMask = LayerBit("WetFloor");
        bool onWater = wetMask != 0 && Physics2D.OverlapPoint(position, wetMask) != null;

        bool onSlime = false;
        int count = Physics2D.OverlapCircleNonAlloc(position, probe, groundColliders, ~0);
        for (int i = 0; i < count; i++)
        {
            SlimeCell slime = groundColliders[i].GetComponent<SlimeCell>();
            if (slime != null && slime.isActive)
            {
                onSlime = true;
            }
            FireCell fire = groundColliders[i].GetComponent<FireCell>();
            if (fire != null && fire.isBurning)
            {
                CatchFire(fire.fireOwner);
            }
        }
        CellManager cells = Singleton<CellManager>.Instance;
        Actor fireCellOwner;
        if (cells.IsPositionTouchingCellType(position, CellManager.CellType.Fire, out fireCellOwner))
        {
            CatchFire(fireCellOwner);
        }
        bool onIce = cells.IsPositionTouchingCellType(position, CellManager.CellType.Ice);

        IsOnWetFloor = onWater || onSlime || onIce;
        if (onSlime || onIce)
        {
            if (!IsSlimed)
            {
                IsSlimed = true;
            }
            isSlimeTiming = false;
            slimeTimer = 0f;
        }
        else if (IsSlimed && !isSlimeTiming)
        {
            isSlimeTiming = true;
            slimeTimer = 0f;
        }
    }

    /// <summary>Plants lose track of the actor (it died, teleported or stepped out of hiding).</summary>
    public void NotifyPlantsOfDeath()
    {
        isWading = false;
    }

    public virtual void StartFall()
    {
        if (actorState != ActorState.Alive)
        {
            return;
        }
        actorState = ActorState.Falling;
        fallTimer = 0f;
        StopLunge(false);
        InterruptAttack();
        if (character != null && character.anim != null)
        {
            character.anim.SetBool("IsFalling", true);
        }
    }

    protected virtual void FallSaved()
    {
        if (actorState != ActorState.Falling)
        {
            return;
        }
        actorState = ActorState.Alive;
        fallTimer = 0f;
        if (character != null && character.anim != null)
        {
            character.anim.SetBool("IsFalling", false);
        }
    }

    #endregion

    #region DASH

    /// <summary>
    /// Dashes along the stick (or facing). Refused while dead, past the fall affordance, unable to
    /// walk, dashing, cooling down, stunned, frozen or lunging. Ends aiming and saves a fall.
    /// </summary>
    public virtual bool Dash()
    {
        if (actorState == ActorState.Dead || (actorState == ActorState.Falling && fallTimer > fallAffordance))
        {
            return false;
        }
        if (!canWalk || isSpawningIn || IsDashing || dashCooldownTimer > 0f || IsStunned || IsFrozen || isLunging)
        {
            return false;
        }
        StopAiming();
        isShowingOff = false;
        dashForce = dashForceDefault;
        dashDirection = inputMove.sqrMagnitude > 0.01f ? inputMove.normalized : (Vector2)transform.up;
        IsDashing = true;
        dashTimer = 0f;
        currentDashAmt = dashForce;
        dashCooldownTimer = dashCooldown;
        canDash = false;
        pushTimer = pushDuration;
        RotateSnapTo(dashDirection);
        if (actorState == ActorState.Falling)
        {
            FallSaved();
        }
        if (dashTrail != null)
        {
            dashTrail.Play();
        }
        if (character != null && character.anim != null)
        {
            character.anim.SetTrigger("Dash");
        }
        return true;
    }

    /// <summary>
    /// The dash velocity for this step. The dash ends on the call after dashTimer reaches
    /// dashDuration, so an override still sees the finished dash once.
    /// </summary>
    protected virtual Vector2 CalculateDash()
    {
        if (!IsDashing)
        {
            return Vector2.zero;
        }
        if (dashTimer >= dashDuration)
        {
            StopDash(false, false);
            return Vector2.zero;
        }
        dashTimer += Time.fixedDeltaTime * timeScaler;
        currentDashAmt = dashForce;
        return dashDirection * currentDashAmt * timeScaler;
    }

    /// <summary>With stopDashOnHazards set, a dash that passes over a hazard ends there.</summary>
    protected virtual void StopDashOnHazards()
    {
        if (stopDashOnHazards && IsDashing && IsPositionOverHazard(transform.position))
        {
            StopDash(true, false);
        }
    }

    /// <summary>
    /// Ends the dash. stopMomentum also stops the actor; resetCooldown makes the next dash
    /// available at once. Obstacles are collided with again (a pass-through dash is over).
    /// </summary>
    public void StopDash(bool stopMomentum, bool resetCooldown)
    {
        IsDashing = false;
        dashTimer = 0f;
        currentDashAmt = 0f;
        if (stopMomentum)
        {
            velocity = Vector2.zero;
        }
        if (resetCooldown)
        {
            dashCooldownTimer = 0f;
        }
        collisionLayer |= obstacleLayer;
        if (dashTrail != null)
        {
            dashTrail.Stop();
        }
    }

    private void UpdateDashDistances()
    {
        float baseForce = dashForceDefault > 0f ? dashForceDefault : dashForce;
        dashDistanceInvulnerable = baseForce * dashDuration;
        // After the dash the velocity closes slideFactor of the gap each step: the slide-out is a
        // geometric series of the last dash step.
        float slide = Mathf.Clamp(slideFactor, 0.01f, 1f);
        dashDistance = dashDistanceInvulnerable + baseForce * Time.fixedDeltaTime * (1f - slide) / slide;
    }

    #endregion

    #region AIM

    /// <summary>
    /// Called every frame the throw is held, after the caller has advanced aimTimer. Power grows
    /// from 0 at aimStartTime to aimMaxPower at aimDuration. IsAiming follows the timer one call
    /// late, so an override sees the first aiming frame as "not yet aiming".
    /// </summary>
    public virtual void Aim()
    {
        if (lastAimTimer >= aimStartTime && aimTimer >= aimStartTime)
        {
            IsAiming = true;
        }
        if (aimTimer < aimStartTime)
        {
            aimPower = 0f;
        }
        else
        {
            aimPower = aimMaxPower * Mathf.Clamp01((aimTimer - aimStartTime) / Mathf.Max(aimDuration - aimStartTime, 0.0001f));
        }
        lastAimTimer = aimTimer;
    }

    public virtual void StopAiming()
    {
        if (IsAiming)
        {
            aimMoveLag = 1f;
        }
        IsAiming = false;
        aimTimer = 0f;
        lastAimTimer = 0f;
        aimPower = 0f;
    }

    #endregion

    #region MELEE

    /// <summary>
    /// A swing with a weapon (melee collider on, one attack used) or, without one, a bare lunge. A
    /// second swing during the first restarts the swing window. Lunges forward when the lunge is
    /// off cooldown and does not end over a hazard.
    /// </summary>
    public virtual bool Attack()
    {
        if (actorState != ActorState.Alive || IsStunned || IsFrozen)
        {
            return false;
        }
        bool armed = HasWeapon();
        Vector2 direction = inputMove.sqrMagnitude > 0.01f ? inputMove.normalized : (Vector2)transform.up;
        RotateSnapTo(direction);
        meleeTimer = meleeDuration;
        if (armed)
        {
            IsAttacking = true;
            deflectedColliders.Clear();
            if (meleeCollider != null)
            {
                meleeCollider.enabled = true;
            }
            attacksLeft--;
            if (character != null && character.anim != null)
            {
                character.anim.SetTrigger("Attack");
            }
        }
        isCoolingAttack = true;
        attackCooldownTimer = attackCooldownDuration;
        if (lungeCooldownTimer <= 0f && IsLungeSafe(direction))
        {
            isLunging = true;
            lungeTimer = 0f;
            lungeDirection = direction;
        }
        lungeCooldownTimer = lungeCooldown;
        Player player = this as Player;
        if (player != null)
        {
            player.metadata.Attacks++;
        }
        return true;
    }

    protected virtual bool HasWeapon()
    {
        return false;
    }

    protected virtual bool CanDisarm()
    {
        return false;
    }

    /// <summary>Runs the swing window and the attack cooldown.</summary>
    protected virtual void CooldownAttack()
    {
        float step = Time.deltaTime * timeScaler;
        if (meleeTimer > 0f)
        {
            meleeTimer -= step;
            if (meleeTimer <= 0f)
            {
                meleeTimer = 0f;
                EndSwing();
            }
        }
        if (isCoolingAttack)
        {
            attackCooldownTimer -= step;
            if (attackCooldownTimer <= 0f)
            {
                attackCooldownTimer = 0f;
                isCoolingAttack = false;
            }
        }
    }

    protected virtual void InterruptAttack()
    {
        meleeTimer = 0f;
        EndSwing();
        StopLunge(false);
    }

    protected IEnumerator InterruptAttackDelayed()
    {
        yield return null;
        InterruptAttack();
    }

    private void EndSwing()
    {
        if (IsAttacking)
        {
            IsAttacking = false;
        }
        if (meleeCollider != null)
        {
            meleeCollider.enabled = false;
        }
    }

    public void StopLunge(bool stopVelocity)
    {
        isLunging = false;
        lungeTimer = 0f;
        if (stopVelocity)
        {
            velocity = Vector2.zero;
        }
    }

    /// <summary>
    /// What this actor's swing touched (see MeleeCollider): a projectile is noted as deflected for
    /// this swing; another swing or a shield stops the lunge and bounces the actor back.
    /// </summary>
    public virtual void OnMeleeColliderTriggered(Collider2D collider)
    {
        if (actorState == ActorState.Dead)
        {
            return;
        }
        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            if (!deflectedColliders.Contains(collider))
            {
                deflectedColliders.Add(collider);
            }
        }
        else if (collider.CompareTag("MeleeCollider") || collider.CompareTag("ShieldCollider"))
        {
            Vector2 toCollider = collider.transform.position - transform.position;
            if (collider.CompareTag("MeleeCollider") && Physics2D.Raycast(transform.position, toCollider.normalized, toCollider.magnitude, obstacleLayer))
            {
                return;
            }
            InterruptAttack();
            StartPushback(-toCollider.normalized * 30f, 0.15f, 0f);
        }
    }

    /// <summary>Player handles its pickups; a plain actor picks nothing up.</summary>
    public virtual void OnPickupColliderTriggered(Collider2D collider)
    {
    }

    protected virtual void GetNotifiedOfSuccessfulMeleeKill()
    {
        if (character != null)
        {
            character.SetFacialExpression(FacialExpression.happy, 0.7f);
        }
    }

    public virtual void GetDisarmed(Vector3 disarmDirection)
    {
        GetStunned(disarmDirection, GetDisarmedStunDuration());
        if (character != null)
        {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Disarm, transform.position, character.Color, null);
        }
    }

    protected virtual float GetDisarmedStunDuration()
    {
        return 0.66f;
    }

    protected virtual void GetStunned(Vector3 disarmDirection, float stunDuration = 0.66f)
    {
        StopAiming();
        InterruptAttack();
        StartPushback(((Vector2)disarmDirection).normalized * 20f, 0.15f, stunDuration);
    }

    public void CreateImpactLine(Vector3 otherPosition)
    {
        GameObject prefab = Singleton<GameManager>.Instance.impactLine;
        if (prefab == null)
        {
            return;
        }
        Vector2 between = otherPosition - transform.position;
        Vector3 middle = (transform.position + otherPosition) * 0.5f;
        GameObject line = prefab.Spawn(null, middle, Quaternion.Euler(0f, 0f, Vector2.SignedAngle(Vector2.right, between)));
        ImpactLine impactLine = line.GetComponent<ImpactLine>();
        if (impactLine != null && character != null)
        {
            impactLine.Play(character.Color);
        }
    }

    #endregion

    #region DAMAGE

    /// <summary>
    /// Routes what touched the DamageCollider. Layer Projectile: a thrown disc (not dropped, not
    /// the actor's own, from an opponent or with friendly fire) kills (disc; golden disc blamed as
    /// GoldenDisc). Tag MeleeCollider: an opponent's swing with no wall between kills (melee) and
    /// tells the attacker. Tag DisarmCollider: an opponent's lunge disarms and stuns, blaming a
    /// push. Explosion tags and burning FireCells as in OnDamageColliderStay. Dashing and
    /// invulnerable actors take nothing.
    /// </summary>
    public virtual void OnDamageColliderTriggered(Collider2D collider)
    {
        if (actorState == ActorState.Dead || collider == null)
        {
            return;
        }
        if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            HitByProjectile(collider);
        }
        else if (collider.CompareTag("MeleeCollider"))
        {
            HitByMelee(collider);
        }
        else if (collider.CompareTag("DisarmCollider"))
        {
            HitByDisarm(collider);
        }
        else
        {
            RouteLastingContact(collider);
        }
    }

    /// <summary>
    /// Lasting contacts. Tags Explosion and ExplosionFire kill (explosion; the owner may kill
    /// himself, teammates are spared without friendly fire); ExplosionFreeze freezes instead. A
    /// burning FireCell (layer Fire) sets the actor on fire.
    /// </summary>
    public virtual void OnDamageColliderStay(Collider2D collider)
    {
        if (actorState == ActorState.Dead || collider == null)
        {
            return;
        }
        RouteLastingContact(collider);
    }

    private void RouteLastingContact(Collider2D collider)
    {
        if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFire") || collider.CompareTag("ExplosionFreeze"))
        {
            HitByExplosion(collider);
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Fire"))
        {
            FireCell fire = collider.GetComponent<FireCell>();
            if (fire != null && fire.isBurning)
            {
                CatchFire(fire.fireOwner);
            }
        }
    }

    private void HitByProjectile(Collider2D collider)
    {
        Projectile projectile = collider.GetComponent<Projectile>();
        if (projectile == null || projectile.projectileStartedDropped)
        {
            return;
        }
        if (projectile.movement == Projectile.Movement.Dropped || projectile.movement == Projectile.Movement.Squished)
        {
            return;
        }
        Actor owner = projectile.owner;
        if (owner == this || !CanBeHurtBy(owner) || IsDashing || IsInvulnerable)
        {
            return;
        }
        Disc disc = projectile as Disc;
        lastHitDirection = (Vector2)projectile.velocityStored;
        if (lastHitDirection == Vector2.zero)
        {
            lastHitDirection = transform.position - collider.transform.position;
        }
        SetKiller(owner, disc != null && disc.IsGoldenDisc ? KillerType.GoldenDisc : KillerType.Disc, 0f);
        Die(DeathType.disc);
    }

    private void HitByMelee(Collider2D collider)
    {
        Actor attacker = collider.GetComponentInParent<Actor>();
        if (attacker == null || attacker == this || !CanBeHurtBy(attacker) || IsDashing || IsInvulnerable)
        {
            return;
        }
        Vector2 toCollider = collider.transform.position - transform.position;
        if (Physics2D.Raycast(transform.position, toCollider.normalized, toCollider.magnitude, obstacleLayer))
        {
            return;
        }
        lastHitDirection = attacker.transform.up;
        SetKiller(attacker, KillerType.Melee, 0f);
        Die(DeathType.melee);
        if (actorState == ActorState.Dead)
        {
            attacker.GetNotifiedOfSuccessfulMeleeKill();
        }
    }

    private void HitByDisarm(Collider2D collider)
    {
        Actor attacker = collider.GetComponentInParent<Actor>();
        if (attacker == null || attacker == this || !CanBeHurtBy(attacker) || IsDashing || IsInvulnerable)
        {
            return;
        }
        Vector2 away = transform.position - attacker.transform.position;
        if (attacker is Player)
        {
            SetKiller(attacker, KillerType.Push, pushBlameDuration);
        }
        GetDisarmed(away.normalized);
    }

    private void HitByExplosion(Collider2D collider)
    {
        if (IsDashing || IsInvulnerable)
        {
            return;
        }
        Explosion explosion = collider.GetComponent<Explosion>();
        Actor owner = explosion != null ? explosion.owner : null;
        if (owner != null && owner != this && !CanBeHurtBy(owner))
        {
            return;
        }
        lastHitDirection = transform.position - collider.transform.position;
        if (collider.CompareTag("ExplosionFreeze"))
        {
            if (!IsFrozen)
            {
                if (owner != null && owner != this)
                {
                    SetKiller(owner, KillerType.Explosion, freezeDuration);
                }
                Freeze();
            }
            return;
        }
        SetKiller(owner, KillerType.Explosion, 0f);
        GetExploded();
    }

    /// <summary>The reaction to a killing explosion.</summary>
    protected virtual void GetExploded()
    {
        Die(DeathType.explosion);
    }

    /// <summary>Opponents, or anyone but itself when friendly fire is on; ownerless things hurt.</summary>
    private bool CanBeHurtBy(Actor source)
    {
        if (source == null)
        {
            return true;
        }
        if (source == this)
        {
            return false;
        }
        if (Singleton<SettingsManager>.Instance.MatchSettings.friendlyFire)
        {
            return true;
        }
        return Singleton<GameManager>.Instance.AreOpponents(source, this);
    }

    /// <summary>Credits a later death or fall to killer; a null killer puts the blame on itself.</summary>
    public void SetKiller(Actor newKiller, KillerType type, float duration)
    {
        if (actorState == ActorState.Dead)
        {
            return;
        }
        if (newKiller == null)
        {
            newKiller = this;
            type = KillerType.Suicide;
        }
        killer = newKiller;
        killerType = type;
        killerTimer = duration;
    }

    protected virtual void RunKillerTimer()
    {
        if (killer == this)
        {
            return;
        }
        if (killerTimer > 0f)
        {
            killerTimer -= Time.deltaTime * timeScaler;
            return;
        }
        SetKiller(this, KillerType.Suicide, 0f);
        killerTimer = 0f;
    }

    #endregion

    #region STATUS

    protected virtual IEnumerator TemporaryInvulnerability(float duration)
    {
        IsInvulnerable = true;
        yield return new WaitForSeconds(duration);
        IsInvulnerable = false;
        justBecomeVulernable = true;
    }

    private void CatchFire(Actor owner)
    {
        if (isOnFire || actorState != ActorState.Alive || IsInvulnerable || IsDashing || IsFrozen || IsOnWetFloor)
        {
            return;
        }
        Player player = this as Player;
        if (player != null && player.IsShielded)
        {
            return;
        }
        fireOwner = owner;
        if (owner != null && owner != this)
        {
            SetKiller(owner, KillerType.Explosion, burnDuration + 1f);
        }
        ToggleFire(true, false);
    }

    /// <summary>
    /// Lights or puts out the actor. A fire burns for burnDuration and then kills (fire);
    /// fireOwner is kept after the fire goes out so a death can still credit it.
    /// </summary>
    protected virtual void ToggleFire(bool onFire, bool extinguishPFX = false)
    {
        if (onFire)
        {
            if (isOnFire)
            {
                return;
            }
            isOnFire = true;
            burnTimer = 0f;
            if (character != null && character.anim != null)
            {
                character.anim.SetBool("IsOnFire", true);
            }
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.FireBurst, transform.position, transform);
            return;
        }
        if (!isOnFire)
        {
            return;
        }
        isOnFire = false;
        burnTimer = 0f;
        if (character != null && character.anim != null)
        {
            character.anim.SetBool("IsOnFire", false);
        }
        if (extinguishPFX)
        {
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SteamBurst, transform.position, null);
        }
    }

    /// <summary>Fire, slime and freeze timers, in the actor's own time.</summary>
    private void RunStatusTimers(float step)
    {
        if (IsFrozen && isOnFire)
        {
            ToggleFire(false, true);
        }
        if (isOnFire && actorState == ActorState.Alive)
        {
            burnTimer += step;
            if (burnTimer >= burnDuration)
            {
                if (fireOwner != null && fireOwner != this && killer != fireOwner)
                {
                    SetKiller(fireOwner, KillerType.Explosion, 0f);
                }
                Die(DeathType.fire);
            }
        }
        if (isSlimeTiming)
        {
            slimeTimer += step;
            if (slimeTimer >= slimeDuration)
            {
                isSlimeTiming = false;
                slimeTimer = 0f;
                IsSlimed = false;
            }
        }
        if (IsFrozen)
        {
            freezeTimer += step;
            if (freezeTimer >= freezeDuration)
            {
                Unfreeze();
            }
        }
    }

    protected virtual void Freeze()
    {
        IsFrozen = true;
        freezeTimer = 0f;
        if (IsDashing)
        {
            StopDash(false, false);
        }
        StopAiming();
        InterruptAttack();
        if (frozenBlockAnimator != null)
        {
            frozenBlockAnimator.SetBool("IsOn", true);
        }
    }

    protected virtual void Unfreeze()
    {
        IsFrozen = false;
        freezeTimer = 0f;
        if (frozenBlockAnimator != null)
        {
            frozenBlockAnimator.SetBool("IsOn", false);
        }
    }

    /// <summary>Each hit on the ice takes a quarter of the freeze off.</summary>
    public void ChipOutOfFrozen()
    {
        if (!IsFrozen)
        {
            return;
        }
        freezeTimer += freezeDuration * 0.25f;
        if (frozenBlockAnimator != null)
        {
            frozenBlockAnimator.SetTrigger("Chip");
        }
        if (freezeTimer >= freezeDuration)
        {
            Unfreeze();
        }
    }

    public void EmitFootstep(int count, float size, bool playSound)
    {
        if (dustTrail != null && actorState == ActorState.Alive)
        {
            dustTrail.Emit(count);
        }
    }

    public SettingsManager.BotDifficulty GetBotDifficultySetting()
    {
        return Singleton<SettingsManager>.Instance.botDifficulty;
    }

    #endregion

    #region TRIGGERS

    /// <summary>
    /// A Teleportal sends the actor to its partner in level.allTeleportals (pairs 0-1, 2-3, ...),
    /// turning the velocity and dash with the portals. The actor can use a portal again once it
    /// has left the one it came out of.
    /// </summary>
    public override void OnTriggerEnter2D(Collider2D collider)
    {
        if (!canUseTeleportal || actorState != ActorState.Alive || !collider.CompareTag("Teleportal"))
        {
            return;
        }
        Teleportal entry = collider.GetComponent<Teleportal>();
        Level level = Singleton<LevelManager>.Instance.level;
        if (entry == null || level == null || level.allTeleportals == null)
        {
            return;
        }
        int index = System.Array.IndexOf(level.allTeleportals, entry);
        int pair = index ^ 1;
        if (index < 0 || pair >= level.allTeleportals.Length || level.allTeleportals[pair] == null)
        {
            return;
        }
        Teleportal exit = level.allTeleportals[pair];
        Quaternion turn = Quaternion.Euler(0f, 0f, Vector2.SignedAngle(-(Vector2)entry.transform.up, exit.transform.up));
        velocity = turn * (Vector3)velocity;
        pushVelocity = turn * (Vector3)pushVelocity;
        dashDirection = turn * (Vector3)dashDirection;
        lungeDirection = turn * (Vector3)lungeDirection;
        transform.SetParent(null, true);
        movingFloor = null;
        transform.rotation = turn * transform.rotation;
        lastRotation = transform.up;
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Teleport, transform.position, null);
        transform.position = new Vector3(exit.transform.position.x, exit.transform.position.y, transform.position.z);
        if (interpolatedTransform != null)
        {
            interpolatedTransform.ForgetPreviousTransforms();
        }
        Physics2D.SyncTransforms();
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.TeleportExit, transform.position, null);
        canUseTeleportal = false;
        teleportalExit = exit;
    }

    public override void OnTriggerExit2D(Collider2D collider)
    {
        if (!canUseTeleportal && teleportalExit != null && collider.CompareTag("Teleportal") && collider.GetComponent<Teleportal>() == teleportalExit)
        {
            canUseTeleportal = true;
            teleportalExit = null;
        }
    }

    #endregion

    #region DEATH

    /// <summary>
    /// Marks the actor dead: stops dash, swing, aim, stun and movement, turns the hit colliders
    /// off and shows the death on the character by type (sliced by discs and swings, squashed by
    /// explosions, telefrags and squishes, burnt by fire, gone into a hazard on a fall). Scoring
    /// and the GameManager are the subclasses' part.
    /// </summary>
    public virtual void Die(DeathType deathType)
    {
        if (actorState == ActorState.Dead)
        {
            return;
        }
        ShowDeath(deathType);
        actorState = ActorState.Dead;
        if (IsDashing)
        {
            StopDash(false, false);
        }
        InterruptAttack();
        StopAiming();
        IsStunned = false;
        pushTimer = pushDuration;
        velocity = Vector2.zero;
        inputMove = Vector2.zero;
        canWalk = false;
        canRotate = false;
        isSlimeTiming = false;
        IsSlimed = false;
        DisableColliders();
        if (isWading)
        {
            NotifyPlantsOfDeath();
        }
        if (dustTrail != null)
        {
            dustTrail.Stop();
        }
        StopAllSoundLoops();
    }

    /// <summary>Runs while the actor still counts as alive, as Character.Slice expects.</summary>
    private void ShowDeath(DeathType deathType)
    {
        Vector3 hitDirection = lastHitDirection != Vector2.zero ? lastHitDirection : -(Vector2)transform.up;
        if (character != null)
        {
            switch (deathType)
            {
                case DeathType.disc:
                case DeathType.melee:
                case DeathType.teamkill:
                    character.Slice(hitDirection);
                    break;
                case DeathType.explosion:
                case DeathType.telefrag:
                case DeathType.squished:
                    character.IsSquished = true;
                    character.LoseCurrentHat(hitDirection);
                    break;
                case DeathType.fire:
                    character.IsBurnt = true;
                    if (character.anim != null)
                    {
                        character.anim.SetBool("IsBurnt", true);
                    }
                    character.LoseCurrentHat(Vector3.up);
                    break;
                case DeathType.fall:
                    character.FallInHazard();
                    break;
            }
        }
    }

    /// <summary>Clears the dead body away before a respawn moves the actor.</summary>
    public void Evaporate()
    {
        if (character != null)
        {
            character.EvaporateSlice();
            Singleton<ParticleManager>.Instance.PlayPFX(PFXType.CloudPuff, transform.position, character.Color, null);
            character.IsVisible = false;
        }
        if (physicsCollider != null)
        {
            physicsCollider.enabled = false;
        }
    }

    public virtual void DisableColliders()
    {
        if (damageCollider != null)
        {
            damageCollider.enabled = false;
        }
        if (meleeCollider != null)
        {
            meleeCollider.enabled = false;
        }
    }

    /// <summary>Stops everything the actor is doing until Init (end of a round).</summary>
    public virtual void DisableActor()
    {
        if (IsDashing)
        {
            StopDash(true, false);
        }
        InterruptAttack();
        StopAiming();
        velocity = Vector2.zero;
        inputMove = Vector2.zero;
        pushTimer = pushDuration;
        canWalk = false;
        canRotate = false;
        if (isOnFire)
        {
            ToggleFire(false, false);
        }
        if (IsFrozen)
        {
            Unfreeze();
        }
        isSlimeTiming = false;
        IsSlimed = false;
        DisableColliders();
        StopAllSoundLoops();
        if (transform.parent != null && movingFloor != null)
        {
            transform.SetParent(null, true);
        }
        movingFloor = null;
    }

    /// <summary>The base actor starts no sound loops; subclasses stop theirs.</summary>
    protected virtual void StopAllSoundLoops()
    {
    }

    #endregion

    private bool IsPlaying()
    {
        return Singleton<GameManager>.Instance.gameState == GameManager.GameState.Playing;
    }

    private static int LayerBit(string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);
        return layer < 0 ? 0 : 1 << layer;
    }
}
