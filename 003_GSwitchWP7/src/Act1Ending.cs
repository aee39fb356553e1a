/*
 * Plays the scripted end of act one. setup stops the front player and places a bike and a pursuer
 * sprite on the collider. tick then steps a state machine held in _bikeMovement, timing each stage
 * with _elapsedBikeTime. The stages are: engine start; a slowing fall with a brief spark and the
 * ending sound; a burst that lasts until the bike's animator action calls moveRightEnded; a pause;
 * and a mirrored bike crossing the screen before the end screen is added. _sequenceEnded serves
 * both as the flag set by that callback and as the finished flag read through sequenceEnded.
 */
using cocos2d;

public class Act1Ending : InGameAnimation
{
  #region Constants
  private const string BIKE_ANIM_NAME = "latestBike";
  private const float BIKE_MOVE_DURATION = 1.0f;
  private const string PURSUIT_GUY_ANIM_NAME = "jumpEndFinal2";
  #endregion

  #region Properties
  private Animation _bikeAnim = null;
  private Animation _pgEndAnim = null;
  private CCSprite _bike = null;
  private CCSprite _pursuitGuyEndingImage = null;
  private float _elapsedBikeTime;
  private BikeMovement _bikeMovement;
  private Animator _animator;
  private CCSprite _sparkSprite;
  private Animation _sparkAnim;
  private CCSpeed _bikeAction;
  private CCSpeed _pursuitGuyAction;
  /// <summary>
  /// Scales the stage durations. It is 1.0 until the fall stage sets it to 1.7, so the later
  /// 0.5*timeChanger waits last 0.85 seconds.
  /// </summary>
  private float timeChanger = 1.0f;
  /// <summary>
  /// Makes the spark add, music fade and ending sound happen only once per fall stage rather than
  /// on every tick.
  /// </summary>
  private bool sparkAddedToCollider = false;

  private float sparkElapsed;
  #endregion


  public override void setup()
  {
    Manager.sharedManager().controller.frontPlayer.speed.baseSpeed = new CGPoint(0,0);
    _elapsedBikeTime   = 0.0f;
    CCNode _ccn = CCNode.node();
    CCNode _ccn2 = CCNode.node();
    _ccn.position      = _spawningPoint;
    _ccn2.position      = _spawningPoint;
    AnimationDefinition ad   = Manager.sharedManager().getPlayerAnimationDefinitionWithName("bike");

    _bikeAnim = (Animation)new Animation().initWithDefinition(ad);
    _bike     = (CCSprite)new CCSprite().initWithSpriteFrame(ad.getFrame(0));

    ad = Manager.sharedManager().getPlayerAnimationDefinitionWithName("endC");

    _pgEndAnim = (Animation)new Animation().initWithDefinition(ad);
    _pursuitGuyEndingImage = (CCSprite)new CCSprite().initWithSpriteFrame(ad.getFrame(0));
    _bike.texture.setAntiAliasTexParameters();
    _pursuitGuyEndingImage.texture.setAntiAliasTexParameters();

    // Offsets the node by 70 and 45 scaled units from the spawn point and negates the spawn y. For
    // example, spawn (100,200) with IPADTOLOCAL 1 gives (170,-155).
    _ccn.position = new CGPoint(70f*@global.IPADTOLOCAL+_ccn.position.x,-_ccn.position.y+45f*@global.IPADTOLOCAL);
    _ccn.addChild(_bike);

    _ccn2.position = new CGPoint(50f*@global.IPADTOLOCAL+_ccn2.position.x,-_ccn2.position.y+45f*@global.IPADTOLOCAL);
    _ccn2.addChild(_pursuitGuyEndingImage);

    Manager.sharedManager().controller.collider.addChild(_ccn,4);
    Manager.sharedManager().controller.collider.addChild(_ccn2,4);

    _animator = Animator.animatorFromFile("flashAnimation.plist").retain<Animator>();
  }

  /// <summary>
  /// Target of the CCCallFunc queued after the bike's animator action. The burst stage polls the
  /// flag it sets.
  /// </summary>
  public void moveRightEnded()
  {
    _sequenceEnded = true;
  }

  public override void tick(float dt)
  {
    CGSize size = CCDirector.sharedDirector().winSize();
    if(_bike !=null)
    {
      float duration      = 1.0f*timeChanger;
      float c             = 0.0f;
      float d             = 0.0f;
      switch (_bikeMovement)
      {
        case BikeMovement.kMoveBikeStartEngine:
          duration = 0.2f*timeChanger;
          // After 0.2 s (timeChanger is still 1.0 here) the fall stage is prepared: the spark
          // sprite and animation are built but not yet shown, and both animator actions start.
          if(_elapsedBikeTime>duration)
          {
            _bikeMovement = BikeMovement.kMoveBikeRightFall;
            _elapsedBikeTime = 0.0f;
            AnimationDefinition ad = Manager.sharedManager().getAnimationDefinitionWithName("spark");
            _sparkAnim = (Animation)new Animation().initWithDefinition(ad);
            _sparkSprite = (CCSprite)new CCSprite().initWithSpriteFrame(ad.getFrame(0));
            _sparkSprite.position = new CGPoint(315865.16f*@global.IPADTOLOCAL,431.0f*@global.IPADTOLOCAL);
            CCIntervalAction _anim = _animator.getAnimationByName(BIKE_ANIM_NAME);
            CCCallFunc _endAction = CCCallFunc.actionWithTarget(this,new SEL("moveRightEnded"));
            // The sequence calls moveRightEnded when the bike animation finishes. The CCSpeed
            // wrapper lets the fall and burst stages change the playback rate without restarting
            // the action.
            _bikeAction = (CCSpeed)new CCSpeed().initWithAction(CCSequence.actions(_anim,_endAction,null),1.0f);
            _bike.runAction(_bikeAction);

            CCIntervalAction _animPursuitGuy = _animator.getAnimationByName(PURSUIT_GUY_ANIM_NAME);
            _pursuitGuyAction = (CCSpeed)new CCSpeed().initWithAction(_animPursuitGuy,1.0f);
            _pursuitGuyEndingImage.runAction(_pursuitGuyAction);
            sparkAddedToCollider = false;
          }
          break;
        case BikeMovement.kMoveBikeRightFall:
          // From here on timeChanger is 1.7, so the slowdown starts at 0.26*1.7 = 0.442 s and the
          // stage lasts 2.57*1.7 = 4.369 s.
          timeChanger = 1.7f;
          float lerpToZeroTime = 0.26f*timeChanger;
          float lerpToZeroDuration = 0.75f;
          float showSparksAt = 0.26f;
          float hideSparksAt = 0.1f;
          duration          = 2.57f*timeChanger;

          

          if(_elapsedBikeTime>lerpToZeroTime)
          {
            // Slows the pursuer's action from 1.0 toward 0.1 using t = elapsed/0.75. The bike runs
            // at 1.1 times that rate, and the pursuer's frame animation is ticked and then given
            // the same speed.
            _pursuitGuyAction.speed = Utils.containedLerp(1.0f,0.1f,_elapsedBikeTime/lerpToZeroDuration);
            _bikeAction.speed = _pursuitGuyAction.speed*1.1f;
            _pgEndAnim.tick(dt);
            _pgEndAnim.speed = _pursuitGuyAction.speed;
            _pursuitGuyEndingImage.setDisplayFrame(_pgEndAnim.getCurrentFrame());
          }

          // Sparks appear at 0.26 s, before the slowdown begins. The spark and sound are added
          // once; the spark then animates for 0.1 s on its own timer before it is taken off the
          // collider.
          if(_elapsedBikeTime>showSparksAt)
          {
            if(!sparkAddedToCollider)
            {
              Manager.sharedManager().controller.collider.addChild(_sparkSprite,3);
              SoundManager.sharedManager().fadeOutCurrentMusic();
              SoundManager.sharedManager().playSound("gs_ending.mp3");
              sparkAddedToCollider = true;
              sparkElapsed = 0;
            }
            sparkElapsed += dt;

            if(sparkElapsed>hideSparksAt)
            {
              Manager.sharedManager().controller.collider.removeChild(_sparkSprite,true);
            }
            else
            {
              _sparkAnim.tick(dt);
              _sparkSprite.setDisplayFrame(_sparkAnim.getCurrentFrame());
            }            
          }
          if(_elapsedBikeTime>duration)
          {
            // Leaving the fall stage restores the bike action to normal speed for the burst.
            _bikeMovement = BikeMovement.kMoveBikeRightBurst;
            _elapsedBikeTime = 0f;
            _bikeAction.speed = 1.0f;
          }
          break;
        
        case BikeMovement.kMoveBikeRightBurst:
          // The pursuer's action now follows the bike's rate of 1.0 while both frame animations
          // keep ticking.
          _bikeAnim.tick(dt);
          _bike.setDisplayFrame(_bikeAnim.getCurrentFrame());
          _pursuitGuyAction.speed = _bikeAction.speed;
          _pgEndAnim.tick(dt);
          _pursuitGuyEndingImage.setDisplayFrame(_pgEndAnim.getCurrentFrame());
          // Set by moveRightEnded once the bike's animator sequence completes. The flag is cleared
          // here so the final stage can reuse it, and the bike's holder node leaves the collider.
          if(_sequenceEnded)
          {
            _sequenceEnded= false;
            _bikeMovement = BikeMovement.kMoveBikeWait;
            _elapsedBikeTime = 0.0f;
            Manager.sharedManager().controller.collider.removeChild(_bike.parent,true);
          }
          break;
        
        case BikeMovement.kMoveBikeWait:
          duration = 0.5f*timeChanger;
          if(_elapsedBikeTime>duration)
          {
            _elapsedBikeTime = 0.0f;
            _bikeMovement = BikeMovement.kMoveBikeLeft;
            // Moves the bike onto the controller at z 8. It is placed one bike width past the
            // right edge at mid-height, mirrored by scaleX -2, and shown at its last frame.
            _bike.parent.removeChild(_bike,true);
            Manager.sharedManager().controller.addChild(_bike,8);
            _spawningPoint = new CGPoint(size.width+_bike.contentSize.width,size.height*0.5f);
            _bike.position = _spawningPoint;
            _bike.rotation = 0.0f;
            _bike.scaleX = -2.0f;
            _bike.scaleY = 2.0f;
            _bike.setDisplayFrame(_bikeAnim.getLastFrame());
            Manager.sharedManager().controller.showGameEndInfo();
          }       
          break;
        
        case BikeMovement.kMoveBikeLeft:
          duration = 0.5f*timeChanger;
          // For 0.85 s the bike slides to one bike width past the left edge and drops 100 scaled
          // units. For example, window width 480 and bike width 60 move x from 540 to -60. After
          // that the end screen is added once and the state rests in kMoveEnded.
          if(_elapsedBikeTime>duration && !_sequenceEnded)
          {
            _sequenceEnded = true;
            _bikeMovement = BikeMovement.kMoveEnded;
            EndScreen _endScreen = new EndScreen().initWithAct(Manager.sharedManager().controller.currentAct).autorelease<EndScreen>();
            Manager.sharedManager().controller.addChild(_endScreen,8);
          }
          else
          {
            c = Utils.lerp(_spawningPoint.x,_spawningPoint.x-size.width-_bike.contentSize.width*2,_elapsedBikeTime/duration);
            d = Utils.lerp(_spawningPoint.y,_spawningPoint.y-100f*@global.IPADTOLOCAL,_elapsedBikeTime/duration);
            _bike.setPosition(new CGPoint(c,d));
          }
          break;
          
        case BikeMovement.kMoveEnded:
          
          break;
      }
      _elapsedBikeTime += dt;
    }
  }

  public override void dealloc()
  {
    base.dealloc();
    _bikeAnim.release<Animation>();
    _animator.release<Animator>();
    _bikeAction.release<CCSpeed>();
    _pursuitGuyAction.release<CCSpeed>();
    _pursuitGuyEndingImage.release<CCSprite>();
  }
}
