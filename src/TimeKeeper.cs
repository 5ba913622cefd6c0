using UnityEngine;

/// <summary>
/// Rebuilds Time.timeScale every gameplay frame. Base scale, slow motion and freeze frame are
/// applied in that order, and each can overwrite the one before.
/// </summary>
public class TimeKeeper : Singleton<TimeKeeper>
{
    float lastTimeScale = 1f;
    public float targetScale = 1f;
    [SerializeField]
    float slowScale = 0.2f;
    [SerializeField]
    private float freezeTimer = 0;

    public bool freezeFrame;

    [SerializeField]
    private float slowMoTimer;
    [SerializeField]
    private float slowMoInDur;
    [SerializeField]
    private float slowMoHoldDur;
    [SerializeField]
    private float slowMoOutDur;
    [SerializeField]
    public bool slowMo = false;
    private bool slowMoIsLockedIn = false;

    public bool dramaEnabled;
    private float dramaCooldown;
    private float dramaCooldownDur = 2f;

    private bool timeFrozen;

    float timeCounter;     //Manual timer so we aren't tied to time's time scale, just in case we need to modify it.
    float unscaledTimeCounter; //Also a timer, but not effected by time scale

    public string slowMoState;
    private void Update()
    {
        //Timer update
        timeCounter += Time.deltaTime;
        unscaledTimeCounter += Time.unscaledDeltaTime;
        // Menus, pause and loading keep audio at normal speed and leave Time.timeScale untouched.
        switch (GameManager.Instance.gameState)
        {
            case GameManager.GameState.Playing:
            case GameManager.GameState.TransitionIn:
            case GameManager.GameState.TransitionOut:
                UpdateTime();
                break;
            case GameManager.GameState.Menu:
            case GameManager.GameState.Paused:
            case GameManager.GameState.Loading:
                AudioManager.Instance.SetTimeScale(1f);
                break;
            default:
                break;
        }
        
    }

    /// <summary>
    /// Updates Time as well as all of the slowmo and freezeframe effects
    /// </summary>
    void UpdateTime()
    {

        // Starting from targetScale each frame keeps the scale from building up across frames.
        Time.timeScale = targetScale;
        // Slow motion runs while the timer is below in + hold + out. StopSlowMo sets the timer to
        // float.MaxValue so this check stays false.
        if (slowMoTimer < slowMoInDur + slowMoHoldDur + slowMoOutDur)
        {
            slowMo = true;
            // Uses unscaled time, otherwise the slowed scale would stretch its own duration.
            slowMoTimer += Time.unscaledDeltaTime;

            float vignette = 0f;
            if (slowMoTimer < slowMoInDur)
            {
                vignette = Mathf.Clamp01(slowMoTimer / slowMoInDur);
                vignette = Easing.EaseOut(vignette);
                slowMoState = "Lerp In";
            }
            else if (slowMoTimer < slowMoInDur + slowMoHoldDur || slowMoIsLockedIn)
            {
                vignette = 1f;
                slowMoState = "Hold";
            }
            else if (!slowMoIsLockedIn)
            {
                // For example, with in 0.1, hold 1, out 1 and timer 1.6, this gives 0.5, which
                // EaseIn turns into about 0.29.
                vignette = 1f - Mathf.Clamp01((slowMoTimer - slowMoHoldDur - slowMoInDur) / slowMoOutDur);
                vignette = Easing.EaseIn(vignette);
                slowMoState = "Lerp Out";
            }


            // A vignette of 1 gives full slowScale and 0 gives targetScale.
            Time.timeScale = Mathf.Lerp(targetScale, slowScale, vignette);
            CameraFX.Instance.UpdateVignette(Mathf.Clamp01(vignette));
        }
        else if (slowMo && !slowMoIsLockedIn)
        {
            StopSlowMo();
        }

        // Audio follows the scale before a freeze frame forces it to 0.
        AudioManager.Instance.SetTimeScale(Time.timeScale);


        //Freeze Frame Post Processing
        if (freezeTimer > 0)
        {
            freezeFrame = true;
            freezeTimer -= Time.unscaledDeltaTime;
            // Applied last so a freeze wins over slow motion. The timer uses unscaled time because
            // scaled time is stopped.
            Time.timeScale = 0;
        }
        else
        {
            if (freezeFrame)
            {
                freezeFrame = false;
                // This restored scale lasts only for the rest of this frame; the next frame starts
                // from targetScale again.
                Time.timeScale = lastTimeScale;
            }
        }
    }

    /// <summary>
    /// Cancels Slow mo and resets related variables
    /// </summary>
    void StopSlowMo()
    {
        slowMoIsLockedIn = false;
        slowMo = false;
        slowMoTimer = float.MaxValue;
        slowMoInDur = 0;
        slowMoHoldDur = 0;
        slowMoOutDur = 0;
        Time.timeScale = targetScale;
    }

    /// <summary>
    /// Slows time down to 0.2, then lerps back to 1
    /// </summary>
    /// <param name="holdDuration">How long the hold time lasts (this should not be 0, as
    /// it should instantly end slowmo if 0 is supplied</param>
    public void SlowMoEffect(float holdDuration, float inDuration = 0.1f, float slowScale = 0.2f, bool forceSlowMo = false)
    {
        // Only forced calls, such as EndGoldenDiscRound and EndMatch, skip the settings check.
        if (!forceSlowMo && !SettingsManager.Instance.GameOptions.enableSlowMo)
            return;

        if (slowMoIsLockedIn)
            return;


        //If the new scale is smaller, then override the current scale
        if(slowScale < Time.timeScale || Time.timeScale == 0)
        {
            this.slowScale = slowScale;
        }

        //If sloMo is not playing, then there is none in progress, so reset the inDur duration
        if (!slowMo)
        {
            slowMoInDur = inDuration;
            slowMoTimer = 0;
        }

        //Set the the outDur duration each time indpendently
        slowMoOutDur = holdDuration;

        //If the remaining hold time is too small (below 15%) then reset the duration extension
        if(slowMo)
        {
            // When less than 15% of the hold remains, the timer jumps back to the start of the
            // hold and the hold restarts at 40%, then gains 20% more. For example, holdDuration 1
            // gives a fresh 0.6 s hold.
            if (slowMoTimer > slowMoInDur + slowMoHoldDur - (slowMoHoldDur * 0.15f))
            {
                slowMoTimer = slowMoInDur;
                slowMoHoldDur = holdDuration * 0.4f;
            }


            //Extend the duration if this is not the first slowmo call
            slowMoHoldDur += holdDuration * 0.2f;
        }
        else
        {
            //If there is no slowmo, then obviously the timer is not playing, so this holdDuration is directly added onto
            slowMoHoldDur += holdDuration;
        }
    }

    /// <summary>
    /// Skips the settings check and the ramp in. For example, hold 1, in 0.1 and out 1 start the
    /// timer at 2.1 of a 3.2 total, giving 0.1 s of hold and then 1 s out.
    /// </summary>
    public void SlowMoTimeWarp(float holdDuration, float inDuration = 0.1f, float outDuration = 1f, float slowScale = 0.2f)
    {
        if (slowMoIsLockedIn)
            return;

        this.slowScale = slowScale;

        slowMoInDur = inDuration;
        slowMoOutDur = outDuration;
        holdDuration += slowMoInDur + slowMoOutDur;

        slowMoTimer = holdDuration;
        slowMoHoldDur = holdDuration;
    }
    /// <summary>
    /// Locks time into slow motion, meant to be used when ending a golden disc round. Call ResetTimeScale to restore time back to 1
    /// </summary>
    public void EndGoldenDiscRound()
    {
        SlowMoEffect(10f, 0.5f, 0.2f, true);
        // The lock is set after the call, because SlowMoEffect returns early while locked.
        slowMoIsLockedIn = true;
    }

    public void EndMatch()
    {
        SlowMoEffect(10f, 0.5f, 0.015f, true);
        slowMoIsLockedIn = true;
    }


    /// <summary>
    /// Sets timeScale to a global stop
    /// </summary>
    public void PauseTime()
    {
        // Keeps the saved scale when time is already paused, so pausing twice does not save 0.
        if(Time.timeScale != 0)
        {
            lastTimeScale = Time.timeScale;
        }
        Time.timeScale = 0;
    }

    /// <summary>
    /// Lets time flow once again :)
    /// </summary>
    public void UnPauseTime()
    {
        Time.timeScale = lastTimeScale;
    }


    /// <summary>
    /// Stops time for a small duration based off the parameters passed in
    /// Meant for hits and critical impacts
    /// </summary>
    /// <param name="duration"></param>
    public void FreezeFrame(float duration)
    {

        if (!SettingsManager.Instance.GameOptions.freezeFramesEnabled)
            return;

        // Replaces rather than extends any freeze in progress.
        lastTimeScale = Time.timeScale;
        freezeTimer = duration;
    }

    /// <summary>
    /// Sets the timeScale to the specified parameter
    /// </summary>
    /// <param name="scale"></param>
    public void SetTimeScale(float scale)
    {
        StopSlowMo();
        Time.timeScale = scale;
        CameraFX.Instance.UpdateVignette(scale);
    }

    /// <summary>
    /// Returns timeScale to global 1. Used for global resets before transition to gameplay for example
    /// </summary>
    public void ResetTimeScale()
    {
        StopSlowMo();
        targetScale = 1f;
        slowScale = 0.2f;
        Time.timeScale = 1f;
        // A vignette of 0 matches the no-slow-motion end of the curve.
        CameraFX.Instance.UpdateVignette(0.0f);
    }

    //Timer methods
    public float TimeSince(float time)
    {
        // Pass a value taken from CurrentTime. Both counters start at 0 when this component starts
        // updating.
        return (this.timeCounter - time);
    }

    public float CurrentTime
    {
        get { return timeCounter; }
    }

    public float TimeSinceUnscaled(float time)
    {
        return (this.unscaledTimeCounter - time);
    }

    public float CurrentTimeUnscaled
    {
        get { return unscaledTimeCounter; }
    }
}
