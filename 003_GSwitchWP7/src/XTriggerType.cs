// Trigger kinds used by XTriggeredEntity and XTriggerSystem.

public enum XTriggerType
{
	/// <summary>
	/// Zero, so the value readXTriggerType gives when the flag is false.
	/// </summary>
	kPlayerTrigger = 0,
	kCameraRightTrigger
}
