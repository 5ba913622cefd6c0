/*
 * Stores the power-up type an icon stands for and fires its Show or Hide animator trigger.
 */
using UnityEngine;

public class PowerupIcon : MonoBehaviour
{
    public PowerupType powerupType;
    public Animator anim;

    public void Show()
    {
        anim.SetTrigger("Show");
    }

    public void Hide()
    {
        anim.SetTrigger("Hide");
    }
}
