/*
 * Stores a parallax name from the parameters, and when triggered asks the controller to change to
 * that parallax. The trigger type comes from XTriggeredEntity because it is not overridden here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ParallaxWorldChangeEntity : XTriggeredEntity
{
	private string _parallaxName;
	public string parallaxName
	{
		get {return _parallaxName;}
	}
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_parallaxName = (string)entity.parameters.objectForKey("parallaxName");
		}
		return this;
	}
	
	public override void trigger()
	{
		Manager.sharedManager().controller.changeToParallax(_parallaxName);
	}
}
