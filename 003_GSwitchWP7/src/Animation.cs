/// <summary>
/// Tracks playback of an AnimationDefinition frame by frame. tick adds elapsed time, finds the
/// position inside one loop, maps it to a frame index, and caches that frame and its name for the
/// getters. The initialisers build on each other: the one-argument form resets every field to its
/// default. Each richer form calls a simpler one and then sets the target, end callback, speed or
/// speed-responsiveness. A non-loopable definition jumps to its last frame once a whole loop has
/// elapsed and reports this to the target through animationFinished.
/// </summary>
public class Animation : CCNode
{
  AnimationDefinition _definition;  
  int _currentFrameNumber;
  string _currentFrameName;
  CCSpriteFrame _currentFrame;
  float _elapsedTime;
  float _spf;
  float _loopTime;
  AnimationTarget _animationTarget;
  float _speed;
  bool _respondToSpeedChanges;
  SEL _endCallback;

  public float spf { get{return _spf;} }
  public float fps { get{return 1.0f / _spf;} }
  public AnimationDefinition definition { get{return _definition; } }
  public float elapsedTime { get { return _elapsedTime; } }
  public float loopTime { get { return _loopTime; } }
  public float speed { get { return _speed; } set { setSpeed(value); } }

  /// <summary>
  /// Does nothing unless respondToSpeedChanges is on, which is off by default. Elapsed time is
  /// scaled by new/old spf so the playhead stays on the same frame. For example, with spf 0.1 and
  /// elapsed 0.25 (frame 2), switching to speed 2 gives spf 0.05 and elapsed 0.125, which is still
  /// frame 2.
  /// </summary>
  public void setSpeed(float speed) 
  {
    if (!_respondToSpeedChanges)
    {
      return;
    }
    float old_spf = _spf;
    _speed = speed;    
    _spf = _definition.spf / _speed;
    float new_spf = _spf;
    _elapsedTime *= new_spf/old_spf; 
    // The loop length follows the new spf so that tick keeps mapping time to the same number of
    // frames.
    _loopTime = _definition.numFrames * _spf;
  }
  
  public int currentFrameIndex{ get{return _currentFrameNumber;} }
  public bool respondToSpeedChanges { get { return _respondToSpeedChanges; } set { _respondToSpeedChanges = value; } }
  
  public static Animation animationWithDefinition(AnimationDefinition def, AnimationTarget target) 
  {
    // Each factory runs the matching initialiser and hands back an autoreleased instance.
    Animation animation = ((Animation)new Animation().initWithDefinition(def, target)).autorelease<Animation>();
    return animation;
  }
  
  public static Animation animationWithDefinition(AnimationDefinition def, AnimationTarget target, SEL endCallback) 
  {
    Animation animation = ((Animation)new Animation().initWithDefinition(def, target, endCallback)).autorelease<Animation>();
    return animation;
  }
  
  public static Animation animationWithDefinition(AnimationDefinition def) 
  {
    Animation animation = ((Animation)new Animation().initWithDefinition(def)).autorelease<Animation>();
    return animation;
  }

  /// <summary>
  /// The target starts null and the speed starts at 1, so a bare definition plays at its own rate
  /// and notifies no one.
  /// </summary>
  public virtual object initWithDefinition(AnimationDefinition def) 
  {
    if((this.init()) != null)
    {
      _currentFrameNumber = 0;
      _definition = def;
      _spf = _definition.spf;
      _speed = 1.0f;
      _elapsedTime = 0.0f;
      _currentFrameName = _definition.getFirstFrameName();
      _currentFrame = _definition.getFirstFrame();
      _loopTime = _definition.numFrames * _spf;
      _animationTarget = null;
      _respondToSpeedChanges = false;
    }
    return this;
  }
  
  public virtual object initWithDefinition(AnimationDefinition def, AnimationTarget target) 
  {
    if((this.initWithDefinition(def)) != null)
    {
      _animationTarget = target;
    }
    return this;
  }


  public virtual object initWithDefinition(AnimationDefinition def, AnimationTarget target, SEL endCallback) 
  {
    if((this.initWithDefinition(def)) != null)
    {
      _animationTarget = target;
      _endCallback = endCallback;
    }
    return this;
  }

  /// <summary>
  /// The spf and the loop time are recomputed from the definition's own spf, so the speed scales
  /// the authored rate rather than any earlier speed.
  /// </summary>
  public virtual object initWithDefinition(AnimationDefinition def, AnimationTarget target, float speed) 
  {
    if((this.initWithDefinition(def, target)) != null)
    {
      _speed = speed;
      _spf = _definition.spf / _speed;
      _loopTime = _definition.numFrames * _spf;
    }
    return this;
  }
  
  public virtual object initWithDefinition(AnimationDefinition def, AnimationTarget target, float speed, bool responds) 
  {
    if((this.initWithDefinition(def, target, speed)) != null)
    {
      _respondToSpeedChanges = responds;
    }
    return this;
  }


  /// <summary>
  /// Example: 4 frames at spf 0.1 give loopTime 0.4. If elapsed is 0.3 and dt is 0.15, elapsed
  /// becomes 0.45, loppedTimes is 1, the remainder is 0.05 and the frame is (int)(0.125*4) = 0.
  /// </summary>
  public void tick(float dt) 
  {
    _elapsedTime += dt;
    
    int loppedTimes = (int)(_elapsedTime / _loopTime);
    
    float newLoopTime = StdC.fmodf(_elapsedTime, _loopTime);
        
    int newFrameNumber = (int)((newLoopTime / _loopTime) * _definition.numFrames);

    bool didFinishAnimation = false;
    
    // A non-looping animation that has passed a full loop pins the last frame instead of wrapping,
    // and marks the run as finished.
    if (!_definition.isLoopable && loppedTimes > 0)
    {
      newFrameNumber = _definition.numFrames-1;
      didFinishAnimation = true;    
    }

    // The frame and its name are looked up again only when the index changes.
    if (newFrameNumber != _currentFrameNumber)
    {
      _currentFrameNumber = newFrameNumber;
      _currentFrameName = _definition.getFrameName(_currentFrameNumber); 
      _currentFrame = _definition.getFrame(_currentFrameNumber); 
    }
 
    // Whole loops are removed so elapsed time stays inside one loop. In the example above it drops
    // to 0.05.
    _elapsedTime -= loppedTimes * _loopTime;
    
    // The notice goes out after the final frame is already current, so the target can read it.
    if(didFinishAnimation && _animationTarget != null)
    {
      _animationTarget.animationFinished(this);
    }
  }
  
  public string getCurrentFrameName() 
  {
    return _currentFrameName;
  }

  public CCSpriteFrame getCurrentFrame() 
  {
    return _currentFrame;
  }
  
  /// <summary>
  /// Reads straight from the definition, whatever frame is current.
  /// </summary>
  public CCSpriteFrame getLastFrame()
  {
    return _definition.getFrame(_definition.numFrames-1);
  }

  
  /// <summary>
  /// Reruns the full initialiser chain, which zeroes the frame and the elapsed time but keeps the
  /// target, speed and responsiveness. _endCallback survives because no initialiser on that path
  /// assigns it.
  /// </summary>
  public void reset() 
  {
    this.initWithDefinition(_definition, _animationTarget, _speed, _respondToSpeedChanges);
  }
 
  /// <summary>
  /// tick never calls this. The selector runs only when both a target and a callback were supplied.
  /// </summary>
  public void performEndCallback()
  {
    if(_animationTarget != null)
    {
      if(_endCallback != null)
      {
        ObjectRTTID.performSelector(_animationTarget, _endCallback);
      }
    }
  }

}
