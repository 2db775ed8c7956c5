using System.Text;

// String helpers for the texts the UI shows: grouped digits ("12 345 678"), short fractions, and whether
// a text can be drawn with the game's own (TextMesh Pro) font.
public static class hString
{
	// Groups the characters by step from the right ("1234567" -> "1 234 567"). isNumber: a sign and a
	// fraction (after '.' or ',') stay out of the groups ("-1234.5" -> "-1 234.5").
	public static string SeparateByStep(this string str, uint step = 3, string separator = " ", bool isNumber = false)
	{
		if (string.IsNullOrEmpty(str) || step == 0)
			return str;

		int start = 0;
		int end = str.Length;
		if (isNumber)
		{
			if (str[0] == '-' || str[0] == '+')
				start = 1;
			int dot = str.IndexOfAny(new[] { '.', ',' }, start);
			if (dot != -1)
				end = dot;
		}

		StringBuilder sb = new StringBuilder(str.Length + str.Length / (int)step * separator.Length);
		sb.Append(str, 0, start);
		for (int i = start; i < end; i++)
		{
			if (i > start && (end - i) % step == 0)
				sb.Append(separator);
			sb.Append(str[i]);
		}
		sb.Append(str, end, str.Length - end);
		return sb.ToString();
	}

	// Keeps at most digits characters after the decimal point ("3.14159" -> "3.1"); 0 drops the point too.
	public static string TrimAfterDot(this string str, uint digits = 1)
	{
		if (string.IsNullOrEmpty(str))
			return str;
		int dot = str.IndexOfAny(new[] { '.', ',' });
		if (dot == -1)
			return str;
		int len = digits == 0 ? dot : dot + 1 + (int)digits;
		return len < str.Length ? str.Substring(0, len) : str;
	}

	// The game's font has Latin (with Latin-1 and Latin Extended-A) and Cyrillic letters; other texts
	// (Chinese, Arabic, emoji...) are drawn with the default UI font.
	public static bool isSupportByOurFons(string str)
	{
		if (string.IsNullOrEmpty(str))
			return true;
		foreach (char c in str)
		{
			if (c == '\n' || c == '\r' || c == '\t')
				continue;
			if (c >= 0x20 && c <= 0x7E)
				continue;
			if (c >= 0xA0 && c <= 0x17F)
				continue;
			if (c >= 0x400 && c <= 0x4FF)
				continue;
			return false;
		}
		return true;
	}
}
