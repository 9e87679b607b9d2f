// Stand-in for UnityEngine's Canvas, CanvasGroup, RenderMode and TextAnchor: settings are kept as
// set; nothing is drawn, so there is nothing for a canvas to update.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }

        /// <summary>No-op: there is no layout or mesh to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Read by Selectable.IsInteractable; alpha and raycast blocking are only kept.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
