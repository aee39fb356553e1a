/*
 * Stores a sound name from the parameters, and when the player reaches the entity it asks the
 * controller to create an explosion with that sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ExplosionEntity : XTriggeredEntity
{
	private string _soundName;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_soundName = (string)entity.parameters.objectForKey("sound");
		}
		return this;
	}
	
	public override XTriggerType getTriggerType()
	{
		return XTriggerType.kPlayerTrigger;
	}
	
	public override void trigger()
	{
		Manager.sharedManager().controller.createExplosionWithSoundName(_soundName);
	}
}
