/*
 * Keeps the entity's screen position as pos, and when the player reaches the entity it tells the
 * shared controller to start camera movement.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class CamSetupEntity : XTriggeredEntity
{
	private CGPoint _pos;
	public CGPoint pos
	{
		get {return _pos;}
	}
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_pos = entity.screenPosition;
			
		}
		return this;
	}
	
	public override XTriggerType getTriggerType()
	{
		return XTriggerType.kPlayerTrigger;
	}
	
	public override void trigger()
	{
		Manager.sharedManager().controller.startCameraMovement();
	}
}
