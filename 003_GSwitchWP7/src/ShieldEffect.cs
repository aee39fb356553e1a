/// <summary>
/// Plays the "shield" animation at a given position. setupPos also adds the sprite after the base
/// class positions it.
/// </summary>
public class ShieldEffect : Effect
{
    public virtual object initWithTarget(EffectTarget target, CGPoint pos,
        CCSpriteBatchNode node)
    {
        string name = "shield";

        if (base.initWithAnimationName(name, target, pos, node) != null)
        {
            this._sprite.setPosition(pos);
        }

        return this;
    }

    public override void setupPos(CGPoint pos)
    {
        base.setupPos(pos);
        this.addSprite();
    }
}
