/// <summary>
/// Turns a plist list of entries into named cocos2d action trees. Each entry's "source" sets the
/// starting position, rotation, scale and transformation point at once, with an optional instant
/// fade. Each keyframe then becomes a delay of its duration, spawned together with move, scale,
/// rotate and fade actions for whichever keys are present, optionally eased. The keyframes are
/// sequenced one after another. Positions are scaled by the configuration's iPadToLocal and the
/// caller's scale factors. The finished actions are stored by source name, wrapped in a
/// repeat-forever when flagged, and getAnimationByName fetches them.
/// </summary>
public class Animator : NSObject
{
    
    /// <summary>
    /// Maps a source name to its finished action.
    /// </summary>
    public NSMutableDictionary animations { get; set; }
    
    public override object init()
    {
        if((base.init()) != null)
        {
            animations = new NSMutableDictionary().init();
        }
        return this;
    }
    
    /// <summary>
    /// Uses scale factors of 1.
    /// </summary>
    public static Animator animatorFromFile(string fileName)
    {
        return ((Animator)new Animator().initAnimationsFromFile(fileName)).autorelease<Animator>();
    }
    
    public virtual object initAnimationsFromFile(string fileName, float scaleX, float scaleY)
    {
        // init must run first to create the animations dictionary that the loop below fills.
        this.init();
        
        string path = CCFileUtils.fullPathFromRelativePath(fileName);
        NSArray animationsFile = NSArray.arrayWithContentsOfFile(path);
        
        float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;     
        
        // read all animations from list
        foreach(NSDictionary entry in animationsFile)
        {
            NSDictionary source = (NSDictionary)entry.valueForKey("source");
            
            // For example, x 100 with iPadToLocal 0.5 and scaleX 2 ends up as 100.
            CGPoint sourcePos = new CGPoint(source.valueForKey("x").floatValue(), source.valueForKey("y").floatValue());
            sourcePos.x *= (iPadToLocal * scaleX);
            sourcePos.y *= (iPadToLocal * scaleY);

            // The transformation point is used as read, without any scaling.
            CGPoint sourceTransformationPoint = new CGPoint(source.valueForKey("transformationPointX").floatValue(), source.valueForKey("transformationPointY").floatValue());

            // first call CCSetProps to set its starting properties
            CCSetProps propAction = CCSetProps.actionWithPosition(sourcePos,
                                    source.valueForKey("rotation").floatValue(),
                                    source.valueForKey("scaleX").floatValue(),
                                    source.valueForKey("scaleY").floatValue(),
                                    sourceTransformationPoint);
            
            CCFiniteTimeAction animAction = propAction;
            
            if(source.valueForKey("alpha") != null)
            {
              // Alpha is read as a 0–1 fraction and turned into a byte, so 0.5 becomes 127. The
              // fade has zero duration, so it applies at once after the starting props.
              byte alpha = (byte)(source.valueForKey("alpha").floatValue()*0xFF);
              CCFadeTo fadeTo = CCFadeTo.actionWithDuration(0, alpha);
              animAction = CCSequence.actionOne(animAction, fadeTo);
            }
            
            // These track the last value set, so a keyframe that gives only one axis keeps the
            // other axis where it was.
            float currX = sourcePos.x;
            float currY = sourcePos.y;
            float currScaleX = source.valueForKey("scaleX").floatValue()*scaleX;
            float currScaleY = source.valueForKey("scaleY").floatValue()*scaleY;
            
            // read all keyframes from file
            foreach(NSDictionary keyframe in (NSArray)entry.valueForKey("keyframes"))
            {
                float duration = keyframe.valueForKey("duration").floatValue();
                // The delay fixes the keyframe's length even when the keyframe changes nothing,
                // and every change below is spawned alongside it.
                CCIntervalAction keyFrameAction = CCDelayTime.actionWithDuration(duration);

                if(keyframe.valueForKey("x") != null || keyframe.valueForKey("y") != null)
                {
                    // For example, a keyframe with only y 40, with iPadToLocal 0.5 and scaleY 1,
                    // moves to (currX, 20).
                    float x = (keyframe.valueForKey("x") != null ? keyframe.valueForKey("x").floatValue()*iPadToLocal*scaleX : currX);
                    float y = (keyframe.valueForKey("y") != null ? keyframe.valueForKey("y").floatValue()*iPadToLocal*scaleY : currY);
                    currX = x;
                    currY = y;
                    CCMoveTo moveTo = CCMoveTo.actionWithDuration(duration, new CGPoint(x,y));
                    keyFrameAction = CCSpawn.actionOne(keyFrameAction, moveTo);           
                }

                if(keyframe.valueForKey("scaleX") != null || keyframe.valueForKey("scaleY") != null)
                {
                    float newScaleX = (keyframe.valueForKey("scaleX") != null ? keyframe.valueForKey("scaleX").floatValue()*scaleX : currScaleX);
                    float newScaleY = (keyframe.valueForKey("scaleY") != null ? keyframe.valueForKey("scaleY").floatValue()*scaleY : currScaleY);
                    currScaleX = newScaleX;
                    currScaleY = newScaleY;
                    CCScaleTo scaleTo = CCScaleTo.actionWithDuration(duration, newScaleX, newScaleY);
                    keyFrameAction = CCSpawn.actionOne(keyFrameAction, scaleTo);
                }

                if(keyframe.valueForKey("rotation") != null)
                {
                    // The rotation is an absolute target angle and is not scaled.
                    float rotation = keyframe.valueForKey("rotation").floatValue();
                    CCRotateTo rotateTo = CCRotateTo.actionWithDuration(duration, rotation);
                    keyFrameAction = CCSpawn.actionOne(keyFrameAction, rotateTo);
                }
                
                if(keyframe.valueForKey("alpha") != null)
                {
                    byte alpha = (byte)(keyframe.valueForKey("alpha").floatValue()*0xFF);
                    CCFadeTo fadeTo = CCFadeTo.actionWithDuration(duration, alpha);
                    keyFrameAction = CCSpawn.actionOne(keyFrameAction, fadeTo);
                }
                
                // The sign of easing picks ease-in (negative) or ease-out (positive), and the rate
                // is twice its magnitude. For example, -0.5 gives ease-in with rate 1. Zero gives
                // no easing.
                float easing = keyframe.valueForKey("easing").floatValue();
                
                if(easing != 0)
                {
                    CCFiniteTimeAction easedAction;
                    if(easing < 0)
                    {
                      easedAction = CCEaseIn.actionWithAction(keyFrameAction, StdC.fabsf(easing) * 2);
                    }
                    else if(easing > 0)
                    {
                      easedAction = CCEaseOut.actionWithAction(keyFrameAction, StdC.fabsf(easing) * 2);                   
                    }
                    else
                    {
                      easedAction = keyFrameAction;
                    }
                    animAction = CCSequence.actionOne(animAction, easedAction);
                }
                else
                {
                    animAction = CCSequence.actionOne(animAction, keyFrameAction);
                }
                
            }
            

            // repeatForever is optional. When it is true, the wrapped action is stored and
            // continue skips the plain store below.
            if(entry.valueForKey("repeatForever") != null)
            {
                bool repeat = entry.valueForKey("repeatForever").boolValue();
                if(repeat)
                {
                    CCRepeatForever repeatForever = CCRepeatForever.actionWithAction((CCIntervalAction)(object)animAction);
                    animations.setValue(repeatForever, (string)source.valueForKey("name")); 
                    continue;
                }
            }

            animations.setValue(animAction, (string)source.valueForKey("name")); 
            
        }
        
        return this;
          
    }

    /// <summary>
    /// Uses scale factors of 1.
    /// </summary>
    public virtual object initAnimationsFromFile(string fileName)
    {
      return initAnimationsFromFile(fileName, 1.0f, 1.0f);
    }
  
    public CCIntervalAction getAnimationByName(string name)
    {
      return (CCIntervalAction)animations.valueForKey(name);
    }
    
    public override void dealloc()
    {
        animations.release();
        base.dealloc();
    }
      
}
