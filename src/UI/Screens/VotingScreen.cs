/*
 * Builds a vote screen in code: a title with a countdown, a grid of cards for living players
 * beside a chat widget, and a footer with status text and skip and confirm buttons. Each Tick
 * attaches to the current GameSession's RosterChanged event, rebuilds the cards when marked dirty,
 * then refreshes the timer, button states and a vote count over living, connected players.
 * Clicking a selectable card stores its client id and moves the outline. Confirm or Skip sends one
 * vote through the session's Voting object and locks further input. OnShow resets the selection
 * and forces a rebuild.
 */
using System.Collections.Generic;
using LastLie.Audio;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    /// <summary>Vote grid. Built entirely in code; same screen for everyone.</summary>
    public class VotingScreen : UIScreen
    {
        private ChatWidget _chat;
        private TextMeshProUGUI _timer, _status;
        private RectTransform _grid;
        private Button _confirm, _skip;

        /// <summary>
        /// ulong.MaxValue means no player is selected, and every selection check compares against
        /// it.
        /// </summary>
        private ulong _selected = ulong.MaxValue;
        /// <summary>
        /// Set as soon as a vote or skip is sent, so input stays locked before the network state
        /// reports HasVoted.
        /// </summary>
        private bool _submitted;
        /// <summary>
        /// Starts true so the first Tick builds the cards; RosterChanged and OnShow set it again.
        /// </summary>
        private bool _dirty = true;
        /// <summary>
        /// Card images keyed by client id; refilled on each rebuild and used only to draw selection
        /// outlines.
        /// </summary>
        private readonly Dictionary<ulong, Image> _cards = new Dictionary<ulong, Image>();
        /// <summary>
        /// The session whose RosterChanged currently calls MarkDirty, kept so the handler can be
        /// removed when GameSession.Instance changes.
        /// </summary>
        private GameSession _bound;

        public override ChatWidget Chat => _chat;

        protected override void Build()
        {
            UIFactory.Backdrop(Root, UITheme.Backdrop);

            Image panel = UIFactory.Panel(Root, "Panel", UITheme.Panel, null, 1f);
            UIFactory.Place(panel.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, new Vector2(1400, 780));
            RectTransform p = panel.rectTransform;
            UIFactory.VList(panel, 16, 32);

            // Title
            RectTransform title = UIFactory.Row(p, 60, 16);
            UIFactory.Layout(UIFactory.Text(title, "VOTE  ·  WHO IS THE LIAR?", 36,
                UITheme.Text, TextAlignmentOptions.Left, FontStyles.Bold), -1, 60, 1);
            _timer = UIFactory.Text(title, "", 40, UITheme.Text, TextAlignmentOptions.Right, FontStyles.Bold);
            UIFactory.Layout(_timer, 160, 60);

            // Grid + chat side by side
            RectTransform body = UIFactory.Row(p, 540, 20);
            body.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            _grid = UIFactory.Rect(body, "Grid");
            UIFactory.Layout(_grid, 900, 540);
            GridLayoutGroup grid = _grid.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(212, 160);
            grid.spacing = new Vector2(16, 16);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // Four fixed columns of 212-wide cells with 16 spacing need 4*212 + 3*16 = 896, which
            // fits the 900-wide grid.
            grid.constraintCount = 4;

            _chat = ChatWidget.Create(body, "CHAT");
            UIFactory.Layout(_chat.GetComponent<Image>(), -1, 540, 1);

            // Footer
            RectTransform foot = UIFactory.Row(p, 58, 16);
            _status = UIFactory.Text(foot, "", 19, UITheme.TextDim, TextAlignmentOptions.Left);
            UIFactory.Layout(_status, -1, 58, 1);
            _skip = UIFactory.Button(foot, "Skip vote", Skip, ButtonStyle.Secondary, 58);
            UIFactory.Layout(_skip, 220, 58);
            _confirm = UIFactory.Button(foot, "Confirm vote", Confirm, ButtonStyle.Danger, 58);
            UIFactory.Layout(_confirm, 260, 58);
        }

        protected override void OnShow()
        {
            // Clearing here makes each showing start unselected and unlocked, even after a vote
            // was sent on an earlier showing.
            _selected = ulong.MaxValue;
            _submitted = false;
            _dirty = true;
        }

        private void Confirm()
        {
            GameSession s = GameSession.Instance;
            // Needs a selection and no earlier submission; _submitted is set before CastVote, so a
            // repeated click does nothing.
            if (s == null || _selected == ulong.MaxValue || _submitted) return;
            _submitted = true;
            s.Voting.CastVote(_selected);
            AudioManager.Play(Sfx.Vote);
        }

        private void Skip()
        {
            GameSession s = GameSession.Instance;
            // Skipping needs no selection, only that nothing has been sent yet.
            if (s == null || _submitted) return;
            _submitted = true;
            s.Voting.CastSkip();
            AudioManager.Play(Sfx.Vote);
        }

        public override void Tick()
        {
            GameSession s = GameSession.Instance;
            if (s == null) return;

            // On the first tick, or when the instance changes, the handler moves from the old
            // session to the new one, so rebuilds follow the live roster only.
            if (s != _bound)
            {
                if (_bound != null) _bound.RosterChanged -= MarkDirty;
                _bound = s;
                _bound.RosterChanged += MarkDirty;
                _dirty = true;
            }
            if (_dirty) RebuildCards(s);

            _timer.text = TextUtil.FormatTime(s.Match.TimeRemaining);

            bool hasLocal = s.TryGetLocal(out PlayerInfo me);
            // Voting is allowed only for a living local player with neither a recorded vote nor a
            // local submission.
            bool canVote = hasLocal && me.IsAlive && !me.HasVoted && !_submitted;

            _confirm.interactable = canVote && _selected != ulong.MaxValue;
            _skip.interactable = canVote;

            // Only alive and connected players count; for example, five alive with one
            // disconnected and two voted shows 2/4.
            int alive = 0, voted = 0;
            foreach (PlayerInfo p in s.Players)
            {
                if (!p.IsAlive || !p.IsConnected) continue;
                alive++;
                if (p.HasVoted) voted++;
            }

            _status.text = !hasLocal || !me.IsAlive
                ? $"You are spectating.  {voted}/{alive} voted."
                : me.HasVoted || _submitted
                    ? $"Vote locked in. Waiting… ({voted}/{alive})"
                    : _selected != ulong.MaxValue
                        ? $"Selected {s.NameOf(_selected)}. Confirm or change.  ({voted}/{alive} voted)"
                        : $"Pick a player, or skip.  ({voted}/{alive} voted)";
        }

        private void MarkDirty() => _dirty = true;

        /// <summary>
        /// Rebuilds from scratch: the grid and map are cleared and every living player gets a card,
        /// disconnected ones and the local player included, but only connected other players get a
        /// Button.
        /// </summary>
        private void RebuildCards(GameSession s)
        {
            _dirty = false;
            UIFactory.Clear(_grid);
            _cards.Clear();

            // The local id keeps the player from voting for themselves and adds the "(you)" label.
            ulong self = s.NetworkManager.LocalClientId;
            foreach (PlayerInfo info in s.Players)
            {
                if (!info.IsAlive) continue;
                bool selectable = info.ClientId != self && info.IsConnected;

                Image card = UIFactory.Card(_grid, "Card", UITheme.PanelLight, 2f,
                    UITheme.WithAlpha(PlayerColors.Get(info.ColorIndex), 0.35f));
                VerticalLayoutGroup v = UIFactory.VList(card, 6, 14, TextAnchor.MiddleCenter);
                v.childForceExpandWidth = false;

                UIAvatar.Create(card.transform, 64).Set(info.Look, info.ColorIndex, !info.IsConnected);

                UIFactory.Layout(UIFactory.Text(card.transform, info.Name.ToString() +
                        (info.ClientId == self ? " (you)" : ""),
                    20, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold), 190, 28);

                // The status uses rich-text colour tags, which is why richText is turned on below.
                string status = !info.IsConnected ? "<color=#FFC740>DISCONNECTED</color>" :
                    info.HasVoted ? "<color=#4DEB99>VOTED</color>" : "<color=#7f8a9c>thinking…</color>";
                TextMeshProUGUI statusTxt = UIFactory.Text(card.transform, status, 14,
                    UITheme.TextDim, TextAlignmentOptions.Center, FontStyles.Bold);
                statusTxt.richText = true;
                UIFactory.Layout(statusTxt, 190, 20);

                if (selectable)
                {
                    Button b = card.gameObject.AddComponent<Button>();
                    b.targetGraphic = card;
                    // Each card's listener captures that card's player. Clicks after submission
                    // are ignored; otherwise the id is stored and the outlines are redrawn.
                    b.onClick.AddListener(() =>
                    {
                        if (_submitted) return;
                        _selected = info.ClientId;
                        AudioManager.Play(Sfx.Click);
                        HighlightSelection();
                    });
                    card.gameObject.AddComponent<UIButtonFx>();
                }
                else
                {
                    // Dimmed to show the card cannot be clicked, and no longer selected.
                    card.color = UITheme.WithAlpha(UITheme.PanelLight, .5f);
                    // A selected player who has disconnected is deselected, so Confirm stays
                    // disabled.
                    if (info.ClientId == _selected) _selected = ulong.MaxValue;
                }

                _cards[info.ClientId] = card;
            }

            // The new cards start with no outline, so the current selection is drawn again.
            HighlightSelection();
        }

        /// <summary>
        /// Adds an Outline to any card lacking one and enables it only on the card whose key equals
        /// _selected; with no selection, every outline is off.
        /// </summary>
        private void HighlightSelection()
        {
            foreach (var kv in _cards)
            {
                bool sel = kv.Key == _selected;
                Outline o = kv.Value.GetComponent<Outline>();
                if (o == null) o = kv.Value.gameObject.AddComponent<Outline>();
                o.effectColor = UITheme.Liar;
                o.effectDistance = new Vector2(3, -3);
                o.enabled = sel;
            }
        }
    }
}
