/// <summary>
/// A sprite that carries the animation name AnimationCache pools it under.
/// </summary>
public class AnimatedSprite : CCSprite 
{
  public string name{ get; set; }
}
