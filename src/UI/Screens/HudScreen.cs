using System.Collections.Generic;
using System.Text;
using LastLie.Gameplay;
using LastLie.Players;
using LastLie.Sabotage;
using LastLie.Tasks;
using LastLie.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    /// <summary>
    /// The in-round overlay: timer, role and private tasks, shared progress, the interaction
    /// prompt, abilities and the active event. It draws no backdrop, so the map stays in view.
    /// </summary>
    public class HudScreen : UIScreen
    {
        private TextMeshProUGUI _timer, _message, _role, _tasks, _progressLabel, _prompt, _eventName, _eventInfo;
        private UIBar _progress, _hold;
        private RectTransform _promptPanel, _abilityRow;
        private Image _event;
        private readonly List<(Ability ability, TextMeshProUGUI label)> _chips = new List<(Ability, TextMeshProUGUI)>();
        private PlayerController _player;
        private PlayerInteractor _interactor;
        /// <summary>
        /// Both start dirty so that the first Tick fills the task list and the ability row.
        /// </summary>
        private bool _tasksDirty = true, _abilitiesDirty = true;

        protected override void Build()
        {
            // Top centre: phase timer and message.
            var top = UIFactory.Rect(Root, "Phase");
            UIFactory.Place(top, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -70f), new Vector2(800f, 110f));
            UIFactory.VList(top, 0f);
            _timer = UIFactory.Text(top, "", 52f, UITheme.Text, TextAlignmentOptions.Center, FontStyles.Bold);
            UIFactory.Layout(_timer, preferredH: 64f);
            _message = UIFactory.Text(top, "", 20f, UITheme.TextDim, TextAlignmentOptions.Center);
            UIFactory.Layout(_message, preferredH: 30f);

            // Top left: role, shared progress and the private task list.
            var card = UIFactory.Panel(Root, "Tasks", UITheme.PanelGlass, UIFactory.RoundedSmall);
            // The pivot sits in the anchored corner, so the position offsets the card 24 in from
            // the top-left.
            card.rectTransform.pivot = new Vector2(0f, 1f);
            UIFactory.Place(card.rectTransform, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(24f, -24f), new Vector2(400f, 0f));
            UIFactory.VList(card, 8f, 18);
            UIFactory.FitVertical(card);
            _role = UIFactory.Text(card.transform, "", 30f, UITheme.Text, style: FontStyles.Bold);
            _role.richText = true;
            UIFactory.Layout(_role, preferredH: 38f);
            _progressLabel = UIFactory.Text(card.transform, "", 15f, UITheme.TextDim, style: FontStyles.Bold);
            UIFactory.Layout(_progressLabel, preferredH: 20f);
            _progress = Bar(card.transform, UITheme.Success, 12f);
            _tasks = UIFactory.Text(card.transform, "", 18f, UITheme.Text, TextAlignmentOptions.TopLeft);
            _tasks.richText = true;
            UIFactory.Layout(_tasks, preferredH: 150f);

            // Top right: the active event, hidden while none runs.
            _event = UIFactory.Card(Root, "Event", UITheme.PanelGlass, 1.5f);
            _event.rectTransform.pivot = new Vector2(1f, 1f);
            UIFactory.Place(_event.rectTransform, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-24f, -24f), new Vector2(440f, 100f));
            UIFactory.VList(_event, 4f, 16);
            _eventName = UIFactory.Text(_event.transform, "", 24f, UITheme.Warning, style: FontStyles.Bold);
            UIFactory.Layout(_eventName, preferredH: 30f);
            _eventInfo = UIFactory.Text(_event.transform, "", 16f, UITheme.TextDim, TextAlignmentOptions.TopLeft);
            UIFactory.Layout(_eventInfo, preferredH: 36f);

            // Bottom centre: what E would do here, and how far the hold has got.
            _promptPanel = UIFactory.Panel(Root, "Prompt", UITheme.PanelGlass, UIFactory.RoundedSmall).rectTransform;
            UIFactory.Place(_promptPanel, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 200f), new Vector2(640f, 86f));
            UIFactory.VList(_promptPanel, 8f, 14);
            _prompt = UIFactory.Text(_promptPanel, "", 22f, UITheme.Text, TextAlignmentOptions.Center);
            _prompt.richText = true;
            UIFactory.Layout(_prompt, preferredH: 30f);
            _hold = Bar(_promptPanel, UITheme.Accent, 10f);

            // Bottom right: one chip per ability, rebuilt when the list changes.
            _abilityRow = UIFactory.Rect(Root, "Abilities");
            _abilityRow.pivot = new Vector2(1f, 0f);
            UIFactory.Place(_abilityRow, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-24f, 24f), new Vector2(900f, 70f));
            UIFactory.HList(_abilityRow, 10f, 0, TextAnchor.MiddleRight);
        }

        /// <summary>A track with a fill that UIBar sizes from 0 to 1.</summary>
        private static UIBar Bar(Transform parent, Color color, float height)
        {
            var track = UIFactory.Panel(parent, "Bar", UITheme.Field, UIFactory.RoundedSmall);
            UIFactory.Layout(track, preferredH: height);
            var fill = UIFactory.Panel(track.transform, "Fill", color, UIFactory.RoundedSmall);
            UIFactory.Stretch(fill.rectTransform);
            var bar = track.gameObject.AddComponent<UIBar>();
            bar.fill = fill.rectTransform;
            bar.fillImage = fill;
            // The bar starts empty until the first Tick.
            bar.Set(0f);
            return bar;
        }

        protected override void OnShow()
        {
            TaskService.LocalTasksChanged += MarkTasks;
            SabotageService.LocalCooldownsChanged += MarkAbilities;
            // Changes raised while the screen was hidden were not heard, so both lists are rebuilt
            // on show.
            _tasksDirty = _abilitiesDirty = true;
        }

        protected override void OnHide()
        {
            // This pairs with OnShow. The events are static, so a hidden screen keeps no handler
            // on them.
            TaskService.LocalTasksChanged -= MarkTasks;
            SabotageService.LocalCooldownsChanged -= MarkAbilities;
        }

        private void MarkTasks() => _tasksDirty = true;
        private void MarkAbilities() => _abilitiesDirty = true;

        public override void Tick()
        {
            var s = GameSession.Instance;
            // Without a session the texts keep their last values.
            if (s == null) return;

            _timer.text = TextUtil.FormatTime(s.Match.TimeRemaining);
            _message.text = s.Match.PhaseMessage.Value.ToString();

            // No role means the player joined mid-round and is only watching.
            var def = s.Roles.LocalDefinition;
            // The size tag works because richText is on for _role.
            _role.text = def == null ? "SPECTATOR" : def.displayName.ToUpperInvariant() + (s.LocalIsAlive ? "" : "  <size=18>(ghost)</size>");
            _role.color = def != null ? def.color : UITheme.TextDim;

            float progress = s.Tasks.Progress01;
            _progress.Set(progress);
            // Floor keeps 100% for a finished bar. For example, 0.996 shows 99%.
            _progressLabel.text = $"TEAM PROGRESS  {Mathf.FloorToInt(progress * 100f)}%";
            // The bar updates every tick, while the task text is rebuilt only after a change
            // event.
            if (_tasksDirty) RebuildTasks(s.Tasks);

            TickPrompt();
            TickAbilities();

            var ev = s.Events.Active;
            _event.gameObject.SetActive(ev != null);
            if (ev != null)
            {
                // Rounds up, so 0.2 s left shows "1s" and the event never reads 0s while it is
                // active.
                _eventName.text = $"{ev.displayName.ToUpperInvariant()}  {Mathf.CeilToInt(s.Events.ActiveRemaining)}s";
                _eventName.color = ev.color;
                _eventInfo.text = ev.description;
            }
        }

        private void RebuildTasks(TaskService tasks)
        {
            _tasksDirty = false;
            var b = new StringBuilder();
            foreach (var t in tasks.LocalTasks)
            {
                var d = t.Def;
                if (t.Done) b.Append($"<color=#{UITheme.Hex(UITheme.Success)}><s>{d.displayName}</s></color>\n");
                else
                {
                    // Multi-step tasks show how far they are, e.g. "1/3".
                    string steps = d.steps.Length > 1 ? $"  {t.Step}/{d.steps.Length}" : "";
                    b.Append($"{d.displayName}{steps}  <color=#{UITheme.Hex(UITheme.TextFaint)}>{d.room}</color>\n");
                }
            }
            // An empty list still shows a line, so the card never collapses to nothing.
            _tasks.text = b.Length > 0 ? b.ToString() : $"<color=#{UITheme.Hex(UITheme.TextFaint)}>No tasks.</color>";
        }

        private void TickPrompt()
        {
            // The interactor sits on the local player's object; it is looked up again only when
            // that player changes.
            if (_player != PlayerController.Local)
            {
                _player = PlayerController.Local;
                _interactor = _player != null ? _player.GetComponent<PlayerInteractor>() : null;
            }
            var target = _interactor != null ? _interactor.Current : null;
            string prompt = target != null ? target.Prompt : null;
            _promptPanel.gameObject.SetActive(!string.IsNullOrEmpty(prompt));
            // A non-empty prompt implies a target, and so an interactor, which _hold relies on
            // below.
            if (string.IsNullOrEmpty(prompt)) return;
            _prompt.text = $"<b>[E]</b>  {prompt}";
            _hold.Set(_interactor.HoldProgress01);
        }

        private void TickAbilities()
        {
            // This reads the _player that TickPrompt refreshed, so TickPrompt must run first.
            var abilities = _player != null ? _player.Abilities : null;
            // The list is rebuilt on a role change, so a new count also means new chips.
            if (_abilitiesDirty || (abilities?.Count ?? 0) != _chips.Count) RebuildAbilities(abilities);
            foreach (var (ability, label) in _chips)
            {
                float cd = ability.CooldownRemaining;
                // ACTIVE takes precedence over a cooldown. A cooldown of 0.3 s shows "1s", and
                // only 0 shows READY.
                string state = ability.IsActive ? "<color=#4DEB99>ACTIVE</color>" : cd > 0f ? $"<color=#7f8a9c>{Mathf.CeilToInt(cd)}s</color>" : "READY";
                label.text = $"<b>[{ability.KeyHint}]</b> {ability.Name}\n<size=14>{state}</size>";
            }
        }

        private void RebuildAbilities(List<Ability> abilities)
        {
            _abilitiesDirty = false;
            // The row and _chips are cleared together, so chip i always labels ability i.
            UIFactory.Clear(_abilityRow);
            _chips.Clear();
            // A null list leaves both empty, which matches the count of 0 checked in
            // TickAbilities.
            if (abilities == null) return;
            foreach (var a in abilities)
            {
                var chip = UIFactory.Panel(_abilityRow, "Ability", UITheme.PanelGlass, UIFactory.RoundedSmall);
                UIFactory.Layout(chip, preferredW: 170f, preferredH: 64f);
                // Sabotage abilities are tinted in the Liar colour so they stand apart from
                // ordinary ones.
                var label = UIFactory.Text(chip.transform, "", 17f, a is SabotageAbility ? UITheme.Liar : UITheme.Text, TextAlignmentOptions.Center);
                label.richText = true;
                UIFactory.Stretch(label.rectTransform);
                _chips.Add((a, label));
            }
        }
    }
}
