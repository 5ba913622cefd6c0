using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
[DisallowMultipleComponent]
public class UICircleWipe : BaseMeshEffect
{
    private const string ShaderID = "FX/CircleWipe";
    private const string ShaderIDInverse = "FX/CircleWipeInverse";
    public float wipeInTime = 1.0f;
    public float wipeOutTime = 1.0f;
    public Vector3 wipeFocusOffset = Vector3.zero;
    public AnimationCurve progressCurve;
    public bool changeColor;
    public Color startColor;
    public Color endColor;
    public AnimationCurve colorCurve;

    protected Vector2 screenPosition = Vector2.zero;
    protected float progress;
    protected Vector4 shaderProperty_data = Vector4.zero;
    protected Shader shaderInstance;
    protected Color finalColor = Color.white;

    protected Image image;

    public bool inverse = false;

    //ACCESSORS

    #region Accessors

    public Shader Shader
    {
        get
        {
            // The shader is cached on first access, so changing inverse after that has no effect.
            if (shaderInstance == null)
            {
                if (inverse)
                {
                    shaderInstance = Shader.Find(ShaderIDInverse);
                }
                else
                {
                    shaderInstance = Shader.Find(ShaderID);
                }
            }
            return shaderInstance;
        }
    }

    #endregion

    //MONOBEHAVIOUR
    
    #region MonoBehaviour

    //METHODS

    #region Unity Methods

    public override void ModifyMesh(Mesh mesh)
    {
        //DO NOTHING!
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        //DO NOTHING!
    }

    protected override void OnDisable()
    {
        //BASE DISABLE
        base.OnDisable();

        // if not linked, return
        if (graphic == null)
        {
            return;
        }

        // clear material; OnEnable makes a new one each time, so this one is destroyed
        if (Shader != null)
        {
            Destroy(graphic.material);
        }
        graphic.material = null;
    }

    protected override void OnEnable()
    {
        // BASE ENABLE
        base.OnEnable();

        // if not linked, return
        if (graphic == null)
        {
            return;
        }

        // check if shader is presen
        if (Shader == null)
        {
            // log error
            Debug.LogErrorFormat("Cannot find {0} shader", ShaderID);
            return;
        }

        // Focus starts at the safe area centre, stored relative to the camera centre as
        // SetFocusPosition does.
        SetFocusPosition(Screen.safeArea.center);

        // get and set material shader
        graphic.material = new Material(Shader);
    }

    protected override void Start()
    {
        image = GetComponent<Image>();
    }

    #endregion

    #region Class Methods

    public void SetFocusPosition(Vector2 _screenPosition)
    {
        // Converts the position to an offset from the centre of the game camera's scaled pixel
        // rect, which is the form the shader data uses.
        _screenPosition.x -= Singleton<Camera3D>.Instance.gameCamera.scaledPixelWidth * 0.5f;
        _screenPosition.y -= Singleton<Camera3D>.Instance.gameCamera.scaledPixelHeight * 0.5f;
        screenPosition = _screenPosition;
    }
    
    // SET PROGRESS
    public void SetProgress(float _progress)
    {
        // assign progress value
        progress = Mathf.Clamp(_progress, 0f, 1f);

        // change color
        if (changeColor && image != null)
        {
            image.color = Color.Lerp(startColor, endColor, colorCurve.Evaluate(progress));
        }

        // update material
        UpdateShader();
    }

    #endregion

    // UPDATE SHADER
    public void UpdateShader()
    {
        // get material
        Material material = graphic.material;

        // calculate diameter
        float diameter = Screen.safeArea.size.x;

        // calculate color
        finalColor = graphic.color;

        // set data
        shaderProperty_data.x = screenPosition.x;
        shaderProperty_data.y = screenPosition.y;
        // The radius shrinks from the full safe area width at curve value 0 down to 0 at curve
        // value 1.
        shaderProperty_data.z = diameter - (diameter * progressCurve.Evaluate(progress));
        shaderProperty_data.w = 0.0f;

        // update material
        material.SetVector("_Data", shaderProperty_data);
        graphic.material = material;
    }

    #endregion

    //COROUTINES & IENUMERATORS
    
    #region Coroutines & IEnumerators

    public void Reset()
    {
        // Inverse wipes rest at progress 0 and normal ones at 1, then the object is hidden.
        if (inverse)
        {
            SetProgress(0.0f);
        }
        else
        {
            SetProgress(1.0f);
        }
        
        gameObject.SetActive(false);
    }

    public IEnumerator TransitionIn(Transform target = null, float targetDelta = 1.0f)
    {
        // enable canvas (we need to force only at the beginning of the transition
        UIManager.Instance.EnableScreenTransitionCanvas();

        // enable gameobject 
        gameObject.SetActive(true);

        // set screen position to center of safe area
        var screenPosition = Screen.safeArea.center;
        if (target != null && target.gameObject.activeSelf)
        {
            screenPosition = ((Vector2)Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(target.position + wipeFocusOffset));
        }
        SetFocusPosition(screenPosition);
        SetProgress(0.0f);

        // Waits one frame after the initial progress-0 state before time starts to advance.
        yield return null;

        // set default delta value
        float delta = 0.0f;
        while (delta < targetDelta)
        {
            // enable canvas (we need to force only at the beginning of the transition
            UIManager.Instance.EnableScreenTransitionCanvas();

            // The focus follows the target every frame, while it stays active, so the circle
            // tracks movement.
            if (target != null && target.gameObject.activeSelf)
            {
                screenPosition = ((Vector2)Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(target.position + wipeFocusOffset));
                SetFocusPosition(screenPosition);
            }

            // Unscaled time keeps the wipe running while the game is paused or time is slowed.
            delta += Time.unscaledDeltaTime / wipeInTime;
            SetProgress(delta);

            // wait next frame
            yield return null;
        }

        // Snaps to the exact end value, since the loop usually overshoots targetDelta.
        SetProgress(targetDelta);
    }

    public IEnumerator TransitionOut(bool resetFocusPosition = true, float startDelta = 1.0f)
    {
        // enable canvas (we need to force only at the beginning of the transition
        UIManager.Instance.EnableScreenTransitionCanvas();

        // enable gameobject 
        gameObject.SetActive(true);

        // wait next frame
        yield return null;
        
        // reset focus position
        if (resetFocusPosition)
        {
            SetFocusPosition(Screen.safeArea.center);
        }

        // set default delta value
        float delta = startDelta;
        while (delta > 0.0f)
        {
            delta -= Time.unscaledDeltaTime / wipeOutTime;
            SetProgress(delta);

            // wait next frame
            yield return null;
        }

        SetProgress(0.0f);

        yield return null;

        // The object and canvas are turned off only after a frame at progress 0 has been drawn.
        gameObject.SetActive(false);

        // disable canvas (we need to force only at the end of the transition)
        UIManager.Instance.DisableScreenTransitionCanvas();
    }

    public IEnumerator TransitionOutInverse(Transform target = null)
    {
        // enable gameobject 
        gameObject.SetActive(true);

        // set screen position to center of safe area
        var screenPosition = Screen.safeArea.center;
        if (target != null && target.gameObject.activeSelf)
        {
            // Here the target is projected with the UI camera, not the game camera the other
            // transitions use.
            screenPosition = ((Vector2)Singleton<Camera3D>.Instance.uiCamera.WorldToScreenPoint(target.position + wipeFocusOffset));
        }
        SetFocusPosition(screenPosition);
        SetProgress(1.0f);

        // set default delta value
        float delta = 1.0f;
        while (delta > 0.0f)
        {
            delta -= Time.unscaledDeltaTime / wipeOutTime;
            SetProgress(delta);

            // wait next frame
            yield return null;
        }

        SetProgress(0.0f);

        yield return null;
    }

    #endregion
}
