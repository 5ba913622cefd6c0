/*
 * Base class for the game's menus that tracks which UI element is selected, so a menu can be
 * suspended and later resumed with the same element selected. Init and Resume clear the selection
 * and then pick lastSelection, falling back to initialSelection. Suspend records the current
 * selection, and Cleanup forgets it. UIResponse_Close asks UIManager to remove the menu as an
 * overlay or to pop the menu stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using Rewired;
using I2.Loc;

public class UIMenuBase : MonoBehaviour
{
    public enum MenuType
    {
        None,
        Main,
        Options,
        Lobby,
        MatchSettings,
        /// <summary>
        /// Explicit values skip 5 and 14, so serialized enum values stay fixed; adding
        /// entries in the middle would shift them.
        /// </summary>
        Pause = 6,
        RoundTitles,
        RoundEnd,
        MatchEnd,
        Instructions,
        Credits,
        Splash,
        /// <summary>
        /// Implicit numbering continues from Pause = 6, so this value is 13.
        /// </summary>
        Alert,
        Unlocked = 15,
    }
    public MenuType MenuID;
    public GameObject initialSelection;
    public GameObject lastSelection;
    public ButtonPrompt[] masterButtonPrompts;
    protected RectTransform wrapper;

    IEnumerator currentAnim;
    

    public virtual void Setup() {
        // Needs a child named Wrapper with a RectTransform. ZoomInWrapper does nothing while
        // wrapper is null.
        wrapper = transform.Find("Wrapper").GetComponent<RectTransform>();
    }

    public virtual void Init() {
        if(Singleton<UIManager>.Instance.eventSystem != null) {
            // Clearing first makes the selection below a change from null, even when it names the
            // object that was already selected.
            Singleton<UIManager>.Instance.eventSystem.SetSelectedGameObject(null);
        }

        if(lastSelection != null) {
            Singleton<UIManager>.Instance.SetSelectedGameObject(lastSelection);
        }
        else if(initialSelection != null) {
            Singleton<UIManager>.Instance.SetSelectedGameObject(initialSelection);
        }

        UpdateMasterButtonPrompts();
    }

    public virtual void UpdateMasterButtonPrompts() {
        if(masterButtonPrompts != null) {
            Rewired.Player masterPlayer = Singleton<UIManager>.Instance.GetCurrentMasterPlayer();
            // Without a master player, the prompts keep whatever setup they had before.
            if(masterPlayer != null) {
                for(int i = 0; i < masterButtonPrompts.Length; i++) {
                    masterButtonPrompts[i].Init(masterPlayer);
                }
            }
        }
    }

    protected virtual void ZoomInWrapper() {
        if(wrapper != null) {
            wrapper.localScale = Vector3.one;
            // Because of From, the wrapper grows from 0.9 to full scale over 0.1 seconds.
            wrapper.DOScale(0.9f, 0.1f).From();
        }
    }

    public virtual void Suspend() {
        if(Singleton<UIManager>.Instance.eventSystem != null) {
            lastSelection = Singleton<UIManager>.Instance.eventSystem.currentSelectedGameObject;
        }
    }
    public virtual void Resume() {
        if(Singleton<UIManager>.Instance.eventSystem != null) {
            Singleton<UIManager>.Instance.eventSystem.SetSelectedGameObject(null);
        }
        
        if(lastSelection != null) {
            Singleton<UIManager>.Instance.SetSelectedGameObject(lastSelection);
        }
        else if(initialSelection != null) {
            Singleton<UIManager>.Instance.SetSelectedGameObject(initialSelection);
        }
    }

    public virtual void Cleanup() {
        Singleton<UIManager>.Instance.SetSelectedGameObject(null);
        // Forgetting lastSelection makes the next Init or Resume start from initialSelection.
        lastSelection = null;
    }

    public virtual void UIResponse_Close() {
        // A menu that is neither an overlay nor known to UIManager as a menu stays open.
        if(Singleton<UIManager>.Instance.IsOverlayMenu(this)) {
            Singleton<UIManager>.Instance.RemoveOverlayMenu(this);
        }
        else {
            if(Singleton<UIManager>.Instance.IsMenu(this)) {
                Singleton<UIManager>.Instance.PopMenu();
            }
        }
    }
}
