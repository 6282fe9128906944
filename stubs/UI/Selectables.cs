// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, Slider, Scrollbar and InputField (Unity UI package): interactable state and value logic; clicks and moves arrive through ExecuteEvents.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public enum Transition { None = 0 }

        [SerializeField] Transition m_Transition;
        [SerializeField] bool m_Interactable = true;

        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // False also when an enabled CanvasGroup on this object or a parent is not interactable.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // This walks every parent; Unity's Selectable stops at a CanvasGroup whose
            // ignoreParentGroups is set, and this loop makes no such check.
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                eventSystem.SetSelected(gameObject);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                Select();
            }
        }

        internal virtual void OnSelected() { }
        internal virtual void OnDeselected() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [SerializeField] UnityEvent m_OnClick = new UnityEvent();

        public UnityEvent onClick => m_OnClick ??= new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField] bool m_IsOn;
        [SerializeField] UnityEvent<bool> m_OnValueChanged = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged => m_OnValueChanged ??= new UnityEvent<bool>();
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>
        /// This only stores the value and notifies; Unity's Toggle also reports a change to its
        /// ToggleGroup, which can switch the other toggles off, and this stub has no group.
        /// </summary>
        void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable, IMoveHandler
    {
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] UnityEvent<float> m_OnValueChanged = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged => m_OnValueChanged ??= new UnityEvent<float>();

        // Changing the range or rounding re-clamps the value, notifying when it moves.
        public float minValue { get => m_MinValue; set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value, true); } } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value, true); } } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers != value) { m_WholeNumbers = value; Set(m_Value, true); } } }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        // Left and right step a tenth of the range (one for whole numbers), as a left-to-right slider does.
        public virtual void OnMove(AxisEventData eventData)
        {
            var step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
            // When the slider is not interactable, or the move is up or down, nothing happens
            // here; Unity's Slider hands such moves to Selectable's navigation instead.
            if (IsInteractable() && (eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right))
            {
                Set(m_Value + (eventData.moveDir == MoveDirection.Left ? -step : step), true);
            }
        }

        void Set(float input, bool notify)
        {
            var clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                clamped = Mathf.Round(clamped);
            }
            if (m_Value == clamped)
            {
                return;
            }
            m_Value = clamped;
            if (notify)
            {
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Scrollbar : Selectable { }

    public class InputField : Selectable
    {
        // The stand-in types only into TMP_InputField, so the legacy field never gains focus.
        public bool isFocused { get; private set; }
    }
}
