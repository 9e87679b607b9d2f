/*
 * Builds one modal card and reuses it for every prompt. Open rewrites the title, message, button
 * labels and stored callbacks, then shows the card above the other screens. The button lambdas
 * read the stored callbacks when clicked, so the latest Open decides what each button does without
 * rebuilding anything.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI.Screens
{
    /// <summary>Centered prompt with up to two buttons.</summary>
    public class DialogScreen : UIScreen
    {
        private TextMeshProUGUI _title, _message;
        private Button _a, _b;
        private Action _actionA, _actionB;

        protected override void Build()
        {
            var root = Root;
            UIFactory.Backdrop(root, UITheme.Backdrop);

            var card = UIFactory.Panel(root, "Panel", UITheme.Panel);
            UIFactory.Place(card.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640, 340));
            UIFactory.VList(card, 16, 34, TextAnchor.UpperLeft);

            _title = UIFactory.Text(card.transform, "", 32, UITheme.Text, style: FontStyles.Bold);
            UIFactory.Layout(_title, preferredH: 44);

            _message = UIFactory.Text(card.transform, "", 20, UITheme.TextDim, TextAlignmentOptions.TopLeft);
            UIFactory.Layout(_message, preferredH: 120, flexibleH: 1);

            var row = UIFactory.Row(card.transform, 54, 12);
            row.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;

            // The secondary button is added first, so in the right-aligned row the primary button
            // sits rightmost.
            _b = UIFactory.Button(row, "B", () => Choose(_actionB), ButtonStyle.Secondary, 56);
            UIFactory.Layout(_b, preferredW: 200, preferredH: 54);
            _a = UIFactory.Button(row, "A", () => Choose(_actionA), ButtonStyle.Primary, 56);
            UIFactory.Layout(_a, preferredW: 200, preferredH: 54);
        }

        /// <summary>Shows the dialog. A null action just closes it.</summary>
        public void Open(string title, string message, (string label, Action action) primary, (string label, Action action) secondary)
        {
            _title.text = title;
            _message.text = message;

            // A null label falls back to OK, and the primary button is never hidden.
            UIFactory.SetLabel(_a, primary.label ?? "OK");
            _actionA = primary.action;

            // Passing default as the secondary tuple gives a null label, which hides the second
            // button.
            _b.gameObject.SetActive(secondary.label != null);
            if (secondary.label != null) UIFactory.SetLabel(_b, secondary.label);
            _actionB = secondary.action;

            Show();
            // Making the root the last child under the canvas draws the dialog over sibling
            // screens built after it.
            Root.SetAsLastSibling();
        }

        private void Choose(Action action)
        {
            // Hiding first lets the action call Open again. In the other order, Show would see
            // Visible still true and return, and the later Hide would close the new dialog.
            Hide();
            action?.Invoke();
        }
    }
}
