/*
 * An instant action that, when started, puts a saved position, rotation, x/y scale and anchor
 * point onto its target in a single step. The values are copied in at init, and nothing here
 * changes them afterwards.
 */
using cocos2d;


	public class CCSetProps : CCInstantAction
	{
		private CGPoint position;
		private float rotation;
		private float scaleX;
		private float scaleY;
		private CGPoint anchorPoint;
		
		public virtual object initWithPosition(CGPoint position_, float rotation_, float scaleX_, float scaleY_, CGPoint anchorPoint_)
		{
			if (base.init() != null) {
				this.position = position_;
				this.rotation = rotation_;
				this.scaleX = scaleX_;
				this.scaleY = scaleY_;
				this.anchorPoint = anchorPoint_;
			}
			return this;
		}
		
		public static CCSetProps actionWithPosition(CGPoint position_, float rotation_, float scaleX_, float scaleY_, CGPoint anchorPoint_)
		{
			return ((CCSetProps)new CCSetProps().initWithPosition(position_, rotation_, scaleX_, scaleY_, anchorPoint_)).autorelease();
		}
		
		/// <summary>
		/// Every property is written through a cast to CCSprite, so the target has to be a sprite.
		/// </summary>
		public override void startWithTarget(CCNode target_)
		{
			base.startWithTarget(target_);
			((CCSprite)target_).position = this.position;
			((CCSprite)target_).rotation = this.rotation;
			((CCSprite)target_).scaleX = this.scaleX;
			((CCSprite)target_).scaleY = this.scaleY;
			((CCSprite)target_).anchorPoint = this.anchorPoint;
		}

		/// <summary>
		/// Holds only value-type fields, so it has nothing to release.
		/// </summary>
		public override void dealloc()
		{
			base.dealloc();
		}
	}
