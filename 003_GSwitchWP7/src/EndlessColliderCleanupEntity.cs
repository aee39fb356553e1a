/*
 * When the player reaches it, asks the controller's collider to clear colliders lying before this
 * entity's own screen x.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class EndlessColliderCleanupEntity : XTriggeredEntity
{
	public override XTriggerType getTriggerType()
	{
		return XTriggerType.kPlayerTrigger;
	}
	
	public override void trigger()
	{
		Manager.sharedManager().controller.collider.clearCollidersBeforeScreenX(screenPosition.x);
	}
}
