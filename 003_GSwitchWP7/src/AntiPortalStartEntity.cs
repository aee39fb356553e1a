/// <summary>
/// An entity triggered by x position that starts an anti-portal. When triggered, it finds its named
/// end entity and activates the shared AntiPortal from its own position to the end's position, but
/// only if the span is wider than the window.
/// </summary>
public class AntiPortalStartEntity : XTriggeredEntity
{
  string _endEntityName;
  AntiPortalEndEntity _endEntity;

  /// <summary>
  /// Resolved through the loader on first read. While the lookup finds nothing, it is tried again
  /// on each access.
  /// </summary>
  public AntiPortalEndEntity endEntity 
  {
    get {
      if(_endEntity == null)
      {
        _endEntity = (AntiPortalEndEntity)loader.getEntityByName(_endEntityName);
      }
      return _endEntity;
    }
  }

  public override object initWithEntityInfo(EntityInfo entity)
  {
    if(base.initWithEntityInfo(entity) != null)
    {
        string endEntityName = (string)entity.parameters.objectForKey("end");
        // The "end" name gets this entity's naming suffix, so it matches the end entity's
        // transformed name in the same suffixed group.
        _endEntityName = this.transformEntityName(endEntityName).retain();
    }
    return this;
  }
  
  
  public override void trigger()
  {
      // Reading the property performs the lazy lookup that fills _endEntity, which the check below
      // uses.
      AntiPortalEndEntity end = this.endEntity;

      CGSize winSize = CCDirector.sharedDirector().winSize();
      
      // check relative sizes, if endentity is far right than trigger size the antiportal should be activated
      if(_endEntity != null && _endEntity.screenPosition.x - this.screenPosition.x > winSize.width)
      {
        // For example, a window 480 wide, a start at x 100 and an end at x 700 give 600 > 480, so
        // the span 100–700 is activated.
        AntiPortal.createAntiPortalFrom(this.screenPosition.x, _endEntity.screenPosition.x);
      }
  }
  
  public override void dealloc()
  {
    _endEntityName.release();
    base.dealloc();
  }
}
