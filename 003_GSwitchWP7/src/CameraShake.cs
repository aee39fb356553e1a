/*
 * Loads a shake duration, an intensity and a trigger type from the entity parameters. On trigger
 * it asks the controller to shake the camera with those values at game-shake priority.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class CameraShakeEntity : XTriggeredEntity
{
	private float _duration;
	private float _intensity;
	private bool _isCameraRightTrigger;
	
	private XTriggerType _triggerType;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_duration = entity.parameters.objectForKey("duration").floatValue();
			_intensity = entity.parameters.objectForKey("intensity").floatValue();
			_isCameraRightTrigger = entity.parameters.objectForKey("isCameraRightTrigger").boolValue();
			// The trigger type comes from the parameters through the base reader, so the level
			// data decides what fires the shake.
			_triggerType = readXTriggerType(entity.parameters);
		}
		return this;
	}
	
	public override XTriggerType getTriggerType()
	{
		return _triggerType;
	}
	
	public override void trigger()
	{
		Manager.sharedManager().controller.shakeWithIntensity(_intensity, _duration, ShakePriority.kGameShake);
	}
}
