using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A menu option whose value steps left and right within its range (volumes, language, match
/// settings). Up and down navigate as a normal button. Each change is shown on the label and sent
/// to onValueChanged, which the scene wires to the setting it changes.
/// </summary>
public class UISliderButton : Selectable, ISubmitHandler
{
    /// <summary>
    /// The scene's calls, each given the new value (Unity serializes this as a UnityEvent with an
    /// int argument).
    /// </summary>
    [Serializable]
    public class SliderEvent
    {
        [SerializeField]
        private List<Action<int>> m_Calls = new List<Action<int>>();

        public void AddListener(Action<int> call)
        {
            m_Calls.Add(call);
        }

        public void Invoke(int value)
        {
            // A copy, so a call may change the listeners.
            Action<int>[] calls = m_Calls.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                calls[i](value);
            }
        }
    }

    /// <summary>
    /// Shows the text of the current value.
    /// </summary>
    public TextMeshProUGUI label;

    /// <summary>
    /// One entry per value from minValue up; they set the range when given. This class shows them
    /// as I2 terms, UISliderButtonNoLocalization as they are. Without them the number is shown.
    /// </summary>
    public string[] labels;

    public int minValue = 0;
    public int maxValue = 1;
    public int value;

    /// <summary>
    /// Stepping past either end goes round to the other end instead of shaking.
    /// </summary>
    public bool wrap;

    /// <summary>
    /// Submit steps the value up (and round), as for on/off options. Without it submit does
    /// nothing here and UIButtonStyle skips its submit feedback.
    /// </summary>
    public bool allowOnSubmit;

    public SliderEvent onValueChanged = new SliderEvent();

    protected UIButtonStyle style;

    public int MaxValue
    {
        get
        {
            if (labels != null && labels.Length > 0)
            {
                return minValue + labels.Length - 1;
            }
            return maxValue;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        style = GetComponent<UIButtonStyle>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateLabel();
    }

    /// <summary>
    /// Sets the value a menu reads from the settings when it opens. notify also sends it to
    /// onValueChanged.
    /// </summary>
    public void SetValue(int newValue, bool notify = false)
    {
        value = Mathf.Clamp(newValue, minValue, MaxValue);
        UpdateLabel();
        if (style != null)
        {
            style.UpdateButtonColors();
        }
        if (notify)
        {
            onValueChanged.Invoke(value);
        }
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (eventData.moveDir == MoveDirection.Left)
        {
            Step(-1, wrap, false);
        }
        else if (eventData.moveDir == MoveDirection.Right)
        {
            Step(1, wrap, false);
        }
        else
        {
            base.OnMove(eventData);
        }
    }

    /// <summary>
    /// UIButtonStyle on the same object gives the bounce and the slider sound for a submit.
    /// </summary>
    public virtual void OnSubmit(BaseEventData eventData)
    {
        if (!allowOnSubmit || !IsActive() || !IsInteractable())
        {
            return;
        }
        Step(1, true, true);
    }

    /// <summary>
    /// A step that cannot be taken (not interactable, or at an end without wrap) shakes the button.
    /// </summary>
    protected void Step(int direction, bool canWrap, bool fromSubmit)
    {
        if (!IsInteractable())
        {
            if (style != null)
            {
                style.Shake();
            }
            return;
        }

        int newValue = value + direction;
        if (newValue > MaxValue || newValue < minValue)
        {
            if (!canWrap)
            {
                if (style != null)
                {
                    style.Shake();
                }
                return;
            }
            newValue = newValue > MaxValue ? minValue : MaxValue;
        }
        if (newValue == value)
        {
            return;
        }

        value = newValue;
        UpdateLabel();
        onValueChanged.Invoke(value);

        if (style != null)
        {
            style.UpdateButtonColors();
            if (!fromSubmit)
            {
                style.OnValueChanged();
            }
        }
        if (!fromSubmit)
        {
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/slider");
        }
    }

    public virtual void UpdateLabel()
    {
        if (label == null)
        {
            return;
        }
        string term = GetLabelEntry();
        if (term == null)
        {
            label.text = value.ToString();
        }
        else
        {
            // A term missing from the language source shows as it is.
            label.text = LocalizationManager.GetTranslation(term) ?? term;
        }
    }

    /// <summary>
    /// The labels entry of the current value, or null when there is none.
    /// </summary>
    protected string GetLabelEntry()
    {
        int index = value - minValue;
        if (labels == null || index < 0 || index >= labels.Length)
        {
            return null;
        }
        return labels[index];
    }
}
