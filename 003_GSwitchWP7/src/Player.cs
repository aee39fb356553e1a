/*
 * Models one runner as a cocos node that carries a square collision polygon, a speed, a gravity
 * direction and a named-animation state machine. Each step has a fixed order of calls.
 * backupPosition saves the previous position and clears the collision flags, then
 * updatePositionWithOrientation moves one axis. collidesWith or collidesWithPlayer merge hits into
 * the collision states, adjustToWall or adjustToPlayer snap the player back, and
 * checkCollisionTransitionsWithOrientation changes state from the old versus new collision values.
 * Switch and shoot presses made in the air are buffered as timers that land() honours within half
 * a second. Death runs the die and dustOff animations through animationFinished, and the restart
 * methods rebuild state from stored start values.
 */
using System;

/// <summary>
/// Implements AnimationTarget so the AnimationController built in init reports finished animations
/// back through animationFinished.
/// </summary>
public class Player : CCNode, AnimationTarget {
	/// <summary>
	/// Gap left between the player and a surface it is snapped against; incrementToPositionOffset
	/// scales it during slowdown.
	/// </summary>
	private const float INCREMENT_TO_POSITION_OFFSET = 1f;
	protected AnimationController _animation;
	protected PlayerState _playerState;
	/// <summary>
	/// Copies of the collision states from the previous step, taken in backupPosition; transitions
	/// detect leaving a surface by comparing these with the current values.
	/// </summary>
	protected CollisionState _prevHCollisionState;
	protected CollisionState _prevVCollisionState;
	protected CollisionState _horizontalCollisionState;
	protected CollisionState _verticalCollisionState;
	protected CollisionPoly _polygon;
	protected Gravity _startGravity;
	protected Gravity _gravity;
	protected Speed _startSpeed;
	protected Speed _speed;
	/// <summary>
	/// Snapshot taken by backupPosition; the displacement returned by updatePositionWithOrientation
	/// and the acceptance window in applyNewPositionAdjustment are both measured from it.
	/// </summary>
	protected CGPoint _prevPosition;
	protected CGPoint _startingPosition;
	protected int id;
	protected bool _isFreeFalling;
	/// <summary>
	/// The plain flags mark an axis that was snapped this step. The ByPlayer variants are true when
	/// the snap came from adjustToPlayer or setAdjustedInOrientation, and false for wall snaps.
	/// </summary>
	protected bool _isHorizontallyAdjusted;
	protected bool _isVerticallyAdjusted;
	protected bool _isHorizontallyAdjustedByPlayer;
	protected bool _isVerticallyAdjustedByPlayer;
	/// <summary>
	/// Vertical offset of the animation child inside this node. setPosition reapplies it, and
	/// resetVerticalSpeed recomputes its sign from gravity.
	/// </summary>
	protected float _spriteOffset;
	protected float _animDuration;
	/// <summary>
	/// Seconds since a buffered request. A value of 10 means nothing is pending, because land()
	/// only acts on values below 0.5.
	/// </summary>
	protected float _lastSwitchRequestTime;
	protected float _lastShootRequestTime;
	protected Players _playerId;
	protected bool _isDead;
	/// <summary>
	/// Anchor for speed integration: Utils.calcSpeedAtX derives the current speed from this x and
	/// speed together with the acceleration.
	/// </summary>
	protected float _xPosOfLastSpeedChange;
	protected float _xSpeedOfLastSpeedChange;
	protected bool _wasFastInPreviousFrame;
	protected PursuitGuy _pursuitGuy;
	protected SonicBoom _sonicBoom;
	protected bool _isTinted;
	protected bool _wasTintedInCheckpoint;
	protected bool _isMultiplayer;
	protected int _checkPointId;
	/// <summary>
	/// Stored by dieWithOrientation and applied as the sprite rotation when the dustOff animation
	/// starts.
	/// </summary>
	protected float _dustOffAngle;
	protected float _halfPolySize;
	/// <summary>
	/// Screen x of the last accelerator that boosted, plus 1. A block boosts only when its x
	/// exceeds this, so each accelerator applies once. It is reset to -1 on restart.
	/// </summary>
	protected float _lastAcceleratorX;
	/// <summary>
	/// The single looping sound tied to the current animation. The *AnimChanged callbacks, pause,
	/// death and restart stop it.
	/// </summary>
	protected SoundSource _animationSoundLoop;
	protected SoundSource _accelSoundLoop;
	protected bool _accelStart;
	protected EObjectType _prevBlockType;
	protected bool _allowPlaySounds;
	
	public AnimationController animation	{		get {return _animation;}	}
	
	public PlayerState playerState	{
		get {return _playerState;}
		set {
			_playerState = value;
		}
	}
	
	public CollisionState vCollisionState	{
		get {return _verticalCollisionState;}
		set {			
			_verticalCollisionState = value;
		}
	}
	
	public CollisionState hCollisionState	{
		get {return _horizontalCollisionState;}
		set {
			_horizontalCollisionState = value;
		}
	}
	
	public Gravity startGravity	{		get {return _startGravity;}	}
	
	public Gravity gravity	{		get {return _gravity;}	}
	
	public CollisionPoly polygon	{		get {return _polygon;}	}
	
	public Speed speed	{
		get {return _speed;}
		set {
			_speed = value;
		}
	}
	
	public Speed startSpeed	{
		get {return _startSpeed;}
		set {
			_startSpeed = value;
		}
	}
	
	public bool isFreeFalling	{		get {return _isFreeFalling;}	}
	
	public Players playerId	{		get {return _playerId;}	}
	
	public CGPoint prevPosition	{		get {return _prevPosition;}	}
	
	/// <summary>
	/// The setter goes through setIsDead so the death side effects run; forceIsDeadVal writes the
	/// flag without them.
	/// </summary>
	public bool isDead	{
		get {return _isDead;}
		set {
			setIsDead(value);
		}
	}
	
	public CGPoint startingPosition	{		get {return _startingPosition;}	}
	
	public float xPosOfLastSpeedChange	{		get {return _xPosOfLastSpeedChange;}	}
	
	public float xSpeedOfLastSpeedChange	{		get {return _xSpeedOfLastSpeedChange;}	}
	
	public PursuitGuy pursuitGuy	{
		get {return _pursuitGuy;}
		set {
			setPursuitGuy(value);
		}
	}
	
	public bool isTinted	{
		get {return _isTinted;}
		set {
			_isTinted = value;
		}
	}
	
	public bool wasTintedInCheckpoint	{
		get {return _wasTintedInCheckpoint;}
		set {
			_wasTintedInCheckpoint = value;
		}
	}
	
	public bool isVerticallyAdjusted	{
		get {return _isVerticallyAdjusted;}
		set {			
			_isVerticallyAdjusted = value;
		}
	}
	
	public bool isVerticallyAdjustedByPlayer	{
		get {return _isVerticallyAdjustedByPlayer;}
		set {			
			_isVerticallyAdjustedByPlayer = value;
		}
	}
	
	public bool isHorizontallyAdjusted	{
		get {return _isHorizontallyAdjusted;}
		set {			
			_isHorizontallyAdjusted = value;
		}
	}
	
	public bool isHorizontallyAdjustedByPlayer	{
		get {return _isHorizontallyAdjustedByPlayer;}
		set {			
			_isHorizontallyAdjustedByPlayer = value;
		}
	}
	
	public int checkPointId	{
		get {return _checkPointId;}
		set {
			_checkPointId = value;
		}
	}
	
	public bool allowPlaySounds	{
		get {return _allowPlaySounds;}
		set {
			_allowPlaySounds = value;
		}
	}
	
	public bool wasFastInPreviousFrame	{
		get {return _wasFastInPreviousFrame;}
		set {
			_wasFastInPreviousFrame = value;
		}
	}

	/// <summary>
	/// Stops the sonic boom and the looped sound every time dead is set true, but posts the death
	/// notification only on a false-to-true change, so setting true twice posts once.
	/// </summary>
	public void setIsDead(bool dead) {
		bool wasDead = _isDead;
		_isDead = dead;
		if (_isDead) {
			if (_sonicBoom != null) {
				_sonicBoom.stopEffect();
			}
			stopLoopedAnimSound();
			if (!wasDead) {
				sendPlayerDeathNotification();
			}
		}
	}
	
	public void forceIsDeadVal(bool val) {
		_isDead = val;
	}

	/// <summary>
	/// Half side of the square collision polygon: 16 scaled by positionScaleFactor. A factor of 2
	/// gives 32, so the square is 64 units wide.
	/// </summary>
	public static float halfPolySize() {
		return 16f * Manager.sharedManager().configuration.positionScaleFactor;
	}

	public void setPursuitGuy(PursuitGuy guy) {
		//Hack, do nothing
	}

	/// <summary>
	/// Called after a landing snap, a gravity flip and a restart. The sprite offset uses factor -1
	/// under upward gravity and 0.9 under downward gravity, both times PLAYER_SPRITE_OFFSET.
	/// </summary>
	public virtual void resetVerticalSpeed() {
		if (_speed != null) {
			_speed.baseSpeed = new CGPoint(_speed.baseSpeed.x, global.PLAYER_BASE_SPEED_Y);
		}
		_spriteOffset = (_gravity == Gravity.kGravityUp ? -1f : 0.9f) * global.PLAYER_SPRITE_OFFSET;
	}

	/// <summary>
	/// The threshold is 800 scaled by iPadToLocal, so a factor of 0.5 makes anything above 400
	/// count as fast. This choice drives run versus runFast.
	/// </summary>
	public bool isCurrentSpeedFast() {
		return _speed.baseSpeed.x > (800 * Manager.sharedManager().configuration.iPadToLocal);
	}

	/// <summary>
	/// Passes an empty suffix, which also makes init register the morph animations.
	/// </summary>
	public virtual Object initWithId(Players playerId, Speed speed, bool isMultiplayer) {
		return initWithId(playerId, speed, isMultiplayer, "");
	}
	
	public void stopSonicBoomSoundEffect() {
		if (_sonicBoom != null) {
			_sonicBoom.stopEffect();
		}
	}

	/// <summary>
	/// Hides the effect, forces its opacity to zero, resets its rotation and stops its sound.
	/// </summary>
	public void stopSonicBoom() {
		_sonicBoom.visible = false;
		_sonicBoom.forceOpacityFromSpeed(0f);
		_sonicBoom.resetRotation();
		stopSonicBoomSoundEffect();
	}

	public virtual void createSonicBoom() {
		_sonicBoom =
			(SonicBoom)new SonicBoom().init();
		addChild(_sonicBoom);
	}

	/// <summary>
	/// Fields are set only when base.init() returns non-null; this is returned either way.
	/// </summary>
	public virtual Object initWithId(Players playerId, Speed speed, bool isMultiplayer, string suffix) {
		if ((base.init()) != null) {
			this._isDead = false;
			this._allowPlaySounds = true;
			_animation = (AnimationController)new AnimationController()
                .initWithAnimationTarget(this);
			// Chooses the animation name suffix. Online multiplayer shifts the id by 2 (playerId 1
			// gives "3"), local multiplayer uses the id itself, and single player uses the suffix
			// argument.
			if (isMultiplayer) {
				if (Manager.sharedManager().isOnlineMultiplayer) {
					int id = (int)playerId + 2;
					_animation.animationSuffix =
						NSNumber.numberWithInt(id).stringValue();
				} else {
					_animation.animationSuffix =
						NSNumber.numberWithInt((int)playerId).stringValue();
				}
			} else {
				_animation.animationSuffix = suffix;
			}
			_gravity = Gravity.kGravityDown;
			_startGravity = Gravity.kGravityDown;
			_horizontalCollisionState = CollisionState.kNotColliding;
			_verticalCollisionState = CollisionState.kNotColliding;
			float halfSize = halfPolySize();
			CollisionPoly poly = new CollisionPoly();
			// Four corners centred on the node origin (top-left, top-right, bottom-left,
			// bottom-right), with the point list closed by null after the stated count of 4.
			_polygon = (CollisionPoly)poly
				.initWithPoints(
                    4,
					global.CPP((global.NSN_F((-halfSize))), global.NSN_F(halfSize)),
					global.CPP(global.NSN_F(halfSize), global.NSN_F(halfSize)),
					global.CPP((global.NSN_F((-halfSize))), global.NSN_F((-halfSize))),
					global.CPP(global.NSN_F(halfSize), global.NSN_F((-halfSize))),
					null);
			// The names registered here are the strings that changeAnimation and animationFinished
			// compare against. Single player gets the die, dustOff and computer animations,
			// multiplayer gets the fly and idle set, and the named selectors point at the
			// *AnimChanged methods that stop the looped sound.
			_animation.createAnimation("run", true);
			if (!isMultiplayer) {
				_animation.createAnimation("runFast", true);
				_animation.createAnimation("die");
				_animation.createAnimation("dustOff");
				_animation.createAnimation("brake");
				_animation.createAnimation("reachComputer");
				_animation.createAnimation("useComputer");
				_animation.createAnimation("trappedBeam");
			} else {
				_animation.createAnimation("transToFly");
				_animation.createAnimation("fly", new SEL("flyAnimChanged"));
				_animation.createAnimation("transFromFly");
				_animation.createAnimation("idle", new SEL("idleAnimChanged"));
			}
			_animation.createAnimation("fall");
			_animation.createAnimation("landing", true);
			_animation.createAnimation("push", true, new SEL("pushAnimChanged"));
			_animation.createAnimation("switch");
			_animation.createAnimation("slide", new SEL("slideAnimChanged"));
			_animation.createAnimation("bike");
			// The morph set exists only when the suffix is empty, which matters because idle() and
			// restartFromCheckpoint play "morph".
			if (suffix.isEqualToString("")) {
				_animation.createAnimation("morph");
				_animation.createAnimation("morphIdle");
				_animation.createAnimation("morphToRun");
			}
			addChild(_animation);
			_isFreeFalling = false;
			resetVerticalSpeed();
			// Setting both timers to 10 puts them far outside land()'s 0.5 window, so no request
			// is pending at start.
			_lastSwitchRequestTime = _lastShootRequestTime = 10f;
			this._playerId = playerId;
			// The start speed is a new Speed built from the caller's values, so later changes to
			// _speed leave the restart values intact; _speed itself retains the caller's object.
			_startSpeed = (Speed)new Speed().initWithBaseSpeed(speed.baseSpeed, speed.accel);
			_speed = speed.retain();
			// Seeded from the initial speed so the first updateSpeedRelatedValues does not see a
			// false fast/slow change.
			_wasFastInPreviousFrame = isCurrentSpeedFast();
			_pursuitGuy = null;
			createSonicBoom();
			_isTinted = false;
			_isMultiplayer = isMultiplayer;
			_checkPointId = -1;
			_dustOffAngle = 0f;
			// -1 lets an accelerator at any x above it boost on first contact.
			_lastAcceleratorX = -1f;
			_prevBlockType = EObjectType.kObjectInvalid;
			_accelStart = false;
		}
		return this;
	}

	public virtual Object initWithId(Players playerId, Speed speed) {
		return initWithId(playerId, speed, false);
	}

	/// <summary>
	/// Releases the objects created or retained in init; the sonic boom is guarded because it may
	/// not exist.
	/// </summary>
	public override void dealloc() {
		_animation.release();
		_startSpeed.release();
		_speed.release();
		_polygon.release();
		if (_sonicBoom != null) {
			_sonicBoom.release();
		}
		base.dealloc();
	}

	/// <summary>
	/// These flags only describe the current step, because backupPosition clears them.
	/// </summary>
	public bool isAdjusted(CollisionOrientation orientation) {
		if (orientation == CollisionOrientation.kVerticalCollision) {
			return _isVerticallyAdjusted;
		} else if (orientation == CollisionOrientation.kHorizontalCollision) {
			return _isHorizontallyAdjusted;
		}
		return false;
	}

	/// <summary>
	/// Moves one axis by speed times dt and returns the offset from the backed-up position. After
	/// both axes are called, the result covers the whole step.
	/// </summary>
	public virtual CGPoint updatePositionWithOrientation(CollisionOrientation orientation, float dt) {
		if (orientation == CollisionOrientation.kVerticalCollision) {
			// Example: a y speed of 600 and dt 0.02 give an increment of 12. Gravity down
			// subtracts it from y and gravity up adds it.
			float increment = _speed.getSpeed().y * dt;
			float newY = 0;
			Controller controller = Manager.sharedManager().controller;
			
			// Only in act 1 at checkpoint 8 is the vertical step enlarged by 4%, so 12 becomes
			// 12.48.
			if (controller != null && controller.currentAct == 1 && controller.checkpointNum == 8) {
				increment *= 1.04f;
			}
			
			if (_gravity == Gravity.kGravityDown) {
				newY = position_.y - increment;
			} else if (_gravity == Gravity.kGravityUp) {
				newY = position_.y + increment;
			}
			setPosition(new CGPoint(position_.x, newY));
		} else if (orientation == CollisionOrientation.kHorizontalCollision) {
			float newX = Speed.calcSpeedf(position_.x, _speed.getSpeed().x, dt);
			setPosition(new CGPoint(newX, position_.y));
		}
		return ccpSub(position_, _prevPosition);
	}

	/// <summary>
	/// Must run before a step's movement and collision calls, since later checks rely on both the
	/// saved position and the cleared states.
	/// </summary>
	public  void backupPosition() {
		_prevPosition = position_;
		_prevHCollisionState = _horizontalCollisionState;
		_prevVCollisionState = _verticalCollisionState;
		_horizontalCollisionState = CollisionState.kNotColliding;
		_verticalCollisionState = CollisionState.kNotColliding;
		_isHorizontallyAdjusted = false;
		_isVerticallyAdjusted = false;
		_isHorizontallyAdjustedByPlayer = false;
		_isVerticallyAdjustedByPlayer = false;
	}
	
	/// <summary>
	/// During slowdown the gap shrinks with the rate, so a rate of 0.5 gives a 0.5-unit gap.
	/// </summary>
	public float incrementToPositionOffset() {
		bool isSlowDown = Manager.sharedManager().controller.isSlowdown();
		if (isSlowDown) {
			return INCREMENT_TO_POSITION_OFFSET
				* Manager.sharedManager().controller.slowdown.slowdownRate;
		} else {
			return INCREMENT_TO_POSITION_OFFSET;
		}
	}

	/// <summary>
	/// Computes a position just outside the block and offers it to applyNewPositionAdjustment with
	/// walls=true. Under downward gravity, y = block top + the player's half height + gap: a top of
	/// 100 with half height 16 gives 117. Horizontally the player is always placed left of the
	/// block's left edge.
	/// </summary>
	public void adjustToWall(ColliderBlock b, CollisionOrientation orientation) {
		float newX = 0f;
		float newY = 0f;
		float increment = incrementToPositionOffset();
		bool adjust = true;
		if (orientation == CollisionOrientation.kVerticalCollision) {
			newX = position_.x;
			if (_gravity == Gravity.kGravityUp) {
				newY = b.polygon.bottom - _polygon.top - increment;
			} else if (_gravity == Gravity.kGravityDown) {
				newY = b.polygon.top + _polygon.top + increment;
			} else {
				adjust = false;
			}
		} else if (orientation == CollisionOrientation.kHorizontalCollision) {
			newY = position_.y;
			newX = b.polygon.left - _polygon.right - increment;
		} else {
			adjust = false;
		}
		if (adjust) {
			applyNewPositionAdjustment(new CGPoint(newX, newY), orientation,
				true);
		}
	}

	/// <summary>
	/// Marks the axis as adjusted, including the ByPlayer flag, without moving the player.
	/// </summary>
	public void setAdjustedInOrientation(CollisionOrientation orientation) {
		if (orientation == CollisionOrientation.kVerticalCollision) {
			_isVerticallyAdjusted = true;
			_isVerticallyAdjustedByPlayer = true;
		} else {
			_isHorizontallyAdjusted = true;
			_isHorizontallyAdjustedByPlayer = true;
		}
	}

	/// <summary>
	/// Marks the axis as adjusted even when the target is rejected, and accepts it only if it lies
	/// on the path travelled this step. Example with downward gravity: previous y 130, current 110
	/// and gap 1 accept any y from 111 to 131, so 117 moves the player and 100 does not.
	/// </summary>
	public bool applyNewPositionAdjustment(CGPoint pos, CollisionOrientation orientation, bool walls) {
		bool result = false;
		float x = pos.x;
		float y = pos.y;
		float increment = incrementToPositionOffset();
		
		// check the orientation
		if (orientation == CollisionOrientation.kVerticalCollision) {
			_isVerticallyAdjusted = true;
			_isVerticallyAdjustedByPlayer = !walls;
		
			// and adjust the position accordingly to the gravity
			if (_gravity == Gravity.kGravityUp) {
				if (y >= (_prevPosition.y - increment)
					&& y <= (position_.y - increment)) {
					result = true;
				}
			} else if (y >= (position_.y + increment)
				&& y <= (_prevPosition.y + increment)) {
				result = true;
			}

			// An accepted vertical snap restores the base y speed and sets _isFreeFalling.
			if (result) {
				resetVerticalSpeed();
				_isFreeFalling = true;
			}
		} else {
			// horizontal orientation
			_isHorizontallyAdjusted = true;
			// The horizontal window runs from the previous x minus the gap up to the current x.
			_isHorizontallyAdjustedByPlayer = !walls;
			if (x >= (_prevPosition.x - increment) && x <= position_.x) {
				result = true;
			}
		}
		if (result) {
			setPosition(new CGPoint(x, y));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps 0 to 3 to colour names; any other id gives an empty string.
	/// </summary>
	public String playerIdToNSString(int playerId) {
		int index = playerId;
		switch (index) {
		case 0:	return "Red";
		case 1:	return "Green";
		case 2:	return "Blue";
		case 3:	return "White";
		}
		return "";
	}

	/// <summary>
	/// Stacks or lines up two players edge to edge, always with walls=false so the ByPlayer flags
	/// get set.
	/// </summary>
	public void adjustToPlayer(Player p, CollisionOrientation orientation) {
		if (orientation == CollisionOrientation.kVerticalCollision) {
			// When this player's y is smaller than p's, it is placed one polygon height below p,
			// otherwise above. The distance is top minus p's bottom, 16 - (-16) = 32 for half size
			// 16.
			bool isAbove = position_.y < p.position.y;
			float distance = polygon.top - p.polygon.bottom;
			float newY = p.position.y + (isAbove ? -1f : 1f) * distance;
			float newX = position_.x;
			applyNewPositionAdjustment(new CGPoint(newX, newY),
				orientation, false);
		} else if (orientation == CollisionOrientation.kHorizontalCollision) {
			bool isRight = position_.x > p.position.x;
			// Whichever player is further left is the one moved, to one combined half-width pair
			// left of the other player's x.
			if (isRight) {
				float newX = position_.x
					- p.polygon.right - _polygon.right + 0f;
				float newY = p.position.y;
				p.applyNewPositionAdjustment(new CGPoint(newX, newY),
					orientation, false);
			} else {
				float newX = p.position.x - p.polygon.right - _polygon.right
					+ 0f;
				float newY = position_.y;
				applyNewPositionAdjustment(new CGPoint(newX, newY),
					orientation, false);
			}
		}
	}
	
	/// <summary>
	/// Tests sample points on p's facing edge, shifted into this player's local space, against this
	/// player's polygon. Coordinates are truncated to int.
	/// </summary>
	public bool collidesWithPlayer(Player p, CollisionOrientation orientation) {
		CollisionPoly otherPoly = p.polygon;
		bool result;
		CGPoint otherScreenPosition = ccpSub(p.position, position_);
		if (orientation == CollisionOrientation.kVerticalCollision) {
			// When p is higher, three points along p's bottom edge are probed 1 unit further down;
			// otherwise points on its top edge are probed 1 unit up. This way squares that only
			// touch still count.
			if (otherScreenPosition.y > 0) {
				result = _polygon.convexIsPointInside(new CGPoint((int)(otherPoly.left
                    + otherScreenPosition.x),
                    (int)(otherPoly.bottom + otherScreenPosition.y + 1f)));
				result |= _polygon.convexIsPointInside(new CGPoint(
                    (int)((otherPoly.left + otherPoly.right) / 2 + otherScreenPosition.x),
                    (int)(otherPoly.bottom + otherScreenPosition.y + 1f)));
				result |= _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.right + otherScreenPosition.x),
                    (int)(otherPoly.bottom + otherScreenPosition.y + 1f)));
			} else {
				result = _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.left + otherScreenPosition.x),
                    (int)(otherPoly.top + otherScreenPosition.y - 1f)));
				result |= _polygon.convexIsPointInside(new CGPoint(
                    (int)((otherPoly.left + otherPoly.right) / 2 + otherScreenPosition.x),
                    (int)(otherPoly.top + otherScreenPosition.y - 1f)));
				result |= _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.right + otherScreenPosition.x),
                    (int)(otherPoly.top + otherScreenPosition.y - 1f)));
			}
			// The vertical result is merged with |= into both players' states rather than
			// assigned.
			_verticalCollisionState |= result ? CollisionState.kColliding : CollisionState.kNotColliding;
			p.vCollisionState |= result ? CollisionState.kColliding : CollisionState.kNotColliding;
			return result;
		} else if (orientation == CollisionOrientation.kHorizontalCollision) {
			// The horizontal case probes p's right edge at bottom, middle and top, and flags only
			// p.
			result = _polygon.convexIsPointInside(new CGPoint(
                (int)(otherPoly.right + otherScreenPosition.x),
                (int)(otherPoly.bottom + otherScreenPosition.y)));
			result |= _polygon.convexIsPointInside(new CGPoint(
                (int)(otherPoly.right + otherScreenPosition.x),
                (int)((otherPoly.bottom + otherPoly.top) / 2 + otherScreenPosition.y)));
			result |= _polygon.convexIsPointInside(new CGPoint(
                (int)(otherPoly.right + otherScreenPosition.x),
                (int)(otherPoly.top + otherScreenPosition.y)));
			p.hCollisionState |= result ? CollisionState.kColliding : CollisionState.kNotColliding;
			return result;
		}
		return false;
	}
	
	/// <summary>
	/// Clearing _accelStart lets the next accelerator contact play the trigger sound and start a
	/// new loop.
	/// </summary>
	public void stopAcceleratorSound() {
		if (_accelSoundLoop != null) {
			if (_accelSoundLoop != null) {
				_accelSoundLoop.stop();
			}
			_accelSoundLoop = null;
		}
		_accelStart = false;
	}
	
	/// <summary>
	/// Applies block-specific effects to a detected hit and returns the possibly changed result.
	/// Accelerators keep blocking and add a speed boost, while checkpoint triggers fire and then
	/// report no collision.
	/// </summary>
	public  bool performSpecialCollisionActionsWithBlock(ColliderBlock block, bool result, CollisionOrientation orientation) {
		EObjectType blockObjectType = block.objectType;
		if (result) {
			if (block.objectType == EObjectType.kObjectAccelerator) {
				
				// create looped sound
				if (!_accelStart && orientation == CollisionOrientation.kVerticalCollision) {
					// The trigger sound and loop start only on vertical contact and only once
					// until stopAcceleratorSound runs, which tick calls whenever the player is not
					// standing on something.
					playSound("gs_accel_trigger.mp3");
					_accelSoundLoop = playAndReturnLoopedSound("gs_accel.mp3");
					_accelStart = true;
				}
				if (block.screenPosition.x > _lastAcceleratorX) {
					// The speed at the block's left edge is integrated from the last speed-change
					// anchor. The boost is added to it, and the anchor moves to this edge so later
					// integration starts from the boosted speed.
					float left = block.polygon.left - polygon.right;
					float currentSpeed = Utils.calcSpeedAtX(left,
						_xPosOfLastSpeedChange, _xSpeedOfLastSpeedChange,
						_speed.accel.x);
					float acceleratorBoost = Utils
						.calcAcceleratorBoost(currentSpeed);
					_speed.baseSpeed = new CGPoint(currentSpeed
						+ acceleratorBoost, _speed.baseSpeed.y);
					_xPosOfLastSpeedChange = left;
					_xSpeedOfLastSpeedChange = _speed.baseSpeed.x;
					_lastAcceleratorX = block.screenPosition.x + 1f;
				}
			} else {
				// Touching any non-accelerator block ends a playing accelerator loop.
				if (_accelSoundLoop != null && _accelSoundLoop.state == SoundState.kSoundStatePlaying) {
					stopAcceleratorSound();
				}
				if (block.collisionType == CollisionType.kTriggerBlock && block.objectType == EObjectType.kObjectCheckpointTrigger) {
					CheckpointNode c = ((CheckpointNode) block.userData);
					Checkpoint cp = c.checkPoint;
					// Each checkpoint fires once per player, and the speed anchor is reset to its
					// edge.
					if (!cp.isTriggered(this)) {
						cp.triggerCheckpointForPlayer(this);
						_xPosOfLastSpeedChange = block.polygon.left - polygon.right;
						_xSpeedOfLastSpeedChange = _speed.baseSpeed.x;
					}
					// Trigger blocks never block movement, whether or not they just fired.
					result = false;
				}
			}
		}
		_prevBlockType = blockObjectType;
		return result;
	}
	
	/// <summary>
	/// Tests the block's corners in the player's local space. Under upward gravity the bottom
	/// corners are used, but only if the block allows downward adjustment; under downward gravity
	/// the top corners are used, if upward adjustment is allowed. Horizontally the left corners are
	/// used, if horizontal adjustment is allowed. The special actions can then change the result
	/// before it is merged into the state.
	/// </summary>
	public  bool collidesWith(ColliderBlock block, CollisionOrientation orientation) {
		CollisionPoly otherPoly = block.polygon;
		bool result;
		if (orientation == CollisionOrientation.kVerticalCollision) {
			if (_gravity == Gravity.kGravityUp && (block.restrictions & AdjustmentRestrictions.kAllowVerticalDownwardAdjustment) == AdjustmentRestrictions.kAllowVerticalDownwardAdjustment) {
				result = _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.left - position_.x),
                    (int)(otherPoly.bottom - position_.y)));
				result |= _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.right - position_.x),
                    (int)(otherPoly.bottom - position_.y)));
			} else if (_gravity == Gravity.kGravityDown
					&& (block.restrictions & AdjustmentRestrictions.kAllowVerticalUpwardAdjustment) == AdjustmentRestrictions.kAllowVerticalUpwardAdjustment) {
				result = _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.left - position_.x),
                    (int)(otherPoly.top - position_.y)));
				result |= _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.right - position_.x),
                    (int)(otherPoly.top - position_.y)));
			} else {
				result = false;
			}
			result = performSpecialCollisionActionsWithBlock(block, result, orientation);
			_verticalCollisionState |= result ? CollisionState.kColliding : CollisionState.kNotColliding;
			return result;
		} else if (orientation == CollisionOrientation.kHorizontalCollision) {
			if ((block.restrictions & AdjustmentRestrictions.kAllowHorizontalAdjustment) == AdjustmentRestrictions.kAllowHorizontalAdjustment) {
				result = _polygon.convexIsPointInside(new CGPoint(
                    (int)(otherPoly.left - position_.x),
                    (int)(otherPoly.bottom - position_.y)))
					|| _polygon.convexIsPointInside(new CGPoint(
                        (int)(otherPoly.left - position_.x),
                        (int)(otherPoly.top - position_.y)));
			} else {
				result = false;
			}
			result = performSpecialCollisionActionsWithBlock(block, result, orientation);
			_horizontalCollisionState |= result ? CollisionState.kColliding
					: CollisionState.kNotColliding;
			return result;
		}
		return false;
	}

	/// <summary>
	/// State machine driven by this step's collision results. Falling or flipping lands on a
	/// vertical snap, slides on a block contact during "fall" and falls again on losing a wall.
	/// Running or landing falls on losing the floor and pushes on a wall. Pushing runs again once
	/// the wall is gone, and other states are untouched.
	/// </summary>
	public virtual void checkCollisionTransitionsWithOrientation(CollisionOrientation orientation) {
		switch (_playerState) {
		case PlayerState.kStateFalling:
		case PlayerState.kStateFlipping:
			if (orientation == CollisionOrientation.kVerticalCollision && _isVerticallyAdjusted) {
				land();
			}
			if (orientation == CollisionOrientation.kHorizontalCollision) {
				if (_horizontalCollisionState == CollisionState.kColliding && !_isHorizontallyAdjustedByPlayer && 
					_animation.currentAnimation.definition.name.isEqualToString("fall"))
				{
					slide();
				}
				if (_prevHCollisionState == CollisionState.kColliding && _horizontalCollisionState == CollisionState.kNotColliding) {
					fall();
				}
			}
			break;
		case PlayerState.kStateRunning:
		case PlayerState.kStateLanding:
			if (orientation == CollisionOrientation.kVerticalCollision) {
				if (_prevVCollisionState == CollisionState.kColliding && _verticalCollisionState == CollisionState.kNotColliding) {
					fall();
				}
			} else {
				if (_horizontalCollisionState == CollisionState.kColliding) {
					push();
				}
			}
			break;
		case PlayerState.kStatePushing:
			if (orientation == CollisionOrientation.kHorizontalCollision && _prevHCollisionState == CollisionState.kColliding
					&& _horizontalCollisionState == CollisionState.kNotColliding) {
				run();
			}
			break;
		}
	}

	/// <summary>
	/// The base version only plays the named animation.
	/// </summary>
	public virtual void changeAnimation(String animName, bool flipY) {
		_animation.playAnimation(animName);
	}

	/// <summary>
	/// Chooses runFast or run from the speed flag kept by updateSpeedRelatedValues.
	/// </summary>
	public void run() {
		if (_wasFastInPreviousFrame) {
			changeAnimation("runFast", false);
		} else {
			changeAnimation("run", false);
		}
		_playerState = PlayerState.kStateRunning;
	}
	
	/// <summary>
	/// Plays the morph animation, whose finish chains to morphIdle or morphToRun in
	/// animationFinished.
	/// </summary>
	public void idle() {
		if (_allowPlaySounds) {
			playSound("gs_morph.mp3");
		}
		changeAnimation("morph", false);
		_playerState = PlayerState.kStateIdle;
	}

	public void fall() {
		changeAnimation("fall", false);
		_playerState = PlayerState.kStateFalling;
	}

	/// <summary>
	/// Standing on another player plays transToFly, anything else plays landing. A switch pressed
	/// up to 0.5 s before touchdown inverts at once, so a timer of 0.3 flips now. Otherwise a
	/// buffered shoot fires.
	/// </summary>
	public void land() {
		playSound("gs_land.mp3");
		if(_isVerticallyAdjustedByPlayer) {
			changeAnimation("transToFly", false);
		}else {
			changeAnimation("landing", false);
		}
		_playerState = PlayerState.kStateLanding;
		if (_lastSwitchRequestTime < 0.5f) {
			invertGravity();
		} else if (_lastShootRequestTime < 0.5f) {
			requestShoot();
		}
	}

	/// <summary>
	/// tick calls this every frame while pushing. When pressed by a player and moving less than 0.1
	/// per step, the idle loop sound starts only on entering idle; a player that is still moving
	/// shows run.
	/// </summary>
	public void push() {
		if (_isHorizontallyAdjustedByPlayer) {
			if (position_.x - _prevPosition.x < 0.1f) {
				if (!_animation.currentAnimation.definition.name.isEqualToString("idle"))
				{
					playLoopedSound("gs_idle.mp3");
				}
				changeAnimation("idle", false);
			} else {
				changeAnimation("run", false);
			}
		} else {
			changeAnimation("push", false);
		}
		_playerState = PlayerState.kStatePushing;
	}

	/// <summary>
	/// Ignored while idle, so the morph animation is not interrupted.
	/// </summary>
	public  void flip() {
		if (_playerState != PlayerState.kStateIdle) {
			changeAnimation("switch", true);
			_playerState = PlayerState.kStateFlipping;
		}
	}

	/// <summary>
	/// The angle is kept for the dustOff animation, and the sprite rotation and flip are reset so
	/// die plays upright.
	/// </summary>
	public virtual void dieWithOrientation(float angle) {
		if (_accelSoundLoop != null) {
			_accelSoundLoop.stopSound();
		}
		if (_animationSoundLoop != null) {
			_animationSoundLoop.stopSound();
		}
		Manager.sharedManager().controller.clearEffects();
		changeAnimation("die", false);
		_dustOffAngle = angle;
		_animation.sprite.rotation = 0f;
		_animation.sprite.flipX = false;
		_playerState = PlayerState.kStateDying;
	}
	
	public void slide() {		
		playLoopedSound("gs_slide.mp3");
		changeAnimation("slide", true);
	}

	/// <summary>
	/// Passes the node's own position and current gravity. When called from invertGravity, that is
	/// the gravity before the toggle.
	/// </summary>
	public virtual void notifyGravityChangeWithPos(CGPoint pos, Gravity gravity) {
		if (Manager.sharedManager().controller == null) {
			return;
		}
		Manager.sharedManager().controller.notifyInvertWithPos(position_, _gravity);
	}

	public virtual void notifyTintChangeWithPos(CGPoint pos, float duration, bool fadeToBlack) {
		Manager.sharedManager().controller.notifyTintChange(pos, duration, fadeToBlack);
	}
	
	/// <summary>
	/// The puff and the notification run before the toggle and so see the old gravity.
	/// resetVerticalSpeed runs after it, so the sprite offset matches the new direction. The
	/// pending switch timer is cleared.
	/// </summary>
	public  void invertGravity() {
		playSound("gs_switch.mp3");
		flip();
		addGravityPuff();
		notifyGravityChangeWithPos(position_, _gravity);
		if (_gravity == Gravity.kGravityUp) {
			_gravity = Gravity.kGravityDown;
		} else {
			_gravity = Gravity.kGravityUp;
		}
		_animation.invertSprite();
		if (_sonicBoom != null) {
			_sonicBoom.invertSprite();
		}
		_isFreeFalling = false;
		resetVerticalSpeed();
		_lastSwitchRequestTime = 10f;
		sendPlayerSwitchGravityNotification();
	}

	/// <summary>
	/// Keeps the animation child at (0, _spriteOffset) relative to the node after every move.
	/// </summary>
	public override void setPosition(CGPoint pos) {
		base.setPosition(pos);
		_animation.setPosition(new CGPoint(0f, _spriteOffset));
	}

	/// <summary>
	/// Used to teleport: it also resets the y speed, clears the catch-up speed and moves the
	/// integration anchor to the new x.
	/// </summary>
	public void setPosition(CGPoint pos, float speedX) {
		setPosition(pos);
		_speed.baseSpeed = new CGPoint(speedX, global.PLAYER_BASE_SPEED_Y);
		_speed.catchUpSpeed = CGPoint.Zero;
		_xPosOfLastSpeedChange = position_.x;
		_xSpeedOfLastSpeedChange = _speed.baseSpeed.x;
		if (_sonicBoom != null) {
			_sonicBoom.forceOpacityFromSpeed(speedX * 800f);
		}
	}

	/// <summary>
	/// Inverts immediately when grounded. Otherwise it zeroes the timer, updateSpeedRelatedValues
	/// counts it up, and land() honours it while it is under 0.5.
	/// </summary>
	public virtual void requestInvert() {
		if (_isVerticallyAdjusted) {
			invertGravity();
		} else {
			_lastSwitchRequestTime = 0f;
		}
	}
	
	// Player AnimationTarget callbacks
	public virtual void animationFinished(Animation animation) {
		// Chains animations: switch goes to fall, landing to run, transToFly to fly with its loop,
		// and die to dustOff at the stored angle.
		if (animation.definition.name.isEqualToString("switch")) {
			_animation.playAnimation("fall");
		} else if (animation.definition.name.isEqualToString("landing")) {
			run();
		} else if (animation.definition.name.isEqualToString("transToFly")) {
			playLoopedSound("gs_fly.mp3");
			_animation.playAnimation("fly");
		} else if (animation.definition.name.isEqualToString("die")) {
			_animation.sprite.rotation = _dustOffAngle;
			_animation.playAnimation("dustOff");
		} else if (animation.definition.name.isEqualToString("dustOff")) {
			// Sets the flag directly instead of calling setIsDead, so that method's sound stop and
			// notification do not run here; the loader is told instead.
			visible_ = (false);
			_isDead = (true);
			Manager.sharedManager().controller.loader.notifyPlayerDeath(this);
		} else if (animation.definition.name.isEqualToString("morph")) {
			// After morph, the player waits in morphIdle during the multiplayer tutorial state;
			// otherwise morphToRun plays, and its finish sets the level running.
			if (Manager.sharedManager().controller.levelState ==
				LevelState.kLevelStateWaitMPTutorial) {
				_animation.playAnimation("morphIdle");
			} else {
				_animation.playAnimation ("morphToRun");
			}
		} else if (animation.definition.name.isEqualToString("morphToRun")) {
			Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateRunning);
		} else if (animation.definition.name.isEqualToString("turnAround")) {
			Manager.sharedManager().controller.yellowIsReadyToShoot();
		}
	}

	/// <summary>
	/// In single player, a fast/slow change while running restarts run() to swap the animation. The
	/// request timers also advance here.
	/// </summary>
	public void updateSpeedRelatedValues(float delta) {
		bool currSpeedFast = isCurrentSpeedFast();
		if (_playerState == PlayerState.kStateRunning && !_isMultiplayer && currSpeedFast != _wasFastInPreviousFrame) {
			_wasFastInPreviousFrame = currSpeedFast;
			run();
		}
		_wasFastInPreviousFrame = currSpeedFast;
		_lastSwitchRequestTime += delta;
		_lastShootRequestTime += delta;
		float currBaseSpeed = _speed.getSpeed().x;
		// Playback rate follows speed: 400 at iPadToLocal 1 gives a rate of 2.
		_animation.setSpeed(currBaseSpeed / 200f / Manager.sharedManager().configuration.iPadToLocal);
	}

	/// <summary>
	/// Per-frame update; speed, switch rotation and the sonic boom update only while the level is
	/// running.
	/// </summary>
	public virtual void tick(float delta) {
		if (_playerState == PlayerState.kStatePushing) {
			push();
		}
		if (!_isVerticallyAdjusted) {
			stopAcceleratorSound();
		}
		_animation.tick(delta);
		if (Manager.sharedManager().controller.levelState == LevelState.kLevelStateRunning) {
			// The y acceleration is zeroed before the controller computes the new speed.
			_speed.accel = new CGPoint(_speed.accel.x, 0f);
			_speed = Manager.sharedManager().controller.calculateNewPlayerSpeed(_speed, delta, this);
			updateSpeedRelatedValues(delta);
			if (!_animation.currentAnimation.definition.name.isEqualToString("switch")) {
				_animation.sprite.rotation = 0f;
				_animation.sprite.flipX = false;
			} else {
				// During the switch animation the sprite turns from 180 to 360 degrees over its
				// loop time, negated under downward gravity, so halfway through down it is -270.
				float rot = Utils.lerp(180f, 360f, _animation.currentAnimation.elapsedTime / _animation.currentAnimation.loopTime);
				if (gravity == Gravity.kGravityDown) {
					rot = -rot;
				}
				_animation.sprite.rotation = rot;
				_animation.sprite.flipX = true;
			}
			if (_sonicBoom != null) {
				// The sonic boom receives this step's movement and the x speed normalised by
				// iPadToLocal.
				_sonicBoom.setPrevPosition(prevPosition, position_,
					_speed.getSpeed().x / Manager.sharedManager().configuration.iPadToLocal, _spriteOffset);
				_sonicBoom.tick(delta);
			}
		}
	}

	// Endless methods
	public void setStartingPosition(CGPoint pos, CGPoint baseSpeed, Gravity grav) {
		// Writes the same base speed into both the start and the current Speed objects and resets
		// the speed anchor.
		this._startingPosition = pos;
		_startSpeed.baseSpeed = baseSpeed;
		_speed.baseSpeed = baseSpeed;
		_startGravity = grav;
		_xPosOfLastSpeedChange = pos.x;
		_xSpeedOfLastSpeedChange = baseSpeed.x;
		if (_sonicBoom != null) {
			_sonicBoom.forceOpacityFromSpeed(baseSpeed.x);
			_sonicBoom.resetRotation();
		}
	}

	/// <summary>
	/// Stops loops, revives and shows the player, and replays morph via idle(). The sprite flips
	/// back only if gravity differs from the start gravity. Timers, speed, position and accelerator
	/// memory are reset, the checkpoint tint is restored, and the start position is returned.
	/// </summary>
	public virtual CGPoint restartFromCheckpoint() {
		if (_accelSoundLoop != null) {
			_accelSoundLoop.stopSound();
		}
		if (_animationSoundLoop != null) {
			_animationSoundLoop.stopSound();
		}
		_animation.sprite.rotation = 0f;
		_isDead = false;
		visible_ = true;
		idle();
		if (_gravity != _startGravity) {
			_animation.invertSprite();
			_gravity = _startGravity;
		}
		_isFreeFalling = false;
		_lastSwitchRequestTime = _lastShootRequestTime = 10f;
		// Runs after gravity is restored so the sprite offset matches the start direction.
		resetVerticalSpeed();
		setPosition(_startingPosition, _startSpeed.baseSpeed.x);
		_wasFastInPreviousFrame = isCurrentSpeedFast();
		_animation.sprite.rotation = 0f;
		_animation.sprite.flipX = false;
		if (_wasTintedInCheckpoint) {
			// Grey 50 matches the fade-to-black target used by tintWithDuration.
			_animation.sprite.color = new ccColor3B(50, 50, 50);
		}
		else {
			_animation.sprite.color = ccColor3B.ccWHITE;
		}
		_isTinted = _wasTintedInCheckpoint;
		_lastAcceleratorX = -1f;
		return _startingPosition;
	}

	/// <summary>
	/// Snapshot that restartFromCheckpoint uses to restore the tint.
	/// </summary>
	public virtual void storeCheckpointData() {
		_wasTintedInCheckpoint = _isTinted;
	}

	/// <summary>
	/// Reads StartSpeedX and GravityDown from the spawn parameters; x speed is scaled by
	/// iPadToLocal, so 300 at 0.5 becomes 150. The checkpoint tint is cleared before restarting.
	/// </summary>
	public void restartFromSpawnPoint(EntityInfo spawnPoint) {
		float xSpeed = spawnPoint.parameters.objectForKey("StartSpeedX").floatValue();
		bool isGravityDown = spawnPoint.parameters.objectForKey("GravityDown").boolValue();
		_startSpeed.baseSpeed = new CGPoint(xSpeed * Manager.sharedManager().configuration.iPadToLocal * 1f, _startSpeed.baseSpeed.y);
		_startingPosition = spawnPoint.screenPosition;
		_startGravity = isGravityDown ? Gravity.kGravityDown : Gravity.kGravityUp;
		_wasTintedInCheckpoint = false;
		restartFromCheckpoint();
	}

	/// <summary>
	/// The puff sits 25 scaled units above the player and turned under upward gravity, or below and
	/// unturned under downward gravity, using the gravity at call time.
	/// </summary>
	public void addGravityPuff() {
		bool turn = true;
		CGPoint offsetPosition;
		if (_gravity == Gravity.kGravityUp) {
			offsetPosition = new CGPoint(0f, 25f * Manager.sharedManager().configuration.iPadToLocal);
		} else {
			offsetPosition = new CGPoint(0f, -25 * Manager.sharedManager().configuration.iPadToLocal);
			turn = false;
		}
		if (Manager.sharedManager().controller != null) {
			Manager.sharedManager().controller.addFx("puff", ccpAdd(position_, offsetPosition), turn);
		}
	}

	/// <summary>
	/// Toggles _isTinted whichever colour is chosen, runs the tint on the sprite and tells the
	/// controller.
	/// </summary>
	public  void tintWithDuration(float duration, bool fadeToBlack) {
		CCFiniteTimeAction blackAction;
		if (fadeToBlack) {
			blackAction = CCTintTo.actionWithDuration(duration, 50, 50, 50);
		} else {
			blackAction = CCTintTo.actionWithDuration(duration, 255, 255, 255);
		}
		_isTinted = !_isTinted;
		_animation.sprite.runAction(blackAction);
		notifyTintChangeWithPos(base.position, duration, fadeToBlack);
	}

	/// <summary>
	/// Queues a pursuit guy creation request at the current position with the controller.
	/// </summary>
	public void createNewPGRequestWithValidPos() {
		PGCreateRequest request = ((PGCreateRequest) new PGCreateRequest().initWithPos(position_, this));
		Manager.sharedManager().controller.addPursuitGuyCreationRequest(request);
	}
	

	/// <summary>
	/// Nothing is posted under the multiplayer loader. In the full version the endless loader gets
	/// "playerDeathEndless", and every other case gets "playerDeath".
	/// </summary>
	virtual public void sendPlayerDeathNotification() {
		if (!Manager.sharedManager().controller.loader.isKindOfClass(typeof(MultiPlayerLevelLoader))) {
			if (Utils.isFull()) {
				if (Manager.sharedManager().controller.loader.isKindOfClass(typeof(EndlessLevelLoader))) {
					NSNotificationCenter.defaultCenter().postNotificationName("playerDeathEndless", this);
				} else {
					NSNotificationCenter.defaultCenter().postNotificationName("playerDeath", this);
				}
			} else {
				NSNotificationCenter.defaultCenter().postNotificationName("playerDeath", this);
			}
			GameMode mode = Manager.sharedManager().controller.gameMode;
			string gameMode = Utils.gameModeToString(mode);
			NSArray keys = NSArray.arrayWithObjects("gameMode", "checkpoint", "act", null);
			NSArray values = NSArray.arrayWithObjects(gameMode, NSNumber.numberWithInt(
				Manager.sharedManager().controller.checkpointNum).stringValue(),
				NSNumber.numberWithInt(Manager.sharedManager().controller.currentAct)
					.stringValue(), null);
			NSDictionary userInfo = NSDictionary.dictionaryWithObjects(values, keys);
		}
	}

	/// <summary>
	/// Skipped when there is no controller or under the multiplayer loader.
	/// </summary>
	virtual public void sendPlayerSwitchGravityNotification() {
		if (Manager.sharedManager().controller == null) {
			return;
		}
		if (!Manager.sharedManager().controller.loader.isKindOfClass(typeof(MultiPlayerLevelLoader))) {
			NSNotificationCenter.defaultCenter().postNotificationName("playerGravitySwitch", this);
		}
	}
	
	virtual public void playSound(string soundName) {
		SoundManager.sharedManager().playSound(soundName);
	}

	/// <summary>
	/// Keeps the returned source so death, restart, pause and the *AnimChanged callbacks can stop
	/// it.
	/// </summary>
	virtual public void playLoopedSound(string soundName) {
		_animationSoundLoop = SoundManager.sharedManager().playSound(soundName);
	}
	
	/// <summary>
	/// The caller keeps the source; the accelerator loop is held in _accelSoundLoop.
	/// </summary>
	virtual public SoundSource playAndReturnLoopedSound(string soundName) {
		return SoundManager.sharedManager().playSound(soundName);
	}
	
	public void stopLoopedAnimSound() {
		if (_animationSoundLoop != null) {
			_animationSoundLoop.stop();
		}
	}
	
	/// <summary>
	/// Named in init as the change callback for fly; push, slide and idle use the callbacks below
	/// the same way.
	/// </summary>
	public void flyAnimChanged() {
		stopLoopedAnimSound();
	}
	
	public void pushAnimChanged() {
		stopLoopedAnimSound();
	}
	
	public void slideAnimChanged() {
		stopLoopedAnimSound();
	}
	
	public void idleAnimChanged() {
		stopLoopedAnimSound();
	}
	
	/// <summary>
	/// Stops both the accelerator loop and the animation loop.
	/// </summary>
	public void pause() {
		if (_accelSoundLoop != null) {
			_accelSoundLoop.stop();
		}
		if (_animationSoundLoop != null) {
			_animationSoundLoop.stop();
		}
	}
	
	public void unpause() {
	}
	
	// Multiplayer
	
	public void shoot() {
		// Clears the pending shoot timer before the bullet is created at the current position.
		_lastShootRequestTime = 10f;
		Manager.sharedManager().controller.createBulletAtPos(position_);
	}
	
	public void requestShoot() {
		// Fires only when grounded, allowed by the controller and not dying. Otherwise the shot is
		// buffered for land(), which uses it only if no switch is pending.
		if (_isVerticallyAdjusted && Manager.sharedManager().controller.canShoot()
			&& _playerState != PlayerState.kStateDying) {
			shoot();
		} else {
			_lastShootRequestTime = 0f;
		}
	}
	
	public bool isInvincible() {
		return false;
	}

}
