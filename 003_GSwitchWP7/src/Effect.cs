/// <summary>
/// Plays a named animation from the manager's playerEffects on a sprite placed in a shared batch
/// node. tick shows the current frame and then advances the animation, only while the sprite is
/// attached. When the animation finishes, the effect reports itself to its target.
/// </summary>
public class Effect : CCNode, AnimationTarget
{
	#region Members
	Animation _anim;
	protected CCSprite _sprite;
	bool _playing;
	EffectTarget _target;
	CCSpriteBatchNode _node;
	#endregion

	#region Public
	public CCSprite sprite
	{
		get { return _sprite; } 
	}
	#endregion

	#region Constructor
	public void addSprite()
	{
		_node.addChild(_sprite);
	}
	public virtual object initWithAnimationName(string name, EffectTarget target, CGPoint pos, CCSpriteBatchNode node)
	{
		if (base.init() != null)
		{
			_target = target;
			var animationDef = (AnimationDefinition)Manager.sharedManager().playerEffects.objectForKey(name);
			_anim = (Animation) new Animation().initWithDefinition(animationDef, this);
			var frame = _anim.getCurrentFrame();
			_sprite = (CCSprite)new CCSprite().initWithBatchNode(node, frame.rect);
			_sprite.texture.setAliasTexParameters();
			_sprite.setPosition(pos);
			_node = node;
			addSprite();
		}
		return this;
	}
	public virtual void setupPos(CGPoint pos)
	{
		_sprite.setPosition(pos);
	}
	/// <summary>
	/// Detaches without cleanup, so addSprite can attach the same sprite again, as
	/// PuffEffect.setupPos does.
	/// </summary>
	public void removeSprite()
	{
		if (_sprite.parent != null)
		{
			_sprite.parent.removeChild(_sprite, false);
		}
	}
	public virtual void tick(float dt)
	{
		if (_sprite.parent != null)
		{
			_sprite.setDisplayFrame(_anim.getCurrentFrame());
			_anim.tick(dt);
		}
	}
	public override void dealloc()
	{
		_sprite.release();
		_anim.release();
		base.dealloc();
	}
	#endregion

	#region AnimationTarget
	public virtual void animationFinished(Animation animation)
	{
		_target.effectFinished(this);
	}
	#endregion
}
