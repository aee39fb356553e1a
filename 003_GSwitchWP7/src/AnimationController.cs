/*
 * Wraps one CCSprite and a table of named Animations for a game object such as PatrolGuy. Each
 * createAnimation call looks up a definition under the name plus animationSuffix, stores the
 * Animation under the bare name, and creates the sprite from the first successful definition.
 * playAnimation switches the current animation, and tick advances it and copies its frame onto the
 * sprite. The sprite, the current animation and the flip state are shared, so create, then play,
 * must run before tick, setSpeed, invertSprite or setPosition.
 */
using cocos2d;

public class AnimationController : CCNode
{
    // Variables
    private NSMutableDictionary<Animation> _animations;

    private CCSprite _sprite;
    private bool _playing;
    /// <summary>
    /// Kept apart from the sprite because tick rewrites sprite.flipY from this value on every
    /// frame.
    /// </summary>
    private bool _flipY;
    private Animation _currentAnimation;
    private AnimationTarget _target;
    /// <summary>
    /// Appended to each requested name before lookup; with suffix "C", createAnimation("run") reads
    /// definition "runC" but stores it under "run".
    /// </summary>
    private string _animationSuffix;
    private bool _isAntiAliased;

    public Animation currentAnimation
    {
        get { return _currentAnimation; }
    }

    public CCSprite sprite
    {
        get { return _sprite; }
    }

    public bool flipY
    {
        get { return _flipY; }
    }

    public string animationSuffix
    {
        get { return _animationSuffix;  }
        set { _animationSuffix = value; }
    }

    public bool isAntiAliased
    {
        get { return _isAntiAliased; }
        set { _isAntiAliased = value; }
    }

    public AnimationTarget target
    {
        get { return _target;  }
        set { _target = value; }
    }

    public virtual object initWithAnimationTarget(AnimationTarget target)
    {
        object ret = this;
        if (init() != null)
        {
            _animations = new NSMutableDictionary<Animation>().init();
            _playing = false;
            _flipY = false; 

            _currentAnimation = null;
            _target = target;

            animationSuffix = "";
            _isAntiAliased = false;
        }

        return ret;
    }

    public override void dealloc()
    {
        _animations.release();
        animationSuffix = null;

        base.dealloc();
    }

    public void createAnimation(string name, bool changeSpeed, SEL endCallback)
    {
        // A name with no definition returns without adding anything, so a later playAnimation of
        // that name finds no entry.
        string suffixName = NSString.stringByAppendingString(name, _animationSuffix);
        AnimationDefinition def = (AnimationDefinition)Manager.sharedManager().playerAnimations.objectForKey(suffixName);
        if(def is null)
        {
            return;
        }
        Animation anim = Animation.animationWithDefinition(def, _target, endCallback);
        anim.respondToSpeedChanges = changeSpeed;
        _animations.setObject(anim, name);

        // Only the first definition that is found sets the sprite's starting frame; the sprite is
        // added as this node's child once, with alias (nearest) texture filtering.
        if(_sprite is null)
        {
            
            _sprite = CCSprite.spriteWithSpriteFrame(def.getFrame(0));
            _sprite.texture.setAliasTexParameters();
            base.addChild(_sprite);
        }
    }

    public void createAnimation(string name, SEL endCallback)
    {
        createAnimation(name, false, endCallback);
    }

    public void createAnimation(string name)
    {
        // Resolves to the bool overload below, so the Animation is built with no end callback.
        createAnimation(name, false);
    }

    public void createAnimation(string name, bool changeSpeed)
    {
        string suffixName = NSString.stringByAppendingString(name, _animationSuffix);

        AnimationDefinition def = (AnimationDefinition)Manager.sharedManager().playerAnimations.objectForKey(suffixName);

        if(def is null)
        {
            return;
        }

        Animation anim = Animation.animationWithDefinition(def, _target);
        anim.respondToSpeedChanges = changeSpeed;
        _animations.setObject(anim, name);

        if(_sprite is null)
        {
            _sprite = CCSprite.spriteWithSpriteFrame(def.getFrame(0));
            _sprite.texture.setAliasTexParameters();
            base.addChild(_sprite);
        }
    }

    public Animation playAnimation(string name)
    {
        // Texture filtering follows the animation name: "switch" gets anti-aliased filtering and
        // every other name gets alias filtering, and the flag keeps the texture call from
        // repeating on each play.
        if(!_isAntiAliased)
        {
            if(NSString.isEqualToString(name, "switch"))
            {
                _sprite.texture.setAntiAliasTexParameters();
                _isAntiAliased = true;
            }
        }
        else
        {
            if(!NSString.isEqualToString(name, "switch"))
            {
                _sprite.texture.setAliasTexParameters();
                _isAntiAliased = false;
            }
        }
        if(_currentAnimation != null)
        {
            // Asking again for the animation that is already running returns it as is, without
            // restarting it.
            if(NSString.isEqualToString(name, _currentAnimation.definition.name))
            {
                return _currentAnimation;
            }

            // An animation that is interrupted is reset and its end callback fires before the new
            // one starts.
            _currentAnimation.reset();
            _currentAnimation.performEndCallback();
        }

        Animation anim = _animations.objectForKey(name);

        _playing = true;
        _currentAnimation = anim;

        return anim;
    }

    public void invertSprite()
    {
        _sprite.flipY = !_sprite.flipY;
        _flipY = _sprite.flipY;
    }

    public ccColor3B color()
    {
        return _sprite.color;
    }

    public void setColor(ccColor3B color)
    {
        _sprite.color = color;
    }

    public void tick(float dt)
    {
        _currentAnimation.tick(dt);
        // The sprite's frame is replaced every tick, so flipY is set again afterwards from the
        // stored value.
        _sprite.setDisplayFrame(_currentAnimation.getCurrentFrame());
        _sprite.flipY = _flipY;
    }

    public void setSpeed(float speed)
    {
        _currentAnimation.speed = speed;
    }

    public override void setPosition(CGPoint pos)
    {
        base.setPosition(pos);
        // Offsets the sprite from the parent's fractional position so the drawn result lands on
        // whole pixels. Example: parent at (10.3, 20.7) gives fractions (0.3, 0.7), so the offset
        // is (-0.3, +0.3), which moves the point to (10, 21).
        CGPoint globalPos = parent_.position;
        CGPoint globalFrac = new CGPoint(globalPos.x - (int)globalPos.x, globalPos.y - (int)globalPos.y);
        globalPos.x = (globalFrac.x > 0.5f ? 1 : 0) - globalFrac.x;
        globalPos.y = (globalFrac.y > 0.5f ? 1 : 0) - globalFrac.y;

        // With an odd width the centred sprite has half-pixel edges, so the offset moves half a
        // unit more. For example, -0.3 becomes 0.2.
        if((int)_sprite.contentSize.width % 2 > 0)
        {
            globalPos.x += globalPos.x > 0.5f ? -0.5f : 0.5f;
        }

        if((int)_sprite.contentSize.height % 2 > 0)
        {
            globalPos.y += globalPos.y > 0.5f ? -0.5f : 0.5f;
        }

        _sprite.setPosition(globalPos);
    }
}
