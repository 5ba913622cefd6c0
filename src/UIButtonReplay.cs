using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The round-end button that saves the round's replay as a GIF. UIMenuRoundEnd wires it: its
/// onClick goes to UIResponse_SaveReplay, which starts GIFRecorder.SaveRecordingToDisk and calls
/// SaveReplay; the menu then feeds SetProgressBar from the recorder, calls OnReplayProcessingDone
/// when the frames are ready and OnReplaySaved once the recorder has stopped saving.
/// </summary>
public class UIButtonReplay : MonoBehaviour
{
    /// <summary>
    /// A small copy of the looping replay on the button; UIMenuRoundEnd plays into it while it is
    /// enabled.
    /// </summary>
    public RawImage thumbnailReplay;

    /// <summary>
    /// A filled Image showing how far the save has gone; shown only while saving.
    /// </summary>
    public Image progressBar;

    /// <summary>
    /// Shown before saving (a save icon) and after it (a done icon); either may be left empty.
    /// </summary>
    public GameObject saveIcon;
    public GameObject savedIcon;

    public bool replayStartedSaving;
    public bool replaySaved;

    // The recorder has finished its frames and is writing the file. Before that, the recorder is
    // not yet flagged as saving, so the menu's "stopped saving" call must not count.
    private bool processingDone;

    /// <summary>
    /// Called each time the button is shown at a round end: a fresh button for this round's replay.
    /// </summary>
    public void PrepareThumbnailReplay()
    {
        replayStartedSaving = false;
        replaySaved = false;
        processingDone = false;
        if (thumbnailReplay != null)
        {
            thumbnailReplay.enabled = true;
        }
        SetProgressBarVisible(false);
        SetIcons(false);
        SetInteractable(true);
    }

    public void SaveReplay()
    {
        replayStartedSaving = true;
        replaySaved = false;
        processingDone = false;
        SetProgressBarVisible(true);
        SetProgressBar(0f);
        if (saveIcon != null)
        {
            saveIcon.SetActive(false);
        }
    }

    public void SetProgressBar(float progress)
    {
        if (progressBar != null)
        {
            progressBar.fillAmount = Mathf.Clamp01(progress);
        }
    }

    public void OnReplayProcessingDone()
    {
        processingDone = true;
    }

    /// <summary>
    /// Ignored until the frames were processed (see processingDone). Then the save is over: the
    /// button shows it is done and no longer takes presses; if it was selected, Continue is.
    /// </summary>
    public void OnReplaySaved()
    {
        if (!replayStartedSaving || !processingDone)
        {
            return;
        }
        replayStartedSaving = false;
        replaySaved = true;
        SetProgressBar(1f);
        SetProgressBarVisible(false);
        SetIcons(true);
        if (Singleton<UIManager>.Instance.eventSystem.currentSelectedGameObject == gameObject)
        {
            Singleton<UIManager>.Instance.SetSelectedGameObject(GetComponentInParent<UIMenuRoundEnd>().continueButton.gameObject);
        }
        SetInteractable(false);
        Debug.Log("Replay saved: " + Singleton<GameManager>.Instance.gifRecorder.m_LastFile);
    }

    private void SetProgressBarVisible(bool visible)
    {
        if (progressBar != null)
        {
            progressBar.gameObject.SetActive(visible);
        }
    }

    private void SetIcons(bool saved)
    {
        if (saveIcon != null)
        {
            saveIcon.SetActive(!saved);
        }
        if (savedIcon != null)
        {
            savedIcon.SetActive(saved);
        }
    }

    private void SetInteractable(bool interactable)
    {
        Selectable selectable = GetComponent<Selectable>();
        if (selectable != null)
        {
            selectable.interactable = interactable;
        }
    }
}
