/*
 * These are Objective-C style dictionaries over a .NET Dictionary held in the items field.
 * NSDictionary<K,V> answers the reads. The mutable subclasses write into that same field. The
 * debug property copies the pairs into object pairs for _DictionaryDebugView.
 */
using System.Collections.Generic;
using System.Diagnostics;

// A mutable string-keyed dictionary of T.
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_DictionaryDebugView))]
public class NSMutableDictionary<T> : NSDictionary<T> where T : class
{
	public NSMutableDictionary<T> init()
	{
		return this;
	}

	public static NSMutableDictionary<T> dictionary()
	{
		return new NSMutableDictionary<T>();
	}

	public static NSMutableDictionary<T> dictionaryWithCapacity(int capacity)
	{
		// The capacity only presizes the new dictionary to avoid regrowth; it does not limit how
		// many keys it can hold.
		return new NSMutableDictionary<T> { items = new Dictionary<string, T>(capacity) };
	}

	public void setObject(T value, string key)
	{
		// The indexer adds a new key or overwrites an existing one, so setting a key twice keeps
		// the last value.
		items[key] = value;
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
}

// A dictionary with keys of any type (int, NSNumber).
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_DictionaryDebugView))]
public class NSDictionary<K, V> : NSObject, IDictionaryDebugValues where V : class
{
	internal Dictionary<K, V> items = new Dictionary<K, V>();

	public NSDictionary<K, V> init()
	{
		return this;
	}

	public int count()
	{
		return items.Count;
	}

	public V objectForKey(K key)
	{
		V value;
		// A null key answers null instead of reaching Dictionary, which would throw; a missing key
		// also answers null, as objectForKey gives nil.
		if (key == null || !items.TryGetValue(key, out value)) return null;
		return value;
	}

	public NSArray<V> allValues()
	{
		return new NSArray<V>(items.Values);
	}

	public KeyValuePair<object, object>[] __DebugProxyValues
	{
		get
		{
			// Each key and value is boxed into an object pair, so one debug view serves every K
			// and V; the list is presized to Count.
			List<KeyValuePair<object, object>> data = new List<KeyValuePair<object, object>>(items.Count);
			foreach (KeyValuePair<K, V> kvp in items)
			{
				data.Add(new KeyValuePair<object, object>(kvp.Key, kvp.Value));
			}
			return data.ToArray();
		}
	}
}

[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_DictionaryDebugView))]
public class NSMutableDictionary<K, V> : NSDictionary<K, V> where V : class
{
	public new NSMutableDictionary<K, V> init()
	{
		return this;
	}

	public NSMutableDictionary<K, V> initWithCapacity(int capacity)
	{
		// The existing dictionary is replaced, so any entries set before this call are dropped.
		items = new Dictionary<K, V>(capacity);
		return this;
	}

	public void setObject(V value, K key)
	{
		items[key] = value;
	}

	public void removeObjectForKey(K key)
	{
		items.Remove(key);
	}

	public void removeAllObjects()
	{
		items.Clear();
	}
}

public static class NSDictionaryExtensions
{
	public static IEnumerable<K> allKeys<K, V>(NSDictionary<K, V> dictionary) where V : class
	{
		// The keys are copied into a new list, so the caller may change the dictionary while
		// walking the result.
		return new List<K>(dictionary.items.Keys);
	}
}
