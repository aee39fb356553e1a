/// <summary>
/// An Effect whose sprite can be flipped on either axis; setupPos repositions and reflips it, then
/// reattaches it to the batch node for reuse.
/// </summary>
public class PuffEffect : Effect
{
	bool _flipY;
	
	public virtual object initWithAnimationName(string name, EffectTarget target, CGPoint pos, bool flipX, bool flipY, CCSpriteBatchNode node)
	{
		if (base.initWithAnimationName(name, target, pos, node) != null)
		{
			_sprite.flipY = flipY;
			_sprite.flipX = flipX;
			_sprite.setPosition(pos);
		}
		return this;
	}
	public void setupPos(CGPoint pos, bool flipX, bool flipY)
	{
		base.setupPos(pos);
		
		_sprite.flipY = flipY;
		_sprite.flipX = flipX;
		
		addSprite();
	}
}
