/*
 * Shows and edits the local player's appearance. Create builds a header with an avatar preview and
 * a Random button, then one row per CosmeticSlot value with back and forward buttons around the
 * slot's current name. Step and Randomize both pass a new look to Apply, which stores it on
 * ConnectionService and, once the session is spawned, also requests it from the session. Update
 * polls Current every frame and redraws the avatar and names, so a change shows whichever of the
 * two stores it reaches.
 */
using System;
using LastLie.Art;
using LastLie.Audio;
using LastLie.Gameplay;
using LastLie.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
	/// <summary>
	/// The player's look. The same panel serves wherever the player may change
	/// what they are wearing; the look is visible to everyone in the round.
	/// </summary>
	public class CustomizePanel : MonoBehaviour
	{
		private UIAvatar _avatar;
		/// <summary>
		/// Holds one label per slot, indexed by the slot's integer value, so every CosmeticSlot
		/// value has to lie in 0 to 4.
		/// </summary>
		private readonly TextMeshProUGUI[] _values = new TextMeshProUGUI[5];

		public static CustomizePanel Create(Transform parent, string title = "YOUR AGENT")
		{
			var panel = UIFactory.Card(parent, "Customize", UITheme.PanelGlass, 1.5f);
			var w = panel.gameObject.AddComponent<CustomizePanel>();
			UIFactory.VList(panel, 8f, 18);

			var header = UIFactory.Row(panel.transform, 64f, 14f);
			w._avatar = UIAvatar.Create(header, 60f);

			var titles = UIFactory.Rect(header, "Titles");
			UIFactory.VList(titles, 0f, 0);
			UIFactory.Layout(titles, flexibleW: 1f, minH: 60f);
			UIFactory.Layout(UIFactory.Text(titles, title, 15f, UITheme.TextDim,
				TextAlignmentOptions.MidlineLeft, FontStyles.Bold), minH: 24f);
			UIFactory.Layout(UIFactory.Text(titles, "Look is visible to everyone.", 15f,
				UITheme.TextFaint, TextAlignmentOptions.MidlineLeft), minH: 22f);
			UIFactory.Layout(UIFactory.Button(header, "Random", w.Randomize,
				ButtonStyle.Secondary, 40f), minW: 110f, minH: 40f);

			foreach (CosmeticSlot slot in Enum.GetValues(typeof(CosmeticSlot)))
			{
				var row = UIFactory.Row(panel.transform, 38f, 8f);
				UIFactory.Layout(UIFactory.Text(row, slot.ToString(), 17f, UITheme.TextDim,
					TextAlignmentOptions.MidlineLeft), minW: 110f, minH: 38f);

				var slotCapture = slot;
				UIFactory.Layout(UIFactory.Button(row, "<", () => w.Step(slotCapture, -1),
					ButtonStyle.Ghost, 36f), minW: 44f, minH: 36f);

				var value = UIFactory.Text(row, "", 17f, UITheme.Text,
					TextAlignmentOptions.Center, FontStyles.Bold);
				value.textWrappingMode = TextWrappingModes.NoWrap;
				UIFactory.Layout(value, flexibleW: 1f, minH: 36f);

				UIFactory.Layout(UIFactory.Button(row, ">", () => w.Step(slotCapture, 1),
					ButtonStyle.Ghost, 36f), minW: 44f, minH: 36f);

				w._values[(int)slot] = value;
			}
			return w;
		}

		/// <summary>
		/// The local player's look in a spawned session wins. Before that, the look kept on
		/// ConnectionService is used, and with neither, the default Appearance.
		/// </summary>
		private static Appearance Current
		{
			get
			{
				var session = GameSession.Instance;
				if (session != null && session.IsSpawned && session.TryGetLocal(out var me))
					return me.Look;
				return ConnectionService.Instance != null ? ConnectionService.Instance.LocalLook : default;
			}
		}

		private void Step(CosmeticSlot slot, int dir)
		{
			var look = Current;
			int count = CosmeticCatalog.Count(slot);
			// Adding count before the modulo keeps the sum non-negative, so stepping wraps both
			// ways. With 6 entries, 0 stepped back gives (0 - 1 + 6) % 6 = 5, and 5 stepped
			// forward gives 0.
			byte v = (byte)((look.Get(slot) + dir + count) % count);
			Apply(look.With(slot, v));
		}

		private void Randomize() => Apply(Appearance.Random(new System.Random()));

		private static void Apply(Appearance look)
		{
			AudioManager.Play(Sfx.Hover, 0f);
			if (ConnectionService.Instance != null) ConnectionService.Instance.LocalLook = look;
			var session = GameSession.Instance;
			if (session != null && session.IsSpawned) session.RequestAppearance(look);
		}

		private void Update()
		{
			var look = Current;
			// Colour index 1 is shown until a local player exists in a spawned session.
			int color = 1;
			var session = GameSession.Instance;
			if (session != null && session.IsSpawned && session.TryGetLocal(out var me))
				color = me.ColorIndex;
			_avatar.Set(look, color);

			foreach (CosmeticSlot slot in Enum.GetValues(typeof(CosmeticSlot)))
				_values[(int)slot].text = CosmeticCatalog.Name(slot, look.Get(slot));
		}
	}
}
