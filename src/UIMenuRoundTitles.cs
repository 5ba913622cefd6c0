/*
 * Plays timed on-screen round announcements (ready and go, warm-up, tie-breaker, hide-and-seek
 * phases, winners) as DOTween sequences on a menu canvas. Each public Show method kills any
 * running sequence, sets titlesShowing, builds a new timeline of callbacks and intervals, and ends
 * with OnTitleSequenceComplete, which clears the flag and closes the menu. The callbacks call
 * ShowString, which looks up the localized text, can insert a tinted character name, sizes and
 * pops the text in, and plays the matching sound or particle effect; HideString only disables the
 * canvas. readySoundEvent carries a cue started by one title over to a later Go title so it can be
 * faded out. Suspend and Resume pause and replay the current sequence, and Cleanup kills it.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class UIMenuRoundTitles : UIMenuBase
{
    /// <summary>
    /// Keys matched against roundTitleStrings by GetString; each value also picks the sound branch
    /// in ShowString, where Seek plays nothing.
    /// </summary>
    public enum RoundTitleType
    {
        Ready,
        Go,
        WarmUp,
        TieBreaker,
        FirstKillWins,
        CharacterIsSeeker,
        CharacterCloseYourEyes,
        CharacterOpenYourEyes,
        Hide,
        Seek,
        HidersWin,
        CharacterWins
    }

    /// <summary>
    /// Serializable so the type-to-text table can be filled in the inspector; GetString takes the
    /// first entry whose type matches, so a later duplicate type is ignored.
    /// </summary>
    [System.Serializable]
    public class RoundTitleString
    {
        public RoundTitleType type;
        public LocalizedString localizedString;
    }

    public RectTransform titleRoot;
    public Canvas titleCanvas;
    public TextMeshProUGUI titleText;
    /// <summary>
    /// One sequence at a time: every Show method kills the previous one before assigning a new one,
    /// and null means none has been built since Init.
    /// </summary>
    public Sequence titleSequence;
    public ParticleSystem goPFX;

    /// <summary>
    /// Set true when a sequence is built; each sequence clears it at its own chosen step (for
    /// example when Go appears) and again on completion.
    /// </summary>
    public bool titlesShowing;
    /// <summary>
    /// Font size for the hide-and-seek titles; the other titles pass 140.
    /// </summary>
    float hideAndSeekFontSize = 100;

    private FMOD.Studio.EventInstance readySoundEvent;

    [SerializeField]
    public RoundTitleString[] roundTitleStrings;

    public override void Init()
    {
        base.Init();

        // The title starts hidden; it only appears once ShowString enables the canvas.
        titleCanvas.enabled = false;
        titleSequence = null;
    }

    public override void Suspend()
    {
        base.Suspend();

        // Pausing rather than killing keeps the timeline position, so Resume continues from the
        // same step.
        if (titleSequence != null)
            titleSequence.Pause();
    }

    public override void Resume()
    {
        base.Resume();

        if (titleSequence != null)
            titleSequence.Play();
    }

    public override void Cleanup()
    {
        base.Cleanup();

        if (titleSequence != null)
        {
            // Killing without completing means OnTitleSequenceComplete does not run from here.
            titleSequence.Kill();
        }
    }

    public void ShowRoundTitles()
    {
        // Stops the old timeline's pending callbacks so two sequences never write to the same
        // text.
        if (titleSequence != null)
        {
            titleSequence.Kill();
        }

        titlesShowing = true;

        titleSequence = DOTween.Sequence();

        // The else-if means a tutorial level never shows the tie-breaker titles. Either prefix
        // runs before the shared Ready and Go steps, so Ready appears at 1.5s in a tutorial (1.2 +
        // 0.3) and at 3.3s in a tie-breaker (1.5 + 1.5 + 0.3).
        if (LevelManager.Instance.level != null && LevelManager.Instance.level.isTutorialLevel)
        {
          titleSequence
            .AppendCallback(() => 
            {
                ShowString(UIMenuRoundTitles.RoundTitleType.WarmUp, true, CharacterType.None, 140);
            })
            .AppendInterval(1.2f)
            .AppendCallback(() =>
            {
                HideString();
            })
            .AppendInterval(0.3f);
        }
        else if (SettingsManager.Instance.tieBreaker)
        {
            titleSequence
              .AppendCallback(() =>
              {
                  ShowString(UIMenuRoundTitles.RoundTitleType.TieBreaker, true, CharacterType.None, 140);
              })
              .AppendInterval(1.5f)
              .AppendCallback(() =>
              {
                  // animateIn is false, so the text swaps in place without the scale pop and reads
                  // as a follow-on to TieBreaker.
                  ShowString(UIMenuRoundTitles.RoundTitleType.FirstKillWins, false, CharacterType.None, 140);
              })
              .AppendInterval(1.5f)
              .AppendCallback(() =>
              {
                  HideString();
              })
              .AppendInterval(0.3f);
        }
        
        titleSequence
            .AppendCallback(() => 
            {
                ShowString(RoundTitleType.Ready, true, CharacterType.None, 140);
            })
            .AppendInterval(1)
            .AppendCallback(() =>
            {
                ShowString(UIMenuRoundTitles.RoundTitleType.Go, true, CharacterType.None, 140);
                // The flag is cleared as Go appears, 0.7s before completion, rather than when the
                // text hides.
                titlesShowing = false;
            })
            .AppendInterval(0.7f)
            .AppendCallback(() =>
            {
                HideString();
            });
      
      // Without a prefix the whole timeline lasts 1.7s (1 + 0.7) before the menu closes.
      titleSequence.OnComplete(OnTitleSequenceComplete)
          ;
    }

    public void ShowSeekerTitle()
    {
        // The seeker is fetched once, so every callback in this 5.8s timeline (1.2 + 0.2 + 0.4 + 2
        // + 2) acts on the same player.
        Player seeker = GameManager.Instance.GetSeeker();

        if (titleSequence != null)
        {
            titleSequence.Kill();
        }

        titlesShowing = true;

        titleSequence = DOTween.Sequence();

        titleSequence
            .AppendCallback(() =>
            {
                ShowString(UIMenuRoundTitles.RoundTitleType.CharacterIsSeeker, true, seeker.character.characterType, hideAndSeekFontSize);
                seeker.playerInput.StartVibration(1, 0.2f);
            })
            .AppendInterval(1.2f)
            .AppendCallback(() =>
            {
                AudioManager.Instance.PlayOneShot("event:/ui/transition_out");
                // The wipe runs as a coroutine on this component over 0.8s, overlapping the next
                // steps of the sequence.
                StartCoroutine(GameManager.Instance.victoryCircleWipe.TransitionOut(false, 0.8f));
            })
            .AppendInterval(0.2f)
            .AppendCallback(() =>
            {
                seeker.ShowSeekerPFX();
                AudioManager.Instance.PlayOneShotAt("event:/powerups/spawn_golden_boomerang", seeker.transform.position);
            })
            .AppendInterval(0.4f)
            .AppendCallback(() =>
            {
                HideString();
            })
            .AppendInterval(2)
            .AppendCallback(() =>
            {
                ShowString(UIMenuRoundTitles.RoundTitleType.CharacterCloseYourEyes, true, seeker.character.characterType, hideAndSeekFontSize);
                seeker.playerInput.SetVibration(0.1f);
                seeker.character.SetFacialExpression(FacialExpression.blinkcontent, 15f);
            })
            .AppendInterval(2)
            .AppendCallback(() =>
            {
                HideString();
            });

        titleSequence.OnComplete(OnTitleSequenceComplete);
    }

    public void ShowHideTitle()
    {
        if (titleSequence != null)
        {
            titleSequence.Kill();
        }

        titlesShowing = true;

        titleSequence = DOTween.Sequence();

        titleSequence
          .AppendCallback(() =>
          {
              ShowString(UIMenuRoundTitles.RoundTitleType.Hide, true, CharacterType.None, hideAndSeekFontSize);
          })
          .AppendInterval(1.0f)
          .AppendCallback(() =>
          {
              // The flag clears after 1s while the Hide text stays visible for one more second.
              titlesShowing = false;
          })
          .AppendInterval(1)
          .AppendCallback(() =>
          {
              HideString();
          })
          ;

        titleSequence.OnComplete(OnTitleSequenceComplete);
    }

    public void ShowSeekTitle()
    {
        Player seeker = GameManager.Instance.GetSeeker();

        if (titleSequence != null)
        {
            titleSequence.Kill();
        }

        titlesShowing = true;

        titleSequence = DOTween.Sequence();

        titleSequence
            .AppendCallback(() =>
            {
                ShowString(UIMenuRoundTitles.RoundTitleType.CharacterOpenYourEyes, true, seeker.character.characterType, hideAndSeekFontSize);
                seeker.playerInput.StartVibration(1, 0.2f);
                seeker.character.SetFacialExpression(FacialExpression.content, 1f);
                // The attempt bar only appears when limitSeekAttempts is on, together with the
                // open-your-eyes title.
                if (SettingsManager.Instance.limitSeekAttempts) { GameManager.Instance.seekAttemptBar.ShowSeekAttemptBar(); }
            })
            .AppendInterval(1.8f)
            .AppendCallback(() =>
             {
                 titlesShowing = false;
             })
             .AppendInterval(0.2f)
             .AppendCallback(() =>
            {
                HideString();
            })
             .AppendInterval(1)
            .AppendCallback(() =>
            {
                // Go follows 1s after the previous text hides; the full timeline runs 3.7s (1.8 +
                // 0.2 + 1 + 0.7).
                ShowString(UIMenuRoundTitles.RoundTitleType.Go, true, CharacterType.None, 140);
            })
            .AppendInterval(0.7f)
            .AppendCallback(() =>
            {
                HideString();
            });

        titleSequence.OnComplete(OnTitleSequenceComplete);
    }

    public void ShowSeekerWinsTitle()
    {
        Player seeker = GameManager.Instance.GetSeeker();

        if (titleSequence != null)
        {
            titleSequence.Kill();
        }

        titlesShowing = true;

        titleSequence = DOTween.Sequence();

        titleSequence
            .AppendCallback(() =>
            {
                ShowString(UIMenuRoundTitles.RoundTitleType.CharacterWins, true, seeker.character.characterType, hideAndSeekFontSize);
            })
            .AppendInterval(2)
            .AppendCallback(() =>
            {
                HideString();
                // Cleared with the hide at 2s; OnTitleSequenceComplete clears it again right
                // after.
                titlesShowing = false;
            })
            ;

        titleSequence.OnComplete(OnTitleSequenceComplete);
    }

    public void ShowHidersWinTitle()
    {
        if (titleSequence != null)
        {
            titleSequence.Kill();
        }

        titlesShowing = true;

        titleSequence = DOTween.Sequence();

        // The win sound starts when the method is called rather than from a sequence callback.
        AudioManager.Instance.PlayOneShot("event:/ui/win_golden_boomerang");

        titleSequence
            .AppendCallback(() =>
            {
                ShowString(UIMenuRoundTitles.RoundTitleType.HidersWin, true, CharacterType.None, hideAndSeekFontSize);
            })
            .AppendInterval(2)
            .AppendCallback(() =>
            {
                HideString();
                titlesShowing = false;
            })
            ;
      
        titleSequence.OnComplete(OnTitleSequenceComplete);
    }

    /// <summary>
    /// Callers decide the text size and whether to pop it in; the title type alone decides text,
    /// sound and effects.
    /// </summary>
    void ShowString(RoundTitleType titleType, bool animateIn = true, CharacterType characterType = CharacterType.None, float fontSize = 140f)
    {
        titleCanvas.enabled = true;

        string s = GetString(titleType);

        // Character titles are format strings: {0} becomes the translated character name wrapped
        // in a rich-text color tag.
        if (characterType != CharacterType.None && !string.IsNullOrEmpty(s))
        {
            HSBColor col = HSBColor.FromColor(ColorManager.Instance.GetColorForCharacterType(characterType));
            col.b = 1.0f;
            // Brightness is forced to full and saturation capped, so a character color with
            // saturation 0.9 is shown at 0.5 as a lighter tint.
            col.s = Mathf.Min(col.s, 0.5f);

            s = string.Format(s, "<color=#" + ColorUtility.ToHtmlStringRGB(col.ToColor()) + ">" + LocalizationManager.GetTranslation(GameManager.Instance.characterNames[characterType]) + "</color>");
        }

        // With no matching entry or an empty translation, the method logs and returns before text,
        // size, animation or sound are set, leaving the canvas enabled with its previous text.
        if (string.IsNullOrEmpty(s))
        {
            Debug.LogError(titleType + " string is missing!");
            return;
        }

        titleText.fontSize = fontSize;
        titleText.text = s;

        if (titleType == RoundTitleType.Go)
        {
            // Go needs the rebuilt layout so titleRoot.rect.width matches the new text before it
            // sizes the particle shape below.
            LayoutRebuilder.ForceRebuildLayoutImmediate(titleRoot);
        }

        if (animateIn)
        {
            titleRoot.localScale = Vector3.one;
            // Scale is reset to one first so From() always animates from 0.5 back to full size
            // over 0.15s, even if an earlier pop was cut off; OutBack overshoots slightly.
            titleRoot.DOScale(0.5f, 0.15f).From().SetEase(Ease.OutBack);
        }

        ParticleSystem.ShapeModule shape = goPFX.shape;

        switch (titleType)
        {
            case RoundTitleType.Go:
                {
                    if (readySoundEvent.isValid()) // if ready sound is playing
                    {
                        readySoundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    }

                    AudioManager.Instance.PlayOneShot("event:/ui/roundtitle_go");
                    // The particle spread follows the text width; for example a 420-unit-wide root
                    // gives an x scale of 10.
                    shape.scale = new Vector3(titleRoot.rect.width / 42f, shape.scale.y, shape.scale.z);
                    goPFX.Play();
                }
                break;
            case RoundTitleType.Ready:
            case RoundTitleType.CharacterIsSeeker:
            case RoundTitleType.CharacterOpenYourEyes:
                {
                    // The instance is kept so a later Go can stop it; a cue still held is stopped
                    // before its handle is replaced.
                    readySoundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    readySoundEvent = AudioManager.Instance.PlayOneShot("event:/ui/roundtitle_ready");
                }
                break;
            case RoundTitleType.CharacterCloseYourEyes:
                {
                    // Same handoff as the Ready cue, so a later Go can also stop this one.
                    readySoundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    readySoundEvent = AudioManager.Instance.PlayOneShot("event:/ui/roundtitle_closeyoureyes");
                }
                break;
            case RoundTitleType.WarmUp:
            case RoundTitleType.TieBreaker:
            case RoundTitleType.FirstKillWins:
            case RoundTitleType.HidersWin:
            case RoundTitleType.CharacterWins:
                {
                    AudioManager.Instance.PlayOneShot("event:/ui/roundtitle_other");
                }
                break;
            case RoundTitleType.Hide:
                {
                    AudioManager.Instance.PlayOneShot("event:/ui/show_alert");
                    // This break sits inside the block, so the case does not fall through to Seek.
                    break;
                }
            case RoundTitleType.Seek:
                break;
        }
    }

    void HideString()
    {
        // Only hides the canvas; the text stays until the next ShowString overwrites it.
        titleCanvas.enabled = false;
    }

    /// <summary>
    /// Runs only when a sequence finishes on its own; it clears the flag and closes this menu
    /// through the base class.
    /// </summary>
    void OnTitleSequenceComplete()
    {
        titlesShowing = false;
        UIResponse_Close();
    }

    /// <summary>
    /// Linear search over the inspector table; the LocalizedString is returned as its translated
    /// text, and null means no entry, which ShowString reports as missing.
    /// </summary>
    string GetString(RoundTitleType titleType)
    {
        for (int i = 0; i < roundTitleStrings.Length; i++)
        {
            if (roundTitleStrings[i].type == titleType)
            {
                return roundTitleStrings[i].localizedString;
            }
        }

        return null;
    }
}
