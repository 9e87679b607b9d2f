using LastLie.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LastLie.UI
{
    /// <summary>Adds hover feel to a Button: a scale tween toward a hover scale and back,
    /// and a hover sound. Attach to any interactable button.</summary>
    public class UIButtonFx : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        Selectable _selectable;
        float _target = 1f;

        void Awake() => _selectable = GetComponent<Selectable>();

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Disabled buttons neither grow nor play the hover sound; without a Selectable every
            // hover counts.
            if (_selectable != null && !_selectable.IsInteractable()) return;
            _target = 1.035f;
            AudioManager.Play(Sfx.Hover, 0f);
        }

        public void OnPointerExit(PointerEventData eventData) => _target = 1f;

        /// <summary>
        /// Resets instantly so a button hidden while hovered does not reappear enlarged.
        /// </summary>
        void OnDisable() { _target = 1f; transform.localScale = Vector3.one; }

        void Update()
        {
            // Unscaled time keeps the tween running while the game is paused; at 0.6 per second
            // the 0.035 grow takes about 0.06 s.
            float v = Mathf.MoveTowards(transform.localScale.x, _target, Time.unscaledDeltaTime * 0.6f);
            transform.localScale = new Vector3(v, v, 1f);
        }
    }
}
