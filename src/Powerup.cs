/*
 * Runs a world pickup that spins its book model, slides with drag and bounces off obstacles, and
 * is removed either by hazards or by being collected. OnEnable registers it as a camera target and
 * resets it to Locked. FixedUpdate calls Move while isMoving is set; Move applies drag and lets
 * CollideWithObstacles shorten the step at walls. Trigger callbacks destroy it on explosions or an
 * approaching moving obstacle, and parent it to moving floors. GetCollected resolves the power,
 * plays effects and schedules Destroy, which unregisters the object from GameManager's list and
 * from the camera before destroying it.
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;

public class Powerup : MonoBehaviour
{
    public enum PowerupState
    {
        Locked,
        Unlocked,
        Collected
    }

    public PowerupType power;
    public PowerupState powerupState;

    Vector2 velocity = Vector2.zero;
    bool isMoving;
    float mass = 2f;
    float drag = 6f;
    Vector2 initVelocity;
    Vector2 moveAmount;
    float colliderRadius;

    public LayerMask obstaclesLayer;

    public InterpolatedTransform interpolatedTransform;

    private Animator animator;
    public bool playersInRange;

    public Transform book;
	
    public GameObject sparkles;
    public GameObject glow;

    private Vector2 direction;

    public Sprite[] icons;

    void Start()
    {
        animator = GetComponent<Animator>();

        colliderRadius = GetComponent<CircleCollider2D>().radius;
    }

    /// <summary>
    /// Runs on every enable, so the object comes back Locked with sparkles and glow on; Destroy
    /// removes the camera target added here.
    /// </summary>
    void OnEnable()
    {
        Singleton<Camera3D>.Instance.AddCameraTarget(transform, .85f, 2.0f);
        powerupState = PowerupState.Locked;
        sparkles.SetActive(true);
        glow.SetActive(true);
    }

    void Update()
    {
        // 60 degrees per second about z, scaled by frame time so the spin rate does not depend on
        // frame rate.
        book.Rotate(0, 0, Time.deltaTime * 60);
    }

    void FixedUpdate()
    {
        if (isMoving)
        {
            Move();
        }
    }

    /// <summary>
    /// Drag shrinks velocity by a fixed factor each physics step. With drag 6 and a 0.02 s step the
    /// factor is 1 - 0.12 = 0.88, so a speed of 5 drops below 0.5 after 19 steps and movement
    /// stops. Clamp01 keeps the factor from going negative when drag times the step exceeds 1.
    /// </summary>
    void Move()
    {
        if (velocity.magnitude > 0.5f)
        {
            velocity *= Mathf.Clamp01(1f - (drag * Time.fixedDeltaTime));

            moveAmount = CheckForCollisions(velocity);
            transform.position += (Vector3) moveAmount * Time.fixedDeltaTime;

            // After each step the circle must still overlap a collider on floorLayers; if it does
            // not, the powerup counts as having fallen off and is destroyed.
            var floor = Physics2D.OverlapCircle(transform.position, colliderRadius,
                Singleton<LevelManager>.Instance.floorLayers);
            if (floor == null)
            {
                FallInHazard();
            }
        }

        if (velocity.magnitude < 0.5f)
        {
            isMoving = false;
        }
    }

    public void FallInHazard()
    {
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Splash, transform.position, null);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SparkleBurst, transform.position,
            Singleton<ColorManager>.Instance.powerupColor, null);
        Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/destroy_power", transform.position);
        Destroy();
    }

    Vector2 CheckForCollisions(Vector2 vel)
    {
        return CollideWithObstacles(vel);
    }

    /// <summary>
    /// Casts the collider's circle along the travel direction for exactly this step's distance, so
    /// only obstacles reachable within one step count.
    /// </summary>
    Vector2 CollideWithObstacles(Vector2 vel)
    {
        direction = vel.normalized;

        var hit = Physics2D.CircleCast
        (
            transform.position,
            colliderRadius,
            direction,
            vel.magnitude * Time.fixedDeltaTime,
            obstaclesLayer
        );

        if (hit)
        {
            // Mirrors velocity across the surface normal: (3, 0) hitting a wall with normal (-1,
            // 0) becomes (-3, 0). Only the field changes; vel keeps the pre-bounce value for the
            // distance of this step.
            velocity = Vector2.Reflect(velocity, hit.normal);
            // Stops 0.01 units short of the contact centroid along the travel direction so the
            // collider does not start the next cast overlapping the obstacle. The move is returned
            // per second, as the caller scales it by the step.
            moveAmount = ((hit.centroid - (Vector2) transform.position) - direction * .01f) / Time.fixedDeltaTime;
        }
        else
        {
            moveAmount = vel;
        }

        return moveAmount;
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
        // Once the powerup is Unlocked, a PickupCollider contact ends here and skips the hazard
        // checks below.
        if (powerupState == PowerupState.Unlocked && collider.CompareTag("PickupCollider"))
        {
            return;
        }

        // There is no return after this Destroy, so the moving-obstacle check below still runs for
        // the same collider.
        if (collider.CompareTag("Explosion") || collider.CompareTag("ExplosionFire"))
        {
            Destroy();
        }

        if (collider.CompareTag("MovingObstacle"))
        {
            var obstacle = collider.GetComponent<MovingObstacle>();

            if (obstacle != null && obstacle.movementState == MovingObstacle.MovementState.Moving)
            {
                // A rotating obstacle always destroys the powerup; any other only when the powerup
                // lies ahead of its motion. For an obstacle moving along +x, a powerup on its +x
                // side gives a dot product of 1 and is destroyed, while one behind it gives -1 and
                // survives.
                if (obstacle.isRotatingObstacle ||
                    Vector2.Dot(obstacle.velocity.normalized, (transform.position - obstacle.transform.position).normalized) > 0)
                {
                    Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SparkleBurst, transform.position,
                        Singleton<ColorManager>.Instance.powerupColor, null);
                    Singleton<AudioManager>.Instance.PlayOneShotAt("event:/powerups/destroy_power", transform.position);
                    Destroy();
                }
            }
        }
    }

    public void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.CompareTag("MovingFloor"))
        {
            if (collider.OverlapPoint(transform.position))
            {
                // Reparents only when not already a child of this floor, so it happens once rather
                // than on every physics step. Passing true to SetParent keeps the world position.
                if (transform.parent == null || transform.parent != collider.transform)
                {
                    Transform oldParent = transform.parent;
                    transform.SetParent(collider.transform, true);

                    interpolatedTransform.ReparentPreviousTransforms(oldParent, collider.transform);
                }
            }
        }
    }

    public void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.CompareTag("MovingFloor"))
        {
            Transform oldParent = transform.parent;
            transform.SetParent(null, true);

            interpolatedTransform.ReparentPreviousTransforms(oldParent, null);
        }
    }

    void SetPower(PowerupType powerupType)
    {
        power = powerupType;
    }

    private void SetIcon(int index)
    {

    }

    void Unlock()
    {
        powerupState = PowerupState.Unlocked;
        SetIcon(GetPowerIndex());
    }

    /// <summary>
    /// Icon index for the current power. 1 is never returned, and None or any unlisted type maps to
    /// 0; Decoy, for example, gives 16.
    /// </summary>
    int GetPowerIndex()
    {
        switch (power)
        {
            case PowerupType.None:
                return 0;
            case PowerupType.MoveFaster:
                return 2;
            case PowerupType.DashThroughWalls:
                return 3;
            case PowerupType.ReverseInputs:
                return 4;
            case PowerupType.Shield:
                return 5;
            case PowerupType.ExplosiveDisc:
                return 6;
            case PowerupType.MultiDisc:
                return 7;
            case PowerupType.TeleportDisc:
                return 8;
            case PowerupType.FireDisc:
                return 9;
            case PowerupType.ExtraDisc:
                return 10;
            case PowerupType.SlimeDisc:
                return 11;
            case PowerupType.Disguise:
                return 12;
            case PowerupType.TimeImmune:
                return 13;
            case PowerupType.ControlledDisc:
                return 14;
            case PowerupType.ShrinkingBounds:
                return 15;
            case PowerupType.Decoy:
                return 16;
            
            default:
                return 0;
        }
    }

    /// <summary>
    /// None reads the random key, matching GetCollected drawing a random power for None. TimeImmune
    /// and any unlisted type return an empty string without a lookup.
    /// </summary>
    public static string GetPowerupNameString(PowerupType powerupType)
    {
        switch (powerupType)
        {
            case PowerupType.None:
                return LocalizationManager.GetTranslation("powerup_random");
            case PowerupType.DashThroughWalls:
                return LocalizationManager.GetTranslation("powerup_dashthroughwalls");
            case PowerupType.MoveFaster:
                return LocalizationManager.GetTranslation("powerup_movefaster");
            case PowerupType.ReverseInputs:
                return LocalizationManager.GetTranslation("powerup_reverseinputs");
            case PowerupType.ExplosiveDisc:
                return LocalizationManager.GetTranslation("powerup_explosivedisc");
            case PowerupType.SlimeDisc:
                return LocalizationManager.GetTranslation("powerup_icedisc");
            case PowerupType.MultiDisc:
                return LocalizationManager.GetTranslation("powerup_multidisc");
            case PowerupType.Shield:
                return LocalizationManager.GetTranslation("powerup_shield");
            case PowerupType.TeleportDisc:
                return LocalizationManager.GetTranslation("powerup_teleportdisc");
            case PowerupType.ExtraDisc:
                return LocalizationManager.GetTranslation("powerup_extradisc");
            case PowerupType.FireDisc:
                return LocalizationManager.GetTranslation("powerup_firedisc");
            case PowerupType.Disguise:
                return LocalizationManager.GetTranslation("powerup_disguise");
            case PowerupType.TimeImmune:
                return "";
            case PowerupType.ControlledDisc:
                return LocalizationManager.GetTranslation("powerup_controlleddisc");
            case PowerupType.ShrinkingBounds:
                return LocalizationManager.GetTranslation("powerup_shrinkingbounds");
            case PowerupType.Decoy:
                return LocalizationManager.GetTranslation("powerup_decoy");
            default:
                return String.Empty;
        }
    }

    void OnTriggerExit2D()
    {
        animator.SetBool("IsBeingCollected", false);
    }

    public PowerupType GetCollected(Player player)
    {
        // A None pickup draws its power from LevelManager for this player, so the cycle update
        // below receives the drawn type.
        if (power == PowerupType.None)
        {
            SetPower(Singleton<LevelManager>.Instance.SelectRandomPower(player));
        }
        // increase cycle amount on possible powerup types
        Singleton<LevelManager>.Instance.CyclePossiblePowerups(power);

        // Disabling the collider stops further trigger contacts with this pickup.
        GetComponent<Collider2D>().enabled = false;

        player.alertBar.ShowPowerup(power, 2);
        animator.SetTrigger("GetCollected");

        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SparkleBurst, transform.position,
            player.alertBar.GetPowerupColor(power), null);

        sparkles.SetActive(false);
        glow.SetActive(false);

        StartCoroutine(DestroyAfterDelay());

        // This is set after StartCoroutine, but the coroutine first waits 0.2 seconds, so the
        // state is Collected before Destroy runs.
        powerupState = PowerupState.Collected;

        return power;
    }

    IEnumerator DestroyAfterDelay()
    {
        yield return new WaitForSeconds(.2f);

        Destroy();
    }

    /// <summary>
    /// Shared removal path for hazards, explosions, obstacles and collection. It drops the object
    /// from spawnedPowerups and from the camera targets before destroying it.
    /// </summary>
    void Destroy()
    {
        Singleton<GameManager>.Instance.spawnedPowerups.Remove(gameObject);

        Singleton<Camera3D>.Instance.RemoveCameraTarget(transform, .5f);
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Combines every listed type with bitwise OR into a single PowerupType value.
    /// </summary>
    public static PowerupType AllPowerups()
    {
        return PowerupType.None | PowerupType.ExtraDisc
                                      | PowerupType.Disguise | PowerupType.MultiDisc 
                                      | PowerupType.Shield | PowerupType.Decoy |
                                      PowerupType.DashThroughWalls | PowerupType.ReverseInputs
                                      | PowerupType.FireDisc | PowerupType.ExplosiveDisc |
                                      PowerupType.SlimeDisc | PowerupType.TeleportDisc
                                      | PowerupType.ShrinkingBounds | PowerupType.ControlledDisc 
                                      | PowerupType.TimeImmune;
    }
}
