// Bike movement stages used by Act1Ending.

public enum BikeMovement
{
	/// <summary>
	/// Values start at 0 and each stage is one higher. kMoveEnded is last.
	/// </summary>
	kMoveBikeStartEngine = 0,
	kMoveBikeRightFall,
	kMoveBikeRightBurst,
	kMoveBikeWait,
	kMoveBikeLeft,
	kMoveEnded
}
