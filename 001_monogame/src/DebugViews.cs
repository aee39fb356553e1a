/*
 * The debugger proxies show a collection's values as a flat list. Each view holds the collection
 * through an interface and reads its __DebugProxyValues on every display. RootHidden puts those
 * items directly under the collection instead of under an Items node. ReverseEnum walks a list by
 * index from its last item to its first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

// Debugger views of the NS collections, and their reverse enumerators.

public interface IArrayDebugValues
{
	object[] __DebugProxyValues { get; }
}

public interface IDictionaryDebugValues
{
	KeyValuePair<object, object>[] __DebugProxyValues { get; }
}

public class _ArrayDebugView
{
	readonly IArrayDebugValues array;

	public _ArrayDebugView(IArrayDebugValues array)
	{
		this.array = array;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
	public object[] Items { get { return array.__DebugProxyValues; } }
}

public class _DictionaryDebugView
{
	readonly IDictionaryDebugValues dictionary;

	public _DictionaryDebugView(IDictionaryDebugValues dictionary)
	{
		this.dictionary = dictionary;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
	public KeyValuePair<object, object>[] Items { get { return dictionary.__DebugProxyValues; } }
}

// Enumerates a list from its last item to its first.
public class ReverseEnum<T> : IEnumerable<T>
{
	readonly List<T> list;

	public ReverseEnum(List<T> list)
	{
		this.list = list;
	}

	public IEnumerator<T> GetEnumerator()
	{
		// Count is read once, when the loop starts; an empty list yields nothing because i starts
		// at -1.
		for (int i = list.Count - 1; i >= 0; i--)
		{
			yield return list[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}

public class ReverseEnum : IEnumerable
{
	readonly List<object> list;

	public ReverseEnum(List<object> list)
	{
		this.list = list;
	}

	public IEnumerator GetEnumerator()
	{
		for (int i = list.Count - 1; i >= 0; i--)
		{
			yield return list[i];
		}
	}
}
