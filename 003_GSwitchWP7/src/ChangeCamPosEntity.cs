/*
 * Moves the camera horizontally to a level-defined x position over a given duration when the
 * player reaches the entity. It passes the controller a completion selector.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ChangeCamPosEntity : XTriggeredEntity
{
	private float _endPosX;
	private float _duration;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			// The x position is scaled by iPadToLocal into this device's units; for example, 600
			// with a factor of 0.5 becomes 300.
			_endPosX = entity.parameters.objectForKey("xPosition").floatValue() * Manager.sharedManager().configuration.iPadToLocal;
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
		Manager.sharedManager().controller.changeCameraPosTo(_endPosX, _duration, new SEL("changeCameraPosDone"));
	}
}
