/*
 * Shakes the game world vertically for a set time. The owner calls tick every frame, and each call
 * moves the world to the camera's y plus a random offset with a random sign. tick returns false
 * once the time has run out, and end puts the world back at y = 0.
 */
using cocos2d;

using CocosDenshion;

	public class Shaker : NSObject
	{
		#region Members
		float _duration;
		float _intensity;
		float _time;
		ShakePriority _priority;
		#endregion
		#region Properties
		public float duration
		{
			get
			{
				return this._duration;
			}
			set
			{
				this.setDuration(value);
			}
		}
		
		public float intensity
		{
			get
			{
				return this._intensity;
			}
			set
			{
				this._intensity = value;
			}
		}
		
		public ShakePriority priority
		{
			get
			{
				return this._priority;
			}
			set
			{
				this._priority = value;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Setting the duration also resets the remaining time, which restarts the shake.
		/// </summary>
		public void setDuration(float duration)
		{
			this._duration = duration;
			this._time = duration;
		}
		
		public virtual object initWithIntensity(float intensity, float duration, ShakePriority priority)
		{
			if (base.init() != null) {
				// The intensity given at init is scaled by iPadToLocal, while the intensity setter
				// stores its value unscaled.
				this._intensity = intensity * Manager.sharedManager().configuration.iPadToLocal;
				this._duration = duration;
				this._priority = priority;
				this._time = this._duration;
			}
			return this;
		}
		
		public bool tick(float dt)
		{
			if (this._time > 0) {
				this._time -= dt;
				float yPos = Manager.sharedManager().controller.gameCamera.camPosition.y;
				// Gives an offset in [0, intensity). With intensity 4 and a random value of 10,
				// the result is 2.
				float yOffset = StdC.fmodf(StdC.arc4random(), this._intensity);
				if ((StdC.arc4random() % 2) != 0) {
					yOffset = -yOffset;
				}
				yPos += yOffset;
				Manager.sharedManager().controller.setWorldYPosition(yPos);
				return true;
			} else {
				return false;
			}
		}
		
		public void end()
		{
			Manager.sharedManager().controller.setWorldYPosition(0.0f);
		}
		#endregion
	}
