using UnityEngine;

/// <summary>
/// A lever (tag "Switch", a trigger collider) that flips when a melee or disarm swing or a flying
/// disc hits it. Flipping moves the moving obstacles and floors it is wired to, credited to the
/// hitter; it can be hit again once they have stopped and the cooldown is over. On the tutorial
/// level, flipping a switch completes the hitter's tutorial.
/// </summary>
public class Switch : MonoBehaviour
{
    public MovingObstacle[] movingObstacles = new MovingObstacle[0];
    public MovingFloor[] movingFloors = new MovingFloor[0];
    public float cooldown = 0.5f;

    // optional: the lever turned by leverAngle (about z) while the switch is on
    public Transform lever;
    public float leverAngle = 60f;

    // can be flipped now (bots only go for active switches)
    public bool isActive = true;
    public bool isOn;

    private float cooldownTimer;
    private Quaternion leverRestRotation = Quaternion.identity;

    void Awake()
    {
        if (lever != null)
        {
            leverRestRotation = lever.localRotation;
        }
    }

    public void Init()
    {
        isOn = false;
        isActive = true;
        cooldownTimer = 0f;
        UpdateLever();
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        Actor hitter = null;

        if (collider.CompareTag("MeleeCollider") || collider.CompareTag("DisarmCollider"))
        {
            if (collider.transform.parent == null)
            {
                return;
            }
            hitter = collider.transform.parent.GetComponent<Actor>();
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Projectile"))
        {
            Projectile projectile = collider.GetComponent<Projectile>();
            if (projectile == null || projectile.movement == Projectile.Movement.Dropped)
            {
                return;
            }
            hitter = projectile.owner;
        }
        else
        {
            return;
        }

        Flip(hitter);
    }

    /// <summary>Flips the switch for hitter (may be null). False while it is not active.</summary>
    public bool Flip(Actor hitter)
    {
        if (!isActive)
        {
            return false;
        }

        isOn = !isOn;
        isActive = false;
        cooldownTimer = cooldown;
        UpdateLever();

        foreach (MovingObstacle obstacle in movingObstacles)
        {
            if (obstacle != null)
            {
                obstacle.Move(hitter);
            }
        }
        foreach (MovingFloor floor in movingFloors)
        {
            if (floor != null)
            {
                floor.Move();
            }
        }

        Level level = Singleton<LevelManager>.Instance.level;
        Player player = hitter as Player;
        if (player != null)
        {
            player.metadata.FlippedSwitches++;
        }
        if (player != null && level != null && level.isTutorialLevel && !player.hasCompletedTutorial)
        {
            player.hasCompletedTutorial = true;
        }

        Singleton<Camera3D>.Instance.Shake(0.3f, 0.2f);
        return true;
    }

    void Update()
    {
        if (isActive)
        {
            return;
        }

        cooldownTimer -= Time.deltaTime;
        if (cooldownTimer > 0f)
        {
            return;
        }

        // active again once everything it moved has come to rest
        foreach (MovingObstacle obstacle in movingObstacles)
        {
            if (obstacle != null && obstacle.movementState == MovingObstacle.MovementState.Moving)
            {
                return;
            }
        }
        foreach (MovingFloor floor in movingFloors)
        {
            if (floor != null && floor.isMoving && !floor.moveOnStart)
            {
                return;
            }
        }
        isActive = true;
    }

    void UpdateLever()
    {
        if (lever != null)
        {
            lever.localRotation = leverRestRotation * Quaternion.Euler(0f, 0f, isOn ? leverAngle : 0f);
        }
    }
}
