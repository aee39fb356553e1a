/*
 * Plays a scripted ending as a state machine that tick advances. One player runs to a console, a
 * hologram and a sliding door release a second player, a row of pursuers is shot down with a ray,
 * and both players are beamed up before an end screen appears. Each tick adds dt times
 * _speedMultiplier to _elapsedTime, moves the level-anchored nodes with the back tile map, runs
 * the branch for _state, then ticks whichever players are flagged. Most states advance on
 * _elapsedTime thresholds, but kReachedControls, kBothRunning and kTurningAround have no exit in
 * tick; they wait for hologramFaded, setupPursuitGuys and turnedAround. setup must run before the
 * first tick because it creates the nodes, the sprite dictionary and both player references that
 * later steps use.
 */
using System;

public class Act2Rescue : InGameAnimation
{
    /// <summary>
    /// Must stay even. setupPursuitGuys builds two rows of half this count, the update loops walk
    /// leader and follower slots in pairs, and killPursuitGuys compares the number of death
    /// animations against it to decide when killing is finished.
    /// </summary>
    private const int TOTAL_PURSUIT_GUYS = 22;

	private const float FLASH_TO_INGAME_X_FIX = 299749.1f;
	/// <summary>
	/// Subtracted from the authored y of the released player's spawn point in setup, before the
	/// IPADTOLOCAL scaling.
	/// </summary>
	private const float FLASH_TO_INGAME_Y_FIX = 26f;
	/// <summary>
	/// Duration of the ray's scale-up in animateRay. kPGsDying also starts the ray fade once
	/// _elapsedTime passes this value, and resumes ticking the yellow player 0.25 later, at 1.35.
	/// </summary>
	private const float SCALE_DURATION = 1.1f;
	private const float SHIP_POS = 307840f;
	private const float SHIP_Y_FIX = 40f;
	/// <summary>
	/// End of the braking ramp. At 2.7 the blue player's horizontal speed is forced to zero and
	/// reachComputer starts. The literal 2.97 in kReachingControls equals this plus
	/// REACH_ANIM_DURATION.
	/// </summary>
	private const float TIME_TO_CONTROLS = 2.7f;
	/// <summary>
	/// Length, in scaled seconds, of both speed ramps to zero: the one in front of the console and
	/// the one on the bridge in kStoppedInBridge.
	/// </summary>
	private const float BRAKE_ANIM_DURATION = 0.2f;
	private const float REACH_ANIM_DURATION = 0.27f;
	/// <summary>
	/// Window after TIME_TO_RELEASE during which the released player has zero horizontal speed. At
	/// 4.9 + 0.6 = 5.5 its original speed is restored.
	/// </summary>
	private const float FALL_DURATION = 0.6f;
	/// <summary>
	/// Rate, in authored units per scaled second, at which _distanceToPlayers shrinks so the
	/// pursuers close in. A dt of 0.5 cuts the gap by 10 units times IPADTOLOCAL.
	/// </summary>
	private const float PURSUIT_GUY_SPEED = 20f;
	/// <summary>
	/// Compared against _elapsedTime counted from setupPursuitGuys, which resets it to zero.
	/// kStoppingEscape keeps counting from here to its own 9.85 threshold.
	/// </summary>
	private const float TIME_TO_CAM_KILL_STOP = 7.8f;
	private const float TIME_TO_CAM_MOVEMENT_END = 1f;
	private const float TIME_TO_SCREEN_EDGE = 2.05f;
	private const float TURN_AROUND_DURATION = 1.6f;
	private const float TIME_TO_SHOW_RAY = 0.15f;
	/// <summary>
	/// Delay after the ray appears before the scheduled kills start. _elapsedTime is not reset when
	/// the kills start, so kPGsDying subtracts this value back out for its ramp.
	/// </summary>
	private const float TIME_TO_DIE = 0.05f;
	private const float TIME_TO_CAM_STOP = 1.4f;
	private const float TIME_TO_ABDUCT = 2.25f;
	private const float TRAPPED_ANIM_DURATION = 0.5f;
	/// <summary>
	/// Used twice. It is the offset in the first braking ramp, where it equals the 2.5 run-out
	/// threshold so the ramp fraction starts near zero. It is also the threshold in kSuck that
	/// triggers the end info.
	/// </summary>
	private const float TIME_TO_SUCK = 2.5f;
	/// <summary>
	/// Authored x the camera pans to when the escape stops. It is scaled by IPADTOLOCAL like every
	/// other authored coordinate.
	/// </summary>
	private const float KILL_POS = 306047f;
	/// <summary>
	/// Serves as both the tint duration for the trapped sprites and the starting speed multiplier
	/// of the slow-motion ramp in kPGsDying.
	/// </summary>
	private const float TINT_DURATION = 0.3f;

	/// <summary>
	/// Current step of the sequence. tick switches on it, and hologramFaded and turnedAround also
	/// set it from action callbacks.
	/// </summary>
	private RescueState _state;

	/// <summary>
	/// Scaled by _speedMultiplier as it accumulates and reset to zero at many transitions. Each
	/// threshold in tick is therefore measured from the last reset, not from the start of the
	/// sequence.
	/// </summary>
	private float _elapsedTime;

	private Player _yellowPlayer;
	private Player _bluePlayer;

	/// <summary>
	/// The blue player's base speed captured in setup. Every ramp and restore uses it, so both
	/// players end up at the speed blue had on entry.
	/// </summary>
	private CGPoint _originalSpeed;
	/// <summary>
	/// Gates the player ticks at the end of tick. Clearing a flag freezes that player's update
	/// while the sequence drives it.
	/// </summary>
	private bool _tickBlue;
	private bool _tickYellow;

    /// <summary>
    /// _doorNode, _spriteNode and _podNode hold sprites placed in level coordinates. updateNodes
    /// moves all three to the back tile map's position every frame.
    /// </summary>
    private CCNode _doorNode;
	private CCNode _spriteNode;
	private CCNode _podNode;

	/// <summary>
	/// Starts under the door panels (z 2 against 5). changeDepth lifts it to z 6 partway through
	/// the door animation.
	/// </summary>
	private CCSprite _fakeDepth;
	private CCSprite _leftDoor;
	private CCSprite _rightDoor;

    /// <summary>
    /// Maps the lookup keys used by the animate methods to the hologram, pod and beam sprites.
    /// setupHologram creates it, so setupPod and setupBeam depend on setupHologram having run
    /// first.
    /// </summary>
    private NSMutableDictionary _nameToSprite;

    private Animator _doorAnimator; 
    private Animator _hologramAnimator;
    private Animator _podAnimator;
    private Animator _beamAnimator;

    /// <summary>
    /// One running animation shared by every live pursuer, so they all show the same frame.
    /// </summary>
    private Animation _pgRunAnim;

    /// <summary>
    /// Holds 22 sprites in interleaved order: even slot 2k is front-row guy k and odd slot 2k+1 is
    /// the guy that trails it.
    /// </summary>
    private NSArray _pursuitGuys;

    /// <summary>
    /// Grows by one per killPursuitGuys call. Entry i is guy i's death animation, so its count is
    /// also the number of slots, from 0 upward, that updatePursuitGuys no longer moves.
    /// </summary>
    private NSMutableArray _pursuitGuysDieAnims;
    /// <summary>
    /// Parallel to _pursuitGuysDieAnims. Each entry holds the last recorded elapsed time of that
    /// guy's death animation, which updateDeadPursuitGuys uses to spot the wrap that ends the
    /// death.
    /// </summary>
    private NSMutableArray _elapsedTimes;

    /// <summary>
    /// Horizontal gap between the yellow player and the nearest leader slot. It starts at half the
    /// screen width plus the blue player's polygon right edge and shrinks each update.
    /// </summary>
    private float _distanceToPlayers;

    /// <summary>
    /// Multiplies dt for the sequence clock, the player ticks and the pursuer updates.
    /// kTurningAround and kPGsDying ramp it to create slow motion.
    /// </summary>
    private float _speedMultiplier;

	private CCSprite _ray;
	private bool _rayHidden;

    /// <summary>
    /// Counts down from 22 to 0 as dead guys fade out in array order. kPGsDying waits for it to
    /// reach 0 before sending the players to the ship.
    /// </summary>
    private int _pursuitGuyKillIndex;

    /// <summary>
    /// Set once all 22 death animations exist. Until then the countdown in updateDeadPursuitGuys is
    /// held off.
    /// </summary>
    private bool _killingDone;

	private CCNode _beamNode;
	private CCSprite _yellowSprite;
	private CCSprite _blueSprite;
	private Animation _trappedBAnim;
	private Animation _trappedYAnim;

    /// <summary>
    /// Returns this even when base initialisation returns null; in that case the fields and sound
    /// calls are skipped.
    /// </summary>
    public override Object initWithName(string name, CGPoint spawnPoint)
    {
        if (base.initWithName(name, spawnPoint) != null)
        {
            _sequenceEnded = true;
            _speedMultiplier = 1.0f;

            // Fades out whatever music is playing before the ending sound starts, so the two do
            // not overlap.
            SoundManager.sharedManager().fadeOutCurrentMusic();
            SoundManager.sharedManager().playSound("gs_ending2.mp3");

        }
        return this;
    }


    /// <summary>
    /// Releases the objects this class created with init: the pursuer sprites, the shared run
    /// animation, each death animation and elapsed-time holder with their arrays, the four
    /// animators, the trapped animations and the dictionary.
    /// </summary>
    public override void dealloc()
    {
        base.dealloc();

        CCSprite pursuitGuy = null;
        // The pursuer count is fixed at 22 here rather than read from the array, matching the 22
        // sprites setupPursuitGuys always creates.
        for (int i = 0; _pursuitGuys != null && i < TOTAL_PURSUIT_GUYS; i++)
        {
            pursuitGuy = (CCSprite)_pursuitGuys.objectAtIndex(i);

            pursuitGuy.release();
        }

        _pursuitGuys.release();
        _pgRunAnim.release();

        for (int i = 0; _pursuitGuysDieAnims != null && i < _pursuitGuysDieAnims.count(); i++)
        {
            Animation pursuitGuyAnim = (Animation)_pursuitGuysDieAnims.objectAtIndex(i);
            pursuitGuyAnim.release();
        }

        _pursuitGuysDieAnims.release();

        for (int i = 0; _elapsedTimes != null && i < _elapsedTimes.count(); i++)
        {
            MutableFloat mutableFloat = (MutableFloat)_elapsedTimes.objectAtIndex(i);
            mutableFloat.release();
        }

        _elapsedTimes.release();

        _doorAnimator.release();
        _podAnimator.release();
        _hologramAnimator.release();
        _beamAnimator.release();

        _trappedBAnim.release();
        _trappedYAnim.release();

        _nameToSprite.release();
    }

    /// <summary>
    /// Loads the door animations and builds the door node with the fake depth panel and two door
    /// halves. Every sprite uses a top-left anchor, so the positions are top-left corners in
    /// authored level coordinates.
    /// </summary>
    public void setupSlidingDoor()
    {
        _doorAnimator = (Animator) new Animator().initAnimationsFromFile("rescue.plist");

        CCSpriteFrame spriteFrame = null;

        _doorNode = CCNode.node();
        // The door node sits at z 2 in the controller, below the hologram node at 3 and the pod
        // node at 7.
        Manager.sharedManager().controller.addChild(_doorNode, 2);

        spriteFrame = Utils.getSpriteFrame("Door_Middle1.png");
        _fakeDepth = CCSprite.spriteWithSpriteFrame(spriteFrame);
        _fakeDepth.rotation = 0f;
        _fakeDepth.position = new CGPoint(300264.8f * @global.IPADTOLOCAL, 505.5f * @global.IPADTOLOCAL);
        _fakeDepth.anchorPoint = new CGPoint(0f, 1f);

        _doorNode.addChild(_fakeDepth, 2);

        spriteFrame = Utils.getSpriteFrame("Door_Left.png");
        _leftDoor = CCSprite.spriteWithSpriteFrame(spriteFrame);
        _leftDoor.rotation = 0f;
        _leftDoor.position = new CGPoint(300226.8f * @global.IPADTOLOCAL, 505.5f * @global.IPADTOLOCAL);
        _leftDoor.anchorPoint = new CGPoint(0f, 1f);

        // Both halves sit at z 5, above the fake depth panel, until changeDepth reorders it.
        _doorNode.addChild(_leftDoor, 5);

        spriteFrame = Utils.getSpriteFrame("Door_Right.png");
        _rightDoor = CCSprite.spriteWithSpriteFrame(spriteFrame);
        _rightDoor.rotation = 0f;
        _rightDoor.position = new CGPoint(300196.8f * @global.IPADTOLOCAL, 506.5f * @global.IPADTOLOCAL);
        _rightDoor.anchorPoint = new CGPoint(0f, 1f);

        _doorNode.addChild(_rightDoor, 5);
    }

    /// <summary>
    /// Builds the eight hologram sprites in _spriteNode at z 6 and records each under its key.
    /// setup must create _spriteNode before calling this.
    /// </summary>
    public void setupHologram()
    {
        _nameToSprite = new NSMutableDictionary().init();

        _hologramAnimator = (Animator) new Animator().initAnimationsFromFile("hologram.plist");

        string key = "";
        CCSpriteFrame spriteFrame = null;
        CCSprite sprite = null;

        // Keys differ from the sprite frame names. animateHologram looks sprites up by key, so a
        // key changed here must also change there.
        key = "hologram_frame.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Monitor.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300541.03f * @global.IPADTOLOCAL, 478.05f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);


        key = "hologram_gg.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Graphic1.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300545.03f * @global.IPADTOLOCAL, 465f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);

        key = "hologram__text.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Graphic3.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300551.53f * @global.IPADTOLOCAL, 411.5f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);

        key = "hologram_circle.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Graphic4.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300545.53f * @global.IPADTOLOCAL, 382.5f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);

        key = "hologram_buttons.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Graphic5.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300555.53f * @global.IPADTOLOCAL, 348.5f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);

        // The three red sprites share one frame and differ only in position and in the animation
        // each is given.
        key = "hologram_red1.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Graphic2.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300566.03f * @global.IPADTOLOCAL, 414.5f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);

        key = "hologram_red2.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Graphic2.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300565.53f * @global.IPADTOLOCAL, 402.5f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);

        key = "hologram_red3.png";
        spriteFrame = Utils.getSpriteFrame("Hologram_Graphic2.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300565.03f * @global.IPADTOLOCAL, 390.0f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _spriteNode.addChild(sprite, 6);
        _nameToSprite.setObject(sprite, key);
    }

    /// <summary>
    /// Creates the pod node at z 7 with a single hidden sprite. Its key goes into _nameToSprite, so
    /// setupHologram must run first.
    /// </summary>
    public void setupPod()
    {
        _podNode = CCNode.node();
        Manager.sharedManager().controller.addChild(_podNode, 7);

        _podAnimator = (Animator) new Animator().initAnimationsFromFile("pod.plist");

        string key = "";
        CCSpriteFrame spriteFrame = null;
        CCSprite sprite = null;

        key = "pod_off.png";
        spriteFrame = Utils.getSpriteFrame("Pod_Off.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(300205.44f * @global.IPADTOLOCAL, 661f * @global.IPADTOLOCAL);
        // Kept hidden until animatePod's sequence shows it with showNode.
        sprite.visible = false;
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _podNode.addChild(sprite, 0);
        _nameToSprite.setObject(sprite, key);
    }
           
	/// <summary>
	/// Initial setup. It captures the front player and its speed, spawns the second player held as
	/// dead, and builds the door, hologram and pod scenery, in that order.
	/// </summary>
	public override void setup()
	{
        _state = RescueState.kRunningToControls;
		_elapsedTime = 0f;

        _bluePlayer = Manager.sharedManager().controller.frontPlayer;
		// Clears the fast flag, starts the run and applies a zero-length tick so the player's
		// state takes effect before speed is read.
		_bluePlayer.wasFastInPreviousFrame = false;
		_bluePlayer.run();
		_bluePlayer.tick(0f);
        _originalSpeed = _bluePlayer.speed.baseSpeed;

        // The spawn y subtracts FLASH_TO_INGAME_Y_FIX before scaling. For example, an authored 603
        // becomes 577 times IPADTOLOCAL.
        _yellowPlayer = Manager.sharedManager().controller.createSpecialPlayerAtPos(new CGPoint(300248.8f * @global.IPADTOLOCAL, (603f - FLASH_TO_INGAME_Y_FIX) * @global.IPADTOLOCAL));
		_yellowPlayer.fall();
		_yellowPlayer.tick(0f);
		// Held dead and unticked (_tickYellow is false) until kDoorOpened clears isDead at
		// TIME_TO_RELEASE.
		_yellowPlayer.forceIsDeadVal(true);

		_tickBlue = true;
		_tickYellow = false;

		CCScene controller = Manager.sharedManager().controller;

		// Created here rather than in setupHologram, which adds its sprites to this node and so
		// requires it to exist.
		_spriteNode = CCNode.node();
        controller.addChild(_spriteNode, 3);

		// Order matters: setupHologram creates _nameToSprite, which setupPod writes to, and
		// setupSlidingDoor creates _doorNode, which setupTopParallax adds to.
		setupSlidingDoor();
		setupHologram();
		setupPod();
	}

    /// <summary>
    /// Builds the 22 pursuers in two rows behind the players and switches to kEscapingPGs with a
    /// fresh clock. This is the only shown path out of kBothRunning.
    /// </summary>
    public void setupPursuitGuys()
    {

        _pursuitGuyKillIndex = 0;
        _killingDone = false;

        AnimationDefinition pgAnimDefinition = Manager.sharedManager().getPlayerAnimationDefinitionWithName("runC");

        _pgRunAnim = (Animation) new Animation().initWithDefinition(pgAnimDefinition);

        // For example, an 800-wide window and a polygon right edge of 20 give an initial gap of
        // 420.
        _distanceToPlayers = CCDirector.sharedDirector().winSize().width * 0.5f + _bluePlayer.polygon.right;


        CGPoint pos;

        CCSprite pursuitGuy = null;

        NSMutableArray pursuitGuys = NSMutableArray.array();
                
        // Front row: guy i is placed 2R·(i+1) further left beyond the gap, where R is the blue
        // player's polygon right edge. With R = 20, guy 0 sits 40 and guy 1 sits 80 beyond it.
        for (int i = 0; i < TOTAL_PURSUIT_GUYS / 2; i++)
        {
            pursuitGuy = (CCSprite)(new CCSprite()).initWithSpriteFrame(pgAnimDefinition.getFrame(0));
            pursuitGuys.addObject(pursuitGuy);

            pos = new CGPoint(_yellowPlayer.position.x - _distanceToPlayers - _bluePlayer.polygon.right * 2 * (i + 1), _bluePlayer.position.y + 13f * @global.IPADTOLOCAL);
            pursuitGuy.position = pos;
            Manager.sharedManager().controller.collider.addChild(pursuitGuy, 4);
        }
                      
        // Back row: guy i+11 sits one R to the left of front-row guy i, at the same height.
        for (int i = 0; i < TOTAL_PURSUIT_GUYS / 2; i++)
        {
            pursuitGuy = (CCSprite)(new CCSprite()).initWithSpriteFrame(pgAnimDefinition.getFrame(0));
            pursuitGuys.addObject(pursuitGuy);

            pos = ((CCSprite)pursuitGuys.objectAtIndex(i)).position;
            pos = new CGPoint(pos.x - _bluePlayer.polygon.right, _bluePlayer.position.y + 13f * @global.IPADTOLOCAL);
            pursuitGuy.position = pos;
            Manager.sharedManager().controller.collider.addChild(pursuitGuy, 4);
        }

        NSMutableArray tempArray = NSMutableArray.array();
        bool even = true;
        // i only advances on odd passes, so each index yields a leader and then its follower. The
        // resulting order is 0, 11, 1, 12, …, 10, 21, which is 22 entries.
        for (int i = 0; i < TOTAL_PURSUIT_GUYS / 2; )
        {

            if (even)
            {
                tempArray.addObject(pursuitGuys.objectAtIndex(i));
            }
            else
            {
                tempArray.addObject(pursuitGuys.objectAtIndex(i + TOTAL_PURSUIT_GUYS / 2));
                i++;
            }
            even = !even;
        }

        _pursuitGuys = new NSArray().initWithArray(tempArray);
        _pursuitGuysDieAnims = new NSMutableArray().init();
        _elapsedTimes = new NSMutableArray().init();

        // Switching state here also resets the clock that TIME_TO_CAM_KILL_STOP is measured
        // against.
        _state = RescueState.kEscapingPGs;
        _elapsedTime = 0f;
    }

    /// <summary>
    /// Creates the ray sprite at a fixed controller position, outside the nodes updateNodes moves,
    /// so it stays put on screen.
    /// </summary>
    public void setupRay()
    {
        _rayHidden = false;

        _ray = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("ray", "png"));
        // A right-edge anchor makes the scale-up in animateRay stretch the ray leftward from x
        // 930.
        _ray.anchorPoint = new CGPoint(1f, 0.5f);
        _ray.position = new CGPoint(930f * @global.IPADTOLOCAL, 350f * @global.IPADTOLOCAL);

        Manager.sharedManager().controller.addChild(_ray, 3);
    }

    public void animateRay()
    {
        // Multiplies the current scale by 10 horizontally and 4 vertically over SCALE_DURATION.
        CCAction rayScaleAction = CCScaleBy.actionWithDuration(SCALE_DURATION, 10f, 4f);
        _ray.runAction(rayScaleAction);
    }

    /// <summary>
    /// Moving the anchor to the left edge makes the sprite extend rightward from the same position.
    /// It then fades out over 0.3 s and is hidden through hideNode.
    /// </summary>
    public void hideRay()
    {
        _ray.anchorPoint = new CGPoint(0f, 0.5f);
        CCAction rayFadeOutAction = CCSequence.actions(CCFadeOut.actionWithDuration(0.3f), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        _ray.runAction(rayFadeOutAction);
    }

    /// <summary>
    /// Builds the beam node at z 3, offset 85 units down, with thirteen hidden beam and light
    /// sprites keyed for animateBeam. The node is not repositioned by updateNodes, so these
    /// coordinates are screen-relative.
    /// </summary>
    public void setupBeam()
    {

        _beamAnimator = (Animator) new Animator().initAnimationsFromFile("beam.plist");

        _beamNode = CCNode.node();
        Manager.sharedManager().controller.addChild(_beamNode, 3);

        _beamNode.position = new CGPoint(0f, -85f * @global.IPADTOLOCAL);

        string key = "";

        CCSprite beamSprite = null;

        key = "beam_small.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_small", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(479.3f * @global.IPADTOLOCAL, 689.55f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "beam_small_2.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_small", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(151.3f * @global.IPADTOLOCAL, 660.65f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "beam.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(426f * @global.IPADTOLOCAL, 651.05f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "beam_2.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(365.5f * @global.IPADTOLOCAL, 693.05f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle1.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(624.6f * @global.IPADTOLOCAL, 282.3f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle2.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(387.4f * @global.IPADTOLOCAL, 363.3f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle3.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(369.8f * @global.IPADTOLOCAL, 426.5f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle4.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(548.35f * @global.IPADTOLOCAL, 567.5f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle5.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(450.2f * @global.IPADTOLOCAL, 615.5f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle6.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(540.15f * @global.IPADTOLOCAL, 593.5f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle7.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(584f * @global.IPADTOLOCAL, 473.6f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle8.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(406.1f * @global.IPADTOLOCAL, 546.5f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle9.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(586.4f * @global.IPADTOLOCAL, 345.55f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle10.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(329.55f * @global.IPADTOLOCAL, 212.55f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);

        key = "light_circle11.png";
        beamSprite = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("Beam_circle", "png"));
        beamSprite.rotation = 0f;
        beamSprite.position = new CGPoint(353.5f * @global.IPADTOLOCAL, 232.3f * @global.IPADTOLOCAL);
        beamSprite.visible = false;
        beamSprite.anchorPoint = new CGPoint(0f, 1f);
        _beamNode.addChild(beamSprite, 3);
        _nameToSprite.setObject(beamSprite, key);
    }

    /// <summary>
    /// Starts the beam animations, each wrapped in show and hide callbacks so a sprite is visible
    /// only while its animation plays. The trapped player sprites must exist first, which
    /// kAbduction guarantees by creating them before calling this.
    /// </summary>
    public void animateBeam()
    {
        Animator animator = _beamAnimator;
        NSMutableDictionary nameToSprite = _nameToSprite;

        CCIntervalAction action;
        CCSprite sprite;
        string key;

        key = "beam_small.png";
        action = CCSequence.actions(CCCallFuncN.actionWithTarget(this, new SEL("showNode")), animator.getAnimationByName("beam_small"),
			CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
		sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "beam_small_2.png";
		// The delay is expressed in twelfths of a second: 31/12 is about 2.58 s.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(31f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("beam_small_2"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);     
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "beam_2.png";
		// One sprite plays the beam animation and then beam_2 back to back, after a
		// one-twelfth-second delay.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1f/12), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
		                            animator.getAnimationByName("beam"), animator.getAnimationByName("beam_2"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

		// The trapped sprites start hidden; showNode reveals them for the length of their
		// reference animations.
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("yellowguy_ref"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
		sprite = _yellowSprite;
		sprite.runAction(action);
		
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("gravityguy_ref"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
		sprite = _blueSprite;
		sprite.runAction(action);

        key = "light_circle1.png";
		// Each of the ten light circles starts after 2.5/12, about 0.21 s.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle1"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle2.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle2"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle3.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle3"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle4.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle4"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle5.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle5"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle6.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle6"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle7.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle7"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle8.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle8"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle9.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle9"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "light_circle10.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.5f/12f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")),
			animator.getAnimationByName("light_circle10"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);
    }

    /// <summary>
    /// Adds five top-front sprites to _doorNode at z 3, so setupSlidingDoor must have run. Their x
    /// values lie near SHIP_POS, and updateNodes scrolls them along with the door node.
    /// </summary>
    public void setupTopParallax()
    {
        CCSpriteFrame spriteFrame = null;
        CCSprite sprite = null;

        spriteFrame = Utils.getSpriteFrame("night_topFront__01.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(307935.44f * @global.IPADTOLOCAL, 681.05f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);


        _doorNode.addChild(sprite, 3);

        spriteFrame = Utils.getSpriteFrame("night_topFront__02.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(308059.44f * @global.IPADTOLOCAL, 682.05f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _doorNode.addChild(sprite, 3);

        spriteFrame = Utils.getSpriteFrame("night_topFront__03.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(308243.44f * @global.IPADTOLOCAL, 682.05f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _doorNode.addChild(sprite, 3);

        spriteFrame = Utils.getSpriteFrame("night_topFront__04.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(308455.44f * @global.IPADTOLOCAL, 682.05f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _doorNode.addChild(sprite, 3);

        spriteFrame = Utils.getSpriteFrame("night_topFront__01.png");
        sprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
        sprite.rotation = 0f;
        sprite.position = new CGPoint(308652.44f * @global.IPADTOLOCAL, 683.05f * @global.IPADTOLOCAL);
        sprite.anchorPoint = new CGPoint(0f, 1f);

        _doorNode.addChild(sprite, 3);
    }

	private static float TIME_TO_DOOR_OPEN
	{
		get { return 3.37f; }
	}
	/// <summary>
	/// Time at which the yellow player is revived with zero horizontal speed.
	/// </summary>
	private static float TIME_TO_RELEASE
	{
		get { return 4.9f; }
	}
	/// <summary>
	/// 4.9 + 1.3 = 6.2. At that point blue resumes running, the clock resets and the camera is
	/// unlocked.
	/// </summary>
	private static float TIME_TO_YELLOW_CATCHUP
	{
		get { return TIME_TO_RELEASE + 1.3f; }
	}

    /// <summary>
    /// Copies the back tile map's position onto the three level-anchored nodes every frame, so
    /// sprites authored in level coordinates scroll with the map.
    /// </summary>
    public void updateNodes()
    {
        _spriteNode.setPosition(new CGPoint(Manager.sharedManager().controller.backTileMap.position.x, Manager.sharedManager().controller.backTileMap.position.y));
        _doorNode.setPosition(new CGPoint(Manager.sharedManager().controller.backTileMap.position.x, Manager.sharedManager().controller.backTileMap.position.y));
        _podNode.setPosition(new CGPoint(Manager.sharedManager().controller.backTileMap.position.x, Manager.sharedManager().controller.backTileMap.position.y));
    }

    /// <summary>
    /// Called mid-door-animation to lift the fake depth panel above both door halves (z 6 over 5)
    /// and spawn two puff effects at the door edges.
    /// </summary>
    public void changeDepth()
    {
        _doorNode.reorderChild(_fakeDepth, 6);
		Manager.sharedManager().controller.addFx("puff", new CGPoint(300191.8f * @global.IPADTOLOCAL, 469f * @global.IPADTOLOCAL), false, false);
		Manager.sharedManager().controller.addFx("puff", new CGPoint(300299.3f * @global.IPADTOLOCAL, 469f * @global.IPADTOLOCAL), true, false);
    }

    public void animateSlidingDoor()
    {
        CCAction action = null;

        // The left half runs its first animation, calls changeDepth, then runs its second. The
        // depth change therefore lands exactly between them.
        action = CCSequence.actions(_doorAnimator.getAnimationByName("door2_left"), CCCallFuncN.actionWithTarget(this, new SEL("changeDepth")), _doorAnimator.getAnimationByName("door2_left2"), null);
        _leftDoor.runAction(action);

        action = CCSequence.actions(_doorAnimator.getAnimationByName("door1_right"), null);
        _rightDoor.runAction(action);
    }

    /// <summary>
    /// Callback at the end of the hologram_red3 sequence. It is the only shown way out of
    /// kReachedControls, so the door opens only after that animation completes.
    /// </summary>
    public void hologramFaded()
    {
        _state = RescueState.kUsingControls;
    }

    /// <summary>
    /// Runs each hologram sprite's animation. Two of the sequences end in callbacks: red2 starts
    /// the pod and red3 moves the state on to kUsingControls.
    /// </summary>
    public void animateHologram()
    {
        Animator animator = _hologramAnimator;
        NSMutableDictionary nameToSprite = _nameToSprite;

        CCIntervalAction action;
        CCSprite sprite;
        string key;

        key = "hologram_frame.png";
        action = CCSequence.actions(animator.getAnimationByName("hologram_frame"), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "hologram_gg.png";
        action = CCSequence.actions(animator.getAnimationByName("hologram_gg"), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "hologram__text.png";
        action = CCSequence.actions(animator.getAnimationByName("hologram__text"), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "hologram_circle.png";
        action = CCSequence.actions(animator.getAnimationByName("hologram_circle"), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "hologram_buttons.png";
        action = CCSequence.actions(animator.getAnimationByName("hologram_buttons"), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "hologram_red1.png";
        action = CCSequence.actions(animator.getAnimationByName("hologram_red1"), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);


        key = "hologram_red2.png";
        // CCCallFunc calls animatePod without arguments once hologram_red2 finishes.
        action = CCSequence.actions(animator.getAnimationByName("hologram_red2"), CCCallFunc.actionWithTarget(this, new SEL("animatePod")), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);

        key = "hologram_red3.png";
        action = CCSequence.actions(animator.getAnimationByName("hologram_red3"), CCCallFunc.actionWithTarget(this, new SEL("hologramFaded")), null);
        sprite = (CCSprite) nameToSprite.objectForKey(key);
        sprite.runAction(action);
    }

    /// <summary>
    /// CCCallFuncN passes the node running the action, so this and hideNode toggle whichever sprite
    /// the sequence belongs to.
    /// </summary>
    public void showNode(CCNode node)
    {
        node.visible = true;
    }

    public void hideNode(CCNode node)
    {
        node.visible = false;
    }

    /// <summary>
    /// Shows the pod sprite and plays its animation. It runs only once the hologram_red2 sequence
    /// has finished.
    /// </summary>
    public void animatePod()
    {
        Animator animator = _podAnimator;
        NSMutableDictionary nameToSprite = _nameToSprite;

        CCIntervalAction action;
        CCSprite sprite;
        string key;

        key = "pod_off.png";
        action = CCSequence.actions(CCCallFuncN.actionWithTarget(this, new SEL("showNode")), animator.getAnimationByName("pod_off"), null);
        sprite = (CCSprite)nameToSprite.objectForKey(key);
        sprite.runAction(action);
    }

    /// <summary>
    /// Closes the gap by PURSUIT_GUY_SPEED and advances the shared run frame. It then repositions
    /// every slot not yet given a death animation: leaders first, then followers relative to their
    /// leaders.
    /// </summary>
    public void updatePursuitGuys(float dt)
    {
        _distanceToPlayers -= PURSUIT_GUY_SPEED * @global.IPADTOLOCAL * dt;
        _pgRunAnim.tick(dt);

        // Death animations are assigned to slots 0, 1, 2… in order, so every slot below this count
        // is dying and is skipped here.
        int elapsedPGs = _pursuitGuysDieAnims.count();

        for (int i = 0; i < TOTAL_PURSUIT_GUYS; i += 2)
        {
            if (i >= elapsedPGs)
            {
                CCSprite pursuitGuy = (CCSprite)_pursuitGuys.objectAtIndex(i);

                // (i + 1) / 2 is integer division, so leader slot i is offset by 2R·(i/2). For
                // slot 4: 5 / 2 = 2, giving 4R beyond the gap.
                CGPoint pos = new CGPoint(_yellowPlayer.position.x - _distanceToPlayers - _bluePlayer.polygon.right * 2 * ((i + 1) / 2), _bluePlayer.position.y + 13f * @global.IPADTOLOCAL);
                // Leaders only have x updated; their y keeps its earlier value.
                pursuitGuy.position = new CGPoint(pos.x, pursuitGuy.position.y);
                pursuitGuy.setDisplayFrame(_pgRunAnim.getCurrentFrame());
            }
        }

        // Runs after the leader loop, so each follower reads its leader's position from this same
        // call. A dying leader no longer moves, which leaves the follower tracking a frozen
        // position.
        for (int i = 1; i < TOTAL_PURSUIT_GUYS; i += 2)
        {
            if (i >= elapsedPGs)
            {
                CCSprite pursuitGuy = (CCSprite)_pursuitGuys.objectAtIndex(i);

                CGPoint pos = ((CCSprite)_pursuitGuys.objectAtIndex(i - 1)).position;
                pos = new CGPoint(pos.x - _bluePlayer.polygon.right, _bluePlayer.position.y + 13f * @global.IPADTOLOCAL);
                pursuitGuy.position = pos;
                pursuitGuy.setDisplayFrame(_pgRunAnim.getCurrentFrame());
            }
        }

    }

    /// <summary>
    /// Ticks each dying guy's death animation and shows its frames until the animation's elapsed
    /// time stops growing, which is taken as the end of the death. The guy is then made
    /// transparent, and once killing is done the kill index counts down in array order.
    /// </summary>
    public void updateDeadPursuitGuys(float dt)
    {
        int diedPGs = _pursuitGuysDieAnims.count();

        // Index i serves at once as the death animation, its elapsed-time holder and the pursuer
        // slot.
        for (int i = 0; i < diedPGs; i++)
        {
            Animation dieAnim = (Animation) _pursuitGuysDieAnims.objectAtIndex(i);
            dieAnim.tick(dt * _speedMultiplier);

            MutableFloat mutableElapsedTime = (MutableFloat)_elapsedTimes.objectAtIndex(i);

            // The value from the previous call, read before replaceValue below.
            float elapsedTime = mutableElapsedTime.value;

            // While the animation's elapsedTime keeps rising it is recorded. Once it fails to
            // exceed the stored value, loopTime is handed to replaceValue instead.
            if (elapsedTime < dieAnim.elapsedTime)
            {
                mutableElapsedTime = mutableElapsedTime.replaceValue(dieAnim.elapsedTime);
            }
            else
            {
                mutableElapsedTime = mutableElapsedTime.replaceValue(dieAnim.loopTime);
            }

			// Uses the previous value, so the frame where the wrap is detected hides the guy. A
			// tick that leaves elapsedTime exactly unchanged shows the frame once and records
			// loopTime.
			bool elapsedTimeLargerThanAnimElapsedTime = elapsedTime > dieAnim.elapsedTime;


            if (!elapsedTimeLargerThanAnimElapsedTime)
            {
                CCSprite pursuitGuy = (CCSprite)_pursuitGuys.objectAtIndex(i);

                pursuitGuy.setDisplayFrame(dieAnim.getCurrentFrame());
            }
            else
            {
                CCSprite pursuitGuy = (CCSprite)_pursuitGuys.objectAtIndex(i);
                pursuitGuy.opacity = 0;

                // Only the guy at slot 22 − index may decrement. Index 22 needs slot 0 and index 1
                // needs slot 21, so the count reaches 0 only after all slots, in order, have
                // faded. Several steps can fall in one call.
                if (TOTAL_PURSUIT_GUYS - i == _pursuitGuyKillIndex && _killingDone)
                {
                    _pursuitGuyKillIndex--;
                }
            }
        }

    }

    /// <summary>
    /// Scheduled every 0.1 s from kKillingPGs. Each call starts one death animation and a zeroed
    /// elapsed holder, dooming the next slot in order, so 22 calls cover the row.
    /// </summary>
    public void killPursuitGuys()
    {
        AnimationDefinition dieAnimDefinition = Manager.sharedManager().getPlayerAnimationDefinitionWithName("dieC");
        Animation dieAnim = (Animation) new Animation().initWithDefinition(dieAnimDefinition);

        _pursuitGuysDieAnims.addObject(dieAnim);

        MutableFloat mutableElapsedTime = (MutableFloat) new MutableFloat().init();
        mutableElapsedTime.value = 0f;

        _elapsedTimes.addObject(mutableElapsedTime);

        // On the 22nd call it stops its own schedule, arms the countdown at 22 and flags killing
        // as done. This is the only shown place either value changes after setupPursuitGuys.
        if (_pursuitGuysDieAnims.count() == TOTAL_PURSUIT_GUYS)
        {
            unschedule(new SEL("killPursuitGuys"));
			_pursuitGuyKillIndex = TOTAL_PURSUIT_GUYS;
            _killingDone = true;
        }
    }

	/// <summary>
	/// Advances the sequence one frame. The state branch runs before the player ticks, so a flag
	/// set in the branch affects this same frame.
	/// </summary>
	public override void tick(float dt)
	{
		// Scaled by _speedMultiplier, so in slow motion every threshold takes longer in real time.
		// With 0.5, a 0.15 threshold takes 0.3 s.
		_elapsedTime += dt * _speedMultiplier;

        updateNodes();

		switch (_state)
		{
            case RescueState.kRunningToControls:
				// After the literal 2.5 the run becomes a brake; TIME_TO_SUCK in the next state's
				// ramp equals this value.
				if (_elapsedTime > 2.5)
				{
					_bluePlayer.changeAnimation("brake", false);
                    _state = RescueState.kBrakingToControls;
				}
                break;

            case RescueState.kBrakingToControls:
				// Ramp fraction is (_elapsedTime − 2.5) / 0.2: at 2.6 it is 0.5, and at 2.7 the
				// ramp is complete and the next branch zeroes the speed.
				_bluePlayer.speed.baseSpeed = new CGPoint(Utils.containedLerp(_originalSpeed.x, 0f, (_elapsedTime - TIME_TO_SUCK) / BRAKE_ANIM_DURATION), _originalSpeed.y);

				if (_elapsedTime > TIME_TO_CONTROLS)
				{
					_bluePlayer.speed.baseSpeed = new CGPoint(0, _originalSpeed.y);
					_bluePlayer.changeAnimation("reachComputer", false);
					_state = RescueState.kReachingControls;
				}
				break;

            case RescueState.kReachingControls:
				// 2.97 = TIME_TO_CONTROLS + REACH_ANIM_DURATION. The state then sits in
				// kReachedControls, which has no case, until hologramFaded fires.
				if (_elapsedTime > 2.97f)
				{
					_bluePlayer.changeAnimation("useComputer", false);

                    animateHologram();
                    _state = RescueState.kReachedControls;
				}
				break;

            // Runs once: starts the door animation and leaves immediately, so it is never started
            // twice.
            case RescueState.kUsingControls:
                animateSlidingDoor();
                _state = RescueState.kDoorOpened;
				break;

			// The clock was not reset after setup, so this waits for an absolute 4.9 on the
			// sequence clock. Clearing isDead and starting the yellow tick release the player with
			// zero horizontal speed.
			case RescueState.kDoorOpened:
				if (_elapsedTime > TIME_TO_RELEASE)
				{
                    _yellowPlayer.isDead = false;
                    _yellowPlayer.speed.baseSpeed = new CGPoint(0f, _originalSpeed.y);
					_tickYellow = true;

                    _state = RescueState.kWaitingForRelease;
				}
				break;

			case RescueState.kWaitingForRelease:
				if (_elapsedTime > TIME_TO_RELEASE + FALL_DURATION)
				{
                    _yellowPlayer.speed.baseSpeed = _originalSpeed;
                    _state = RescueState.kWaitingForCatchup;
				}
				break;

			case RescueState.kWaitingForCatchup:
				// Resets the clock and unlocks the camera; kBothRunning has no case, so nothing
				// more happens here until setupPursuitGuys.
				if (_elapsedTime > TIME_TO_YELLOW_CATCHUP)
				{
                    _bluePlayer.speed.baseSpeed = _originalSpeed;
					_bluePlayer.run();
					_elapsedTime = 0f;
                    _state = RescueState.kBothRunning;
					Manager.sharedManager().controller.gameCamera.posLocked = false;
				}
				break;

			case RescueState.kEscapingPGs:
				updatePursuitGuys(dt * _speedMultiplier);

				// Pans the camera to KILL_POS over 1 s; changeCameraPosDone locks it on arrival.
				if (_elapsedTime > TIME_TO_CAM_KILL_STOP)
				{
                    CGPoint killPos = new CGPoint(KILL_POS * @global.IPADTOLOCAL, 490.31f * @global.IPADTOLOCAL);
					Manager.sharedManager().controller.changeCameraPosTo(killPos.x, TIME_TO_CAM_MOVEMENT_END, new SEL("changeCameraPosDone"), this);
                    _state = RescueState.kStoppingEscape;
				}
				break;

			case RescueState.kStoppingEscape:
				updatePursuitGuys(dt * _speedMultiplier);

				// The clock was not reset at 7.8, so this fires about 2.05 scaled seconds later.
				if (_elapsedTime > 9.85f)
				{
					_bluePlayer.changeAnimation("brake", false);
                    _yellowPlayer.changeAnimation("idle", false);
					_elapsedTime = 0f;
                    _state = RescueState.kStoppedInBridge;
				}
				break;

			case RescueState.kStoppedInBridge:
				updatePursuitGuys(dt * _speedMultiplier);

                // Both players ramp to zero over BRAKE_ANIM_DURATION; at _elapsedTime 0.1 the
                // fraction is 0.5.
                _bluePlayer.speed.baseSpeed = new CGPoint(Utils.containedLerp(_originalSpeed.x, 0f, _elapsedTime / BRAKE_ANIM_DURATION), _originalSpeed.y);
                _yellowPlayer.speed.baseSpeed = new CGPoint(Utils.containedLerp(_originalSpeed.x, 0f, _elapsedTime / BRAKE_ANIM_DURATION), _originalSpeed.y);

				if (_elapsedTime > BRAKE_ANIM_DURATION)
				{
                    _yellowPlayer.speed.baseSpeed = new CGPoint(0f, _originalSpeed.y);
                    _bluePlayer.speed.baseSpeed = new CGPoint(0, _originalSpeed.y);
					// Blue is made fully transparent here; kPGsDying restores opacity 255 when the
					// sequence resumes.
					_bluePlayer.animation.sprite.opacity = 0;

					_yellowPlayer.changeAnimation("turnAround", false);

					_elapsedTime = 0f;
                    _state = RescueState.kTurningAround;
				}
				break;

			case RescueState.kTurningAround:
				// Slows time from 1 to 0.5 over 0.4 scaled seconds. The state has no exit here and
				// waits for turnedAround.
				_speedMultiplier = Utils.containedLerp(1f, 0.5f, _elapsedTime / 0.4f);

				updatePursuitGuys(dt * _speedMultiplier);

				break;


			case RescueState.kAiming:
				updatePursuitGuys(dt * _speedMultiplier);

				// The multiplier keeps whatever value kTurningAround reached, since turnedAround
				// does not reset it.
				if (_elapsedTime > TIME_TO_SHOW_RAY)
				{
                    setupRay();
                    animateRay();

					_elapsedTime = 0f;
                    _state = RescueState.kKillingPGs;
				}

				break;

			// Both players freeze while the ray fires.
			case RescueState.kKillingPGs:
				_tickYellow = false;
				_tickBlue = false;

				if (_elapsedTime > TIME_TO_DIE)
				{
                    _state = RescueState.kPGsDying;
					// The clock is not reset, so kPGsDying starts with _elapsedTime just above
					// TIME_TO_DIE.
					schedule(new SEL("killPursuitGuys"), 0.1f);
				}

				break;

			case RescueState.kPGsDying:
				// Ramp fraction is _elapsedTime − 0.05, starting at 0.3 and reaching 1 at 1.05. At
				// 0.55 it sits halfway between 0.3 and 1.
				_speedMultiplier = Utils.containedLerp(TINT_DURATION, 1f, _elapsedTime - TIME_TO_DIE);

				updatePursuitGuys(dt * _speedMultiplier);
				updateDeadPursuitGuys(dt * _speedMultiplier);

				// _rayHidden makes the fade start once, not on every later frame.
				if (_elapsedTime > SCALE_DURATION && _rayHidden == false)
				{
					hideRay();
					_rayHidden = true;
				}

				float waitTime = 0.25f; 
				if (_elapsedTime > SCALE_DURATION + waitTime)
				{
					_tickYellow = true;
				}

				// The count check matters because the kill index is also 0 before any kill is
				// made. It reaches 22 and then 0 again only through killPursuitGuys and the fade
				// countdown.
				if (_pursuitGuyKillIndex == 0 && _pursuitGuysDieAnims.count() == TOTAL_PURSUIT_GUYS)
				{
					_tickYellow = true;
					_tickBlue = true;

					_bluePlayer.animation.sprite.opacity = 255;
					_bluePlayer.speed.baseSpeed = _originalSpeed;
					_yellowPlayer.speed.baseSpeed = _originalSpeed;

					_bluePlayer.changeAnimation("run", false);
					_yellowPlayer.changeAnimation("run", false);

                    _state = RescueState.kRunningToShip;
					_elapsedTime = 0f;
					Manager.sharedManager().controller.gameCamera.posLocked = false;
				}
				break;

			// Pans toward SHIP_POS over 1.2 s, locking on arrival. The beam sprites are built now
			// so they exist before kAbduction animates them.
			case RescueState.kRunningToShip:
				if (_elapsedTime > TIME_TO_CAM_STOP)
				{
					_elapsedTime = 0f;

					_state = RescueState.kPrepareAbduction;

                    CGPoint moveTowards = new CGPoint(SHIP_POS * @global.IPADTOLOCAL, 481.34f * @global.IPADTOLOCAL);
					Manager.sharedManager().controller.changeCameraPosTo(moveTowards.x, 1.2f, new SEL("changeCameraPosDone"), this);

					setupBeam();
				}
				break;

			case RescueState.kPrepareAbduction:
				if (_elapsedTime > TIME_TO_ABDUCT)
				{
					_state = RescueState.kAbduction;
				}
				break;

			case RescueState.kAbduction:
				_yellowPlayer.speed.baseSpeed = new CGPoint(0, _originalSpeed.y);
                _bluePlayer.speed.baseSpeed = new CGPoint(0, _originalSpeed.y);

                AnimationDefinition trappedBAnimDefinition = Manager.sharedManager().getPlayerAnimationDefinitionWithName("trappedBeam");
                AnimationDefinition trappedYAnimDefinition = Manager.sharedManager().getPlayerAnimationDefinitionWithName("trappedBeam0");

				Controller controller = Manager.sharedManager().controller;

                // Hidden at creation; animateBeam's showNode reveals them.
                _blueSprite = (CCSprite) new CCSprite().initWithSpriteFrame(trappedBAnimDefinition.getFrame(0));
                _blueSprite.visible = false;
				controller.addChild(_blueSprite, 4);
                _yellowSprite = (CCSprite) new CCSprite().initWithSpriteFrame(trappedYAnimDefinition.getFrame(0));
                _yellowSprite.visible = false;
				controller.addChild(_yellowSprite, 4);

                _trappedBAnim = (Animation)new Animation().initWithDefinition(trappedBAnimDefinition);
                _trappedYAnim = (Animation) new Animation().initWithDefinition(trappedYAnimDefinition);

                _bluePlayer.visible = false;
                _yellowPlayer.visible = false;
				_tickBlue = false;
				_tickYellow = false;
				

				CCAction blueFadeAction = CCTintTo.actionWithDuration(TINT_DURATION, 50, 50, 50);
				CCAction yellowFadeAction = CCTintTo.actionWithDuration(TINT_DURATION, 50, 50, 50);


				_yellowSprite.runAction(yellowFadeAction);
				_blueSprite.runAction(blueFadeAction);

				animateBeam();

                _state = RescueState.kBeam;
				_elapsedTime = 0;

				
				break;

			case RescueState.kBeam:
				// Ticked with raw dt rather than the scaled value.
				_trappedBAnim.tick(dt);
				_trappedYAnim.tick(dt);
				_blueSprite.setDisplayFrame(_trappedBAnim.getCurrentFrame());
				_yellowSprite.setDisplayFrame(_trappedYAnim.getCurrentFrame());

				// The clock is not reset, so kSuck waits until 2.5 total, about 2 scaled seconds
				// more.
				if (_elapsedTime > TRAPPED_ANIM_DURATION)
				{
                    _state = RescueState.kSuck;
				}
				break;

            case RescueState.kSuck:
				if (_elapsedTime > TIME_TO_SUCK)
				{
                    _state = RescueState.kDisplayEndScreen;
					Manager.sharedManager().controller.showGameEndInfo();
				}
				break;

			case RescueState.kDisplayEndScreen:
                // Added one frame after showGameEndInfo, at z 8 above every other layer this class
                // adds.
                EndScreen endScreen = ((EndScreen)new EndScreen().initWithAct(Manager.sharedManager().controller.currentAct)).autorelease();
                Manager.sharedManager().controller.addChild(endScreen, 8);

                _state = RescueState.kEndRescue;
				break;

            // Terminal state: nothing further happens apart from updateNodes and any flagged
            // player ticks.
            case RescueState.kEndRescue:
				break;
		}

		// Players get the same slowed dt as the sequence clock.
		if (_tickBlue)
		{
			_bluePlayer.tick(dt * _speedMultiplier);
		}

		if (_tickYellow)
		{
			_yellowPlayer.tick(dt * _speedMultiplier);
		}
	}

	/// <summary>
	/// Passed to both scripted camera pans as the completion callback. kWaitingForCatchup and
	/// kPGsDying later clear the lock.
	/// </summary>
	public void changeCameraPosDone()
	{
		Manager.sharedManager().controller.gameCamera.posLocked = true;
	}

	/// <summary>
	/// The only shown path out of kTurningAround. It restarts the clock and moves to kAiming,
	/// leaving _speedMultiplier unchanged.
	/// </summary>
	public void turnedAround()
	{
		_yellowPlayer.changeAnimation("shootEnd", false);
		_elapsedTime = 0f;
		
		_state = RescueState.kAiming;
	}

    /// <summary>
    /// Does nothing; all state is prepared by initWithName and setup.
    /// </summary>
    public Act2Rescue()
    {
    }
}
