/*
 * Switches the game camera's mode when the player reaches the entity. The canKillPlayer flag read
 * at load chooses between the kill-player mode and the don't-kill-player mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ChangeCamModeEntity : XTriggeredEntity
{
	private bool _canKillPlayer;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_canKillPlayer = entity.parameters.objectForKey("canKillPlayer").boolValue();
		}
		return this;
	}
	
	public override XTriggerType getTriggerType()
	{
		return XTriggerType.kPlayerTrigger;
	}
	
	public override void trigger()
	{
		CameraMode mode;
		if (_canKillPlayer)
		{
			mode = CameraMode.kKillPlayerMode;
		}
		else
		{
			mode = CameraMode.kDontKillPlayerMode;
		}
		Manager.sharedManager().controller.gameCamera.setMode(mode);
	}
}
