// Stand-in for the ArabicSupport asset's ArabicFixer: shapes Arabic and Persian letters into their joined forms and reverses them for left-to-right display.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
	public static class ArabicFixer
	{
		// Forms per letter (1 alone, 2 right-joining, 4 dual-joining) for U+0621-063A and U+0641-064A; their isolated forms follow each other from U+FE80 in Presentation Forms-B.
		const string Counts = "12222424244444222244444444" + "4444444224";
		// Persian letters, with their isolated forms in Presentation Forms-A.
		const string Persian = "\u067E\u0686\u0698\u06A9\u06AF\u06CC";
		static readonly int[] PersianIso = { 0xFB56, 0xFB7A, 0xFB8A, 0xFB8E, 0xFB92, 0xFBFC };
		const string Alefs = "\u0622\u0623\u0625\u0627";

		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			if (string.IsNullOrEmpty(str))
				return str;
			string[] lines = str.Split('\n');
			for (int i = 0; i < lines.Length; i++)
				lines[i] = FixLine(lines[i], showTashkeel, useHinduNumbers);
			return string.Join("\n", lines);
		}

		static bool IsMark(char c) { return c >= '\u064B' && c <= '\u065F' || c == '\u0670'; }

		// Isolated form of c, and its number of forms in n (0: not a joining letter; tatweel joins both ways but keeps its code).
		static int Forms(char c, out int n)
		{
			int k = c >= '\u0621' && c <= '\u063A' ? c - 0x621 : c >= '\u0641' && c <= '\u064A' ? c - 0x641 + 26 : -1;
			n = 0;
			if (k < 0) {
				int p = Persian.IndexOf(c);
				if (p >= 0) {
					n = c == '\u0698' ? 2 : 4;
					return PersianIso[p];
				}
				if (c == '\u0640')
					n = 4;
				return c;
			}
			int b = 0xFE80;
			for (int i = 0; i < k; i++)
				b += Counts[i] - '0';
			n = Counts[k] - '0';
			return b;
		}

		// 1: left-to-right (Latin letters, digits), 2: Arabic, 0: neutral.
		static int Kind(char c)
		{
			if (c >= '\u0660' && c <= '\u0669' || c >= '\u06F0' && c <= '\u06F9' || c < '\u0590' && char.IsLetterOrDigit(c))
				return 1;
			return c >= '\u0590' && c <= '\u08FF' || c >= '\uFB1D' && c <= '\uFEFC' ? 2 : 0;
		}

		static int JoinCount(string t, int i, int step)
		{
			for (i += step; i >= 0 && i < t.Length; i += step)
				if (!IsMark(t[i])) {
					int n;
					Forms(t[i], out n);
					return n;
				}
			return 0;
		}

		static string FixLine(string s, bool tashkeel, bool hindu)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
				if (tashkeel || !IsMark(c))
					sb.Append(hindu && c >= '0' && c <= '9' ? (char)(c + 0x630) : c);
			string t = sb.ToString();
			List<string> units = new List<string>();
			for (int i = 0; i < t.Length; i++) {
				char c = t[i];
				if (Kind(c) == 1) {
					// A left-to-right run, with the neutrals inside it, keeps its order.
					int j = i + 1, k;
					while (true) {
						for (k = j; k < t.Length && Kind(t[k]) == 0; k++) { }
						if (k < t.Length && Kind(t[k]) == 1) j = k + 1; else break;
					}
					units.Add(t.Substring(i, j - i));
					i = j - 1;
					continue;
				}
				if (IsMark(c) && units.Count > 0) {
					units[units.Count - 1] += c;
					continue;
				}
				int n, f = Forms(c, out n);
				bool before = n >= 2 && JoinCount(t, i, -1) == 4;
				if (c == '\u0644' && i + 1 < t.Length && Alefs.IndexOf(t[i + 1]) >= 0) {
					units.Add(((char)(0xFEF5 + 2 * Alefs.IndexOf(t[++i]) + (before ? 1 : 0))).ToString());
					continue;
				}
				bool after = n == 4 && JoinCount(t, i, 1) >= 2;
				if (n >= 2 && f != c)
					f += before && after ? 3 : before ? 1 : after ? 2 : 0;
				units.Add(((char)f).ToString());
			}
			units.Reverse();
			return string.Concat(units);
		}
	}
}
