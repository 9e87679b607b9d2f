using LastLie.Networking;
using TMPro;
using UnityEngine;

namespace LastLie.UI.Screens
{
    /// <summary>
    /// Covers a connection in flight and the wait for the room to spawn, with a way to give up.
    /// </summary>
    public class LoadingScreen : UIScreen
    {
        private TextMeshProUGUI _title, _info;

        protected override void Build()
        {
            UIFactory.Backdrop(Root, UITheme.Backdrop);
            var col = UIFactory.Rect(Root, "Column");
            UIFactory.Place(col, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(800f, 300f));
            UIFactory.VList(col, 14f, align: TextAnchor.MiddleCenter);

            _title = UIFactory.Text(col, "", 44f, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold);
            UIFactory.Layout(_title, preferredH: 60f);
            _info = UIFactory.Text(col, "", 22f, UITheme.TextDim, TextAlignmentOptions.Center);
            UIFactory.Layout(_info, preferredH: 40f);
            UIFactory.Layout(UIFactory.Rect(col, "Spacer"), preferredH: 30f);

            // Leave works at every stage: it cancels an attempt, drops a client, or closes a room
            // the host has started.
            var cancel = UIFactory.Button(col, "Cancel", () => ConnectionService.Instance.Leave(), ButtonStyle.Secondary, 54f);
            UIFactory.Layout(cancel, preferredW: 240f);
        }

        public override void Tick()
        {
            var conn = ConnectionService.Instance;
            if (conn == null) return;

            // Hosting and Connected mean the connection is up and the room is still loading.
            string what = conn.State switch
            {
                ConnectionState.Connecting => conn.WasHost ? "Starting room" : "Joining",
                ConnectionState.Offline => "Leaving",
                _ => "Loading room",
            };
            // One to three dots, one more every third of a second.
            _title.text = what + new string('.', 1 + (int)(Time.unscaledTime * 3f) % 3);
            _info.text = conn.JoinInfo ?? "";
        }
    }
}
