/*
 * Singleton key-value store backed by IsolatedStorageSettings.ApplicationSettings.
 * NSMutableDictionary values are flattened to plain dictionaries when written and rebuilt when
 * read, using NSMutableDictionary's converters. Changes are written to storage only when
 * synchronize calls Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;

public class NSUserDefaults : NSObject
{
    private static NSUserDefaults instance = new NSUserDefaults();

    public static NSUserDefaults standardUserDefaults()
    {
        return instance;
    }

    IsolatedStorageSettings appSettings;
    private NSUserDefaults()
    {
        appSettings = IsolatedStorageSettings.ApplicationSettings;
    }

    public void setObject(NSMutableDictionary _saveData,string key)
    {
        Dictionary<string, object> tem = NSMutableDictionary.DictionaryWithNSDictionary(_saveData);
        appSettings[key] = tem;
    }

    public void setObject(bool _saveData,string key)
    {
        appSettings[key] = _saveData;
    }

    public void setObject(Dictionary<string,object> data,string key)
    {
        appSettings[key] = data;
    }

    public void remove(string key)
    {
        appSettings.Remove(key);
    }

    public void synchronize()
    {
        appSettings.Save();
    }

    public NSDictionary dictionaryForKey(string key)
    {
        if (!appSettings.Contains(key))
        {
            return null;
        }
        // Throws InvalidCastException if the key holds something other than a plain dictionary.
        Dictionary<string, object> data = (Dictionary<string, object>)appSettings[key];
        return NSMutableDictionary.NSDictionaryWithDictionary(data);
    }

    public T objectForKey<T>(string key) where T : class
    {
        if (!appSettings.Contains(key))
        {
            return null;
        }

        // as returns null on a type mismatch and does no conversion. A dictionary saved through
        // setObject comes back as a plain Dictionary, not an NSDictionary.
        T data = appSettings[key] as T;
        return data;
    }

    public NSNumber numberForKey(string key)
    {
        if (!appSettings.Contains(key))
        {
            return null;
        }
        object obj = appSettings[key];

        // Checks each boxed primitive type in turn. Any other stored value reaches the assertion
        // and gives null.
        if (obj is int)
        {
            return NSNumber.numberWithInt((int)obj);
        }
        if (obj is long)
        {
            return NSNumber.numberWithLong((long)obj);
        }
        if (obj is float)
        {
            return NSNumber.numberWithFloat((float)obj);
        }
        if (obj is double)
        {
            return NSNumber.numberWithDouble((double)obj);
        }
        if (obj is bool)
        {
            return NSNumber.numberWithBool((bool)obj);
        }

        NSAssert(false, "setting is not a number");
        return null;
    }
}
