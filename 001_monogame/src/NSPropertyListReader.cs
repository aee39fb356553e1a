/*
 * propertyListFromData hands the whole byte array to plist-cil's parser and converts the returned
 * tree depth-first. Each container converts its children through the same Convert call. Node kinds
 * that Convert does not match become null, which dictionary values drop and array items keep.
 */
using System;
using System.Collections.Generic;

// Reads property lists (binary "bplist00" or XML) into the glue's objects, through the plist-cil package:
// dict -> NSMutableDictionary, array -> NSMutableArray, string -> string, integer/real/bool -> NSNumber,
// data -> NSData, date -> NSDate.
public static class NSPropertyListReader_binary1
{
	public static object propertyListFromData(NSData data)
	{
		// Missing data or a missing byte array answers null without parsing.
		if (data == null || data._bytes == null) return null;
		Claunia.PropertyList.NSObject root = Claunia.PropertyList.PropertyListParser.Parse(data._bytes);
		return Convert(root);
	}

	/// <summary>
	/// This is the instant that plist dates and NSDate reference intervals both count seconds from.
	/// </summary>
	static readonly DateTime referenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	static object Convert(Claunia.PropertyList.NSObject node)
	{
		if (node == null) return null;

		Claunia.PropertyList.NSDictionary dict = node as Claunia.PropertyList.NSDictionary;
		if (dict != null)
		{
			NSMutableDictionary result = NSMutableDictionary.dictionaryWithCapacity(dict.Count);
			foreach (KeyValuePair<string, Claunia.PropertyList.NSObject> kvp in dict)
			{
				object value = Convert(kvp.Value);
				// Keys whose value converted to null are left out.
				if (value != null) result.setObject(value, kvp.Key);
			}
			return result;
		}

		Claunia.PropertyList.NSArray array = node as Claunia.PropertyList.NSArray;
		if (array != null)
		{
			NSMutableArray result = NSMutableArray.arrayWithCapacity(array.Count);
			foreach (Claunia.PropertyList.NSObject item in array)
			{
				// Each item is added even when it converted to null, without the check that the
				// dictionary branch makes.
				result.addObject(Convert(item));
			}
			return result;
		}

		Claunia.PropertyList.NSString str = node as Claunia.PropertyList.NSString;
		if (str != null)
		{
			return str.Content;
		}

		Claunia.PropertyList.NSNumber number = node as Claunia.PropertyList.NSNumber;
		if (number != null)
		{
			// Booleans are tested before integers so a plist true becomes a bool-backed NSNumber
			// rather than 1.
			if (number.isBoolean()) return NSNumber.numberWithBool(number.ToBool());
			if (number.isInteger())
			{
				long l = number.ToLong();
				// Integers that fit in 32 bits become int-backed and the rest long-backed. For
				// example, 5 becomes numberWithInt(5) and 3000000000 becomes numberWithLong.
				// NSNumber compares by value either way.
				if (l >= int.MinValue && l <= int.MaxValue) return NSNumber.numberWithInt((int)l);
				return NSNumber.numberWithLong(l);
			}
			return NSNumber.numberWithDouble(number.ToDouble());
		}

		Claunia.PropertyList.NSData bytes = node as Claunia.PropertyList.NSData;
		if (bytes != null)
		{
			return new NSData { _bytes = bytes.Bytes };
		}

		Claunia.PropertyList.NSDate date = node as Claunia.PropertyList.NSDate;
		if (date != null)
		{
			// The date is converted to UTC before subtracting, so the interval does not depend on
			// the DateTime's kind. A date one day after the reference gives 86400.
			return new NSDate().initWithTimeIntervalSinceReferenceDate((date.Date.ToUniversalTime() - referenceDate).TotalSeconds);
		}

		return null;
	}
}
