/*
 * A speed-driven trail sprite. Callers report the movement through setPrevPosition or
 * forceOpacityFromSpeed. Those set the sprite's rotation and a target opacity, and each tick eases
 * the actual opacity toward that target. updateSound starts a looping sound once opacity reaches
 * OPACITY_SOUND_THRESHOLD and stops it when opacity drops below.
 */
using cocos2d;

using CocosDenshion;

	public class SonicBoom : CCNode
	{
		#region Members
		private CCSprite _sprite;
		private byte _desiredOpacity;
		private float _desiredOrientation;
		private CGSize _desiredSize;
		private CCAction _pulseAction;
		private CCAction _pulseActionFlying;
		private bool _isPlayingSound = false;
		private SoundSource _soundSrc = null;

		#endregion
		#region Properties
		public bool isPlayingSound
		{
			get
			{
				return this._isPlayingSound;
			}
		}
		#endregion
		#region Methods
		
		public override object init()
		{
			if (base.init() != null) {
				// Starts fully transparent with the pulse running, so it only shows up once tick
				// raises its opacity.
				this._sprite = CCSprite.spriteWithSpriteFrameName("SonicBoom.png");
				this._sprite.setPosition(@global.SB_OFFSET);
				this.addChild(this._sprite);
				CCScaleBy size = CCScaleBy.actionWithDuration(0.2f, 1.0f, 1.1f);
				CCAction reversedSize = size.reverse();
				this._pulseAction = CCRepeatForever.actionWithAction(CCSequence.actions(size, reversedSize, null));
				CCScaleBy sizeFlying = CCScaleBy.actionWithDuration(0.2f, 1.6f, 1.1f);
				CCAction reversedSizeFlying = sizeFlying.reverse();
				this._pulseActionFlying = CCRepeatForever.actionWithAction(CCSequence.actions(sizeFlying, reversedSizeFlying, null));
				this._sprite.runAction(this._pulseAction);
				this._sprite.opacity = 0;
				this._isPlayingSound = false;
			}
			return this;
		}
		
		public void stopEffect()
		{
			if (this._soundSrc != null) {
				this._soundSrc.stop();
			}
		}
		
		public override void dealloc()
		{
			this.stopEffect();
			base.dealloc();
		}
		
		/// <summary>
		/// _isPlayingSound keeps a rising opacity from starting the loop a second time, and a
		/// falling one from stopping it again.
		/// </summary>
		public void updateSound()
		{
			if (this._sprite.opacity >= @global.OPACITY_SOUND_THRESHOLD) {
				if (this._isPlayingSound == false) {
					this._soundSrc = SoundManager.sharedManager().playSound("gs_sonicBoomLoop.mp3");
					this._isPlayingSound = true;
				}
			} else {
				if (this._isPlayingSound) {
					this.stopEffect();
					this._isPlayingSound = false;
				}
			}
		}
		
		/// <summary>
		/// Moves a tenth of the remaining gap per tick, with a minimum step of 1. Current 100 with
		/// target 200 gives 110. Current 195 gives 0.5, which truncates to 0, so the step is 1.
		/// </summary>
		public void tick(float dt)
		{
			LevelState levelState = Manager.sharedManager().controller.levelState;
			if (this._sprite.opacity < this._desiredOpacity) {
				byte diffOpacity = (byte)(0.1f * (this._desiredOpacity - this._sprite.opacity));
				byte tmpOpacity = diffOpacity <= 0 ? (byte)1 : diffOpacity;
				this._sprite.opacity = (byte)(this._sprite.opacity + tmpOpacity);
			} else {
				if (this._sprite.opacity > this._desiredOpacity) {
					byte diffOpacity = (byte)(0.1f * (this._sprite.opacity - this._desiredOpacity));
					byte tmpOpacity = diffOpacity <= 0 ? (byte)1 : diffOpacity;
					// Outside the running level state the opacity drops straight to 0 instead of
					// easing down.
					this._sprite.opacity = (byte)((levelState == LevelState.kLevelStateRunning) ? (this._sprite.opacity - tmpOpacity) : 0);
				}
			}
			this.updateSound();
		}
		
		public void changeOpacityTo(byte opacity)
		{
			this._desiredOpacity = opacity;
		}
		
		public void changeOrientationTo(float orientation)
		{
			this._sprite.rotation = orientation;
		}
		
		public void changeSizeTo(CGSize size)
		{
			this._desiredSize = size;
		}
		
		public void invertSprite()
		{
			this._sprite.flipY = !(this._sprite.flipY);
		}
		
		/// <summary>
		/// Speeds of 800 or less give 0. Speed 2000 gives 2000*255/6000*1.1 = 93.5, truncated to
		/// 93, then 93*1.9 = 176.7, truncated to 176. Speed 3000 reaches the 255 cap after the 1.9
		/// boost.
		/// </summary>
		public void convertSpeedToOpacity(float speed)
		{
			byte opacity = 0;
			if (speed > 800) {
				opacity = (byte)StdC.fminf(255f, speed * 255 / 6000f * 1.1f);
			}
			opacity = (byte)StdC.fminf(255f, opacity * 1.9f);
			this.changeOpacityTo(opacity);
		}
		
		/// <summary>
		/// Sets opacity right away instead of easing, and without the 1.1 and 1.9 boosts: speed
		/// 3000 gives 127. When there is no controller, the state counts as manual, so opacity is
		/// 0.
		/// </summary>
		public void forceOpacityFromSpeed(float speed)
		{
			byte opacity = 0;
			if (speed > 800) {
				opacity = (byte)StdC.fminf(255f, speed * 255 / 6000f);
			}
			LevelState levelState = Manager.sharedManager().controller != null ? Manager.sharedManager().controller.levelState : LevelState.kLevelStateManual;
			this._sprite.opacity = (levelState == LevelState.kLevelStateRunning) ? opacity : (byte)0;
			this.updateSound();
		}
		
		public void resetRotation()
		{
			this._sprite.rotation = 0;
		}
		
		public void setPrevPosition(CGPoint prevPos, CGPoint pos, float speed, float offset)
		{
			CGPoint diff = NSObject.ccpSub(pos, prevPos);
			// ccpAngle gives an unsigned angle against +x. Cocos2d rotates clockwise, so upward
			// movement is negated to point the sprite the right way.
			float angle = NSObject.ccpAngle(new CGPoint(1.0f, 0.0f), diff);
			if (diff.y > 0.0f) {
				angle *= -1.0f;
			}
			// A zero-length step gives a NaN angle. In that case the last rotation is kept.
			if (StdC.isnan(angle) == false) {
				this.changeOrientationTo(@global.CC_RADIANS_TO_DEGREES(angle));
			}
			// Only movement to the right by more than 5 units shows the boom. Any other movement
			// sets the target opacity to 0.
			if (diff.x > 5f) {
				this.convertSpeedToOpacity(speed);
			} else {
				this.convertSpeedToOpacity(0.0f);
			}
			this._sprite.setPosition(NSObject.ccpAdd(@global.SB_OFFSET, new CGPoint(0.0f, offset)));
		}
		
		public void switchAnimation()
		{
		}
		
		#endregion
	}
