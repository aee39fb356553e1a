/*
 * A computer-controlled chaser built on Player that follows the front player and kills it once it
 * gets past it. Gravity and tint changes ahead of it are queued in _controlPoints, each linked to
 * the one added before it through previousNode. tick consumes them in order through _pendingCP
 * when the guy's x reaches them, with gravity points offset by a random switch distance. Each tick
 * a virtual chasing point moves at the front player's speed times _multiplier and is clamped
 * between a camera-based minimum and the front player's x. The guy's speed multiplier is fast
 * while it is behind that point and slow otherwise. A catch sets the level to the capture state,
 * plays a directional shot, and animationFinished chains the kill animations until the level moves
 * to the end-capture state.
 */
using System;

public class PursuitGuy : Player
{
    /// <summary>
    /// Seconds the guy must collide both vertically and horizontally before tick requests a gravity
    /// invert.
    /// </summary>
    const float COLLIDING_TIME_FIX			= 0.5f;
    static float COLLIDING_DIST_FIX			{ get { return 5.0f * Manager.sharedManager().configuration.iPadToLocal; } }
    /// <summary>
    /// Default slow and fast speed multipliers; tick picks one of them each frame for
    /// pGSpeedMultiplier.
    /// </summary>
    const float SLOWER_SPEED_MULT			= 0.9f;
    const float FASTER_SPEED_MULT			= 1.1f;
    /// <summary>
    /// Angle limits in degrees that shoot uses to choose the shot direction.
    /// </summary>
    const int FRONT_SHOOTING_RANGE			= 15;
    const int DIAGONAL_SHOOTING_RANGE		= 70;
    /// <summary>
    /// Recoil offsets for straight and diagonal shots. shoot also compares the angle against
    /// RECOIL_SQRT_DISTANCE, so the front sector spans -15 to 15 degrees.
    /// </summary>
    const float RECOIL_DISTANCE				= 40.0f;
    const float RECOIL_SQRT_DISTANCE		= 15.0f;
    /// <summary>
    /// Pending control points in insertion order. Each point's previousNode is the point that was
    /// last when it was added.
    /// </summary>
    NSMutableArray<PursuitControlPoint> _controlPoints;
    /// <summary>
    /// _randomSwitchDist is a signed offset added to the guy's x when testing gravity control
    /// points; it is recomputed after each point.
    /// </summary>
    int _numSwitches, _randomSwitchDist;
    int _currentCPNum;
    /// <summary>
    /// The control point tick is currently approaching. activateControlPoint and
    /// goToNextControlPoint act on it and delete it.
    /// </summary>
    PursuitControlPoint _pendingCP;
    /// <summary>
    /// Virtual target that starts far to the left, so the camera-based minimum in tick governs it
    /// at first.
    /// </summary>
    CGPoint _chasingPoint;
    float _multiplier;
    /// <summary>
    /// Set each tick to _fastMultiplier or _slowMultiplier, depending on whether the guy is behind
    /// the chasing point.
    /// </summary>
    public float pGSpeedMultiplier				{ get { return _pGSpeedMultiplier; } }
    float _pGSpeedMultiplier;
    /// <summary>
    /// Extra x offset added to the camera-based minimum for the chasing point.
    /// </summary>
    float _xOffset;
    float _missRate;
    /// <summary>
    /// Once set by a catch, collision transitions, stuck inverts and further catch checks are
    /// skipped.
    /// </summary>
    bool _caughtPlayer;
    CGPoint _recoilPoint;
    /// <summary>
    /// Don't-kill countdown in seconds. While it is non-zero, killPlayer slows the guy instead of
    /// killing.
    /// </summary>
    float _timer;
    float _slowMultiplier;
    float _fastMultiplier;
    /// <summary>
    /// Accumulates while the guy is stuck in both axes. It resets only when it triggers an invert.
    /// </summary>
    float timeStuck;

    /// <summary>
    /// Initialises as the blue player with a copy of the followed player's speed. It then registers
    /// every kill, slide, end and die animation that later changeAnimation calls use by name.
    /// </summary>
    public virtual object initWithPlayer(Player player, float xOffset)
    {
        if (initWithId(Players.kPlayerBlue, player.speed.copy(), false, "C") != null)
        {
            _currentCPNum = _numSwitches = 0;
            _randomSwitchDist = calculateNewRandomSwitchDistance();

            _controlPoints = new NSMutableArray<PursuitControlPoint>().init();
            _pendingCP = null;
            _multiplier = PursuitGuy.SLOWER_SPEED_MULT;
            _pGSpeedMultiplier = 1.0f;
            _chasingPoint = new CGPoint(-10000, 0);
            _xOffset = xOffset;
            _missRate = 0.2f;
            _caughtPlayer = false;
            // Copies the followed player's dark tint.
            if (player.isTinted)
            {
                _isTinted = true;
                ccColor3B color = new ccColor3B(50, 50, 50);
                _animation.sprite.color = color;
            }

            _animation.createAnimation("killDown");
            _animation.createAnimation("killDiagonalDown");
            _animation.createAnimation("killFront");
            _animation.createAnimation("killDiagonalUp");
            _animation.createAnimation("killUp");
            _animation.createAnimation("killFly");
            _animation.createAnimation("killLand");
            _animation.createAnimation("slide");
            _animation.createAnimation("end");
            _animation.createAnimation("die");

            _slowMultiplier = SLOWER_SPEED_MULT;
            _fastMultiplier = FASTER_SPEED_MULT;
            // Must run after _fastMultiplier is set on the line above, because it may override
            // that value for specific levels.
            applyWP7Fixes();
        }
        return this;
    }
    /// <summary>
    /// Releases each queued control point, then the array, then the speed copy taken in
    /// initWithPlayer.
    /// </summary>
    public override void dealloc()
    {
        foreach (NSObject cp in _controlPoints)
            cp.release();
        _controlPoints.release();
        _speed.release();
        base.dealloc();
    }

    /// <summary>
    /// The guy makes no sounds of its own.
    /// </summary>
    public override void playSound(string soundName)
    {
    }

    public override void requestInvert()
    {
        base.requestInvert();
    }

    /// <summary>
    /// Inverts the sprite only on a real change, so setting the same gravity twice doesn't flip it
    /// back.
    /// </summary>
    public void setGravity(Gravity g)
    {
        if (_gravity != g)
            _animation.invertSprite();
        _gravity = g;
    }

    /// <summary>
    /// During the start-capture state only the kill animations pass through. Any other name,
    /// including die, is ignored so the capture sequence isn't overridden. In every other state all
    /// names are passed on.
    /// </summary>
    public override void changeAnimation(string animName, bool flipY)
    {
        if (Manager.sharedManager().controller.levelState == LevelState.kLevelStateStartCapture)
        {
            if ((NSString.isEqualToString(animName, "killDown")) ||
                (NSString.isEqualToString(animName, "killDiagonalDown")) ||
                (NSString.isEqualToString(animName, "killFront")) ||
                (NSString.isEqualToString(animName, "killUp")) ||
                (NSString.isEqualToString(animName, "killDiagonalUp")) ||
                (NSString.isEqualToString(animName, "killLand")) ||
                (NSString.isEqualToString(animName, "killFly")))
            {
                base.changeAnimation(animName, flipY);
                return;
            }
        }
        else
            base.changeAnimation(animName, flipY);
    }

    /// <summary>
    /// After a catch the guy no longer reacts to collisions with animation transitions.
    /// </summary>
    public override void checkCollisionTransitionsWithOrientation(CollisionOrientation orientation)
    {
        if (_caughtPlayer == false)
            base.checkCollisionTransitionsWithOrientation(orientation);
    }

    /// <summary>
    /// Restores the start gravity, flipping the sprite back if needed, then resets the position,
    /// vertical speed, rotation and the tint state saved at the checkpoint.
    /// </summary>
    public override CGPoint restartFromCheckpoint()
    {
        _isDead = false;
        this.run();

        if (_gravity != _startGravity)
        {
            _animation.invertSprite();
            _gravity = _startGravity;
        }

        _isFreeFalling = false;
        resetVerticalSpeed();                
        setPosition(_startingPosition, _startSpeed.baseSpeed.x);
        _animation.sprite.rotation = 0;
        _animation.sprite.flipX = false;
		if (_wasTintedInCheckpoint)
		{
			_animation.sprite.color = new ccColor3B(50, 50, 50);
		}
		else
		{
			_animation.sprite.color = ccColor3B.ccWHITE;
		}
		_isTinted = _wasTintedInCheckpoint;

        _lastAcceleratorX = -1;
        return _startingPosition;
    }

    /// <summary>
    /// A dying guy doesn't move, and reports a zero position change.
    /// </summary>
    public override CGPoint updatePositionWithOrientation(CollisionOrientation orientation, float dt)
    {
        if (_playerState != PlayerState.kStateDying)
            return base.updatePositionWithOrientation(orientation, dt);
        else
            return CGPoint.Zero;
    }

    /// <summary>
    /// Links the new point to the current last point (null when the queue is empty) before
    /// appending, so previousNode chains run from newest to oldest.
    /// </summary>
    public void addNewControlPoint(PursuitControlPoint cp)
    {
        cp.previousNode = _controlPoints.lastObject();
        _controlPoints.addObject(cp);
    }

    /// <summary>
    /// Removes the point from the queue and releases it.
    /// </summary>
    public void deleteControlPoint(PursuitControlPoint cp)
    {
        _controlPoints.removeObject(cp);
        cp.release();
    }

    /// <summary>
    /// Left empty; the guy restores from _startingPosition and _startGravity instead.
    /// </summary>
    public override void storeCheckpointData()
    {

    }

    /// <summary>
    /// Queues a gravity change at pos. When an earlier gravity point already switches from the same
    /// gravity, it checks whether the cells after that point form an adjustable floor run reaching
    /// the new point. If they do, the older point and the gravity point visited just before it are
    /// removed.
    /// </summary>
    public void notifyInvertWithPos(CGPoint pos, Gravity gravity)
    {
        GravityChangeCP cp = (GravityChangeCP)new GravityChangeCP().initWithPosition(pos, gravity);

        bool deleteOldestCP = false;

        // An empty queue needs no pruning.
        if (_controlPoints.count() == 0)
        {
            addNewControlPoint(cp);
            return;
        }

        PursuitControlPoint i = _controlPoints.lastObject();
        PursuitControlPoint antecessor = null;
        GravityChangeCP oldestGCP = null;

        // Walks back from the newest point. It stops at the newest gravity point whose
        // startGravity equals the new gravity, keeping the gravity point seen just before it in
        // antecessor. Running off the chain sets deleteOldestCP, and the new point is then simply
        // appended.
        while (true)
        {
            if (i == null)
            {
                deleteOldestCP = true;
                break;
            }

            if (i is GravityChangeCP)
            {
                oldestGCP = (GravityChangeCP)i;
                if (oldestGCP.startGravity == gravity)
                    break;

                antecessor = oldestGCP;
            }
            i = i.previousNode;
        }

        if (deleteOldestCP == false)
        {
            // Converts both x positions, relative to the guy's right edge, into collider area
            // indexes. Example: tileWidth 32 and right edge 16 turn x 336 into index 10 and x 400
            // into index 12.
            int oldestIndex = (int)((oldestGCP.position.x - _polygon.right) / (int)Manager.sharedManager().configuration.tileWidth);
            int newestIndex = (int)((cp.position.x - _polygon.right) / (int)Manager.sharedManager().configuration.tileWidth);

            CGPoint oldestTranslatedPos = oldestGCP.position;
            oldestTranslatedPos.x -= _polygon.right;

            // Moves the old point one tile toward its floor side (down for gravity down, up
            // otherwise), then converts it to whole tile coordinates.
            if (oldestGCP.startGravity == Gravity.kGravityDown)
                oldestTranslatedPos = oldestTranslatedPos.sub(new CGPoint(0, Manager.sharedManager().configuration.tileWidth));
            else
                oldestTranslatedPos = oldestTranslatedPos.add(new CGPoint(0, Manager.sharedManager().configuration.tileWidth));
            oldestTranslatedPos = oldestTranslatedPos.mult(1.0f / Manager.sharedManager().configuration.tileWidth);
            oldestTranslatedPos = new CGPoint((int)oldestTranslatedPos.x, (int)oldestTranslatedPos.y);

            bool hasAdjustableBlockAtGCPCell = true;
            bool hasAdjustableBlockAtNewCell = false;
            ColliderArea area = null;
            int xDisp = 0;
            // If the first area has no upward-adjustable block at the cell, the scan stops at
            // once. After a match it runs on toward newestIndex. Each further match raises xDisp,
            // so the next area is checked one column further right. A match in the newest area
            // ends the scan.
            for (int areaIndex = oldestIndex; areaIndex <= newestIndex; areaIndex++)
            {
                area = Manager.sharedManager().controller.collider.getAreaByIndex(areaIndex);
                foreach (ColliderBlock block in area.blocks)
                    if ((block.position.x == oldestTranslatedPos.x + xDisp) && (block.position.y == oldestTranslatedPos.y))
                        if ((block.restrictions & AdjustmentRestrictions.kAllowVerticalUpwardAdjustment) == AdjustmentRestrictions.kAllowVerticalUpwardAdjustment)
                        {
                            if (area.areaIndex == newestIndex)
                                hasAdjustableBlockAtNewCell = true;
                            xDisp += 1;
                            hasAdjustableBlockAtGCPCell = false;
                            break;
                        }
                if ((hasAdjustableBlockAtGCPCell == true) || (hasAdjustableBlockAtNewCell == true))
                    break;
            }

            // The floor run reaches the new point, so the older matching point and its newer
            // neighbour are dropped and no pending point is kept.
            if (hasAdjustableBlockAtNewCell == true)
            {
                cp.previousNode = oldestGCP.previousNode;
                deleteControlPoint(oldestGCP);
                deleteControlPoint(antecessor);
                _pendingCP = null;
            }
        }

        addNewControlPoint(cp);
    }

    /// <summary>
    /// Appends a prebuilt gravity point without the pruning done in notifyInvertWithPos.
    /// </summary>
    public void notifyInvertWithRequest(GravityChangeCP request) 
    { 
        addNewControlPoint(request);
    }

    /// <summary>
    /// Tint points are appended as is and fire when the guy's x reaches them.
    /// </summary>
    public void notifyTintActionWithPos(CGPoint pos, float duration, bool fadeToBlack)
    {
        TintChangeCP cp = (TintChangeCP)new TintChangeCP().initWithPosition(pos, duration, fadeToBlack);
        addNewControlPoint(cp);
    }

    /// <summary>
    /// Returns a signed random offset bounded by the smaller of PG_DISTANCE_TO_SWITCH and the x gap
    /// to the front player. The bound shrinks linearly with checkpointNum. Example: gap 200 (below
    /// the constant) and checkpointNum 6 give mult 0.8 and a bound of 160, so the result falls in
    /// -160..159. A gap of zero or less, or 30 or more checkpoints, yields 0.
    /// </summary>
    public int calculateNewRandomSwitchDistance()
    {
        CGPoint frontPlayerPos = Manager.sharedManager().controller.frontPlayer.position;
        int tries = Manager.sharedManager().controller.checkpointNum;
        CGPoint distanceBetweenPlayers = frontPlayerPos.sub(position_);
        int maxRandomizerDistance = 
            (int)(global.PG_DISTANCE_TO_SWITCH > distanceBetweenPlayers.x ? 
            distanceBetweenPlayers.x : 
            global.PG_DISTANCE_TO_SWITCH);

        float mult = 1 - ((float)tries / 30);
        maxRandomizerDistance = (int)(maxRandomizerDistance * mult);
        maxRandomizerDistance = maxRandomizerDistance > 0 ? maxRandomizerDistance : 0;

        if (maxRandomizerDistance == 0)
            return 0;

        return (int)((StdC.arc4random() % (maxRandomizerDistance * 2))) - maxRandomizerDistance;
    }

    /// <summary>
    /// Relinks the point after the current one so its previousNode skips the current point: null at
    /// index 0, otherwise the point at _currentCPNum-1. Deleting _pendingCP then shifts that next
    /// point down into _currentCPNum for the following tick.
    /// </summary>
    public void goToNextControlPoint()
    {
        int secondLastIndex = _controlPoints.count() - 2;
        if (this._currentCPNum <= secondLastIndex)
        {
            PursuitControlPoint nextCP = _controlPoints.objectAtIndex(_currentCPNum + 1);
            //no gc prev node
            if (_currentCPNum == 0)
                nextCP.previousNode = null;
            else
            {
                PursuitControlPoint gcBeforeNext = _controlPoints.objectAtIndex(_currentCPNum - 1);
                nextCP.previousNode = gcBeforeNext;
            }
        }

        deleteControlPoint(_pendingCP);
        _randomSwitchDist = calculateNewRandomSwitchDistance();
    }

    /// <summary>
    /// Needs _pendingCP to have been set by tick. Runs the point's action on this guy, then
    /// advances.
    /// </summary>
    public void activateControlPoint()
    {
        _pendingCP.doCPAction(this);
        goToNextControlPoint();
    }

    /// <summary>
    /// Picks a shot animation from the angle to the target, measured as if facing right and
    /// mirrored under downward gravity. It starts an eased 0.2 s recoil move and returns the angle
    /// offset for the victim's death. Example: offset (-30, 30) gives 45 degrees: killDiagonalUp,
    /// recoil (-15, -15), returns 60. Under gravity down the angle is -45: killDiagonalDown, recoil
    /// (-15, 15) flipped to (-15, -15), and the result -60 is flipped to 60.
    /// </summary>
    public float shoot(CGPoint distToPlayer)
    {
        string animName = null;
        float angle = StdC.atan2(distToPlayer.y, StdC.abs(distToPlayer.x));
        angle = global.CC_RADIANS_TO_DEGREES(angle);
        float flip = _gravity == Gravity.kGravityDown ? -1 : 1;
        float flipY = _gravity == Gravity.kGravityDown ? -1 : 1;
        angle *= flip;
        float sonicOffsetAngle = 0;
        _recoilPoint = CGPoint.Zero;

        if ((angle <= RECOIL_SQRT_DISTANCE) && (angle >= -FRONT_SHOOTING_RANGE))
        {
            animName = "killFront";
            _recoilPoint.x -= RECOIL_DISTANCE;

            // Nudges the guy vertically for the front shot, by a different amount depending on
            // whether the sprite is flipped.
            if (!_animation.sprite.flipY)
                position_.y -= 6;
            else
                position_.y += 4;
        }
        else
        {
            if (angle > RECOIL_SQRT_DISTANCE)
            {
                if (angle < DIAGONAL_SHOOTING_RANGE)
                {
                    animName = "killDiagonalUp";
                    sonicOffsetAngle = 60;
                    _recoilPoint.x -= RECOIL_SQRT_DISTANCE;
                    _recoilPoint.y -= RECOIL_SQRT_DISTANCE;
                }
                else
                {
                    animName = "killUp";
                    sonicOffsetAngle = 90;
                    _recoilPoint.y -= RECOIL_DISTANCE;
                }
            }
            else
            {
                if (angle < -FRONT_SHOOTING_RANGE)
                {
                    if (angle > -DIAGONAL_SHOOTING_RANGE)
                    {
                        animName = "killDiagonalDown";
                        sonicOffsetAngle = -60;
                        _recoilPoint.x -= RECOIL_SQRT_DISTANCE;
                        _recoilPoint.y += RECOIL_SQRT_DISTANCE;
                    }
                    else
                    {
                        animName = "killDown";
                        sonicOffsetAngle = -90;
                        _recoilPoint.y += RECOIL_DISTANCE;
                    }
                }
            }
        }

        // Recoil was computed for upward gravity; this mirrors its vertical part.
        _recoilPoint.y *= flipY;

        _animation.sprite.flipX = false;
        _animation.sprite.rotation = 0;
        changeAnimation(animName, false);
        CCMoveBy move = CCMoveBy.actionWithDuration(0.2f, _recoilPoint);
        CCEaseOut ease = CCEaseOut.actionWithAction(move, 2);
        runAction(ease);
        return sonicOffsetAngle * flip;
    }

    public override void sendPlayerSwitchGravityNotification()
    {
    }

    public override void sendPlayerDeathNotification()
    { }

    /// <summary>
    /// Posts the pursuit-death notification with the victim, has the victim send its own death
    /// notification, and counts the kill on the controller.
    /// </summary>
    public void sendPlayerKillNotification(Player p)
    {
        NSNotificationCenter.defaultCenter().postNotificationName("playerDeathByPursuitGuy", p);
        p.sendPlayerDeathNotification();
        ++Manager.sharedManager().controller.killsByPursuitGuy;
    }

    /// <summary>
    /// Ignored while the guy is dying. While the don't-kill timer runs, each call lowers
    /// _slowMultiplier by 0.1 down to a floor of 0.1 (0.9 becomes 0.8, and so on). tick restores it
    /// once the timer expires. If the level is already ending, the guy is only marked dead.
    /// </summary>
    public void killPlayer(Player p)
    {
        if (_playerState == PlayerState.kStateDying)
            return;

        if (_timer == 0)
        {
            if (Manager.sharedManager().controller.levelState == LevelState.kLevelStateEnding)
            {
                _isDead = true;
                return;
            }

            Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateStartCapture);
            // The angle returned by shoot is handed to the victim's death.
            float animAngle = shoot(position_.sub(p.position));
            SoundManager.sharedManager().playSound("gs_caught.mp3");
            _caughtPlayer = true;
            p.dieWithOrientation(animAngle);
            sendPlayerKillNotification(p);
        }
        else
        {
            _slowMultiplier -= 0.1f;
            _slowMultiplier = _slowMultiplier < 0.1f ? 0.1f : _slowMultiplier;
        }
    }

    /// <summary>
    /// Ignores the angle. It plays die once, and animationFinished then hides the guy and notifies
    /// the controller.
    /// </summary>
    public override void dieWithOrientation(float angle)
    {
        if (_playerState != PlayerState.kStateDying)
        {
            changeAnimation("die", false);
            _playerState = PlayerState.kStateDying;
        }
    }

    /// <summary>
    /// Order each frame: countdown, base update, chasing-point update, multiplier choice, control
    /// points, stuck check, catch check. Acting on a control point returns early and skips the
    /// later checks for that frame.
    /// </summary>
    public override void tick(float dt)
    {
        // Snaps an expired timer to exactly 0, which is the value killPlayer tests for.
        if (_timer <= 0.0f)
        {
            _slowMultiplier = SLOWER_SPEED_MULT;
            _timer = 0;
        }
        else
            _timer -= dt;

        base.tick(dt);

        Speed frontPlayerSpeed = Manager.sharedManager().controller.frontPlayerSpeed;
        Player frontPlayer = Manager.sharedManager().controller.frontPlayer;
        float chaserTargetSpeed = frontPlayerSpeed.baseSpeed.x * _multiplier;
        _chasingPoint.x = Speed.calcSpeedf(_chasingPoint.x, chaserTargetSpeed, dt);

        // Keeps the chasing point between the camera-based minimum and the front player. Example:
        // with a minimum of 300 and the front player at 500, the point stays within 300..500, and
        // a guy at x 280 gets _fastMultiplier.
        float min = Manager.sharedManager().controller.gameCamera.camPosition.x + global.MIN_OFFSET_TO_CAM_POS + _xOffset;
        if (_chasingPoint.x < min)
            _chasingPoint.x = min;
        else
            if (_chasingPoint.x > frontPlayer.position.x)
                _chasingPoint.x = frontPlayer.position.x;

        _pGSpeedMultiplier = position_.x < _chasingPoint.x ? _fastMultiplier : _slowMultiplier;

        if (_controlPoints.count() > _currentCPNum)
        {
            PursuitControlPoint cp = _controlPoints.objectAtIndex(_currentCPNum);
            _pendingCP = cp;

            if (cp is GravityChangeCP)
            {
                GravityChangeCP gcp = (GravityChangeCP)cp;

                // A gravity point is reached early or late by _randomSwitchDist. If the guy still
                // has the point's start gravity, it fires only once the guy is vertically
                // adjusted. Otherwise the point is dropped without acting.
                if ((position_.x + _randomSwitchDist) >= cp.position.x)
                {
                    if (_gravity == gcp.startGravity)
                    {
                        if (_isVerticallyAdjusted)
                        {
                            activateControlPoint();
                            return;
                        }
                    }
                    else
                    {
                        goToNextControlPoint();
                        return;
                    }
                }
                else if ((position_.x >= cp.position.x) && (_isHorizontallyAdjusted))
                {
                    activateControlPoint();
                    return;
                }
            }
            else if (cp is TintChangeCP)
            {
                TintChangeCP tcp = (TintChangeCP)cp;
                if (position_.x >= tcp.position.x)
                {
                    activateControlPoint();
                    return;
                }
            }
        }

        
        // Stuck in both axes for more than COLLIDING_TIME_FIX accumulated seconds: the guy flips
        // gravity.
        if ((_verticalCollisionState == CollisionState.kColliding) && 
            (_horizontalCollisionState == CollisionState.kColliding)
			&& _caughtPlayer == false)
        {
            timeStuck += dt;

            if (timeStuck > COLLIDING_TIME_FIX)
            {
                timeStuck = 0;
                requestInvert();
            }   
        }

        // A catch happens once the guy is 20 scaled units past the front player. An invincible
        // front player makes the guy die instead.
        if ((position_.x - (20 * Manager.sharedManager().configuration.iPadToLocal)) >= frontPlayer.position.x)
        {
            if (_caughtPlayer == false)
            {
                if (_isDead == false)
                {
                    if (frontPlayer.isInvincible())
                    {
                        dieWithOrientation(0);
                    }
                    else
                        killPlayer(frontPlayer);
                }
            }
        }
    }

    /// <summary>
    /// Chains the capture. A finished shot moves on to killLand when the guy is vertically
    /// adjusted, or killFly otherwise. Either of those sets the end-capture state. A finished die
    /// hides the guy, marks it dead and tells the controller.
    /// </summary>
    public override void animationFinished(Animation animation)
    {
        base.animationFinished(animation);

        if (NSString.isEqualToString(animation.definition.name, "killDown") ||
            NSString.isEqualToString(animation.definition.name, "killDiagonalDown") ||
            NSString.isEqualToString(animation.definition.name, "killFront") ||
            NSString.isEqualToString(animation.definition.name, "killUp") ||
            NSString.isEqualToString(animation.definition.name, "killDiagonalUp"))
        {
            if (_isVerticallyAdjusted)
                changeAnimation("killLand", false);
            else
                changeAnimation("killFly", false);
        }
        if (NSString.isEqualToString(animation.definition.name, "killLand") ||
            NSString.isEqualToString(animation.definition.name, "killFly"))
        {
            Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateEndCapture);
        }
        if (NSString.isEqualToString(animation.definition.name, "die"))
        {
            visible_ = false;
            _isDead = true;
            Manager.sharedManager().controller.notifyPursuitGuyDeathWithShield(this);
        }
    }

    /// <summary>
    /// Left empty for this class; the queue is filled through notifyInvertWithPos,
    /// notifyInvertWithRequest and notifyTintActionWithPos.
    /// </summary>
    public override void notifyGravityChangeWithPos(CGPoint pos, Gravity gravity)
    { }

    public override void notifyTintChangeWithPos(CGPoint pos, float duration, bool fadeToBlack) { }

    /// <summary>
    /// Resets the vertical base speed when a speed exists. The sprite offset is CHASE_GUY_OFFSET_Y,
    /// negated and scaled by 1.2 under downward gravity.
    /// </summary>
    public override void resetVerticalSpeed()
    {
		if (_speed != null)
	        _speed.baseSpeed = new CGPoint(_speed.baseSpeed.x, global.PLAYER_BASE_SPEED_Y);
        _spriteOffset = (_gravity == Gravity.kGravityDown ? -1.2f : 1) * global.CHASE_GUY_OFFSET_Y;      
    }

    /// <summary>
    /// The guy creates no sonic boom.
    /// </summary>
    public override void createSonicBoom()
    {
        _sonicBoom = null;
    }

    public void drawCustom() { }

    public override void playLoopedSound(string soundName) { }
    public override SoundSource playAndReturnLoopedSound(string soundName) { return null; }

    /// <summary>
    /// Starts a 2-second window during which killPlayer won't kill.
    /// </summary>
    public void startDontKillTimer()
    {
        _timer = 2.0f;
    }

    /// <summary>
    /// In act 1 at checkpoint 2 or 4, the fast multiplier is capped at 1.02 instead of 1.1.
    /// Elsewhere it stays at 1.1. Without a controller, the value set in initWithPlayer is kept.
    /// </summary>
    public void applyWP7Fixes()
    {
        if (Manager.sharedManager().controller == null)
            return;

        int current_Act = Manager.sharedManager().controller.currentAct;
        int current_level = Manager.sharedManager().controller.checkpointNum;

        if (current_Act == 1)
            if (current_level == 2 || current_level == 4)
            {
                _fastMultiplier = Math.Min(FASTER_SPEED_MULT, 1.02f);
                return;
            }

        _fastMultiplier = FASTER_SPEED_MULT;
    }
}
