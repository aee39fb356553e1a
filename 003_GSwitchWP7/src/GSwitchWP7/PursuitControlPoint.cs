/*
 * Base type for points on a pursuit path, storing a position, a distance to the next point, a
 * direction and a link to the previous point. Subclasses override doCPAction to act on a
 * PursuitGuy and can override draw to replace the red marker.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
	public class PursuitControlPoint : NSObject
	{
		#region Properties

		public CGPoint position
		{
			get
			{
				return _position;
			}
		}

		public float distanceToNext
		{
			get
			{
				return _distanceToNext;
			}
			set 
			{
				_distanceToNext = value;
			}
		}

		public int pursuitDirection
		{
			get
			{
				return _pursuitDirection;
			}
			set
			{
				_pursuitDirection = value;
			}
		}

		public PursuitControlPoint previousNode
		{
			get
			{
				return _previousNode;
			}
			set
			{
				_previousNode = value;
			}
		}

		#endregion
			
		#region Fields
			
		CGPoint _position;
		float _distanceToNext;
		int _pursuitDirection;
		PursuitControlPoint _previousNode;

			#endregion

		#region Constructors

		public virtual object initPursuitCPWithPosition(CGPoint position)
		{
			if (base.init() != null)
			{
				this._position = position;
				// Direction starts at 0; distanceToNext and previousNode are left for the caller
				// to set.
				this._pursuitDirection = 0;
			}

			return this;
		}

		public virtual void draw()
		{
			// Draws in camera space: x is shifted by the game camera's x position, while y is not.
			Utils.drawPointAt(new CGPoint(_position.x - Manager.sharedManager().controller.gameCamera.camPosition.x, _position.y), 10.0f, ccColor3B.ccRED);
		}

		#endregion

		#region Methods

		public virtual void doCPAction(PursuitGuy pg)
		{
		}
		#endregion
	}
}
