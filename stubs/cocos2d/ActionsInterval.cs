// Stand-in for the cocos2d-iphone 0.99 C# port (not available): interval actions (CCIntervalAction, CCSequence, CCSpawn, CCDelayTime, move/scale/rotate/fade/tint/blink, CCPropertyAction)
using System;
using System.Collections.Generic;
using System.Reflection;

namespace cocos2d
{
	// An action that lasts `duration` seconds; step() turns elapsed time into update(t), t in 0..1.
	public class CCIntervalAction : CCFiniteTimeAction
	{
		float elapsed_;
		bool firstTick_ = true;

		// seconds run since the start
		public float elapsed { get { return elapsed_; } }

		internal CCIntervalAction initWithDuration(float d)
		{
			duration = d;
			elapsed_ = 0;
			firstTick_ = true;
			return this;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			elapsed_ = 0;
			firstTick_ = true;
		}

		public override void step(float dt)
		{
			// the first step after the start shows the start state (t = 0)
			if (firstTick_)
			{
				firstTick_ = false;
				elapsed_ = 0;
			}
			else
			{
				elapsed_ += dt;
			}
			float t = duration > 0 ? elapsed_ / duration : 1;
			if (t > 1)
				t = 1;
			if (t < 0)
				t = 0;
			update(t);
		}

		public override bool isDone()
		{
			return elapsed_ >= duration;
		}

		internal static byte ClampByte(float v)
		{
			if (v <= 0)
				return 0;
			if (v >= 255)
				return 255;
			// Rounds to the nearest byte, so 255 * 0.5 = 127.5 gives 128, unlike cocos2d, which
			// passes the float product straight to a GLubyte and truncates it to 127.
			return (byte)(v + 0.5f);
		}

		// varargs lists: the items after `first`, up to the first null (or the end)
		internal static List<CCFiniteTimeAction> ListOf(CCFiniteTimeAction first, object[] rest)
		{
			List<CCFiniteTimeAction> list = new List<CCFiniteTimeAction>();
			list.Add(first);
			if (rest != null)
			{
				foreach (object o in rest)
				{
					if (o == null)
						break;
					list.Add((CCFiniteTimeAction)o);
				}
			}
			return list;
		}

		internal static List<CCFiniteTimeAction> CopyOf(CCFiniteTimeAction[] actions, NSZone zone)
		{
			List<CCFiniteTimeAction> list = new List<CCFiniteTimeAction>();
			foreach (CCFiniteTimeAction a in actions)
				list.Add((CCFiniteTimeAction)a.copyWithZone(zone));
			return list;
		}
	}

	// Runs its actions one after the other.
	public class CCSequence : CCIntervalAction
	{
		/// <summary>
		/// There is no reverse() here, so reversing a sequence throws NotSupportedException from
		/// CCFiniteTimeAction, unlike cocos2d, which returns the reversed actions in reverse order.
		/// </summary>
		CCFiniteTimeAction[] actions_;
		float[] starts_;
		int current_ = -1;
		int run_;

		// actions(a, b, c, null), actions(a, new object[] { b, c, null }) and actions(a, b, c) all give a, b, c
		public static CCSequence actions(CCFiniteTimeAction first, params object[] rest)
		{
			return new CCSequence().initWithActions(ListOf(first, rest));
		}

		public static CCSequence actionOne(CCFiniteTimeAction one, CCFiniteTimeAction two)
		{
			List<CCFiniteTimeAction> list = new List<CCFiniteTimeAction>();
			list.Add(one);
			list.Add(two);
			return new CCSequence().initWithActions(list);
		}

		internal CCSequence initWithActions(List<CCFiniteTimeAction> list)
		{
			actions_ = list.ToArray();
			starts_ = new float[actions_.Length];
			float total = 0;
			for (int i = 0; i < actions_.Length; i++)
			{
				starts_[i] = total;
				total += actions_[i].duration;
			}
			initWithDuration(total);
			return this;
		}

		public override object copyWithZone(NSZone zone)
		{
			return new CCSequence().initWithActions(CopyOf(actions_, zone));
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			current_ = -1;
			run_++;
		}

		public override void stop()
		{
			if (current_ >= 0)
				actions_[current_].stop();
			current_ = -1;
			base.stop();
		}

		public override void update(float t)
		{
			// callbacks run by the children may stop or restart this sequence: then leave
			int run = run_;
			CCNode node = target;
			if (node == null)
				return;
			float time = t * duration;
			if (current_ < 0)
			{
				current_ = 0;
				actions_[0].startWithTarget(node);
				if (run != run_ || target == null)
					return;
			}
			while (current_ < actions_.Length - 1 && time >= starts_[current_ + 1])
			{
				CCFiniteTimeAction done = actions_[current_];
				done.update(1);
				if (run != run_ || target == null)
					return;
				done.stop();
				current_++;
				actions_[current_].startWithTarget(node);
				if (run != run_ || target == null)
					return;
			}
			CCFiniteTimeAction a = actions_[current_];
			float local = a.duration > 0 ? (time - starts_[current_]) / a.duration : 1;
			if (local > 1)
				local = 1;
			if (local < 0)
				local = 0;
			a.update(local);
		}
	}

	// Runs its actions at the same time; lasts as long as the longest.
	public class CCSpawn : CCIntervalAction
	{
		/// <summary>
		/// There is no reverse() here, so reversing a spawn throws NotSupportedException, unlike
		/// cocos2d, which reverses each of its actions.
		/// </summary>
		CCFiniteTimeAction[] actions_;

		// actions(a, b, null), actions(a, new object[] { b, null }) and actions(a, b) all give a, b
		public static CCSpawn actions(CCFiniteTimeAction first, params object[] rest)
		{
			return new CCSpawn().initWithActions(ListOf(first, rest));
		}

		public static CCSpawn actionOne(CCFiniteTimeAction one, CCFiniteTimeAction two)
		{
			List<CCFiniteTimeAction> list = new List<CCFiniteTimeAction>();
			list.Add(one);
			list.Add(two);
			return new CCSpawn().initWithActions(list);
		}

		internal CCSpawn initWithActions(List<CCFiniteTimeAction> list)
		{
			actions_ = list.ToArray();
			float longest = 0;
			foreach (CCFiniteTimeAction a in actions_)
				longest = Math.Max(longest, a.duration);
			initWithDuration(longest);
			return this;
		}

		public override object copyWithZone(NSZone zone)
		{
			return new CCSpawn().initWithActions(CopyOf(actions_, zone));
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			foreach (CCFiniteTimeAction a in actions_)
			{
				a.startWithTarget(target);
				if (this.target == null)
					return;
			}
		}

		public override void stop()
		{
			foreach (CCFiniteTimeAction a in actions_)
				a.stop();
			base.stop();
		}

		public override void update(float t)
		{
			float time = t * duration;
			foreach (CCFiniteTimeAction a in actions_)
			{
				if (target == null)
					return;
				float local = a.duration > 0 ? time / a.duration : 1;
				if (local > 1)
					local = 1;
				a.update(local);
			}
		}
	}

	/// <summary>
	/// reverse() throws NotSupportedException in this stub, unlike cocos2d, which returns a delay
	/// of the same duration.
	/// </summary>
	public class CCDelayTime : CCIntervalAction
	{
		public static CCDelayTime actionWithDuration(float d)
		{
			return (CCDelayTime)new CCDelayTime().initWithDuration(d);
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration);
		}
	}

	public class CCMoveTo : CCIntervalAction
	{
		CGPoint end_;
		CGPoint start_;

		public static CCMoveTo actionWithDuration(float d, CGPoint position)
		{
			CCMoveTo a = new CCMoveTo();
			a.initWithDuration(d);
			a.end_ = position;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, end_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			start_ = target.position;
		}

		public override void update(float t)
		{
			target.position = ccpLerp(start_, end_, t);
		}
	}

	/// <summary>
	/// reverse() throws NotSupportedException in this stub, unlike cocos2d, which returns a
	/// CCMoveBy of the same duration by the negated delta.
	/// </summary>
	public class CCMoveBy : CCIntervalAction
	{
		CGPoint delta_;
		CGPoint start_;

		public static CCMoveBy actionWithDuration(float d, CGPoint delta)
		{
			CCMoveBy a = new CCMoveBy();
			a.initWithDuration(d);
			a.delta_ = delta;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, delta_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			start_ = target.position;
		}

		public override void update(float t)
		{
			target.position = ccpAdd(start_, ccpMult(delta_, t));
		}
	}

	public class CCScaleTo : CCIntervalAction
	{
		float endX_, endY_;
		float startX_, startY_;

		public static CCScaleTo actionWithDuration(float d, float scale)
		{
			return actionWithDuration(d, scale, scale);
		}

		public static CCScaleTo actionWithDuration(float d, float sx, float sy)
		{
			CCScaleTo a = new CCScaleTo();
			a.initWithDuration(d);
			a.endX_ = sx;
			a.endY_ = sy;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, endX_, endY_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			startX_ = target.scaleX;
			startY_ = target.scaleY;
		}

		public override void update(float t)
		{
			target.scaleX = startX_ + (endX_ - startX_) * t;
			target.scaleY = startY_ + (endY_ - startY_) * t;
		}
	}

	// Multiplies the node's scale by (sx, sy) over the duration.
	public class CCScaleBy : CCIntervalAction
	{
		float byX_, byY_;
		float startX_, startY_;

		public static CCScaleBy actionWithDuration(float d, float sx, float sy)
		{
			CCScaleBy a = new CCScaleBy();
			a.initWithDuration(d);
			a.byX_ = sx;
			a.byY_ = sy;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, byX_, byY_);
		}

		public override CCFiniteTimeAction reverse()
		{
			return actionWithDuration(duration, 1 / byX_, 1 / byY_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			startX_ = target.scaleX;
			startY_ = target.scaleY;
		}

		public override void update(float t)
		{
			target.scaleX = startX_ + (startX_ * byX_ - startX_) * t;
			target.scaleY = startY_ + (startY_ * byY_ - startY_) * t;
		}
	}

	// Rotates to an angle (degrees) the short way round.
	public class CCRotateTo : CCIntervalAction
	{
		float angle_;
		float start_;
		float diff_;

		public static CCRotateTo actionWithDuration(float d, float angle)
		{
			CCRotateTo a = new CCRotateTo();
			a.initWithDuration(d);
			a.angle_ = angle;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, angle_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			start_ = target.rotation % 360;
			diff_ = (angle_ - start_) % 360;
			if (diff_ > 180)
				diff_ -= 360;
			if (diff_ < -180)
				diff_ += 360;
		}

		public override void update(float t)
		{
			target.rotation = start_ + diff_ * t;
		}
	}

	/// <summary>
	/// reverse() throws NotSupportedException in this stub, unlike cocos2d, which returns a
	/// CCRotateBy of the same duration by the negated angle.
	/// </summary>
	public class CCRotateBy : CCIntervalAction
	{
		float angle_;
		float start_;

		public static CCRotateBy actionWithDuration(float d, float angle)
		{
			CCRotateBy a = new CCRotateBy();
			a.initWithDuration(d);
			a.angle_ = angle;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, angle_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			start_ = target.rotation;
		}

		public override void update(float t)
		{
			target.rotation = start_ + angle_ * t;
		}
	}

	// Opacity 0 -> 255 on a CCRGBAProtocol node.
	public class CCFadeIn : CCIntervalAction
	{
		/// <summary>
		/// reverse() throws NotSupportedException in this stub, unlike cocos2d, where a CCFadeIn
		/// reverses to a CCFadeOut of the same duration.
		/// </summary>
		public static CCFadeIn actionWithDuration(float d)
		{
			return (CCFadeIn)new CCFadeIn().initWithDuration(d);
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration);
		}

		public override void update(float t)
		{
			((CCRGBAProtocol)target).setOpacity(ClampByte(255 * t));
		}
	}

	// Opacity 255 -> 0 on a CCRGBAProtocol node.
	public class CCFadeOut : CCIntervalAction
	{
		/// <summary>
		/// reverse() throws NotSupportedException in this stub, unlike cocos2d, where a CCFadeOut
		/// reverses to a CCFadeIn of the same duration.
		/// </summary>
		public static CCFadeOut actionWithDuration(float d)
		{
			return (CCFadeOut)new CCFadeOut().initWithDuration(d);
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration);
		}

		public override void update(float t)
		{
			((CCRGBAProtocol)target).setOpacity(ClampByte(255 * (1 - t)));
		}
	}

	// Opacity from the node's current value to `opacity`.
	public class CCFadeTo : CCIntervalAction
	{
		byte to_;
		byte from_;

		public static CCFadeTo actionWithDuration(float d, byte opacity)
		{
			CCFadeTo a = new CCFadeTo();
			a.initWithDuration(d);
			a.to_ = opacity;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, to_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			from_ = ((CCRGBAProtocol)target).opacity;
		}

		public override void update(float t)
		{
			((CCRGBAProtocol)target).setOpacity(ClampByte(from_ + (to_ - from_) * t));
		}
	}

	// Colour from the node's current value to (r, g, b).
	public class CCTintTo : CCIntervalAction
	{
		ccColor3B to_;
		ccColor3B from_;

		public static CCTintTo actionWithDuration(float d, byte r, byte g, byte b)
		{
			CCTintTo a = new CCTintTo();
			a.initWithDuration(d);
			a.to_ = new ccColor3B(r, g, b);
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, to_.r, to_.g, to_.b);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			from_ = ((CCRGBAProtocol)target).color;
		}

		public override void update(float t)
		{
			ccColor3B c;
			c.r = ClampByte(from_.r + (to_.r - from_.r) * t);
			c.g = ClampByte(from_.g + (to_.g - from_.g) * t);
			c.b = ClampByte(from_.b + (to_.b - from_.b) * t);
			((CCRGBAProtocol)target).setColor(c);
		}
	}

	// Hides and shows the node `times` times; it ends as visible as it started.
	public class CCBlink : CCIntervalAction
	{
		uint times_;
		bool startVisible_;

		public static CCBlink actionWithDuration(float d, uint times)
		{
			CCBlink a = new CCBlink();
			a.initWithDuration(d);
			a.times_ = times;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, times_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			startVisible_ = target.visible;
		}

		public override void update(float t)
		{
			if (t >= 1 || times_ == 0)
			{
				target.visible = startVisible_;
				return;
			}
			float slice = 1.0f / times_;
			float m = t % slice;
			target.visible = m > slice / 2;
		}
	}

	// Animates a property of the target by key name ("opacity", "scaleX", ...) from `from` to `to`,
	// through its setter method set<Key>(v), its property or its field, as key-value coding does.
	public class CCPropertyAction : CCIntervalAction
	{
		string key_;
		float from_;
		float to_;
		MethodInfo setter_;
		PropertyInfo property_;
		FieldInfo field_;
		Type valueType_;

		public static CCPropertyAction actionWithDuration(float d, string key, float from, float to)
		{
			CCPropertyAction a = new CCPropertyAction();
			a.initWithDuration(d);
			a.key_ = key;
			a.from_ = from;
			a.to_ = to;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, key_, from_, to_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			setter_ = null;
			property_ = null;
			field_ = null;
			string setterName = "set" + char.ToUpperInvariant(key_[0]) + key_.Substring(1);
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
				foreach (MethodInfo m in t.GetMethods(flags))
				{
					if (m.Name == setterName && m.GetParameters().Length == 1 && IsNumber(m.GetParameters()[0].ParameterType))
					{
						setter_ = m;
						valueType_ = m.GetParameters()[0].ParameterType;
						return;
					}
				}
				PropertyInfo p = t.GetProperty(key_, flags);
				if (p != null && p.CanWrite && IsNumber(p.PropertyType))
				{
					property_ = p;
					valueType_ = p.PropertyType;
					return;
				}
				FieldInfo f = t.GetField(key_, flags);
				if (f != null && IsNumber(f.FieldType))
				{
					field_ = f;
					valueType_ = f.FieldType;
					return;
				}
			}
			throw new MissingMemberException(target.GetType().Name, key_);
		}

		static bool IsNumber(Type t)
		{
			return t == typeof(float) || t == typeof(double) || t == typeof(int) || t == typeof(byte);
		}

		public override void update(float t)
		{
			float v = from_ + (to_ - from_) * t;
			object value;
			if (valueType_ == typeof(byte))
				value = ClampByte(v);
			else if (valueType_ == typeof(int))
				value = (int)Math.Round(v);
			else if (valueType_ == typeof(double))
				value = (double)v;
			else
				value = v;
			if (setter_ != null)
				setter_.Invoke(target, new object[] { value });
			else if (property_ != null)
				property_.SetValue(target, value);
			else
				field_.SetValue(target, value);
		}
	}
}
