/*
 * Displays a power-up name as a floating label, with a background sized to the text and an icon
 * beside it. Init must be called before the other methods: it records a shown pose and a hidden
 * pose half a unit lower at 75% scale, finds the BG, Icon and BG/Text children, and makes the
 * label transparent. Show and Hide run coroutines that ease alpha, position and scale between the
 * two poses. Both share showTimer, so an interrupted transition resumes from where it stopped.
 * Release detaches the label and makes it a camera target; Update then drifts and fades it for two
 * seconds, removes the camera target and destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PowerupText : MonoBehaviour
{
    public PowerupType powerupType;
    private Text textComponent;
    private string content;

    private float effectTimer = 0f;
    private float effectDuration = 2.0f;
    private Vector3 drift = new Vector3(0, 2f, 0);

    private RectTransform bgComponent;
    private Image bgComponentImage;
    public RectTransform iconComponent;
    public Image icon;

    private CanvasGroup canvasGroup;

    private bool isReleased = false;

    public bool isShowing = false;
    private IEnumerator showHideRoutine;
    private float showDuration = 0.5f;
    private float showTimer = 0f;

    private Vector3 hidePos;
    private Vector3 hideScale;
    private Vector3 showPos;
    private Vector3 showScale;

    // Use this for initialization
    public void Init()
    {
        // The poses are taken from the transform at the moment Init runs, so Init must be called
        // once the label is in place.
        drift = transform.up * 2f;
        isReleased = false;
        isShowing = false;
        showTimer = 0f;

        showPos = transform.position;
        showScale = transform.localScale;
        hidePos = transform.position - transform.up * 0.5f;
        hideScale = showScale * 0.75f;

        // On a first Init, textComponent is still null, so SetLabel only fills content; the text
        // is written further down.
        SetLabel(powerupType);
        effectTimer = 0f;

        bgComponent = transform.Find("BG").GetComponent<RectTransform>();
        bgComponentImage = bgComponent.GetComponent<Image>();

        iconComponent = transform.Find("Icon").GetComponent<RectTransform>();
        icon = iconComponent.GetComponent<Image>();

        canvasGroup = this.GetComponent<CanvasGroup>();

        textComponent = transform.Find("BG/Text").GetComponent<Text>();

        canvasGroup.alpha = 0;

        // Padding here is 20, while Release uses 40 when the label was never shown.
        textComponent.text = content;
        // set the horizontal size of bg component to be text width + padding
        bgComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textComponent.preferredWidth + 20);
    }

    // Update is called once per frame
    private void Update()
    {
        if (isReleased)
        {
            if (effectTimer < effectDuration)
            {
                // Each frame lerps from the current position toward drift taken in the label's
                // local space, so the goal moves with the label. effectTimer / effectDuration runs
                // from 0 to 1 over the two seconds.
                transform.position = Vector3.Lerp(transform.position,
                    transform.TransformPoint(drift), Easing.EaseOut(effectTimer / effectDuration));

                // Fades from fully opaque at release to transparent at the end of the effect.
                canvasGroup.alpha = Mathf.Lerp(1, 0, Easing.EaseIn(effectTimer / effectDuration));
                effectTimer += Time.deltaTime;
            }
            else
            {
                // Once the effect ends the object is destroyed, so a label can be released only
                // once.
                Singleton<Camera3D>.Instance.RemoveCameraTarget(transform, 1.5f);

                Destroy(this.gameObject);
            }
        }
    }

    public void Release(Color releaseColor)
    {
        SetLabel(powerupType);
        textComponent.color = releaseColor;

        // When the label was never shown, the background is widened with 40 units of padding and
        // the icon is moved just left of it. For example, a background 200 wide puts the icon at x
        // = -(100 + 20) = -120.
        if (!isShowing)
        {
            textComponent = transform.Find("BG/Text").GetComponent<Text>();

            textComponent.text = content;
            // set the horizontal size of bg component to be text width + padding
            bgComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textComponent.preferredWidth + 40);

            iconComponent.anchoredPosition = new Vector2(-(bgComponent.rect.width * 0.5f + 20), iconComponent.anchoredPosition.y);
        }

        isReleased = true;

        Vector3 pos = transform.position;
        // SetParent with worldPositionStays true keeps the world pose, and the saved position is
        // written back so the label does not jump.
        transform.SetParent(null, true);
        transform.position = pos;
        // Sets a fixed tilt of -20 degrees about x, replacing any rotation inherited from the old
        // parent.
        transform.rotation = Quaternion.Euler(-20, 0, 0);

        Singleton<Camera3D>.Instance.AddCameraTarget(transform, 0.95f, 0.15f);
    }

    public void SetAlpha(float factor)
    {
        canvasGroup.alpha = Mathf.Lerp(0, 1, Easing.QuartIn(factor));
    }

    public void Show()
    {
        textComponent.text = content;

        bgComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textComponent.preferredWidth + 20);

        // Stopping the running routine first keeps Show and Hide from both writing alpha and
        // position in the same frame.
        if (showHideRoutine != null)
            StopCoroutine(showHideRoutine);

        showHideRoutine = ShowText();
        StartCoroutine(showHideRoutine);
    }

    public void Hide()
    {
        if (showHideRoutine != null)
            StopCoroutine(showHideRoutine);

        showHideRoutine = HideText();
        StartCoroutine(showHideRoutine);
    }

    private IEnumerator ShowText()
    {
        isShowing = true;

        while (showTimer < showDuration)
        {
            // The timer continues from its current value, so a Show after a Hide interrupted with
            // 0.2 s remaining takes only 0.3 s.
            showTimer += Time.deltaTime;

            canvasGroup.alpha = Mathf.Lerp(0, 1, Easing.EaseIn(showTimer / showDuration));
            transform.position = Vector3.Lerp(hidePos, showPos, Easing.EaseOut(showTimer / showDuration));
            transform.localScale = Vector3.Lerp(hideScale, showScale, Easing.EaseOut(showTimer / showDuration));

            yield return null;
        }

        // Clamped because the last step can overshoot the duration.
        showTimer = showDuration;
    }

    private IEnumerator HideText()
    {
        isShowing = false;

        while (showTimer > 0)
        {
            showTimer -= Time.deltaTime;

            // The alpha ratio divides by half the duration, so it is 1 at showTimer 0.25 and 2 at
            // 0.5; Mathf.Lerp clamps its factor to 0..1. Position still eases over the full
            // duration, and scale is not changed on hide.
            canvasGroup.alpha = Mathf.Lerp(0, 1, Easing.EaseIn(showTimer / (showDuration * 0.5f)));
            transform.position = Vector3.Lerp(hidePos, showPos, Easing.EaseOut(showTimer / showDuration));

            yield return null;
        }

        showTimer = 0;
    }

    public void ScaleToCameraZoom()
    {
        Vector3 scale = this.GetComponent<RectTransform>().localScale;
        // Multiplies the current scale, so repeated calls compound. The factor is 0.66 at zoom 0
        // and 1.91 when zoom equals the maximum.
        this.GetComponent<RectTransform>().localScale = scale * (0.66f + 1.25f *
        (Singleton<Camera3D>.Instance.currentZoom / Singleton<Camera3D>.Instance.maximumZoom));
    }

    public void SetLabel(PowerupType powerup)
    {
        // The default is the enum name in upper case; the switch replaces it for each listed type.
        content = powerup.ToString().ToUpper();

        switch (powerup)
        {
            case PowerupType.None:
                content = "RANDOM";
                break;
            case PowerupType.DashThroughWalls:
                content = "DASH THROUGH WALLS";
                break;
            case PowerupType.MoveFaster:
                content = "CAFFEINATED";
                break;
            case PowerupType.ReverseInputs:
                content = "BAMBOOZLED";
                break;
            case PowerupType.ExplosiveDisc:
                content = "EXPLOSIVE BOOMERANG";
                break;
            case PowerupType.SlimeDisc:
                content = "ICE BOOMERANG";
                break;
            case PowerupType.MultiDisc:
                content = "MULTI BOOMERANG";
                break;
            case PowerupType.Shield:
                content = "SHIELD";
                break;
            case PowerupType.TeleportDisc:
                content = "TELEPORT BOOMERANG";
                break;
            case PowerupType.ExtraDisc:
                content = "EXTRA BOOMERANG";
                break;
            case PowerupType.FireDisc:
                content = "FIRE BOOMERANG";
                break;
            case PowerupType.Disguise:
                content = "DISGUISE";
                break;
            case PowerupType.TimeImmune:
                content = "TIME WARP";
                break;
            case PowerupType.ControlledDisc:
                content = "TELEKINESIS";
                break;
            case PowerupType.ShrinkingBounds:
                content = "BATTLE ROYALE";
                break;
        }

        // Only after Init has cached the text component; the background is then resized with 20
        // units of padding.
        if (textComponent != null)
        {
            textComponent.text = content;
            bgComponent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textComponent.preferredWidth + 20);
        }
    }
}
