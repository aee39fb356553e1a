// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCScheduler, the per-frame timer service
using System.Collections.Generic;

namespace cocos2d
{
	public class CCScheduler : NSObject
	{
		class Timer
		{
			public object target;
			public SEL selector;
			public string name;
			public float interval;
			public float elapsed = -1;
			public bool removed;
		}

		class TargetEntry
		{
			public object target;
			public List<Timer> timers = new List<Timer>();
			public bool paused;
		}

		static CCScheduler sharedScheduler_;

		// Targets in the order they were first scheduled.
		readonly List<TargetEntry> entries = new List<TargetEntry>();
		readonly Dictionary<object, TargetEntry> entryByTarget = new Dictionary<object, TargetEntry>(ReferenceEqualityComparer.Instance);

		public static CCScheduler sharedScheduler()
		{
			if (sharedScheduler_ == null)
			{
				sharedScheduler_ = new CCScheduler();
			}
			return sharedScheduler_;
		}

		static string NameOf(SEL selector)
		{
			return NSObject.NSStringFromSelector(selector);
		}

		public void scheduleSelector(SEL selector, object target, float interval, bool paused)
		{
			NSObject.NSAssert(selector != null, "Argument selector must be non-nil");
			NSObject.NSAssert(target != null, "Argument target must be non-nil");

			TargetEntry entry;
			if (!entryByTarget.TryGetValue(target, out entry))
			{
				entry = new TargetEntry();
				entry.target = target;
				entry.paused = paused;
				entries.Add(entry);
				entryByTarget[target] = entry;
			}

			string name = NameOf(selector);
			foreach (Timer existing in entry.timers)
			{
				if (!existing.removed && existing.name == name)
				{
					// Already scheduled: only update the interval.
					existing.interval = interval;
					return;
				}
			}

			Timer timer = new Timer();
			timer.target = target;
			timer.selector = selector;
			timer.name = name;
			timer.interval = interval;
			entry.timers.Add(timer);
		}

		public void unscheduleSelector(SEL selector, object target)
		{
			if (selector == null || target == null)
			{
				return;
			}
			TargetEntry entry;
			if (!entryByTarget.TryGetValue(target, out entry))
			{
				return;
			}
			string name = NameOf(selector);
			for (int i = 0; i < entry.timers.Count; i++)
			{
				Timer timer = entry.timers[i];
				if (timer.name == name)
				{
					timer.removed = true;
					entry.timers.RemoveAt(i);
					break;
				}
			}
			if (entry.timers.Count == 0)
			{
				removeEntry(entry);
			}
		}

		public void unscheduleAllSelectorsForTarget(object target)
		{
			if (target == null)
			{
				return;
			}
			TargetEntry entry;
			if (entryByTarget.TryGetValue(target, out entry))
			{
				foreach (Timer timer in entry.timers)
				{
					timer.removed = true;
				}
				entry.timers.Clear();
				removeEntry(entry);
			}
		}

		void removeEntry(TargetEntry entry)
		{
			entries.Remove(entry);
			entryByTarget.Remove(entry.target);
		}

		public void pauseTarget(object target)
		{
			TargetEntry entry;
			if (target != null && entryByTarget.TryGetValue(target, out entry))
			{
				entry.paused = true;
			}
		}

		public void resumeTarget(object target)
		{
			TargetEntry entry;
			if (target != null && entryByTarget.TryGetValue(target, out entry))
			{
				entry.paused = false;
			}
		}

		/// <summary>
		/// dt reaches the action manager and every timer unchanged: this stub has no time scale,
		/// while cocos2d's scheduler multiplies dt by its timeScale first.
		/// </summary>
		public void tick(float dt)
		{
			CCActionManager.sharedManager().update(dt);

			// Timers may be added or removed while they fire: work on a snapshot,
			// and skip whatever was removed meanwhile.
			TargetEntry[] snapshot = entries.ToArray();
			foreach (TargetEntry entry in snapshot)
			{
				if (entry.paused)
				{
					continue;
				}
				Timer[] timers = entry.timers.ToArray();
				foreach (Timer timer in timers)
				{
					if (timer.removed || entry.paused)
					{
						continue;
					}
					fire(timer, dt);
				}
			}
		}

		static void fire(Timer timer, float dt)
		{
			if (timer.elapsed < 0)
			{
				timer.elapsed = 0;
			}
			else
			{
				timer.elapsed += dt;
			}

			if (timer.interval <= 0)
			{
				ObjectRTTID.performSelector(timer.target, timer.selector, timer.elapsed);
				timer.elapsed = 0;
			}
			else if (timer.elapsed >= timer.interval)
			{
				float elapsed = timer.elapsed;
				timer.elapsed = 0;
				ObjectRTTID.performSelector(timer.target, timer.selector, elapsed);
			}
		}
	}
}
