using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root of one arena. The scene (or prefab) sets the flags, colours, the level box and the
/// spawn points; the props below it (moving floors and obstacles, switches, teleportals, camera
/// magnets, interactive obstacles) are collected from the children when the level is made, and the
/// wall corners from the BoxCollider2Ds on the Obstacle layer.
/// </summary>
public class Level : MonoBehaviour
{
    [Header("Level type")]
    public bool isTutorialLevel;
    public bool isFallingApart;
    public bool isDarkLevel;
    // Hazards are cliffs into the clouds rather than water.
    public bool isCloudLevel;

    [Header("Colours")]
    public Color waterColor = new Color(0.35f, 0.65f, 0.85f);
    public Color fogColor = new Color(0.9f, 0.92f, 0.95f);
    public Color dustColor = new Color(0.8f, 0.72f, 0.58f);
    public Color movingPlatformColor = new Color(0.6f, 0.55f, 0.5f);

    [Header("Layout")]
    /// <summary>
    /// The level bounds, centred on the world origin; only its geometry is read, so it may be a
    /// disabled collider.
    /// </summary>
    public BoxCollider2D box;

    /// <summary>
    /// Player spawn points (statues). Team matches use indices 0-5, so a level needs six.
    /// </summary>
    public List<Transform> playerSpawnPoints = new List<Transform>();

    /// <summary>
    /// Props a disguised player may turn into on this level. Left empty, it is filled from the
    /// disguise types of the level's interactive obstacles.
    /// </summary>
    public Player.DisguiseType[] availableDisguiseTypes = new Player.DisguiseType[0];

    /// <summary>Statues that react (animator trigger "React") when someone is killed.</summary>
    public Animator[] statues = new Animator[0];

    [Header("Collected from the children")]
    public MovingFloor[] allMovingFloors = new MovingFloor[0];
    public MovingObstacle[] allMovingObstacles = new MovingObstacle[0];
    public Switch[] allSwitches = new Switch[0];
    public Teleportal[] allTeleportals = new Teleportal[0];
    public CameraMagnet[] allCameraMagnets = new CameraMagnet[0];
    public InteractiveObstacle[] allInteractiveObstacles = new InteractiveObstacle[0];

    /// <summary>World corners of the level's box-shaped walls, aimed at by explosion rays.</summary>
    public List<Vector3> allCorners = new List<Vector3>();

    private bool isInitialised;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Collects the props and wall corners once; LevelManager calls it after making the level.
    /// </summary>
    public void Init()
    {
        if (isInitialised)
        {
            return;
        }
        isInitialised = true;

        allMovingFloors = GetComponentsInChildren<MovingFloor>(true);
        allMovingObstacles = GetComponentsInChildren<MovingObstacle>(true);
        allSwitches = GetComponentsInChildren<Switch>(true);
        allTeleportals = GetComponentsInChildren<Teleportal>(true);
        allCameraMagnets = GetComponentsInChildren<CameraMagnet>(true);
        allInteractiveObstacles = GetComponentsInChildren<InteractiveObstacle>(true);

        if (availableDisguiseTypes == null || availableDisguiseTypes.Length == 0)
        {
            List<Player.DisguiseType> types = new List<Player.DisguiseType>();
            foreach (InteractiveObstacle obstacle in allInteractiveObstacles)
            {
                Player.DisguiseType type = (Player.DisguiseType)obstacle.disguiseType;
                if (type != Player.DisguiseType.None && !types.Contains(type))
                {
                    types.Add(type);
                }
            }
            availableDisguiseTypes = types.ToArray();
        }

        if (playerSpawnPoints.Count < 6)
        {
            Debug.LogWarning("Level " + name + " has " + playerSpawnPoints.Count + " spawn points; team matches need 6");
        }

        UpdateObstacles();
    }

    /// <summary>
    /// Recomputes allCorners from the enabled box colliders on the Obstacle layer, so corners that
    /// ride moving floors or obstacles follow them.
    /// </summary>
    public void UpdateObstacles()
    {
        allCorners.Clear();
        int obstacleLayer = LayerMask.NameToLayer("Obstacle");

        foreach (BoxCollider2D wall in GetComponentsInChildren<BoxCollider2D>())
        {
            if (wall.gameObject.layer != obstacleLayer || !wall.enabled || wall.isTrigger)
            {
                continue;
            }

            Vector2 half = wall.size * 0.5f;
            allCorners.Add(wall.transform.TransformPoint(wall.offset + new Vector2(-half.x, -half.y)));
            allCorners.Add(wall.transform.TransformPoint(wall.offset + new Vector2(-half.x, half.y)));
            allCorners.Add(wall.transform.TransformPoint(wall.offset + new Vector2(half.x, half.y)));
            allCorners.Add(wall.transform.TransformPoint(wall.offset + new Vector2(half.x, -half.y)));
        }
    }

    /// <summary>
    /// The disguise of the nearest active interactive obstacle within maxDistance that has one,
    /// or None.
    /// </summary>
    public Player.DisguiseType GetNearestDisguise(Vector3 position, float maxDistance)
    {
        Player.DisguiseType nearest = Player.DisguiseType.None;
        float nearestDistance = maxDistance;

        foreach (InteractiveObstacle obstacle in allInteractiveObstacles)
        {
            if (obstacle == null || !obstacle.gameObject.activeInHierarchy || obstacle.disguiseType == InteractiveObstacle.DisguiseType.None)
            {
                continue;
            }

            float distance = Vector2.Distance(position, obstacle.transform.position);
            if (distance <= nearestDistance)
            {
                nearestDistance = distance;
                nearest = (Player.DisguiseType)obstacle.disguiseType;
            }
        }

        return nearest;
    }

    public void MakeStatuesReactToKill()
    {
        foreach (Animator statue in statues)
        {
            if (statue != null && statue.isActiveAndEnabled)
            {
                statue.SetTrigger("React");
            }
        }
    }

    /// <summary>
    /// Puts the props back to their start for a new round; offset (0 or 1) varies which way the
    /// moving floors set off.
    /// </summary>
    public void ResetProps(int offset)
    {
        foreach (MovingFloor floor in allMovingFloors)
        {
            floor.Init(offset);
        }
        foreach (MovingObstacle obstacle in allMovingObstacles)
        {
            obstacle.Init();
        }
        foreach (Switch levelSwitch in allSwitches)
        {
            levelSwitch.Init();
        }
        UpdateObstacles();
    }

    public void StartMovingObjects()
    {
        foreach (MovingFloor floor in allMovingFloors)
        {
            if (floor.moveOnStart)
            {
                floor.StartMoving();
            }
        }
        foreach (MovingObstacle obstacle in allMovingObstacles)
        {
            if (obstacle.moveOnStart)
            {
                obstacle.StartMoving();
            }
        }
    }
}
