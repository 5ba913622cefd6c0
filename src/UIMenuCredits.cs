/*
 * Closes the credits menu when UICancel goes down, after a short vibration of the master player
 * and followed by a back sound.
 */
using Rewired;
using UnityEngine;

public class UIMenuCredits : UIMenuBase
{
    void Update() {
        if(Singleton<UIManager>.Instance.GetButtonDownFromEventSystem("UICancel")) {
            Singleton<UIManager>.Instance.VibrateMasterPlayer(1, 1f, 0.03f);
            UIResponse_Close();
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/back");
        }
    }
}
