// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCActionManager, runs every node's actions each tick
using System.Collections.Generic;

namespace cocos2d
{
	public class CCActionManager : NSObject
	{
		// the actions of one target, in the order they were added
		class Element
		{
			public object target;
			public List<CCAction> actions = new List<CCAction>();
			public bool paused;
		}

		static CCActionManager shared_;

		readonly Dictionary<object, Element> byTarget_ = new Dictionary<object, Element>(ReferenceEqualityComparer.Instance);
		readonly List<Element> targets_ = new List<Element>();

		public static CCActionManager sharedManager()
		{
			if (shared_ == null)
				shared_ = new CCActionManager();
			return shared_;
		}

		Element find(object target)
		{
			Element e;
			if (target != null && byTarget_.TryGetValue(target, out e))
				return e;
			return null;
		}

		void forget(Element e)
		{
			e.actions.Clear();
			byTarget_.Remove(e.target);
			targets_.Remove(e);
		}

		// paused: the target's paused state when it has no running action yet
		public void addAction(CCAction action, CCNode target, bool paused)
		{
			Element e = find(target);
			if (e == null)
			{
				e = new Element();
				e.target = target;
				e.paused = paused;
				byTarget_[target] = e;
				targets_.Add(e);
			}
			if (!e.actions.Contains(action))
				e.actions.Add(action);
			action.startWithTarget(target);
		}

		public void removeAction(CCAction action)
		{
			Element e = find(action.originalTarget);
			if (e == null || !e.actions.Contains(action))
			{
				e = null;
				foreach (Element x in targets_)
				{
					if (x.actions.Contains(action))
					{
						e = x;
						break;
					}
				}
			}
			if (e == null)
				return;
			e.actions.Remove(action);
			if (e.actions.Count == 0)
				forget(e);
		}

		public void removeAllActionsFromTarget(object target)
		{
			Element e = find(target);
			if (e != null)
				forget(e);
		}

		public void removeActionByTag(int tag, object target)
		{
			CCAction a = getActionByTag(tag, target);
			if (a != null)
				removeAction(a);
		}

		public CCAction getActionByTag(int tag, object target)
		{
			Element e = find(target);
			if (e != null)
			{
				foreach (CCAction a in e.actions)
				{
					if (a.tag == tag)
						return a;
				}
			}
			return null;
		}

		public int numberOfRunningActionsInTarget(object target)
		{
			Element e = find(target);
			return e == null ? 0 : e.actions.Count;
		}

		public void pauseTarget(object target)
		{
			Element e = find(target);
			if (e != null)
				e.paused = true;
		}

		public void resumeTarget(object target)
		{
			Element e = find(target);
			if (e != null)
				e.paused = false;
		}

		// Steps every action of every unpaused target by dt seconds; finished actions are stopped and removed.
		// Callbacks may stop, add or remove actions and nodes meanwhile: the lists are walked on copies,
		// and an action removed before its turn is skipped.
		public void update(float dt)
		{
			Element[] targets = targets_.ToArray();
			foreach (Element e in targets)
			{
				CCAction[] actions = e.actions.ToArray();
				foreach (CCAction a in actions)
				{
					if (e.paused || find(e.target) != e || !e.actions.Contains(a))
						continue;
					a.step(dt);
					if (a.isDone() && e.actions.Contains(a))
					{
						a.stop();
						removeAction(a);
					}
				}
			}
		}
	}
}
