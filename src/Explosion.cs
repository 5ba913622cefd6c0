using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mesh outline point relative to the explosion centre, with its angle in degrees used for sorting.
/// </summary>
public struct vertex
{
    public float angle { get; set; }
    public Vector3 point { get; set; }
}

/// <summary>
/// Explosion whose mesh grows along rays that stop at obstacles, damages what it reaches without a
/// wall between, and may scatter fire cells.
/// </summary>
public class Explosion : MonoBehaviour
{
    // params
    public float radiusFinal = 5.5f;
    private float targetRadius;
    /// <summary>
    /// Overwritten by Init per platform and size before any mesh is built.
    /// </summary>
    private int segments = 24;
    private Collider2D[] collidersInRange = new Collider2D[512];
    public float explosionDuration = 0.75f;
    private float explosionStartTime;
    private bool isExploding = true;
    public float fadeDuration = 2.0f;

    private float radius;
    private Vector3 position;
    private float degrees;

    private List<Vector3> allCorners = new List<Vector3>(256);
    private List<Vector3> collisionPoints = new List<Vector3>(256);
    private List<vertex> vertexList = new List<vertex>(512);
    private List<Vector3> verticesTriangulated = new List<Vector3>(512);
    private List<Vector2> uvs = new List<Vector2>(512);
    /// <summary>
    /// Grown in GenerateMesh when three indices per outline vertex exceed its length.
    /// </summary>
    private int[] triangles = new int[999];

    public LayerMask killLayers;
    public LayerMask obstacleLayer;

    private static float timeBetweenUpdates = 0.033f;
    private float lastUpdateTimestamp;

    private static float fireDelay = 0.25f;

    public Player owner;
    private Mesh mesh;
    public MeshFilter meshFilter;
    public Collider2D explosionCollider;
    public Renderer explosionRenderer;
    public AnimationCurve radiusCurve;
    public Gradient gradient;
    private MaterialPropertyBlock materialPropertyBlock;
    private int tintShaderPropertyID;
    public bool isFireExplosion;
    private bool isMiniExplosion;
    [SerializeField]
    private bool hasSpawnedFireCells;
    public string explosionSoundBig;
    public string explosionSoundMini;

    void Start () {
        materialPropertyBlock = new MaterialPropertyBlock();
        tintShaderPropertyID = Shader.PropertyToID("_TintColor");
    }

    /// <summary>
    /// Pooled reuse: restarts timing and fire spawning, and picks ray count for size and platform,
    /// e.g. 48 rays for a full blast off Switch.
    /// </summary>
    public void Init(bool isMiniExplosion = false)
    {
        explosionStartTime = Singleton<TimeKeeper>.Instance.CurrentTime;
        this.isMiniExplosion = isMiniExplosion;
        hasSpawnedFireCells = false;

        targetRadius = radiusFinal;

        if (isMiniExplosion) {
            targetRadius *= 0.5f;
            segments = Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch ? 16 : 32;
            Singleton<AudioManager>.Instance.PlayOneShotAt(explosionSoundMini, transform.position);
            Singleton<Camera3D>.Instance.Shake(1f, 0.75f);
        } else {
            segments = Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch ? 24 : 48;
            Singleton<AudioManager>.Instance.PlayOneShotAt(explosionSoundBig, transform.position);
            Singleton<Camera3D>.Instance.Shake(2f, 0.75f);
        }

        if (Singleton<GameManager>.Instance.OpponentsLeftStandingNow() > 0)
            Singleton<Camera3D>.Instance.AddCameraTarget(transform, 0.4f, 0.25f);
        // Angle between circle rays; 48 segments gives 7.5 degrees.
        degrees = 360.0f / segments;
        // Small starting radius so the first mesh built here is a near point rather than full
        // size.
        radius = 0.1f;
        lastUpdateTimestamp = 0;

        // Built once immediately so the explosion shows on the spawn frame before Update runs.
        UpdateExplosionMesh();
        WobbleInteractiveObstaclesInRange();

        isExploding = true;
    }

    // Update is called once per frame
    void Update()
    {
        RunTimers();
    }

    void UpdateExplosionMesh()
    {
        // throttle on switch
        if (Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Switch) {
            // On Switch the mesh rebuilds at most about every 0.033 s unscaled, roughly 30 times a
            // second.
            if (Singleton<TimeKeeper>.Instance.TimeSinceUnscaled(lastUpdateTimestamp) < timeBetweenUpdates) {
                return;
            }
            lastUpdateTimestamp = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
        }

        if (Singleton<LevelManager>.Instance.level.allMovingFloors.Length != 0 
            || Singleton<LevelManager>.Instance.level.isFallingApart) {
            // Obstacle corners move with floors or a collapsing level, so they are refreshed
            // before rays are cast at them.
            Singleton<LevelManager>.Instance.level.UpdateObstacles();   // constantly update obstacles, ramps
        }

        position = transform.position;

        // safegaurd against containment within an obstacle
        if (Physics2D.OverlapPoint(position, 1 << LayerMask.NameToLayer("Obstacle"))) {
            isExploding = false;
            return;
        }

        allCorners = Singleton<LevelManager>.Instance.level.allCorners;
        collisionPoints.Clear();

        // do raycast at corners of colliders specifically
        RaycastAtCorners();

        // do the remaining raycasts in a circle, along angle segments as predefined, and resolve overlaps with new raycasts
        // this will produce clean line segments on the borders of the mesh, that may not follow the edges as perfectly
        RaycastInCircle();

        CompileVertices();

        // mesh
        GenerateMesh();
    }

    // FIRST: raycast at specific colliders
    void RaycastAtCorners () {
        // Aiming rays at obstacle corners puts outline vertices exactly on wall corners, which the
        // fixed circle rays would miss.
        foreach (Vector3 point in allCorners) {
            var correctedPoint = point;
            correctedPoint.z = transform.position.z;

            Vector3 directionAtPoint = (correctedPoint - transform.position).normalized;

            // Corners beyond the current radius are pulled in to the radius along the same
            // direction.
            if ((correctedPoint - transform.position).magnitude > radius) {  // limit distance
                correctedPoint = transform.TransformPoint(directionAtPoint * radius);
            }

            RaycastHit2D hit = Physics2D.Raycast(transform.position, directionAtPoint, (correctedPoint - transform.position).magnitude, obstacleLayer);
            Vector3 checkedPoint = correctedPoint;
            if (hit) {
                checkedPoint = hit.point;
            }

            collisionPoints.Add(checkedPoint);
        }
    }

    // SECOND: raycast in circle
    void RaycastInCircle () {
        for (int i = 0; i < segments; i++) {

            // do raycast in each direction we aim to do
            Vector3 direction = (degrees * i).VectorFromAngle();
            RaycastHit2D hit = Physics2D.Raycast(position, direction, radius, obstacleLayer);
            Vector3 point = position + direction * radius;
            point.z = position.z;

            if (hit) {
                point = hit.point;
            }

            collisionPoints.Add(point);
        }
    }

    // THIRD: morph all points that were raycasted from the colliders and create vertex data from them.
    void CompileVertices ()
    {
        vertex vert = new vertex();
        vertexList.Clear();

        for (int i = 0; i < collisionPoints.Count; i++) {
            // import raycast points and raycast individually 
            vert.point = new Vector3(collisionPoints[i].x, collisionPoints[i].y, position.z) - position;
            Vector2 offset = collisionPoints[i] - transform.position;
            vert.angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
            vertexList.Add(vert);
        }

        // make sure our vertices are in order so we can render the mesh properly
        vertexList.Sort(delegate(vertex item1, vertex item2) // angles are a bit more precise as opposed to comparing vectors for some reason
        {
            return item2.angle.CompareTo(item1.angle);
        });
    }

    // FOURTH: convert our vertices into a list of triangulated vertices.
    void GenerateMesh ()
    {
        // add the first element of the shape vertices
        verticesTriangulated.Clear();
        // Index 0 is the centre, the hub of every fan triangle.
        verticesTriangulated.Add(transform.InverseTransformPoint(transform.position));

        // just copy the sorted list in order as the shape vertices
        for (int i = 0; i < vertexList.Count; i++) {
            verticesTriangulated.Add(vertexList[i].point);
        }

        // add to the triangle array to generate a mesh
        int vertexIndex = 0;
        int lastIndexInArray = 0;
        if (triangles.Length < vertexList.Count * 3) {
            Array.Resize(ref triangles, vertexList.Count * 3);
        }

        // One triangle per outline vertex: centre, this vertex, next vertex; the last one wraps
        // back to vertex 1 to close the fan.
        for(int i = 0; i < vertexList.Count * 3; i += 3) {
            triangles[i] = 0;
            triangles[i + 1] = vertexIndex + 1;
            if (i == vertexList.Count * 3 - 3) {
                triangles[i + 2] = 1;
            } else {
                triangles[i + 2] = vertexIndex + 2;
            }

            vertexIndex += 1;
            lastIndexInArray = i + 2;
        }

        // zero out the rest of triangles array, this is necessary for rendering
        for (int i = lastIndexInArray + 1; i < triangles.Length; i++) {
            triangles[i] = 0;
        }

        // generate mesh and render
        if (mesh == null) {
             mesh = new Mesh();
             meshFilter.mesh = mesh;
        }

        mesh.Clear();
        mesh.SetVertices(verticesTriangulated);

        // recalculate UV by our specifications
        uvs.Clear();
        for (int i = 0; i < verticesTriangulated.Count; i++) {
            // UVs scale with the current radius, so the texture spans the mesh as it grows; at
            // radius 2 a point 2 out gets UV 0.5.
            uvs.Add((Vector2)verticesTriangulated[i] / (radius * 2f));
        }

        mesh.SetUVs(0, uvs); // explosion uvs
        mesh.triangles = triangles; // render
        mesh.RecalculateNormals(); // fix bad shader effects
        mesh.RecalculateBounds();
    }

    // colliders impacted by the explosion
    void KillPlayersInRange ()
    {
        // Hits past the 512-slot buffer are not reported.
        int numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, radius, collidersInRange, killLayers);

        for (int i = 0; i < numColliders; i++) {

            // if explosion does not have a wall between its pos and player's positiion, apply effects
            if (!Physics2D.Raycast(transform.position, (collidersInRange[i].transform.position - transform.position).normalized, (collidersInRange[i].transform.position - transform.position).magnitude, obstacleLayer)) {

                if (collidersInRange[i].CompareTag("DamageCollider") || collidersInRange[i].CompareTag("ShieldCollider") 
                    || collidersInRange[i].CompareTag("Plant")) {
                    var behaviour = collidersInRange[i].GetComponent<CollisionBehaviour>();
                    if (behaviour != null) {    // protect agains weird editor behaviour
                        // Reuses the target's trigger handler so damage and shield rules stay in
                        // one place; it runs on every growth frame.
                        behaviour.OnTriggerStay2D(explosionCollider);
                    }
                } else if (collidersInRange[i].CompareTag("Powerup")) {
                    collidersInRange[i].GetComponent<Powerup>().OnTriggerEnter2D(explosionCollider);
                }
            }
        }
    }

    void WobbleInteractiveObstaclesInRange ()
    {
        if (Singleton<LevelManager>.Instance.level == null) {
            return;
        }

        for (int i = 0; i < Singleton<LevelManager>.Instance.level.allInteractiveObstacles.Length; i++) {
            if (Singleton<LevelManager>.Instance.level.allInteractiveObstacles[i] is WobblyObstacle) {
                Vector2 diff = Singleton<LevelManager>.Instance.level.allInteractiveObstacles[i].transform.position - transform.position;
                // Uses the final radius, so obstacles within the full blast wobble at spawn,
                // pushed with strength 50.
                if (diff.magnitude <= targetRadius) {
                    Singleton<LevelManager>.Instance.level.allInteractiveObstacles[i].Interact(-diff.normalized * 50f);
                }
            }
        }
    }

    // updates explosion radius and checks for node collisions, decides when to stop exploding
    void RunTimers ()
    {
        materialPropertyBlock.Clear();
        // Tint follows the gradient over the explosion's life.
        materialPropertyBlock.SetColor(tintShaderPropertyID, gradient.Evaluate(Singleton<TimeKeeper>.Instance.TimeSince(explosionStartTime) / explosionDuration));
        explosionRenderer.SetPropertyBlock(materialPropertyBlock);

        if (Physics2D.OverlapPoint(transform.position, obstacleLayer)) {
            isExploding = false;
        }

        // update timer and the growth of the collider
        if (isExploding && Singleton<TimeKeeper>.Instance.TimeSince(explosionStartTime) < explosionDuration) {
            // Time fraction is clamped so the curve is read within 0 to 1 and the radius is a
            // fraction of targetRadius.
            radius = radiusCurve.Evaluate(Mathf.Clamp01(Singleton<TimeKeeper>.Instance.TimeSince(explosionStartTime) / explosionDuration)) * targetRadius;
            UpdateExplosionMesh();

            // Damage applies only before explosionDuration - fadeDuration; with defaults 0.75 - 2
            // is negative, so no damage.
            if (Singleton<TimeKeeper>.Instance.TimeSince(explosionStartTime) < explosionDuration - fadeDuration) {   // be done exploding before fade duration is over
                KillPlayersInRange();
            }
        } else {
            isExploding = false;
            Singleton<Camera3D>.Instance.RemoveCameraTarget(transform, 1.5f);
            
            // After recycling in this branch, the fire check below is skipped because isExploding
            // was set false.
            Singleton<GameManager>.Instance.activeExplosives.Remove(gameObject);
            gameObject.Recycle();
        }

        // Fire cells spawn once per explosion, after 0.25 s, while it is still growing.
        if (isExploding && isFireExplosion 
            && Singleton<TimeKeeper>.Instance.TimeSince(explosionStartTime) >= fireDelay 
            && !hasSpawnedFireCells) {

            hasSpawnedFireCells = true;
            int count = isMiniExplosion ? 40 : 80;
            float angleSegments = 360f / count;

            for (int i = 0; i < count; i++) {
                Vector2 dir = (angleSegments*i).VectorFromAngle().normalized;
                // Fire stops 1 unit short of the full radius; a wall hit pulls the point back by 1
                // unit along the ray.
                float distance = targetRadius - 1f;
                var hit = Physics2D.Raycast(transform.position, dir, distance, 1 << LayerMask.NameToLayer("Obstacle"));

                Vector3 point;
                if (hit) {
                    point = hit.point - dir;
                } else {
                    point = (Vector2)transform.position + dir * distance;
                }

                Singleton<CellManager>.Instance.RegisterCell(CellManager.CellType.Fire, point, UnityEngine.Random.Range(1.6f, 1.9f), owner, true);
            }
        }
    }
}
