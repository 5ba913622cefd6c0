using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One key of the keyboard controls in the options. Submit makes it listen; the next key that goes
/// down is written into the game options' key bindings for its action, applied to the Rewired
/// keyboard maps and saved. A key taken from another gameplay action leaves that action unbound,
/// which its button shows as Missing. Menu keys may share keys with gameplay and with each other
/// (the defaults do), and are never emptied here: ApplyKeyBindings reads an empty UIRestore as an
/// old save and seeds the menu keys from Throw and Swipe.
/// </summary>
public class UIButtonBinding : Selectable, ISubmitHandler
{
    public enum BindingState
    {
        Bound,
        Listening,
        Missing
    }

    /// <summary>
    /// The KeyBindings fields, in the order of KeyBindings.
    /// </summary>
    public enum KeyAction
    {
        MoveUp,
        MoveDown,
        MoveLeft,
        MoveRight,
        Dash,
        Swipe,
        Throw,
        Back,
        UISubmit,
        UICancel,
        UITabLeft,
        UITabRight,
        UIRestore
    }

    public KeyAction action;

    /// <summary>
    /// Edits GameOptions.keyboardTwoBindings instead of keyboardOneBindings.
    /// </summary>
    public bool keyboardTwo;

    /// <summary>
    /// Shows the bound key. When empty, the last TextMeshProUGUI below the button is used (the
    /// first is the action's name, which UIButtonStyle colours).
    /// </summary>
    public TextMeshProUGUI keyLabel;

    public BindingState bindingState;

    private UIButtonStyle style;

    // The frame listening began: the key that submitted is still down then and is not taken.
    private int listenStartFrame;

    private bool navigationWasOn;

    private static readonly KeyCode[] allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

    protected override void Awake()
    {
        base.Awake();
        style = GetComponent<UIButtonStyle>();
        if (keyLabel == null)
        {
            TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>(true);
            if (texts.Length > 0)
            {
                keyLabel = texts[texts.Length - 1];
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Refresh();
    }

    protected override void OnDisable()
    {
        if (bindingState == BindingState.Listening)
        {
            StopListening();
        }
        base.OnDisable();
    }

    public virtual void OnSubmit(BaseEventData eventData)
    {
        if (!IsActive() || !IsInteractable() || bindingState == BindingState.Listening)
        {
            return;
        }

        bindingState = BindingState.Listening;
        listenStartFrame = Time.frameCount;
        if (keyLabel != null)
        {
            keyLabel.text = "...";
        }
        // While it listens, the keys must not move the selection or press buttons.
        EventSystem eventSystem = Singleton<UIManager>.Instance.eventSystem;
        if (eventSystem != null)
        {
            navigationWasOn = eventSystem.sendNavigationEvents;
            eventSystem.sendNavigationEvents = false;
        }
        UpdateStyle();
    }

    private void Update()
    {
        if (bindingState != BindingState.Listening || Time.frameCount == listenStartFrame)
        {
            return;
        }

        for (int i = 0; i < allKeys.Length; i++)
        {
            if (allKeys[i] != KeyCode.None && Input.GetKeyDown(allKeys[i]))
            {
                Bind(allKeys[i]);
                return;
            }
        }
    }

    private void Bind(KeyCode key)
    {
        KeyBindings keyBindings = GetKeyBindings();

        // A gameplay key leaves any other gameplay action of this keyboard.
        if (!IsMenuAction(action))
        {
            foreach (KeyAction other in Enum.GetValues(typeof(KeyAction)))
            {
                if (other != action && !IsMenuAction(other) && GetKey(keyBindings, other) == key)
                {
                    SetKey(keyBindings, other, KeyCode.None);
                }
            }
        }
        SetKey(keyBindings, action, key);
        keyBindings.useCustomBindings = true;

        StopListening();

        Singleton<SettingsManager>.Instance.ApplyKeyBindings();
        Singleton<SettingsManager>.Instance.SaveOptions(null);

        // ApplyKeyBindings may fill empty menu keys, and other buttons may have lost their key.
        foreach (UIButtonBinding binding in FindObjectsOfType<UIButtonBinding>())
        {
            binding.Refresh();
        }

        Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/submit");
        if (style != null)
        {
            style.Bounce();
        }
    }

    private void StopListening()
    {
        EventSystem eventSystem = Singleton<UIManager>.Instance.eventSystem;
        if (eventSystem != null)
        {
            eventSystem.sendNavigationEvents = navigationWasOn;
        }
        bindingState = BindingState.Bound;
        Refresh();
    }

    /// <summary>
    /// Shows the stored key, or Missing when the action has none. Does nothing while listening.
    /// </summary>
    public void Refresh()
    {
        if (bindingState == BindingState.Listening)
        {
            return;
        }
        KeyCode key = GetKey(GetKeyBindings(), action);
        bindingState = key == KeyCode.None ? BindingState.Missing : BindingState.Bound;
        if (keyLabel != null)
        {
            keyLabel.text = key == KeyCode.None ? "-" : key.ToString();
        }
        UpdateStyle();
    }

    private void UpdateStyle()
    {
        if (style != null)
        {
            style.UpdateButtonColors();
        }
    }

    private KeyBindings GetKeyBindings()
    {
        GameOptions options = Singleton<SettingsManager>.Instance.GameOptions;
        return keyboardTwo ? options.keyboardTwoBindings : options.keyboardOneBindings;
    }

    private static bool IsMenuAction(KeyAction keyAction)
    {
        return keyAction >= KeyAction.UISubmit;
    }

    private static KeyCode GetKey(KeyBindings keyBindings, KeyAction keyAction)
    {
        switch (keyAction)
        {
            case KeyAction.MoveUp: return keyBindings.MoveUp;
            case KeyAction.MoveDown: return keyBindings.MoveDown;
            case KeyAction.MoveLeft: return keyBindings.MoveLeft;
            case KeyAction.MoveRight: return keyBindings.MoveRight;
            case KeyAction.Dash: return keyBindings.Dash;
            case KeyAction.Swipe: return keyBindings.Swipe;
            case KeyAction.Throw: return keyBindings.Throw;
            case KeyAction.Back: return keyBindings.Back;
            case KeyAction.UISubmit: return keyBindings.UISubmit;
            case KeyAction.UICancel: return keyBindings.UICancel;
            case KeyAction.UITabLeft: return keyBindings.UITabLeft;
            case KeyAction.UITabRight: return keyBindings.UITabRight;
            default: return keyBindings.UIRestore;
        }
    }

    private static void SetKey(KeyBindings keyBindings, KeyAction keyAction, KeyCode key)
    {
        switch (keyAction)
        {
            case KeyAction.MoveUp: keyBindings.MoveUp = key; break;
            case KeyAction.MoveDown: keyBindings.MoveDown = key; break;
            case KeyAction.MoveLeft: keyBindings.MoveLeft = key; break;
            case KeyAction.MoveRight: keyBindings.MoveRight = key; break;
            case KeyAction.Dash: keyBindings.Dash = key; break;
            case KeyAction.Swipe: keyBindings.Swipe = key; break;
            case KeyAction.Throw: keyBindings.Throw = key; break;
            case KeyAction.Back: keyBindings.Back = key; break;
            case KeyAction.UISubmit: keyBindings.UISubmit = key; break;
            case KeyAction.UICancel: keyBindings.UICancel = key; break;
            case KeyAction.UITabLeft: keyBindings.UITabLeft = key; break;
            case KeyAction.UITabRight: keyBindings.UITabRight = key; break;
            default: keyBindings.UIRestore = key; break;
        }
    }
}
