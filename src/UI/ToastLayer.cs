/*
 * Shows up to four short notices stacked at the top centre of the screen. Show builds a panel with
 * a coloured strip and the message, sizes it to the text and queues it. Tick fades each toast in
 * and out and destroys it when its life runs out. Tick has to be called repeatedly: alpha is only
 * ever set there, so without it toasts stay invisible and are never removed.
 */
using LastLie.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
	/// <summary>
	/// A stack of short status notices.
	///
	/// Owned by UIManager rather than by any one screen, so a notice survives
	/// the screen being swapped underneath it.
	/// </summary>
	public class ToastLayer
	{
		private class Toast
		{
			public RectTransform Rect;
			public CanvasGroup Group;
			public float Born;
			public float Life;
		}

		private const int MaxToasts = 4;

		private readonly RectTransform _root;
		private readonly System.Collections.Generic.List<Toast> _toasts = new System.Collections.Generic.List<Toast>();

		public ToastLayer(UIManager ui, Transform parent)
		{
			_root = UIFactory.Rect(parent, "Toasts");
			// Top centre.
			UIFactory.Place(_root, new Vector2(.5f, 1), new Vector2(.5f, 1),
				new Vector2(0, -170), new Vector2(760, 400));
			var vlg = UIFactory.VList(_root, 8f, 0, TextAnchor.UpperCenter);
			// Children keep their own preferred width instead of the 760-unit layer width, so each
			// toast is only as wide as its message.
			vlg.childForceExpandWidth = false;
			vlg.childControlWidth = true;

			// Never in the way of a click.
			var cg = _root.gameObject.AddComponent<CanvasGroup>();
			cg.blocksRaycasts = false;
			cg.interactable = false;
		}

		public void Show(string message, ToastStyle style, float seconds = 3.5f)
		{
			if (string.IsNullOrEmpty(message)) return;

			Color accent;
			switch (style)
			{
				case ToastStyle.Success: accent = UITheme.Success; break;
				case ToastStyle.Warning: accent = UITheme.Warning; break;
				case ToastStyle.Danger: accent = UITheme.Liar; break;
				default: accent = UITheme.Accent; break;
			}

			var panel = UIFactory.Panel(_root, "Toast", UITheme.Panel,
				radius: UIFactory.RoundedSmall, borderWidth: 0.6f);
			panel.raycastTarget = false;
			var hlg = UIFactory.HList(panel, 12f, 0, TextAnchor.MiddleLeft);
			hlg.padding = new RectOffset(14, 22, 12, 12);

			// Coloured strip at the left edge.
			var accentBar = UIFactory.Panel(panel.transform, "Accent", accent, UIFactory.RoundedSmall, 3f);
			UIFactory.Layout(accentBar, minW: 5f, minH: 26f);

			var text = UIFactory.Text(panel.transform, message, 21f, UITheme.Text,
				TextAlignmentOptions.MidlineLeft);
			text.textWrappingMode = TextWrappingModes.Normal;
			var textLE = UIFactory.Layout(text);
			// The width is the measured width plus 4, capped at 680. A message measuring 300 gets
			// 304; one measuring 1200 gets 680 and wraps onto more lines.
			textLE.preferredWidth = UnityEngine.Mathf.Min(680f, text.GetPreferredValues(message, 10000, 40f).x + 4f);

			// Shrink to the message.
			var fitter = panel.gameObject.AddComponent<ContentSizeFitter>();
			fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			var cg = panel.gameObject.AddComponent<CanvasGroup>();
			// The toast starts invisible until Tick raises its alpha.
			cg.alpha = 0;

			_toasts.Add(new Toast { Rect = panel.rectTransform, Group = cg, Born = Time.unscaledTime, Life = seconds });
			// Adding a fifth toast destroys the oldest one, at index 0.
			while (_toasts.Count > MaxToasts)
			{
				Object.Destroy(_toasts[0].Rect.gameObject);
				_toasts.RemoveAt(0);
			}
		}

		/// <summary>Driven from <see cref="UIManager"/>; toasts outlive any one screen.</summary>
		public void Tick()
		{
			// Unscaled time keeps toasts fading and expiring while Time.timeScale is 0.
			float now = Time.unscaledTime;
			// Walking backwards lets RemoveAt drop an entry without skipping the next one.
			for (int i = _toasts.Count - 1; i >= 0; i--)
			{
				var t = _toasts[i];
				float age = now - t.Born;
				// Alpha is a fade-in over 0.2 s multiplied by a fade-out over the last 0.4 s. With
				// Life 3.5, age 0.1 gives 0.5 and age 3.3 gives 0.5; a life under 0.4 s never
				// reaches full alpha.
				float a = Mathf.Min(1f, age / 0.2f) * Mathf.Clamp01((t.Life - age) / 0.4f);
				t.Group.alpha = a;
				if (age >= t.Life)
				{
					Object.Destroy(t.Rect.gameObject);
					_toasts.RemoveAt(i);
				}
			}
		}
	}
}
