/*
 * A MoveSpriteEntity that also plays the ship sound and shakes the camera while the sprite moves.
 * The shake lasts the same duration as the move and uses an intensity parameter read after the
 * base class reads everything else.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ShipSpawnerEntity : MoveSpriteEntity
{
	private float _intensity;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_intensity = entity.parameters.objectForKey("intensity").floatValue();
		}
		return this;
	}
	
	public override XTriggerType getTriggerType()
	{
		return _triggerType;
	}
	
	public override void trigger()
	{
		// The base move starts first, then the sound and the shake begin in the same frame.
		base.trigger();
		SoundManager.sharedManager().playSound("gs_ship.mp3");
		Manager.sharedManager().controller.shakeWithIntensity(_intensity, _duration, ShakePriority.kGameShake);
	}
	
	public override void callback (CCNode node)
	{
		base.callback(node);
	}
}
