// Directions used by CoverflowMenu and PatrolGuy.

public enum MovementDirection
{
	/// <summary>
	/// Left is 0, the enum default, so an unassigned MovementDirection reads as left.
	/// </summary>
	kMovementLeft = 0,
	kMovementRight = 1
}
