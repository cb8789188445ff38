// Stand-in for UnityEngine.UI (Unity can't run here): only what the project calls. Nothing is
// drawn; values and events behave as in Unity.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour, IPointerClickHandler
    {
        [field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new();

        /// <summary>
        /// A click invokes onClick.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            onClick.Invoke();
        }

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Toggle : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new();

        /// <summary>
        /// Setting a different value raises onValueChanged; the same value does nothing.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// A click flips isOn.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            isOn = !isOn;
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    /// <summary>
    /// Value kept within [minValue, maxValue]; a change raises onValueChanged.
    /// </summary>
    public class Slider : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1;
        [SerializeField] private float m_Value;
        [field: SerializeField] public SliderEvent onValueChanged { get; set; } = new();

        public float value
        {
            get { return m_Value; }
            set
            {
                Set(value);
            }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        /// <summary>
        /// Stands in for pressing on the slider's track (there is no layout here): a click at
        /// position.x = X puts the value at X percent of the range, as a user moving the handle
        /// would.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            value = m_MinValue + (m_MaxValue - m_MinValue) * Mathf.Clamp01(eventData.position.x / 100);
        }

        private void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            onValueChanged.Invoke(v);
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
    }

    /// <summary>
    /// Value in [0, 1]; a change raises onValueChanged.
    /// </summary>
    public class Scrollbar : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private float m_Value;
        [field: SerializeField] public ScrollEvent onValueChanged { get; set; } = new();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v)
                {
                    return;
                }
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// Stands in for dragging the handle (there is no layout here): a click at
        /// position.x = X puts the value at X percent.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            value = eventData.position.x / 100;
        }

        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }
    }

    /// <summary>
    /// Scroll position; with a verticalScrollbar, the position is the scrollbar's value.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] private float m_VerticalPosition = 1;
        [field: SerializeField] public Scrollbar verticalScrollbar { get; set; }

        /// <summary>
        /// 1 is the top, 0 the bottom.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get { return verticalScrollbar != null ? verticalScrollbar.value : m_VerticalPosition; }
            set
            {
                m_VerticalPosition = value;
                if (verticalScrollbar != null)
                {
                    verticalScrollbar.value = value;
                }
            }
        }
    }

    /// <summary>
    /// Base of drawn UI elements: a colour, white by default.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        [field: SerializeField] public Sprite sprite { get; set; }
    }
}
