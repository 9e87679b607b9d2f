using LastLie.Audio;
using LastLie.Gameplay;
using LastLie.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
	/// <summary>
	/// The table chat as a visible panel. All chat rules live in
	/// <see cref="ChatService"/>; this is only its face: history and an input line.
	/// </summary>
	public class ChatWidget : MonoBehaviour
	{
		private RectTransform _content;
		private ScrollRect _scroll;
		private TMP_InputField _input;
		private Button _send;

		public static ChatWidget Create(Transform parent, string title = "CHAT")
		{
			var panel = UIFactory.Panel(parent, "Chat", UITheme.PanelGlass);
			var w = panel.gameObject.AddComponent<ChatWidget>();
			UIFactory.VList(panel, 8f, 14, TextAnchor.UpperLeft);
			UIFactory.Layout(UIFactory.Text(panel.transform, title, 15f, UITheme.TextDim,
				TextAlignmentOptions.MidlineLeft, FontStyles.Bold), minH: 20f);

			w._content = UIFactory.ScrollList(panel.transform, out w._scroll, 2f);
			UIFactory.Layout(w._scroll, flexibleH: 1f, minH: 60f);

			var row = UIFactory.Row(panel.transform, 46f, 8f);
			w._input = UIFactory.Input(row, "Say something…  (Enter)", "", 120, 46f);
			UIFactory.Layout(w._input, flexibleW: 1f, minH: 46f);
			w._send = UIFactory.Button(row, "Send", w.SendCurrent, ButtonStyle.Secondary, 46f);
			UIFactory.Layout(w._send, minW: 90f, minH: 46f);
			// Enter submits through the same path as the button, so both share the empty-text and
			// session checks.
			w._input.onSubmit.AddListener(_ => w.SendCurrent());
			// OnEnable ran before the history list existed, so the history is replayed now.
			w.Rebuild();
			return w;
		}

		private void OnEnable()
		{
			// Rebuild on enable replays history, so lines that arrived while hidden still show.
			ChatService.LineAdded += OnLine;
			Rebuild();
		}

		private void OnDisable() => ChatService.LineAdded -= OnLine;

		/// <summary>Put the caret in the line, as a game screen opens.</summary>
		public void Focus()
		{
			if (_input == null || !_input.interactable) return;
			_input.Select();
			_input.ActivateInputField();
		}

		private void SendCurrent()
		{
			var session = GameSession.Instance;
			if (session == null || string.IsNullOrWhiteSpace(_input.text)) return;
			session.Chat.Send(_input.text);
			_input.text = "";
			_input.ActivateInputField();   // stay in the line for the next message
		}

		private void Rebuild()
		{
			if (_content == null) return;
			UIFactory.Clear(_content);
			foreach (var line in ChatService.History) AddLine(line);
			ScrollToBottom();
		}

		private void OnLine(ChatService.ChatLine line)
		{
			AddLine(line);
			// Only player lines make a sound; system notices arrive silently.
			if (!line.System) AudioManager.Play(Sfx.Chat, 0f);
			ScrollToBottom();
		}

		private void AddLine(ChatService.ChatLine line)
		{
			string text = line.System
				? $"<color=#{UITheme.Hex(UITheme.TextFaint)}><i>{line.Text}</i></color>"
				: $"<color=#{PlayerColors.Hex(line.Color)}><b>{line.Sender}</b></color>  {line.Text}";
			var t = UIFactory.Text(_content, text, 18f, UITheme.Text,
				TextAlignmentOptions.MidlineLeft, FontStyles.Normal);
			t.richText = true;
			t.overflowMode = TextOverflowModes.Overflow;

			// Keeps at most 60 lines; the oldest go first. DestroyImmediate makes childCount drop
			// within the loop, which a deferred Destroy would not.
			while (_content.childCount > ChatService.MaxHistory)
				Object.DestroyImmediate(_content.GetChild(0).gameObject);
		}

		private void ScrollToBottom()
		{
			if (!isActiveAndEnabled) return;
			// Forces layout before scrolling so the new line's height is counted and the view
			// really lands at the bottom.
			Canvas.ForceUpdateCanvases();
			_scroll.verticalNormalizedPosition = 0f;
		}

		// Chat is only open in phases that allow it; follow the phase as it changes.
		private bool _lastAllowed = true;

		/// <summary>
		/// Only reacts when the allowed state flips, so the input is not reset every frame.
		/// </summary>
		private void Update()
		{
			var session = GameSession.Instance;
			bool allowed = session != null && ChatService.PhaseAllowsChat(session.Match.Current);
			// _lastAllowed starts true, so when chat is allowed from the start nothing is written.
			if (allowed == _lastAllowed) return;
			_lastAllowed = allowed;

			_input.interactable = allowed;
			_send.interactable = allowed;
			((TextMeshProUGUI)_input.placeholder).text = allowed
				? "Say something…  (Enter)"
				: "Chat opens during meetings";
		}
	}
}
