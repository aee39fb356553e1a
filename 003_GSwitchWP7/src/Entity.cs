/// <summary>
/// The base class for level entities built from an EntityInfo. factoryAlloc picks the subclass from
/// the info's type string. Each entity keeps its info and a name suffixed with the info's
/// nameSuffix, so suffixed copies of a group can refer to each other by transformed names. The
/// loader is assigned from outside and used for name lookups.
/// </summary>
public class Entity : CCNode
{
  /// <summary>
  /// Level data this entity was built from. screenPosition and namingSuffix read from it.
  /// </summary>
  protected EntityInfo _info;
  LevelLoader _loader;
  string _transformedName;
  
  public LevelLoader loader
  {
    get { return _loader; }
    set { _loader = value; }
  }
  public string namingSuffix { get{ return _info.nameSuffix;} }
  
  /// <summary>
  /// Unknown type strings and the two endless entry/exit point types return null, so callers must
  /// handle a null result.
  /// </summary>
  public static Entity factoryAlloc(EntityInfo entity)
  {
    switch(entity.entityType)
    {
      case "TintPlayerEntity":
        return (TintPlayerEntity)new TintPlayerEntity().initWithEntityInfo(entity);
      case "ChangeSpriteOpacity":
        return (ChangeSpriteOpacity)new ChangeSpriteOpacity().initWithEntityInfo(entity);
      case "MoveSpriteEntity":
        return (MoveSpriteEntity)new MoveSpriteEntity().initWithEntityInfo(entity);
      case "ShipSpawnerEntity":
        return (ShipSpawnerEntity)new ShipSpawnerEntity().initWithEntityInfo(entity);
      case "ParallaxWorldChangeEntity":
        return (ParallaxWorldChangeEntity)new ParallaxWorldChangeEntity().initWithEntityInfo(entity);
      case "CallFuncEntity":
        return (CallFuncEntity)new CallFuncEntity().initWithEntityInfo(entity);
      case "TutorialScreenStartEntity":
        return (TutorialScreenStartEntity)new TutorialScreenStartEntity().initWithEntityInfo(entity);
      case "TutorialScreenEndEntity":
        return (TutorialScreenEndEntity)new TutorialScreenEndEntity().initWithEntityInfo(entity);
      case "CameraShakeEntity":
        return (CameraShakeEntity)new CameraShakeEntity().initWithEntityInfo(entity);
      case "ScreenFlash":
        return (ScreenFlash)new ScreenFlash().initWithEntityInfo(entity);
      case "SoundEntity":
        return (SoundEntity)new SoundEntity().initWithEntityInfo(entity);
      case "ExplosionEntity":
        return (ExplosionEntity)new ExplosionEntity().initWithEntityInfo(entity);
      case "ChangeCamModeEntity":
        return (ChangeCamModeEntity)new ChangeCamModeEntity().initWithEntityInfo(entity);
      case "CamSetupEntity":
        return (CamSetupEntity)new CamSetupEntity().initWithEntityInfo(entity);
      case "ChangeCamSpeedFactorEntity":
        return (ChangeCamSpeedFactorEntity)new ChangeCamSpeedFactorEntity().initWithEntityInfo(entity);
      case "ChangeCamPosEntity":
        return (ChangeCamPosEntity)new ChangeCamPosEntity().initWithEntityInfo(entity);
      case "TintTilemapEntity":
        return (TintTilemapEntity)new TintTilemapEntity().initWithEntityInfo(entity);
      case "PatrolEntity":
        return (PatrolEntity)new PatrolEntity().initWithEntityInfo(entity);
      case "EndlessColliderCleanupEntity":
        return (EndlessColliderCleanupEntity)new EndlessColliderCleanupEntity().initWithEntityInfo(entity);
      case "TrackingAnimationEntity":
        return (TrackingAnimationEntity)new TrackingAnimationEntity().initWithEntityInfo(entity);
      case "AntiPortalStartEntity":
        return (AntiPortalStartEntity)new AntiPortalStartEntity().initWithEntityInfo(entity);
      case "AntiPortalEndEntity":
        return (AntiPortalEndEntity)new AntiPortalEndEntity().initWithEntityInfo(entity);
      case "EndlessSPExitPoint":
        return null;
      case "EndlessSPEntryPoint":
        return null;
      default:
        return null;
    }
  }
  
  
  /// <summary>
  /// For example, "door" with suffix "_2" gives "door_2". A null name gives null, and a null suffix
  /// leaves the name unchanged.
  /// </summary>
  public static string transformEntityName(string name, string suffix)
  {
    if(name == null)
    {
      return null;
    }
    if(suffix == null)
    {
      return name;
    }
    return NSString.stringByAppendingString(name, suffix);
  }
  
  public string name { get { return _transformedName; } }

  public CGPoint screenPosition { get { return _info.screenPosition; } }

  public virtual object initWithEntityInfo(EntityInfo entity)
  {
    if((this.init()) != null)
    {
      // _info must be set first, because transformEntityName reads its suffix through
      // namingSuffix.
      _info = entity;
      _transformedName = this.transformEntityName(entity.name).retain();
    }
    return this;
  }
  
  public void afterAllEntitiesAreCreated()
  {
  }
  
  /// <summary>
  /// The default does nothing and returns false.
  /// </summary>
  public virtual bool step(float dt)
  {
    return false;
  }
  
  public string transformEntityName(string name)
  {
    return Entity.transformEntityName(name, this.namingSuffix);
  }  
  
  public override void dealloc()
  {
    _transformedName.release();
    base.dealloc();
  }
  
  
}
