using LastLie.Gameplay;
using LastLie.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    /// <summary>
    /// The in-match menu over whatever screen is up. The match keeps running behind it; only
    /// gameplay input pauses while it is open.
    /// </summary>
    public class PauseScreen : UIScreen
    {
        private Button _leave;

        protected override void Build()
        {
            UIFactory.Backdrop(Root, UITheme.Backdrop);
            var card = UIFactory.Panel(Root, "Panel", UITheme.Panel);
            UIFactory.Place(card.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(480f, 420f));
            UIFactory.VList(card, 14f, 36);

            UIFactory.Layout(UIFactory.Text(card.transform, "PAUSED", 40f, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold), preferredH: 60f);
            UIFactory.Button(card.transform, "Resume", Hide, ButtonStyle.Primary, 58f);
            UIFactory.Button(card.transform, "Settings", UI.OpenSettings, ButtonStyle.Secondary, 58f);
            // Hidden first, since leaving swaps the scene and the manager would hide it anyway.
            _leave = UIFactory.Button(card.transform, "Leave", () => { Hide(); ConnectionService.Instance.Leave(); }, ButtonStyle.Danger, 58f);
        }

        /// <summary>The host's leave closes the room for everyone, so its button says so.</summary>
        protected override void OnShow()
        {
            var s = GameSession.Instance;
            UIFactory.SetLabel(_leave, s != null && s.IsServer ? "End room" : "Leave");
        }
    }
}
