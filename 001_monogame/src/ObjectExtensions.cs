using System;
using System.Collections.Generic;
using System.Globalization;

// Objective-C messages sent to any object. Memory is managed by the garbage collector, so
// retain/release/autorelease only hand back the receiver (and accept null, like messages to nil).
public static class ObjectExtensions
{
	public static T retain<T>(this T obj)
	{
		return obj;
	}

	public static T retain<T>(this object obj)
	{
		return (T)obj;
	}

	public static void release<T>(this T obj)
	{
	}

	public static void release<T>(this object obj)
	{
	}

	public static T autorelease<T>(this T obj)
	{
		return obj;
	}

	public static T autorelease<T>(this object obj)
	{
		return (T)obj;
	}

	public static T copyWithZone<T>(T obj, object zone)
	{
		NSObject o = obj as NSObject;
		if (o == null) return obj;
		return (T)o.copyWithZone(zone as NSZone);
	}

	// Reads the leading number of a string as Objective-C's NSString floatValue/intValue do (0 if there is none).
	static double ParseLeadingNumber(string s)
	{
		s = s.TrimStart();
		int end = 0;
		if (end < s.Length && (s[end] == '+' || s[end] == '-')) end++;
		while (end < s.Length && char.IsDigit(s[end])) end++;
		if (end < s.Length && s[end] == '.')
		{
			end++;
			while (end < s.Length && char.IsDigit(s[end])) end++;
		}
		if (end < s.Length && (s[end] == 'e' || s[end] == 'E'))
		{
			int exp = end + 1;
			if (exp < s.Length && (s[exp] == '+' || s[exp] == '-')) exp++;
			if (exp < s.Length && char.IsDigit(s[exp]))
			{
				while (exp < s.Length && char.IsDigit(s[exp])) exp++;
				end = exp;
			}
		}
		double value;
		if (double.TryParse(s.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return value;
		return 0;
	}

	public static double doubleValue(this object obj)
	{
		if (obj == null) return 0;
		if (obj is NSNumber) return ((NSNumber)obj).toDouble();
		if (obj is string) return ParseLeadingNumber((string)obj);
		if (obj is bool) return (bool)obj ? 1 : 0;
		if (obj is float) return (float)obj;
		return Convert.ToDouble(obj, CultureInfo.InvariantCulture);
	}

	public static float floatValue(this object obj)
	{
		if (obj is NSNumber) return ((NSNumber)obj).toFloat();
		return (float)doubleValue(obj);
	}

	public static int intValue(this object obj)
	{
		if (obj is NSNumber) return ((NSNumber)obj).toInt();
		if (obj is int) return (int)obj;
		if (obj is long) return (int)(long)obj;
		return (int)doubleValue(obj);
	}

	public static long longValue(this object obj)
	{
		if (obj is NSNumber) return ((NSNumber)obj).toLong();
		if (obj is long) return (long)obj;
		if (obj is int) return (int)obj;
		return (long)doubleValue(obj);
	}

	public static bool boolValue(this object obj)
	{
		if (obj == null) return false;
		if (obj is NSNumber) return ((NSNumber)obj).toBool();
		if (obj is bool) return (bool)obj;
		if (obj is string)
		{
			// NSString boolValue: YES on a leading Y, y, T, t or a non-zero digit (after spaces, a sign and zeros).
			string s = ((string)obj).TrimStart();
			int i = 0;
			if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
			while (i < s.Length && s[i] == '0') i++;
			return i < s.Length && ("YyTt".IndexOf(s[i]) >= 0 || (s[i] >= '1' && s[i] <= '9'));
		}
		return doubleValue(obj) != 0;
	}

	public static bool respondsToSelector(this object obj, SEL sel)
	{
		return ObjectRTTID.respondsToSelector(obj, sel);
	}

	public static object performSelector(this object obj, SEL sel, params object[] args)
	{
		return ObjectRTTID.performSelector(obj, sel, args);
	}

	public static bool isKindOfClass(this object obj, Type type)
	{
		return ObjectRTTID.isKindOfClass(obj, type);
	}

	// Without wait the message is queued for the game thread, as Objective-C queues it on the main run loop;
	// with wait it runs on the game thread and the caller returns once it has run.
	public static void performSelectorOnMainThread(this object obj, string selector, object arg, bool wait)
	{
		SEL sel = new SEL(selector);
		if (wait)
		{
			XnaTaskQueue.RunOnMainThreadAndWait(() => ObjectRTTID.performSelector(obj, sel, arg));
		}
		else
		{
			XnaTaskQueue.RunOnMainThread(() => ObjectRTTID.performSelector(obj, sel, arg));
		}
	}

	// NSEnumerator's nextObject: the next item, or null at the end.
	public static T nextObject<T>(this IEnumerator<T> enumerator) where T : class
	{
		return enumerator.MoveNext() ? enumerator.Current : null;
	}
}

// NSString messages sent to C# strings.
public static class NSStringExtensions
{
	public static bool isEqualToString(this string a, string b)
	{
		return NSString.isEqualToString(a, b);
	}

	public static bool hasPrefix(this string a, string prefix)
	{
		return a.StartsWith(prefix, StringComparison.Ordinal);
	}

	public static string lastPathComponent(this string path)
	{
		return NSString.lastPathComponent(path);
	}

	public static string stringByAppendingString(this string a, string b)
	{
		return NSString.stringByAppendingString(a, b);
	}
}

// CGPoint arithmetic as methods (cocos2d's ccpAdd/ccpSub/ccpMult).
public static class CGPointMethods
{
	public static CGPoint add(this CGPoint a, CGPoint b)
	{
		return new CGPoint(a.x + b.x, a.y + b.y);
	}

	public static CGPoint sub(this CGPoint a, CGPoint b)
	{
		return new CGPoint(a.x - b.x, a.y - b.y);
	}

	public static CGPoint mult(this CGPoint a, float b)
	{
		return new CGPoint(a.x * b, a.y * b);
	}
}
