// Stand-in for uGUI's interactive components (UnityEngine.UI): Selectable, Button, Slider and
// ScrollRect. They keep their state and raise their events when driven from code; nothing is drawn
// and no pointer reaches them.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// Interactable, and no enabled CanvasGroup above it has interaction turned off.
        /// </summary>
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                if (!group.interactable) return false;
            }
            return true;
        }

        /// <summary>Makes this the EventSystem's selected object.</summary>
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A click: runs onClick if the button is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float _min, _max = 1f, _value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Changing a bound clamps the value into the new range (reporting a change).</summary>
        public float minValue { get => _min; set { _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { _max = value; Set(_value, true); } }
        public float value { get => _value; set => Set(value, true); }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>Clamps; onValueChanged only for a real change.</summary>
        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, _min, _max);
            if (v == _value) return;
            _value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;

        /// <summary>Kept as set (1 = top, 0 = bottom): there is no content size to scroll over.</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}
