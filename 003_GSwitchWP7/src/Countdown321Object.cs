/// <summary>
/// Plays a 3-2-1-GO countdown at the half-window point, calls back a target, and removes itself.
/// initWithTarget starts the countdown sound and creates four hidden child sprites at scale 2.
/// Sprite i waits 0.5·i seconds and becomes visible, then fades in over 0.15 s and out over 0.35 s
/// while shrinking to zero over 0.5 s, then hides, so GO appears at 1.5 s. In parallel the node
/// itself waits 1.75 s and performs the target's selector with no argument. It then waits 0.5 s and
/// removes itself from its parent with cleanup, so it needs a parent before that 2.25 s mark.
/// </summary>
public class Countdown321Object : CCNode 
{
	private CCSprite [] _sprites = new CCSprite[4];
	
	private object _target;
	private SEL _selector;
	
	public string getSpriteName (int index)
	{
		
		#region region_5
						if (index == 0)  {
							return "countdown_3.png";
						} else if (index == 1)  {
							return "countdown_2.png";
						} else if (index == 2)  {
							return "countdown_1.png";
						} else if (index == 3)  {
							return "countdown_GO.png";
						}
						return null;
		#endregion
	}
	
	public CCSprite createSprite (int index)
	{
		var screenSize = CCDirector.sharedDirector ().winSize ();
		screenSize.width *= 0.5f;
		screenSize.height *= 0.5f;
		var frame = Utils.getSpriteFrame (this.getSpriteName (index));
		var sprite = CCSprite.spriteWithSpriteFrame (frame);
		sprite.anchorPoint = new CGPoint (0.5f, 0.5f);
		sprite.position = NSObject.ccpFromSize (screenSize);
		base.addChild (sprite);
		sprite.scale = 2f;
		sprite.visible = false;
		var delay = CCDelayTime.actionWithDuration ((0.5f * index));
		var show = CCCallFuncN.actionWithTarget (this, new SEL ("showCallback"));
		var hide = CCCallFuncN.actionWithTarget (this, new SEL ("hideCallback"));
		var scale = CCScaleTo.actionWithDuration (0.5f, 0f);
		var fadeIn = CCFadeIn.actionWithDuration (0.15f);
		var fadeOut = CCFadeOut.actionWithDuration (0.35f);
		var sequence = CCSequence.actions (fadeIn, fadeOut, null);
		var spawn = CCSpawn.actionOne (scale, sequence);
		sprite.runAction (CCSequence.actions (delay, show, spawn, hide, null));
		return sprite;
	}
	
	public static Countdown321Object countdownWithTarget (object target, SEL selector)
	{
		return (Countdown321Object)new Countdown321Object ().initWithTarget (target, selector).autorelease ();
	}
	
	public virtual object initWithTarget (object target, SEL selector)
	{
		
		#region region_1
						if (base.init () != null) {
							_target = target;
							_selector = selector;
							SoundManager.sharedManager ().playSound ("gs_countdown.mp3", false);
							this.createSprite (0);
							this.createSprite (1);
							this.createSprite (2);
							this.createSprite (3);
							var rhythmDelay = CCDelayTime.actionWithDuration (1.75f);
							var finishDelay = CCDelayTime.actionWithDuration (0.5f);
							base.runAction (CCSequence.actions (rhythmDelay, CCCallFunc.actionWithTarget (this, new SEL ("callCallback")), finishDelay, CCCallFunc.actionWithTarget (this, new SEL ("finished"))));
						}
						return this;
		#endregion
	}
	
	public void showCallback (CCNode node)
	{
		node.visible = true;
	}
	
	public void hideCallback (CCNode node)
	{
		node.visible = false;
	}
	
	public void callCallback ()
	{
		_target.performSelector (_selector);
	}
	
	public void finished ()
	{
		base.parent.removeChild (this, true);
	}
}
