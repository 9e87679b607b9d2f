using System.Text;
using Unity.Collections;
using UnityEngine;

namespace LastLie.Utilities
{
    public static class TextUtil
    {
        /// <summary>
        /// Scrubs control characters (so a name can't blank out or inject a newline), trims whitespace,
        /// enforces a hard length cap, and ensures the result fits in maxBytes UTF-8 bytes.
        /// </summary>
        public static string Sanitize(string input, int maxChars, int maxBytes)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;

            var sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                // Control characters are dropped before Trim, so leading whitespace exposed by the
                // removal is also trimmed.
                if (char.IsControl(c)) continue;
                // Replace '<' and '>' so a name can never open or close a TextMeshPro rich-text tag.
                sb.Append(c == '<' ? '‹' : c == '>' ? '›' : c);
            }
            string s = sb.ToString().Trim();

            // Cutting at a char index can split a surrogate pair.
            if (s.Length > maxChars) s = s.Substring(0, maxChars);
            // This drops one char at a time until the UTF-8 size fits, so "ééé" with maxBytes 4
            // becomes "éé".
            while (s.Length > 0 && Encoding.UTF8.GetByteCount(s) > maxBytes)
            {
                s = s.Substring(0, s.Length - 1);
            }
            return s;
        }

        /// <summary>Sanitize for display names. Falls back to "Player" if nothing printable remains.</summary>
        public static string SanitizeName(string input)
        {
            // The 16-character and 29-byte caps match ToFixed32.
            string s = Sanitize(input, 16, 29);
            return string.IsNullOrWhiteSpace(s) ? "Player" : s;
        }

        /// <summary>
        /// The 29-byte cap keeps the text within FixedString32Bytes capacity.
        /// </summary>
        public static FixedString32Bytes ToFixed32(string s) => new FixedString32Bytes(Sanitize(s, 16, 29));
        public static FixedString512Bytes ToFixed512(this string s) => new FixedString512Bytes(Sanitize(s, 120, 500));

        public static string FormatTime(float seconds)
        {
            if (seconds < 0) seconds = 0;
            // The count rounds up, so 0.2 seconds shows "0:01" and 61 seconds shows "1:01".
            int s = Mathf.CeilToInt(seconds);
            return $"{s / 60}:{s % 60:00}";
        }
    }
}
