/// <summary>
/// An entity that fires when an x threshold is reached. It supplies its own screen x as the trigger
/// point and reports the camera-right trigger type by default. trigger must be overridden, since
/// the base version asserts.
/// </summary>
public class XTriggeredEntity : Entity, XTriggered
{
  protected const XTriggerType kPlayerTrigger = XTriggerType.kPlayerTrigger;
  protected const XTriggerType kCameraRightTrigger = XTriggerType.kCameraRightTrigger;

  public virtual float getX()
  {
    return _info.screenPosition.x;    
  }

  /// <summary>
  /// Always camera-right here. readXTriggerType is not consulted.
  /// </summary>
  public virtual XTriggerType getTriggerType()
  {
    return XTriggerType.kCameraRightTrigger;
  }
  
  /// <summary>
  /// Reaching this means a subclass did not override trigger.
  /// </summary>
  public virtual void trigger()
  {
    NSObject.NSAssert(false, "Calling trigger on entity that should not have been created");
  }
  
  /* This method parses the common XTriggeredEntity parameters.
   */
  public XTriggerType readXTriggerType(NSDictionary parameters)
  {
    // A false "isCameraRightTrigger" flag selects the player trigger.
    bool isCameraRightTrigger = parameters.objectForKey("isCameraRightTrigger").boolValue();

    if ( !isCameraRightTrigger )
    {
      return XTriggerType.kPlayerTrigger;
    }
    else
    {
      return XTriggerType.kCameraRightTrigger;
    }
  }

}
