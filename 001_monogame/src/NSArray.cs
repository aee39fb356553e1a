/*
 * Wraps a List in Objective-C style array and set classes. NSArray<T> owns the items list, and its
 * subclasses read and replace that same field, so the init methods swap in a freshly copied list
 * rather than editing the old one. The object-valued NSArray, NSMutableArray, NSSet and
 * NSMutableSet add mutation and duplicate-skipping adds on top of that shared list. Static
 * array... factories build through constructors, while init... methods work on an existing
 * instance and return it for chaining. Loading from a file gets bytes from NSBundle and parses
 * them with the binary property-list reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Collections;

[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerStepThrough]
[DebuggerTypeProxy(typeof(_ArrayDebugView))]
public class NSArray<T> : NSObject, IArrayDebugValues, IEnumerable<T> where T : class
{
    /// <summary>
    /// Backing list shared by every subclass. Each constructor and init method that fills it copies
    /// its input into a new List, so the caller's array or source list is not shared with this
    /// object.
    /// </summary>
    internal List<T> items;

    public NSArray()
    {
        this.items = new List<T>();
    }

    protected NSArray(int capacity)
    {
        this.items = new List<T>(capacity);
    }

    internal NSArray(IEnumerable<T> it)
    {
        this.items = new List<T>(it);
    }

    public NSArray<T> initWithArray(NSArray<T> a)
    {
        this.items = new List<T>(a.items);
        return this;
    }

    public NSArray<T> initWithObjects(params T[] a)
    {
        this.items = new List<T>(a);
        return this;
    }

    public static NSArray<T> arrayWithArray(NSArray<T> a)
    {
        return new NSArray<T>(a.items);
    }

    public static NSArray<T> arrayWithObjects(params T[] a)
    {
        return new NSArray<T>(a);
    }

    /// <summary>
    /// This public method returns the List's struct enumerator, which a foreach over an
    /// NSArray&lt;T&gt; binds to directly. The explicit interface versions below serve LINQ and
    /// non-generic callers.
    /// </summary>
    public List<T>.Enumerator GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return items.GetEnumerator();
    }

    /// <summary>
    /// Read-only indexer. An index below zero or at or past the count throws from the List, just
    /// like objectAtIndex.
    /// </summary>
    public T this[int index]
    {
        get { return items[index]; }
    }

    public IEnumerable<T> objectEnumerator()
    {
        return this.items.AsEnumerable();
    }

    public IEnumerable<T> reverseObjectEnumerator()
    {
        // Hands the backing list itself to ReverseEnum, not a copy.
        return new ReverseEnum<T>(this.items);
    }

    public int count()
    {
        return this.items.Count();
    }

    public T objectAtIndex(int index)
    {
        return this.items[index];
    }

    public T lastObject()
    {
        // empty arrays are supposed to return nil
        if (items.Count <= 0)
        {
            return null;
        }

        // With three items, Count - 1 is 2, so index 2 is read. This differs from objectAtIndex,
        // which throws on an empty array.
        return items[items.Count - 1];
    }

    public int indexOfObject(T obj)
    {
        // Compares with the default equality comparer and returns -1 when the object is absent.
        return this.items.IndexOf(obj);
    }

    public bool containsObject(T obj)
    {
        return this.items.Contains(obj);
    }

    public object[] __DebugProxyValues
    {
        get
        {
            // Boxes the items into a new object array so that _ArrayDebugView can show them in the
            // debugger.
            return items.Cast<object>().ToArray();
        }
    }
}

/// <summary>
/// Object-valued array. Its init overloads return NSArray so that chained calls keep the
/// non-generic type.
/// </summary>
[DebuggerTypeProxy(typeof(_ArrayDebugView))]
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerStepThrough]
public class NSArray : NSArray<object>
{
    public NSArray()
    {
    }

    protected NSArray(int capacity)
    {
        this.items = new List<object>(capacity);
    }

    internal NSArray(IEnumerable<object> enumerable)
        : base(enumerable)
    {
    }

    /// <summary>
    /// Casts each element to object. NSDictionary.allKeys builds its key array through this
    /// overload.
    /// </summary>
    internal NSArray(IEnumerable enumerable)
        : base(enumerable.Cast<object>())
    {
    }

	public NSArray init ()
	{
		// Items already exist from the base constructor, so there is nothing to do.
		return this;
	}

    public NSArray initWithArray(NSArray<object> array)
    {
        this.items = new List<object>(array.items);
        return this;
    }

    public NSArray initWithObjects(params object[] objects)
    {
        this.items = new List<object>(objects);

        // Method for absense of NULL at end of list
        if (this.items.Count > 0 && this.items[this.items.Count - 1] == null)
        {
            this.items.RemoveAt(this.items.Count - 1);
        }
        return this;
    }

    public static NSArray arrayWithArray(NSArray<object> array)
    {
        return new NSArray(array.items);
    }

    public static NSArray arrayWithObjects(params object[] objects)
    {
        return new NSArray().initWithObjects(objects);
    }

    public NSArray initWithObjects(object[] array, int length)
    {
        // Take stops at the end of the array, so a length greater than the array copies
        // everything, and a length of zero or less gives an empty array.
        this.items = new List<object>(array.Take(length));

        return this;
    }

    public static NSArray arrayWithContentsOfFile(string path)
    {
        return new NSArray().initWithContentsOfFile(path);
    }

    /// <summary>
    /// Returns the parsed object, not this, and leaves the receiver untouched. The result is null
    /// when parsing throws or when the root of the property list is not an NSArray.
    /// </summary>
    public NSArray initWithContentsOfFile(string path)
    {
        byte[] bytes = NSBundle._readFileAsBinary(path);

        try
        {
            NSData data = new NSData { _bytes = bytes };

            object result = NSPropertyListReader_binary1.propertyListFromData(data);

            return result as NSArray;
        }
        catch (Exception)
        {
            return null;
        }
    }
}

/// <summary>
/// Object-valued array that can be changed in place through the shared items list.
/// </summary>
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_ArrayDebugView))]
[DebuggerStepThrough]
public class NSMutableArray : NSArray
{
    public NSMutableArray()
    {
    }

    protected NSMutableArray(int capacity)
        : base(capacity)
    {
    }

    internal NSMutableArray(IEnumerable<object> it)
        : base(it)
    {
    }

	public NSMutableArray init ()
	{
		return this;
	}

    /// <summary>
    /// Only grows the capacity. For example, asking for 10 on a list whose capacity is already 16
    /// leaves it at 16.
    /// </summary>
    public NSMutableArray initWithCapacity(int capacity)
    {
        if (items.Capacity < capacity)
        {
            items.Capacity = capacity;
        }
        return this;
    }

    public static NSMutableArray array()
    {
        return new NSMutableArray();
    }

    public static NSMutableArray arrayWithArray(NSArray<object> array)
    {
        return new NSMutableArray(array.items);
    }

    public static NSMutableArray arrayWithCapacity(int capacity)
    {
        return new NSMutableArray(capacity);
    }

    public void addObject(object value)
    {
        // Accepts null and duplicates.
        this.items.Add(value);
    }

    public void insertObject(object value, int index)
    {
        // An index equal to the count appends. Any index past the count throws.
        this.items.Insert(index, value);
    }

    public void removeObject(object value)
    {
        // Removes only the first equal occurrence. If the value is absent, nothing happens.
        this.items.Remove(value);
    }

    public void removeAllObjects()
    {
        this.items.Clear();
    }

    /// <summary>
    /// On an empty array this does nothing, whereas removeObjectAtIndex throws for an out-of-range
    /// index.
    /// </summary>
    public void removeLastObject()
    {
        if (this.items.Count > 0)
        {
            this.items.RemoveAt(this.items.Count - 1);
        }
    }

    public void removeObjectAtIndex(int index)
    {
        this.items.RemoveAt(index);
    }

    public void replaceObjectAtIndex(int index, object withObject)
    {
        this.items[index] = withObject;
    }

    /// <summary>
    /// Hides the generic version and returns a non-generic sequence over the live list.
    /// </summary>
    public new IEnumerable objectEnumerator()
    {
        return this.items.AsEnumerable();
    }

    public new IEnumerable reverseObjectEnumerator()
    {
        return new ReverseEnum(this.items);
    }
}

/// <summary>
/// Set-like wrapper that stores its items in list order. initWithObjects keeps duplicates as given;
/// only NSMutableSet.addObject skips them.
/// </summary>
[DebuggerStepThrough]
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_ArrayDebugView))]
public class NSSet : NSArray
{
    public new NSSet initWithObjects(params object[] objects)
    {
        // The base method also drops one trailing null.
        base.initWithObjects(objects);
        return this;
    }

    public NSMutableSet mutableCopy()
    {
        // The inherited initWithArray returns NSArray, so the cast restores the set type. The new
        // set gets its own copy of the items.
        return (NSMutableSet)new NSMutableSet().initWithArray(this);
    }

    public object anyObject()
    {
        // Gives back the last item, or null when the set is empty.
        return lastObject();
    }
}

[DebuggerTypeProxy(typeof(_ArrayDebugView))]
[DebuggerStepThrough]
[DebuggerDisplay("{GetType()} Count={items.Count}")]
public class NSSet<T> : NSArray<T> where T : class
{
}

[DebuggerStepThrough]
[DebuggerDisplay("{GetType()} Count={items.Count}")]
[DebuggerTypeProxy(typeof(_ArrayDebugView))]
public class NSMutableSet : NSSet
{
    public static NSMutableSet setWithCapacity(int capacity)
    {
        // Uses the set's own initWithCapacity, which returns NSMutableSet and only grows the
        // capacity.
        return new NSMutableSet().initWithCapacity(capacity);
    }

    public NSMutableSet initWithCapacity(int capacity)
    {
        if (items.Capacity < capacity)
        {
            items.Capacity = capacity;
        }
        return this;
    }

    public void addObject(object value)
    {
        // Uses a linear Contains check, so each add costs time proportional to the size. A value
        // equal to one already present is ignored.
        if (!this.items.Contains(value))
        {
            this.items.Add(value);
        }
    }

    public void removeObject(object value)
    {
        items.Remove(value);
    }

    public void removeAllObjects()
    {
        items.Clear();
    }
}
