using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A platform that travels between waypoints (and may turn) over the hazard. Whatever stands on
/// it parents itself to it through its "MovingFloor" trigger (actors, powerups, debris, fire and
/// slime do this), so it is carried along. It keeps its own fire/ice cell grid, in its local space,
/// for the CellManager.
/// </summary>
public class MovingFloor : MonoBehaviour
{
    /// <summary>The floor's trigger (layer and tag "MovingFloor"); found on the object if left empty.</summary>
    public Collider2D collider;

    /// <summary>
    /// Points visited in order, looping back to the first. Their positions are taken once when the
    /// level is made, so they may be children of the floor itself.
    /// </summary>
    public List<Transform> waypoints = new List<Transform>();
    public float speed = 3f;
    public float waitDuration = 1.5f;
    // degrees per second about z, for turning platforms
    public float rotationSpeed;
    // false: it only moves to its next waypoint when a switch calls Move
    public bool moveOnStart = true;

    /// <summary>Indexed [y][x], centred on the floor's origin, cells of CellManager.cellSize.</summary>
    public CellManager.Cell[][] cellGrid;

    public bool isMoving;

    private Vector3[] points = new Vector3[0];
    private int targetIndex;
    private float waitTimer;
    private bool stopAtNextWaypoint;
    private Vector3 startPosition;
    private Quaternion startRotation;
    private bool isInitialised;

    void Awake()
    {
        Setup();
    }

    void Setup()
    {
        if (isInitialised)
        {
            return;
        }
        isInitialised = true;

        if (collider == null)
        {
            collider = GetComponent<Collider2D>();
        }

        startPosition = transform.localPosition;
        startRotation = transform.localRotation;

        // waypoints kept in the parent's space, so they stay put while the floor moves
        points = new Vector3[waypoints.Count];
        for (int i = 0; i < waypoints.Count; i++)
        {
            Vector3 world = waypoints[i] != null ? waypoints[i].position : transform.position;
            points[i] = transform.parent != null ? transform.parent.InverseTransformPoint(world) : world;
        }

        BuildCellGrid();
    }

    void BuildCellGrid()
    {
        Vector2 size = Vector2.one * CellManager.cellSize;
        if (collider is BoxCollider2D)
        {
            size = ((BoxCollider2D)collider).size;
        }
        else if (collider is CircleCollider2D)
        {
            size = Vector2.one * ((CircleCollider2D)collider).radius * 2f;
        }

        // one spare cell on each side, so positions at the rim still land on the grid
        int columns = Mathf.CeilToInt(size.x / CellManager.cellSize) + 2;
        int rows = Mathf.CeilToInt(size.y / CellManager.cellSize) + 2;
        cellGrid = new CellManager.Cell[rows][];
        for (int y = 0; y < rows; y++)
        {
            cellGrid[y] = new CellManager.Cell[columns];
            for (int x = 0; x < columns; x++)
            {
                cellGrid[y][x] = new CellManager.Cell();
            }
        }
    }

    /// <summary>Back at the start, still; offset (0 or 1) picks the first waypoint it heads for.</summary>
    public void Init(int offset)
    {
        Setup();
        transform.localPosition = startPosition;
        transform.localRotation = startRotation;
        isMoving = false;
        stopAtNextWaypoint = false;
        waitTimer = 0f;
        targetIndex = points.Length > 0 ? offset % points.Length : 0;
    }

    public void StartMoving()
    {
        isMoving = true;
        stopAtNextWaypoint = false;
        waitTimer = 0f;
    }

    /// <summary>Switch-driven: travel to the next waypoint, then stop. False while already moving.</summary>
    public bool Move()
    {
        if (isMoving)
        {
            return false;
        }
        isMoving = true;
        stopAtNextWaypoint = true;
        waitTimer = 0f;
        return true;
    }

    public void StopMoving()
    {
        isMoving = false;
    }

    void FixedUpdate()
    {
        if (!isMoving)
        {
            return;
        }

        float dt = Time.fixedDeltaTime;

        if (rotationSpeed != 0f)
        {
            transform.Rotate(0f, 0f, rotationSpeed * dt);
        }

        if (points.Length > 0)
        {
            if (waitTimer > 0f)
            {
                waitTimer -= dt;
            }
            else
            {
                Vector3 target = points[targetIndex];
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * dt);
                if ((transform.localPosition - target).sqrMagnitude < 0.0001f)
                {
                    targetIndex = (targetIndex + 1) % points.Length;
                    waitTimer = waitDuration;
                    if (stopAtNextWaypoint)
                    {
                        StopMoving();
                        return;
                    }
                }
            }
        }
    }
}
