/*
 * Controls a selector arrow's child Image. The arrow is shown at alpha 1 when enabled and 0.25
 * when disabled, is hidden by deactivating its object, and can be nudged sideways with a DOTween
 * animation. Start caches the image and its resting local position. A nudge snaps back to that
 * position and then tweens from 20 units to one side back to it over 0.2 s.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIArrow : MonoBehaviour
{
    private Image image;
    public static Color colorDisabled = Color.black;
    public static Color colorEnabled = Color.white;
    private Vector2 startPos;

    private void Start()
    {
        if (image == null)
        {
            image = GetComponentInChildren<Image>();
        }

        startPos = GetRect().localPosition;
    }

    public void SetEnabled(bool enabled)
    {
        // The lazy lookup lets SetEnabled work before Start has run; if no child Image exists, the
        // call does nothing.
        if (image == null)
        {
            image = GetComponentInChildren<Image>();
            if (image == null)
            {
                return;
            }
        }

        if (enabled)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
        }
        else
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0.25f);
        }
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public RectTransform GetRect()
    {
        if (image == null)
        {
            return null;
        }

        return image.rectTransform;
    }

    public void NudgeLeft()
    {
        GetRect().localPosition = startPos;
        // From() makes the tween start at the offset and end at the current position, moving from
        // startPos.x - 20 back to startPos.x.
        GetRect().DOLocalMoveX(startPos.x - 20, 0.2f).From();
    }

    public void NudgeRight()
    {
        GetRect().localPosition = startPos;
        GetRect().DOLocalMoveX(startPos.x + 20, 0.2f).From();
    }
}
