/*
 * Drives a hold-to-confirm prompt: Init picks controller or keyboard sprites and colours, SetFill
 * sets a target, and LateUpdate eases the child Fill image toward it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPromptHold : MonoBehaviour
{
    public Sprite borderButton;
    public Sprite borderKey;
    public Sprite fillButton;
    public Sprite fillKey;
    public Color colorButton;
    public Color colorKey;

    float targetFill;
    Image fill;

    public Animator anim;

    void Awake()
    {
        // Requires a child named "Fill" that has an Image.
        fill = transform.Find("Fill").GetComponent<Image>();
    }

    void OnEnable()
    {
        if (anim != null)
        anim.SetTrigger("Highlighted");
    }

    public void Init(bool isController)
    {
        if (isController)
        {
            GetComponent<Image>().sprite = borderButton;
            GetComponent<Image>().color = colorButton;
            fill.sprite = fillButton;
        }
        else
        {
            GetComponent<Image>().sprite = borderKey;
            GetComponent<Image>().color = colorKey;
            fill.sprite = fillKey;
        }
    }

    void LateUpdate()
    {
        // Moves a fixed share of the remaining gap each rendered frame: with fixedDeltaTime 0.02
        // the factor is 0.3, so the fill covers 30% of the distance per frame, and its speed
        // depends on frame rate.
        fill.fillAmount = Mathf.Lerp(fill.fillAmount, targetFill, Time.fixedDeltaTime * 15);
    }

    public void SetFill(float fillAmt)
    {
        // Highlighted fires only when a hold begins from an empty target, not on every update of
        // the fill.
        if (targetFill == 0 && fillAmt > 0 && anim != null) anim.SetTrigger("Highlighted");
        targetFill = fillAmt;
    }
}
