/*
 * Runs full-screen effects on this camera: a circle-wipe transition drawn by a BasicBlit it adds
 * to itself, an optional blur, and vignette and ambient occlusion toggles on a
 * PostProcessingController. TransitionEnter and TransitionExit run one coroutine at a time,
 * stepping the shader's _Step value in unscaled time. The blit is switched off again only when a
 * transition ends at 0. Start has to run before any transition, since it builds the wipe materials
 * and caches the components.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.PostProcessing.Utilities;
using UnityStandardAssets.ImageEffects;

public class CameraFX : Singleton<CameraFX>
{
    PostProcessingController postProcessing;
    BlurOptimized blur;

    // transitions coroutine
    private Coroutine _transitionCoroutine;

    public Color TransitionColorDefault = Color.black;
    public float DurationEnter = 0.5f;
    public float DurationExit = 0.5f;

    public Color TransitionColorShowcase = Color.black;

    // set to false to manually call Enter function to make scene show on start
    public bool StartSceneOnEnterState = true;

    private float _step;

    public Material _transitionEnterMaterial;
    public Material _transitionExitMaterial;

    private BasicBlit _blit;

    /// <summary>
    /// Set once in Start, so per-frame SetFloat calls skip the string lookup.
    /// </summary>
    private int _material_StepID;

    public Shader circleWipe;

    void Start()
    {
        _material_StepID = Shader.PropertyToID("_Step");
        _blit = gameObject.AddComponent<BasicBlit>();
        _blit.enabled = false;

        CreateMaterials(TransitionColorDefault);

        postProcessing = GetComponent<PostProcessingController>();
        blur = GetComponent<BlurOptimized>();
        blur.enabled = false;

        CheckQualitySettings();

        UnBlur();
    }

    public void ResetCamera()
    {
        // Resets the game camera and returns the vignette to its 0.4 base.
        Singleton<Camera3D>.Instance.Reset();
        UpdateVignette(0f);
    }

    public void UpdateVignette(float amt)
    {
        if (GameManager.Instance.gameState != GameManager.GameState.Playing) { return; }

        if (postProcessing != null)
        {
            if (SettingsManager.Instance.showcaseMode)
            {
                postProcessing.vignette.intensity = 0.5f;
            }
            else
            {
                // Each unit of amt adds 0.06, so amt 3 gives 0.58; the value is not clamped.
                postProcessing.vignette.intensity = 0.4f + (amt * 0.06f);
            }
        }
    }

    public void Blur()
    {
        // On the Platform.Switch setting the blur is never toggled.
        if (SettingsManager.Instance.currentPlatform == SettingsManager.Platform.Switch) { return; }

        blur.enabled = true;
    }

    public void UnBlur()
    {
        if (SettingsManager.Instance.currentPlatform == SettingsManager.Platform.Switch) { return; }

        blur.enabled = false;
    }

    /// <summary>
    /// Two separate instances of the wipe shader with the same colour, so each transition keeps its
    /// own step value.
    /// </summary>
    public void CreateMaterials(Color targetColor)
    {
        _transitionEnterMaterial = new Material(circleWipe);
        _transitionEnterMaterial.SetColor("_BackgroundColor", targetColor);

        _transitionExitMaterial = new Material(circleWipe);
        _transitionExitMaterial.SetColor("_BackgroundColor", targetColor);
    }

    public void TransitionEnter()
    {
        // Enter wipes the step from 1 to 0 with ease-in and then disables the blit; exit runs 0 to
        // 1 with ease-out and leaves the blit covering the screen.
        Transition(_transitionEnterMaterial, DurationEnter, 1, 0, false);
    }

    public void TransitionExit()
    {
        Transition(_transitionExitMaterial, DurationExit, 0, 1, true);
    }

    void Transition(Material material, float duration, float startValue, float endValue, bool easeOut)
    {
        if (_transitionEnterMaterial == null)
        {
            Debug.LogWarning("TransitionsFX not initialized yet. You're probably calling TransitionEnter/Exit from an Awake method. Please call it from a Start method instead.");
            return;
        }

        if (_transitionCoroutine != null)
        {
            // Stops the previous wipe so two routines never write the blit material at once.
            StopCoroutine(_transitionCoroutine);
        }

        _transitionCoroutine = StartCoroutine(TransitionRoutine(material, duration, startValue, endValue, easeOut));
    }

    IEnumerator TransitionRoutine(Material material, float duration, float startValue, float endValue, bool easeOut)
    {
        _blit.enabled = true;

        _step = startValue;
        _blit.CurrentMaterial = material;
        _blit.CurrentMaterial.SetFloat(_material_StepID, _step);

        float t = 0f;

        while (t <= 1f)
        {
            // t is normalised progress: a 0.5 s duration advances it 2 per second. The loop can
            // run once with t just past 1, so the end value is set again after it.
            t += Time.unscaledDeltaTime / duration;

            if (easeOut)
            {
                _step = Mathf.Lerp(startValue, endValue, Easing.EaseOut(t));
            }
            else
            {
                _step = Mathf.Lerp(startValue, endValue, Easing.EaseIn(t));
            }

            material.SetFloat(_material_StepID, _step);

            yield return null;
        }

        _step = endValue;
        material.SetFloat(_material_StepID, _step);

        if (endValue == 0f)
        {
            _blit.enabled = false;
        }
    }

    public void CheckQualitySettings()
    {
        if (postProcessing == null) { return; }

        int qualityLevel = QualitySettings.GetQualityLevel();

        // Level 0 gets neither effect, level 1 gets vignette only, and level 2 or higher gets
        // both.
        postProcessing.enableVignette = qualityLevel > 0;

        postProcessing.enableAmbientOcclusion = qualityLevel > 1;
    }
}
