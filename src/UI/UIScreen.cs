using UnityEngine;

namespace LastLie.UI
{
    /// <summary>
    /// A UI element owned by <see cref="UIManager"/>. Subclasses build their widgets in
    /// <see cref="Build"/>, which is invoked once the root exists — by then
    /// <see cref="UI"/> is valid, so subclasses never touch the manager from constructors.
    /// </summary>
    public abstract class UIScreen
    {
        /// <summary>
        /// Always null until Create has run.
        /// </summary>
        public RectTransform Root { get; private set; }
        public bool Visible { get; private set; }
        protected CanvasGroup Group { get; private set; }
        protected UIManager UI { get; private set; }

        /// <summary>The chat surface the chat key focuses, if this screen has one.</summary>
        public virtual ChatWidget Chat => null;

        /// <summary>
        /// Must be called exactly once, before Show or Hide are used; the manager does this for
        /// every screen in Awake.
        /// </summary>
        public void Create(UIManager ui, Transform parent, string name)
        {
            UI = ui;
            Root = UIFactory.Stretch(UIFactory.Rect(parent, name));
            Group = Root.gameObject.AddComponent<CanvasGroup>();
            // Build runs while the root is still active, then the screen starts hidden, with
            // Visible false.
            Build();
            Root.gameObject.SetActive(false);
        }

        protected abstract void Build();

        protected virtual void OnShow() { }
        protected virtual void OnHide() { }

        /// <summary>Called every frame while visible.</summary>
        public virtual void Tick() { }

        public void Show()
        {
            // Repeated Show or Hide calls are no-ops, so OnShow and OnHide run once per actual
            // change.
            if (Visible) return;
            Visible = true;
            Root.gameObject.SetActive(true);
            // Input is turned on right away, before the fade-in finishes.
            Group.interactable = true;
            Group.blocksRaycasts = true;
            OnShow();
            UI.AnimateIn(this, Group);
        }

        public void Hide()
        {
            if (!Visible) return;
            Visible = false;
            // Input stops at once even though the root stays active until the fade-out ends.
            Group.interactable = false;
            Group.blocksRaycasts = false;
            OnHide();
            UI.AnimateOut(this, Group);
        }
    }
}
