/*
 * Shows a row of power-up icons that follows a player on screen. Start caches the rect transforms
 * and the Canvas. Init records the player, optionally adds Shield to the player's active
 * power-ups, activates only the icons whose type is in that set, plays their Show animations one
 * after another and marks the bar displayed. While displayed, Update moves the bar to the player's
 * projected position every frame. HideBar triggers Hide on the active icons after an optional
 * delay and turns the canvas off one second later.
 */
using System.Collections;
using UnityEngine;

public class PowerupBar : MonoBehaviour
{
    //##################################################################
    //						     Fields
    //##################################################################

    // member variables
    public Player player;

    /// <summary>
    /// Each icon is matched against the flag set by its powerupType; array order decides the order
    /// in which icons appear.
    /// </summary>
    public PowerupIcon[] powerupIcons;

    /// <summary>
    /// Number of icons the last SetupIcons activated; GetNumIcons computes the same count for any
    /// flag set without touching the icons.
    /// </summary>
    public int iconsShowing = 0;

    //##################################################################
    //						     Accessors
    //##################################################################

    private bool _isDisplayed = false;

    public bool IsDisplayed
    {
        get
        {
            return _isDisplayed;
        }
        set
        {
            // canvas stays null until Start runs, so setting the property earlier only records the
            // flag.
            if (canvas != null)
                canvas.enabled = value;

            _isDisplayed = value;
        }
    }

    private RectTransform rectTransform;

    private RectTransform parentRect;

    private Canvas canvas;

    //##################################################################
    //					    Monobehavior Methods
    //##################################################################

    // Use this for initialization
    private void Start ()
    {
        rectTransform = GetComponent<RectTransform>();
        parentRect = transform.parent.GetComponent<RectTransform>();
        canvas = GetComponent<Canvas>();
	}

    //##################################################################
    //						   PowerupBar
    //##################################################################

    public void Init(Player player, bool addShield = false)
    {
        this.player = player;

        PowerupType typesToShow = player.activePowerup;

        if (addShield)
        {
            // The types are combined with |, so Shield is added to whatever the player already has
            // rather than replacing it.
            typesToShow |= PowerupType.Shield;
        }

        SetupIcons(typesToShow);

        // Scale is reset on each Init so the bar always starts at its normal size.
        rectTransform.localScale = Vector3.one;

        IsDisplayed = true;
    }

    // Update is called once per frame
    private void Update()
    {
        if (!IsDisplayed)
            return;

        if (player != null)
        {
            Vector2 screenPosition = Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(this.player.transform.position);

            Vector2 localPosition;
            // Converts the player's screen point into the parent's local space through the game
            // camera, which places the bar's pivot over the player.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect,
            screenPosition, Singleton<Camera3D>.Instance.gameCamera, out localPosition);

            //now you can set the position of the ui element
            transform.localPosition = localPosition;
        }
    }

    public int GetNumIcons(PowerupType activePowerups)
    {
        int total = 0;
        for (int i = 0; i < powerupIcons.Length; i++)
        {
            if (activePowerups.HasPowerup(powerupIcons[i].powerupType))
                ++total;
        }

        return total;
    }

    private void SetupIcons(PowerupType activePowerups)
    {
        if (activePowerups.HasPowerup(PowerupType.Shield))
            Debug.Log("Show shield icon", gameObject);

        iconsShowing = 0;
        for (int i = 0; i < powerupIcons.Length; i++)
        {
            if (activePowerups.HasPowerup(powerupIcons[i].powerupType))
            {
                powerupIcons[i].gameObject.SetActive(true);

                ++iconsShowing;
            }
            else
            {
                powerupIcons[i].gameObject.SetActive(false);
            }
        }

        // The icons are already active at this point, so the coroutine only needs to play their
        // animations.
        StartCoroutine(ShowIcons());
    }

    private IEnumerator ShowIcons()
    {
        for (int i = 0; i < powerupIcons.Length; i++)
        {
            if (powerupIcons[i].gameObject.activeSelf)
            {
                powerupIcons[i].Show();

                // Waits 0.15 s of real time between icons, independent of Time.timeScale; with
                // three active icons, the last Show fires 0.30 s after the first.
                yield return new WaitForSecondsRealtime(0.15f);
            }
        }
    }

    public void HideBar(float delay = 0.0f)
	{
        // Coroutines cannot start on an inactive GameObject, so hiding an inactive bar does
        // nothing.
        if (gameObject.activeSelf)
            StartCoroutine(HideIcons(delay));
	}

	private IEnumerator HideIcons(float delay)
	{
        if (delay > 0f)
            yield return new WaitForSecondsRealtime(delay);

        for (int i = 0; i < powerupIcons.Length; i++)
		{
			if (powerupIcons[i].gameObject.activeSelf)
			{
                powerupIcons[i].Hide();
			}
		}

        // The one-second wait lets the Hide animations play before the canvas is disabled;
        // IsDisplayed = false also stops Update from following the player.
        yield return new WaitForSecondsRealtime(1.0f);

        IsDisplayed = false;
    }
}
