/*
 * Shows one tutorial step as a scene: a framed panel sits at the step's y position, and the
 * localized text and an animated sprite are added as children of the frame so they are placed
 * relative to it. initWithTutorialInfo builds all three pieces fully transparent in the fading-in
 * state. The scheduled tick advances the animation and ramps the opacity of all three together.
 * hideScreen starts the reverse ramp, and when it reaches zero the controller is told with this
 * screen's tutId.
 */
using System;

public class TutorialScreen : CCScene
{
	private const int FRAMED_SPRITE_TAG = 3;

	#region Properties

	private String _tutId;
	public String tutId
	{
		get
		{
			return _tutId;
		}
	}

	#endregion

	private static ccColor3B TUTORIAL_TEXT_COLOR
	{
		get
		{
			return new ccColor3B(0, 0, 0);
		}
	}

	/// <summary>
	/// Adds the framed sprite under FRAMED_SPRITE_TAG, anchored at its top centre. Only pos.y is
	/// used, and x is always half the window width, taken after truncating the width to an int, so
	/// a width of 321.7 gives 160.5. It returns the size requestSize reports for the
	/// closest-rounding preference.
	/// </summary>
	public CGSize createFrame(CGPoint pos, CGSize size)
	{
		CGSize s = CCDirector.sharedDirector().winSize();
		CGPoint p = new CGPoint((int)s.width * 0.5f, (int)pos.y);
		
		FramedSprite fs = null;
		fs = FramedSpriteCache.framedSpriteWithName("FramedSpriteButton2Desc");
		// Set up frame
		addChild(fs, 0, FRAMED_SPRITE_TAG);
		fs.anchorPoint = new CGPoint(0.5f, 1);
		CGSize expectedSize = fs.requestSize(size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
		fs.position = p;
		
		return expectedSize;
	}

	public virtual object initWithTutorialInfo(TutorialInfo info, String tutId)
	{
		if (base.init() != null)
		{
			_tutId = tutId.retain();
			float ADJ = global.IPADTOLOCAL;

			// Frame
			CGSize size = info.size;
			
			createFrame(info.pos, size);
			// The frame is fetched back by tag because createFrame returns only a size, and that
			// returned size is ignored here.
			_frame = (FramedSprite)getChildByTag(FRAMED_SPRITE_TAG);
			
			// Text			
			_labelText = CCLabel.labelWithString(info.text, "defaultFont", 30 * Manager.sharedManager().configuration.iPadToLocal);
			_labelText.anchorPoint = new CGPoint(0.5f, 1);
			// These coordinates are in the frame's local space, since the label is added to the
			// frame just below.
			_labelText.position = new CGPoint(0, -_labelText.contentSize.height / 3);
			_labelText.color = TUTORIAL_TEXT_COLOR;
			
			// We add the label as a child to auto calculate its position relative to frame
			_frame.addChild(_labelText);
			
			// Animation
			AnimationDefinition animDef = Manager.sharedManager().getAnimationDefinitionWithName(info.animInfo.objectForKey("name") as String);
			_anim = new Animation().initWithDefinition(animDef) as Animation;

			
			// Offsets come from animInfo, including any posY that TutorialInfoCache overwrote, and
			// are scaled by ADJ like the rest.
			float posX = ((NSNumber)info.animInfo.objectForKey("posX")).floatValue() * ADJ;
			float posY = ((NSNumber)info.animInfo.objectForKey("posY")).floatValue() * ADJ;
			
			CGPoint animPos = new CGPoint(posX, posY);
			
			// The sprite starts on frame 0, and each tick then swaps in the animation's current
			// frame.
			_sprite = CCSprite.spriteWithSpriteFrame(animDef.getFrame(0));
			_sprite.anchorPoint = new CGPoint(0.5f, 1);
			_sprite.position = animPos;
			
			// Again, we add it as a child to not have to worry about frame position
			_frame.addChild(_sprite);
			
			// Settup initial state
			_faded = true;
			_state = TutorialState.kFadingIn;
			// All three parts start at opacity 0, so the first ticks fade them in together.
			_frame.opacity = 0;
			_sprite.opacity = 0;
			_labelText.opacity = 0;
			_opacityLevel = 0;
			
			schedule(new SEL("tick"));
		}

		return this;
	}
	
	public override void dealloc()
	{
		_tutId.release();
		_anim.release();
		
		base.dealloc();
	}
	
	public void tick(float dt)
	{
		_anim.tick(dt);
		_sprite.setDisplayFrame(_anim.getCurrentFrame());
		
		switch (_state)
		{
		case TutorialState.kFadingIn:
			// The step is 255 per second, so a full fade takes about one second; a dt of 0.016
			// adds about 4.08.
			_opacityLevel += (255 / 1.0f) * dt;
			_frame.opacity = (byte)_opacityLevel;
			_sprite.opacity = (byte)_opacityLevel;
			_labelText.opacity = (byte)_opacityLevel;
			// Clamping to 255 and writing it again makes the final opacity exact before the state
			// moves to kRunning.
			if (_opacityLevel >= 255)
			{
				_opacityLevel = 255;
				_frame.opacity = (byte)_opacityLevel;
				_sprite.opacity = (byte)_opacityLevel;
				_labelText.opacity = (byte)_opacityLevel;
				_state = TutorialState.kRunning;
			}
			break;

		case TutorialState.kFadingOut:
			_opacityLevel -= (255 / 1.0f) * dt;
			_frame.opacity = (byte)_opacityLevel;
			_sprite.opacity = (byte)_opacityLevel;
			_labelText.opacity = (byte)_opacityLevel;
			// Once the level reaches zero it is clamped and reapplied, and the controller is told
			// which tutId finished fading out.
			if (_opacityLevel <= 0)
			{
				_opacityLevel = 0;
				_frame.opacity = (byte)_opacityLevel;
				_sprite.opacity = (byte)_opacityLevel;
				_labelText.opacity = (byte)_opacityLevel;
				Manager.sharedManager().controller.tutorialScreenFadeOutComplete(_tutId);
			}
			break;

		default:
			break;
		}
	}
	
	/// <summary>
	/// The fade-out always starts from full opacity, so a call during the fade-in first jumps to
	/// 255.
	/// </summary>
	public void hideScreen()
	{
		_opacityLevel = 255;
		_state = TutorialState.kFadingOut;
	}
	
	private Animation _anim;
	private CCSprite _sprite;
	private CCLabel _labelText;
	private FramedSprite _frame;
	private bool _faded;
	private TutorialState _state;
	
	private float _opacityLevel;
}
