// Gravity, player states and collision states used by Player.

public enum Gravity
{
	/// <summary>
	/// PlayerShield compares gravity with 0 directly, so kGravityUp must stay 0.
	/// </summary>
	kGravityUp = 0,
	kGravityDown = 1
}

public enum PlayerState
{
	kStateIdle = 0,
	kStateRunning,
	kStateFalling,
	kStateFlipping,
	kStateLanding,
	kStatePushing,
	kStateDying
}

public enum CollisionState
{
	kNotColliding = 0,
	kColliding = 1
}

public enum CollisionOrientation
{
	kVerticalCollision = 0,
	kHorizontalCollision
}
