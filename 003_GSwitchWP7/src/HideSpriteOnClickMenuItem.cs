/*
 * A menu item that sends its own click and selection callbacks to itself. It shows a sprite only
 * while the item is enabled and not selected. On each click it plays a sound and then calls the
 * stored target and selector.
 */
using cocos2d;

public class HideSpriteOnClickMenuItem : CallbackButtonMenuItem
{
	private CCSprite _sprite;
	private object _myTarget;
	private SEL _mySelector;
	
	public override object initWithTarget (object target, SEL clickSelector)
	{
		if(base.initWithTarget(this, new SEL("buttonClick"), new SEL("buttonSelected"))!= null)
		{
			_myTarget = target;
			_mySelector = clickSelector;
		}
		return this;
	}

	public void setSprite(CCSprite sprite)
	{
		_sprite = sprite;
	}
	
	public void buttonSelected(HideSpriteOnClickMenuItem item)
	{
		_sprite.visible = !item.isSelected && item.isEnabled;
	}
	
	public void buttonClick(HideSpriteOnClickMenuItem item)
	{
		SoundManager.sharedManager().playSound("gs_click.mp3");
		ObjectRTTID.performSelector(_myTarget,_mySelector,this);
		// Visibility is recomputed after the forwarded call, so it reflects whatever selection or
		// enabled state the target left.
		buttonSelected(item);	// order is important
	}
	
	public override void setIsEnabled (bool enabled)
	{
		base.setIsEnabled (enabled);
		buttonSelected(this);
	}
}
