/// <summary>
/// Flies a "checkpointReached" animation from a block's screen position and scale to a target point
/// at scale 1 over a set time, while the scene is switched to the "white" parallax with a gray
/// back-tile tint. initWithBlock saves the current parallax name and applies the switch. On the
/// tick that first reaches the movement time, tick restores the saved parallax and tint and shows
/// both swish nodes, which then slide apart on later ticks. animationFinished hides the swish nodes
/// again.
/// </summary>
public class CheckpointReachedEffect : Effect
{
    private VisualBlock _block;
    private CGPoint _targetPosition;
    private float _movementTime;
    private float _currentTime;

    /// <summary>
    /// Parallax in use before the switch to "white"; tick restores it when the movement ends.
    /// </summary>
    private string _originalParallaxName;

    public virtual object initWithBlock(VisualBlock block,
        EffectTarget target, CGPoint targetPos, float delta,
        CCSpriteBatchNode node)
    {
        if (base.initWithAnimationName("checkpointReached", target,
            block.screenPosition, node) != null)
        {
            this._targetPosition = targetPos;
            this._block = block;
            this._sprite.scaleX = block.scaleX;
            this._sprite.scaleY = block.scaleY;
            this._movementTime = delta;
            this._currentTime = 0f;
            // Must be read before changeToParallax below replaces the current parallax.
            this._originalParallaxName = Manager.sharedManager().controller
                .currentParallax.name;
            Manager.sharedManager().controller.changeToParallax("white");
            Manager.sharedManager().controller.backTileMap.tileTintColor =
                new ccColor4B(128, 128, 128, 255);
        }

        return this;
    }

    public override void tick(float dt)
    {
        if (this._sprite != null)
        {
            // Taken before dt is added, so it is true only on the tick that crosses _movementTime;
            // the restore block below then runs once.
            bool shouldAnimateIn = (this._currentTime < this._movementTime);
            this._currentTime += dt;

            float t = this._currentTime / this._movementTime;
            float positionScale = Manager.sharedManager().configuration
                .iPadToLocal;

            // Clamping holds the sprite at the target with scale 1 after the movement time has
            // passed.
            t = StdC.clampf(t, 0f, 1f);

            this._sprite.position = NSObject.ccpLerp(this._block.screenPosition,
                this._targetPosition, t);
            this._sprite.scaleX = Utils.lerp(this._block.scaleX, 1f, t);
            this._sprite.scaleY = Utils.lerp(this._block.scaleY, 1f, t);

            if (this._currentTime >= this._movementTime)
            {
                if (shouldAnimateIn)
                {
                    Manager.sharedManager().controller.changeToParallax(
                        this._originalParallaxName);
                    Manager.sharedManager().controller.backTileMap.tileTintColor
                        = Manager.sharedManager().controller.desiredTintColor;
                    Manager.sharedManager().controller.currentParallax
                        .swishNode.visible = true;
                    Manager.sharedManager().controller.currentParallax
                        .swishNode.flipX = true;
                    Manager.sharedManager().controller.currentParallax
                        .swishNode.position = new CGPoint(
                            512f * Manager.sharedManager().configuration
                                .iPadToLocal, 0);
                    Manager.sharedManager().controller.currentParallax
                        .swishNode2.visible = true;
                    Manager.sharedManager().controller.currentParallax
                        .swishNode2.flipX = false;
                    Manager.sharedManager().controller.currentParallax
                        .swishNode2.position = new CGPoint(
                            512f * Manager.sharedManager().configuration
                                .iPadToLocal, 0);
                }

                // Time past the end as a fraction of _movementTime, left unclamped and halved
                // below. With _movementTime 0.5 and _currentTime 0.75, t is 0.5 and the lerp
                // factor 0.25, so swishNode sits at 512 + 0.25 × 712 = 690 and swishNode2 at 512 −
                // 0.25 × 712 = 334, both times iPadToLocal.
                t = (this._currentTime - this._movementTime)
                    / this._movementTime;
                Manager.sharedManager().controller.currentParallax.swishNode
                    .position = NSObject.ccpLerp(new CGPoint(512f * positionScale,
                        0), new CGPoint(1224f * positionScale, 0), t * 0.5f);
                Manager.sharedManager().controller.currentParallax.swishNode2
                    .position = NSObject.ccpLerp(new CGPoint(512f * positionScale,
                        0), new CGPoint(-200f * positionScale, 0), t * 0.5f);
            }
        }

        base.tick(dt);
    }

    /// <summary>
    /// Hides the swish nodes that tick made visible, then lets the base class handle the end.
    /// </summary>
    public override void animationFinished(Animation animation)
    {
        Manager.sharedManager().controller.currentParallax.swishNode.visible =
            false;
        Manager.sharedManager().controller.currentParallax.swishNode2.visible =
            false;
        base.animationFinished(animation);
    }
}
