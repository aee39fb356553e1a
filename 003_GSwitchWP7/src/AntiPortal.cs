/// <summary>
/// A single shared world-x span, from minX to maxX, that can be active or not. While active, tick
/// also keeps the span in screen coordinates by subtracting the game camera's x, and it switches
/// the span off once the camera has moved past maxX. createAntiPortalFrom creates the instance if
/// needed and reactivates it with a new span. The checkpoint calls copy the active flag and span
/// aside and back. shutdown drops the instance.
/// </summary>
public class AntiPortal : NSObject
{
  bool _isActive;
  private static AntiPortal _portal;

  float _minX;
  float _maxX;
  float _screenMinX;
  float _screenMaxX;
  
  bool _checkpointIsActive;
  float _checkpointMinX;
  float _checkpointMaxX;  

  public float minX { get{ return _minX;} }
  public float maxX { get{ return _maxX;} }
  
  public float screenMinX { get{ return _screenMinX;} }
  public float screenMaxX { get{ return _screenMaxX;} }
  
  public override object init()
  {
    if((base.init()) != null)
    {
      _isActive = false;
      // -1 marks that no span has been set yet.
      _minX = -1.0f;
      _maxX = -1.0f;
    }
    return this;
  }
  
  public void setMinX(float minX, float maxX) 
  {
    _isActive = true;
    _minX = minX;
    _maxX = maxX;
    
    // Without a controller the camera counts as being at 0, so the screen values equal the world
    // values.
    float cameraPosX = Manager.sharedManager().controller != null ? Manager.sharedManager().controller.gameCamera.camPosition.x : 0;
    _screenMaxX = _maxX - cameraPosX;
    _screenMinX = _minX - cameraPosX;
  }
  
  public static void createAntiPortalFrom(float minX, float maxX)
  {
    if(_portal == null)
    {
      _portal = (AntiPortal)new AntiPortal().init();
    }
    _portal.setMinX(minX, maxX);
  }
  
  /// <summary>
  /// Returns null both when no portal exists and when the current one is inactive.
  /// </summary>
  public static AntiPortal getActivePortal()
  {
    if(_portal == null || !_portal._isActive)
    {
      return null;
    }
    
    return _portal;
  }
  
  public void tick(float delta)
  {
    if(_isActive)
    {
      float cameraPosX = Manager.sharedManager().controller.gameCamera.camPosition.x;
      _screenMaxX = _maxX - cameraPosX;
      _screenMinX = _minX - cameraPosX;
      
      // Example: a span with maxX 900 switches off once the camera x passes 900.
      if(_maxX < cameraPosX)
      {
        _isActive = false;
      }
    }
  }
  
  public static void storeCheckpointData()
  {
    // The portal is created on demand, so a checkpoint can be stored before any portal was ever
    // activated.
    if(_portal == null)
    {
      _portal = (AntiPortal)new AntiPortal().init();
    }
    
    _portal._checkpointIsActive = _portal._isActive;
    _portal._checkpointMinX = _portal._minX;
    _portal._checkpointMaxX = _portal._maxX;
  }
  
  /// <summary>
  /// Only the world span and the flag come back. The screen values are refreshed on the next tick
  /// while the portal is active.
  /// </summary>
  public static void restartFromCheckpoint()
  {
    if(_portal != null)
    {
      _portal._isActive = _portal._checkpointIsActive;
      _portal._minX = _portal._checkpointMinX;
      _portal._maxX = _portal._checkpointMaxX;  
    }
  }
 
  public static void shutdown()
  {
    _portal.release();
    _portal = null;
  }

}
