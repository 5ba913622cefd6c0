using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// The arena provider. Keeps the match playlist of levels, makes the current level from its prefab
/// and unloads it, answers where the floor, hazards and bounds are, shrinks the level boundary
/// (sudden death and the ShrinkingBounds powerup), spawns powerups over a round and sets up the
/// bots' pathfinding grid over the level.
/// </summary>
public class LevelManager : Singleton<LevelManager>
{
    [Header("Levels")]
    public List<LevelAsset> levels = new List<LevelAsset>();

    public Level level;

    /// <summary>How many levels of the playlist have been loaded this match (1 on the first level).</summary>
    public int matchIndex;

    /// <summary>Layers that count as floor; anywhere without one of them is a hazard.</summary>
    public LayerMask floorLayers;

    [Header("Boundary")]
    /// <summary>Out of this box is out of bounds. Made from the level box when left empty.</summary>
    public BoxCollider2D levelBoundary;
    public bool isLevelBoundaryShrinking;
    /// <summary>The player whose ShrinkingBounds powerup is shrinking the boundary.</summary>
    public Player levelBoundaryOwner;
    public float suddenDeathShrinkDuration = 30f;
    public Vector2 suddenDeathMinimumSize = new Vector2(12f, 10f);
    public float powerupShrinkScale = 0.55f;
    public float powerupShrinkDuration = 2f;
    public float powerupHoldDuration = 8f;

    [Header("Powerups")]
    public List<PowerupType> possiblePowerups = new List<PowerupType>();
    public float slowSpawnInterval = 18f;
    public float normalSpawnInterval = 12f;
    public float fastSpawnInterval = 7f;
    public int maxPowerupsAtOnce = 3;

    [Header("Pathfinding")]
    public float graphNodeSize = 1f;

    private List<LevelAsset> playlist = new List<LevelAsset>();
    private LevelAsset currentLevelAsset;
    private HashSet<Transform> levelOwnTransforms = new HashSet<Transform>();

    // the boundary at full size, in world space
    private Vector3 boundaryCenter;
    private Quaternion boundaryRotation = Quaternion.identity;
    private Vector2 boundaryFullSize = Vector2.one;
    // the boundary now, in the boundary's own frame around boundaryCenter
    private Vector2 boundaryOffset;
    private Vector2 boundarySize = Vector2.one;

    private IEnumerator shrinkRoutine;
    private IEnumerator powerupRoutine;

    void Awake()
    {
        SetFloorLayersIfEmpty();
    }

    void SetFloorLayersIfEmpty()
    {
        if (floorLayers == 0)
        {
            floorLayers = LayerMask.GetMask("Floor", "MovingFloor", "WetFloor");
        }
    }

    #region Playlist

    /// <summary>
    /// A fresh playlist for a match: the tutorial first when the match settings include it (not on
    /// a rematch; deathmatch only, free for all or teams, the modes whose rule it is), then every
    /// enabled level in random order.
    /// </summary>
    public void BuildMatchPlaylist(bool rematch)
    {
        playlist.Clear();
        matchIndex = 0;

        if (!rematch && Singleton<SettingsManager>.Instance.MatchSettings.includeTutorial
            && Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch)
        {
            LevelAsset tutorial = levels.Find(x => x != null && x.IsTutorial);
            if (tutorial != null)
            {
                playlist.Add(tutorial);
            }
        }

        AddShuffledLevels();
        RefillPossiblePowerups();
    }

    /// <summary>The enabled, non-tutorial levels in random order, appended to the playlist.</summary>
    void AddShuffledLevels()
    {
        List<int> disabled = Singleton<SettingsManager>.Instance.MatchSettings.disabledLevelIndecies;
        List<LevelAsset> pool = new List<LevelAsset>();
        for (int i = 0; i < levels.Count; i++)
        {
            if (levels[i] != null && levels[i].levelPrefab != null && !levels[i].IsTutorial && (disabled == null || !disabled.Contains(i)))
            {
                pool.Add(levels[i]);
            }
        }

        // every level disabled: play them all rather than none
        if (pool.Count == 0)
        {
            pool = levels.FindAll(x => x != null && x.levelPrefab != null && !x.IsTutorial);
        }
        if (pool.Count == 0)
        {
            pool = levels.FindAll(x => x != null && x.levelPrefab != null);
        }

        for (int i = pool.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            LevelAsset swap = pool[i];
            pool[i] = pool[j];
            pool[j] = swap;
        }

        // no level twice in a row across the seam
        if (pool.Count > 1 && playlist.Count > 0 && pool[0] == playlist[playlist.Count - 1])
        {
            pool.Add(pool[0]);
            pool.RemoveAt(0);
        }

        playlist.AddRange(pool);
    }

    public void InsertLevelNextInPlaylist(LevelAsset levelAsset)
    {
        if (levelAsset == null)
        {
            return;
        }
        playlist.Insert(Mathf.Clamp(matchIndex, 0, playlist.Count), levelAsset);
    }

    public LevelAsset GetLevelAssetByIndex(int index)
    {
        if (index < 0 || index >= levels.Count)
        {
            return null;
        }
        return levels[index];
    }

    /// <summary>The current level's index in the level list, or -1.</summary>
    public int GetCurrentLevelIndex()
    {
        return currentLevelAsset == null ? -1 : levels.IndexOf(currentLevelAsset);
    }

    #endregion

    #region Loading

    /// <summary>
    /// Unloads the current level and makes the next one of the playlist; sets level and advances
    /// matchIndex. Stops early, leaving no level, when GameManager.abortLoading is set.
    /// </summary>
    public IEnumerator LoadNewLevel()
    {
        UnloadCurrentLevel();
        SetFloorLayersIfEmpty();

        // let the old level's destruction go through before the new one appears
        yield return null;
        if (Singleton<GameManager>.Instance.abortLoading)
        {
            yield break;
        }

        if (playlist.Count == 0)
        {
            BuildMatchPlaylist(false);
        }
        if (matchIndex >= playlist.Count)
        {
            AddShuffledLevels();
        }
        if (matchIndex >= playlist.Count)
        {
            Debug.LogError("LevelManager has no levels to load");
            yield break;
        }

        LevelAsset asset = playlist[matchIndex];
        Level newLevel = Instantiate(asset.levelPrefab, asset.levelPrefab.transform.position, asset.levelPrefab.transform.rotation);
        newLevel.name = string.IsNullOrEmpty(asset.levelName) ? asset.levelPrefab.name : asset.levelName;
        newLevel.gameObject.SetActive(true);
        newLevel.Init();

        yield return null;
        if (Singleton<GameManager>.Instance.abortLoading)
        {
            DestroyLevel(newLevel);
            yield break;
        }

        currentLevelAsset = asset;
        level = newLevel;
        matchIndex++;

        levelOwnTransforms.Clear();
        foreach (Transform t in level.GetComponentsInChildren<Transform>(true))
        {
            levelOwnTransforms.Add(t);
        }

        ResetLevelBoundary();
    }

    /// <summary>
    /// Readies the loaded level for a round: props back at their start (offset varies the moving
    /// floors), full boundary, and the pathfinding grid. Runs at once up to the grid scan.
    /// </summary>
    public IEnumerator InitNewLevel(int spawnPointOffset)
    {
        StopShrinkingLevelBoundary();
        StopSpawningPowerups();

        if (level == null)
        {
            yield break;
        }

        level.ResetProps(spawnPointOffset);
        Physics2D.SyncTransforms();

        // the grid is scanned a frame later, once the props have settled
        yield return null;
        if (level == null || Singleton<GameManager>.Instance.abortLoading)
        {
            yield break;
        }
        LoadPathfindingGraph();
    }

    public void UnloadCurrentLevel()
    {
        StopShrinkingLevelBoundary();
        StopSpawningPowerups();

        if (level != null)
        {
            DestroyLevel(level);
        }
        // level keeps the destroyed level, which compares equal to null while its fields stay
        // readable (Player.Init and OpponentsLeftStandingNow read isTutorialLevel between levels).
        currentLevelAsset = null;
        levelOwnTransforms.Clear();
    }

    void DestroyLevel(Level oldLevel)
    {
        // Players, discs and the like riding moving floors are children of the level now; they
        // are put back at the root so they are not destroyed with it.
        List<Transform> visitors = new List<Transform>();
        foreach (Transform t in oldLevel.GetComponentsInChildren<Transform>(true))
        {
            if (levelOwnTransforms.Count > 0 && !levelOwnTransforms.Contains(t) && levelOwnTransforms.Contains(t.parent))
            {
                visitors.Add(t);
            }
        }
        foreach (Transform t in visitors)
        {
            t.SetParent(null, true);
        }

        oldLevel.gameObject.SetActive(false);
        Destroy(oldLevel.gameObject);
    }

    public void StartMovingObjects()
    {
        if (level != null)
        {
            level.StartMovingObjects();
        }
    }

    #endregion

    #region Pathfinding

    /// <summary>Lays the bots' grid graph over the level box and scans it (walls and hazards block cells).</summary>
    public void LoadPathfindingGraph()
    {
        if (level == null || level.box == null)
        {
            return;
        }

        AstarPath astar = AstarPath.active;
        if (astar == null)
        {
            astar = FindObjectOfType<AstarPath>();
        }
        if (astar == null)
        {
            astar = gameObject.AddComponent<AstarPath>();
            AstarPath.active = astar;
        }

        Bounds bounds = level.box.bounds;
        GridGraph graph = astar.data.gridGraph;
        graph.nodeSize = graphNodeSize;
        graph.center = new Vector3(bounds.center.x, bounds.center.y, 0f);
        graph.width = Mathf.CeilToInt(bounds.size.x / graphNodeSize) + 2;
        graph.depth = Mathf.CeilToInt(bounds.size.y / graphNodeSize) + 2;
        graph.collision.mask = LayerMask.GetMask("Obstacle", "Hazard");
        graph.collision.diameter = 1f;
        // tag 2: burning cells, which bots avoid harder while attacking (PlayerAI tagPenalties[2])
        graph.tagLayerMasks[2] = LayerMask.GetMask("Fire");
        astar.Scan();
    }

    /// <summary>Rescans the grid cells in bounds (a fire patch appearing or going out).</summary>
    public void RescanGraphArea(Bounds bounds, bool updatePhysics)
    {
        if (AstarPath.active == null || !AstarPath.active.data.gridGraph.IsScanned)
        {
            return;
        }
        AstarPath.active.UpdateGraphs(bounds);
    }

    #endregion

    #region Queries

    public bool IsInBounds(Vector3 position)
    {
        if (levelBoundary == null || level == null)
        {
            return true;
        }
        return levelBoundary.OverlapPoint(position);
    }

    /// <summary>No floor under the point: water, or a cliff on a cloud level.</summary>
    public bool IsPointOnHazard(Vector2 position)
    {
        return Physics2D.OverlapPoint(position, floorLayers) == null;
    }

    /// <summary>No floor anywhere under a circle of radius around the position.</summary>
    public bool IsPositionOverHazard(Vector3 position, float radius)
    {
        return Physics2D.OverlapCircle(position, radius, floorLayers) == null;
    }

    public bool IsPositionOffCliff(Vector2 position)
    {
        return level != null && level.isCloudLevel && IsPointOnHazard(position);
    }

    /// <summary>Fire needs dry floor with no wall on it.</summary>
    public bool CanFireSpawnAt(Vector2 position)
    {
        return !IsPointOnHazard(position)
               && Physics2D.OverlapPoint(position, LayerMask.GetMask("WetFloor")) == null
               && Physics2D.OverlapPoint(position, LayerMask.GetMask("Obstacle")) == null;
    }

    /// <summary>Ice needs floor (wet or dry) with no wall on it.</summary>
    public bool CanIceSpawnAt(Vector2 position)
    {
        return !IsPointOnHazard(position)
               && Physics2D.OverlapPoint(position, LayerMask.GetMask("Obstacle")) == null;
    }

    /// <summary>Solid ground all round a circle of radius, with no wall within it.</summary>
    bool IsSafeGround(Vector2 position, float radius)
    {
        if (IsPointOnHazard(position))
        {
            return false;
        }
        for (int i = 0; i < 8; i++)
        {
            float angle = i * Mathf.PI * 0.25f;
            if (IsPointOnHazard(position + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius))
            {
                return false;
            }
        }
        return Physics2D.OverlapCircle(position, radius, LayerMask.GetMask("Obstacle")) == null;
    }

    /// <summary>A random point inside the current boundary (not checked for floor).</summary>
    Vector3 RandomPointInBoundary()
    {
        Vector2 local = boundaryOffset + new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f) * boundarySize.x, UnityEngine.Random.Range(-0.5f, 0.5f) * boundarySize.y);
        return boundaryCenter + boundaryRotation * (Vector3)local;
    }

    /// <summary>A random point on solid ground in the level bounds (the bounds' centre if none is found).</summary>
    public Vector3 GetRandomPointInLevelBounds()
    {
        for (int i = 0; i < 50; i++)
        {
            Vector3 point = RandomPointInBoundary();
            if (IsSafeGround(point, 1f))
            {
                return new Vector3(point.x, point.y, 0f);
            }
        }
        return new Vector3(boundaryCenter.x, boundaryCenter.y, 0f);
    }

    /// <summary>
    /// A random spot on solid ground in bounds, clear of walls and at least 4 units from everyone
    /// alive; failing that, the spawn point furthest from them.
    /// </summary>
    public Vector3 FindRandomPlayerRespawnPoint()
    {
        List<Player> players = Singleton<GameManager>.Instance.players;

        for (int i = 0; i < 100; i++)
        {
            Vector3 point = RandomPointInBoundary();
            if (!IsSafeGround(point, 1f) || DistanceToNearestLivingPlayer(point, players) < 4f)
            {
                continue;
            }
            return new Vector3(point.x, point.y, Actor.zPos);
        }

        Vector3 best = Vector3.zero;
        float bestDistance = -1f;
        if (level != null)
        {
            foreach (Transform spawn in level.playerSpawnPoints)
            {
                float distance = DistanceToNearestLivingPlayer(spawn.position, players);
                if (distance > bestDistance)
                {
                    bestDistance = distance;
                    best = spawn.position;
                }
            }
        }
        return new Vector3(best.x, best.y, Actor.zPos);
    }

    float DistanceToNearestLivingPlayer(Vector2 point, List<Player> players)
    {
        float nearest = float.MaxValue;
        foreach (Player player in players)
        {
            if (player != null && player.actorState != Actor.ActorState.Dead)
            {
                nearest = Mathf.Min(nearest, Vector2.Distance(point, player.transform.position));
            }
        }
        return nearest;
    }

    /// <summary>The spawn point nearest to position (the tutorial puts fallen players back there).</summary>
    public Vector3 FindNearestRespawnPoint(Vector3 position)
    {
        Vector3 best = Vector3.zero;
        float bestDistance = float.MaxValue;
        if (level != null)
        {
            foreach (Transform spawn in level.playerSpawnPoints)
            {
                float distance = Vector2.Distance(position, spawn.position);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = spawn.position;
                }
            }
        }
        return new Vector3(best.x, best.y, Actor.zPos);
    }

    /// <summary>One try (callers retry each frame): a random spot on solid ground in bounds, clear of walls and of what must not be spawned close to.</summary>
    public bool FindSuitableDiscSpawnPoint(out Vector3 position)
    {
        Vector3 point = RandomPointInBoundary();
        position = new Vector3(point.x, point.y, Actor.zPos);
        if (level == null)
        {
            return false;
        }
        return IsSafeGround(point, 1f)
               && Physics2D.OverlapCircle(point, 1.5f, Singleton<GameManager>.Instance.layersToAvoidWhenSpawningClose) == null;
    }

    #endregion

    #region Boundary

    /// <summary>The boundary back to the whole level box.</summary>
    void ResetLevelBoundary()
    {
        if (levelBoundary == null)
        {
            GameObject boundaryObject = new GameObject("LevelBoundary");
            boundaryObject.transform.SetParent(transform, false);
            // only its shape is read, so it stays out of the physics queries
            boundaryObject.layer = 2;
            levelBoundary = boundaryObject.AddComponent<BoxCollider2D>();
            levelBoundary.isTrigger = true;
            levelBoundary.enabled = false;
        }

        if (level != null && level.box != null)
        {
            Transform boxTransform = level.box.transform;
            Vector3 scale = boxTransform.lossyScale;
            boundaryCenter = boxTransform.TransformPoint(level.box.offset);
            boundaryRotation = Quaternion.Euler(0f, 0f, boxTransform.eulerAngles.z);
            boundaryFullSize = new Vector2(Mathf.Abs(level.box.size.x * scale.x), Mathf.Abs(level.box.size.y * scale.y));
        }
        boundaryOffset = Vector2.zero;
        boundarySize = boundaryFullSize;
        ApplyBoundary();
    }

    void ApplyBoundary()
    {
        Transform t = levelBoundary.transform;
        t.localScale = Vector3.one;
        t.position = boundaryCenter + boundaryRotation * (Vector3)boundaryOffset;
        t.rotation = boundaryRotation;
        levelBoundary.offset = Vector2.zero;
        levelBoundary.size = boundarySize;
    }

    /// <summary>
    /// Sudden death: the boundary closes in on center over suddenDeathShrinkDuration down to
    /// suddenDeathMinimumSize, until stopped. The ShrinkingBounds powerup (isPowerup, owner):
    /// it closes to powerupShrinkScale of its size around center, holds, then opens again; owner
    /// is credited with whoever it pushes out.
    /// </summary>
    public void StartShrinkingLevelBoundary(Vector3 center, bool isPowerup = false, Player owner = null)
    {
        if (level == null || levelBoundary == null)
        {
            return;
        }
        if (shrinkRoutine != null)
        {
            StopCoroutine(shrinkRoutine);
        }

        isLevelBoundaryShrinking = true;
        levelBoundaryOwner = isPowerup ? owner : null;
        shrinkRoutine = isPowerup ? PowerupShrinkRoutine(center) : SuddenDeathShrinkRoutine(center);
        StartCoroutine(shrinkRoutine);
    }

    public void StopShrinkingLevelBoundary()
    {
        if (shrinkRoutine != null)
        {
            StopCoroutine(shrinkRoutine);
            shrinkRoutine = null;
        }
        isLevelBoundaryShrinking = false;
        levelBoundaryOwner = null;
        if (levelBoundary != null)
        {
            boundaryOffset = Vector2.zero;
            boundarySize = boundaryFullSize;
            ApplyBoundary();
        }
    }

    /// <summary>The box centre (in the boundary frame) nearest to center that keeps a box of size inside the level.</summary>
    Vector2 ClampedOffset(Vector3 center, Vector2 size)
    {
        Vector2 local = Quaternion.Inverse(boundaryRotation) * (center - boundaryCenter);
        float limitX = Mathf.Max(0f, (boundaryFullSize.x - size.x) * 0.5f);
        float limitY = Mathf.Max(0f, (boundaryFullSize.y - size.y) * 0.5f);
        return new Vector2(Mathf.Clamp(local.x, -limitX, limitX), Mathf.Clamp(local.y, -limitY, limitY));
    }

    IEnumerator ResizeBoundary(Vector2 targetOffset, Vector2 targetSize, float duration)
    {
        Vector2 fromOffset = boundaryOffset;
        Vector2 fromSize = boundarySize;
        float t = 0f;
        while (t < 1f)
        {
            yield return null;
            t = duration > 0f ? Mathf.Min(1f, t + Time.deltaTime / duration) : 1f;
            boundaryOffset = Vector2.Lerp(fromOffset, targetOffset, t);
            boundarySize = Vector2.Lerp(fromSize, targetSize, t);
            ApplyBoundary();
        }
    }

    IEnumerator SuddenDeathShrinkRoutine(Vector3 center)
    {
        Vector2 targetSize = Vector2.Min(suddenDeathMinimumSize, boundaryFullSize);
        Debug.Log("Sudden death: the level boundary closes in");
        yield return ResizeBoundary(ClampedOffset(center, targetSize), targetSize, suddenDeathShrinkDuration);
        // stays shrunk (and shrinking, for the out-of-bounds grace) until stopped
    }

    IEnumerator PowerupShrinkRoutine(Vector3 center)
    {
        Vector2 targetSize = boundarySize * powerupShrinkScale;
        yield return ResizeBoundary(ClampedOffset(center, targetSize), targetSize, powerupShrinkDuration);
        yield return new WaitForSeconds(powerupHoldDuration);
        yield return ResizeBoundary(Vector2.zero, boundaryFullSize, powerupShrinkDuration);
        shrinkRoutine = null;
        isLevelBoundaryShrinking = false;
        levelBoundaryOwner = null;
    }

    #endregion

    #region Powerups

    /// <summary>
    /// Spawns GameManager's powerup prefab at free spots over the round, at the match settings'
    /// spawn frequency, while the round is played. What each one holds is picked on collection
    /// (SelectRandomPower) from the types the settings allow.
    /// </summary>
    public void StartSpawningPowerups()
    {
        StopSpawningPowerups();
        if (possiblePowerups.Count == 0)
        {
            RefillPossiblePowerups();
        }
        if (possiblePowerups.Count == 0 || Singleton<GameManager>.Instance.powerupPrefab == null || level == null)
        {
            return;
        }
        powerupRoutine = SpawnPowerupsRoutine(level);
        StartCoroutine(powerupRoutine);
    }

    void StopSpawningPowerups()
    {
        if (powerupRoutine != null)
        {
            StopCoroutine(powerupRoutine);
            powerupRoutine = null;
        }
    }

    float GetPowerupSpawnInterval()
    {
        switch (Singleton<SettingsManager>.Instance.MatchSettings.powerupSpawnFrequency)
        {
            case PowerupSpawnFrequency.Slow:
                return slowSpawnInterval;
            case PowerupSpawnFrequency.Fast:
                return fastSpawnInterval;
            default:
                return normalSpawnInterval;
        }
    }

    IEnumerator SpawnPowerupsRoutine(Level roundLevel)
    {
        GameManager gameManager = Singleton<GameManager>.Instance;
        float interval = GetPowerupSpawnInterval();
        // the first one comes sooner
        float timer = interval * 0.5f;

        while (level == roundLevel && level != null)
        {
            yield return null;

            if (gameManager.gameState != GameManager.GameState.Playing)
            {
                if (gameManager.gameState == GameManager.GameState.Paused)
                {
                    continue;
                }
                break;
            }

            timer -= Time.deltaTime;
            if (timer > 0f)
            {
                continue;
            }

            gameManager.spawnedPowerups.RemoveAll(x => x == null);
            if (gameManager.spawnedPowerups.Count >= maxPowerupsAtOnce)
            {
                continue;
            }

            Vector3 spawnPosition;
            if (FindPowerupSpawnPoint(out spawnPosition))
            {
                SpawnPowerup(spawnPosition);
                timer = interval * UnityEngine.Random.Range(0.75f, 1.25f);
            }
        }

        powerupRoutine = null;
    }

    bool FindPowerupSpawnPoint(out Vector3 position)
    {
        GameManager gameManager = Singleton<GameManager>.Instance;
        for (int i = 0; i < 20; i++)
        {
            Vector3 point = RandomPointInBoundary();
            position = new Vector3(point.x, point.y, Actor.zPos);
            if (IsSafeGround(point, 1f)
                && Physics2D.OverlapCircle(point, 1.5f, gameManager.layersToAvoidWhenSpawningClose) == null
                && Physics2D.OverlapCircle(point, 4f, gameManager.layersToAvoidWhenSpawningFar) == null)
            {
                return true;
            }
        }
        position = Vector3.zero;
        return false;
    }

    void SpawnPowerup(Vector3 position)
    {
        GameManager gameManager = Singleton<GameManager>.Instance;
        GameObject powerup = Instantiate(gameManager.powerupPrefab, position, Quaternion.identity);
        if (!powerup.activeSelf)
        {
            powerup.SetActive(true);
        }
        gameManager.spawnedPowerups.Add(powerup);
        Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SparkleBurst, position, Singleton<ColorManager>.Instance.powerupColor, null);
    }

    /// <summary>The types the match settings allow, one entry each.</summary>
    void RefillPossiblePowerups()
    {
        possiblePowerups.Clear();
        PowerupType available = Singleton<SettingsManager>.Instance.MatchSettings.availablePowerups;
        foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
        {
            if (type != PowerupType.None && EnumExt.HasPowerup(available, type))
            {
                possiblePowerups.Add(type);
            }
        }
    }

    /// <summary>A random type from those not yet handed out this cycle, preferring one the player lacks.</summary>
    public PowerupType SelectRandomPower(Player player)
    {
        if (possiblePowerups.Count == 0)
        {
            RefillPossiblePowerups();
        }
        if (possiblePowerups.Count == 0)
        {
            return PowerupType.None;
        }

        List<PowerupType> candidates = possiblePowerups;
        if (player != null)
        {
            List<PowerupType> lacking = possiblePowerups.FindAll(x => !EnumExt.HasPowerup(player.activePowerup, x));
            if (lacking.Count > 0)
            {
                candidates = lacking;
            }
        }
        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    /// <summary>Takes a collected type out of the cycle; once all have come up, the cycle starts again.</summary>
    public void CyclePossiblePowerups(PowerupType collected)
    {
        possiblePowerups.Remove(collected);
        if (possiblePowerups.Count == 0)
        {
            RefillPossiblePowerups();
        }
    }

    #endregion
}
