/*
 * An instant action that swaps a sprite's displayed frame the moment it starts. It retains the
 * frame for its whole life and releases it in dealloc.
 */
using cocos2d;


	public class CCSetFrame : CCInstantAction
	{
		private CCSpriteFrame frame;
		
		public static object actionWithSpriteFrame(CCSpriteFrame frame_)
		{
			return ((CCSetFrame)new CCSetFrame().initWithSpriteFrame(frame_)).autorelease();
		}
		
		public virtual object initWithSpriteFrame(CCSpriteFrame frame_)
		{
			if (base.init() != null) {
				this.frame = frame_;
				this.frame.retain();
			}
			return this;
		}
		
		public override void startWithTarget(CCNode target_)
		{
			base.startWithTarget(target_);
			((CCSprite)target_).setDisplayFrame(this.frame);
		}
		
		public override void dealloc()
		{
			this.frame.release();
			this.frame = null;
			base.dealloc();
		}
	}
