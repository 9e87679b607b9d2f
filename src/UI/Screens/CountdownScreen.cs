/*
 * Shows a whole-second countdown read from the match's remaining time on every frame while
 * visible. The number changes, with a tick sound, only when the rounded-up second changes. Scale
 * and alpha pulse within each second, and hiding the screen plays the go sound.
 */
using LastLie.Audio;
using LastLie.Gameplay;
using TMPro;
using UnityEngine;

namespace LastLie.UI.Screens
{
    /// <summary>The 3 → 2 → 1 → GO beat before the round starts.</summary>
    public class CountdownScreen : UIScreen
    {
        private TextMeshProUGUI _number;
        /// <summary>
        /// Reset to -1 in OnShow, so the first Tick after showing always sets the text and plays a
        /// tick.
        /// </summary>
        private int _last = -1;

        protected override void Build()
        {
            var root = Root;

            var label = UIFactory.Text(root, "ROUND STARTING", 26, UITheme.TextDim, TextAlignmentOptions.Center, FontStyles.Bold);
            label.characterSpacing = 8;
            UIFactory.Place(label.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 140), new Vector2(800, 40));

            _number = UIFactory.Text(root, "3", 220, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold);
            UIFactory.Place(_number.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(500, 260));
        }

        protected override void OnShow() => _last = -1;

        public override void Tick()
        {
            var game = GameSession.Instance;
            if (game == null) return;

            // Rounds up with a floor of 1: 2.3 s left shows 3, and 0 or less still shows 1.
            int n = Mathf.Max(1, Mathf.CeilToInt(game.Match.TimeRemaining));
            if (n != _last)
            {
                _last = n;
                _number.text = n.ToString();
                AudioManager.Play(Sfx.Countdown);
            }

            // small pop on each tick
            float frac = game.Match.TimeRemaining % 1f;
            // At 2.9 s, frac is 0.9, giving scale 1.225 and alpha 0.94. Both ease toward 1 and 0.4
            // as the second runs out, then jump back at the next second.
            float pop = 1f + frac * 0.25f;
            _number.rectTransform.localScale = new Vector3(pop, pop, 1f);
            _number.alpha = 0.4f + 0.6f * frac;
        }

        protected override void OnHide() => AudioManager.Play(Sfx.CountdownGo);
    }
}
