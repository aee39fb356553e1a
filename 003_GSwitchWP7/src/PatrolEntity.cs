/*
 * Spawns a patrol guy when the camera-right trigger reaches the entity and removes it once the
 * camera passes the patrol's end. Load sets the start at the entity position and the end a scaled
 * width to the right. trigger creates the guy and registers the entity with the loader's entity
 * steps. step returns false once the camera x is past the end x.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class PatrolEntity : XTriggeredEntity
{
	private const int POPING_X_FIX = 50;
	
	private bool _flipGrav;
	public bool flipGrav {
		get {return _flipGrav;}
	}
	private CGPoint _start;
	public CGPoint start {
		get {return _start;}
	}
	private CGPoint _end;
	public CGPoint end {
		get {return _end;}
	}
	private PatrolGuy _patrol;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_flipGrav = entity.parameters.objectForKey("flipGrav").boolValue();
			CGPoint pos = entity.screenPosition;
			float width = entity.parameters.objectForKey("width").floatValue() * Manager.sharedManager().configuration.iPadToLocal;
			_start = pos;
			// For example, position x 300 with width 200 and iPadToLocal 0.5 gives an end x of 400
			// at the same y.
			_end = new CGPoint(pos.x + width, pos.y);
		}
		return this;
	}
	
	public override XTriggerType getTriggerType()
	{
		return XTriggerType.kCameraRightTrigger;
	}
	
	public override void trigger()
	{
		_patrol = Manager.sharedManager().controller.createPatrolGuyFromEntity(this);
		Manager.sharedManager().controller.loader.addEntityStep(this);
	}
	
	public override float getX()
	{
		// Reports an x 50 units left of the entity's real screen x, so 1000 becomes 950.
		return _info.screenPosition.x - POPING_X_FIX;
	}
	
	public override bool step(float dt)
	{
		bool retVal = true;
		if (Manager.sharedManager().controller.gameCamera.camPosition.x>_end.x)
		{
			// The patrol guy is removed before step returns false.
			Manager.sharedManager().controller.removePatrolGuy(_patrol);
			retVal = false;
		}
		return retVal;
	}
}
