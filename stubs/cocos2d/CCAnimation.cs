// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCAnimation (named list of sprite frames) and CCAnimate (plays it on a CCSprite)
namespace cocos2d
{
	public class CCAnimation : NSObject
	{
		string name_;
		float delay_;
		NSMutableArray frames_;

		public string name { get { return name_; } }
		// seconds per frame (0: CCAnimate spreads its duration over the frames)
		public float delay { get { return delay_; } }
		// CCSpriteFrame objects
		public NSMutableArray frames { get { return frames_; } }

		public static CCAnimation animationWithName(string name, NSMutableArray frames)
		{
			CCAnimation a = new CCAnimation();
			a.name_ = name;
			a.delay_ = 0;
			a.frames_ = frames;
			return a;
		}
	}

	// Shows the animation's frames one after the other on a CCSprite, each for duration / frame count.
	public class CCAnimate : CCIntervalAction
	{
		CCAnimation animation_;
		bool restoreOriginalFrame_;
		CCSpriteFrame originalFrame_;
		int shown_ = -1;

		public static CCAnimate actionWithDuration(float d, CCAnimation animation, bool restoreOriginalFrame)
		{
			CCAnimate a = new CCAnimate();
			a.initWithDuration(d);
			a.animation_ = animation;
			a.restoreOriginalFrame_ = restoreOriginalFrame;
			return a;
		}

		public override object copyWithZone(NSZone zone)
		{
			return actionWithDuration(duration, animation_, restoreOriginalFrame_);
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			shown_ = -1;
			if (restoreOriginalFrame_)
			{
				// the frame the sprite shows now
				CCSprite sprite = (CCSprite)target;
				originalFrame_ = new CCSpriteFrame().initWithTexture(sprite.texture_, sprite.rect_, sprite.unflippedOffsetPositionFromCenter_, sprite.contentSize, sprite.rectRotated_);
			}
		}

		public override void stop()
		{
			if (restoreOriginalFrame_ && target != null && originalFrame_ != null)
				((CCSprite)target).setDisplayFrame(originalFrame_);
			base.stop();
		}

		public override void update(float t)
		{
			int count = animation_.frames.count();
			if (count == 0)
				return;
			int index = (int)(t * count);
			if (index >= count)
				index = count - 1;
			if (index < 0)
				index = 0;
			if (index != shown_)
			{
				shown_ = index;
				((CCSprite)target).setDisplayFrame((CCSpriteFrame)animation_.frames.objectAtIndex(index));
			}
		}
	}
}
