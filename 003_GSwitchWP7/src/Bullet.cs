/// <summary>
/// A node that moves straight right at a constant speed scaled to the device, carrying a single
/// bullet sprite. hit and hitScreen only raise the didHit flag, and position reports x shifted by
/// half the sprite width.
/// </summary>
public class Bullet : CCNode
{
  /// <summary>
  /// The speed is recomputed from the configuration on every read.
  /// </summary>
  static float BULLET_SPEED { get { return 1276.6f * Manager.sharedManager().configuration.iPadToLocal; } }

  bool _didHit;
  public bool didHit { get { return _didHit; } }

  CCSprite _sprite;

  public virtual object initWithPos(CGPoint pos)
  {
    if((this.init()) != null)
    {
      this.setPosition(pos);
      
      string fileName = Manager.sharedManager().bundle.pathForResource("bullet", "png");
      _sprite = (CCSprite)new CCSprite().initWithFile(fileName);
      this.addChild(_sprite);

      _didHit = false;
    }
    return this;
  }
  
  public void tick(float dt)
  {
    // Only x changes. The bullet travels right by speed times the frame time.
    CGPoint newPos = new CGPoint(this.position_.x + BULLET_SPEED * dt, this.position_.y);
    this.setPosition(newPos);
  }
  
  public void hit()
  {
    _didHit = true;
  }
  
  /// <summary>
  /// Has the same effect as hit. Both only set the flag.
  /// </summary>
  public void hitScreen()
  {
    _didHit = true;
  }
  
  /// <summary>
  /// Adds half the sprite's width to x and leaves y unchanged.
  /// </summary>
  public CGPoint position { get { return new CGPoint(this.position_.x + _sprite.contentSize.width * 0.5f, this.position_.y); } }
  
}
