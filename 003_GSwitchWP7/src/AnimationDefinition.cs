/// <summary>
/// A named frame animation: seconds per frame derived from fps, a loop flag, the frame names, and
/// the sprite frames resolved from the shared sprite-frame cache during init. The dictionary
/// initialiser reads "fps", "frames" and an optional "loop" key, then calls the explicit one.
/// Animation reads this object through its index-based getters.
/// </summary>
public class AnimationDefinition : NSObject
{
  int _numFrames;
  string _name;
  float _spf;
  bool _isLoopable;
  NSArray _frameNames;
  NSArray<CCSpriteFrame> _frames;

  public float spf { get{return _spf;} }
  public int numFrames{ get{return _numFrames;} }
  public bool isLoopable { get { return _isLoopable; } }
  public string name { get { return _name; } }


  public virtual object initWithName(string name, float fps, NSArray frames, bool loop) 
  {
    if((this.init()) != null)
    {
      _name = name.retain();
      // For example, fps 20 gives spf 0.05.
      _spf = (1.0f/fps);
      // The count comes from the names, not from how many frames were resolved.
      _numFrames = frames.count();
      _frameNames = (new NSArray()).initWithArray(frames);

      _isLoopable = loop;
      
      NSMutableArray<CCSpriteFrame> framesTmp = NSMutableArray<CCSpriteFrame>.arrayWithCapacity(_frameNames.count());
      foreach (string frameName in _frameNames)
      {
        CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName);
        // Resolution stops at the first name missing from the cache, so _frames can hold fewer
        // entries than _numFrames.
        if(frame == null)
        {
          break;
        }
        framesTmp.addObject(frame);
      }
      
      _frames = (new NSArray<CCSpriteFrame>()).initWithArray(framesTmp);
      
    }
    return this;
  }
  
  public virtual object initWithName(string name, NSDictionary dictionary) 
  {
    float fps = dictionary.objectForKey("fps").floatValue();
    NSArray frames = (NSArray)dictionary.objectForKey("frames");

    object loopNumber = dictionary.objectForKey("loop");
    // A missing "loop" key means the animation does not loop.
    bool loop = (loopNumber != null) && loopNumber.boolValue();
    return this.initWithName(name, fps, frames, loop);
  }

  public string getFirstFrameName()
  {
    return (string)_frameNames.objectAtIndex(0);
  }

  public CCSpriteFrame getFirstFrame()
  {
    // Returns null when no frame resolved.
    if(_frames.count() > 0)
    {
      return _frames.objectAtIndex(0);
    }
    return null;
  }

  public string getFrameName(int currentFrameNumber) 
  {
    // An index at or past the name count gives null.
    if(currentFrameNumber < _numFrames)
    {
      return (string)_frameNames.objectAtIndex(currentFrameNumber);
    }
    return null;
  }
  
  public CCSpriteFrame getFrame(int currentFrameNumber)
  {
    if(currentFrameNumber < _numFrames)
    {
      return _frames.objectAtIndex(currentFrameNumber);
    }
    return null;
  }

  public override void dealloc() 
  {
    _frameNames.release();
    _frames.release();
    _name.release();
    base.dealloc();
  }
}
