/*
 * Reveals the local player's role with a timed animation. OnShow clears the texts and sets the
 * avatar. Tick polls the local role and calls Reveal when it becomes a new non-None role. Reveal
 * stores the start time, the full role text, the colours, the description and the objectives, plus
 * a sabotage list and a flash for the Liar. Each later Tick derives the typewriter text, the
 * divider width and the text fades from the time elapsed since the reveal. It also sweeps the
 * scanline and fades the flash. Unscaled time keeps all of this moving regardless of
 * Time.timeScale.
 */
using LastLie.Art;
using LastLie.Audio;
using LastLie.Data;
using LastLie.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    public class RoleRevealScreen : UIScreen
    {
        TextMeshProUGUI _kicker, _role, _desc, _objectives;
        RectTransform _bar, _scan;
        Image _flash, _barImg, _scanImg;
        UIAvatar _avatar;
        /// <summary>
        /// Role currently revealed; None until Reveal runs.
        /// </summary>
        RoleType _shown;
        /// <summary>
        /// Unscaled time of the last Reveal, the zero point for every animation step in Tick.
        /// </summary>
        float _revealAt;

        protected override void Build()
        {
            UIFactory.Backdrop(Root, new Color(0.010f, 0.015f, 0.030f, 0.95f));
            // Full-screen overlay that starts transparent. Reveal raises its alpha and Tick fades
            // it out. Raycasts are off so it never blocks input.
            _flash = UIFactory.Backdrop(Root, new Color(1f, 0.2f, 0.25f, 0f));
            _flash.raycastTarget = false;

            // Scanline sweep
            _scan = UIFactory.Rect(Root, "Scan");
            _scan.anchorMin = new Vector2(0f, 0.5f);
            _scan.anchorMax = new Vector2(1f, 0.5f);
            // The anchors stretch the scanline across the full width; only its 3-unit height is
            // set here.
            _scan.sizeDelta = new Vector2(0f, 3f);
            _scanImg = _scan.gameObject.AddComponent<Image>();
            _scanImg.color = UITheme.WithAlpha(UITheme.Accent, 0.5f);
            _scanImg.raycastTarget = false;

            var col = UIFactory.Rect(Root, "Column");
            UIFactory.Place(col, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 20f), new Vector2(1200f, 700f));
            var vlg = UIFactory.VList(col, 10f, align: TextAnchor.MiddleCenter);
            vlg.childForceExpandWidth = false; vlg.childControlWidth = true;

            _avatar = UIAvatar.Create(col, 110f);

            _kicker = UIFactory.Text(col, "YOUR ROLE", 24f, UITheme.TextDim, TextAlignmentOptions.Center, FontStyles.Bold);
            _kicker.characterSpacing = 18f;
            UIFactory.Layout(_kicker, 1100f, 40f);

            _role = UIFactory.Text(col, "", 140f, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold);
            _role.characterSpacing = 10f;
            _role.textWrappingMode = TextWrappingModes.NoWrap;
            UIFactory.Layout(_role, 1100f, 170f);

            // Divider bar (grows in)
            _barImg = UIFactory.Panel(col, "Bar", UITheme.Accent, UIFactory.RoundedSmall, 3f);
            _bar = _barImg.rectTransform;
            // Starts as a 10×5 stub; Tick widens it to 520 after a reveal.
            UIFactory.Layout(_barImg, 10f, 5f);

            _desc = UIFactory.Text(col, "", 28f, UITheme.Text);
            UIFactory.Layout(_desc, 1100f, 60f);

            _objectives = UIFactory.Text(col, "", 20f, UITheme.TextDim, align: TextAlignmentOptions.Top);
            _objectives.richText = true;
            UIFactory.Layout(_objectives, 1000f, 200f);
        }

        protected override void OnShow()
        {
            // Resetting to None lets the same role animate again each time the screen opens.
            _shown = RoleType.None;
            _role.text = "";
            _desc.text = "";
            _objectives.text = "";
            _desc.alpha = 0f;
            // Both stay invisible until Tick fades them in.
            _objectives.alpha = 0f;
            if (GameSession.Instance != null && GameSession.Instance.TryGetLocal(out var p))
                _avatar.Set(p.Look, p.ColorIndex);
        }

        public override void Tick()
        {
            var s = GameSession.Instance;
            if (s == null) return;
            var role = s.Roles.LocalRole;
            if (role != _shown && role != RoleType.None)
                Reveal(role);

            // Applied every frame while the player has no role and is not alive. _shown stays
            // None, so the animation block below never overwrites this text.
            if (role == RoleType.None && !s.LocalIsAlive)
            {
                _kicker.text = "THIS ROUND";
                _role.text = "SPECTATOR";
                _role.color = UITheme.TextDim;
                _desc.text = "You joined mid-round. Watch closely, you play next round.";
                _desc.alpha = 1f;
            }

            // Typewriter + bar grow + text fade
            float t = Time.unscaledTime - _revealAt;
            if (_shown != RoleType.None)
            {
                // One character per 0.06 s. At t = 0.13 that is floor(2.17) = 2 characters. A
                // faint cursor follows until the whole text is shown.
                int chars = Mathf.Clamp(Mathf.FloorToInt(t / 0.06f), 0, _roleText.Length);
                _role.text = _roleText.Substring(0, chars) + (chars < _roleText.Length ? "<color=#ffffff40>_</color>" : "");
                // The bar starts growing at 0.3 s and reaches 520 at 0.9 s, eased with a cubic
                // ease-out.
                _bar.sizeDelta = new Vector2(Mathf.Lerp(10f, 520f, UITween.EaseOutCubic(Mathf.Clamp01((t - 0.3f) / 0.6f))), 5f);
                // The description fades in over 0.6–1.0 s and the objectives over 0.9–1.4 s, after
                // the role text has begun.
                _desc.alpha = Mathf.Clamp01((t - 0.6f) / 0.4f);
                _objectives.alpha = Mathf.Clamp01((t - 0.9f) / 0.5f);
            }

            // Scan loop
            float sweep = Mathf.Repeat(Time.unscaledTime * 0.35f, 1f);
            _scan.anchorMin = new Vector2(0f, sweep);
            _scan.anchorMax = new Vector2(1f, sweep);

            var c = _flash.color;
            // Alpha falls by 1.2 per second, so the Liar's 0.45 flash is gone after about 0.375 s.
            c.a = Mathf.MoveTowards(c.a, 0f, Time.unscaledDeltaTime * 1.2f);
            _flash.color = c;
        }

        /// <summary>
        /// Full text the typewriter reveals; empty until the first Reveal.
        /// </summary>
        string _roleText = "";

        void Reveal(RoleType role)
        {
            _shown = role;
            _revealAt = Time.unscaledTime;
            // Without a role definition, the upper-cased enum name, the default text colour and
            // empty description and objectives are used.
            var def = GameDatabase.Instance.GetRole(role);
            var col = def != null ? def.color : UITheme.Text;
            _roleText = def != null ? def.displayName.ToUpperInvariant() : role.ToString().ToUpperInvariant();
            _role.color = col;
            _barImg.color = col;
            _scanImg.color = UITheme.WithAlpha(col, 0.45f);
            _kicker.text = "YOUR ROLE";
            _desc.text = def != null ? def.description : "";
            var sb = new System.Text.StringBuilder();
            if (def != null && def.objectives != null)
                foreach (var o in def.objectives) sb.Append("·  ").Append(o).Append('\n');
            if (role == RoleType.Liar)
            {
                sb.Append("\n<color=#" + UITheme.Hex(UITheme.Liar) + "><b>SABOTAGE</b></color>   ");
                var db = GameDatabase.Instance;
                // Sabotages are listed in database order with 1-based numbers.
                for (int i = 0; i < db.sabotages.Length; i++)
                    sb.Append($"[{i + 1}] {db.sabotages[i].displayName}    ");
                _flash.color = UITheme.WithAlpha(UITheme.Liar, 0.45f);
            }
            _objectives.text = sb.ToString();
            AudioManager.Play(role == RoleType.Liar ? Sfx.RoleLiar : Sfx.Reveal);
        }
    }
}
