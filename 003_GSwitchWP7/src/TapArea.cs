#if GSWITCHWP7
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
#endif

public class SimpleTapArea : CCSpriteBatchNode
{
	public static SimpleTapArea simpleTapAreaWithRect(CGRect rect, bool toLeft, bool toTop, bool down, ccColor3B color)
	{
		return ((SimpleTapArea)new SimpleTapArea().initWithRect(rect, toLeft, toTop, down, color)).autorelease();
	}

	public static SimpleTapArea simpleTapAreaWithRect(CGRect rect, bool toLeft, bool toTop, bool down, ccColor3B color, bool fitToScreen)
	{
		return ((SimpleTapArea)new SimpleTapArea().initWithRect(rect, toLeft, toTop, down, color, fitToScreen)).autorelease();
	}
	
	public virtual object initWithRect(CGRect rect, bool toLeft, bool toTop, bool down, ccColor3B color, bool fitToScreen)
	{
		string path = Manager.sharedManager().bundle.pathForResource("MPTutorial-1.2", "png");
		if(base.initWithFile(path, 3) != null)
		{
			CGSize size = CCDirector.sharedDirector().winSize();
			size.width /= 2;
			size.height /= 2;

			position = NSObject.ccpFromSize(size);

			CGRect adjustedRect = rect;
			adjustedRect.origin = NSObject.ccpSub(adjustedRect.origin, position);

			CCSpriteFrame frame = null;

			byte alpha = 220;

			string cornerAreaName = fitToScreen ? "corner_area4.png" : "corner_area1.png";

			{
				if (fitToScreen)
				{
					frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("corner_area4.png");
					CCSprite corner = CCSprite.spriteWithBatchNode(this, frame.rect);
					addChild(corner);
					corner.anchorPoint = new CGPoint(1.0F, 1.0F);
					corner.color = color;
					corner.flipY = true;
					corner.flipX = true;
					corner.scaleX = adjustedRect.size.width / corner.contentSize.width;
					corner.position = new CGPoint(size.width, size.height);
					corner.opacity = alpha;
				}
				else
				{
					frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(cornerAreaName);
					CCSprite corner = CCSprite.spriteWithBatchNode(this, frame.rect);
					corner.setDisplayFrame(frame);
					addChild(corner);
					corner.anchorPoint = new CGPoint(1.0F, 1.0F);
					corner.color = color;
					corner.flipY = true;
					corner.scaleX = adjustedRect.size.width / corner.contentSize.width;
					corner.position = new CGPoint(0, size.height);
					corner.opacity = alpha;
				}

			}
			
			float topHeight = ((CCNode)children.lastObject()).contentSize.height;
			{
				if (down)
				{
					CCSprite corner = null;
					if (fitToScreen)
					{
						frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("corner_area4.png");
						corner = CCSprite.spriteWithBatchNode(this, frame.rect);
						addChild(corner);
						corner.anchorPoint = new CGPoint(1.0F, 0.0F);
						corner.color = color;
						corner.flipX = true;
						corner.scaleX = adjustedRect.size.width / ((CCNode)children.lastObject()).contentSize.width;
						corner.position = new CGPoint(size.width, -size.height);
						corner.opacity = alpha;
						topHeight += ((CCNode)children.lastObject()).contentSize.height;
					}
					else
					{
						frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(cornerAreaName);
						corner = CCSprite.spriteWithBatchNode(this, frame.rect);
						corner.setDisplayFrame(frame);
						addChild(corner);
						corner.anchorPoint = new CGPoint(1.0F, 0.0F);
						corner.color = color;
						corner.scaleX = adjustedRect.size.width / ((CCNode)children.lastObject()).contentSize.width;
						corner.position = new CGPoint(0, -size.height);
						topHeight += ((CCNode)children.lastObject()).contentSize.height;
						corner.opacity = alpha;
					}
				}
				else
				{
					frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("corner_area3.png");
					CCSprite corner = CCSprite.spriteWithBatchNode(this, frame.rect);
					corner.setDisplayFrame(frame);
					addChild(corner);
					corner.anchorPoint = CGPoint.Zero;
					corner.color = color;
					corner.flipY = true;
					corner.position = new CGPoint(-size.width, 0);
					topHeight += ((CCNode)children.lastObject()).contentSize.height;
					corner.opacity = alpha;
				}
			}
			
			{
				if (fitToScreen)
				{
					frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("corner_area2.png");
					CCSprite corner = CCSprite.spriteWithBatchNode(this, frame.rect);
					addChild(corner);
					corner.anchorPoint = new CGPoint(0.0F, 1.0F);
					corner.color = color;
					corner.flipX = true;
					corner.scaleY = (adjustedRect.size.height - topHeight) / ((CCNode)children.lastObject()).contentSize.height;
					corner.position = new CGPoint(size.width - ((CCNode)children.lastObject()).contentSize.width, size.height - ((CCNode)children[0]).contentSize.height);
					corner.opacity = alpha;
				}
				frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("corner_area2.png");
				CCSprite corner2 = CCSprite.spriteWithBatchNode(this, frame.rect);
				corner2.setDisplayFrame(frame);
				addChild(corner2);
				corner2.anchorPoint = new CGPoint(0.0F, 1.0F);
				corner2.color = color;
				corner2.scaleY = (adjustedRect.size.height - topHeight) / ((CCNode)children.lastObject()).contentSize.height;
				corner2.position = new CGPoint(-size.width, size.height - ((CCNode)children[0]).contentSize.height);
				corner2.opacity = alpha;
			}
			
			float xx = toLeft ? 1.0F : -1.0F;
			float yy = toTop ? 1.0F : -1.0F;
			
			scaleX = xx * 1.1F;
			scaleY = yy * 1.1F;
			runAction(CCSpawn.actions(
				CCPropertyAction.actionWithDuration(0.3F, "scaleX", scaleX, xx), 
				CCPropertyAction.actionWithDuration(0.3F, "scaleY", scaleY, yy)
				));
		}
		
		return this;
	}

	public virtual object initWithRect(CGRect rect, bool toLeft, bool toTop, bool down, ccColor3B color)
	{
		return initWithRect(rect, toLeft, toTop, down, color, false);
	}
}

public class TapArea : CCNode
{
	const float HOLE_SPACE = 25;
	const int FULLSCREEN_AREA = -1;

	Animation _tapAnimation;
	CCSprite _fingerAnimation;

	FramedSprite _frame;
	CCSprite _textSprite;
	CCLabel _textLabel;

	CGRect _rect;

	Wait _wait;

	public virtual object initForPlayer(Players playerId, CGRect rect,  int area)
	{
		if(base.init() != null)
		{		
			_rect = rect;
			
			_frame = FramedSpriteCache.framedSpriteWithName("FramedSpriteMPTapAreaDesc");
			addChild(_frame, 19);
			_frame.anchorPoint = new CGPoint(0.5F, 0.5F);
			
			CGSize size = rect.size;
			size.width -= 2 * HOLE_SPACE * Manager.sharedManager().configuration.iPadToLocal;
			_frame.requestSize(size, kFramedSpriteRoundPreference.kFramedSpriteRoundDownward);
			_frame.color = Utils.playerIdToColor(playerId);
			_frame.opacity = 255 * 3 / 5;
			
			if (area != FULLSCREEN_AREA)
				_frame.position = new CGPoint((area < 2 ? -1.0F : 1.0F) * HOLE_SPACE * Manager.sharedManager().configuration.iPadToLocal, 0.0F);

			position = rect.origin;
			
			_textSprite = CCSprite.spriteWithSpriteFrameName(NSString.stringWithFormat(
				"taparea_%@.png", Utils.playerIdToString(playerId)));
			_textSprite.anchorPoint = new CGPoint(0.5F, 1.0F);

			_frame.addChild(_textSprite);
		
			AnimationDefinition animDefinition = Manager.sharedManager().getAnimationDefinitionWithName("fingerTap");
			_tapAnimation = (Animation)new Animation().initWithDefinition(animDefinition);
			_fingerAnimation = CCSprite.spriteWithSpriteFrame(_tapAnimation.getCurrentFrame());
			_fingerAnimation.anchorPoint = new CGPoint(0.7F, 0.2F);

			_frame.addChild(_fingerAnimation);
		
			switch(area)
			{
			case 0:
				_fingerAnimation.flipX = true;
				_fingerAnimation.flipY = true;
				break;
			case 1:
				_fingerAnimation.flipX = true;
				_fingerAnimation.flipY = false;
				_tapAnimation.anchorPoint = _textSprite.anchorPoint;
				_textSprite.anchorPoint = new CGPoint(0.5F, 0.0F);
				break;
			case 2:
				_fingerAnimation.flipX = false;
				_fingerAnimation.flipY = true;
				break;
			case 3:
				_fingerAnimation.flipX = false;
				_fingerAnimation.flipY = false;
				_tapAnimation.anchorPoint = _textSprite.anchorPoint;
				_textSprite.anchorPoint = new CGPoint(0.5F, 0.0F);
				break;
			}
		
			if (!_fingerAnimation.flipX)
			{
				if (!_fingerAnimation.flipY)
				{
					_fingerAnimation.anchorPoint = new CGPoint(1.0F - _fingerAnimation.anchorPoint.x, 1.0F - _fingerAnimation.anchorPoint.y);
				}
				else
				{
					_fingerAnimation.anchorPoint = new CGPoint(1.0F - _fingerAnimation.anchorPoint.x, _fingerAnimation.anchorPoint.y);
				}
			}
			else
			{
				if(! _fingerAnimation.flipY)
				{
					_fingerAnimation.anchorPoint = new CGPoint(_fingerAnimation.anchorPoint.x, 1.0F - _fingerAnimation.anchorPoint.y);
				}
			}
			
			schedule(new SEL("tick"));
		}
		
		return this;
	}

	public override void dealloc()
	{
		_tapAnimation.release();
		base.dealloc();
	}

	public void tick(float dt)
	{
		_tapAnimation.tick(dt);
		_fingerAnimation.setDisplayFrame(_tapAnimation.getCurrentFrame());
	}

	public void waitForRemotePlayerTap()
	{
		float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;

		_textLabel = CCLabel.labelWithString("WAITING FOR OTHER PLAYER TO TAP", new CGSize(1024 * iPadToLocal, 44 * iPadToLocal), 
		                                     kCCTextAlignmentCenter, "defaultFont", 30 * iPadToLocal);
		_textLabel.anchorPoint = new CGPoint(0.5F, 0.5F);
		_textLabel.color = new ccColor3B(255, 255, 255);
		_textLabel.position = new CGPoint(0 * iPadToLocal, 145 * iPadToLocal);
		addChild(_textLabel, 199);

		_wait = Wait.node();
		_wait.position = new CGPoint(0 * iPadToLocal, -50 * iPadToLocal);
		_wait.setScaleFactor(0.75F);
		addChild(_wait, 199);
	}

	public void fadeOutTapHereAndFingerAnimation()
	{
		_fingerAnimation.runAction(CCFadeTo.actionWithDuration(0.3F, 0));
		_textSprite.runAction(CCFadeTo.actionWithDuration(0.3F, 0));

		if(Manager.sharedManager().isOnlineMultiplayer)
		{
			_textSprite.runAction(CCSequence.actionOne(CCDelayTime.actionWithDuration(0.3F), CCCallFunc.actionWithTarget(this, new SEL("waitForRemotePlayerTap"))));
		}
	}

	public SimpleTapArea transitionToSimpleArea(bool spanDown, bool fitToScreen)
	{
		float fadeOutSimpleSpriteDuration = 0.3F;

		runAction(CCSequence.actions(CCDelayTime.actionWithDuration(fadeOutSimpleSpriteDuration), 
		                             CCCallFunc.actionWithTarget(this, new SEL("fadeOutComplete"))));
		
		_frame.runAction(CCFadeTo.actionWithDuration(0.3F, 0));

		fadeOutTapHereAndFingerAnimation();

		if(Manager.sharedManager().isOnlineMultiplayer)
		{
			_textLabel.runAction(CCFadeTo.actionWithDuration(0.3F, 0));
			_wait.runAction(CCFadeTo.actionWithDuration(0.3F, 0));	

		}
		
		return SimpleTapArea.simpleTapAreaWithRect(_rect, 
		                                           _fingerAnimation.flipX, 
		                                           _fingerAnimation.flipY, 
		                                           spanDown, 
		                                           _frame.color, 
		                                           fitToScreen);
	}

	public SimpleTapArea transitionToSimpleArea(bool spanDown)
	{
		return transitionToSimpleArea(spanDown, false);
	}

	public void fadeOutComplete()
	{
		unschedule(new SEL("tick"));
		parent.removeChild(this, true);
	}
}
