/*
 * Shows the end-of-round result and keeps the scoreboard current while the screen is open. Each
 * Tick reads the session's latest RoundResult and calls Present once per round, and only after the
 * result's round number matches the current round. Present fills the headline, the reason line and
 * the personal verdict, plays sounds and confetti, animates the headline and builds the grouped
 * vote list. Every Tick also updates the countdown and calls RefreshScores, which rebuilds the
 * scoreboard rows only when a hash of all players' identity, score and look changes. OnShow clears
 * the shown round and captures the local role before any result arrives.
 */
using System.Collections.Generic;
using System.Text;
using LastLie.Audio;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Utilities;
using LastLie.Voting;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    public class ResultScreen : UIScreen
    {
        TextMeshProUGUI _headline, _sub, _personal, _votes, _timer;
        RectTransform _scoreList;
        UIConfetti _confetti;
        /// <summary>
        /// Hash from the last scoreboard rebuild; -1 before the first one.
        /// </summary>
        int _scoreHash = -1;
        /// <summary>
        /// Round whose result is on screen, or -1 for none. OnShow resets it, so every time the
        /// screen opens the current result is presented again.
        /// </summary>
        int _shownRound = -1;
        /// <summary>
        /// Role captured when the screen opens. Present prefers it over the live role, so a role
        /// that is cleared or changed after the round does not alter the VICTORY/DEFEAT verdict.
        /// </summary>
        RoleType _myRoleAtStart;

        protected override void Build()
        {
            UIFactory.Backdrop(Root, new Color(0.010f, 0.015f, 0.030f, 0.90f));
            var col = UIFactory.Rect(Root, "Column");
            UIFactory.Place(col, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1300f, 900f));
            UIFactory.VList(col, 10f, align: TextAnchor.UpperCenter);

            _personal = UIFactory.Text(col, "", 26f, UITheme.TextDim, TextAlignmentOptions.Center, FontStyles.Bold);
            _personal.characterSpacing = 10f;
            UIFactory.Layout(_personal, preferredH: 40f);

            _headline = UIFactory.Text(col, "", 120f, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold);
            _headline.textWrappingMode = TextWrappingModes.NoWrap;
            UIFactory.Layout(_headline, preferredH: 150f);

            _sub = UIFactory.Text(col, "", 30f, UITheme.Text);
            _sub.richText = true;
            UIFactory.Layout(_sub, preferredH: 90f);

            var cols = UIFactory.Row(col, 440f, 24f);
            // Forces both cards to stretch to the full 440 height of the row.
            cols.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;

            var votesCard = UIFactory.Panel(cols, "Votes", UITheme.PanelGlass);
            UIFactory.Layout(votesCard, 620f, 440f);
            UIFactory.VList(votesCard, 8f, 22, TextAnchor.UpperLeft);
            UIFactory.Layout(UIFactory.Text(votesCard.transform, "VOTES", 15f, UITheme.TextDim, TextAlignmentOptions.MidlineLeft, FontStyles.Bold), preferredH: 20f);
            _votes = UIFactory.Text(votesCard.transform, "", 20f, UITheme.Text, align: TextAlignmentOptions.TopLeft);
            _votes.richText = true;
            UIFactory.Layout(_votes, preferredH: 360f, flexibleH: 1f);

            var scoreCard = UIFactory.Panel(cols, "Scores", UITheme.PanelGlass);
            UIFactory.Layout(scoreCard, 620f, 440f);
            UIFactory.VList(scoreCard, 8f, 22, TextAnchor.UpperLeft);
            UIFactory.Layout(UIFactory.Text(scoreCard.transform, "SCOREBOARD", 15f, UITheme.TextDim, TextAlignmentOptions.MidlineLeft, FontStyles.Bold), preferredH: 20f);
            _scoreList = UIFactory.Rect(scoreCard.transform, "Scores");
            UIFactory.VList(_scoreList, 4f);
            UIFactory.Layout(_scoreList, preferredH: 360f, flexibleH: 1f);

            _timer = UIFactory.Text(col, "", 20f, UITheme.TextDim);
            UIFactory.Layout(_timer, preferredH: 40f);

            _confetti = UIConfetti.Create(Root);
        }

        protected override void OnShow()
        {
            _shownRound = -1;
            // Falls back to None without a session. Present then uses the live role instead.
            _myRoleAtStart = GameSession.Instance != null ? GameSession.Instance.Roles.LocalRole : RoleType.None;
        }

        public override void Tick()
        {
            var s = GameSession.Instance;
            if (s == null) return;

            var r = s.Match.LastResult.Value;
            // Both checks are needed. Without the second, a LastResult still holding an earlier
            // round (say round 2 while Round is already 3) would be shown as this round's result.
            if (r.RoundNumber != _shownRound && r.RoundNumber == s.Match.Round.Value)
                Present(s, r);

            // Rounds up, so 0.4 seconds left reads "1" and the text reaches 0 only once the time
            // has run out.
            _timer.text = $"Back to the lobby in {Mathf.CeilToInt(s.Match.TimeRemaining)}…";
            // Runs every frame, but RefreshScores returns early while the hash is unchanged.
            RefreshScores(s);
        }

        void Present(GameSession s, RoundResult r)
        {
            // Recorded first so that later Ticks for the same round skip Present.
            _shownRound = r.RoundNumber;
            bool citizensWon = r.Winner == Winner.Citizens;

            _headline.text = r.Winner switch { Winner.Citizens => "CITIZENS WIN", Winner.Liar => "LIAR SURVIVES", _ => "ROUND ENDED" };
            // Accent colour for citizens, the liar colour for a liar win, and a dim colour for any
            // other winner value.
            _headline.color = citizensWon ? UITheme.Accent : r.Winner == Winner.Liar ? UITheme.Liar : UITheme.TextDim;

            string liar = $"<color=#FF4D5E><b>{r.LiarName}</b></color>";
            // Any reason not listed, including unknown ones, falls through to the
            // not-enough-players text.
            _sub.text = r.Reason switch
            {
                EndReason.LiarVotedOut => $"{liar} was the Liar, and got caught.",
                EndReason.InnocentVotedOut => $"<b>{r.EjectedName}</b> was innocent.  {liar} was the Liar all along.",
                EndReason.NoMajority => $"No one was voted out.  {liar} was the Liar.",
                EndReason.LiarDisconnected => $"{liar} (the Liar) left the game.",
                _ => "Not enough players to continue."
            };

            var myRole = _myRoleAtStart != RoleType.None ? _myRoleAtStart : s.Roles.LocalRole;
            // && binds tighter than ||. A Citizen wins only when citizens win, and the Liar wins
            // only on Winner.Liar. A None role is never a win.
            bool won = myRole == RoleType.Citizen && citizensWon || myRole == RoleType.Liar && r.Winner == Winner.Liar;
            // No role or no winner leaves the personal line blank and plays no win/lose sound or
            // confetti.
            if (myRole == RoleType.None || r.Winner == Winner.None) _personal.text = "";
            else
            {
                _personal.text = won ? "VICTORY" : "DEFEAT";
                _personal.color = won ? UITheme.Success : UITheme.Liar;
                AudioManager.Play(won ? Sfx.Win : Sfx.Lose);
                // 120 particles mixed from theme colours plus one random player colour.
                if (won) _confetti.Burst(120, UITheme.Accent, UITheme.Warning, UITheme.Text, RandomPlayerColor(), UITheme.Success);
            }

            // Over 0.5 s the headline shrinks from 1.3× to 1×. EaseOutBack lets it overshoot
            // slightly before settling.
            UI.Run(UITween.Run(0.5f, t =>
            {
                float sc = Mathf.Lerp(1.3f, 1f, UITween.EaseOutBack(t));
                _headline.rectTransform.localScale = new Vector3(sc, sc, 1f);
            }));

            BuildVotes(s);
            // This plays after the win/lose sound and is chosen only by whether someone was
            // ejected.
            AudioManager.Play(r.HasEjected ? Sfx.Bad : Sfx.Me);
        }

        void BuildVotes(GameSession s)
        {
            var reveal = s.Voting.LastReveal;
            // A null or empty voter array shows a placeholder instead of an empty card.
            if (reveal.Voters == null || reveal.Voters.Length == 0)
            {
                _votes.text = "<color=#7f8a9c>No votes were cast.</color>";
                return;
            }
            // Maps each vote target to the coloured names of its voters, in the order the votes
            // appear in the reveal.
            var groups = new Dictionary<ulong, List<string>>();
            for (int i = 0; i < reveal.Voters.Length; i++)
            {
                // Targets is read at the same index as Voters, so the two arrays are treated as
                // parallel.
                ulong target = reveal.Targets[i];
                if (!groups.TryGetValue(target, out var list)) groups[target] = list = new List<string>();
                s.TryGetPlayer(reveal.Voters[i], out var p);
                list.Add($"<color=#{PlayerColors.Hex(p.ColorIndex)}>{p.Name}</color>");
            }
            var b = new StringBuilder();
            foreach (var kv in groups)
            {
                // ulong.MaxValue marks a skip vote rather than a player.
                string target = kv.Key == ulong.MaxValue ? "<color=#7f8a9c>Skipped</color>" : $"<b>{s.NameOf(kv.Key)}</b>";
                // For example, two votes on Sam produce "Sam  2" on one line and, below it, "Ann,
                // Bo" in a smaller size.
                b.Append($"{target}  <color=#FFC740>{kv.Value.Count}</color>\n<size=16>   {string.Join(", ", kv.Value)}</size>\n");
            }
            _votes.text = b.ToString();
        }

        /// <summary>
        /// Random.Range on ints excludes the upper bound, so the index stays in 0..Length-1.
        /// </summary>
        static Color RandomPlayerColor() => PlayerColors.Get(Random.Range(0, PlayerColors.Palette.Length));

        void RefreshScores(GameSession s)
        {
            var players = new List<PlayerInfo>();
            // Standard 17/31 combining, wrapping silently on int overflow. A change to any
            // player's identity, score or look, or to their order, gives a new value.
            int hash = 17;
            foreach (var p in s.Players)
            {
                players.Add(p);
                hash = hash * 31 + p.GetHashCode() + p.Score * 7 + p.Look.GetHashCode();
            }
            if (hash == _scoreHash) return;
            _scoreHash = hash;
            // Sorts by highest score first. Ranks are then numbered 1, 2, 3… in this order.
            players.Sort((a, b) => b.Score.CompareTo(a.Score));
            // Removes the old rows before rebuilding all of them from the sorted list.
            UIFactory.Clear(_scoreList);
            int rank = 1;
            foreach (var p in players)
            {
                var row = UIFactory.Row(_scoreList, 40f, 10f);
                UIFactory.Layout(UIFactory.Text(row, $"{rank++}", 18f, UITheme.TextFaint, align: TextAlignmentOptions.MidlineRight), 26f, 40f);
                // The third argument passes whether the player is disconnected.
                UIAvatar.Create(row, 34f).Set(p.Look, p.ColorIndex, !p.IsConnected);
                var n = UIFactory.Text(row, p.Name.ToString(), 19f, UITheme.Text, align: TextAlignmentOptions.MidlineLeft);
                n.textWrappingMode = TextWrappingModes.NoWrap;
                UIFactory.Layout(n, flexibleW: 1f, preferredH: 40f);
                UIFactory.Layout(UIFactory.Text(row, p.Score.ToString(), 20f, UITheme.Accent, TextAlignmentOptions.MidlineRight, FontStyles.Bold), 80f, 40f);
            }
        }
    }
}
