/*
 * Typed mutable array over the inherited items list. It adds in-place insertion, removal, swapping
 * and sorting with a comparison function supplied by the caller. Sorting passes the comparer and
 * its extra data through static fields to a cached Comparison delegate, so each sortUsingFunction
 * call overwrites what the previous call stored there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

[DebuggerStepThrough]
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_ArrayDebugView))]
public class NSMutableArray<T> : NSArray<T> where T : class
{
    public NSMutableArray()
    {
    }

    protected NSMutableArray(int capacity)
        : base(capacity)
    {
    }

    internal NSMutableArray(IEnumerable<T> it)
        : base(it)
    {
    }

	public new NSMutableArray<T> init ()
	{
		return this;
	}
    /// <summary>
    /// Only grows the capacity; a smaller request changes nothing.
    /// </summary>
    public NSMutableArray<T> initWithCapacity(int capacity)
    {
        if (items.Capacity < capacity)
        {
            items.Capacity = capacity;
        }
        return this;
    }

    public static new NSMutableArray<T> arrayWithArray(NSArray<T> a)
    {
        return new NSMutableArray<T>(a.items);
    }

    public static NSMutableArray<T> arrayWithCapacity(int capacity)
    {
        return new NSMutableArray<T>(capacity);
    }

    public static NSMutableArray<T> alloc()
    {
        return new NSMutableArray<T>();
    }

    public static NSMutableArray<T> array()
    {
        return new NSMutableArray<T>();
    }

    public int capacity()
    {
        return items.Capacity;
    }

    public void addObject(T value)
    {
        items.Add(value);
    }

    public void insertObject(T value, int index)
    {
        items.Insert(index, value);
    }

    public void removeObject(T value)
    {
        items.Remove(value);
    }

    public void removeAllObjects()
    {
        items.Clear();
    }

    public void removeLastObject()
    {
        if (items.Count > 0)
        {
            items.RemoveAt(items.Count - 1);
        }
    }

    public void removeObjectAtIndex(int index)
    {
        items.RemoveAt(index);
    }

    public void replaceObjectAtIndex(int index, T withObject)
    {
        items[index] = withObject;
    }

    /// <summary>
    /// The value at withIndex is read before anything is written. If withIndex is out of range, the
    /// read throws and the list is left unchanged. Equal indexes leave the list as it was.
    /// </summary>
    public void exchangeObjectAtIndex(int index, int withIndex)
    {
        T tmp = items[index];
        items[index] = items[withIndex];
        items[withIndex] = tmp;
    }

    /// <summary>
    /// Each closed generic type has its own pair of these statics. SortFuncIMP reads them for every
    /// comparison.
    /// </summary>
    static Func<T,T,object,int> cachedComparer;
    static object cachedComparerData;
    static int SortFuncIMP(T a, T b)
    {
        return cachedComparer(a, b, cachedComparerData);
    }

    static Comparison<T> SortFunc = SortFuncIMP;

    /// <summary>
    /// The comparer and data must be stored before Sort, because SortFunc reads them during the
    /// sort. List.Sort is not stable, so items that compare as equal may change order.
    /// </summary>
    public void sortUsingFunction(Func<T,T,object,int> comparer, object data)
    {
        cachedComparer = comparer;
        cachedComparerData = data;
        items.Sort(SortFunc);
    }
}
