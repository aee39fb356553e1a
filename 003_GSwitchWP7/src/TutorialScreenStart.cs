using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Reads a tutorial id and a trigger type from the parameters. When triggered, it asks the
/// controller to show the tutorial screen with that id. The level data picks the trigger type
/// through readXTriggerType.
/// </summary>
public class TutorialScreenStartEntity : XTriggeredEntity
{
	private string _tutorialId;
	private bool _isCameraRightTrigger;
	
	private XTriggerType _triggerType;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_tutorialId = (string)entity.parameters.objectForKey("tutorialId");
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
		Manager.sharedManager().controller.showTutorialScreenWithId(_tutorialId);
	}
}
