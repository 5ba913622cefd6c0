/*
 * Gives a selectable UI control its feedback: ColorManager colors per Style, DOTween scale pops,
 * camera shake, vibration and one-shot sounds. Awake caches the Selectable, its text and an
 * optional LayoutGroup, and builds paused, reusable tweens. OnSelect and OnDeselect set isSelected
 * and recolor through UpdateButtonColors. OnSubmit and OnValueChanged call Bounce, whose submit
 * color lasts until the submit tween completes and recolors. Submitting a non-interactable control
 * calls Shake instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public class UIButtonStyle : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler {

	protected Selectable selectable;
	/// <summary>
	/// Awake overwrites this with the first TextMeshProUGUI under the selectable, so a value set in
	/// the inspector does not survive.
	/// </summary>
	public TextMeshProUGUI text;

	private TextMeshProUGUI label;

	[SerializeField] public bool isSelected;

	LayoutGroup layoutGroup;
	/// <summary>
	/// Left padding cached in Awake; UpdateButtonColors restores it to both sides after unselected
	/// LightBoolean zeroes them.
	/// </summary>
	int layoutGroupPadding;

	/// <summary>
	/// Kept alive and paused so Goto(0, true) can replay them on every select or submit.
	/// </summary>
	private Tweener onSelectTweenX, onSelectTweenY;
	protected Tweener onSubmitTween;
	private Tweener shakeTween;
	private float timeOfLastShake;
	/// <summary>
	/// Static, so every button waits 0.5 unscaled seconds after its own last shake before it can
	/// shake again.
	/// </summary>
	private static float shakeCooldown = 0.5f;

	// Style
	public enum Style {
		Light,
		Dark,
		Popup,
		LightBoolean,
		DarkBordered
	}
	public Style style;

	public bool animateOnEnable = false;

	public bool cameraShakeOnSelect = true;
	public bool cameraShakeOnSubmit = true;

	public bool playPFXOnSubmit = false;
	public string submitSFXOverride = string.Empty;

	public virtual void Awake () {
		selectable = GetComponent<Selectable>();
		if (selectable is UISliderButton) {
			label = (selectable as UISliderButton).label;
		}
		text = selectable.GetComponentInChildren<TextMeshProUGUI>();

		layoutGroup = GetComponent<LayoutGroup>();
		if (layoutGroup != null) {
			layoutGroupPadding = layoutGroup.padding.left;
		}

		isSelected = false;
		// From() runs each tween from the larger scale back to the resting scale: X from 1.2 over
		// 0.16 s and Y from 1.14 over 0.2 s. Scale is set back to one afterwards so the button
		// rests at normal size.
		onSelectTweenX = transform.DOScaleX(1.2f, 0.16f).From().SetEase(Ease.OutBack).SetAutoKill(false).Pause();
		onSelectTweenY = transform.DOScaleY(1.14f, 0.2f).From().SetEase(Ease.OutSine).SetAutoKill(false).Pause();
		transform.localScale = Vector3.one;

		// Pops from 0.66 to full scale; on completion it recolors, replacing the flash color
		// Bounce applied.
		onSubmitTween = transform.DOScale(0.66f, 0.2f).From().SetEase(Ease.OutBack).OnComplete(OnSubmitTweenComplete).SetAutoKill(false).Pause();
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Passing null means OnSelect plays no sound. Goto(0) without playing applies the tweens' From
	/// values, hence the scale reset to one after rewinding.
	/// </summary>
	protected virtual void OnEnable () {
		if (isSelected) {
			OnSelect(null);
		} else {
			OnDeselect(null);
		}
		onSelectTweenX.Goto(0);
		onSelectTweenY.Goto(0);
		onSubmitTween.Goto(0);
		transform.localScale = Vector3.one;
		if (animateOnEnable) {
			transform.DOScale(Vector3.one * 0.5f, 0.2f).From().SetEase(Ease.OutBack);
		}
	}

	public virtual void OnSelect (BaseEventData eventData) {
		UIManager.Instance.VibrateMasterPlayer(0, 0.3f, 0.03f);
		isSelected = true;
		UpdateButtonColors();
		onSelectTweenX.Goto(0, true);
		onSelectTweenY.Goto(0, true);
		if (cameraShakeOnSelect) {
			UIManager.Instance.CameraShake(new Vector2(0, 0.4f), 1, 0.1f);
		}
		if (label != null) {
			label.color = ColorManager.Instance.buttonLabelSelectedTextColor;
		}
		// Needs both a user-driven selection and a real event, so selections replayed from
		// OnEnable stay silent.
		if (UIManager.Instance.UserChangedSelection && eventData != null) {
			AudioManager.Instance.PlayOneShot("event:/ui/select");
		}
	}

	public virtual void OnDeselect (BaseEventData eventData) {
		isSelected = false;
		UpdateButtonColors();
		if (selectable != null) {
			selectable.DOComplete();
		}
		if (label != null) {
			label.color = ColorManager.Instance.buttonLabelTextColor;
		}
	}

	/// <summary>
	/// Does nothing outside play mode, before ColorManager exists, or without both selectable and
	/// text. Unselected LightBoolean reads the UISliderButton value: at 1 or more it looks like
	/// Light with padding. Otherwise, for example at value 0, the image turns transparent and
	/// horizontal padding drops to zero. Popup only sets the text color.
	/// </summary>
	public virtual void UpdateButtonColors () {
		if (selectable == null || text == null ) return;
		if (!Application.isPlaying) return;
		if (!ColorManager.InstanceExists) return;
		
        if (isSelected) {
            switch (style) {
                case Style.Light:
                case Style.LightBoolean:
					if (text != null) {
                    	text.color = ColorManager.Instance.buttonNormalSelectedTextColor;
					}
					selectable.image.color = ColorManager.Instance.buttonNormalSelectedColor;
					if (layoutGroup != null) {
	                    layoutGroup.padding.left = layoutGroupPadding;
	                    layoutGroup.padding.right = layoutGroupPadding;
					}
                    break;
                case Style.Dark:
                case Style.DarkBordered:
					if (text != null) {
                    	text.color = ColorManager.Instance.buttonDarkSelectedTextColor;
					}
					selectable.image.color = ColorManager.Instance.buttonDarkSelectedColor;
                    break;
                case Style.Popup:
					if (text != null) {
                    	text.color =  ColorManager.Instance.buttonPopupSelectedTextColor;
					}
                    break;
            }
        } else {
            switch (style) {
                case Style.Light:
					if (text != null) {
                    	text.color = ColorManager.Instance.buttonNormalSelectedTextColor;
					}
					selectable.image.color = ColorManager.Instance.buttonNormalColor;
                    break;
                case Style.Dark:
					if (text != null) {
                    	text.color = ColorManager.Instance.buttonDarkTextColor;
					}
					selectable.image.color = ColorManager.Instance.buttonDarkNormalColor;
                    break;
				case Style.DarkBordered:
					if (text != null) {
                    	text.color = ColorManager.Instance.buttonDarkTextColor;
					}
					selectable.image.color = ColorManager.Instance.buttonDarkBorderedNormalColor;
                    break;
                case Style.Popup:
					if (text != null) {
                    	text.color = ColorManager.Instance.buttonPopupNormalColor;
					}
                    break;
                case Style.LightBoolean:
                    if (selectable is UISliderButton && ((UISliderButton)selectable).value >= 1) {
						if (text != null) {
	                    	text.color = ColorManager.Instance.buttonNormalSelectedTextColor;
						}
						selectable.image.color = ColorManager.Instance.buttonNormalColor;
						if (layoutGroup != null) {
		                    layoutGroup.padding.left = layoutGroupPadding;
		                    layoutGroup.padding.right = layoutGroupPadding;
						}
					} else {
						if (text != null) {
							text.color = ColorManager.Instance.buttonPopupNormalColor;
						}
						selectable.image.color = ColorManager.Instance.buttonTransparentColor;
						if (layoutGroup != null) {
							layoutGroup.padding.left = 0;
							layoutGroup.padding.right = 0;
						}
					}
                    break;
            }
        }
    }
	public void OnValueChanged (bool forceBounce = false) {
		if (cameraShakeOnSubmit) {
			UIManager.Instance.CameraShake(new Vector2(0.4f, 0), 5, 0.15f);
		}
		// UISliderButtonFader and UISliderButtonNoLocalization skip the bounce unless forceBounce
		// is true.
		if (forceBounce || !(selectable is UISliderButtonFader || selectable is UISliderButtonNoLocalization)) {
			Bounce();
		}
	}
	public void Shake () {
		// Example: a shake at 10.0 s runs, one at 10.3 s returns early since 0.3 < 0.5, and one at
		// 10.6 s runs.
		if (TimeKeeper.Instance.TimeSinceUnscaled(timeOfLastShake) < shakeCooldown) return;

		AudioManager.Instance.PlayOneShot("event:/ui/shake");

		// Finishing running transform tweens first stops a half-done pop or punch from leaving the
		// button scaled or offset.
		transform.DOComplete();
		transform.localScale = Vector3.one;
		transform.DOPunchPosition(new Vector3(-15, 0, 0), 0.4f, 15, 1);
		timeOfLastShake = TimeKeeper.Instance.CurrentTimeUnscaled;
	}

	public void OnSubmit (BaseEventData eventData) {
		if (selectable != null) {
			// A UISliderButton with allowOnSubmit false ignores submit entirely, with no bounce,
			// sound or shake.
			if (selectable is UISliderButton && !(selectable as UISliderButton).allowOnSubmit) return;

			if (selectable.interactable) {
				if (cameraShakeOnSubmit) {
					UIManager.Instance.CameraShake(new Vector2(0.3f, 0.6f), 10, 0.25f);
				}
				Bounce();
				if (playPFXOnSubmit) {
					UIManager.Instance.PlayButtonSubmitPFX(GetComponent<RectTransform>(), ColorManager.Instance.buttonSubmitColor);
				}

				// Sliders play the slider sound, UIButtonBinding plays nothing here, and others
				// use submitSFXOverride when it is non-empty.
				if (selectable is UISliderButton) {
					AudioManager.Instance.PlayOneShot("event:/ui/slider");
				} else if (!(selectable is UIButtonBinding)) {
					if (string.IsNullOrEmpty(submitSFXOverride)) {
						AudioManager.Instance.PlayOneShot("event:/ui/submit");
					} else {
						AudioManager.Instance.PlayOneShot(submitSFXOverride);
					}
				}
			} else {
				Shake();
			}
		}
	}

	/// <summary>
	/// Replays the submit pop, then, if the selectable has an image, paints the style's submit
	/// color and vibrates. OnSubmitTweenComplete later restores the normal colors.
	/// </summary>
	public virtual void Bounce () {
		transform.DOComplete();
		onSubmitTween.Goto(0, true);

		if (selectable.image == null) return;

		if (style == Style.Dark) {
			selectable.image.color = ColorManager.Instance.buttonDarkSubmitColor;
		} else if (style == Style.DarkBordered) {
			selectable.image.color = ColorManager.Instance.buttonDarkBorderedSubmitColor;
		} else {
			selectable.image.color = ColorManager.Instance.buttonSubmitColor;
		}

		UIManager.Instance.VibrateMasterPlayer(1, 1, 0.03f);
	}
	private void OnSubmitTweenComplete () {
		UpdateButtonColors();
	}

	// The three tweens built in Awake are never auto-killed, so they are killed with the button.
	private void OnDestroy () {
		transform.DOKill();
	}
}
