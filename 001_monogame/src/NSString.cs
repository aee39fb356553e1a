using System;
using System.Globalization;
using System.Text;

// NSString's class and instance messages, sent to C# strings (the game has no NSString instances).
public static class NSString
{
	static readonly CultureInfo C = CultureInfo.InvariantCulture;

	// printf-style formatting as in C/Objective-C: %d %i %u %x %X %o %c %f %e %g %s %@ %%,
	// with flags (- + space 0 #), width, precision (also *) and ignored length modifiers (h l ll q z t j L).
	public static string stringWithFormat(string format, params object[] args)
	{
		// A null format answers null. Null args count as empty, so every conversion then reads a
		// missing argument, which gives 0 or "(null)".
		if (format == null) return null;
		if (args == null) args = new object[0];
		StringBuilder sb = new StringBuilder(format.Length + 16);
		// next indexes the first unused argument; star widths and precisions consume theirs before
		// the conversion's own.
		int next = 0;
		int i = 0;
		while (i < format.Length)
		{
			char ch = format[i++];
			// A lone % at the very end is copied as text.
			if (ch != '%' || i >= format.Length)
			{
				sb.Append(ch);
				continue;
			}
			if (format[i] == '%')
			{
				sb.Append('%');
				i++;
				continue;
			}

			// start marks the %, so an incomplete or unknown spec can be copied back verbatim.
			int start = i - 1;
			bool left = false, plus = false, space = false, zero = false, alt = false;
			for (; i < format.Length; i++)
			{
				char f = format[i];
				if (f == '-') left = true;
				else if (f == '+') plus = true;
				else if (f == ' ') space = true;
				else if (f == '0') zero = true;
				else if (f == '#') alt = true;
				else break;
			}
			int width = -1;
			if (i < format.Length && format[i] == '*')
			{
				// A negative star width means left-justify, as in C. For example, "%*d" with -5
				// and 3 gives "3    ".
				width = (int)ToLong(next < args.Length ? args[next++] : null);
				if (width < 0) { left = true; width = -width; }
				i++;
			}
			else
			{
				while (i < format.Length && char.IsDigit(format[i]))
				{
					// A width of -1 means none. In "%05d" the 0 was already taken as a flag, so
					// width becomes 5.
					width = (width < 0 ? 0 : width * 10) + (format[i++] - '0');
				}
			}
			int precision = -1;
			if (i < format.Length && format[i] == '.')
			{
				i++;
				// A dot with no digits means precision 0, as in C.
				precision = 0;
				if (i < format.Length && format[i] == '*')
				{
					// A negative star precision fails every precision >= 0 test below, so it acts
					// as no precision.
					precision = (int)ToLong(next < args.Length ? args[next++] : null);
					i++;
				}
				else
				{
					while (i < format.Length && char.IsDigit(format[i]))
					{
						precision = precision * 10 + (format[i++] - '0');
					}
				}
			}
			while (i < format.Length && "hlqztjL".IndexOf(format[i]) >= 0) i++;
			if (i >= format.Length)
			{
				// The spec ended before a conversion character, so the rest of the format is
				// copied as is and the loop stops.
				sb.Append(format, start, format.Length - start);
				break;
			}

			char conv = format[i++];
			// The argument is only peeked at here; each known case advances next itself, so
			// unknown conversions consume nothing.
			object arg = next < args.Length ? args[next] : null;
			string body;
			string sign = "";
			bool numeric = true;
			switch (conv)
			{
				case 'd':
				case 'i':
				{
					long v = ToLong(arg);
					next++;
					// long.MinValue cannot be negated, so its digits are written out.
					if (v < 0) { sign = "-"; body = v == long.MinValue ? "9223372036854775808" : (-v).ToString(C); }
					else { sign = plus ? "+" : (space ? " " : ""); body = v.ToString(C); }
					// Precision sets the minimum number of digits and cancels the 0 flag: "%.3d"
					// of 7 gives "007".
					if (precision >= 0) { body = body.PadLeft(precision, '0'); zero = false; }
					break;
				}
				case 'u':
				case 'x':
				case 'X':
				case 'o':
				{
					long v = ToLong(arg);
					next++;
					// Negative 32-bit values print as their unsigned 32-bit pattern: -1 as an int
					// with %x gives "ffffffff" rather than sixteen f's.
					ulong u = (arg is int || arg is uint || arg is short || arg is Enum) && v < 0 ? (uint)(int)v : (ulong)v;
					if (conv == 'u') body = u.ToString(C);
					else if (conv == 'o') body = Convert.ToString((long)u, 8);
					else body = u.ToString(conv == 'x' ? "x" : "X", C);
					if (precision >= 0) { body = body.PadLeft(precision, '0'); zero = false; }
					// The # prefix is added only for non-zero values.
					if (alt && u != 0 && conv != 'u') sign = conv == 'o' ? "0" : (conv == 'x' ? "0x" : "0X");
					break;
				}
				case 'f':
				case 'F':
				case 'e':
				case 'E':
				case 'g':
				case 'G':
				{
					double v = ToDouble(arg);
					next++;
					// Negative zero also gets a minus sign, because IsNegative sees its sign bit;
					// the body is then formatted from the absolute value.
					if (v < 0 || (v == 0 && double.IsNegative(v))) { sign = "-"; v = -v; }
					else sign = plus ? "+" : (space ? " " : "");
					body = FormatFloat(v, conv, precision < 0 ? 6 : precision, alt);
					// NaN and infinity are padded with spaces even under the 0 flag.
					if (double.IsNaN(v) || double.IsInfinity(v)) zero = false;
					break;
				}
				case 'c':
				{
					next++;
					// Arguments that are not chars are taken as UTF-16 code units, so 65 gives
					// "A".
					body = arg is char ? arg.ToString() : ((char)ToLong(arg)).ToString();
					numeric = false;
					break;
				}
				case 's':
				case '@':
				{
					next++;
					// IFormattable values are formatted invariantly, so a float prints with a dot.
					// Only %s is cut to the precision; %@ is not.
					body = arg == null ? "(null)" : (arg is IFormattable ? ((IFormattable)arg).ToString(null, C) : arg.ToString());
					if (conv == 's' && precision >= 0 && body.Length > precision) body = body.Substring(0, precision);
					numeric = false;
					break;
				}
				default:
					// unknown conversion: copy it unchanged
					sb.Append(format, start, i - start);
					continue;
			}

			// Padding examples: "%-5d" of 42 gives "42   ", "%05d" of -42 gives "-0042", and "%5d"
			// of -42 gives "  -42".
			int length = sign.Length + body.Length;
			if (width > length)
			{
				if (left) sb.Append(sign).Append(body).Append(' ', width - length);
				else if (zero && numeric) sb.Append(sign).Append('0', width - length).Append(body);
				else sb.Append(' ', width - length).Append(sign).Append(body);
			}
			else
			{
				sb.Append(sign).Append(body);
			}
		}
		return sb.ToString();
	}

	static long ToLong(object arg)
	{
		if (arg == null) return 0;
		if (arg is NSNumber) return ((NSNumber)arg).longValue();
		if (arg is bool) return (bool)arg ? 1 : 0;
		if (arg is Enum) return Convert.ToInt64(Convert.ChangeType(arg, Enum.GetUnderlyingType(arg.GetType()), C), C);
		if (arg is float || arg is double) return (long)Convert.ToDouble(arg, C);
		if (arg is ulong) return (long)(ulong)arg;
		if (arg is char) return (char)arg;
		if (arg is string) return (long)((string)arg).doubleValue();
		if (arg is IConvertible) return Convert.ToInt64(arg, C);
		return 0;
	}

	static double ToDouble(object arg)
	{
		if (arg == null) return 0;
		if (arg is NSNumber) return ((NSNumber)arg).doubleValue();
		if (arg is bool) return (bool)arg ? 1 : 0;
		if (arg is float) return (float)arg;
		if (arg is Enum) return ToLong(arg);
		if (arg is string) return ((string)arg).doubleValue();
		if (arg is IConvertible) return Convert.ToDouble(arg, C);
		return 0;
	}

	static string FormatFloat(double v, char conv, int precision, bool alt)
	{
		bool upper = char.IsUpper(conv);
		if (double.IsNaN(v)) return upper ? "NAN" : "nan";
		if (double.IsInfinity(v)) return upper ? "INF" : "inf";
		string s;
		switch (char.ToLowerInvariant(conv))
		{
			case 'f':
				// "#" with precision 0 keeps the decimal point: "%#.0f" of 3 gives "3.".
				s = v.ToString("F" + precision, C);
				if (alt && precision == 0) s += ".";
				return s;
			case 'e':
				s = FormatExp(v, precision);
				// The point is inserted after the single mantissa digit, so "3e+00" becomes
				// "3.e+00".
				if (alt && precision == 0) s = s.Insert(1, ".");
				return upper ? s.ToUpperInvariant() : s;
			default:
			{
				// %g: %e or %f with precision significant digits, trailing zeros removed (unless #)
				int p = precision == 0 ? 1 : precision;
				// The exponent of the %e form chooses the style. With p 6, 0.0001 has exponent -4
				// and prints fixed as "0.0001", while 1234567 has exponent 6 and prints as
				// "1.23457e+06".
				string e = FormatExp(v, p - 1);
				int exp = int.Parse(e.Substring(e.IndexOf('e') + 1), C);
				if (exp < -4 || exp >= p)
				{
					s = e;
					if (!alt)
					{
						int ePos = s.IndexOf('e');
						string mant = s.Substring(0, ePos);
						if (mant.Contains(".")) mant = mant.TrimEnd('0').TrimEnd('.');
						s = mant + s.Substring(ePos);
					}
				}
				else
				{
					// Fixed style keeps p significant digits: 123.456 with p 6 and exponent 2 uses
					// F3, giving "123.456".
					s = v.ToString("F" + Math.Max(0, p - 1 - exp), C);
					if (!alt && s.Contains(".")) s = s.TrimEnd('0').TrimEnd('.');
				}
				return upper ? s.ToUpperInvariant() : s;
			}
		}
	}

	// d.ddde+XX as C prints it (at least two exponent digits).
	static string FormatExp(double v, int precision)
	{
		// The custom pattern "0.00e+00" turns 12345 into "1.23e+04"; the "e+00" part forces an
		// exponent sign and at least two exponent digits.
		string s = v.ToString((precision > 0 ? "0." + new string('0', precision) : "0") + "e+00", C);
		return s;
	}

	public static bool isEqualToString(string a, string b)
	{
		// A null receiver answers false even when b is also null, as a message to nil does.
		if (a == null) return false;
		return string.Equals(a, b, StringComparison.Ordinal);
	}

	public static string stringByAppendingString(string a, string b)
	{
		return a + b;
	}

	public static NSComparisonResult compare(string a, string b)
	{
		// Ordinal comparison goes by UTF-16 code unit, so "B" sorts before "a".
		int c = string.CompareOrdinal(a, b);
		return c < 0 ? NSComparisonResult.NSOrderedAscending : (c > 0 ? NSComparisonResult.NSOrderedDescending : NSComparisonResult.NSOrderedSame);
	}

	public static bool hasSuffix(string a, string suffix)
	{
		return a.EndsWith(suffix, StringComparison.Ordinal);
	}

	public static string stringWithString(string a)
	{
		return a;
	}

	public static int length(string a)
	{
		return a == null ? 0 : a.Length;
	}

	public static string substringToIndex(string a, long index)
	{
		return a.Substring(0, (int)index);
	}

	// Path helpers: components are separated by '/' or '\'.
	static int LastSeparator(string path)
	{
		return path.LastIndexOfAny(new char[] { '/', '\\' });
	}

	public static string lastPathComponent(string path)
	{
		string trimmed = path.TrimEnd('/', '\\');
		// Trailing separators are dropped first, so "a/b/" gives "b"; a path made only of
		// separators is returned unchanged.
		if (trimmed.Length == 0) return path;
		return trimmed.Substring(LastSeparator(trimmed) + 1);
	}

	public static string pathExtension(string path)
	{
		string name = lastPathComponent(path);
		int dot = name.LastIndexOf('.');
		// A name with no dot, or whose only dot is its first character, such as ".profile", has no
		// extension.
		return dot <= 0 ? "" : name.Substring(dot + 1);
	}

	public static string stringByDeletingPathExtension(string path)
	{
		int dot = path.LastIndexOf('.');
		// A dot inside a directory name or at the start of the last component is not an extension:
		// "dir.x/file" and "a/.hidden" come back unchanged.
		if (dot <= LastSeparator(path) + 1) return path;
		return path.Substring(0, dot);
	}
}
