using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Networking;
using LastLie.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    /// <summary>
    /// The room before a round: roster and room address on the left, look and chat on the right,
    /// and the map left clear between them so players can walk around while they wait.
    /// </summary>
    public class LobbyScreen : UIScreen
    {
        private ChatWidget _chat;
        private TextMeshProUGUI _room, _count, _status;
        private TMP_InputField _name;
        private Button _ready, _color, _start, _leave;
        private bool _nameFilled;

        public override ChatWidget Chat => _chat;

        protected override void Build()
        {
            var left = UIFactory.Panel(Root, "Room", UITheme.Panel);
            UIFactory.Place(left.rectTransform, new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(264f, 0f), new Vector2(480f, -48f));
            UIFactory.VList(left, 10f, 24);
            var p = left.transform;

            UIFactory.Layout(UIFactory.Text(p, "LOBBY", 38f, UITheme.Text, style: FontStyles.Bold), preferredH: 48f);
            _room = UIFactory.Text(p, "", 20f, UITheme.Text);
            _room.richText = true;
            UIFactory.Layout(_room, preferredH: 28f);
            UIFactory.Layout(UIFactory.Text(p, "Share this so friends can join.", 15f, UITheme.TextFaint), preferredH: 20f);

            _count = UIFactory.Text(p, "", 15f, UITheme.TextDim, TextAlignmentOptions.BottomLeft, FontStyles.Bold);
            UIFactory.Layout(_count, preferredH: 30f);
            var roster = UIFactory.Rect(p, "Roster");
            UIFactory.VList(roster);
            UIFactory.Layout(roster, preferredH: 300f, flexibleH: 1f);
            // The host needs no ready flag to start, so it is tagged HOST instead.
            PlayerListView.Create(roster, i => i.IsHost ? "<color=#54A3FF>HOST</color>" : i.IsReady ? "<color=#4DEB99>READY</color>" : "");

            var look = UIFactory.Row(p, 48f, 10f);
            _color = UIFactory.Button(look, "Colour", () => GameSession.Instance?.RequestColorChange(), ButtonStyle.Secondary, 48f);
            UIFactory.Layout(_color, flexibleW: 1f);
            _ready = UIFactory.Button(look, "Ready", ToggleReady, ButtonStyle.Primary, 48f);
            UIFactory.Layout(_ready, preferredW: 200f);

            var rename = UIFactory.Row(p, 48f, 10f);
            _name = UIFactory.Input(rename, "Your name", "", 16, 48f);
            _name.onSubmit.AddListener(_ => Rename());
            UIFactory.Layout(_name, flexibleW: 1f);
            UIFactory.Layout(UIFactory.Button(rename, "Rename", Rename, ButtonStyle.Secondary, 48f), preferredW: 140f);

            _status = UIFactory.Text(p, "", 17f, UITheme.TextDim);
            UIFactory.Layout(_status, preferredH: 48f);

            var foot = UIFactory.Row(p, 56f, 10f);
            _leave = UIFactory.Button(foot, "Leave", () => ConnectionService.Instance.Leave(), ButtonStyle.Danger, 56f);
            UIFactory.Layout(_leave, flexibleW: 1f);
            _start = UIFactory.Button(foot, "Start round", () => GameSession.Instance?.RequestStart(), ButtonStyle.Primary, 56f);
            UIFactory.Layout(_start, flexibleW: 1f);

            var right = UIFactory.Rect(Root, "Side");
            UIFactory.Place(right, new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(-264f, 0f), new Vector2(480f, -48f));
            UIFactory.VList(right, 16f);
            UIFactory.Layout(CustomizePanel.Create(right), preferredH: 360f);
            _chat = ChatWidget.Create(right, "LOBBY CHAT");
            UIFactory.Layout(_chat, preferredH: 300f, flexibleH: 1f);
        }

        protected override void OnShow()
        {
            // The name field is filled on the first tick with a local record, so it starts from
            // the name the room gave this player; Start stays hidden until the host is known.
            _nameFilled = false;
            _start.gameObject.SetActive(false);
        }

        private void ToggleReady()
        {
            var s = GameSession.Instance;
            if (s != null && s.TryGetLocal(out var me)) s.RequestReady(!me.IsReady);
        }

        /// <summary>Renames in this room; the server sanitizes the name.</summary>
        private void Rename() => GameSession.Instance?.RequestRename(_name.text);

        public override void Tick()
        {
            var s = GameSession.Instance;
            var conn = ConnectionService.Instance;
            if (s == null || conn == null || !s.TryGetLocal(out var me)) return;

            if (!_nameFilled) { _name.text = me.Name.ToString(); _nameFilled = true; }
            _room.text = $"<color=#{UITheme.Hex(UITheme.TextDim)}>{(conn.Mode == ConnectionMode.Relay ? "CODE" : "ADDRESS")}</color>  <b>{conn.JoinInfo}</b>";

            int players = 0, waiting = 0;
            foreach (var p in s.Players)
            {
                if (!p.IsConnected) continue;
                players++;
                if (!p.IsHost && !p.IsReady) waiting++;
            }
            _count.text = $"PLAYERS  {players}/{s.Config.maxPlayers}";

            int c = me.ColorIndex % PlayerColors.Names.Length;
            UIFactory.SetLabel(_color, $"Colour: <color=#{PlayerColors.Hex(c)}>{PlayerColors.Names[c]}</color>");
            UIFactory.SetLabel(_ready, me.IsReady ? "Not ready" : "Ready");

            // The host starts the round instead of readying, and its leave ends the room for all.
            bool host = s.IsServer;
            _ready.gameObject.SetActive(!host);
            _start.gameObject.SetActive(host);
            UIFactory.SetLabel(_leave, host ? "End room" : "Leave");
            // The server checks the start rules and answers a refused start with a toast.
            bool enough = players >= s.Config.minPlayers;
            _status.text = host
                ? !enough ? $"Need at least {s.Config.minPlayers} players to start."
                    : waiting > 0 ? $"Waiting for {waiting} player(s) to get ready." : "Everyone is ready. Start when you like."
                : me.IsReady ? "You're ready. Waiting for the host to start." : "Press Ready when you're set.";
        }
    }
}
