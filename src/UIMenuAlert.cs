/*
 * Timed alert overlay that reports a controller connecting or disconnecting through header text,
 * background color and glyph, then fades out and closes itself. Init fades it in with a zoom and a
 * field-of-view change and turns off UI navigation. Each connect or disconnect call restarts the
 * countdown. Update turns navigation back on and closes the menu after alertDuration seconds.
 */
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;


public class UIMenuAlert : UIMenuBase
{
    CanvasGroup canvasGroup;
    public Image background;

    public TextMeshProUGUI header;
    public GameObject connectedGlyph;
    public GameObject disconnectedGylph;
    public LocalizedString connectedString;
    public LocalizedString disconnectedString;

    static float alertDuration = 2f;
    static float fadeDuration = 0.4f;
    float alertTimestamp;
    bool isFadingOut;

    public Color disconnectedColor;
    public Color connectedColor;

    void Awake() {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Overrides the base Init without calling it, so no selection is restored. It relies on Awake
    /// having already cached the CanvasGroup.
    /// </summary>
    public override void Init() {
        canvasGroup.DOComplete();
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, 0.15f);
        Singleton<UIManager>.Instance.ZoomFrom(1.111f, 0.15f);
        Singleton<Camera3D>.Instance.LerpFOVTo(17.5f, 0.15f);

        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;

        alertTimestamp = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
        isFadingOut = false;

        UpdateMasterButtonPrompts();
    }

    public void ControllerConnected() {
        alertTimestamp = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
        header.text = connectedString;
        background.color = connectedColor;

        connectedGlyph.SetActive(true);
        disconnectedGylph.SetActive(false);

        ShowMasterButtonPrompts();
    }
    public void ControllerDisconnected() {
        alertTimestamp = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
        header.text = disconnectedString;
        background.color = disconnectedColor;

        connectedGlyph.SetActive(false);
        disconnectedGylph.SetActive(true);

        // With no joysticks left, button prompts are hidden, except on Xbox, where Update also
        // holds the alert open until a joystick is counted again.
        if(ReInput.controllers.joystickCount == 0 && Singleton<SettingsManager>.Instance.currentPlatform != SettingsManager.Platform.Xbox) {
            HideMasterButtonPrompts();
        }
        else {
            ShowMasterButtonPrompts();
        }
    }

    private void Update() {
        if(ReInput.controllers.joystickCount == 0 && Singleton<SettingsManager>.Instance.currentPlatform == SettingsManager.Platform.Xbox) {
            return;
        }

        // Shifting the timestamp back by fadeDuration makes this check pass fadeDuration before
        // the close check below. For example, the fade starts 1.6 seconds after the timestamp and
        // ends as the menu closes at 2 seconds. isFadingOut keeps the fade from restarting on
        // every frame.
        if(!isFadingOut && Singleton<TimeKeeper>.Instance.TimeSinceUnscaled(alertTimestamp - fadeDuration) >= alertDuration) {
            isFadingOut = true;
            canvasGroup.DOFade(0f, fadeDuration);
        }

        if(Singleton<TimeKeeper>.Instance.TimeSinceUnscaled(alertTimestamp) >= alertDuration) {
            Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
            UIResponse_Close();
        }
    }

    void ShowMasterButtonPrompts() {
        for(int i = 0; i < masterButtonPrompts.Length; i++) {
            masterButtonPrompts[i].gameObject.SetActive(true);
        }
    }
    void HideMasterButtonPrompts() {
        for(int i = 0; i < masterButtonPrompts.Length; i++) {
            masterButtonPrompts[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This empty override skips the base Cleanup, so closing the alert neither clears the current
    /// selection nor forgets lastSelection.
    /// </summary>
    public override void Cleanup() {
    }
}
