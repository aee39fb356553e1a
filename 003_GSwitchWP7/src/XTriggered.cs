// Something XTriggerSystem fires when the player or the camera's right edge passes its x.

public interface XTriggered
{
	/// <summary>
	/// The x compared with the player or the camera's right edge, per getTriggerType.
	/// </summary>
	float getX();
	XTriggerType getTriggerType();
	void trigger();
}
