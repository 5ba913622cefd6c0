/*
 * Runs the splash screen: it scales in the logo, triggers the camera and logo animators, plays a
 * riser sound and fades in a button prompt, then on any controller button moves to the main menu
 * after a short delay. Init, also run by Resume, restarts the intro coroutine and reopens input.
 * Update passes any press to UIResponse_Begin, which allowInput gates so one press leads to one
 * transition. Setup starts loading unlocked items; its callback unlocks DLC items and saves the
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TMPro;
using Rewired;

public class UIMenuSplash : UIMenuBase
{
    public RectTransform logo;
    public RectTransform buttonPrompt;
    CanvasGroup buttonPromptCanvasGroup;
    public Animator splashCameraAnimator;
    public Animator logoAnimator;
    IEnumerator introRoutine;

    [SerializeField]
    private bool allowInput = true;

    private static float submitDelay = 0.2f;

    private FMOD.Studio.EventInstance logoRiserInstance;

    Tweener onSubmitTween;

    void Awake()
    {
        // Built once, kept alive and paused so it can be replayed with Goto; From() makes the
        // prompt grow from 0.66 to its current scale over 0.2s.
        onSubmitTween = buttonPrompt.DOScale(0.66f, 0.2f).From().SetEase(Ease.OutBack).SetAutoKill(false).Pause();
        buttonPromptCanvasGroup = buttonPrompt.GetComponent<CanvasGroup>();
    }

    // Update is called once per frame
    void Update()
    {
        if (ReInput.controllers.GetAnyButtonDown())
        {
            // The first player to press a button takes over the event system before the transition
            // starts.
            UIManager.Instance.eventSystemPlayerSwapper.SwapFirstPlayerPressingAnyButtonToEventSystem();

            UIResponse_Begin();
        }
    }

    public override void Setup()
    {
        SettingsManager.Instance.LoadUnlockedItems(OnUnlockedItemsLoaded);

        SettingsManager.Instance.ApplyLocalizationOption();

        AudioManager.Instance.PlayMenuMusic(false);

        base.Setup();
    }

    public override void Resume()
    {
        base.Resume();

        // Re-running Init makes returning to this menu replay the full intro.
        Init();
    }

    public override void Init()
    {
        base.Init();
      
        UIManager.Instance.AssignAllPlayersToEventSystem();

        logo.localScale = Vector3.one;
        logo.DOScale(Vector3.one * 0.5f, 0.2f).From().SetEase(Ease.OutBack);
        ZoomInWrapper();

        if (splashCameraAnimator != null)
        {
            splashCameraAnimator.ResetTrigger("Go");
            splashCameraAnimator.SetTrigger("Go");
        }

        // Stopping the earlier intro keeps two from running at once when Init repeats.
        if (introRoutine != null) { StopCoroutine(introRoutine); }
        introRoutine = PlayIntro();
        StartCoroutine(introRoutine);

        // Rewinds the press tween without playing it, ready for the next press.
        onSubmitTween.Goto(0, false);

        buttonPrompt.localScale = Vector3.one;
        allowInput = true;
    }

    public void UIResponse_Begin()
    {
        if (!allowInput)
        {
            return;
        }
      
        // Finishes any running prompt tween so the press animation starts from final values.
        buttonPrompt.DOComplete();

        onSubmitTween.Goto(0, true);

        if (logoRiserInstance.isValid()) { logoRiserInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT); }
        AudioManager.Instance.PlayOneShot("event:/ui/begin");
        // Blocks further presses until DelayedClickEvent finishes, so repeated presses cannot push
        // the main menu twice.
        allowInput = false;
        StartCoroutine(DelayedClickEvent());
    }

    void LoadData()
    {
        Debug.Log("LoadData");

        SettingsManager.Instance.LoadOptions(OnOptionsLoaded);
    }

    void OnOptionsLoaded(GameOptions gameOptions)
    {
        SettingsManager.Instance.LoadModifiedMatchSettings(OnMatchSettingsLoaded);
    }

    void OnMatchSettingsLoaded(MatchSettings matchSettings)
    {
        SettingsManager.Instance.LoadUnlockedItems(OnUnlockedItemsLoaded);
    }

    void OnUnlockedItemsLoaded(UnlockedItems unlockedItems)
    {
        // Null data is only logged; DLC unlock and the save still run.
        if (unlockedItems == null || unlockedItems.unlockedCharacterHats == null) 
        { 
              Debug.Log("WARNING - SplashMenu -> unlockedItems or unlockedCharacterHats is null an error will likely occur ");
        }

        GameManager.Instance.UnlockDLCItems();

        SettingsManager.Instance.SaveUnlockedItems(null);
    }

    private void GoToMainMenu()
    {
        UIMenuBase menu = UIManager.Instance.GetMenu(UIMenuBase.MenuType.Main);
        if (menu != null)
        {
            UIManager.Instance.PushMenu(menu, true);
        }
    }

    private IEnumerator DelayedClickEvent()
    {
        float t = 0;
        while (t < submitDelay)
        {
            // Unscaled time keeps the 0.2s delay working when the time scale is zero; at 60 fps it
            // takes about 12 frames.
            t += Time.unscaledDeltaTime;
            yield return null;
        }

        allowInput = true;
        
        GoToMainMenu();
    }

    IEnumerator PlayIntro()
    {
      buttonPromptCanvasGroup.DOComplete();
      buttonPromptCanvasGroup.alpha = 0;

      logoRiserInstance = AudioManager.Instance.PlayOneShot("event:/ui/logo_riser");

      // Real-time waits keep the intro timing at any time scale: the logo animation triggers at
      // 0.8s and the prompt fades in from 2.3s to 2.8s.
      yield return new WaitForSecondsRealtime(0.8f);

        if (logoAnimator != null)
        {
            logoAnimator.ResetTrigger("Go");
            logoAnimator.SetTrigger("Go");
        }

        yield return new WaitForSecondsRealtime(1.5f);

        buttonPromptCanvasGroup.DOFade(1, 0.5f);
    }
}
