/*
 * On a player trigger, asks the controller to change the camera speed factor to a level-set value
 * over a level-set duration, with changeCameraSpeedDone as the completion selector.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ChangeCamSpeedFactorEntity : XTriggeredEntity
{
	private float _speedFactor;
	private float _duration;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_speedFactor = entity.parameters.objectForKey("speedFactor").floatValue();
			_duration = entity.parameters.objectForKey("duration").floatValue();
		}
		return this;
		
	}
	
	public override XTriggerType getTriggerType()
	{
		return XTriggerType.kPlayerTrigger;
	}
	
	public override void trigger()
	{
		Manager.sharedManager().controller.changeCameraSpeedFactorTo(_speedFactor, _duration, new SEL("changeCameraSpeedDone"));
	}
}
