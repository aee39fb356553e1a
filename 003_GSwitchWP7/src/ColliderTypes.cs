// Block types and adjustment flags used by Collider.

public enum CollisionType
{
	kNormalBlock = 0,
	kTriggerBlock
}

// Values of the "type" key in a level's collisionInfo; any other value is a plain solid block.
public enum EObjectType
{
	kObjectInvalid = -1,
	kObjectCheckpointMarker = 1,
	kObjectCheckpointTrigger = 2,
	kObjectAccelerator = 3
}

/// <summary>
/// Each value is a separate bit, so adjustment directions combine with |. For example, 1 | 4 allows
/// horizontal and upward adjustment.
/// </summary>
[System.Flags]
public enum AdjustmentRestrictions
{
	kAllowHorizontalAdjustment = 1,
	kAllowVerticalDownwardAdjustment = 2,
	kAllowVerticalUpwardAdjustment = 4
}
