/*
 * Shows a floating label over one player's character, built from a player-coloured alert or a
 * powerup-coloured banner with an icon, and keeps it over that player on screen while anything is
 * showing. Init links bar and player to each other and resets state. ShowAlert and ShowPowerup set
 * text, colours and icon, fire the animator's Show trigger and then schedule HideAlert. HideAlert
 * counts down in a coroutine that ignores paused time, then fires Hide and clears both current
 * fields. All timers are coroutines on this component, so every show or hide that stops them also
 * cancels any pending delayed show or hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class AlertBar : MonoBehaviour
{
    /// <summary>
    /// Inspector entry tying a powerup type to its banner colour and icon sprite; lookups take the
    /// first entry whose type matches.
    /// </summary>
    [System.Serializable]
    public class PowerupColor
    {
        public PowerupType powerupType;
        public Sprite sprite;
        public Color color = Color.white;
    }

    public enum AlertType
    {
        None,
        InTheLead,
        Joined,
        Disconnected,
        DoubleKill,
        TripleKill,
        MultiKill,
        PlayerID
    }
    
    /// <summary>
    /// Together with currentPowerup this is the visibility state: when both are None, Update stops
    /// moving the bar and HideAlert does nothing.
    /// </summary>
    public AlertType currentAlert = AlertType.None;
    public PowerupType currentPowerup = PowerupType.None;
    public Player player;
    public Image bg;
    public TextMeshProUGUI text;
    public Animator anim;
    public Image icon;
    public Image chevron;

    /// <summary>
    /// Reference rect for FollowPlayer's screen-to-local conversion; it is assigned in Start.
    /// </summary>
    private RectTransform parentRect;

    public List<PowerupColor> powerupColors;

    void Start()
    {
        parentRect = transform.parent.GetComponent<RectTransform>();
    }
    
    public void Init(Player player)
    {
        this.player = player;
        // Back-reference so the player's own code can reach its bar.
        player.alertBar = this;

        GetComponent<RectTransform>().localScale = Vector3.one;
        
        currentAlert = AlertType.None;
        currentPowerup = PowerupType.None;
        text.color = Color.black;

        SetBackgroundToPlayerColor();
        icon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Linear search of powerupColors; a type with no entry logs a message and falls back to white.
    /// </summary>
    public Color GetPowerupColor(PowerupType powerupType)
    {
        for (int i = 0; i < powerupColors.Count; i++)
        {
            if (powerupColors[i].powerupType == powerupType)
            {
                return powerupColors[i].color;
            }
        }

        Debug.Log("Powerup color not found");
        return Color.white;
    }

    /// <summary>
    /// Same search as GetPowerupColor, but a missing entry yields null, and ShowPowerup then leaves
    /// the icon untouched.
    /// </summary>
    Sprite GetPowerupSprite(PowerupType powerupType)
    {
        for (int i = 0; i < powerupColors.Count; i++)
        {
            if (powerupColors[i].powerupType == powerupType)
            {
                return powerupColors[i].sprite;
            }
        }

        Debug.Log("Powerup sprite not found");
        return null;
    }

    void Update()
    {
        if (currentAlert == AlertType.None && currentPowerup == PowerupType.None) return;

        FollowPlayer();
    }

    void FollowPlayer()
    {
        if (player != null)
        {
            // Projects the player's world position to screen pixels, then maps those pixels into
            // the parent rect's local space; the camera is passed again because the conversion
            // needs it for canvases that are not overlay mode.
            Vector2 screenPosition = Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(player.transform.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, screenPosition, Singleton<Camera3D>.Instance.gameCamera, out Vector2 localPosition);

            transform.localPosition = localPosition;
        }
    }

    void SetBackgroundToPlayerColor()
    {
        if (player == null) return;

        // Converts to HSB, forces full brightness and caps saturation at 0.75, giving a lighter
        // tint behind the black text: a colour with s=1, b=0.6 becomes s=0.75, b=1.
        HSBColor hsb = HSBColor.FromColor(player.character.Color);
        hsb.b = 1;
        hsb.s = Mathf.Min(hsb.s, 0.75f);
        bg.color = HSBColor.ToColor(hsb);
    }

    void SetBackgroundToPowerupColor(PowerupType powerupType)
    {
        bg.color = GetPowerupColor(powerupType);
    }

    public void ShowAlert(AlertType alertType, float duration = 1.5f, float delay = 0.1f)
    {
        // Alerts are refused while a powerup banner is up, so a powerup is never replaced by an
        // alert, while ShowPowerup does replace an alert.
        if (player.actorState != Actor.ActorState.Alive || currentPowerup != PowerupType.None) return;

        if(Singleton<SettingsManager>.Instance.trailerMode) return;
        
        // The hint is hidden at once, even when the alert itself is delayed.
        player.playerInput.HideCurrentHint();
        
        // The delayed path re-enters with delay 0 after waiting, so the alive, powerup and trailer
        // checks run again at display time.
        if (delay > 0)
        {
            StartCoroutine(ShowAlertAfterDelay(alertType, duration, delay));
            return;
        }
        
        icon.gameObject.SetActive(false);
        SetBackgroundToPlayerColor();

        // Cancels a running hide countdown or an earlier delayed alert, so the new alert's
        // duration starts fresh.
        StopAllCoroutines();
        FollowPlayer();

        text.color = Color.black;

        switch (alertType)
        {
            case AlertType.InTheLead:
                text.text = LocalizationManager.GetTranslation("alert_inthelead");
                break;

            case AlertType.Joined:
                // playerID is zero-based, so ID 0 is shown as the prefix followed by 1.
                text.text = LocalizationManager.GetTranslation("ui_player_prefix") + (player.playerID + 1);
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show_alert");
                break;

            case AlertType.Disconnected:
                text.text = LocalizationManager.GetTranslation("ui_player_prefix") + (player.playerID + 1) + LocalizationManager.GetTranslation("alert_disconnected");
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show_alert");
                break;

            case AlertType.DoubleKill:
                text.text = LocalizationManager.GetTranslation("alert_doublekill");
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show_alert");
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/doublekill");
                break;

            case AlertType.TripleKill:
                text.text = LocalizationManager.GetTranslation("alert_triplekill");
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show_alert");
                // Triple kill and killing spree reuse the double-kill sound.
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/doublekill");
                break;

            case AlertType.MultiKill:
                text.text = LocalizationManager.GetTranslation("alert_killingspree");
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show_alert");
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/doublekill");
                break;

            case AlertType.PlayerID:
                // A PlayerAI component marks a bot, which gets the bot label instead of a number.
                if (player.GetComponent<PlayerAI>())
                {
                    text.text = LocalizationManager.GetTranslation("ui_bot");
                }
                else
                {
                    text.text = LocalizationManager.GetTranslation("ui_player_prefix") + (player.playerID + 1);
                }
                break;
        }

        currentAlert = alertType;

        // A Hide trigger that was set but not yet consumed would otherwise fire right after Show
        // and close the new alert.
        anim.ResetTrigger("Hide");
        anim.SetTrigger("Show");

        // A duration of zero or less keeps the alert up until HideAlert is called.
        if (duration > 0f)
        {
            HideAlert(duration);
        }
    }

    IEnumerator ShowAlertAfterDelay(AlertType alertType, float duration, float delay)
    {
        // Waits in real time, then also holds for as long as the game stays paused.
        yield return new WaitForSecondsRealtime(delay);
        while (Singleton<GameManager>.Instance.gameState == GameManager.GameState.Paused)
        {
            yield return null;
        }
        ShowAlert(alertType, duration, 0);
    }

    public void ShowPowerup(PowerupType powerupType, float duration = 2f)
    {
        if (player.actorState != Actor.ActorState.Alive) return;
        
        if(Singleton<SettingsManager>.Instance.trailerMode) return;

        // Powerup banners use white text on the powerup colour, while alerts use black text on the
        // player colour.
        text.color = Color.white;
        SetBackgroundToPowerupColor(powerupType);

        // Set the icon sprite and make it active
        Sprite sprite = GetPowerupSprite(powerupType);
        // Init and ShowAlert hide the icon again, so it shows only during powerups.
        if(sprite != null)
        {
            icon.gameObject.SetActive(true);
            icon.sprite = sprite;
        }

        StopAllCoroutines();
        FollowPlayer();

        text.text = Powerup.GetPowerupNameString(powerupType);

        // currentAlert is not cleared here, so both fields can be set until the hide countdown
        // clears them together.
        currentPowerup = powerupType;

        anim.ResetTrigger("Hide");
        anim.SetTrigger("Show");

        if (duration > 0f)
        {
            HideAlert(duration);
        }
    }

    public void HideAlert(float delay = 0f)
    {
        if (currentAlert == AlertType.None && currentPowerup == PowerupType.None)
        {
            return;
        }

        // Restarts the countdown, so repeated calls extend the display instead of stacking hides.
        StopAllCoroutines();
        StartCoroutine(HideAlertAfterDelay(delay));
    }

    /// <summary>
    /// Adds unscaled time only while not paused, so neither timeScale nor pausing shortens the
    /// display; with delay 0 the loop never yields and Hide fires inside the StartCoroutine call
    /// itself.
    /// </summary>
    IEnumerator HideAlertAfterDelay(float delay)
    {
        float t = 0f;

        while (t < delay)
        {
            if (Singleton<GameManager>.Instance.gameState != GameManager.GameState.Paused)
            {
                t += Time.unscaledDeltaTime;
            }
            yield return null;
        }

        anim.ResetTrigger("Show");
        anim.SetTrigger("Hide");

        currentAlert = AlertType.None;
        currentPowerup = PowerupType.None;

        yield return new WaitForSecondsRealtime(0.2f);
    }
}
