/*
 * Builds the discussion card once: a header with the phase message and timer, a roster beside a
 * chat widget, and a footer with a skip button. Tick then refreshes it every frame from
 * GameSession. Tick counts connected living players and how many of them want to skip. It enables
 * the button only for a living local player who has not yet asked to skip. A click sends the
 * request to the session's voting component, and later ticks reflect the change through WantsSkip.
 */
using LastLie.Gameplay;
using LastLie.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    /// <summary>
    /// The discussion phase: chat, who's here, and a skip vote to move on to voting early.
    /// </summary>
    public class DiscussionScreen : UIScreen
    {
        private ChatWidget _chat;
        private TextMeshProUGUI _reason, _timer, _waiting;
        private Button _continue;

        /// <summary>
        /// Overrides the base null, so the manager's chat key can focus this chat while this is the
        /// main screen.
        /// </summary>
        public override ChatWidget Chat => _chat;

        protected override void Build()
        {
            var root = Root;
            UIFactory.Backdrop(root, UITheme.Backdrop);

            var card = UIFactory.Panel(root, "Panel", UITheme.Panel);
            UIFactory.Place(card.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1240, 760));
            UIFactory.VList(card, 16, 32);

            // Header: title + report reason on the left, live countdown on the right.
            var head = UIFactory.Row(card.transform, 70, 16);
            var titles = UIFactory.Rect(head, "Titles");
            UIFactory.VList(titles, 2);
            UIFactory.Layout(titles, preferredH: 70, flexibleW: 1);
            UIFactory.Layout(UIFactory.Text(titles, "DISCUSSION", 38, UITheme.Text, style: FontStyles.Bold), preferredH: 42);
            _reason = UIFactory.Text(titles, "", 19, UITheme.Warning);
            UIFactory.Layout(_reason, preferredH: 26);

            _timer = UIFactory.Text(head, "", 40, UITheme.Text, TextAlignmentOptions.MidlineRight, FontStyles.Bold);
            UIFactory.Layout(_timer, preferredW: 160, preferredH: 70);

            // Body: roster column | chat.
            var body = UIFactory.Row(card.transform, 520, 20);
            // Makes the roster and chat stretch to the body row's full height.
            body.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;

            var roster = UIFactory.Panel(body, "Players", UITheme.PanelLight);
            UIFactory.Layout(roster, preferredW: 400, preferredH: 520);
            UIFactory.VList(roster, 10, 18);
            UIFactory.Layout(UIFactory.Text(roster.transform, "WHO'S HERE", 15, UITheme.TextDim, style: FontStyles.Bold), preferredH: 20);
            // Living players who asked to skip get a READY TO VOTE tag, other living players get
            // no tag, and dead players are marked SPECTATOR.
            PlayerListView.Create(roster.transform, p => p.IsAlive ? (p.WantsSkip ? "<color=#4DEB99>READY TO VOTE</color>" : "") : "<color=#7f8a9c>SPECTATOR</color>");

            _chat = ChatWidget.Create(body.transform, "TALK IT OUT");
            // Layout goes on the chat root's Image. Flexible width lets the chat take the width
            // left after the 400-wide roster.
            UIFactory.Layout(_chat.GetComponent<Image>(), preferredH: 520, flexibleW: 1);

            // Footer: vote-skip to end the discussion early.
            var foot = UIFactory.Row(card.transform, 58, 16);
            _waiting = UIFactory.Text(foot, "", 18, UITheme.TextDim);
            UIFactory.Layout(_waiting, preferredH: 58, flexibleW: 1);
            // With no session, the null-conditional call makes the click do nothing.
            _continue = UIFactory.Button(foot, "Continue to vote", () => GameSession.Instance?.Voting.RequestSkipDiscussion(), ButtonStyle.Primary, 58);
            UIFactory.Layout(_continue, preferredW: 320, preferredH: 58);
        }

        public override void Tick()
        {
            var game = GameSession.Instance;
            if (game == null) return;

            _reason.text = game.Match.PhaseMessage.Value.ToString();
            _timer.text = TextUtil.FormatTime(game.Match.TimeRemaining);

            // Only connected living players are counted. For example, five players with one dead,
            // one disconnected and two skipping shows (2/3).
            int living = 0, skips = 0;
            foreach (var p in game.Players)
            {
                if (!p.IsAlive || !p.IsConnected) continue;
                living++;
                if (p.WantsSkip) skips++;
            }

            // `me` is read only after TryGetLocal succeeds, because && short-circuits. A missing
            // local player is treated as spectating.
            bool isPlaying = game.TryGetLocal(out var me) && me.IsAlive;
            _continue.interactable = isPlaying && !me.WantsSkip;
            _waiting.text = !isPlaying ? "You are spectating. Voting starts soon."
                : (me.WantsSkip ? $"Waiting for others… ({skips}/{living})" : "Share what you saw. Press Continue when you're ready to vote.");
        }
    }
}
