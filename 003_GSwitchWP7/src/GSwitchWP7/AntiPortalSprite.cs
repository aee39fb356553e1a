/*
 * A sprite that plays a frame animation and adds its own step to each transform update. Each
 * updateTransform refreshes texture coordinates from rect_ when _updateTexCoordinates is set, runs
 * the base transform, marks the sprite dirty and then calls updateForAntiPortal. playAnimation
 * builds an Animation from a definition and shows its current frame. tick advances that animation
 * and sets the displayed frame whenever its index differs from the stored one.
 */
namespace GSwitchWP7
{
	public partial class AntiPortalSprite : CCSprite
	{
		#region iPadFields
		private bool					_updateTexCoordinates;
		private Animation						_animation;
		private int								_currentFrameIndex;
		#endregion
		#region iPadVirtualOverloads
		public override object init()
		{
			if (base.init() != null)
			{
				_updateTexCoordinates = false;
				
				_animation = null;
				_currentFrameIndex = -1;
			}
			
			return this;
		}
		
		public override void updateTransform()
		{
			if (!(ObjectRTTID.isKindOfClass(this, typeof(AntiPortalSprite))))
			{
				base.updateTransform();
				return;
			}

			if (_updateTexCoordinates)
			{
				base.updateTextureCoords(rect_);
				_updateTexCoordinates = false;
			}

			base.updateTransform();
			dirty_ = true;
			
			updateForAntiPortal();
		}
		
		public void playAnimation(AnimationDefinition animation)
		{
			_animation = (Animation)new Animation().initWithDefinition(animation);
			_currentFrameIndex = _animation.currentFrameIndex;
			this.setDisplayFrame(_animation.getCurrentFrame());
		}
		
		/// <summary>
		/// playAnimation must run before this, because init leaves _animation null.
		/// </summary>
		public void tick(float dt)
		{
			_animation.tick(dt);
			if (_currentFrameIndex != _animation.currentFrameIndex)
			{
				this.setDisplayFrame(_animation.getCurrentFrame());
			}
		}
		
		public override void dealloc()
		{
			_animation.release();
			base.dealloc();
		}
		#endregion
	}//class
}
