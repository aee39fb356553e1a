// Stand-in for the cocos2d-iphone 0.99 C# port (not available): instant actions (CCInstantAction, CCShow, CCHide, CCCallFunc, CCCallFuncN)
namespace cocos2d
{
	// An action of no duration: it does its work when started and is done at once.
	public class CCInstantAction : CCFiniteTimeAction
	{
		public override bool isDone()
		{
			return true;
		}

		public override void step(float dt)
		{
			update(1);
		}
	}

	public class CCShow : CCInstantAction
	{
		public static CCShow action()
		{
			return new CCShow();
		}

		public override object copyWithZone(NSZone zone)
		{
			return new CCShow();
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			target.visible = true;
		}
	}

	public class CCHide : CCInstantAction
	{
		public static CCHide action()
		{
			return new CCHide();
		}

		public override object copyWithZone(NSZone zone)
		{
			return new CCHide();
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			target.visible = false;
		}
	}

	// Calls the method named by the selector on an object: void m().
	public class CCCallFunc : CCInstantAction
	{
		internal object callTarget_;
		internal SEL selector_;

		public static CCCallFunc actionWithTarget(object target, SEL selector)
		{
			CCCallFunc a = new CCCallFunc();
			a.callTarget_ = target;
			a.selector_ = selector;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithTarget(callTarget_, selector_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			execute();
		}

		internal virtual void execute()
		{
			ObjectRTTID.performSelector(callTarget_, selector_);
		}
	}

	// Calls the method named by the selector with the node the action runs on: void m(CCNode) (or void m()).
	public class CCCallFuncN : CCCallFunc
	{
		public static new CCCallFuncN actionWithTarget(object target, SEL selector)
		{
			CCCallFuncN a = new CCCallFuncN();
			a.callTarget_ = target;
			a.selector_ = selector;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithTarget(callTarget_, selector_);
		}

		internal override void execute()
		{
			ObjectRTTID.performSelector(callTarget_, selector_, target);
		}
	}
}
