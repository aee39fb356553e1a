/*
 * String-keyed dictionary wrappers. NSDictionary<T> holds the items map, which the object-valued
 * NSDictionary and NSMutableDictionary also read and replace. Lookups return null for a missing or
 * null key instead of throwing, and foreach yields keys rather than pairs. The non-generic class
 * adds builders from arrays, parallel arrays and files; file loading goes through NSBundle and the
 * binary property-list reader.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerStepThrough]
[DebuggerTypeProxy(typeof(_DictionaryDebugView))]
public class NSDictionary<T> : NSObject, IDictionaryDebugValues where T : class
{
    internal Dictionary<string, T> items = new Dictionary<string, T>();

    public NSDictionary()
    {
    }

    /// <summary>
    /// Copies the source into a new map, so later changes to either dictionary do not affect the
    /// other.
    /// </summary>
    public NSDictionary<T> initWithDictionary(NSDictionary<T> a)
    {
        this.items = new Dictionary<string, T>(a.items);
        return this;
    }

    public NSDictionary<T> initWithObjectsAndKeys(T value, string key, object nullTerminator)
    {
        // Replaces any existing entries with a single key/value pair.
        items = new Dictionary<string, T>();
        items[key] = value;
        return this;
    }

    /// <summary>
    /// foreach over the dictionary yields its keys.
    /// </summary>
    public Dictionary<string, T>.KeyCollection.Enumerator GetEnumerator()
    {
        return this.items.Keys.GetEnumerator();
    }

    public Dictionary<string, T>.ValueCollection Values
    {
        get
        {
            return items.Values;
        }
    }

    public int count()
    {
        return this.items.Count;
    }

    public T objectForKey(string key)
    {
        // Dictionary throws on a null key, so the key is checked first and null is returned
        // instead.
        if (key == null)
        {
            return null;
        }
        if (!items.ContainsKey(key))
        {
            return null;
        }
        return items[key];
    }

    public T valueForKey(string key)
    {
        return objectForKey(key);
    }

    public NSArray<string> allKeys()
    {
        // Snapshot of the keys in the dictionary's enumeration order. Later changes to the
        // dictionary are not reflected.
        return new NSArray<string>(this.items.Keys);
    }

    public NSArray<T> allValues()
    {
        return new NSArray<T>(items.Values);
    }

    public KeyValuePair<object, object>[] __DebugProxyValues
    {
        get
        {
            KeyValuePair<object, object>[] data = new KeyValuePair<object, object>[items.Count];
            int i = 0;
            foreach (KeyValuePair<string, T> kvp in items)
            {
                data[i++] = new KeyValuePair<object, object>(kvp.Key, kvp.Value);
            }
            return data;
        }
    }
}

[DebuggerStepThrough]
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_DictionaryDebugView))]
public class NSDictionary : NSDictionary<object>
{
    public NSDictionary init()
    {
        return this;
    }

    public new NSDictionary initWithDictionary(NSDictionary<object> a)
    {
        // A null source gives an empty dictionary. NSMutableDictionary.initWithContentsOfFile
        // relies on this when loading fails.
        if (a == null)
        {
            items = new Dictionary<string, object>();
        }
        else
        {
            items = new Dictionary<string, object>(a.items);
        }
        return this;
    }

    public NSDictionary initWithObject(object value, string key)
    {
        // Adds to the existing entries and overwrites the same key.
        items[key] = value;
        return this;
    }

    /// <summary>
    /// The loop runs for the number of keys and casts each key to string. Later duplicate keys
    /// overwrite earlier ones: keys (a, b, a) with values (1, 2, 3) give a=3 and b=2.
    /// </summary>
    public NSDictionary initWithObjects(NSArray values, NSArray keys)
    {
        for (int i = 0; i < keys.count(); i++)
        {
            items[(string)keys.objectAtIndex(i)] = values.objectAtIndex(i);
        }
        return this;
    }

    public NSDictionary initWithObjects(object[] values, string[] keys, int length)
    {
        for (int i = 0; i < length; i++)
        {
            items[keys[i]] = values[i];
        }
        return this;
    }

    public static NSDictionary dictionary()
    {
        return new NSDictionary();
    }

    public static NSDictionary dictionaryWithObject(object value, string key)
    {
        return new NSDictionary().initWithObject(value, key);
    }

    public static new NSDictionary dictionaryWithDictionary(NSDictionary<object> a)
    {
        return new NSDictionary().initWithDictionary(a);
    }

    public static NSDictionary dictionaryWithObjects(NSArray values, NSArray keys)
    {
        return new NSDictionary().initWithObjects(values, keys);
    }

    public new NSArray allKeys()
    {
        // The cast to IEnumerable picks the constructor that casts each key to object.
        return new NSArray((IEnumerable)items.Keys);
    }

    public new NSArray allValues()
    {
        return new NSArray(items.Values);
    }

    /// <summary>
    /// Returns null when parsing throws or when the root of the property list is not a dictionary.
    /// </summary>
    public static NSDictionary dictionaryWithContentsOfFile(string path)
    {
        byte[] bytes = NSBundle._readFileAsBinary(path);

        try
        {
            NSData data = new NSData { _bytes = bytes };

            object result = NSPropertyListReader_binary1.propertyListFromData(data);

            return result as NSDictionary;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
