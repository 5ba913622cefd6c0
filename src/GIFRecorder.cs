/*
 * Wraps a Recorder component for round replays. StartRecording clears its buffer and records,
 * PauseRecording and UnPauseRecording suspend and resume it, and SaveRecordingToDisk starts a save
 * whose callbacks fill in progress, the saved path and state flags read elsewhere. Progress and
 * save callbacks for any id but the latest processed one are ignored.
 */
using Moments;
using UnityEngine;

public class GIFRecorder : MonoBehaviour
{
    public string m_LastFile = "";
    public Recorder recorder;

    public float m_Progress = 0;
    public bool m_IsSaving = false;

    private float saveStartTime;

    private bool saveStarted = false;
    private int m_lastID = 0;
    public bool isCreatingPalette = false;

    // Use this for initialization
    void Start()
    {
        recorder = GetComponent<Recorder>();
        recorder.OnPreProcessingDone = OnProcessingDone;
        recorder.OnFileSaveProgress = OnFileSaveProgress;
        recorder.OnFileSaved = OnFileSaved;
    }

    void OnProcessingDone(int id)
    {
        m_lastID = id;
        m_IsSaving = true;
        saveStarted = true;
        isCreatingPalette = false;

        UIMenuRoundEnd endMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.RoundEnd) as UIMenuRoundEnd;
        if (endMenu != null && endMenu.replayButton != null)
        {
            endMenu.OnReplayProcessingDone();
        }
    }

    void OnFileSaveProgress(int id, float percent)
    {
        if (id == m_lastID)
        {
            // The first 5% is reserved for preprocessing, so a save at 50% reports 0.05 + 0.475 =
            // 0.525.
            m_Progress = 0.05f + percent * 0.95f;
        }
    }
    void OnFileSaved(int id, string filepath)
    {
        if (id == m_lastID)
        {
            m_LastFile = filepath;
            m_IsSaving = false;
            isCreatingPalette = false;
        }
    }

    void OnDestroy()
    {
    }

    public void StartRecording()
    {
        if (SettingsManager.Instance.showcaseMode) { return; }

        recorder.FlushMemory();
        recorder.Record();
    }

    public void PauseRecording()
    {
        recorder.Pause();
    }

    public void UnPauseRecording()
    {
        recorder.Record();
    }

    public void SaveRecordingToDisk()
    {
        if (SettingsManager.Instance.showcaseMode) { return; }

        recorder.Save();
        m_Progress = 0;
        Debug.Log("Gif save process started!");
        isCreatingPalette = true;
        saveStartTime = Time.realtimeSinceStartup;
    }

    public void Update()
    {
        // Logs the save duration once, on the first frame after OnFileSaved clears m_IsSaving.
        if (saveStarted && !m_IsSaving)
        {
            Debug.Log("Save time: " + (Time.realtimeSinceStartup - saveStartTime));
            saveStarted = false;
        }
    }
}
