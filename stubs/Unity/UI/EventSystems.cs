// Stand-in for UnityEngine.EventSystems: UIBehaviour, the EventSystem's current selection, the
// handler interfaces and the event data handlers receive. No pointer or keyboard reaches them here:
// the game and tests call handlers (and UnityEvents) directly.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component. OnEnable/OnDisable are engine messages, as in Unity.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current { get; set; }

        private GameObject _selected;

        public GameObject currentSelectedGameObject => _selected;

        protected override void OnEnable()
        {
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }

        /// <summary>Moves the selection, telling the old object it was deselected and the new one it was selected.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer = null)
        {
            if (selected == _selected) return;
            var old = _selected;
            _selected = selected;
            pointer ??= new BaseEventData(this);
            if (old != null) old.GetComponent<IDeselectHandler>()?.OnDeselect(pointer);
            if (selected != null) selected.GetComponent<ISelectHandler>()?.OnSelect(pointer);
        }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }
}
