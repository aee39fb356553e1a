// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCAction, CCFiniteTimeAction, CCRepeatForever, CCSpeed
namespace cocos2d
{
	// Base of every action: a target node, a tag, and a step driven by CCActionManager with the elapsed time.
	public class CCAction : NSObject
	{
		CCNode target_;
		CCNode originalTarget_;
		int tag_ = -1;

		// the node the action is running on (null once stopped)
		public CCNode target { get { return target_; } }
		// the node the action was started on (kept after stop)
		public CCNode originalTarget { get { return originalTarget_; } }
		public int tag { get { return tag_; } set { tag_ = value; } }

		public virtual void startWithTarget(CCNode target)
		{
			originalTarget_ = target;
			target_ = target;
		}

		public virtual void stop()
		{
			target_ = null;
		}

		public virtual bool isDone()
		{
			return true;
		}

		// dt: seconds since the last step
		public virtual void step(float dt)
		{
		}

		// t: 0 (start) .. 1 (end)
		public virtual void update(float t)
		{
		}
	}

	public class CCFiniteTimeAction : CCAction
	{
		float duration_;

		public float duration { get { return duration_; } set { duration_ = value; } }

		public virtual CCFiniteTimeAction reverse()
		{
			throw new System.NotSupportedException(GetType().Name + " has no reverse()");
		}
	}

	// Repeats an interval action until it is stopped.
	public class CCRepeatForever : CCIntervalAction
	{
		CCIntervalAction other;

		public static CCRepeatForever actionWithAction(CCIntervalAction action)
		{
			return new CCRepeatForever().initWithAction(action);
		}

		internal CCRepeatForever initWithAction(CCIntervalAction action)
		{
			initWithDuration(action.duration);
			other = action;
			return this;
		}

		public override object copyWithZone(NSZone zone)
		{
			return new CCRepeatForever().initWithAction((CCIntervalAction)other.copyWithZone(zone));
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			other.startWithTarget(target);
		}

		public override void step(float dt)
		{
			other.step(dt);
			if (target != null && other.isDone())
			{
				float over = other.elapsed - other.duration;
				other.stop();
				other.startWithTarget(target);
				// the first step of a started action counts as time 0: carry the time left over into a second step
				other.step(0);
				if (over > 0)
					other.step(over);
			}
		}

		public override bool isDone()
		{
			return false;
		}

		public override void stop()
		{
			other.stop();
			base.stop();
		}
	}

	// Runs an inner action with its time scaled by speed.
	public class CCSpeed : CCAction
	{
		CCIntervalAction other;
		float speed_;

		public float speed { get { return speed_; } set { speed_ = value; } }

		public virtual object initWithAction(CCIntervalAction action, float speed)
		{
			other = action;
			speed_ = speed;
			return this;
		}

		public override object copyWithZone(NSZone zone)
		{
			return new CCSpeed().initWithAction((CCIntervalAction)other.copyWithZone(zone), speed_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			other.startWithTarget(target);
		}

		public override void stop()
		{
			other.stop();
			base.stop();
		}

		public override void step(float dt)
		{
			other.step(dt * speed_);
		}

		public override bool isDone()
		{
			return other.isDone();
		}
	}
}
