/*
 * Process-wide publish/subscribe hub. Observers register a selector under a notification name,
 * optionally filtered by a sender object. Posting invokes each matching selector through
 * ObjectRTTID.performSelector with the notification as its only argument. Registrations are kept
 * per name in the order they were added, and duplicates are kept, so an observer added twice is
 * called twice.
 */
using System;
using System.Collections.Generic;

public class NSNotificationCenter : NSObject
{
    private static NSNotificationCenter instance = new NSNotificationCenter();

    public static NSNotificationCenter defaultCenter()
    {
        return instance;
    }

    struct ObserverInfo
    {
        public NSObject Observer;
        public SEL Selector;
        public object Object;
    }

    /// <summary>
    /// Maps each notification name to its registrations. Lists that become empty stay in the map.
    /// </summary>
    Dictionary<string, List<ObserverInfo>> observers = new Dictionary<string, List<ObserverInfo>>();

    public void addObserver(NSObject observer, SEL selector, string name, object @object)
    {
        NSAssert(name != null);

        if (!observers.ContainsKey(name))
        {
            observers[name] = new List<ObserverInfo>();
        }
        observers[name].Add(new ObserverInfo { Observer = observer, Selector = selector, Object = @object });
    }

    public void postNotificationName(string name, object @object)
    {
        postNotificationName(name, @object, null);
    }

    public void postNotificationName(string name, object @object, NSDictionary userInfo)
    {
        if (!observers.ContainsKey(name))
        {
            return;
        }

        NSNotification notification = new NSNotification(name, @object, userInfo);

        // Dispatch runs over a copy, so handlers can add or remove observers without disturbing
        // the loop.
        var observersOfName = new List<ObserverInfo>(observers[name]);
        for (int i = 0; i < observersOfName.Count; i++)
        {
            // The sender is compared by reference. A registration for sender A receives posts from
            // A but not from B, while a registration with a null object receives posts from every
            // sender.
            if (observersOfName[i].Object == @object || observersOfName[i].Object == null)
            {
                ObjectRTTID.performSelector(observersOfName[i].Observer, 
                                            observersOfName[i].Selector, 
                                            new object[] { notification });
            }
        }
    }

    public void removeObserver(NSObject observer, string name, object @object)
    {
        NSAssert(name != null);

        if (!observers.ContainsKey(name))
        {
            return;
        }

        // A null observer clears every registration under this name.
        if (observer == null)
        {
            if (name == null)
            {
                return;
            }
            observers[name].Clear();
            return;
        }

        var observersOfName = observers[name];
        for (int i = 0; i < observersOfName.Count; i++)
        {
            if (observersOfName[i].Observer == observer)
            {
                if (@object == null || observersOfName[i].Object == @object)
                {
                    observersOfName.RemoveAt(i);
                    // Stepping back keeps the next element from being skipped after RemoveAt
                    // shifts the list down.
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Removes the observer under every name, whatever object filter it registered with.
    /// </summary>
    public void removeObserver(NSObject observer)
    {
        foreach (var observerNameList in observers.Values)
        {
            for (int i = 0; i < observerNameList.Count; i++)
            {
                if (observerNameList[i].Observer == observer)
                {
                    observerNameList.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
