using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace LastLie.UI
{
	/// <summary>
	/// Joins and connects Arabic letters. Without this, TMP shows Arabic script
	/// one letter at a time with no joining, which is unreadable. Every letter
	/// has up to four presentation forms: isolated, final, initial and medial.
	/// The letters on either side decide which form is used, so the shaping has
	/// to happen in code. Each letter maps straight to its presentation-form
	/// code point. Runs of Arabic are then reversed into visual order for TMP's
	/// left-to-right layout.
	/// </summary>
	public class ArabicShaper : ITextPreprocessor
	{
		/// <summary>isolated, final, initial, medial</summary>
		private static readonly Dictionary<char, (char isolated, char final, char initial, char medial)> Forms =
			new Dictionary<char, (char, char, char, char)>
		{
			{ 'ء', ('ﺀ', 'ﺀ', '\0', '\0') },
			{ 'آ', ('ﺁ', 'ﺂ', '\0', '\0') },
			{ 'أ', ('ﺃ', 'ﺄ', '\0', '\0') },
			{ 'ؤ', ('ﺅ', 'ﺆ', '\0', '\0') },
			{ 'إ', ('ﺇ', 'ﺈ', '\0', '\0') },
			{ 'ئ', ('ﺉ', 'ﺊ', 'ﺋ', 'ﺌ') },
			{ 'ا', ('ﺍ', 'ﺎ', '\0', '\0') },
			{ 'ب', ('ﺏ', 'ﺐ', 'ﺑ', 'ﺒ') },
			{ 'ة', ('ﺓ', 'ﺔ', '\0', '\0') },
			{ 'ت', ('ﺕ', 'ﺖ', 'ﺗ', 'ﺘ') },
			{ 'ث', ('ﺙ', 'ﺚ', 'ﺛ', 'ﺜ') },
			{ 'ج', ('ﺝ', 'ﺞ', 'ﺟ', 'ﺠ') },
			{ 'ح', ('ﺡ', 'ﺢ', 'ﺣ', 'ﺤ') },
			{ 'خ', ('ﺥ', 'ﺦ', 'ﺧ', 'ﺨ') },
			{ 'د', ('ﺩ', 'ﺪ', '\0', '\0') },
			{ 'ذ', ('ﺫ', 'ﺬ', '\0', '\0') },
			{ 'ر', ('ﺭ', 'ﺮ', '\0', '\0') },
			{ 'ز', ('ﺯ', 'ﺰ', '\0', '\0') },
			{ 'س', ('ﺱ', 'ﺲ', 'ﺳ', 'ﺴ') },
			{ 'ش', ('ﺵ', 'ﺶ', 'ﺷ', 'ﺸ') },
			{ 'ص', ('ﺹ', 'ﺺ', 'ﺻ', 'ﺼ') },
			{ 'ض', ('ﺽ', 'ﺾ', 'ﺿ', 'ﻀ') },
			{ 'ط', ('ﻁ', 'ﻂ', 'ﻃ', 'ﻄ') },
			{ 'ظ', ('ﻅ', 'ﻆ', 'ﻇ', 'ﻈ') },
			{ 'ع', ('ﻉ', 'ﻊ', 'ﻋ', 'ﻌ') },
			{ 'غ', ('ﻍ', 'ﻎ', 'ﻏ', 'ﻐ') },
			{ 'ـ', ('ـ', 'ـ', 'ـ', 'ـ') },
			{ 'ف', ('ﻑ', 'ﻒ', 'ﻓ', 'ﻔ') },
			{ 'ق', ('ﻕ', 'ﻖ', 'ﻗ', 'ﻘ') },
			{ 'ك', ('ﻙ', 'ﻚ', 'ﻛ', 'ﻜ') },
			{ 'ل', ('ﻝ', 'ﻞ', 'ﻟ', 'ﻠ') },
			{ 'م', ('ﻡ', 'ﻢ', 'ﻣ', 'ﻤ') },
			{ 'ن', ('ﻥ', 'ﻦ', 'ﻧ', 'ﻨ') },
			{ 'ه', ('ﻩ', 'ﻪ', 'ﻫ', 'ﻬ') },
			{ 'و', ('ﻭ', 'ﻮ', '\0', '\0') },
			{ 'ى', ('ﻯ', 'ﻰ', '\0', '\0') },
			{ 'ي', ('ﻱ', 'ﻲ', 'ﻳ', 'ﻴ') },
		};

		/// <summary>Lam-alef ligatures: isolated form, final form.</summary>
		private static readonly Dictionary<char, (char isolated, char final)> LamAlef =
			new Dictionary<char, (char, char)>
		{
			{ 'آ', ('ﻵ', 'ﻶ') },
			{ 'أ', ('ﻷ', 'ﻸ') },
			{ 'إ', ('ﻹ', 'ﻺ') },
			{ 'ا', ('ﻻ', 'ﻼ') },
		};

		/// <summary>Whether a letter connects to the letter after it.</summary>
		private static bool JoinsForward(char c)
		{
			// Only letters with an initial form connect forward; a '\0' initial marks a
			// right-joining letter such as alef, dal or waw, which ends a word's joining.
			return Forms.TryGetValue(c, out var f) && f.initial != '\0';
		}

		/// <summary>Tashkeel — combining marks that carry no shaping of their own.</summary>
		private static bool IsDiacritic(char c)
		{
			// Covers the Arabic harakat block plus the superscript alef; these are skipped when
			// looking for neighbours so a vowelled word still joins.
			return (c >= 0x064B && c <= 0x065F) || c == 0x0670;
		}

		/// <summary>
		/// Shape a string: letters → joined presentation forms, still in
		/// logical order.
		/// </summary>
		public static string Shape(string s)
		{
			var shaped = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				// Anything outside the table (spaces, digits, Latin, diacritics) is copied as is
				// and breaks joining for its neighbours.
				if (!Forms.ContainsKey(c)) { shaped.Append(c); continue; }

				char prev = PrevLetter(s, i);
				// A letter joins the one before it if that one connects forward.
				bool joinPrev = prev != '\0' && JoinsForward(prev);

				// Lam-alef: a Lam followed by Alef becomes the Alef's ligature form.
				if (c == 'ل')
				{
					int n = NextLetterIndex(s, i);
					// The ligature replaces both letters, so the Lam's own form is never written;
					// only the letter before decides isolated or final.
					if (n >= 0 && LamAlef.TryGetValue(s[n], out var la))
					{
						shaped.Append(joinPrev ? la.final : la.isolated);
						// Diacritics between the Lam and the Alef are kept, placed after the
						// ligature.
						for (int k = i + 1; k < n; k++) shaped.Append(s[k]);
						// Skips past the Alef so it is not shaped a second time.
						i = n;
						continue;
					}
				}

				int nextIdx = NextLetterIndex(s, i);
				// The next letter must be in the table and not a lone hamza, which joins to nothing,
				// and this letter must join forward, for a link to the left.
				bool joinNext = nextIdx >= 0 && Forms.ContainsKey(s[nextIdx]) && s[nextIdx] != 'ء' && JoinsForward(c);
				var f = Forms[c];
				char form = joinPrev && joinNext ? f.medial
					: joinPrev ? f.final
					: joinNext ? f.initial
					: f.isolated;
				// Right-joining letters have no initial or medial form; a '\0' pick falls back to
				// isolated, e.g. alef after beh uses final but alef before beh uses isolated.
				shaped.Append(form == '\0' ? f.isolated : form);
			}
			return shaped.ToString();
		}

		/// <summary>The previous non-diacritic character, skipping tashkeel.</summary>
		private static char PrevLetter(string s, int i)
		{
			for (int k = i - 1; k >= 0; k--)
				if (!IsDiacritic(s[k])) return Forms.ContainsKey(s[k]) ? s[k] : '\0';
			return '\0';
		}

		private static int NextLetterIndex(string s, int i)
		{
			for (int k = i + 1; k < s.Length; k++)
				if (!IsDiacritic(s[k])) return Forms.ContainsKey(s[k]) ? k : -1;
			return -1;
		}

		/// <summary>
		/// Reverse each run of Arabic-block characters in place, keeping any
		/// Latin/digit runs intact and in their own reading order. This is what
		/// turns logical order into the visual order a left-to-right renderer wants.
		/// </summary>
		public static string ReverseRtlRuns(string s)
		{
			var a = s.ToCharArray();
			int i = 0;
			while (i < a.Length)
			{
				if (!IsArabic(a[i])) { i++; continue; }
				int start = i, end = i;
				// Spaces inside a run are absorbed so a whole phrase flips as one; trailing spaces
				// are left out by tracking end separately.
				while (i < a.Length && (IsArabic(a[i]) || a[i] == ' '))
				{
					if (IsArabic(a[i])) end = i;
					i++;
				}
				// Reverses only up to the last Arabic character, so spaces after the run stay
				// where they are.
				System.Array.Reverse(a, start, end - start + 1);
				// Reversal put each mark before its letter and turned numbers around: each mark
				// cluster and each run of Arabic-Indic digits is turned back.
				for (int j = start; j <= end; j++)
				{
					int k = j;
					if (char.IsDigit(a[j])) while (k < end && char.IsDigit(a[k + 1])) k++;
					else while (k < end && IsDiacritic(a[k])) k++;
					System.Array.Reverse(a, j, k - j + 1);
					j = k;
				}
				i = end + 1;
			}
			return new string(a);
		}

		private static bool IsArabic(char c)
		{
			return (c >= 0x0600 && c <= 0x06FF)   // Arabic
				|| (c >= 0xFB50 && c <= 0xFDFF)   // presentation forms-A
				|| (c >= 0xFE70 && c <= 0xFEFF);  // presentation forms-B
		}

		// TMP pipeline.

		public static readonly ArabicShaper Instance = new ArabicShaper();

		public string PreprocessText(string text)
		{
			if (string.IsNullOrEmpty(text)) return text;
			bool hasArabic = false;
			// The check looks only at the base Arabic block, so text already in presentation forms
			// passes through unchanged and is not reversed again.
			foreach (char c in text) if (c >= 0x0600 && c <= 0x06FF) { hasArabic = true; break; }
			return hasArabic ? ReverseRtlRuns(Shape(text)) : text;
		}
	}
}
