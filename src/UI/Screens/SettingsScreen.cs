/*
 * Builds the settings panel, whose rows write straight into the shared SettingsService data.
 * Stepper rows change a value and call Apply. Each one also registers a closure that redraws its
 * label, and RefreshAll runs every closure after any step. Slider rows call Apply on change,
 * except mouse sensitivity. OnShow copies the stored values into the sliders without firing their
 * callbacks, then refreshes the labels. Close saves the data before hiding the screen.
 */
using System;
using System.Collections.Generic;
using LastLie.Core;
using LastLie.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    public class SettingsScreen : UIScreen
    {
        /// <summary>
        /// Read through on every access, so all rows see the same live settings object.
        /// </summary>
        static SettingsData Data => SettingsService.Instance.Data;

        Slider _master, _music, _sfx, _sens;
        /// <summary>
        /// One label-refresh closure per Stepper row, run together by RefreshAll.
        /// </summary>
        readonly List<Action> _refreshers = new List<Action>();
        /// <summary>
        /// Resolution cycle list built on first use. Entry 0 is (0,0), which stands for native.
        /// </summary>
        readonly List<Vector2Int> _resolutions = new List<Vector2Int>();

        protected override void Build()
        {
            UIFactory.Backdrop(Root, UITheme.Backdrop);
            var panel = UIFactory.Panel(Root, "Panel", UITheme.Panel);
            UIFactory.Place(panel.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(820f, 760f));
            UIFactory.VList(panel, 14f, 36);

            UIFactory.Layout(UIFactory.Text(panel.transform, "SETTINGS", 40f, UITheme.Text, TextAlignmentOptions.MidlineLeft, FontStyles.Bold), preferredH: 52f);

            Section(panel.transform, "GRAPHICS");
            // A stored quality outside the valid range displays and steps from the current level.
            // The step wraps: with 6 levels at index 0, stepping back gives (0 - 1 + 6) % 6 = 5.
            Stepper(panel.transform, "Quality",
                () => Data.quality >= 0 && Data.quality < QualitySettings.names.Length ? QualitySettings.names[Data.quality] : QualitySettings.names[QualitySettings.GetQualityLevel()],
                dir => { int n = QualitySettings.names.Length; int cur = Data.quality >= 0 ? Data.quality : QualitySettings.GetQualityLevel(); Data.quality = (cur + dir + n) % n; SettingsService.Instance.Apply(); });
            Stepper(panel.transform, "Resolution", ResolutionLabel, StepResolution);
            // Either arrow simply toggles fullscreen, since the direction is ignored.
            Stepper(panel.transform, "Display", () => Data.fullscreen ? "Fullscreen" : "Windowed", _ => { Data.fullscreen = !Data.fullscreen; SettingsService.Instance.Apply(); });

            Section(panel.transform, "AUDIO");
            _master = SliderRow(panel.transform, "Master Volume", 0f, 1f, v => { Data.masterVolume = v; SettingsService.Instance.Apply(); });
            _music = SliderRow(panel.transform, "Music Volume", 0f, 1f, v => { Data.musicVolume = v; SettingsService.Instance.Apply(); });
            _sfx = SliderRow(panel.transform, "SFX Volume", 0f, 1f, v => { Data.sfxVolume = v; SettingsService.Instance.Apply(); });

            Section(panel.transform, "CONTROLS");
            // Only stores the value; unlike the volume rows it does not call Apply.
            _sens = SliderRow(panel.transform, "Mouse Sensitivity", 0.2f, 3f, v => { Data.mouseSensitivity = v; });

            UIFactory.Layout(UIFactory.Text(panel.transform, "WASD move · Shift sprint · E interact (hold) · Right-drag rotate camera · Wheel zoom · 1-4 sabotage (Liar) · Enter chat · Esc menu",
                15f, UITheme.TextFaint, align: TextAlignmentOptions.MidlineLeft), preferredH: 40f);

            // The flexible spacer takes the leftover height, pushing the Done button to the bottom
            // of the panel.
            UIFactory.Layout(UIFactory.Rect(panel.transform, "Spacer"), preferredH: 4f, flexibleH: 1f);
            UIFactory.Button(panel.transform, "Done", Close, ButtonStyle.Primary, 56f);
        }

        static void Section(Transform parent, string title)
        {
            UIFactory.Layout(UIFactory.Text(parent, title, 15f, UITheme.Accent, TextAlignmentOptions.BottomLeft, FontStyles.Bold), preferredH: 28f);
        }

        void Stepper(Transform parent, string label, Func<string> value, Action<int> step)
        {
            var row = UIFactory.Row(parent, 44f, 10f);
            UIFactory.Layout(UIFactory.Text(row, label, 20f, UITheme.TextDim, align: TextAlignmentOptions.MidlineLeft), preferredW: 260f, preferredH: 44f);
            var valueText = UIFactory.Text(row, "", 20f, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold);
            // After any step every label is redrawn, not just this row's.
            var minus = UIFactory.Button(row, "<", () => { step(-1); RefreshAll(); }, ButtonStyle.Secondary, 40f);
            UIFactory.Layout(minus, preferredW: 48f, preferredH: 40f);
            // Moving the value text after the minus button, before the plus is added, gives the
            // order label, <, value, >.
            valueText.transform.SetAsLastSibling();
            UIFactory.Layout(valueText, preferredW: 300f, preferredH: 40f);
            var plus = UIFactory.Button(row, ">", () => { step(1); RefreshAll(); }, ButtonStyle.Secondary, 40f);
            UIFactory.Layout(plus, preferredW: 48f, preferredH: 40f);
            // The closure keeps this row's text and value getter for later refreshes.
            _refreshers.Add(() => valueText.text = value());
        }

        static Slider SliderRow(Transform parent, string label, float min, float max, Action<float> onChange)
        {
            var row = UIFactory.Row(parent, 40f, 16f);
            UIFactory.Layout(UIFactory.Text(row, label, 20f, UITheme.TextDim, align: TextAlignmentOptions.MidlineLeft), preferredW: 260f, preferredH: 40f);
            // Sliders start at their minimum; OnShow loads the real values.
            var s = UIFactory.Slider(row, min, max, min, onChange);
            UIFactory.Layout(s, 420f, 30f, 1f);
            return s;
        }

        string ResolutionLabel()
        {
            // A width of zero or less means native; the label shows the display's own size.
            if (Data.resolutionWidth <= 0) return $"Native ({Display.main.systemWidth}×{Display.main.systemHeight})";
            return $"{Data.resolutionWidth}×{Data.resolutionHeight}";
        }

        void StepResolution(int dir)
        {
            // Filled once. Sizes repeated at different refresh rates are skipped, as are widths
            // under 1024.
            if (_resolutions.Count == 0)
            {
                _resolutions.Add(Vector2Int.zero); // native
                foreach (var r in Screen.resolutions)
                {
                    var v = new Vector2Int(r.width, r.height);
                    if (!_resolutions.Contains(v) && r.width >= 1024) _resolutions.Add(v);
                }
            }
            // Negative stored sizes clamp to (0,0), the native entry. A size missing from the list
            // also starts from index 0.
            int idx = _resolutions.IndexOf(new Vector2Int(Math.Max(0, Data.resolutionWidth), Math.Max(0, Data.resolutionHeight)));
            if (idx < 0) idx = 0;
            // Wraps around both ends: with 4 entries, stepping back from 0 gives (0 - 1 + 4) % 4 =
            // 3.
            int next = (idx + dir + _resolutions.Count) % _resolutions.Count;
            Data.resolutionWidth = _resolutions[next].x;
            Data.resolutionHeight = _resolutions[next].y;
            SettingsService.Instance.Apply();
        }

        void RefreshAll() { foreach (var r in _refreshers) r(); }

        protected override void OnShow()
        {
            // SetValueWithoutNotify keeps this sync from triggering onChange and another Apply.
            _master.SetValueWithoutNotify(Data.masterVolume);
            _music.SetValueWithoutNotify(Data.musicVolume);
            _sfx.SetValueWithoutNotify(Data.sfxVolume);
            _sens.SetValueWithoutNotify(Data.mouseSensitivity);
            RefreshAll();
        }

        public void Close()
        {
            // Saving first persists every change made while the screen was open before it
            // disappears.
            SettingsService.Instance.Save();
            Hide();
        }
    }
}
