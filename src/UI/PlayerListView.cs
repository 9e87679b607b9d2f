/*
 * Draws the session roster as rows of avatar disc, name and optional status text. Update binds to
 * whichever GameSession is current and subscribes MarkDirty to its RosterChanged event. It then
 * rebuilds every row from scratch, at most once per frame, whenever the list is marked dirty. The
 * status text comes from the StatusOf callback supplied by the owning screen.
 */
using System;
using LastLie.Data;
using LastLie.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
	/// <summary>
	/// The roster as a full-width table, one row per player, with an optional
	/// status column.
	///
	/// The avatar disc is the one concession to personality a list allows; it
	/// is what makes a row recognisable at a glance.
	/// </summary>
	public class PlayerListView : MonoBehaviour
	{
		public Func<PlayerInfo, string> StatusOf;

		public float rowHeight = 40f;
		public float fontSize = 20f;
		public float statusWidth = 150f;

		public static PlayerListView Create(Transform parent, Func<PlayerInfo, string> statusOf,
			float rowHeight = 40f, float fontSize = 20f, float statusWidth = 150f)
		{
			var content = UIFactory.Rect(parent, "Players");
			UIFactory.VList(content, 6f, 0, TextAnchor.UpperLeft);
			UIFactory.FitVertical(content);
			var w = content.gameObject.AddComponent<PlayerListView>();
			w._content = content;
			w.StatusOf = statusOf;
			w.rowHeight = rowHeight;
			w.fontSize = fontSize;
			w.statusWidth = statusWidth;
			return w;
		}

		private RectTransform _content;
		private GameSession _bound;
		private bool _dirty = true;

		/// <summary>Ask for a rebuild at the next frame — cheaper than one per event.</summary>
		public void MarkDirty() => _dirty = true;

		private void Update()
		{
			var session = GameSession.Instance;
			// When a session appears, vanishes or is replaced, the subscription moves over and a
			// rebuild is forced. OnDisable clears the binding, so re-enabling subscribes again
			// here.
			if (session != _bound)
			{
				if (_bound != null) _bound.RosterChanged -= MarkDirty;
				_bound = session;
				if (_bound != null) _bound.RosterChanged += MarkDirty;
				_dirty = true;
			}
			if (_dirty) Rebuild();
		}

		private void OnDisable()
		{
			if (_bound != null) _bound.RosterChanged -= MarkDirty;
			_bound = null;
		}

		private void Rebuild()
		{
			// The flag is cleared before building, so a RosterChanged raised during the build
			// queues another rebuild for the next frame.
			_dirty = false;
			UIFactory.Clear(_content);

			var session = GameSession.Instance;
			// With no session the old rows are already cleared, so the list stays empty.
			if (session == null) return;
			// Without a NetworkManager the local id falls back to 0, which decides the highlighted
			// row and the "(you)" tag.
			ulong me = session.NetworkManager != null ? session.NetworkManager.LocalClientId : 0;

			foreach (var p in session.Players)
			{
				var row = UIFactory.Panel(_content, "Row",
					p.ClientId == me ? UITheme.PanelLight : UITheme.WithAlpha(UITheme.Field, 0.55f),
					radius: UIFactory.RoundedSmall, borderWidth: 0.7f);
				var hlg = UIFactory.HList(row, 10f, 0, TextAnchor.MiddleLeft);
				hlg.padding = new RectOffset(6, 12, 0, 0);
				UIFactory.Layout(row, minH: rowHeight);

				// Avatar disc — the one place this screen gets playful.
				var avatar = UIAvatar.Create(row.transform, rowHeight * 0.82f);
				// A dead or disconnected player gets a dimmed disc.
				avatar.Set(p.Look, p.ColorIndex, dim: !p.IsAlive || !p.IsConnected);

				string name = p.Name.ToString();
				if (p.ClientId == me) name += "  <color=#7f8a9c>(you)</color>";
				var nameLabel = UIFactory.Text(row.transform, name, fontSize,
					p.IsConnected ? UITheme.Text : UITheme.TextFaint,
					TextAlignmentOptions.MidlineLeft);
				nameLabel.richText = true;
				nameLabel.textWrappingMode = TextWrappingModes.NoWrap;
				nameLabel.overflowMode = TextOverflowModes.Ellipsis;
				UIFactory.Layout(nameLabel, flexibleW: 1f, minH: rowHeight);

				// Disconnection overrides the callback. A missing callback or a null result leaves
				// the status empty.
				string status = p.IsConnected ? StatusOf?.Invoke(p) ?? "" : "<color=#FFC740>DISCONNECTED</color>";
				var statusLabel = UIFactory.Text(row.transform, status, fontSize * 0.75f,
					UITheme.TextDim, TextAlignmentOptions.MidlineRight, FontStyles.Bold);
				statusLabel.richText = true;
				statusLabel.textWrappingMode = TextWrappingModes.NoWrap;
				// An empty status takes no width, which leaves the full row to the flexible name
				// label.
				UIFactory.Layout(statusLabel, minW: string.IsNullOrEmpty(status) ? 0f : statusWidth,
					minH: rowHeight);
			}
		}
	}
}
