/*
 * Runs the round-end screen. Init hides everything and starts ShowScores, which reveals and
 * tallies the score rows, moves crowns to the leading rows, starts the replay behind the scores,
 * and then shows the continue and replay buttons. All of these steps use real-time waits. Update
 * runs every frame: it reveals the quit button on input, eases the canvas and replay alphas, steps
 * through replay frames at the recorder's frame rate, and reports GIF save progress. PlayReplay
 * fills replayFrames and sets replayIsPlaying, and StopReplay clears both. Setup must run before
 * Init, because Init and Update rely on the fields that Setup fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Moments;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuRoundEnd : UIMenuBase
{
    /// <summary>
    /// Found in Setup on the child named Wrapper. Init tweens its alpha from 0 to 1, and Update
    /// eases it toward canvasTargetAlpha while the replay plays.
    /// </summary>
    private CanvasGroup canvasGroup;

    public Canvas content;

    public UIScorePoint uiScorePointPrefab;

    public UIScoreRow[] uiScoreRows;

    public Sprite teamOneFlag;

    public Sprite teamTwoFlag;

    public RectTransform warmUpMessage;

    public UIButton continueButton;

    public GameObject continueSpinner;

    public GameObject quitButton;

    [Space(10f)]
    [Header("Replay")]
    public RawImage replayScreen;

    public UIButtonReplay replayButton;

    private RawImage replayTarget;

    private Recorder replayRecorder;

    /// <summary>
    /// Holds the frame references that PlayReplay takes from the recorder. Update shows them in
    /// order by replayIndex, and StopReplay empties the list.
    /// </summary>
    private List<RenderTexture> replayFrames = new List<RenderTexture>();

    private bool replayIsPlaying;

    /// <summary>
    /// Holds the unscaled seconds gathered toward the next frame step. Update subtracts one frame
    /// period instead of zeroing it, so any overshoot carries over to the next step.
    /// </summary>
    private float replayTime;

    private float replayTimePerFrame;

    private int replayIndex;

    /// <summary>
    /// Set when the app regains focus or resumes from pause. The next Update then skips alpha
    /// easing and frame stepping for one frame, while quit input and save progress still run.
    /// </summary>
    private bool skipIdleFrame;

    private float canvasTargetAlpha = 1f;

    private static float shortWaitTime = 0.2f;

    private static float longWaitTime = 0.6f;

    /// <summary>
    /// Init sets this to 0.5. Update raises it to 0.8 while any player holds Throw and eases the
    /// replay screen's alpha toward it.
    /// </summary>
    public static float replayTargetAlpha = 0f;

    public override void Setup()
    {
        base.Setup();
        canvasGroup = base.transform.Find("Wrapper").GetComponent<CanvasGroup>();
        replayRecorder = Singleton<Camera3D>.Instance.GetComponent<Recorder>();
        // The seconds per replay frame. For example, a recorder at 20 frames per second gives
        // 0.05.
        replayTimePerFrame = 1f / replayRecorder.m_FramePerSecond;
    }

    public override void Init()
    {
        // The screen starts fully transparent and DOTween fades it to opaque over 0.4 seconds.
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, 0.4f);
        canvasTargetAlpha = 1f;
        replayTargetAlpha = 0.5f;
        // The replay tint starts fully transparent. FadeInReplay and Update raise its alpha later.
        replayScreen.color = new Color(1f, 1f, 1f, 0f);
        base.Init();
        continueButton.gameObject.SetActive(value: false);
        continueSpinner.gameObject.SetActive(value: false);
        quitButton.SetActive(value: false);
        replayButton.gameObject.SetActive(value: false);
        // In a tie-breaker the score content is disabled, which matches ShowScores skipping the
        // reveal and the tally.
        content.enabled = !Singleton<SettingsManager>.Instance.tieBreaker;
        warmUpMessage.gameObject.SetActive(value: false);
        // A team match uses two rows, and other matches use one row per player. The loop is also
        // bounded by the array, so 5 players with 4 rows touch only 4 rows.
        int rowCount = (Singleton<SettingsManager>.Instance.teamMatch ? 2 : Singleton<GameManager>.Instance.players.Count);
        for (int i = 0; i < rowCount && i < uiScoreRows.Length; i++)
        {
            if (Singleton<LevelManager>.Instance.level.isTutorialLevel)
            {
                uiScoreRows[i].gameObject.SetActive(value: false);
                continue;
            }

            // Outside the tutorial each row is activated but put in its hidden state, so
            // ShowScores can reveal it.
            uiScoreRows[i].gameObject.SetActive(value: true);
            uiScoreRows[i].Hide();
        }

        // Clears the selection so nothing is focused until ShowScores selects the continue button.
        Singleton<UIManager>.Instance.SetSelectedGameObject(null);
        StartCoroutine(ShowScores());
    }

    private void Update()
    {
        // The quit button can only be revealed, never hidden, here. Escape or a short press of
        // Start by any Rewired player reveals it.
        if (!quitButton.activeSelf)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                quitButton.SetActive(value: true);
            }

            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                if (ReInput.players.GetPlayer(i).GetButtonShortPressDown("Start"))
                {
                    quitButton.SetActive(value: true);
                    break;
                }
            }
        }

        if (skipIdleFrame)
        {
            skipIdleFrame = false;
        }
        else
        {
            if (replayIsPlaying)
            {
                // The lerp factor is 10 times the unscaled frame time. At 60 fps that is about
                // 0.17, so each frame closes about a sixth of the remaining gap.
                if (canvasGroup.alpha != canvasTargetAlpha)
                {
                    canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, canvasTargetAlpha, Time.unscaledDeltaTime * 10f);
                }

                if (replayScreen.color.a != replayTargetAlpha)
                {
                    replayScreen.color = replayScreen.color.SetAlpha(Mathf.Lerp(replayScreen.color.a, replayTargetAlpha, Time.unscaledDeltaTime * 10f));
                }

                // If any player holds Throw, the scores are hidden and the replay brightens.
                // The break keeps later idle players from resetting it. A player not pressing
                // before the holder sets the defaults, but the holder's values win because they
                // are written last.
                for (int j = 0; j < ReInput.players.playerCount; j++)
                {
                    if (ReInput.players.GetPlayer(j).GetButton(RewiredConsts.Action.Throw))
                    {
                        canvasTargetAlpha = 0f;
                        replayTargetAlpha = 0.8f;
                        break;
                    }

                    canvasTargetAlpha = 1f;
                    replayTargetAlpha = 0.5f;
                }
            }

            // Frames advance only while a replay is playing, recording is enabled in the options,
            // and the game is not paused.
            if (replayIsPlaying && Singleton<SettingsManager>.Instance.GameOptions.recordReplays && Singleton<GameManager>.Instance.gameState != GameManager.GameState.Paused)
            {
                replayTime += Time.unscaledDeltaTime;
                // Only one frame advances per Update. For example, with a period of 0.05 and
                // replayTime at 0.07, one frame is shown and 0.02 carries over.
                if (replayTime > replayTimePerFrame)
                {
                    // Wrapping before indexing makes the replay loop. After the last frame the
                    // index equals Count and resets to 0.
                    if (replayIndex >= replayFrames.Count)
                    {
                        replayIndex = 0;
                    }

                    // The replay button's thumbnail shows the same frame, but only while that
                    // thumbnail is enabled.
                    if (replayButton.thumbnailReplay.enabled)
                    {
                        replayButton.thumbnailReplay.texture = replayFrames[replayIndex];
                    }

                    replayScreen.texture = replayFrames[replayIndex];
                    replayIndex++;
                    replayTime -= replayTimePerFrame;
                }
            }
        }

        // Progress is reported only for a save that the replay button started. During palette
        // creation the bar shows a fixed 0.05, and after that it shows the recorder's progress.
        // Once saving ends, OnReplaySaved is called.
        if (Singleton<GameManager>.Instance.gifRecorder.m_IsSaving && replayButton.replayStartedSaving)
        {
            if (Singleton<GameManager>.Instance.gifRecorder.isCreatingPalette)
            {
                replayButton.SetProgressBar(0.05f);
            }
            else
            {
                replayButton.SetProgressBar(Singleton<GameManager>.Instance.gifRecorder.m_Progress);
            }
        }
        else if (!Singleton<GameManager>.Instance.gifRecorder.m_IsSaving && replayButton.replayStartedSaving)
        {
            replayButton.OnReplaySaved();
        }
    }

    /// <summary>
    /// Undoes what UIResponse_SaveReplay turned off: it restores navigation, shows and selects the
    /// continue button, and plays the show sound.
    /// </summary>
    public void OnReplayProcessingDone()
    {
        replayButton.OnReplayProcessingDone();
        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
        continueButton.gameObject.SetActive(value: true);
        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show");
        Singleton<UIManager>.Instance.SetSelectedGameObject(continueButton.gameObject);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            skipIdleFrame = true;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            skipIdleFrame = true;
        }
    }

    /// <summary>
    /// In a team match, rows 0 and 1 become team 1 and team 2 with their flags, and all other rows
    /// are hidden. Otherwise each row up to the player count gets that player's ID, type and
    /// character, and the remaining rows are hidden. Every active row is cleaned up and then
    /// rebuilt with matchScoreGoal points.
    /// </summary>
    public void ResetScores()
    {
        for (int i = 0; i < uiScoreRows.Length; i++)
        {
            if (Singleton<SettingsManager>.Instance.teamMatch)
            {
                if (i < 2)
                {
                    uiScoreRows[i].Cleanup();
                    if (i == 0)
                    {
                        uiScoreRows[i].SetupTeam(1, teamOneFlag);
                    }
                    else if (i == 1)
                    {
                        uiScoreRows[i].SetupTeam(2, teamTwoFlag);
                    }

                    uiScoreRows[i].CreateScorePoints(Singleton<SettingsManager>.Instance.matchScoreGoal, uiScorePointPrefab);
                }
                else
                {
                    uiScoreRows[i].gameObject.SetActive(value: false);
                }

                // The continue skips the per-player branch below when teams are in use.
                continue;
            }

            if (i < Singleton<GameManager>.Instance.players.Count)
            {
                Player playerAvatar = Singleton<GameManager>.Instance.players[i];
                uiScoreRows[i].gameObject.SetActive(value: true);
                uiScoreRows[i].Cleanup();
                uiScoreRows[i].SetupCharacter(playerAvatar.playerID, playerAvatar.playerType, playerAvatar.character);
                uiScoreRows[i].CreateScorePoints(Singleton<SettingsManager>.Instance.matchScoreGoal, uiScorePointPrefab);
            }
            else
            {
                uiScoreRows[i].gameObject.SetActive(value: false);
            }
        }
    }

    private IEnumerator ShowScores()
    {
        int rowCount = (Singleton<SettingsManager>.Instance.teamMatch ? 2 : Singleton<GameManager>.Instance.players.Count);
        // A tutorial sets rowCount to 0, so the tally and crown loops do nothing. Instead the
        // warm-up message pops in: From(false) tweens it from half size to its current full scale
        // with an OutBack overshoot.
        if (Singleton<LevelManager>.Instance.level.isTutorialLevel)
        {
            rowCount = 0;
            yield return new WaitForSecondsRealtime(shortWaitTime);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/roundtitle_other");
            warmUpMessage.gameObject.SetActive(value: true);
            warmUpMessage.transform.localScale = Vector3.one;
            warmUpMessage.transform.DOScale(Vector3.one * 0.5f, 0.2f).SetEase(Ease.OutBack).From(false);
        }
        else if (!Singleton<SettingsManager>.Instance.tieBreaker)
        {
            // All rows appear together, and then there is one short pause before the tallies.
            for (int k = 0; k < rowCount && k < uiScoreRows.Length; k++)
            {
                uiScoreRows[k].Show();
            }

            yield return new WaitForSecondsRealtime(shortWaitTime);
        }

        if (!Singleton<SettingsManager>.Instance.tieBreaker)
        {
            for (int i = 0; i < rowCount && i < uiScoreRows.Length; i++)
            {
                // Each tally is awaited, so the rows count up one after another.
                yield return StartCoroutine(uiScoreRows[i].TallyRow());
            }
        }

        // winningTotal starts at 0, so when nobody has scored every row ties as a crown row. For
        // example, totals 3, 5, 5, 2 give crownRows = rows 1 and 2: row 0 is first added at 3,
        // then the list is cleared by the 5.
        int winningTotal = 0;
        List<UIScoreRow> crownRows = new List<UIScoreRow>(6);
        for (int j = 0; j < rowCount && j < uiScoreRows.Length; j++)
        {
            if (uiScoreRows[j].rowScore.Total > winningTotal)
            {
                crownRows.Clear();
                winningTotal = uiScoreRows[j].rowScore.Total;
            }

            if (uiScoreRows[j].rowScore.Total >= winningTotal)
            {
                crownRows.Add(uiScoreRows[j]);
            }
        }

        yield return new WaitForSecondsRealtime(shortWaitTime);
        yield return new WaitForSecondsRealtime(shortWaitTime);
        // The replay starts after two short waits (0.4 seconds), and before any crown changes.
        PlayReplay();
        yield return new WaitForSecondsRealtime(shortWaitTime);
        if (crownRows.Count > 0)
        {
            bool playedNoise = false;
            // When more than half of the rows tie for the lead, all crowns are removed and none
            // are given. For example, 3 leaders out of 4 rows is 3 > 2, so this is true, while 2
            // out of 4 is false.
            bool bigCrownMove = crownRows.Count > rowCount / 2f;
            for (int l = 0; l < rowCount && l < uiScoreRows.Length; l++)
            {
                // A crown is removed instantly from a row that no longer leads, or from every row
                // in the big-move case.
                if (uiScoreRows[l].HasCrown && (!crownRows.Contains(uiScoreRows[l]) || bigCrownMove))
                {
                    uiScoreRows[l].HideCrown(instant: true);
                    playedNoise = true;
                }
            }

            if (!bigCrownMove)
            {
                // Crowns are added only to leading rows that lack one. Rows that keep their crown
                // trigger no sound.
                for (int m = 0; m < rowCount && m < uiScoreRows.Length; m++)
                {
                    if (!uiScoreRows[m].HasCrown && crownRows.Contains(uiScoreRows[m]))
                    {
                        uiScoreRows[m].ShowCrown();
                        playedNoise = true;
                    }
                }
            }

            // The sound and the longer pause happen only if some crown actually changed.
            if (playedNoise)
            {
                Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/crown_move");
                yield return new WaitForSecondsRealtime(longWaitTime);
            }
        }

        continueButton.gameObject.SetActive(value: true);
        continueButton.interactable = true;
        Singleton<UIManager>.Instance.SetSelectedGameObject(continueButton.gameObject);
        // The replay button is offered only when recording is on and the platform can save GIFs.
        // It appears 0.4 seconds after the continue button.
        if (Singleton<SettingsManager>.Instance.GameOptions.recordReplays && Singleton<GameManager>.Instance.canPlatformSaveGifs)
        {
            yield return new WaitForSecondsRealtime(shortWaitTime);
            yield return new WaitForSecondsRealtime(shortWaitTime);
            replayButton.gameObject.SetActive(value: true);
            replayButton.PrepareThumbnailReplay();
        }
        else
        {
            replayButton.gameObject.SetActive(value: false);
        }
    }

    /// <summary>
    /// GameManager maps each player to a row ID, and the IDs that are not among matchWinners are
    /// collected. Rows are matched by RowID rather than by index. Duplicate IDs, such as teammates
    /// sharing a row, are harmless for Contains.
    /// </summary>
    public void FadeAllNonWinningRows()
    {
        List<int> losingRowIDs = new List<int>(uiScoreRows.Length);
        for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
        {
            int rowID = Singleton<GameManager>.Instance.GetRowID(Singleton<GameManager>.Instance.players[i]);
            if (!Singleton<GameManager>.Instance.matchWinners.Contains(rowID))
            {
                losingRowIDs.Add(rowID);
            }
        }

        for (int j = 0; j < uiScoreRows.Length; j++)
        {
            if (losingRowIDs.Contains(uiScoreRows[j].RowID))
            {
                uiScoreRows[j].Fade();
            }
        }
    }

    /// <summary>
    /// With recording off, the screen is enabled and faded in but replayIsPlaying stays false, so
    /// Update neither steps frames nor eases alphas. With recording on and no frames, only a log is
    /// written and nothing is started.
    /// </summary>
    private void PlayReplay()
    {
        if (!Singleton<SettingsManager>.Instance.GameOptions.recordReplays)
        {
            replayScreen.enabled = true;
            StartCoroutine(FadeInReplay());
        }
        else
        {
            replayFrames.Clear();
            // Only the references are added, so the list shares the recorder's RenderTexture
            // objects.
            foreach (RenderTexture frame in replayRecorder.m_Frames)
            {
                replayFrames.Add(frame);
            }
            if (replayFrames.Count > 0)
            {
                replayScreen.enabled = true;
                replayIndex = 0;
                replayIsPlaying = true;
                StartCoroutine(FadeInReplay());
            }
            else
            {
                Debug.Log("replayRecorder.m_Frames was empty!");
            }
        }
    }

    public void StopReplay()
    {
        replayFrames.Clear();
        replayIsPlaying = false;
        replayScreen.enabled = false;
    }

    /// <summary>
    /// Alpha rises by half the unscaled frame time each frame, so reaching 0.5 takes about one
    /// second and may overshoot slightly. While a replay plays, Update also writes this color,
    /// easing it toward replayTargetAlpha.
    /// </summary>
    private IEnumerator FadeInReplay()
    {
        float currentAlpha = 0f;
        float targetAlpha = 0.5f;
        while (currentAlpha < targetAlpha)
        {
            yield return null;
            currentAlpha += Time.unscaledDeltaTime * targetAlpha;
            replayScreen.color = new Color(1f, 1f, 1f, currentAlpha);
        }
    }

    public IEnumerator ContinueToNextRound()
    {
        // With more than one winner, the tie-breaker flag is set before loading, so the next round
        // is loaded and shown as a tie-breaker.
        if (Singleton<GameManager>.Instance.matchWinners.Count > 1)
        {
            Singleton<SettingsManager>.Instance.tieBreaker = true;
        }

        continueSpinner.SetActive(value: true);
        // Loading is abandoned if abort is already set. If abort is set during loading, the state
        // returns to Menu. In both cases the spinner stays visible and the replay keeps playing.
        if (Singleton<GameManager>.Instance.abortLoading)
        {
            yield break;
        }

        yield return StartCoroutine(Singleton<GameManager>.Instance.LoadNextRound());
        if (Singleton<GameManager>.Instance.abortLoading)
        {
            Singleton<GameManager>.Instance.gameState = GameManager.GameState.Menu;
            yield break;
        }

        StopReplay();
        continueSpinner.SetActive(value: false);
        Singleton<GameManager>.Instance.StartRound();
        Singleton<UIManager>.Instance.PopMenu(playCloseSound: true);
        // Restores the navigation that UIResponse_Continue turned off before starting this
        // coroutine.
        Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
    }

    public void UIResponse_Continue()
    {
        // Disabling the button first blocks repeated presses while the transition runs.
        continueButton.interactable = false;
        // The screen goes to match end when there is exactly one winner, when a tie-breaker has
        // already been played, or when Hide and Seek or showcase mode has any winner. Every other
        // case loads another round.
        if (Singleton<GameManager>.Instance.matchWinners.Count == 1 || Singleton<SettingsManager>.Instance.tieBreaker || ((Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek || Singleton<SettingsManager>.Instance.showcaseMode) && Singleton<GameManager>.Instance.matchWinners.Count > 0))
        {
            Singleton<UIManager>.Instance.PopMenu(playCloseSound: true);
            Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
            UIMenuMatchEnd matchEndMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.MatchEnd) as UIMenuMatchEnd;
            if (matchEndMenu != null)
            {
                Singleton<UIManager>.Instance.PushMenu(matchEndMenu, true);
                // The current replay frame becomes the match-end background before StopReplay
                // clears the frame list.
                matchEndMenu.SetBackgroundTexture(replayScreen.texture);
                StopReplay();
                return;
            }
        }
        else
        {
            Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
            StartCoroutine(ContinueToNextRound());
        }
    }

    public void UIResponse_SaveReplay()
    {
        // A save starts only once per replay. Navigation and the continue button stay off until
        // OnReplayProcessingDone restores them.
        if (!replayButton.replaySaved && !replayButton.replayStartedSaving)
        {
            Singleton<GameManager>.Instance.gifRecorder.SaveRecordingToDisk();
            replayButton.SaveReplay();
            Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
            continueButton.gameObject.SetActive(value: false);
        }
    }

    public void UIResponse_Quit()
    {
        // The replay is stopped before quitting, so Update stops touching the frames.
        StopReplay();
        Singleton<UIManager>.Instance.QuitMatch();
    }
}
