/*
 * Pursuit control point that stores a starting gravity and, when its action runs, asks the
 * PursuitGuy to invert. It draws nothing, which hides the base class's red point marker.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
	public class GravityChangeCP : PursuitControlPoint
	{
		#region Properties

		public Gravity startGravity
		{
			get
			{
				return _startGravity;
			}
		}
		#endregion

		#region Fields

		Gravity _startGravity;

		#endregion			

		#region Constructors

		/// <summary>
		/// Stores the gravity only when base initialization succeeds, and returns this either way.
		/// </summary>
		public virtual object initWithPosition(CGPoint position, Gravity startGravity)
		{
			if (base.initPursuitCPWithPosition(position) != null)
			{
				this._startGravity = startGravity;
			}

			return this;
		}

		public override void draw()
		{
			return;
		}

		#endregion			

		#region Methods

		public override void doCPAction(PursuitGuy pg)
		{
			pg.requestInvert();
		}

		#endregion
	}
}
