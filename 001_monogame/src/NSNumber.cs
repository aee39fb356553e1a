using System;
using System.Globalization;

// Base of boxed values (only NSNumber is used).
public class NSValue : NSObject
{
}

// A boxed number or bool with value equality (it is used as a dictionary key).
// Its values are read through ObjectExtensions (intValue(), boolValue(), ...), which answer 0 for nil as Objective-C does.
public class NSNumber : NSValue
{
	/// <summary>
	/// Starts as a boxed int 0, so an NSNumber that was never initialised reads as 0.
	/// </summary>
	object number = 0;

	// The boxed primitive (int, long, float, double or bool), as persisted by NSUserDefaults.
	internal object _rawNumber { get { return number; } }

	internal static NSNumber _numberWithObject(object value)
	{
		return new NSNumber { number = value };
	}

	public static NSNumber numberWithInt(int value) { return new NSNumber { number = value }; }
	public static NSNumber numberWithBool(bool value) { return new NSNumber { number = value }; }
	public static NSNumber numberWithFloat(float value) { return new NSNumber { number = value }; }
	public static NSNumber numberWithLong(long value) { return new NSNumber { number = value }; }
	public static NSNumber numberWithDouble(double value) { return new NSNumber { number = value }; }

	public NSNumber initWithInt(int value) { number = value; return this; }
	public NSNumber initWithFloat(float value) { number = value; return this; }
	public NSNumber initWithBool(bool value) { number = value; return this; }
	public NSNumber initWithDouble(double value) { number = value; return this; }

	// Changes the value in place (the game adjusts numbers read from a plist).
	public object replaceValue(int value)
	{
		number = value;
		return this;
	}

	internal int toInt()
	{
		if (number is bool) return (bool)number ? 1 : 0;
		// Fractions are truncated toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
		if (number is float || number is double) return (int)Convert.ToDouble(number, CultureInfo.InvariantCulture);
		// A long outside the int range keeps only its low 32 bits.
		return (int)Convert.ToInt64(number, CultureInfo.InvariantCulture);
	}

	internal long toLong()
	{
		if (number is bool) return (bool)number ? 1 : 0;
		if (number is float || number is double) return (long)Convert.ToDouble(number, CultureInfo.InvariantCulture);
		return Convert.ToInt64(number, CultureInfo.InvariantCulture);
	}

	internal float toFloat()
	{
		return (float)toDouble();
	}

	internal double toDouble()
	{
		if (number is bool) return (bool)number ? 1 : 0;
		if (number is float) return (float)number;
		return Convert.ToDouble(number, CultureInfo.InvariantCulture);
	}

	internal bool toBool()
	{
		if (number is bool) return (bool)number;
		return toDouble() != 0;
	}

	public string stringValue()
	{
		// A bool prints as 1 or 0, not True or False.
		if (number is bool) return (bool)number ? "1" : "0";
		return Convert.ToString(number, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// bool counts as integral, so true equals the int 1.
	/// </summary>
	bool IsIntegral { get { return !(number is float || number is double); } }

	public NSComparisonResult compare(NSNumber other)
	{
		int c;
		// Two integral values compare as long, keeping precision a double would lose above 2^53. A
		// mixed pair compares as double.
		if (IsIntegral && other.IsIntegral) c = toLong().CompareTo(other.toLong());
		else c = toDouble().CompareTo(other.toDouble());
		return c < 0 ? NSComparisonResult.NSOrderedAscending : (c > 0 ? NSComparisonResult.NSOrderedDescending : NSComparisonResult.NSOrderedSame);
	}

	public bool isEqualToNumber(NSNumber other)
	{
		return Equals(other);
	}

	public override bool isEqual(object other)
	{
		return Equals(other);
	}

	public override bool Equals(object obj)
	{
		NSNumber other = obj as NSNumber;
		if (other == null) return false;
		return compare(other) == NSComparisonResult.NSOrderedSame;
	}

	/// <summary>
	/// Hashes the double value so that numbers equal under compare (int 1, double 1.0, true) share
	/// a hash, as Equals requires.
	/// </summary>
	public override int GetHashCode()
	{
		return toDouble().GetHashCode();
	}

	public override string description()
	{
		return stringValue();
	}
}
