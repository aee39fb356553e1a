// Shake priorities used by Shaker (also the index into Controller's shakers).

public enum ShakePriority
{
	/// <summary>
	/// Keep these values contiguous from zero, since each one is used as an array index.
	/// </summary>
	kLandShake = 0,
	kGameShake = 1
}
