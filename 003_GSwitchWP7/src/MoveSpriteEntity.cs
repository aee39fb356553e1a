/*
 * Sends a named sprite across the screen when triggered. At load it reads a base name, a duration,
 * a start height, a layer and a direction, and appends Back or Front so the controller lookup
 * finds that layer's sprite. trigger shows the sprite, places it just off one edge and moves it
 * past the other edge over the duration. For ship sprites, a matching _flash sprite moves and
 * blinks alongside. When a move ends, callback hides the main sprite, and ShipSpawnerEntity builds
 * on this class through _duration and _triggerType.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class MoveSpriteEntity : XTriggeredEntity
{
	/// <summary>
	/// Blink count spread over the whole duration; for example, 400 blinks over 4 s is 100 per
	/// second.
	/// </summary>
	private const int NUMBER_BLINKS = 400;
	
	private string _spriteName;
	protected float _duration;
	private float _startY;
	private bool _isBehindTilemap;
	private bool _startsRight;
	
	protected XTriggerType _triggerType;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			_spriteName = (string)entity.parameters.objectForKey("spriteName");
			_duration = entity.parameters.objectForKey("duration").floatValue();
			// The height is scaled into local units, while the x start is derived from the screen
			// width at trigger time.
			_startY = entity.parameters.objectForKey("height").floatValue();
			_startY *= Manager.sharedManager().configuration.iPadToLocal;
			
			_isBehindTilemap = entity.parameters.objectForKey("behindTileMap").boolValue();
			_startsRight = entity.parameters.objectForKey("startRight").boolValue();
			
			string postFix = _isBehindTilemap ? "Back" : "Front";
			
			// The name is retained here and released in dealloc. For example, ship with
			// behindTileMap false becomes shipFront.
			_spriteName = _spriteName.stringByAppendingString(postFix).retain();
			_triggerType = readXTriggerType(entity.parameters);
		}
		return this;
	}
			
	public override void dealloc()
	{
		_spriteName.release();
		base.dealloc();
	}
	
	public override XTriggerType getTriggerType()
	{
		return _triggerType;
	}
	
	public override void trigger()
	{
		Controller controller = Manager.sharedManager().controller;

		CCSprite sprite = controller.getSpriteByName(_spriteName);
		CCSprite spriteFlash = null;
		if (sprite != null && Manager.sharedManager().controller.tileMapTinted)
		{
			ccColor4B desiredTintColor = Manager.sharedManager().controller.desiredTintColor;
			sprite.color = new ccColor3B(desiredTintColor.r, desiredTintColor.g, desiredTintColor.b);
		}
		// Only shipFront and shipBack look up a flash companion, named for example
		// shipFront_flash.
		if (_spriteName.isEqualToString("shipFront") || _spriteName.isEqualToString("shipBack"))
		{
			spriteFlash = controller.getSpriteByName(_spriteName.stringByAppendingString("_flash"));
		}
		
		// Without the main sprite nothing moves, even if a flash sprite was found.
		if (sprite == null)
		{
			return;
		}
		sprite.visible = true;
		
		CGSize winSize = CCDirector.sharedDirector().winSize();
		CGPoint endPos;
		CGPoint startPos;
		// Starting right, the sprite begins half its width past the right edge and travels left by
		// one screen plus its width. For example, with a screen 800 wide and a sprite 100 wide, it
		// goes from x 850 to x -50.
		if (_startsRight)
		{
			sprite.flipX = false; //flip to not flipped
			startPos = new CGPoint(winSize.width + sprite.contentSize.width * 0.5f, _startY);
			endPos = startPos;
			endPos.x -= winSize.width;
			endPos.x -= sprite.contentSize.width;
		}
		else
		{
			sprite.flipX = true;
			// Starting left mirrors this, with the sprite flipped: with the same sizes it goes
			// from x -50 to x 850.
			startPos = new CGPoint(-sprite.contentSize.width * 0.5f, _startY);
			endPos = startPos;
			endPos.x += winSize.width + sprite.contentSize.width;
		}
		if (spriteFlash != null)
		{
			spriteFlash.flipX = sprite.flipX;
			spriteFlash.setPosition(startPos);
			// With a flash sprite the shared end point changes, and the main sprite also moves to
			// that end point. Right-starting subtracts the flash width again, so a 100-wide flash
			// gives an end of -150. Left-starting sets the end to screen width plus flash width,
			// which gives 900.
			if (_startsRight)
			{
				endPos.x -= spriteFlash.contentSize.width;
			}
			else
			{
				endPos.x = winSize.width + spriteFlash.contentSize.width;
			}
			CCFiniteTimeAction movAction = CCMoveTo.actionWithDuration(_duration, endPos);
			CCFiniteTimeAction flashAction = CCBlink.actionWithDuration(_duration, NUMBER_BLINKS);
			
			// The move and the blink run together, and callback runs once both finish.
			CCFiniteTimeAction actionWithCallback = CCSpawn.actionOne(movAction, flashAction);
			CCFiniteTimeAction callback = CCCallFuncN.actionWithTarget(this, new SEL("callback"));
			
			CCAction spawn = CCSequence.actions(actionWithCallback, callback, null);
			
			
			spriteFlash.runAction(spawn);
		}
		
		sprite.setPosition(startPos);
		
		
		CCFiniteTimeAction mainAction = CCMoveTo.actionWithDuration(_duration, endPos);
		CCFiniteTimeAction mainCallback = CCCallFuncN.actionWithTarget(this, new SEL("callback"));
		
		CCFiniteTimeAction actionWithCallback2 = mainAction;
		CCAction mainActionWithCallback = CCSequence.actions(actionWithCallback2, mainCallback, null);
		
		sprite.runAction(mainActionWithCallback);
	}
	
	/// <summary>
	/// The node argument is ignored and the main sprite is found by name, so the flash sequence's
	/// callback also hides the main sprite.
	/// </summary>
	public virtual void callback(CCNode node)
	{
		CCSprite sprite = Manager.sharedManager().controller.getSpriteByName(_spriteName);
		sprite.visible = false;
	}
	
	
}
