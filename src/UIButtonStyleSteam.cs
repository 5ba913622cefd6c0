/*
 * Makes the logo image follow the text color chosen by the base style.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UIButtonStyleSteam : UIButtonStyle {

    public Image logo;

	public override void UpdateButtonColors () {
		base.UpdateButtonColors();

		logo.color = text.color;
	}
}
