/*
 * Drives a patrolling enemy that walks back and forth between an entity's start and end x,
 * collides with the player, can be shot, and shoots the player. initWithEntity builds a square
 * collision polygon and an AnimationController that uses the "C" animation set, and tick moves the
 * enemy along its path. killPlayer sets the level state to start capture, runs shoot, and hands
 * the recoil angle to the player. animationFinished then chains each kill animation into
 * "killLand" and moves the level to end capture; the same state is reached when "die" finishes
 * during a capture.
 */
using System;

using cocos2d;

public class PatrolGuy : CCNode, AnimationTarget
{
    /// <summary>
    /// Walking speed in units per second, multiplied by dt in tick.
    /// </summary>
    const int PATROL_SPEED = 45;
    /// <summary>
    /// Angle limits in degrees that shoot uses to choose between the front and diagonal animations.
    /// </summary>
    const int PATROL_FRONT_SHOOTING_RANGE = 15;
    const int PATROL_DIAGONAL_SHOOTING_RANGE = 70;
    /// <summary>
    /// Horizontal recoil slide for a front shot; the shorter one below is used for a diagonal shot.
    /// </summary>
    const float PATROL_RECOIL_DISTANCE = 40f;
    const float PATROL_RECOIL_SQRT_DISTANCE = 15f;

    // Variables
    private CGPoint _startPoint;
    private CGPoint _endPoint;

    private CCSprite _sprite;
    private bool _isDead;
    private AnimationController _animation;
    private CollisionPoly _polygon;

    private MovementDirection _moveDir;

    public bool isDead
    {
        get { return _isDead; }
        set { _isDead = value; }
    }

    public PatrolGuy()
    {
    }

    public void setupPositionAndDirectionAgainstPlayerWithHeightCorrection(float heightCorrection)
    {
        // Starts half a collision width left of the end point, facing left. heightCorrection moves
        // it off the floor or ceiling.
        setPosition(new CGPoint(_endPoint.x - Player.halfPolySize(), _endPoint.y + heightCorrection));
        _animation.sprite.flipX = true;

        _moveDir = MovementDirection.kMovementLeft;
    }

    public void randomizeStartingPositionWithHeightCorrection(float heightCorrection)
    {
        // The distance is truncated to an integer and the random value falls in 0..distance. For
        // example, start 100 and end 200 give an x from 100+half to 200+half.
        int distance = (int)(_endPoint.x - _startPoint.x);
        float randomDistance = StdC.arc4random() % (uint)(distance + 1);

        setPosition(new CGPoint(_startPoint.x + Player.halfPolySize() + randomDistance,
                                _startPoint.y + heightCorrection));
    }

    public void randomizeDirection()
    {
        // Three of the four outcomes (1 to 3) walk right; only 0 flips the sprite and walks left.
        uint randomNum = StdC.arc4random() % 4;

        if(randomNum > 0)
        {
            _moveDir = MovementDirection.kMovementRight;
        }
        else
        {
            _animation.sprite.flipX = true;
            _moveDir = MovementDirection.kMovementLeft;
        }
    }

    public virtual object initWithEntity(PatrolEntity e)
    {
        object ret = this;
        if (init() != null)
        {
            _startPoint = e.start;
            _endPoint = e.end;
            _isDead = false;
            float halfPSize = Player.halfPolySize();
            // The collision square is centred on the node's origin with half-size
            // Player.halfPolySize(), so collision and bullet tests work in coordinates relative to
            // position_.
            _polygon = (CollisionPoly)new CollisionPoly().initWithPoints(4,
                                                              @global.CPP(@global.NSN_F(-halfPSize), @global.NSN_F(halfPSize)),
                                                              @global.CPP(@global.NSN_F(halfPSize), @global.NSN_F(halfPSize)),
                                                              @global.CPP(@global.NSN_F(-halfPSize), @global.NSN_F(-halfPSize)),
                                                              @global.CPP(@global.NSN_F(halfPSize), @global.NSN_F(-halfPSize)));


            // The controller gets this object as its target, and animationFinished below is the
            // AnimationTarget method on it. Only "run" is marked to follow speed changes.
            _animation = (AnimationController)new AnimationController().initWithAnimationTarget(this);
            _animation.animationSuffix = "C";
            _animation.createAnimation("run", true);
            _animation.createAnimation("killFront");
            _animation.createAnimation("killDiagonalUp");
            _animation.createAnimation("killUp");
            _animation.createAnimation("killLand");
            _animation.createAnimation("die");
            _animation.playAnimation("run");

            float heightCorrection = 8;

            // On flipped-gravity entities the sprite is turned upside down and the 8-unit height
            // correction goes the other way.
            if (e.flipGrav)
            {
                _animation.invertSprite();
                heightCorrection *= -1;
            }

            setupPositionAndDirectionAgainstPlayerWithHeightCorrection(heightCorrection);

            base.addChild(_animation);
        }

        return ret;
    }

    public override void dealloc()
    {
        _animation.release();
        base.dealloc();
    }

    public void switchDirection()
    {
        _moveDir = _moveDir == MovementDirection.kMovementLeft ? MovementDirection.kMovementRight : MovementDirection.kMovementLeft;
        _animation.sprite.flipX = !_animation.sprite.flipX;
    }

    public void tick(float dt)
    {
        _animation.tick(dt);

        bool dirIsLeft = _moveDir == MovementDirection.kMovementLeft;
        // Moves 45*dt units. For example, dt 0.1 moves 4.5 units. If a step passes either end, the
        // position is clamped to that end and the direction and sprite facing flip.
        CGPoint nextPos = dirIsLeft ? new CGPoint(position_.x - PATROL_SPEED * dt, position_.y) :
                                      new CGPoint(position_.x + PATROL_SPEED * dt, position_.y);

        if(nextPos.x < _startPoint.x)
        {
            nextPos = new CGPoint(_startPoint.x, position_.y);
            switchDirection();
        }
        else if(nextPos.x > _endPoint.x)
        {
            nextPos = new CGPoint(_endPoint.x, position_.y);
            switchDirection();
        }

        this.setPosition(nextPos);
    }

    public bool collidesWithPlayer(Player p, CollisionOrientation orientation)
    {
        CollisionPoly playerPoly = p.polygon;
        bool collision;
        // The player's offset from this enemy, used to move the player's polygon into this enemy's
        // local frame for convexIsPointInside.
        CGPoint playerDist = NSObject.ccpSub(p.position, position_);

        if(orientation == CollisionOrientation.kVerticalCollision)
        {
            // The player is above this enemy, so three points on the player's bottom edge (left,
            // middle, right) are tested, each one unit up; below that, points on the top edge one
            // unit down are used.
            if(playerDist.y > 0)
            {
                collision =         _polygon.convexIsPointInside(new CGPoint((int)(playerPoly.left + playerDist.x), 
                                                                             (int)(playerPoly.bottom + playerDist.y + 1)));
                collision = collision || _polygon.convexIsPointInside(new CGPoint((int)((playerPoly.left + playerPoly.right) / 2.0f  + playerDist.x),
                                                                             (int)(playerPoly.bottom + playerDist.y + 1)));
                collision = collision || _polygon.convexIsPointInside(new CGPoint((int)(playerPoly.right + playerDist.x), 
                                                                             (int)(playerPoly.bottom + playerDist.y + 1)));
            }
            else
            {
                collision =         _polygon.convexIsPointInside(new CGPoint((int)(playerPoly.left + playerDist.x), 
                                                                             (int)(playerPoly.top + playerDist.y - 1)));
                collision = collision || _polygon.convexIsPointInside(new CGPoint((int)((playerPoly.left + playerPoly.right) / 2.0f  + playerDist.x),
                                                                             (int)(playerPoly.top + playerDist.y - 1)));
                collision = collision || _polygon.convexIsPointInside(new CGPoint((int)(playerPoly.right + playerDist.x), 
                                                                             (int)(playerPoly.top + playerDist.y - 1)));
            }

            // A hit is ORed into the player's collision state as bit 1, so a collision found
            // earlier by another object is never cleared here.
            p.vCollisionState = (CollisionState)((int)p.vCollisionState | (collision ? 1 : 0));

            return collision;
        }
        else if (orientation == CollisionOrientation.kHorizontalCollision)
        {
            // Horizontal contact tests only the player's right edge, at its bottom, middle and
            // top.
            collision =         _polygon.convexIsPointInside(new CGPoint((int)(playerPoly.right + playerDist.x), 
                                                                          (int)(playerPoly.bottom + playerDist.y)));
            collision = collision || _polygon.convexIsPointInside(new CGPoint((int)(playerPoly.right + playerDist.x), 
                                                                              (int)((playerPoly.bottom + playerPoly.top) / 2.0f + playerDist.y)));
            collision = collision || _polygon.convexIsPointInside(new CGPoint((int)(playerPoly.right + playerDist.x), 
                                                                              (int)(playerPoly.top + playerDist.y)));

            p.hCollisionState = (CollisionState)((int)p.hCollisionState | (collision ? 1 : 0));
            return collision;
        }

        return false;
    }

    public bool isHitByBulletInPos(CGPoint bulletPos)
    {
        if(!_isDead)
        {
            // During a capture the enemy cannot be shot, and once dead it ignores further bullets.
            if(Manager.sharedManager().controller.levelState == LevelState.kLevelStateStartCapture)
            {
                return false;
            }

            // Axis-aligned box test that uses the polygon's right and top as half-extents around
            // position_. Bounds are strict, so a bullet exactly on an edge misses.
            bool isDead = position_.x - _polygon.right < bulletPos.x && position_.x + _polygon.right > bulletPos.x && position_.y - _polygon.top < bulletPos.y && position_.y + _polygon.top > bulletPos.y;

            _isDead = isDead;

            if(isDead)
            {
                _animation.playAnimation("die");
            }

            return isDead;
        }

        return false;
    }

    public float shoot(CGPoint distToPlayer)
    {
        string killAnim = null;
        // The angle uses the absolute horizontal distance, so left and right give the same angle.
        // It is negated when the sprite is not flipped vertically. Example: distance (-50, 10)
        // gives atan2(10,50) ≈ 11.3°, then -11.3°, which is at least -15, so "killFront" plays.
        float angleRad = (float)Math.Atan2(distToPlayer.y, Math.Abs(distToPlayer.x));
        float angleDeg = @global.CC_RADIANS_TO_DEGREES(angleRad);

        float flipYMult = !_animation.sprite.flipY ? -1 : 1;
        float flipYMult2 = _animation.sprite.flipY ? -1 : 1;
        angleDeg *= flipYMult;

        float recoilAngle = 0;
        CGPoint moveBy = CGPoint.Zero;

        if(angleDeg >= -PATROL_FRONT_SHOOTING_RANGE)
        {
            killAnim = "killFront";

            // Example for a front shot: a recoil x of -40 becomes +40 when the player is to the
            // left (x < 0), so the enemy slides away from the player.
            moveBy.x -= PATROL_RECOIL_DISTANCE;
        }
        else if(angleDeg < -PATROL_FRONT_SHOOTING_RANGE)
        {
            // SHOOT UP
            if(angleDeg < PATROL_DIAGONAL_SHOOTING_RANGE)
            {
                // SHOOT DIAG UP
                killAnim = "killDiagonalUp";
                // Example: distance (30, 40) unflipped gives 53.1°, then -53.1°, which is the
                // diagonal case. Recoil x is -15, and the returned angle is 60 * -1 = -60.
                recoilAngle = 60;

                moveBy.x -= PATROL_RECOIL_SQRT_DISTANCE;
            }
            else
            {
                killAnim = "killUp";
                recoilAngle = 90;
            }
        }

        moveBy.y *= flipYMult2;

        if(distToPlayer.x > 0)
        {
            _animation.sprite.flipX = false;
        }
        else
        {
            _animation.sprite.flipX = true;
            moveBy.x *= -1;
        }

        // Writes position_ directly by 4 or 5 units, depending on vertical flip, so the kill pose
        // lines up with the floor or ceiling.
        if(!_animation.sprite.flipY)
        {
            position_.y -= 4;
        }
        else
        {
            position_.y += 5;
        }

        _animation.sprite.rotation = 0;
        _animation.playAnimation(killAnim);

        // The recoil slide lasts 0.2 s, eased out with rate 2.
        CCMoveBy mb = CCMoveBy.actionWithDuration(0.2f, moveBy);
        CCEaseOut easeOut = CCEaseOut.actionWithAction(mb, 2.0f);
        this.runAction(easeOut);

        return recoilAngle * flipYMult;
    }

    public void killPlayer(Player p)
    {
        // The capture state is set before shooting, so any bullets fired while the kill animation
        // plays are ignored by isHitByBulletInPos.
        Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateStartCapture);

        float recoilAngle = shoot(NSObject.ccpSub(p.position, position_));

        SoundManager.sharedManager().playSound("gs_caught.mp3");

        p.dieWithOrientation(recoilAngle);
    }

    public void animationFinished(Animation animation)
    {
        if(NSString.isEqualToString(animation.definition.name, "killDown") ||
           NSString.isEqualToString(animation.definition.name, "killDiagonalDown") ||
           NSString.isEqualToString(animation.definition.name, "killFront") ||
           NSString.isEqualToString(animation.definition.name, "killUp") ||
           NSString.isEqualToString(animation.definition.name, "killDiagonalUp"))
        {
            // Every shot animation continues into the landing animation, and the end of the
            // landing animation ends the capture.
            _animation.playAnimation("killLand");
        }
        else if(NSString.isEqualToString(animation.definition.name, "killLand"))
        {
            Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateEndCapture);
        }
        else if(NSString.isEqualToString(animation.definition.name, "die"))
        {
            // A finished death hides the sprite and ends a capture only if one is in progress.
            _animation.sprite.visible = false;
            if(Manager.sharedManager().controller.levelState == LevelState.kLevelStateStartCapture)
            {
                Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateEndCapture);
            }
        }
    }
}
