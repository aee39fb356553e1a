/// <summary>
/// Plays an effect animation that tracks the player, hiding the player while it runs. Each tick
/// copies the player's position plus the animation sprite's offset, and copies its flips and
/// rotation. When the animation ends, the player is shown again.
/// </summary>
public class FollowPlayerEffect : Effect
{
    private Player _player;

    public virtual object initWithAnimationName(string name, Player player,
        EffectTarget target, CCSpriteBatchNode node)
    {
        // Starts at the same point that tick computes, though without the run offset.
        CGPoint position = NSObject.ccpAdd(player.position,
            player.animation.sprite.position);
        if (base.initWithAnimationName(name, target, position, node) != null)
        {
            this._player = player;
            this._sprite.flipX = player.animation.sprite.flipX;
            this._sprite.flipY = player.animation.sprite.flipY;
            this._player.visible = false;
        }

        return this;
    }

    public override void tick(float dt)
    {
        if (this._sprite != null)
        {
            CGPoint offset = CGPoint.Zero;

            // During the "run" animation the effect is pushed 16 local units (scaled by
            // iPadToLocal) along x.
            if (NSString.isEqualToString(this._player.animation.currentAnimation
                .definition.name, "run"))
            {
                offset = new CGPoint(16f * Manager.sharedManager()
                    .configuration.iPadToLocal, 0);
            }

            this._sprite.flipX = this._player.animation.sprite.flipX;
            this._sprite.flipY = this._player.animation.sprite.flipY;
            this._sprite.position = NSObject.ccpAdd(NSObject.ccpAdd(this._player
                .position, this._player.animation.sprite.position), offset);
            this._sprite.rotation = this._player.animation.sprite.rotation;
        }

        base.tick(dt);
    }

    /// <summary>
    /// Shows the player again, undoing what init hid.
    /// </summary>
    public override void animationFinished(Animation animation)
    {
        this._player.visible = true;
        base.animationFinished(animation);
    }
}
