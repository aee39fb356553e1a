/*
 * Reads a method name and a trigger type from the entity's parameters at load. When triggered, it
 * invokes the controller method with that name through a selector built from the string.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class CallFuncEntity : XTriggeredEntity
{
	private string _funcName;
	public string funcName {
		get {return _funcName;}
	}
	private bool _isCameraRightTrigger;
	
	private XTriggerType _triggerType;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_funcName = (string)entity.parameters.objectForKey("funcName");
			_isCameraRightTrigger = entity.parameters.objectForKey("isCameraRightTrigger").boolValue();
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
		// The selector is built from the stored string on every trigger, so the funcName text in
		// the level data alone decides which controller method runs.
		Manager.sharedManager().controller.performSelector(NSObject.NSSelectorFromString(_funcName));
	}
}
