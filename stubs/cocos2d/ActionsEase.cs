// Stand-in for the cocos2d-iphone 0.99 C# port (not available): easing actions (CCEaseIn, CCEaseOut, CCEaseInOut, CCEaseBackIn, CCEaseBackOut)
using System;

namespace cocos2d
{
	// Runs an inner interval action with its time t (0..1) reshaped by ease(t).
	public class CCEaseAction : CCIntervalAction
	{
		internal CCIntervalAction other_;
		internal float rate_;

		internal CCEaseAction initWithAction(CCIntervalAction action, float rate)
		{
			initWithDuration(action.duration);
			other_ = action;
			rate_ = rate;
			return this;
		}

		internal virtual float ease(float t)
		{
			return t;
		}

		public override object copyWithZone(NSZone zone)
		{
			CCEaseAction a = (CCEaseAction)Activator.CreateInstance(GetType());
			return a.initWithAction((CCIntervalAction)other_.copyWithZone(zone), rate_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			other_.startWithTarget(target);
		}

		public override void stop()
		{
			other_.stop();
			base.stop();
		}

		public override void update(float t)
		{
			other_.update(ease(t));
		}
	}

	// Starts slowly: t^rate.
	public class CCEaseIn : CCEaseAction
	{
		public static CCEaseIn actionWithAction(CCIntervalAction action, float rate)
		{
			return (CCEaseIn)new CCEaseIn().initWithAction(action, rate);
		}

		internal override float ease(float t)
		{
			return (float)Math.Pow(t, rate_);
		}
	}

	// Ends slowly: t^(1/rate).
	public class CCEaseOut : CCEaseAction
	{
		public static CCEaseOut actionWithAction(CCIntervalAction action, float rate)
		{
			return (CCEaseOut)new CCEaseOut().initWithAction(action, rate);
		}

		internal override float ease(float t)
		{
			return (float)Math.Pow(t, 1 / rate_);
		}
	}

	// Starts and ends slowly.
	public class CCEaseInOut : CCEaseAction
	{
		public static CCEaseInOut actionWithAction(CCIntervalAction action, float rate)
		{
			return (CCEaseInOut)new CCEaseInOut().initWithAction(action, rate);
		}

		internal override float ease(float t)
		{
			if (t < 0.5f)
				return 0.5f * (float)Math.Pow(2 * t, rate_);
			return 1 - 0.5f * (float)Math.Pow(2 - 2 * t, rate_);
		}
	}

	// Backs off a little before going forward.
	public class CCEaseBackIn : CCEaseAction
	{
		const float overshoot = 1.70158f;

		public static CCEaseBackIn actionWithAction(CCIntervalAction action)
		{
			return (CCEaseBackIn)new CCEaseBackIn().initWithAction(action, 0);
		}

		internal override float ease(float t)
		{
			return t * t * ((overshoot + 1) * t - overshoot);
		}
	}

	// Goes a little past the end and comes back.
	public class CCEaseBackOut : CCEaseAction
	{
		const float overshoot = 1.70158f;

		public static CCEaseBackOut actionWithAction(CCIntervalAction action)
		{
			return (CCEaseBackOut)new CCEaseBackOut().initWithAction(action, 0);
		}

		internal override float ease(float t)
		{
			float u = t - 1;
			return u * u * ((overshoot + 1) * u + overshoot) + 1;
		}
	}
}
