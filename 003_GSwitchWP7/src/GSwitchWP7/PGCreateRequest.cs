/*
 * Read-only request that captures, at creation, a position, the given player's gravity and base
 * speed, and an invert flag.
 */
namespace GSwitchWP7
{
	public class PGCreateRequest : NSObject
	{
		#region Fields

		CGPoint _position;
		bool _shouldInvert;
		Gravity _gravity;
		CGPoint _speed;

		#endregion

		#region Properties

		#endregion

		public CGPoint position { get { return _position; } }
		public Gravity gravity { get { return _gravity; } }
		public bool shouldInvert { get { return _shouldInvert; } }
		public CGPoint speed { get { return _speed; } }

		/// <summary>
		/// The two-argument form passes false for shouldInvert.
		/// </summary>
		public virtual object initWithPos(CGPoint pos, Player p)
		{
			return initWithPos(pos, p, false);
		}

		public virtual object initWithPos(CGPoint pos, Player p, bool shouldInvert)
		{
			if (base.init() != null)
			{
				this._position = pos;
				this._gravity = p.gravity;
				this._speed = p.speed.baseSpeed;
				this._shouldInvert = shouldInvert;
			}
			return this;
		}
	}
}
