using System.Collections.Generic;

/// <summary>
/// A single shared pool of endlessly looping AnimatedSprites, built from the definitions in
/// animations.plist. getAnimation takes a free sprite of the requested name from the pool, or
/// builds a new one, and records it under an integer owner key. releaseAnimationsForObject later
/// moves every sprite recorded for that owner back into the per-name pools. Callers are expected to
/// pass the same owner key to both methods.
/// </summary>
public class AnimationCache : NSObject
{
    /// <summary>
    /// Maps an animation name to an array of free sprites ready for reuse.
    /// </summary>
    NSMutableDictionary _animationCache;
    /// <summary>
    /// Maps an owner key to the sprites currently handed out to that owner.
    /// </summary>
    Dictionary<int, NSMutableArray> _allocations;
    /// <summary>
    /// Definitions read from the plist. Each one is a dictionary holding a "frames" name list and
    /// an "fps" value.
    /// </summary>
    NSDictionary _animations;

    static AnimationCache _global;

    public static AnimationCache sharedAnimationCache()
    {
        if (_global == null)
        {
            _global = (AnimationCache)(new AnimationCache()).init();
        }
        return _global;
    }

    /// <summary>
    /// sharedAnimationCache builds its instance with new, not this alloc, so the assert fires only
    /// for explicit alloc calls after the singleton exists.
    /// </summary>
    public new static object alloc()
    {
        NSObject.NSAssert(_global == null, "Attempted to allocate a second instance of a singleton.");
        return new AnimationCache();
    }

    public override object init()
    {
        if((base.init()) != null)
        {
          _animationCache = NSMutableDictionary.dictionaryWithCapacity(20);
          _allocations = new Dictionary<int, NSMutableArray>(20);
          _animations = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("animations.plist")).retain();
        }
        return this;
    }

    public override void dealloc()
    {
        _animationCache.release();
        _allocations.release();
        _animations.release();
        base.dealloc();
    }
    
    /// <summary>
    /// Returns null when the name is unknown or has no frames. Otherwise the sprite starts on its
    /// first frame and is tagged with the name so it can be pooled later.
    /// </summary>
    public AnimatedSprite loadAnimatedSprite(string animationName)
    {
        NSDictionary animationDef = (NSDictionary)_animations.objectForKey(animationName);

        if(animationDef == null)
        {
          return null;
        }

        NSArray frames = (NSArray)animationDef.objectForKey("frames");

        if(frames == null || frames.count() == 0)
        {
          return null;
        }

        AnimatedSprite sprite = ((AnimatedSprite)new AnimatedSprite().initWithSpriteFrameName((string)frames.objectAtIndex(0)));
        sprite.name = animationName;

        NSMutableArray spriteFrames = NSMutableArray.arrayWithCapacity(frames.count());
        
        foreach (string frameName in frames)
        {
            spriteFrames.addObject(CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName));
        }
        
        CCAnimation animation = CCAnimation.animationWithName("animationName", spriteFrames);
        
        // Because of operator precedence this is (1/fps)*count, the duration of one full cycle.
        // For example, fps 10 with 5 frames gives 0.5 seconds.
        float spf = 1.0f/ animationDef.objectForKey("fps").floatValue() * frames.count();
        
        
        sprite.runAction(CCRepeatForever.actionWithAction(CCAnimate.actionWithDuration(spf, animation, false)));
        
        return sprite;
    }

    /// <summary>
    /// A pooled sprite is taken from the end of its name's array. Either way the sprite is appended
    /// to the owner's allocation list, which is created on first use.
    /// </summary>
    public CCSprite getAnimation(string animationName, int o) 
    {
        NSMutableArray animation = (NSMutableArray)_animationCache.objectForKey(animationName);
        int @object = o;

        if(animation != null && animation.count() != 0)
        {
            AnimatedSprite sprite = (AnimatedSprite)animation.lastObject();
            NSMutableArray oldAllocations;
            _allocations.TryGetValue(@object, out oldAllocations);
            if (oldAllocations == null)
            {
                oldAllocations = NSMutableArray.arrayWithCapacity(10);
                _allocations[@object] = oldAllocations;
            }
            oldAllocations.addObject(sprite);
            animation.removeLastObject();
            return sprite;
        }
        
        AnimatedSprite newSprite = loadAnimatedSprite(animationName);
        NSMutableArray newAllocations;
        _allocations.TryGetValue(@object, out newAllocations);
        if (newAllocations == null)
        {
            newAllocations = NSMutableArray.arrayWithCapacity(10);
            _allocations[@object] = newAllocations;
        }
        newAllocations.addObject(newSprite);
        return newSprite;
    }

    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException for an owner that never called
    /// getAnimation.
    /// </summary>
    public void releaseAnimationsForObject(int @object)
    {
      NSMutableArray animation = _allocations[@object];
      
      foreach (AnimatedSprite sprite in animation)
      {
          // Sprites go back into the pool keyed by the name loadAnimatedSprite gave them.
          NSMutableArray releaseCache = (NSMutableArray)_animationCache.objectForKey(sprite.name);
          if (releaseCache == null)
          {
              releaseCache = NSMutableArray.arrayWithCapacity(10);
              _animationCache.setObject(releaseCache, sprite.name);
          }
          releaseCache.addObject(sprite);
      }
      // Giving the owner a fresh empty list keeps a second release from pooling the same sprites
      // twice.
      _allocations[@object] = NSMutableArray.arrayWithCapacity(10);
    }   
}
