/*
 * Pursuit control point that, when its action runs, calls tintWithDuration on the PursuitGuy with
 * its stored duration and fadeToBlack flag. It draws nothing.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
	public class TintChangeCP : PursuitControlPoint
	{
		#region Properties
		
		public float duration
		{
			get
			{
				return _duration;
			}
		}

		public bool fadeToBlack
		{
			get
			{
				return _fadeToBlack;
			}
		}

		#endregion

		#region Fields
		
		float _duration;
		bool _fadeToBlack;

		#endregion

		#region Constructors

		public virtual object initWithPosition(CGPoint pos, float duration, bool fadeToBlack)
		{
			// Values are stored only when base initialization succeeds; this is returned either
			// way.
			if (base.initPursuitCPWithPosition(pos) != null)
			{
				_duration = duration;
				_fadeToBlack = fadeToBlack;
			}

			return this;
		}
		
		/// <summary>
		/// Replaces the base red marker with no drawing.
		/// </summary>
		public override void draw()
		{
			return;
		}

		#endregion

		#region Methods

		public override void doCPAction(PursuitGuy pg)
		{
			pg.tintWithDuration(_duration, _fadeToBlack);
		}

		#endregion
	}
}
