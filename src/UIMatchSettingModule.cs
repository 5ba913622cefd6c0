/*
 * Base for one panel of the match settings screen. Enable shows the panel, restores the last or
 * initial selection and fades its CanvasGroup in. Disable hides it and records what was selected,
 * so the next Enable returns there. In demo mode, Enable also locks each CanvasGroup listed in
 * lockedButtonsInDemo. The subclasses in this document override both methods and call the base
 * versions first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class UIMatchSettingModule : MonoBehaviour
{
    public enum MatchSetting
    {
        GameMode,
        Teams,
        BotDifficulty,
        Rules,
        Modifiers,
    }

    public MatchSetting matchSetting;

    public Canvas canvas;
    public GameObject initialSelection;

    private GameObject lastSelection;

    public CanvasGroup[] lockedButtonsInDemo;

    public virtual void Enable() {
        this.gameObject.SetActive(true);

        if(lastSelection == null) {
            Singleton<UIManager>.Instance.SetSelectedGameObject(initialSelection);
        }
        else {
            Singleton<UIManager>.Instance.SetSelectedGameObject(lastSelection);
        }

        // Needs a CanvasGroup on this same GameObject. The fade starts from 0.2 rather than 0, so
        // the panel is faintly visible at once and reaches full opacity after 0.3 seconds.
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.2f;
        canvasGroup.DOFade(1f, 0.3f).SetEase(Ease.OutCubic);

        if(Singleton<SettingsManager>.Instance.demoMode) {
            for(int i = 0; i < lockedButtonsInDemo.Length; i++) {
                lockedButtonsInDemo[i].alpha = 0.33f;
                // Each locked entry must have a Selectable on or under it and a child named
                // Padlock. Only the first Selectable found is made non-interactable.
                lockedButtonsInDemo[i].transform.GetComponentInChildren<Selectable>().interactable = false;
                lockedButtonsInDemo[i].transform.Find("Padlock").gameObject.SetActive(true);
            }
        }
    }

    public virtual void Disable() {
        this.gameObject.SetActive(false);

        // Remember this GameObject if it's currently selected
        if(Singleton<UIManager>.Instance.eventSystem != null) {
            lastSelection = Singleton<UIManager>.Instance.eventSystem.currentSelectedGameObject;
        }
    }
}
