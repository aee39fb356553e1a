// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCTouchDispatcher and CCTargetedTouchDelegate
using System.Collections.Generic;

namespace cocos2d
{
	// A delegate that is given single touches; claiming a touch in ccTouchBegan makes it receive the rest of it.
	public interface CCTargetedTouchDelegate
	{
		/// <summary>
		/// The cocos2d-iphone protocol makes only ccTouchBegan required and leaves ccTouchMoved,
		/// ccTouchEnded and ccTouchCancelled optional. This interface requires moved and ended and
		/// has no cancelled member, so callTouch reaches a cancel only through CCLayer or a
		/// selector.
		/// </summary>
		bool ccTouchBegan(UITouch touch, UIEvent @event);
		void ccTouchMoved(UITouch touch, UIEvent @event);
		void ccTouchEnded(UITouch touch, UIEvent @event);
	}

	// Receives the glue's touches (UITouchDelegate) and hands them to targeted delegates (by priority, lower first;
	// a swallowing claimer hides the touch from the rest) and then to standard delegates (whole touch sets).
	public class CCTouchDispatcher : NSObject, UITouchDelegate
	{
		enum Phase
		{
			Began,
			Moved,
			Ended,
			Cancelled,
		}

		class Handler
		{
			public object target;
			public int priority;
			public bool swallowsTouches;
			public bool targeted;
			public readonly List<UITouch> claimedTouches = new List<UITouch>();
		}

		static CCTouchDispatcher sharedDispatcher_;

		readonly List<Handler> targetedHandlers_ = new List<Handler>();
		readonly List<Handler> standardHandlers_ = new List<Handler>();
		bool dispatchEvents_ = true;

		// Changes requested while touches are being dispatched wait until the dispatch is over.
		bool locked_;
		readonly List<Handler> handlersToAdd_ = new List<Handler>();
		readonly List<object> handlersToRemove_ = new List<object>();

		static readonly SEL selTouchBegan = new SEL("ccTouchBegan");
		static readonly SEL selTouchMoved = new SEL("ccTouchMoved");
		static readonly SEL selTouchEnded = new SEL("ccTouchEnded");
		static readonly SEL selTouchCancelled = new SEL("ccTouchCancelled");
		static readonly SEL selTouchesBegan = new SEL("ccTouchesBegan");
		static readonly SEL selTouchesMoved = new SEL("ccTouchesMoved");
		static readonly SEL selTouchesEnded = new SEL("ccTouchesEnded");
		static readonly SEL selTouchesCancelled = new SEL("ccTouchesCancelled");

		public static CCTouchDispatcher sharedDispatcher()
		{
			if (sharedDispatcher_ == null)
			{
				sharedDispatcher_ = new CCTouchDispatcher();
				// The glue sends every touch to the one UIView touch delegate.
				if (UIView.touchDelegate == null)
				{
					new UIView().setTouchDelegate(sharedDispatcher_);
				}
			}
			return sharedDispatcher_;
		}

		public void setDispatchEvents(bool dispatchEvents)
		{
			dispatchEvents_ = dispatchEvents;
		}

		#region Registration

		public void addTargetedDelegate(object @delegate, int priority, bool swallowsTouches)
		{
			Handler handler = new Handler();
			handler.target = @delegate;
			handler.priority = priority;
			handler.swallowsTouches = swallowsTouches;
			handler.targeted = true;
			addHandler(handler);
		}

		public void addStandardDelegate(object @delegate, int priority)
		{
			Handler handler = new Handler();
			handler.target = @delegate;
			handler.priority = priority;
			handler.targeted = false;
			addHandler(handler);
		}

		void addHandler(Handler handler)
		{
			if (locked_)
			{
				handlersToAdd_.Add(handler);
				handlersToRemove_.Remove(handler.target);
				return;
			}
			List<Handler> list = handler.targeted ? targetedHandlers_ : standardHandlers_;
			foreach (Handler h in list)
			{
				if (h.target == handler.target)
				{
					NSObject.NSAssert(false, "Delegate already added to touch dispatcher.");
					return;
				}
			}
			// After every handler of a lower priority value, before those of the same one (the last added comes first, as in cocos2d).
			int index = list.Count;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].priority >= handler.priority)
				{
					index = i;
					break;
				}
			}
			list.Insert(index, handler);
		}

		public void removeDelegate(object @delegate)
		{
			if (@delegate == null)
			{
				return;
			}
			if (locked_)
			{
				handlersToRemove_.Add(@delegate);
				handlersToAdd_.RemoveAll(h => h.target == @delegate);
				return;
			}
			targetedHandlers_.RemoveAll(h => h.target == @delegate);
			standardHandlers_.RemoveAll(h => h.target == @delegate);
		}

		#endregion

		#region Dispatch

		void touches(NSSet touchSet, UIEvent @event, Phase phase)
		{
			if (!dispatchEvents_ || touchSet == null)
			{
				return;
			}

			locked_ = true;
			try
			{
				List<object> remaining = new List<object>(touchSet.items);

				if (targetedHandlers_.Count > 0)
				{
					foreach (object o in touchSet.items)
					{
						UITouch touch = (UITouch)o;
						foreach (Handler handler in targetedHandlers_.ToArray())
						{
							bool claimed = false;
							if (phase == Phase.Began)
							{
								claimed = callTouchBegan(handler.target, touch, @event);
								if (claimed)
								{
									handler.claimedTouches.Add(touch);
								}
							}
							else if (handler.claimedTouches.Contains(touch))
							{
								claimed = true;
								if (phase == Phase.Ended || phase == Phase.Cancelled)
								{
									handler.claimedTouches.Remove(touch);
								}
								callTouch(handler.target, touch, @event, phase);
							}

							if (claimed && handler.swallowsTouches)
							{
								remaining.Remove(touch);
								break;
							}
						}
					}
				}

				if (standardHandlers_.Count > 0 && remaining.Count > 0)
				{
					NSSet set = touchSet;
					if (remaining.Count != touchSet.items.Count)
					{
						set = new NSSet();
						set.items.AddRange(remaining);
					}
					SEL sel = phase == Phase.Began ? selTouchesBegan
						: phase == Phase.Moved ? selTouchesMoved
						: phase == Phase.Ended ? selTouchesEnded
						: selTouchesCancelled;
					foreach (Handler handler in standardHandlers_.ToArray())
					{
						if (ObjectRTTID.respondsToSelector(handler.target, sel))
						{
							ObjectRTTID.performSelector(handler.target, sel, set, @event);
						}
					}
				}
			}
			finally
			{
				locked_ = false;
			}

			if (handlersToRemove_.Count > 0)
			{
				foreach (object target in handlersToRemove_.ToArray())
				{
					removeDelegate(target);
				}
				handlersToRemove_.Clear();
			}
			if (handlersToAdd_.Count > 0)
			{
				foreach (Handler handler in handlersToAdd_.ToArray())
				{
					addHandler(handler);
				}
				handlersToAdd_.Clear();
			}
		}

		static bool callTouchBegan(object target, UITouch touch, UIEvent @event)
		{
			CCTargetedTouchDelegate d = target as CCTargetedTouchDelegate;
			if (d != null)
			{
				return d.ccTouchBegan(touch, @event);
			}
			object result = ObjectRTTID.performSelector(target, selTouchBegan, touch, @event);
			return result is bool && (bool)result;
		}

		static void callTouch(object target, UITouch touch, UIEvent @event, Phase phase)
		{
			CCTargetedTouchDelegate d = target as CCTargetedTouchDelegate;
			switch (phase)
			{
				case Phase.Moved:
					if (d != null)
					{
						d.ccTouchMoved(touch, @event);
					}
					else if (ObjectRTTID.respondsToSelector(target, selTouchMoved))
					{
						ObjectRTTID.performSelector(target, selTouchMoved, touch, @event);
					}
					break;

				case Phase.Ended:
					if (d != null)
					{
						d.ccTouchEnded(touch, @event);
					}
					else if (ObjectRTTID.respondsToSelector(target, selTouchEnded))
					{
						ObjectRTTID.performSelector(target, selTouchEnded, touch, @event);
					}
					break;

				case Phase.Cancelled:
					if (target is CCLayer)
					{
						((CCLayer)target).ccTouchCancelled(touch, @event);
					}
					else if (ObjectRTTID.respondsToSelector(target, selTouchCancelled))
					{
						ObjectRTTID.performSelector(target, selTouchCancelled, touch, @event);
					}
					break;
			}
		}

		public void touchesBegan(NSSet touchSet, UIEvent @event)
		{
			touches(touchSet, @event, Phase.Began);
		}

		public void touchesMoved(NSSet touchSet, UIEvent @event)
		{
			touches(touchSet, @event, Phase.Moved);
		}

		public void touchesEnded(NSSet touchSet, UIEvent @event)
		{
			touches(touchSet, @event, Phase.Ended);
		}

		public void touchesCancelled(NSSet touchSet, UIEvent @event)
		{
			touches(touchSet, @event, Phase.Cancelled);
		}

		#endregion
	}
}
