/*
 * Extends the base style for key-binding buttons. After the base recolor it overlays colors driven
 * by the UIButtonBinding's bindingState, and its Bounce pops and vibrates without the submit color
 * flash.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIButtonStyleBinding : UIButtonStyle {

	UIButtonBinding buttonBinding;

	public override void Awake () {
		base.Awake();
		buttonBinding = GetComponent<UIButtonBinding>();
	}


	public override void UpdateButtonColors () {
		base.UpdateButtonColors();
		
		if (selectable == null) return;
		if (!Application.isPlaying) return;
		if (buttonBinding != null) {
			// Selected while Listening gives the image the dark selected text color; unselected
			// while Missing hides the image with zero alpha. Other states keep the base colors.
			if (isSelected && buttonBinding.bindingState == UIButtonBinding.BindingState.Listening) {
                selectable.image.color = ColorManager.Instance.buttonDarkSelectedTextColor;
			} else if (!isSelected && buttonBinding.bindingState == UIButtonBinding.BindingState.Missing) {
				if (text != null) {
					text.color = ColorManager.Instance.buttonNormalSelectedColor;
				}
				selectable.image.color = new Color(1, 1, 1, 0);
			}
		}
	}

	public override void Bounce () {
		transform.DOComplete();
		onSubmitTween.Goto(0, true);

		if (selectable.image == null) return;

		UIManager.Instance.VibrateMasterPlayer(1, 1, 0.03f);
	}
}
