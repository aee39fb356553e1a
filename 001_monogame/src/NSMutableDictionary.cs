/*
 * Mutable string-keyed dictionary, plus converters between NSDictionary trees and plain
 * Dictionary<string, object> trees. DictionaryWithNSDictionary unwraps NSNumber values to raw
 * numbers and turns each NSArray into a dictionary with zero-padded index keys plus a marker key,
 * so the array survives as a dictionary. NSDictionaryWithDictionary reverses this: it wraps
 * numbers in NSNumber and rebuilds an array whenever it finds the marker. NSUserDefaults uses both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

[DebuggerStepThrough]
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_DictionaryDebugView))]
public class NSMutableDictionary : NSDictionary
{
    public NSMutableDictionary init()
    {
        return this;
    }

    public NSMutableDictionary initWithCapacity(int capacity)
    {
        return this;
    }

    public new NSMutableDictionary initWithDictionary(NSDictionary<object> a)
    {
        base.initWithDictionary(a);
        return this;
    }

    public static NSMutableDictionary dictionary()
    {
        return new NSMutableDictionary();
    }

    public static new NSMutableDictionary dictionaryWithDictionary(NSDictionary<object> a)
    {
        return new NSMutableDictionary().initWithDictionary(a);
    }

    public static NSMutableDictionary dictionaryWithCapacity(int capacity)
    {
        return new NSMutableDictionary().initWithCapacity(capacity);
    }

    public void setObject(object value, string key)
    {
        items[key] = value;
    }

    /// <summary>
    /// A null value removes the key, so setValue can never store null, while setObject can.
    /// </summary>
    public override void setValue(object value, string key)
    {
        if (value == null)
        {
            removeObjectForKey(key);
        }
        else
        {
            setObject(value, key);
        }
    }

    public void removeObjectForKey(string key)
    {
        // Removing a key that is absent does nothing.
        items.Remove(key);
    }

    public void removeAllObjects()
    {
        items.Clear();
    }

    /// <summary>
    /// Walks the plain dictionary and converts each value, recursing into nested dictionaries.
    /// Numbers and bools become NSNumber, and strings pass through unchanged. Any other type
    /// reaches the assertion, and if the assertion returns, the value is stored as it is.
    /// </summary>
    internal static NSMutableDictionary NSDictionaryWithDictionary(Dictionary<string, object> data)
    {
        NSMutableDictionary result = dictionaryWithCapacity(data.Count);

        foreach (var kvp in data)
        {
            var value = kvp.Value;

            if (value is int)
            {
                value = NSNumber.numberWithInt((int)value);
            }
            else if (value is float)
            {
                value = NSNumber.numberWithFloat((float)value);
            }
            else if (value is long)
            {
                value = NSNumber.numberWithLong((long)value);
            }
            else if (value is bool)
            {
                value = NSNumber.numberWithBool((bool)value);
            }
            else if (value is string)
            {
                value = (string)value;
            }
            else if (value is Dictionary<string,object>)
            {
                // hack to restore NSArray from serialized NSDictionary
                var dict = (Dictionary<string, object>)value;
                if (dict.ContainsKey("__ns_hack_array__"))
                {
                    // The marked dictionary is converted recursively, then the marker is removed,
                    // and the remaining values are copied into a new NSMutableArray.
                    var array = NSDictionaryWithDictionary((Dictionary<string, object>)value);
                    array.removeObjectForKey("__ns_hack_array__");
                    var newArray = NSMutableArray.arrayWithCapacity(array.count());
                    foreach (var obj in array.Values)
                    {
                        newArray.addObject(obj);
                    }
                    value = newArray;
                }
                else
                {
                    value = NSDictionaryWithDictionary((Dictionary<string, object>)value);
                }
            }
            else if (value is double)
            {
                value = NSNumber.numberWithDouble((double)value);
            }
            else
            {
                NSAssert(false, "NSDictionaryWithDictionary, unknown type " + value.GetType());
            }

            result.setObject(value, kvp.Key);
        }
        return result;
    }

    /// <summary>
    /// Converts values recursively. For example, an NSArray [x, y] becomes {"000000": x, "000001":
    /// y, "__ns_hack_array__": true}, with six-digit index keys.
    /// </summary>
    internal static Dictionary<string,object> DictionaryWithNSDictionary(NSDictionary data)
    {
        var result = new Dictionary<string, object>();
        foreach (string key in data.allKeys())
        {
            object value = data.objectForKey(key);
            if (value is NSNumber)
            {
                value = ((NSNumber)value)._rawNumber;
            }
            else if (value is string)
            {
                value = (string)value;
            }
            else if (value is NSDictionary)
            {
                value = DictionaryWithNSDictionary((NSDictionary)value);
            }
            else if (value is NSArray)
            {
                List<object> array = ArrayWithNSArray((NSArray)value);
                // One extra slot is reserved for the marker entry.
                var dict = new Dictionary<string, object>(array.Count + 1);

                // hack to preserve NSArrays
                for (int i = 0; i < array.Count; i++)
                {
                    dict.Add(i.ToString("000000"), array[i]);
                }
                dict.Add("__ns_hack_array__", true);

                value = dict;
            }
            else
            {
                NSAssert(false, "DictionaryWithNSDictionary, unknown type " + value.GetType());
            }

            result[key] = value;
        }
        return result;
    }

    /// <summary>
    /// Handles only NSNumber, string and NSDictionary elements. Any other element reaches the
    /// assertion and is added unchanged if that returns.
    /// </summary>
    internal static List<object> ArrayWithNSArray(NSArray data)
    {
        var result = new List<object>();

        for (int i = 0; i < data.count(); i++)
        {
            object value = data.objectAtIndex(i);
            if (value is NSNumber)
            {
                value = ((NSNumber)value)._rawNumber;
            }
            else if (value is string)
            {
                value = (string)value;
            }
            else if (value is NSDictionary)
            {
                value = DictionaryWithNSDictionary((NSDictionary)value);
            }
            else
            {
                NSAssert(false, "ArrayWithNSArray, unknown type " + value.GetType());
            }

            result.Add(value);
        }
        return result;
    }

    public NSMutableDictionary initWithContentsOfFile(string path)
    {
        // When loading fails, tmp is null and initWithDictionary(null) leaves an empty dictionary.
        // So this returns the receiver, not null, unlike
        // NSDictionary.dictionaryWithContentsOfFile.
        var tmp = NSDictionary.dictionaryWithContentsOfFile(path);
        initWithDictionary(tmp);

        return this;
    }

    public static new NSMutableDictionary dictionaryWithContentsOfFile(string path)
    {
        var tmp = new NSMutableDictionary();

        return tmp.initWithContentsOfFile(path);
    }
}
