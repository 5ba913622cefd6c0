/*
 * Tracks short-lived fire and ice on square cells of 1.2 units, in one fixed 100 by 100 grid
 * centred on the world origin and in optional grids owned by moving floors, which are indexed in
 * the floor's local space. Callers mark cells by position or radius, put them out by position or
 * collider, or ask whether a point touches a type. Each of these first picks the moving floor
 * under the point if it has a grid, and otherwise the fixed grid. Every frame Update expires cells
 * whose duration has passed and, at a fixed interval, emits fire, glow and ice sparkle particles
 * from live cells. A running count of fire cells starts the looping FMOD fire sound at the first
 * fire cell, drives its intensity and stops it when the count returns to zero, while the sound's
 * 3D position follows the centre of the burning area.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using FMOD.Studio;

public class CellManager : Singleton<CellManager> {
    
    
    
    
    #region PRIVATE VARIABLES
    
    
    /// <summary>
    /// Particles are placed by explicit Emit calls; the fire, glow, steam and leaf systems are
    /// skipped when unassigned.
    /// </summary>
    public ParticleSystem fireSystem;
    public ParticleSystem steamSystem;
    public ParticleSystem glowSystem;
    public ParticleSystem iceSparkleSystem;
    public ParticleSystem leafBurstSystem;
    public ParticleSystem leafBurstAutumnSystem;
    
    /// <summary>
    /// Set in Update when the emission interval has passed and read by UpdateCellsOnGrid in the
    /// same frame, so particles from live cells are emitted at most once per 0.092 of TimeKeeper
    /// time rather than every frame.
    /// </summary>
    private bool emitCellPFX = false;
    private float timeBetweenCellPFX = 0.092f;
    private float cellPFXTimeStamp;
    
    /// <summary>
    /// Counts cells typed Fire across all grids. It rises only when a non-fire cell turns to fire
    /// and falls when a fire cell is deregistered or turned to ice, so refreshing a burning cell
    /// never counts it twice; its passing through 0 starts and stops the fire loop.
    /// </summary>
    [SerializeField]
    int numFireCells;
    /// <summary>
    /// Used with the fire count only to let Update skip all work when both are zero.
    /// </summary>
    int numIceCells;
    
    /// <summary>
    /// Outer index is the row (y), inner index the column (x); the rows are created in Start, so
    /// the entries are null until it runs.
    /// </summary>
    public Cell[][] cellGridStatic = new Cell[gridSize][];
    
    /// <summary>
    /// World units per cell; on moving floor grids it is the size in the floor's local units.
    /// </summary>
    public static float cellSize = 1.2f;
    static float fireCellRadius = 0.75f;
    static float iceCellRadius = 0.5f;
    static float firePFXThreshold = 0.3f;
    static float icePFXThreshold = 1f;
    /// <summary>
    /// With 100 cells the centre index is 50, so the fixed grid covers rounded cell offsets -50 to
    /// 49, about -60 to 58.8 world units on each axis.
    /// </summary>
    static int gridSize = 100;
    /// <summary>
    /// Fire cell count that maps to an intensity of 1 in UpdateFireSFXIntensity.
    /// </summary>
    static float maxFireIntensity = 150f;
    
    /// <summary>
    /// Created when the first fire cell appears; stopped with fade-out and released when the fire
    /// count drops back to zero or in CleanUp.
    /// </summary>
    EventInstance fireSFXInstance;
    Vector3 fireSFXPosition = Vector3.zero;
    /// <summary>
    /// World positions of the fire particles from the latest emission pass; Update turns them into
    /// the sound position before clearing them for the next pass.
    /// </summary>
    [SerializeField]
    List<Vector3> firePositions = new List<Vector3>(2048);
    
    #endregion
    
    /// <summary>
    /// Fills each row of the fixed grid with new Cell objects; this must happen before any
    /// registration, query or grid scan touches the grid.
    /// </summary>
    private void Start() {
        for (int i = 0; i < cellGridStatic.Length; ++i) {
            cellGridStatic[i] = new Cell[gridSize];
            for (int j = 0; j < cellGridStatic[i].Length; ++j) {
                cellGridStatic[i][j] = new Cell();
            }
        }
    }
    
    
    #region API
    
    /// <summary>
    /// Marks the single cell nearest the position. SetCellType always gets the original world
    /// position for its level checks and effects, even when the index comes from a floor grid.
    /// </summary>
    public void RegisterCell(CellType cellType, Vector2 worldPosition, float duration, Actor owner, bool checkMovingFloors = true)
    {
        Cell[][] grid = cellGridStatic;
        var worldPos = (Vector3)worldPosition;
        
        // A moving floor under the point that has its own grid takes precedence, and the index is
        // then found from the floor-local point.
        if(checkMovingFloors) {
            MovingFloor movingFloor = MovingFloorAtPosition(worldPosition);

            if (movingFloor)
            {
                grid = GetCellGridOnMovingFloor(movingFloor);
                if(grid == null) {
                    grid = cellGridStatic;
                } else {
                    worldPos = movingFloor.transform.InverseTransformPoint(worldPosition);
                }
            }
        }
        var coords = GetCoordinatesOnGrid(worldPos, ref grid);
        
        // Points outside the chosen grid are ignored.
        if (coords.y == -1 || coords.x == -1)
            return;
        
        SetCellType(grid[coords.y][coords.x], cellType, duration, TimeKeeper.Instance.CurrentTime, owner, worldPosition);
    }
    
    /// <summary>
    /// Marks the disc of cells within radius cells of the position's cell. parent stays null unless
    /// a floor grid was chosen, and it decides whether each cell's world position comes through the
    /// floor transform or the fixed grid layout.
    /// </summary>
    public void RegisterCellsWithinRadius(CellType cellType, Vector2 worldPosition, float duration, Actor owner, int radius, bool checkMovingFloors = true, bool checkForObstacles = false)
    {
        Cell[][] grid = cellGridStatic;
        var worldPos = (Vector3)worldPosition;
        Transform parent = null;
        
        if(checkMovingFloors) {
            MovingFloor movingFloor = MovingFloorAtPosition(worldPosition);

            if (movingFloor != null) {
                grid = GetCellGridOnMovingFloor(movingFloor);
                if(grid == null) {
                    grid = cellGridStatic;
                } else {
                    worldPos = movingFloor.transform.InverseTransformPoint(worldPosition);
                    parent = movingFloor.transform;
                }
            }
        }
        var coords = GetCoordinatesOnGrid(worldPos, ref grid);
        
        if (coords.y == -1 || coords.x == -1)
            return;

        var currentTime = TimeKeeper.Instance.CurrentTime;
        var isRelativeGrid = parent ? true : false;

        var coordsWithinRadius = GetCoordsWithinRadius(coords.x, coords.y, radius, grid);
        
        foreach(var coord in coordsWithinRadius) {
            // Each cell gets its own centre in world space, used both for the obstacle test and
            // for SetCellType.
            Vector2 cellWorldPosition;
            if(isRelativeGrid) {
                cellWorldPosition = GetWorldPositionOnRelativeGrid(coord.x, coord.y, ref grid, parent);
            } else {
                cellWorldPosition = GetWorldPositionOnStaticGrid(coord.x, coord.y, ref grid);
            }
            
            // Casts from the source point to the cell centre on the Obstacle layer; a hit means
            // something blocks that cell, and it is left untouched. Both ends are in world space,
            // so this works for floor grids too.
            if(checkForObstacles) {
                RaycastHit2D hit = Physics2D.Raycast(worldPosition, (cellWorldPosition - worldPosition).normalized, (cellWorldPosition - worldPosition).magnitude, 1 << LayerMask.NameToLayer("Obstacle"));
                if (hit) continue;
            }

            if (isRelativeGrid) {
                SetCellType(grid[coord.y][coord.x], cellType, duration, currentTime, owner, cellWorldPosition);
            } else {
                SetCellType(grid[coord.y][coord.x], cellType, duration, currentTime, owner, cellWorldPosition);
            }
        }
    }
    
    /// <summary>
    /// Applies one type to one cell and keeps the counters, the fire loop and the effects in step.
    /// Fire is refused on an ice cell or where LevelManager forbids it; then, unless the point is
    /// off a cliff, there is an 85% chance of a steam puff instead. Ice replaces fire and lowers
    /// the fire count, and each ice placement spawns a decal.
    /// </summary>
    void SetCellType(Cell cell, CellType cellType, float duration, float currentTime, Actor owner, Vector2 worldPosition) {
        if (cellType == CellType.Fire) {
            if (cell.cellType != CellType.Ice && LevelManager.Instance.CanFireSpawnAt(worldPosition)) {

                // A count of 0 means no loop plays yet: play the start one-shot and create the
                // loop at intensity 0, which UpdateFireSFXIntensity raises on later frames.
                if(numFireCells == 0) {
                    AudioManager.Instance.PlayOneShotAt("event:/environment/firecell_start", worldPosition);
                    fireSFXInstance = AudioManager.Instance.CreateLoop("event:/environment/firecell_loop", worldPosition);
                    if(fireSFXInstance.isValid()) {
                        fireSFXInstance.setParameterByName("intensity", 0f);
                        fireSFXInstance.start();
                    }
                }

                // Only a change of type counts, so a cell that is already burning just gets its
                // timer renewed below.
                if(cell.cellType != CellType.Fire) {
                    numFireCells++;
                }
                cell.cellType = CellType.Fire;
                if (fireSystem != null) {
                    var emitParams = new ParticleSystem.EmitParams();
                    emitParams.position = worldPosition;
                    emitParams.applyShapeToPosition = true;
                    
                    EmitFirePFX(emitParams);
                }
            } else if(!LevelManager.Instance.IsPositionOffCliff(worldPosition) && Chance.PercentageTrue(85f)) {
                PlaySteamPFXAt(worldPosition);
            }
        } else if (cellType == CellType.Ice && LevelManager.Instance.CanIceSpawnAt(worldPosition)) {
            if(cell.cellType != CellType.Ice) {
                numIceCells++;
            }
            // Ice that replaces fire goes through the same loop shutdown as DeregisterCell when it
            // removes the last fire cell.
            if(cell.cellType == CellType.Fire) {
                numFireCells--;
                fireSFXInstance.setParameterByName("plants", 0f);
                if(numFireCells == 0 && fireSFXInstance.isValid()) {
                    fireSFXInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    fireSFXInstance.release();
                }
            }
            cell.cellType = CellType.Ice;

            // The decal is parented to a moving floor under the point so that it travels with it;
            // the floor lookup is skipped when the level has no moving floors.
            Transform parent = null;
            if(AreMovingFloorsInLevel()) {
                MovingFloor movingFloor = MovingFloorAtPosition(worldPosition);
                if (movingFloor != null) {
                    parent = movingFloor.transform;
                }
            }

            // The decal is offset by up to 0.3 units and turned by 0 to 359 degrees.
            DecalManager.Instance.SpawnIceDecal(parent, worldPosition + UnityEngine.Random.insideUnitCircle * 0.3f, Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 359f)));
        }
        // Update expires the cell once CurrentTime minus timeStamp exceeds duration.
        cell.timeStamp = TimeKeeper.Instance.CurrentTime;
        cell.duration = duration;
        cell.owner = owner;
    }
    
    /// <summary>
    /// Clears one cell and undoes its count; on a None cell no counter changes. Any fire removal
    /// resets the plants parameter to 0, and removing the last fire cell stops and releases the
    /// loop. timeStamp is left as it was.
    /// </summary>
    void DeregisterCell(Cell cell) {
        if(cell.cellType == CellType.Fire) {
            numFireCells--;
            fireSFXInstance.setParameterByName("plants", 0f);
            if(numFireCells == 0 && fireSFXInstance.isValid()) {
                    fireSFXInstance.stop(STOP_MODE.ALLOWFADEOUT);
                    fireSFXInstance.release();
            }
        } else if(cell.cellType == CellType.Ice) {
            numIceCells--;
        }
        cell.cellType = CellType.None;
        cell.duration = 0f;
        cell.owner = null;
    }
    
    /// <summary>
    /// Resets every grid to None in one sweep without DeregisterCell, so the counters are zeroed
    /// and the sound stopped here instead. The cells keep their duration, timeStamp and owner, and
    /// the glow system is cleared only when a fire system is assigned.
    /// </summary>
    public void CleanUp() {
        CleanUpCellGrid(cellGridStatic);
        
        if(AreMovingFloorsInLevel()) {
            for(int i = 0; i < LevelManager.Instance.level.allMovingFloors.Length; ++i) {
                CleanUpCellGrid(LevelManager.Instance.level.allMovingFloors[i].cellGrid);
            }
        }
        numFireCells = 0;
        numIceCells = 0;
        
        if (fireSystem != null) {
            fireSystem.Clear();
            if (glowSystem != null) {
                glowSystem.Clear();
            }
        }
        if(steamSystem != null) {
            steamSystem.Clear();
        }
        
        if(fireSFXInstance.isValid()) {
            fireSFXInstance.stop(STOP_MODE.ALLOWFADEOUT);
            fireSFXInstance.release();
        }
    }
    
    /// <summary>
    /// Removes cells of one type around a position. The index is clamped onto the grid, so a point
    /// beyond the edge acts on the nearest edge cell instead of being ignored.
    /// </summary>
    public void ExtinguishCellsAt(Vector2 worldPosition, CellType cellType, bool checkMovingFloors = true, int radius = 1) {
        Cell[][] grid = cellGridStatic;
        Vector2 pos = worldPosition;
        
        if(checkMovingFloors) {
            MovingFloor movingFloor = MovingFloorAtPosition(worldPosition);

            if (movingFloor)
            {
                grid = GetCellGridOnMovingFloor(movingFloor);
                if(grid == null) {
                    grid = cellGridStatic;
                } else {
                    pos = movingFloor.transform.InverseTransformPoint(worldPosition);
                }
            }
        }
        var coords = GetCoordinatesOnGrid(pos, ref grid, true);
        
        if (coords.y == -1 || coords.x == -1)
            return;
        
        // A radius of 1 or less uses the cell and its four neighbours, the same plus-shaped set
        // that GetCoordsWithinRadius gives for radius 1.
        if(radius > 1) {
            var coordsWithinRadius = GetCoordsWithinRadius(coords.x, coords.y, radius, grid);
            foreach(var coord in coordsWithinRadius) {
                if(grid[coord.y][coord.x].cellType == cellType) {
                    DeregisterCell(grid[coord.y][coord.x]);
                }
            }
        } else {
            DeregisterCellsNear(coords, cellType, ref grid);
        }
    }
    
    /// <summary>
    /// Removes fire and ice alike from every cell whose centre lies inside the collider. The fixed
    /// grid is scanned over the collider's bounds, clamped onto the grid; floor grids are scanned
    /// as well only when checkMovingFloors is set.
    /// </summary>
    public void ExtinguishCellsTouchingCollider2D(Collider2D col, bool checkMovingFloors = false) {
        Cell[][] grid = cellGridStatic;
        Coordinates pointA = GetCoordinatesOnGrid(col.bounds.min, ref grid, true);
        Coordinates pointB = GetCoordinatesOnGrid(col.bounds.max, ref grid, true);
        bool iceTouched = false;
        
        for(int i = pointA.y; i <= pointB.y; ++i) {
            for(int j = pointA.x; j <= pointB.x; ++j) {
                if(grid[i][j].cellType == CellType.None) continue;
                // Only the cell centre is tested, so a collider covering part of a cell leaves it
                // alone unless the centre is inside.
                if(col.OverlapPoint(GetWorldPositionOnStaticGrid(j, i, ref grid))) {
                    if(grid[i][j].cellType == CellType.Ice) {
                        iceTouched = true;
                    }
                    
                    DeregisterCell(grid[i][j]);
                }
            }
        }
        if(checkMovingFloors && AreMovingFloorsInLevel()) {
            for(int k = 0; k < LevelManager.Instance.level.allMovingFloors.Length; ++k) {
                grid = LevelManager.Instance.level.allMovingFloors[k].cellGrid;
                Transform floor = LevelManager.Instance.level.allMovingFloors[k].transform;
                // The floor's grid lies in its local space: the collider's box is taken there by its
                // four corners, and each cell back to the world for the overlap test.
                Vector2 a = floor.InverseTransformPoint(col.bounds.min), b = floor.InverseTransformPoint(col.bounds.max);
                Vector2 c = floor.InverseTransformPoint(new Vector2(col.bounds.min.x, col.bounds.max.y)), d = floor.InverseTransformPoint(new Vector2(col.bounds.max.x, col.bounds.min.y));
                // The min and max of the four local corners give the box in floor space that
                // contains the rotated bounds.
                pointA = GetCoordinatesOnGrid(Vector2.Min(Vector2.Min(a, b), Vector2.Min(c, d)), ref grid, true);
                pointB = GetCoordinatesOnGrid(Vector2.Max(Vector2.Max(a, b), Vector2.Max(c, d)), ref grid, true);
                for(int i = pointA.y; i <= pointB.y; ++i) {
                    for(int j = pointA.x; j <= pointB.x; ++j) {
                        if(grid[i][j].cellType == CellType.None) continue;
                        if(col.OverlapPoint(GetWorldPositionOnRelativeGrid(j, i, ref grid, floor))) {
                            if(grid[i][j].cellType == CellType.Ice) {
                                iceTouched = true;
                            }
                            
                            DeregisterCell(grid[i][j]);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Emits one fire particle, plus a glow particle when a glow system is set, without touching
    /// any cell.
    /// </summary>
    public void PlayFirePFXAt(Vector3 worldPosition) {
        if (fireSystem != null) {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = worldPosition;
            emitParams.applyShapeToPosition = true;
            
            EmitFirePFX(emitParams);
        }
    }
    
    /// <summary>
    /// Emits one steam particle; nothing happens when no steam system is assigned.
    /// </summary>
    public void PlaySteamPFXAt(Vector3 worldPosition) {
        if(steamSystem != null) {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = worldPosition;
            emitParams.applyShapeToPosition = true;

            steamSystem.Emit(emitParams, 1);
        }
    }
    
    /// <summary>
    /// Sets the loop's plants parameter to 1; it falls back to 0 whenever any fire cell is removed.
    /// </summary>
    public void SetPlantOnFire() {
        if(fireSFXInstance.isValid()) {
            fireSFXInstance.setParameterByName("plants", 1f);
        }
    }
    
    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so 2 to 4 leaves are emitted.
    /// </summary>
    public void PlayLeafBurstPFXAt(Vector3 worldPosition, bool autumnLeaves) {
        var emitParams = new ParticleSystem.EmitParams();
        emitParams.position = worldPosition;
        emitParams.applyShapeToPosition = true;
        if(autumnLeaves) {
            if(leafBurstAutumnSystem != null) {
                leafBurstAutumnSystem.Emit(emitParams, UnityEngine.Random.Range(2, 5));
            }
        } else if(leafBurstSystem != null) {
            leafBurstSystem.Emit(emitParams, UnityEngine.Random.Range(2, 5));
        }
    }
    
    #endregion
    
    #region UTILITIES
    
    /// <summary>
    /// Converts a point in grid space (world for the fixed grid, floor-local for floor grids) to
    /// indices by rounding to the nearest cell and shifting by half the grid size. With the
    /// 100-wide grid, (3.7, -1.3) gives x = round(3.08) + 50 = 53 and y = round(-1.08) + 50 = 49.
    /// The width is read from row 0. Off-grid results come back as (-1, -1).
    /// </summary>
    Coordinates GetCoordinatesOnGrid(Vector2 position, ref Cell[][] grid, bool forceOnGrid = false) {
        int y = Mathf.RoundToInt(position.y / cellSize) + grid.Length / 2; // assumes y dimension of the grid is ODD
        int x = Mathf.RoundToInt(position.x / cellSize) + grid[0].Length / 2; // assumes x dimension of the grid is ODD
        
        // Clamping moves the point to the nearest edge cell: x = 70 gives round(58.3) + 50 = 108,
        // clamped to 99.
        if (forceOnGrid) {
            x = Mathf.Max(0, x);
            x = Mathf.Min(grid[0].Length - 1, x);
            y = Mathf.Max(0, y);
            y = Mathf.Min(grid.Length - 1, y);
        }
        if (!IsIndexOnGrid(x, y, ref grid)) {
            x = -1;
            y = -1;
        }
        return new Coordinates(x, y);
    }

    /// <summary>
    /// Inverse of GetCoordinatesOnGrid for the fixed grid: (53, 49) maps back to ((53 - 50) * 1.2,
    /// (49 - 50) * 1.2) = (3.6, -1.2), the cell centre.
    /// </summary>
    Vector2 GetWorldPositionOnStaticGrid(int xPos, int yPos, ref Cell[][] grid) {
        float y = yPos  - grid.Length / 2;
        return new Vector2((xPos - grid[0].Length / 2) * cellSize, y * cellSize);
    }

    /// <summary>
    /// Uses the same layout in the floor's local space, then TransformPoint carries the centre into
    /// world space, following the floor's position, rotation and scale.
    /// </summary>
    Vector2 GetWorldPositionOnRelativeGrid(int xPos, int yPos, ref Cell[][] grid, Transform parent) {
        float y = yPos - grid.Length / 2;
        float x = xPos - grid[0].Length / 2;
        Vector2 position = new Vector2(x * cellSize, y * cellSize);
        position = parent.TransformPoint(position);
        return position;
    }
    
    /// <summary>
    /// Returns null for a missing floor or a floor without a usable grid; each caller then falls
    /// back to the fixed grid.
    /// </summary>
    Cell[][] GetCellGridOnMovingFloor(MovingFloor mf) {
        if(mf && mf.cellGrid != null && mf.cellGrid.Length > 0 ) {
            return mf.cellGrid;
        } else {
            return null;
        }
    }
    
    bool AreMovingFloorsInLevel() {
        return LevelManager.Instance.level != null && LevelManager.Instance.level.allMovingFloors.Length > 0;
    }
    
    /// <summary>
    /// Finds the MovingFloor whose collider on the MovingFloor layer contains the point. It returns
    /// null when no collider is there or the collider has no MovingFloor component; OverlapPoint
    /// returns one collider, so only one floor is considered.
    /// </summary>
    MovingFloor MovingFloorAtPosition(Vector2 worldPosition)
    {
        MovingFloor movingFloor = null;
        Collider2D hit = Physics2D.OverlapPoint(worldPosition, 1 << LayerMask.NameToLayer("MovingFloor"));
        if (hit)
        {
            movingFloor = hit.GetComponent<MovingFloor>();
        }

        return movingFloor;
    }
    
    /// <summary>
    /// Lazily yields the cells of a disc, column by column: for each column within radius of x, the
    /// half-height is round(sqrt(r² - dx²)), and the rows are clamped to the grid. Radius 2 at (10,
    /// 10) yields 1, 5, 5, 5 and 1 cells in columns 8 to 12, 17 in all. Radius 0 yields only the
    /// centre, and a negative radius yields nothing.
    /// </summary>
    static IEnumerable<Coordinates> GetCoordsWithinRadius(int x, int y, int radius, Cell[][] grid) {
        int minX = Mathf.Max(0, x - radius);
        int maxX = Mathf.Min(grid[0].Length - 1, x + radius);
        
        float radiusSquared = radius * radius;
        
        for(int i = minX; i <= maxX; ++i) {
            int diffX = x - i;
            diffX *= diffX;
            
            diffX = Mathf.RoundToInt(Mathf.Sqrt(radiusSquared - diffX));
            
            int minY = Mathf.Max(0, y - diffX);
            int maxY = Mathf.Min(grid.Length - 1, y + diffX);
            
            for(int j = minY; j <= maxY; ++j) {
                yield return new Coordinates(i, j);
            }
        }

        yield break;
    }
    
    /// <summary>
    /// Sets the type only; counters and effects are left to the caller.
    /// </summary>
    void CleanUpCellGrid(Cell[][] grid) {
        for (int i = 0; i < grid.Length; ++i) {
            for (int j = 0; j < grid[i].Length; ++j) {
                grid[i][j].cellType = CellType.None;
            }
        }
    }
        
    /// <summary>
    /// Returns true if the cell or one of its four orthogonal neighbours has the type. Neighbour
    /// indices are clamped, so at an edge the cell itself stands in for the missing neighbour; (-1,
    /// -1) from an off-grid point gives false.
    /// </summary>
    bool IsPositionTouchingCellInGrid(Coordinates coords, CellType cellType, ref Cell[][] grid) {
        
        if (coords.y == -1 || coords.x == -1)
            return false;
        if (grid[coords.y][coords.x].cellType == cellType)
            return true;
        if (grid[Mathf.Min(coords.y + 1, grid.Length - 1)][coords.x].cellType == cellType)
            return true;
        if (grid[Mathf.Max(coords.y - 1, 0)][coords.x].cellType == cellType)
            return true;
        if (grid[coords.y][Mathf.Min(coords.x + 1, grid[coords.y].Length - 1)].cellType == cellType)
            return true;
        if (grid[coords.y][Mathf.Max(coords.x - 1, 0)].cellType == cellType)
            return true;
        
        return false;
    }
    
    bool IsIndexOnGrid(int x, int y, ref Cell[][] grid) {
        if (y < 0 || y >= grid.Length)
            return false;
        if (x < 0 || x >= grid[0].Length)
            return false;
        
        return true;
    }
    
    /// <summary>
    /// Deregisters matching cells among the same five that IsPositionTouchingCellInGrid checks. At
    /// an edge the clamped neighbour is the centre cell, which by then no longer has the type, so
    /// no cell is counted down twice.
    /// </summary>
    void DeregisterCellsNear(Coordinates coords, CellType cellType, ref Cell[][] grid) {
        if (coords.y == -1 || coords.x == -1)
            return;
        if (grid[coords.y][coords.x].cellType == cellType)
            DeregisterCell(grid[coords.y][coords.x]);
        if (grid[Mathf.Min(coords.y + 1, grid.Length - 1)][coords.x].cellType == cellType)
            DeregisterCell(grid[Mathf.Min(coords.y + 1, grid.Length - 1)][coords.x]);
        if (grid[Mathf.Max(coords.y - 1, 0)][coords.x].cellType == cellType)
            DeregisterCell(grid[Mathf.Max(coords.y - 1, 0)][coords.x]);
        if (grid[coords.y][Mathf.Min(coords.x + 1, grid[coords.y].Length - 1)].cellType == cellType)
            DeregisterCell(grid[coords.y][Mathf.Min(coords.x + 1, grid[coords.y].Length - 1)]);
        if (grid[coords.y][Mathf.Max(coords.x - 1, 0)].cellType == cellType)
            DeregisterCell(grid[coords.y][Mathf.Max(coords.x - 1, 0)]);
    }
    
    /// <summary>
    /// Returns the owner of the first matching cell in the order centre, y+1, y-1, x+1, x-1, or
    /// null when none matches; a matching cell without an owner also gives null.
    /// </summary>
    Actor GetCellTypeOwnerInGrid(Coordinates coords, CellType cellType, ref Cell[][] grid) {
        
        if (coords.y == -1 || coords.x == -1)
            return null;

        int x = coords.x;
        int y = coords.y;
        if (grid[y][x].cellType == cellType)
            return grid[y][x].owner;
        
        y = Mathf.Min(coords.y + 1, grid.Length - 1);
        if (grid[y][x].cellType == cellType)
            return grid[y][x].owner;
        
        y = Mathf.Max(coords.y - 1, 0);
        if (grid[y][x].cellType == cellType)
            return grid[y][x].owner;
        
        x = Mathf.Min(coords.x + 1, grid[coords.y].Length - 1);
        y = coords.y;
        if (grid[y][x].cellType == cellType)
            return grid[y][x].owner;
        
        x = Mathf.Max(coords.x - 1, 0);
        if (grid[y][x].cellType == cellType)
            return grid[y][x].owner;
        
        return null;
    }

    /// <summary>
    /// Off-grid points are not clamped, so they count as touching nothing.
    /// </summary>
    public bool IsPositionTouchingCellType(Vector2 position, CellType cellType, bool checkMovingFloors = true)
    {
        Cell[][] grid = cellGridStatic;
        if(checkMovingFloors) {
            MovingFloor movingFloor = MovingFloorAtPosition(position);

            if (movingFloor)
            {
                grid = GetCellGridOnMovingFloor(movingFloor);
                if(grid == null) {
                    grid = cellGridStatic;
                } else {
                    position = movingFloor.transform.InverseTransformPoint(position);
                }
            }
        }
        var coords = GetCoordinatesOnGrid(position, ref grid);
            
        return IsPositionTouchingCellInGrid(coords, cellType, ref grid);
    }
    
    /// <summary>
    /// Both lookups check the same cells in the same order, so owner comes from the cell that made
    /// the result true.
    /// </summary>
    public bool IsPositionTouchingCellType(Vector2 position, CellType cellType, out Actor owner, bool checkMovingFloors = true)
    {
        Cell[][] grid = cellGridStatic;
        if(checkMovingFloors) {
            MovingFloor movingFloor = MovingFloorAtPosition(position);

            if (movingFloor)
            {
                grid = GetCellGridOnMovingFloor(movingFloor);
                if(grid == null) {
                    grid = cellGridStatic;
                } else {
                    position = movingFloor.transform.InverseTransformPoint(position);
                }
            }
        }
        var coords = GetCoordinatesOnGrid(position, ref grid);
        
        owner = GetCellTypeOwnerInGrid(coords, cellType, ref grid);
        return IsPositionTouchingCellInGrid(coords, cellType, ref grid);
    }
    #endregion
    
    #region CLASSES
    
    /// <summary>
    /// Only non-None cells are counted, timed and given particles.
    /// </summary>
    public enum CellType {
        None,
        Fire,
        Ice,
    }

    /// <summary>
    /// Grids hold these by reference and change them in place; duration is measured in TimeKeeper
    /// time from timeStamp.
    /// </summary>
    public class Cell{
        public CellType cellType;
        public float duration;
        public float timeStamp;
        public Actor owner;
        public Cell() {}
    }

    /// <summary>
    /// x is the column and y the row; (-1, -1) marks a point off the grid.
    /// </summary>
    public struct Coordinates {
        public int x, y;
        public Coordinates(int x, int y) {
            this.x = x;
            this.y = y;
        }
    }
    #endregion
    
    #region UPDATE
    void Update() {
        // With no live cells nothing can expire or emit, so the grid scans are skipped.
        if(numFireCells == 0 && numIceCells == 0) {
            return;
        }
        
        float currentTime = TimeKeeper.Instance.CurrentTime;
        
        // Emission runs at most once per 0.092 of TimeKeeper time, and never without a fire
        // system.
        emitCellPFX = fireSystem != null && TimeKeeper.Instance.TimeSince(cellPFXTimeStamp) >= timeBetweenCellPFX;
        if(emitCellPFX) {
            cellPFXTimeStamp = currentTime;
            // The sound position is taken from the previous pass's fire positions before this pass
            // clears and refills the list, so it lags by one interval.
            UpdateFireSFXPosition();
            firePositions.Clear();
        }
        if(numFireCells > 0) {
            UpdateFireSFXIntensity();   
        }
        
        // The fixed grid is scanned first, then each moving floor's grid with its transform so
        // that cell centres come out in world space.
        UpdateCellsOnGrid(ref cellGridStatic, currentTime);
        
        if(AreMovingFloorsInLevel()) {
            for(int i = 0; i < LevelManager.Instance.level.allMovingFloors.Length; ++i) {
                UpdateCellsOnGrid(ref LevelManager.Instance.level.allMovingFloors[i].cellGrid, currentTime, LevelManager.Instance.level.allMovingFloors[i].transform);
            }
        }
    }
    
    /// <summary>
    /// Expires cells whose time is up and, on emission frames, emits particles from cells that
    /// still have enough time left. The whole grid is scanned, 10,000 cells for the fixed one.
    /// </summary>
    void UpdateCellsOnGrid(ref Cell[][] grid, float currentTime, Transform parent = null) {
        
        if (grid == null || grid.Length == 0) {
            return;
        }
        
        bool isRelativeGrid = parent ? true : false;
        
        int height = grid.Length;
        int width = grid[0].Length;
        
        // One jitter of up to 0.25 units per axis is shared by every cell of this grid in this
        // frame.
        Vector2 randOffset = new Vector2(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.25f, 0.25f));

        Cell currentCell = null;

        for(int i = 0; i < height; ++i) {
            for(int j = 0; j < width; ++j) {
                currentCell = grid[i][j];
                // A cell expires once more than its duration has passed since timeStamp: duration
                // 5 set at time 10 expires on the first frame after 15.
                if((currentCell.cellType != CellType.None) && (currentTime - currentCell.timeStamp > currentCell.duration)) {
                    DeregisterCell(currentCell);
                } else if(emitCellPFX && grid[i][j].cellType != CellType.None) {
                    float thresh = firePFXThreshold;
                    if(grid[i][j].cellType == CellType.Ice) {
                        thresh = icePFXThreshold;
                    }
                    // This holds while the remaining time exceeds the threshold, so fire stops
                    // emitting in its last 0.3 and ice in its last 1. With duration 5 set at time
                    // 10, fire emits while currentTime is below 14.7.
                    if(currentTime + thresh - currentCell.timeStamp < currentCell.duration) {
                        var emitParams = new ParticleSystem.EmitParams();
                        if(isRelativeGrid) {
                            emitParams.position = GetWorldPositionOnRelativeGrid(j, i, ref grid, parent) + randOffset;
                        } else {
                            emitParams.position = GetWorldPositionOnStaticGrid(j, i, ref grid) + randOffset;
                        }
                        emitParams.applyShapeToPosition = true;
                        
                        
                        if(grid[i][j].cellType == CellType.Fire) {
                            EmitFirePFX(emitParams);
                            firePositions.Add(emitParams.position);
                        }
                        else if(grid[i][j].cellType == CellType.Ice) {
                            // An 8% chance per pass keeps ice sparkles sparse.
                            if(Chance.PercentageTrue(8f)) {
                                iceSparkleSystem.Emit(emitParams, 1);
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Pairs each fire particle with a glow particle when a glow system is assigned; every caller
    /// checks fireSystem first.
    /// </summary>
    void EmitFirePFX(ParticleSystem.EmitParams emitParams) {
        fireSystem.Emit(emitParams, 1);
        if(glowSystem != null) {
            glowSystem.Emit(emitParams, 1);
        }
    }
    
    /// <summary>
    /// Places the loop at the centre of the box around all recorded fire positions, not at their
    /// average: fires at (0,0), (4,0) and (1,2) give (2,1). An empty list keeps the last position.
    /// </summary>
    void UpdateFireSFXPosition() {
        if (firePositions.Count < 1)
            return;

        Vector3 minPosition = firePositions[0];
        Vector3 maxPosition = firePositions[0];
        for (int i = 1; i < firePositions.Count; ++i) {
            Vector3 pos = firePositions[i];
            if (pos.x < minPosition.x)
                minPosition.x = pos.x;
            if (pos.x > maxPosition.x)
                maxPosition.x = pos.x;
            if (pos.y < minPosition.y)
                minPosition.y = pos.y;
            if (pos.y > maxPosition.y)
                maxPosition.y = pos.y;
            if (pos.z < minPosition.z)
                minPosition.z = pos.z;
            if (pos.z > maxPosition.z)
                maxPosition.z = pos.z;
        }

        fireSFXPosition = minPosition + 0.5f * (maxPosition - minPosition);
        fireSFXInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(fireSFXPosition));
    }
    
    void UpdateFireSFXIntensity() {
        if(fireSFXInstance.isValid()) {
            // The intensity is the fire count over 150 and is not clamped here: 75 cells give 0.5
            // and 300 give 2.
            float val = numFireCells / maxFireIntensity;
            fireSFXInstance.setParameterByName("intensity", val);
        }
    }
    
    #endregion
}
