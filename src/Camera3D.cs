/*
 * Drives a perspective game camera that frames a weighted set of tracked transforms every frame.
 * Callers register targets through AddCameraTarget, RemoveCameraTarget and
 * SetCameraTargetInfluence, whose coroutines ease each target's CameraPosition and Influence over
 * unscaled time. LateUpdate copies live positions into targets that are not transitioning. It then
 * clamps the centre of their bounding box inside the level box and derives a zoom distance from
 * the box size and the field of view. Reset has to run once a level is loaded, because it reads
 * the level box to set the zoom ceiling and the focus boundary. While the kill-zoom flags are set,
 * low-influence targets are refused, and shake, a slow noise wiggle and rain following are added
 * on top.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Camera3D : Singleton<Camera3D>
{
    public Camera gameCamera;
    public Camera uiCamera;

    public Camera xrayCamera;

    // Post processing on ui camera - use for both
    public UnityEngine.PostProcessing.PostProcessingBehaviour uiCameraPostProcessing;

    /// <summary>
    /// Eased toward the weighted target centre each frame; the camera is placed from it and aimed
    /// at it.
    /// </summary>
    public Transform focusPoint;

    /// <summary>
    /// Cached in Start, so LateUpdate must not run before Start.
    /// </summary>
    private Transform cameraTransform;

    /// <summary>
    /// Direction the camera backs away from the focus, scaled by zoomFactor and currentZoom; at
    /// zoom 100 it puts the camera 40 units below and 70 units along negative z from the focus,
    /// before the vertical drop.
    /// </summary>
    public Vector3 cameraAngle = new Vector3(0, -0.4f, -0.7f);
    /// <summary>
    /// Every tracked target; AddCameraTarget does not check for an existing entry, so one transform
    /// can appear more than once.
    /// </summary>
    [SerializeField] private List<Camera3DTarget> cameraTargets = new List<Camera3DTarget>();

    /// <summary>
    /// How quickly we should be moving
    /// </summary>
    private float moveSpeed = 5.0f;

    /// <summary>
    /// Lerp rates per second of unscaled time in CalculateZoomDistance: zoomInSpeed when narrowing
    /// the view, zoomOutSpeed when widening it, so widening is three times quicker.
    /// </summary>
    private float zoomInSpeed = 2.0f;
    private float zoomOutSpeed = 6.0f;


    /// <summary>
    /// Multiplier on the camera offset; nothing shown here changes it from 1.
    /// </summary>
    private float zoomFactor = 1.0f;

    /// <summary>
    /// Clamp range for targetZoom; Reset recomputes maximumZoom from the level box, and trailer
    /// mode nudges it by hand.
    /// </summary>
    public float minimumZoom = 75.0f;
    public float maximumZoom = 350.0f;
    /// <summary>
    /// After LookAt the camera drops by currentZoom times this; at zoom 350 that is 5.25 units,
    /// which shifts the framing without re-aiming.
    /// </summary>
    public float zoomYOffset = 0.015f;

    /// <summary>
    /// Added to each target's doubled size before the result is scaled by its influence.
    /// </summary>
    private Vector3 zoomPadding = new Vector3(15, 15, 0);
    /// <summary>
    /// Level box size centred on the origin, in the box's unrotated frame; WeightedTargetCentroid
    /// clamps into it.
    /// </summary>
    private Bounds focusBoundary;

    private Vector3 focusTargetPos;

    /// <summary>
    /// Distance along cameraAngle, eased each frame toward targetZoom.
    /// </summary>
    public float currentZoom;
    private float targetZoom;

    /// <summary>
    /// Set by ZoomInOnKill; after a 0.3 s wait it gives way to zoomingInOnKill, and in this class
    /// only Reset and ResetAndShowOffPlayerOne clear both.
    /// </summary>
    private bool aboutToZoomInOnKill = false;
    private bool zoomingInOnKill = false;

    /// <summary>
    /// Walks from 0 up to 1000 and back at steadicamSpeed per second, so one sweep takes about 3030
    /// s.
    /// </summary>
    private float steadicamNoiseOffset;
    private bool steadicamNoiseReverse;
    private float steadicamSpeed = 0.33f;
    private float steadicamStrength = 1.0f;

    // camera shake
    private float shakeIntensity = 0f;
    /// <summary>
    /// Counts up to shakeDuration; shake output stops once it reaches it.
    /// </summary>
    private float shakeTimer = 0f;
    private float shakeDuration;

    [Header("Rain PFX")]
    public GameObject rainPFX;
    /// <summary>
    /// Culled from gameCamera on the lowest quality level or the Platform.Switch setting, drawn
    /// otherwise.
    /// </summary>
    public LayerMask transparentFXLayer;

    /// <summary>
    /// currentZoom starts at 0 until Reset sets the real value.
    /// </summary>
    void Start()
    {
        gameCamera = GetComponent<Camera>();
        cameraTransform = transform;
        currentZoom = 0f;
        TurnOffRain();
    }

    // Reinitializes lists and collections
    public void Reset()
    {
        shakeIntensity = 0f;
        shakeTimer = 0f;
        aboutToZoomInOnKill = false;
        zoomingInOnKill = false;

        // In test mode only the shake and kill-zoom state is cleared; targets, zoom, FOV and
        // culling stay as they are.
        if (GameManager.Instance.testMode) { return; }

        cameraTargets.Clear();

        // The field of view is reset first, as the zoom ceiling below is worked out from it.
        ResetFOV();

        if (LevelManager.Instance.level != null)
        {
            // World units added to the level box width and height before the zoom ceiling is
            // computed.
            float bufferRadius = 15f;

            // rotation.z is a quaternion component, not an angle; 0.1 matches a tilt of roughly
            // 11.5 degrees about z, and a level tilted past that gets no buffer.
            if (Mathf.Abs(LevelManager.Instance.level.transform.rotation.z) > 0.1f)
            {
                bufferRadius = 0;
            }

            if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
            {
                bufferRadius += 2.0f;
            }

            // Example at a 16:9 aspect and 16° FOV: a 100x60 box plus 15 gives 115x75, which needs
            // about 230 by width and 267 by height, so the ceiling is 267.
            maximumZoom = GetZoomDistanceFromBox(LevelManager.Instance.level.box.bounds.size.x + bufferRadius, LevelManager.Instance.level.box.bounds.size.y + bufferRadius);
        }

        // Starts fully out, so the first frames ease inward toward the framed targets.
        currentZoom = maximumZoom;

        // Focus point is now a transform that can move around
        focusPoint.position = Vector3.zero;

        // Takes box.size rather than the world-space bounds, because the clamp happens after the
        // centroid is rotated into the box's own frame.
        focusBoundary = new Bounds(Vector3.zero, LevelManager.Instance.level.box.size);

        // Add in our current players
        for (int i = 0; i < GameManager.Instance.players.Count; i++)
        {
            // Each player gets full influence, eased in over one second.
            AddCameraTarget(GameManager.Instance.players[i].transform, 1.0f, 1.0f);
        }

        if (QualitySettings.GetQualityLevel() == 0 || SettingsManager.Instance.currentPlatform == SettingsManager.Platform.Switch)
        {
            // ANDing with the inverted mask clears only the layers in transparentFXLayer; the else
            // branch sets them again.
            gameCamera.cullingMask &= ~transparentFXLayer;
        }
        else
        {
            gameCamera.cullingMask |= transparentFXLayer;
        }
    }

    /// <summary>
    /// Clears state as Reset does, but frames only the first player, starting at minimumZoom;
    /// maximumZoom and the FOV keep their values, and players must have at least one entry.
    /// </summary>
    public void ResetAndShowOffPlayerOne()
    {
        shakeIntensity = 0f;
        shakeTimer = 0f;
        aboutToZoomInOnKill = false;
        zoomingInOnKill = false;

        if (GameManager.Instance.testMode) { return; }

        cameraTargets.Clear();

        currentZoom = minimumZoom;

        // Focus point is now a transform that can move around
        focusPoint.position = Vector3.zero;

        focusBoundary = new Bounds(Vector3.zero, LevelManager.Instance.level.box.size);

        // Add in a current players
        AddCameraTarget(GameManager.Instance.players[0].transform, 1.0f, 1.0f);
    }

    /// <summary>
    /// Registers each fixed level object with a preset influence, or each magnet's own
    /// cameraMagnetism, eased over 2 s; calling it again adds duplicates, and during a kill zoom
    /// AddCameraTarget refuses those under 1.
    /// </summary>
    public void AddAllSceneryToCamera()
    {
        // THINGS THAT ARE ALWAYS IN THE LEVEL, ADD THEM NOW
        for (int i = 0; i < LevelManager.Instance.level.allMovingObstacles.Length; i++)
        {
            AddCameraTarget(LevelManager.Instance.level.allMovingObstacles[i].transform, 0.25f, 2f);
        }

        for (int i = 0; i < LevelManager.Instance.level.allMovingFloors.Length; i++)
        {
            AddCameraTarget(LevelManager.Instance.level.allMovingFloors[i].transform, 0.5f, 2f);
        }

        for (int i = 0; i < LevelManager.Instance.level.allTeleportals.Length; i++)
        {
            AddCameraTarget(LevelManager.Instance.level.allTeleportals[i].transform, 0.75f, 2f);
        }

        for (int i = 0; i < LevelManager.Instance.level.allSwitches.Length; i++)
        {
            AddCameraTarget(LevelManager.Instance.level.allSwitches[i].transform, 0.75f, 2f);
        }

        for (int i = 0; i < LevelManager.Instance.level.allCameraMagnets.Length; i++)
        {
            AddCameraTarget(LevelManager.Instance.level.allCameraMagnets[i].transform, LevelManager.Instance.level.allCameraMagnets[i].cameraMagnetism, 2f);
        }
    }

    /// <summary>
    /// Trailer controls: holding Equals first snaps maximumZoom down to currentZoom so the change
    /// shows at once, then lowers it 10 per frame; holding Minus raises it 10 per frame.
    /// </summary>
    void Update()
    {
        if (SettingsManager.Instance.trailerMode)
        {
            if (Input.GetKey(KeyCode.Equals))
            {
                if (maximumZoom > currentZoom)
                {
                    maximumZoom = currentZoom;
                }
                maximumZoom -= 10f;
            }

            if (Input.GetKey(KeyCode.Minus))
            {
                maximumZoom += 10f;
            }
        }
    }

    // Called after Update()
    void LateUpdate()
    {
        if (GameManager.Instance.gameState == GameManager.GameState.Menu || GameManager.Instance.gameState == GameManager.GameState.Paused
            || GameManager.Instance.gameState == GameManager.GameState.Loading || GameManager.Instance.testMode || TimeKeeper.Instance.freezeFrame)
        {
            return;
        }

        // Has to come first so each target's CameraPosition is current before the centroid and
        // zoom read it.
        UpdateTargetTransforms();

        focusTargetPos = WeightedTargetCentroid() + new Vector3(0f, 0f, -1.0f);

        // Smoothly move the focus towards the new target position
        moveSpeed = 5.0f;

        // Exponential smoothing in unscaled time: at 60 fps each frame closes about 8% of the gap,
        // and slow motion does not slow the camera.
        focusPoint.transform.position = Vector3.Lerp(focusPoint.transform.position, focusTargetPos, Time.unscaledDeltaTime * moveSpeed);

        // Move the camera towards the focus point
        float camMagOffset = 1;

        // Define camera rig
        cameraTransform.position = new Vector3(focusPoint.position.x * camMagOffset, focusPoint.position.y, focusPoint.position.z * camMagOffset);

        // Runs after the focus has moved, because its bounding box is built around the focus
        // position.
        CalculateZoomDistance();

        cameraTransform.position += cameraAngle * zoomFactor * currentZoom;

        // Aims before the vertical drop, wiggle and shake are added, so those offsets shift the
        // view instead of re-aiming it.
        cameraTransform.LookAt(focusPoint.position * camMagOffset);

        cameraTransform.position += new Vector3(0, -currentZoom * zoomYOffset, 0);

        cameraTransform.position += GetSteadiCamWiggle();

        cameraTransform.position += GetCameraShake();

        if (rainPFX.activeSelf)
        {
            // Rain follows only the camera's x; its height and depth stay where they were placed.
            rainPFX.transform.position = new Vector3(cameraTransform.position.x, rainPFX.transform.position.y, rainPFX.transform.position.z);
        }
    }

    /// <summary>
    /// Smoothing out transform jitter by saving lastPosition on LateUpdate
    /// </summary>
    void UpdateTargetTransforms()
    {
        // A target whose transform is destroyed keeps its last recorded position. A transitioning
        // target keeps the CameraPosition its coroutine writes, while its LastPosition still
        // tracks the object.
        for (int i = 0; i < cameraTargets.Count; i++)
        {
            if (cameraTargets[i].Transform != null)
            {
                cameraTargets[i].LastPosition = cameraTargets[i].Transform.position;
            }

            if (!cameraTargets[i].Transitioning)
            {
                cameraTargets[i].CameraPosition = cameraTargets[i].LastPosition;
            }
        }
    }

    /// <summary>
    /// Calculate Weighted Average
    /// </summary>
    /// <returns></returns>
    Vector3 WeightedTargetCentroid()
    {
        // With no targets, or in HideAndSeek, the focus drifts back to the origin.
        if (cameraTargets.Count < 1 || SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            return Vector3.zero;
        }

        Vector3 centroid;

        // Constructing the bounding box here
        Vector3 minBoundPosition = Vector3.Lerp(focusPoint.transform.position, cameraTargets[0].CameraPosition, cameraTargets[0].Influence);
        Vector3 maxBoundPosition = Vector3.Lerp(focusPoint.transform.position, cameraTargets[0].CameraPosition, cameraTargets[0].Influence);

        // Expensive if there's a lot objects in here, but good trade off for accuracy/speed
        for (int i = 1; i < cameraTargets.Count; i++)
        {
            Vector3 point = Vector3.Lerp(focusPoint.transform.position, cameraTargets[i].CameraPosition, cameraTargets[i].Influence);
            if (point.x < minBoundPosition.x)
            {
                minBoundPosition.x = point.x;
            }

            if (point.x > maxBoundPosition.x)
            {
                maxBoundPosition.x = point.x;
            }

            if (point.y < minBoundPosition.y)
            {
                minBoundPosition.y = point.y;
            }

            if (point.y > maxBoundPosition.y)
            {
                maxBoundPosition.y = point.y;
            }

            if (point.z < minBoundPosition.z)
            {
                minBoundPosition.z = point.z;
            }

            if (point.z > maxBoundPosition.z)
            {
                maxBoundPosition.z = point.z;
            }
        }

        // This is the centre of the points' bounding box, not their mean; points at x -10, -8 and
        // 20 give 5, where the mean would be about 0.67.
        centroid = (minBoundPosition) + 0.5f * (maxBoundPosition - (minBoundPosition));

        if (LevelManager.Instance.level != null)
        {
            // Transform the point from world space to local space
            centroid = VectorExt.RotatePointAroundPivot(centroid, Vector3.zero, -LevelManager.Instance.level.box.transform.eulerAngles);

            // Apply clamping in local space
            centroid = focusBoundary.ClosestPoint(centroid);

            // Transform the point back from local space to world space
            centroid = VectorExt.RotatePointAroundPivot(centroid, Vector3.zero, LevelManager.Instance.level.box.transform.eulerAngles);
        }

        return centroid;
    }

    void CalculateZoomDistance()
    {
        // HideAndSeek pins the zoom at the ceiling at once, without easing.
        if (SettingsManager.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
        {
            currentZoom = maximumZoom;
            return;
        }

        // Starts as a point at the focus, so the box always contains the focus itself.
        Bounds b = new Bounds(focusPoint.transform.position, Vector3.zero);

        for (int i = 0; i < cameraTargets.Count; i++)
        {
            // Size was already scaled by influence in AddCameraTarget, so influence counts twice:
            // a 2x2 collider at 0.5 has Size (1,1) and adds a box of (2+15)*0.5 = 8.5 per side.
            Bounds nextBounds = new Bounds(Vector3.Lerp(focusPoint.transform.position, cameraTargets[i].CameraPosition, cameraTargets[i].Influence), (cameraTargets[i].Size * 2f + zoomPadding * (zoomingInOnKill ? 1f : 1f)) * cameraTargets[i].Influence);

            b.Encapsulate(nextBounds);
        }

        // While the boundary shrinks, its whole extent is kept in view.
        if (LevelManager.Instance.levelBoundary != null && LevelManager.Instance.isLevelBoundaryShrinking)
        {
            b.Encapsulate(LevelManager.Instance.levelBoundary.bounds);
        }

        // Add extra padding around bounds to make sure we don't zoom too close
        b.size = b.size + new Vector3(8 * gameCamera.aspect, 10.0f, 0);

        targetZoom = GetZoomDistanceFromBox(b.size.x, b.size.y);

        // Only picks the colour of the scene-view debug lines below.
        bool maxedOut = targetZoom > maximumZoom;

        targetZoom = Mathf.Clamp(targetZoom, minimumZoom, maximumZoom);

        // Draw bounding box in 3d space
        var topLeft = new Vector3(b.center.x - b.extents.x, b.center.y - b.extents.y, 0);
        var topRight = new Vector3(b.center.x + b.extents.x, b.center.y - b.extents.y, 0);
        var bottomRight = new Vector3(b.center.x + b.extents.x, b.center.y + b.extents.y, 0);
        var bottomLeft = new Vector3(b.center.x - b.extents.x, b.center.y + b.extents.y, 0);

        Debug.DrawLine(topLeft, topRight, maxedOut ? Color.red : Color.white);
        Debug.DrawLine(topRight, bottomRight, maxedOut ? Color.red : Color.white);
        Debug.DrawLine(bottomRight, bottomLeft, maxedOut ? Color.red : Color.white);
        Debug.DrawLine(bottomLeft, topLeft, maxedOut ? Color.red : Color.white);

        float speed = zoomOutSpeed;

        // Zooming in, when the current distance is larger, uses the slower rate.
        if (currentZoom > targetZoom)
        {
            speed = zoomingInOnKill ? zoomInSpeed : zoomInSpeed;
        }

        currentZoom = Mathf.Lerp(currentZoom, targetZoom, speed * Time.unscaledDeltaTime);
    }

    /// <summary>
    /// Distance at which a camera with the current vertical fieldOfView fits a width-by-height
    /// rectangle: half the height over the tangent of half the FOV, with the width first divided by
    /// the aspect; the larger result is returned so both fit.
    /// </summary>
    private float GetZoomDistanceFromBox(float width, float height)
    {// https://stackoverflow.com/questions/21383864/camera-distance-required-to-comfortably-encompass-a-given-viewing-volume-at-anar

        float distUsingWidth = ((width / gameCamera.aspect) * 0.5f) / Mathf.Tan(gameCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float distUsingHeight = (height * 0.5f) / Mathf.Tan((gameCamera.fieldOfView) * 0.5f * Mathf.Deg2Rad);

        return Mathf.Max(distUsingWidth, distUsingHeight);
    }

    Vector3 GetSteadiCamWiggle()
    {
        // Ping-pong walk: climbs to 1000, flips direction on the next call, falls back to 0, then
        // resets to climb again.
        if (steadicamNoiseOffset < 1000f && steadicamNoiseReverse == false)
        {
            steadicamNoiseOffset += Time.unscaledDeltaTime * steadicamSpeed;
        }
        else if (steadicamNoiseReverse == false)
        {
            steadicamNoiseReverse = true;
        }
        else if (steadicamNoiseOffset > 0f)
        {
            steadicamNoiseOffset -= Time.unscaledDeltaTime * steadicamSpeed;
        }
        else
        {
            steadicamNoiseOffset = 0f;
            steadicamNoiseReverse = false;
        }

        // Each axis samples noise along a different line and subtracts 0.5 to centre it, so at
        // strength 1 the offset stays within about half a unit.
        float x = Mathf.PerlinNoise(steadicamNoiseOffset, 0) - 0.5f;
        float y = Mathf.PerlinNoise(0, steadicamNoiseOffset) - 0.5f;

        return new Vector3(x, y, 0) * steadicamStrength;
    }

    Vector3 GetCameraShake()
    {
        if (SettingsManager.Instance.GameOptions.screenShakeEnabled == false)
        {
            return Vector3.zero;
        }

        // Just shake for a set duration
        if (shakeTimer < shakeDuration && TimeKeeper.Instance.freezeFrame == false)
        {
            shakeTimer += Time.unscaledDeltaTime;

            Vector3 result = UnityEngine.Random.insideUnitSphere * Mathf.Lerp(shakeIntensity, 0f, Easing.ExpoOut(shakeTimer / shakeDuration));
            // Scales x and y to a third, so most of the random displacement lies along world z.
            result.Scale(new UnityEngine.Vector3(0.33f, 0.33f, 1f));

            return result;
        }
        else
        {
            return Vector3.zero;
        }
    }

    #region Actions

    /// <summary>
    /// Replaces any running shake; it lasts three times the given duration, so Shake(2, 0.2) runs
    /// 0.6 s starting from amplitude 2.
    /// </summary>
    public void Shake(float intensity, float duration)
    {
        shakeIntensity = intensity;
        shakeDuration = duration * 3f;
        shakeTimer = 0f;
    }

    /// <summary>
    /// Returns null in test mode, or during a kill zoom for any influence below 1. Size comes from
    /// the Collider2D world bounds scaled by influence, or zero when there is none. With duration 0
    /// the target snaps to its object on the next LateUpdate.
    /// </summary>
    public Camera3DTarget AddCameraTarget(Transform targetTransform, float targetInfluence, float duration = 0.25f)
    {
        if (GameManager.Instance.testMode) { return null; }

        if (aboutToZoomInOnKill || zoomingInOnKill)
        {
            if (targetInfluence < 1f)
            {
                return null;
            }
        }

        Camera3DTarget cameraTarget = new Camera3DTarget
        {
            Transform = targetTransform,
            Influence = targetInfluence,

            Size = targetTransform.GetComponent<Collider2D>() ? targetTransform.GetComponent<Collider2D>().bounds.size * targetInfluence : Vector3.zero,
        };

        cameraTargets.Add(cameraTarget);

        if (duration > 0)
        {
            cameraTarget.Transitioning = true;

            StartCoroutine(AddTargetLerp(cameraTarget, targetInfluence, duration));
        }

        return cameraTarget;
    }

    public void RemoveCameraTarget(Transform targetTransform, float duration = 1.5f)
    {
        if (GameManager.Instance.testMode) { return; }

        // Warns and stops when the transform is null.
        if (targetTransform == null)
        {
            Debug.LogWarning("tried to remove a transform that's been destroyed");
            return;
        }

        if (aboutToZoomInOnKill || zoomingInOnKill)
        {
            // During a kill zoom, only transforms tagged Player are removed; any other removal is
            // ignored.
            bool isPlayer = targetTransform.CompareTag("Player");

            if (!isPlayer)
            {
                return;
            }
        }

        // Looping backward, so that removing an entry skips none of a transform listed twice.
        for (int i = cameraTargets.Count - 1; i >= 0; i--)
        {
            if (cameraTargets[i].Transform.GetInstanceID() == targetTransform.GetInstanceID())
            {
                // With a duration, each matching entry eases into the focus and is deleted when
                // its coroutine ends; with 0 it is deleted at once.
                if (duration > 0)
                {
                    // Records the current position so the first eased step starts at the object
                    // even before LateUpdate refreshes it.
                    cameraTargets[i].LastPosition = cameraTargets[i].Transform.position;

                    cameraTargets[i].Transitioning = true;

                    StartCoroutine(RemoveTargetLerp(cameraTargets[i], duration, true));
                }
                else
                {
                    cameraTargets.Remove(cameraTargets[i]);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first entry matching by instance ID, or null.
    /// </summary>
    public Camera3DTarget GetCameraTarget(Transform targetTransform)
    {
        if (GameManager.Instance.testMode) 
        {
            return null;
        }
        for (int i = 0; i < cameraTargets.Count; i++)
        {
            if (cameraTargets[i].Transform.GetInstanceID() == targetTransform.GetInstanceID())
            {
                return cameraTargets[i];
            }
        }

        return null;
    }

    

    /// <summary>
    /// Eases only the first matching entry. Calling it again on the same target starts a second
    /// coroutine without stopping the first, and both write Influence until they end.
    /// </summary>
    public void SetCameraTargetInfluence(Transform targetTransform, float targetInfluence, float duration = 2f)
    {
        if (GameManager.Instance.testMode) { return; }

        for (int i = 0; i < cameraTargets.Count; i++)
        {
            if (cameraTargets[i].Transform.GetInstanceID() == targetTransform.GetInstanceID())
            {
                StartCoroutine(SetTargetInfluenceLerp(cameraTargets[i], targetInfluence, duration));
                return;
            }
        }
    }

    public void ZoomInOnKill(Transform targetTransform)
    {
        if (SettingsManager.Instance.trailerMode)
        {
            return;
        }

        // Proceeds only when no kill zoom is pending or active, no explosives are active and no
        // obstacles are moving.
        if (!zoomingInOnKill && !aboutToZoomInOnKill)
        {
            if (GameManager.Instance.activeExplosives.Count == 0)
            {
                if (!GameManager.Instance.AreAnyObstaclesMoving())
                {
                    aboutToZoomInOnKill = true;

                    // aboutToZoomInOnKill is already set even when this test fails: at minimumZoom
                    // 75, a currentZoom of 82 is not above 82.5, so no coroutine starts, yet the
                    // flag keeps blocking low-influence targets until a reset.
                    if (currentZoom > (minimumZoom * 1.1f))
                    {
                        StartCoroutine(ZoomInOnKillDelayed(targetTransform));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lists every target that is neither the victim nor tagged Player before the wait, so targets
    /// added during it are not listed. Afterwards it switches from the pending flag to the active
    /// one and passes each listed transform to RemoveCameraTarget with 0.3 s.
    /// </summary>
    IEnumerator ZoomInOnKillDelayed(Transform targetTransform)
    {
        List<Transform> transformsToRemove = new List<Transform>();
        for (int i = 0; i < cameraTargets.Count; i++)
        {
            if (cameraTargets[i].Transform == null)
            {
                transformsToRemove.Add(cameraTargets[i].Transform);
                continue;
            }

            if (cameraTargets[i].Transform.GetInstanceID() != targetTransform.GetInstanceID() && !cameraTargets[i].Transform.CompareTag("Player"))
            {
                transformsToRemove.Add(cameraTargets[i].Transform);
            }
        }

        // WaitForSeconds counts scaled time, unlike the unscaled lerps elsewhere, so slow motion
        // lengthens this delay.
        yield return new WaitForSeconds(0.3f);

        aboutToZoomInOnKill = false;
        zoomingInOnKill = true;

        for (int i = 0; i < transformsToRemove.Count; i++)
        {
            RemoveCameraTarget(transformsToRemove[i], 0.3f);
        }
    }

    #region Rain

    public void TurnOnRain()
    {
        rainPFX.SetActive(true);
    }

    public void TurnOffRain()
    {
        rainPFX.SetActive(false);
    }

    #endregion // Rain

    #endregion // Actions

    #region Helpers

    /// <summary>
    /// Eases from the influence at call time. The final assignment pins the exact value, because t
    /// overshoots duration on the last frame; with duration 0 the loop is skipped and the value
    /// snaps.
    /// </summary>
    IEnumerator SetTargetInfluenceLerp(Camera3DTarget cameraTarget, float targetInfluence, float duration)
    {
        float startInfluence = cameraTarget.Influence;

        float t = 0.0f;

        while (t < duration)
        {
            t += Time.unscaledDeltaTime;

            cameraTarget.Influence = Mathf.Lerp(startInfluence, targetInfluence, Easing.EaseOut(t / duration));

            yield return null;
        }

        cameraTarget.Influence = targetInfluence;
    }

    IEnumerator AddTargetLerp(Camera3DTarget cameraTarget, float influence, float duration, bool removeAtZero = false)
    {
        // Taken as a Vector2, so while transitioning CameraPosition has z 0 and moves in xy from
        // the focus toward the object's refreshed LastPosition.
        Vector2 startPos = focusPoint.position;

        float t = 0.0f;
        while (t < duration)
        {

            t += Time.unscaledDeltaTime;

            cameraTarget.CameraPosition = Vector2.Lerp(startPos, cameraTarget.LastPosition, Easing.EaseOut(t / duration));

            // A target under full influence stops easing as soon as a kill zoom is pending or
            // active, and UpdateTargetTransforms takes it over.
            if (influence < 1f)
            {
                if (zoomingInOnKill || aboutToZoomInOnKill)
                {
                    cameraTarget.Transitioning = false;

                    yield break;
                }
            }

            yield return null;
        }

        cameraTarget.Transitioning = false;
    }

    /// <summary>
    /// Eases the target's pull from the object to the current focus, so its effect fades into the
    /// centre, then removes that exact entry.
    /// </summary>
    IEnumerator RemoveTargetLerp(Camera3DTarget cameraTarget, float duration, bool removeAtZero = false)
    {
        float t = 0.0f;

        while (t < duration)
        {
            t += Time.unscaledDeltaTime;

            cameraTarget.CameraPosition = Vector2.Lerp(cameraTarget.LastPosition, focusPoint.position, Easing.EaseOut(t / duration));

            yield return null;
        }

        cameraTarget.Transitioning = false;

        cameraTargets.Remove(cameraTarget);
    }

    #endregion

    #region FOV

    /// <summary>
    /// Finishes any running tweens on the camera first, sets 16, then From() animates from target
    /// back to 16.
    /// </summary>
    public void LerpFOVFrom(float target, float duration)
    {
        gameCamera.DOComplete();

        // Set the fov
        gameCamera.fieldOfView = 16f;

        gameCamera.DOFieldOfView(target, duration).From();
    }

    public void LerpFOVTo(float target, float duration)
    {
        gameCamera.DOFieldOfView(target, duration);
    }

    /// <summary>
    /// 16° is the baseline FOV the zoom ceiling is computed at; a tweened reset means
    /// GetZoomDistanceFromBox reads the in-between values until it finishes.
    /// </summary>
    public void ResetFOV(float duration = 0.0f)
    {
        if (duration > 0.0f)
        {
            gameCamera.DOFieldOfView(16f, duration);
        }
        else
        {
            gameCamera.fieldOfView = 16f;
        }
    }

    #endregion
}

/// <summary>
/// Per-target state shared by the camera and its coroutines: LastPosition tracks the object,
/// CameraPosition is what framing uses and is written by coroutines while Transitioning is true,
/// and Size and Influence set each target's pull and box.
/// </summary>
[System.Serializable]
public class Camera3DTarget
{
    public Transform Transform;
    public Vector3 Size;
    public Vector3 LastPosition;
    public Vector3 CameraPosition;
    public bool Transitioning;
    public float Influence = 1.0f;
}
