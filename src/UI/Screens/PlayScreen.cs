/*
 * Builds the play menu as one centred card of three sections and acts on its buttons. The input
 * fields are kept so the click handlers read them only when a button is pressed. Both direct
 * handlers pass the port through TryPort first, which shows a warning toast and stops the call
 * when the text is not a usable port. Online hosting takes no input, and joining by code hands the
 * code field's text to ConnectionService as typed. Back returns to the menu page.
 */
using LastLie.Core;
using LastLie.Gameplay;
using LastLie.Networking;
using TMPro;
using UnityEngine;

namespace LastLie.UI.Screens
{
    /// <summary>
    /// Where a room is made or found: host or join by address and port on the local network, or
    /// host or join online by room code.
    /// </summary>
    public class PlayScreen : UIScreen
    {
        private TMP_InputField _hostPort, _address, _joinPort, _code;

        protected override void Build()
        {
            UIFactory.Backdrop(Root, UITheme.Backdrop);
            var card = UIFactory.Panel(Root, "Panel", UITheme.Panel);
            UIFactory.Place(card.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(900f, 800f));
            UIFactory.VList(card, 12f, 36);
            var p = card.transform;

            UIFactory.Layout(UIFactory.Text(p, "PLAY", 40f, UITheme.Text, style: FontStyles.Bold), preferredH: 52f);

            Section(p, "HOST ON THIS NETWORK");
            var host = UIFactory.Row(p, 54f, 12f);
            // Five characters is just enough for the largest port, 65535, and the field starts at
            // the game's default port.
            _hostPort = Field(host, "Port", GameConstants.DefaultPort.ToString(), 5, 160f);
            UIFactory.Layout(UIFactory.Button(host, "Host room", HostDirect, ButtonStyle.Primary, 54f), flexibleW: 1f);

            Section(p, "JOIN BY ADDRESS");
            var join = UIFactory.Row(p, 54f, 12f);
            // Starts from the last address joined, kept in PlayerPrefs.
            _address = Field(join, "Host address", PlayerPrefs.GetString(GameConstants.PrefsLastAddress, "127.0.0.1"), 64, -1f);
            // The field was made with width -1, which leaves its preferred width unset. This
            // flexible width then lets the address take whatever room the fixed port field and
            // Join button leave.
            UIFactory.Layout(_address, flexibleW: 1f);
            _joinPort = Field(join, "Port", GameConstants.DefaultPort.ToString(), 5, 160f);
            UIFactory.Layout(UIFactory.Button(join, "Join", JoinDirect, ButtonStyle.Primary, 54f), preferredW: 180f);

            Section(p, "ONLINE");
            UIFactory.Button(p, "Host online room", () => ConnectionService.Instance.HostRelay(), ButtonStyle.Secondary, 54f);
            var code = UIFactory.Row(p, 54f, 12f);
            _code = Field(code, "Room code", "", 12, -1f);
            UIFactory.Layout(_code, flexibleW: 1f);
            UIFactory.Layout(UIFactory.Button(code, "Join by code", () => ConnectionService.Instance.JoinRelay(_code.text), ButtonStyle.Secondary, 54f), preferredW: 240f);

            // The column sizes its children's heights, so this flexible spacer absorbs the card's
            // spare height and holds Back at the bottom.
            UIFactory.Layout(UIFactory.Rect(p, "Spacer"), preferredH: 4f, flexibleH: 1f);
            UIFactory.Button(p, "Back", () => UI.ShowMenuPage(UI.Menu), ButtonStyle.Ghost, 54f);
        }

        private static void Section(Transform parent, string title) =>
            UIFactory.Layout(UIFactory.Text(parent, title, 15f, UITheme.Accent, TextAlignmentOptions.BottomLeft, FontStyles.Bold), preferredH: 30f);

        /// <summary>
        /// Width -1 passes straight through to Layout, which skips negative values, so such a field
        /// gets no preferred width.
        /// </summary>
        private static TMP_InputField Field(Transform row, string placeholder, string text, int limit, float width)
        {
            var f = UIFactory.Input(row, placeholder, text, limit, 54f);
            UIFactory.Layout(f, preferredW: width);
            return f;
        }

        private void HostDirect()
        {
            if (TryPort(_hostPort, out var port)) ConnectionService.Instance.HostDirect(port);
        }

        private void JoinDirect()
        {
            if (!TryPort(_joinPort, out var port)) return;
            // Saved before joining, so a failed attempt still keeps the address for the next try.
            PlayerPrefs.SetString(GameConstants.PrefsLastAddress, _address.text.Trim());
            PlayerPrefs.Save();
            ConnectionService.Instance.JoinDirect(_address.text, port);
        }

        /// <summary>Port 0 and anything that is not a number up to 65535 are refused with a toast.</summary>
        private bool TryPort(TMP_InputField field, out ushort port)
        {
            // Range is enforced by the parse itself. " 7777 " trims to 7777 and passes, "0" parses
            // but fails the check, and "70000" or "-1" does not parse as a ushort. On refusal port
            // is left at 0 and the caller does nothing.
            if (ushort.TryParse(field.text.Trim(), out port) && port > 0) return true;
            UI.Toasts.Show("Enter a port from 1 to 65535.", ToastStyle.Warning);
            return false;
        }
    }
}
