/*
 * Runs one play session as a scene: it builds a level from a loader, owns the players, pursuit
 * guys, patrol guys, bullets, effects, tile maps, parallax layers, camera and collider, and
 * advances them every frame from tick according to the current LevelState. Each initController
 * entry point sets the mode and the loader first, then calls initCommonWithAct or
 * initCommonWithTilemapFrame to build the shared scene graph, then preprocessData, then creates
 * the player from a spawn point or from a synthesized checkpoint entity. When every player is
 * dead, tickRunning moves to EndFall; tick waits for the loader before FadeOut, whose fade action
 * calls afterFadeOut at full black and afterFadeIn when clear again. storeCheckpointData snapshots
 * the subsystems, and restartFromCheckpoint rolls them back to that snapshot. Camera speed and
 * position changes are per-frame scheduled callbacks that unschedule themselves and then perform a
 * stored selector.
 */
using System;
using System.Linq;

public class Controller : MCScene, ColliderEvents, EffectTarget
{
	private const string BIKE_ANIM_NAME = "latestBike";
	private const string PURSUIT_GUY_ANIM_NAME = "jumpEndFinal2";

	private const float TIME_TO_SPAWN_NEXT_PG = 30;
	private const float PAUSE_BUTTON_FADE_TIME = 0.2f;
	private const float BIKE_MOVE_DURATION = 1.0f;
	private const float THE_END_ANIM_DURATION = 1.0f;
	private const int PURSUIT_GUYS_TO_SPAWN = 7;
	/// <summary>
	/// Also used by createShakers as the duration of the land shaker.
	/// </summary>
	private const float PURSUIT_GUYS_SPAWN_INTERVAL = 0.3f;
	/// <summary>
	/// canShoot refuses only when more than this many bullets are live, so a shot is still allowed
	/// while exactly three exist.
	/// </summary>
	private const int MAX_BULLETS = 3;
	
	/// <summary>
	/// Key in the user defaults store; endControllerLiteVersionWP7 writes it and
	/// delayedEndControllerLiteVersionWP7 reads and removes it.
	/// </summary>
	private const string RESET_SCORES_TAG = "__resetScoresIfNotFull__";

	private Collider _collider;
	private LevelLoader _loader;
	private ParallaxController _parallax;
	private ParallaxController _defaultParallax;
	private ParallaxController _whiteParallax;
	private ParallaxController _sunsetParallax;
	private ParallaxController _nightParallax;
	private GSwitchTileMap _backTileMap;
	private GSwitchTileMap _frontTileMap;
	private Camera _camera;
	private Player _frontPlayer;
	private Speed _frontPlayerSpeed;
	private NSMutableArray<Player> _players;
	private bool _shouldSplitScreen;
	private CCSpriteBatchNode _fxNode;
	private CCSpriteBatchNode _frontFx;
	private NSMutableArray<PursuitGuy> _pursuitGuys;
	private LevelState _levelState;
	/// <summary>
	/// Zeroed by setupLevelState on every state change and by reInitForAnotherLevel.
	/// </summary>
	private float _customTimeCounter;
	private XTriggerSystem _triggerSystem;
	private NSMutableArray _effects;
	private NSMutableArray _effectsToRemove;
	/// <summary>
	/// Lookup for registerSprite and getSpriteByName; it holds "flash", "fade", "shipFront",
	/// "shipFront_flash", "shipBack" and "shipBack_flash", and registerSprite asserts that each
	/// name is added once.
	/// </summary>
	private NSMutableDictionary _nameToSprite;
	/// <summary>
	/// Parallax name and tint captured at the last checkpoint; restartFromCheckpoint restores both.
	/// </summary>
	private string _parallaxWorldOnCheckpoint;
	private ccColor4B _tintColorOnCheckpoint;
	private ccColor4B _desiredTintColor;
	private Shaker _currentShaker;
	/// <summary>
	/// Order must match ShakePriority's integer values, because shakeWithIntensity indexes this
	/// array with the priority cast to int.
	/// </summary>
	private NSArray _shakers;
	private float _hdrValue;
	private float _checkpointXVal;
	private bool _usePursuitGuys;
	private GameMode _mode;
	/// <summary>
	/// Pending pursuit guy spawn requests; tickRunning honours at most one per frame, and the
	/// controller releases each request when it removes it.
	/// </summary>
	private NSMutableArray _PGCreationRequests;
	/// <summary>
	/// Position and gravity of the most recent invert reported through notifyInvertWithPos;
	/// notifyPursuitGuyDeath uses the position to queue a replacement pursuit guy.
	/// </summary>
	private CGPoint _LastKnownGoodPos;
	private Gravity _lastKnownGravity;
	/// <summary>
	/// Gravity changes reported while no pursuit guy existed; createPursuitGuyWithRequest replays
	/// them onto the next guy it creates and then clears the list.
	/// </summary>
	private NSMutableArray _prevInvertRequests;
	private bool _pendingInvert;
	private CCMenu _menu;
	private CCMenuItemSprite _pauseButton;
	private Score _score;
	private EndlessScore _endlessScore;
	private EntityInfo _spawnPointEntityInfo;
	private InputLayer _inputLayer;
	private string _tilemapFrameName;
	private float _starCamSpeedFactor;
	private float _endCamSpeedFactor;
	private float _camSpeedChangeDuration;
	/// <summary>
	/// Selector performed on this controller once camSpeedChanger reaches its end value; it is
	/// cleared after the call.
	/// </summary>
	private SEL _afterCamSpeedChangeFunc;
	private CGPoint _fakeCamPos;
	private float _startCamPos;
	private float _endCamPos;
	private float _camPosChangeDuration;
	/// <summary>
	/// Selector performed on _camTarget once camPosChanger reaches its end position; it is cleared
	/// after the call.
	/// </summary>
	private SEL _afterCamPosChangeFunc;
	private object _camTarget;
	private int _spawnedGuys;
	private CGPoint _spawningPoint;
	private Animation _bikeAnim;
	private Animation _pgEndAnim;
	private CCSprite _bike;
	private CCSprite _pursuitGuyEndingImage;
	private float _elapsedBikeTime;
	private bool _sequenceEnded;
	private BikeMovement _bikeMovement;
	private Animator _animator;
	private CCSprite _sparkSprite;
	private Animation _sparkAnim;
	private CCSpeed _bikeAction;
	private CCSpeed _pursuitGuyAction;
	private bool _gamePaused;
	private int _currentRun;
	private TutorialScreen _tutScreen;
	private bool _didTutorial;
	/// <summary>
	/// True while slowdown is active: tickRunning scales dt by the slowdown rate, and review
	/// prompts, review flag consumption and same-checkpoint death counting are skipped.
	/// </summary>
	private bool _speedChanger;
	private bool _restartingFromCheckpoint;
	/// <summary>
	/// Checkpoint ids read from checkpointsToReview.plist; _checkpointsToReviewStatus holds one
	/// boolean per entry at the same index, marking checkpoints reached but not yet prompted for.
	/// </summary>
	private NSArray _checkpointsToReview;
	private NSMutableArray _checkpointsToReviewStatus;
	private int _currentCheckpointId;
	private CheckpointClearedAnimation _checkPointClearedAnimation;
	private FootstepManager _footsteps;
	private float _gameTime;
	private bool _tileMapTinted;
	private Explosion _explosion;
	/// <summary>
	/// Pool of PuffEffect objects whose animation finished; addFx takes from it before allocating a
	/// new effect.
	/// </summary>
	private NSMutableArray _freePuffEffects;
	private bool _practiceGameEnd;
	private bool _removedCutsceneAndTutorial;
	/// <summary>
	/// Built by restartGame in normal mode and invoked once by afterFadeOut, then released and
	/// cleared.
	/// </summary>
	private NSInvocation _customRestartInvocation;
	private EntityInfo _camSetupEntity;
	private NSMutableArray<PatrolGuy> _patrolGuys;
	private NSMutableArray<Bullet> _bullets;
	private bool _invertControlsForRevengeMode;
	private PromotionalScreen _promoScreen;
	private int _currentAct;
	private InGameAnimation _inGameAnimation;
	private GameSlowdown _gameSlowdown;
	/// <summary>
	/// Checkpoint at which the last death happened; with the following counter it decides when
	/// restartFromCheckpoint offers slowdown.
	/// </summary>
	private int _deathCheckpoint;
	private int _numberOfDeathsOnSameCheckpoint;
	private bool _shouldAskToUseSlowdown;
	private bool _shouldAskToUseShield;
	private SlowdownState _slowdownState;
	/// <summary>
	/// Slowdown state saved by restartGame in endless mode, where the slowdown object is destroyed
	/// and later rebuilt by restartFromCheckpoint.
	/// </summary>
	private float _slowdownElapsedTime;
	private int _killsByPursuitGuy;
	private bool sparkAddedToCollider;
	private float sparkElapsed;
	/// <summary>
	/// elapsedTime2 is the clock of camSpeedChanger and elapsedTime the clock of camPosChanger;
	/// each is reset to zero when its change completes.
	/// </summary>
	private float elapsedTime2;
	private float elapsedTime;
	
	/// <summary>
	/// Reads the configuration on each access, so values derived from it follow the configuration
	/// current at the moment of use.
	/// </summary>
	static float IPADTOLOCAL	{ get { return Manager.sharedManager().configuration.iPadToLocal; } }
	static float CAM_POS_LIMIT	{ get { return 315673.34f * IPADTOLOCAL; } }

	public NSMutableArray<Player> players
	{
		get { return _players; }
		set { _players = value; }
	}

	public GSwitchTileMap backTileMap
	{
		get { return _backTileMap; }
		set { _backTileMap = value; }
	}
	public GSwitchTileMap frontTileMap
	{
		get { return _frontTileMap; }
		set { _frontTileMap = value; }
	}

	public Camera gameCamera { get { return _camera; } }
	public Speed frontPlayerSpeed { get { return _frontPlayerSpeed; } }
	public Player frontPlayer { get { return _frontPlayer; } }

	public LevelState levelState { get { return _levelState; } }
	public XTriggerSystem triggerSystem { get { return _triggerSystem; } }
	public CCNode fxNode { get { return _fxNode; } }
	public LevelLoader loader { get { return _loader; } }
	public float hdrValue
	{
		get { return _hdrValue; }
		set { _hdrValue = value; }
	}
	public Collider collider { get { return _collider; } }
	public int checkpointNum { get { return _currentCheckpointId; } }
	public ParallaxController currentParallax { get { return _parallax; } }
	public ccColor4B desiredTintColor { get { return _desiredTintColor; } }
	public ccColor4B tintColorOnCheckpoint
	{
		get { return _tintColorOnCheckpoint; }
		set { _tintColorOnCheckpoint = value; }
	}
	public EntityInfo spawnPointEntityInfo { get { return _spawnPointEntityInfo; } }
	public int currentRun { get { return _currentRun; } }
	public Score score { get { return _score; } }
	public EndlessScore endlessScore { get { return _endlessScore; } }
	public GameMode gameMode { get { return _mode; } }
	public bool gamePaused { get { return _gamePaused; } }
	public bool tileMapTinted
	{
		get { return _tileMapTinted; }
		set { _tileMapTinted = value; }
	}

	public int currentAct { get { return _currentAct; } }
	public CCMenu menu { get { return _menu; } }
	public GameSlowdown slowdown { get { return _gameSlowdown; } }
	public int killsByPursuitGuy
	{
		get { return _killsByPursuitGuy; }
		set { _killsByPursuitGuy = value; }
	}

	/// <summary>
	/// Links each back tile map block whose animId is "checkpoint" to the collider checkpoint in
	/// the same tile column. The column is the screen x divided by the tile width and truncated,
	/// e.g. x 640 with tile width 32 gives column 20. Blocks with no matching checkpoint are left
	/// unlinked. Needs the collider's preprocessed data, so preprocessData runs it after
	/// _collider.preprocessData.
	/// </summary>
	public void bindCheckpointsToSprites()
	{
		foreach (VisualBlock block in _backTileMap.blocks)
		{
			if (block.animId != null && block.animId.isEqualToString("checkpoint"))
			{
				float x = block.screenPosition.x;
				int tmpX = (int)(x / Manager.sharedManager().configuration.tileWidth);
				Checkpoint cp = _collider.getCheckpointByLogicX(tmpX);
				if (cp != null)
					cp.beamBlock = block;
			}
		}
	}

	/// <summary>
	/// Calls restart on checkpoints 0, 1, 2 and so on, stopping at the first number for which the
	/// collider returns null, so a gap in the numbering ends the loop early.
	/// </summary>
	public void showAllCheckpoints()
	{
		Checkpoint cp = null;
		int i = 0;
		while ((cp = _collider.getCheckpointByNumber(i++)) != null)
			cp.restart();
	}

	static int NUMBER_QUADS	{ get { return 247; } }
	/// <summary>
	/// Tile map area size scaled to the device, e.g. an iPadToLocal of 0.5 gives 150.
	/// </summary>
	static int AREA_SIZE	{ get { return (int)(300 * Manager.sharedManager().configuration.iPadToLocal); } }

	/// <summary>
	/// Builds the front effect batch node at z 8 and registers the named sprites that other methods
	/// look up. "flash" is centred and scaled up by 100, "fade" is a black sprite outside the batch
	/// at z 1000 with a zero anchor scaled by 80, and the ship front sprites start hidden. Must run
	/// after _nameToSprite exists and only once per dictionary, because registerSprite asserts on
	/// duplicate names.
	/// </summary>
	public void createFrontSprites()
	{
		string frontEffect = Manager.sharedManager().bundle.pathForResource("frontEffects", "png");
		
		_frontFx = new CCSpriteBatchNode().initWithFile(frontEffect, 4).autorelease();
		addChild(_frontFx, 8);
		
		CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("flash.png");
		CCSprite s = CCSprite.spriteWithBatchNode(_frontFx, frame.rect);
		CGSize size = CCDirector.sharedDirector().winSize();
		size.width *= 0.5f;
		size.height *= 0.5f;
		// Centre of the screen scaled by iPadToLocal, e.g. a 1024 by 768 window at factor 1 gives
		// (512, 384).
		CGPoint scaledSize = NSObject.ccpMult(new CGPoint(size.width, size.height), Manager.sharedManager().configuration.iPadToLocal);
		s.position = scaledSize;
		_frontFx.addChild(s, 7);
		s.scale = 100.0f;
		s.visible = false;
		registerSprite(s, "flash");
		
		frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("black.png");
		CCSprite s2 = CCSprite.spriteWithSpriteFrame(frame);
		s2.anchorPoint = CGPoint.Zero;
		addChild(s2, 1000);
		s2.scale = 80.0f;
		s2.visible = false;
		registerSprite(s2, "fade");
		
		frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("shipFront.png");
		CCSprite s3 = CCSprite.spriteWithBatchNode(_frontFx, frame.rect);
		s3.setDisplayFrame(frame);
		_frontFx.addChild(s3, 8);
		s3.visible = false;
		registerSprite(s3, "shipFront");
		
		frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("shipFront_flash.png");
		CCSprite s3f = CCSprite.spriteWithBatchNode(_frontFx, frame.rect);
		s3f.setDisplayFrame(frame);
		_frontFx.addChild(s3f, 8);
		s3f.visible = false;
		registerSprite(s3f, "shipFront_flash");
		
		// The cleared-checkpoint animation exists only in normal and practice modes, and shows
		// score only in normal mode; addCheckpointFx checks for null before using it.
		if (_mode == GameMode.kNormalMode || _mode == GameMode.kPracticeMode)
		{
			_checkPointClearedAnimation =(CheckpointClearedAnimation)new CheckpointClearedAnimation().initWithScoreSupport(_mode == GameMode.kNormalMode);
			addChild(_checkPointClearedAnimation, 19);
		}
	}

	#region Pause/Unpause
	
	/// <summary>
	/// Selector of the pause button; does nothing unless the level is running and not already
	/// paused, so the pause screen cannot stack.
	/// </summary>
	public void pauseAndShowScreen()
	{
		if (!_gamePaused && _levelState == LevelState.kLevelStateRunning)
		{
			pauseGameHideButton(true);
			
			PauseScreen s = new PauseScreen().init().autorelease() as PauseScreen;
			addChild(s, 199);
		}
	}

	/// <summary>
	/// Same guard as pauseAndShowScreen, so a tutorial requested while paused or outside Running is
	/// not shown.
	/// </summary>
	public void showTutorialScreenWithId(string tutId)
	{
		if (!_gamePaused && _levelState == LevelState.kLevelStateRunning)
		{
			_tutScreen = (TutorialScreen)new TutorialScreen().initWithTutorialInfo(TutorialInfoCache.sharedCache().getInfo(tutId), tutId);
			addChild(_tutScreen, 198);
		}
	}
	
	/// <summary>
	/// Hides whichever tutorial screen is current as long as it has an id; the screen is removed
	/// later, when its fade out calls tutorialScreenFadeOutComplete and then clearTutorialScreen.
	/// </summary>
	public void hideTutorialScreenWithId(string tutId)
	{
		if (_tutScreen != null && _tutScreen.tutId != null)
		{
			_tutScreen.hideScreen();
		}
	}

	public void tutorialScreenFadeOutComplete(string tutId)
	{
		clearTutorialScreen(tutId);
	}
	
	/// <summary>
	/// Slides the pause button off screen over PAUSE_BUTTON_FADE_TIME and only then makes it
	/// invisible through hideCallback. In multiplayer the button sits at the left edge and moves
	/// left by its width; otherwise it sits at the top and moves up by its height.
	/// </summary>
	public void hidePauseButton()
	{
		if (_pauseButton.visible == true)
		{
			CCIntervalAction to;
			if (_mode == GameMode.kMultiplayerMode)
			{
				to = CCMoveBy.actionWithDuration(PAUSE_BUTTON_FADE_TIME, new CGPoint(-_pauseButton.contentSize.width, 0));
			}
			else
			{
				to = CCMoveBy.actionWithDuration(PAUSE_BUTTON_FADE_TIME, new CGPoint(0, _pauseButton.contentSize.height));
			}
			_pauseButton.runAction(CCSequence.actions(to, CCCallFuncN.actionWithTarget(this, new SEL("hideCallback")), null));
		}
	}
	
	public void showCallback(CCNode node)
	{
		node.visible = true;
	}
	
	/// <summary>
	/// Reverse of hidePauseButton: the button is made visible first and then slides back by the
	/// same distance it was moved out.
	/// </summary>
	public void showPauseButton()
	{
		if (_pauseButton.visible == false)
		{
			showCallback(_pauseButton);
			
			CCIntervalAction to;
			if (_mode == GameMode.kMultiplayerMode)
			{
				to = CCMoveBy.actionWithDuration(PAUSE_BUTTON_FADE_TIME, new CGPoint(_pauseButton.contentSize.width, 0));
			}
			else
			{
				to = CCMoveBy.actionWithDuration(PAUSE_BUTTON_FADE_TIME, new CGPoint(0, -_pauseButton.contentSize.height));
			}
			_pauseButton.runAction(to);
		}
	}
	
	/** Pausa o jogo */
	public void pauseGameHideButton(bool hideButton)
	{
		if (!_gamePaused)
		{
			_gamePaused = true;
			SoundManager.sharedManager().pause();
			
			foreach (Player p in _players)
			{
				p.pause();
			}
		}
		
		if (hideButton)
		{
			hidePauseButton();
		}
	}
	
	public void pauseGame()
	{
		pauseGameHideButton(false);
	}
	
	/** Tira o jogo da pausa */
	public void unpauseGameShowButton(bool show)
	{
		_gamePaused = false;
		SoundManager.sharedManager().unpauseAndResumeMusic(!_speedChanger);
		
		foreach (Player p in _players)
		{
			p.unpause();
		}
		
		if (show && _pauseButton.visible == false)
		{
			showPauseButton();
		}
	}
	
	public void unpauseGame()
	{
		unpauseGameShowButton(true);
	}
	
	public void hideCallback(CCNode node)
	{
		node.visible = false;
	}
	
	#endregion

	static float IPTL { get { return Manager.sharedManager().configuration.iPadToLocal; } }
	static CGSize BUTTON_SIZE { get { return new CGSize(100 * IPTL, 80 * IPTL); } }
	
	/// <summary>
	/// Positions are relative to the menu, whose children are placed around the screen centre. With
	/// a multiplayer loader the button sits at the left edge, vertically centred; otherwise at the
	/// top centre, e.g. a 768 high window and an 80 high sprite give (0, 344).
	/// </summary>
	public void createPauseButton()
	{
		CGSize winSize = CCDirector.sharedDirector().winSize();
		if (_loader is MultiPlayerLevelLoader)
		{
			string pauseBtnOff = Manager.sharedManager().bundle.pathForResource("pause_mp_off", "png");
			CCSprite spriteOff = CCSprite.spriteWithFile(pauseBtnOff);
			
			string pauseBtnOn = Manager.sharedManager().bundle.pathForResource("pause_mp_on", "png");
			CCSprite spriteOn = CCSprite.spriteWithFile(pauseBtnOn);
			
			_pauseButton = new CCMenuItemSprite().initFromNormalSprite(spriteOff, spriteOn, null, this, new SEL("pauseAndShowScreen")) as CCMenuItemSprite;
            _pauseButton.position = new CGPoint(-winSize.width * 0.5f + spriteOff.contentSize.width * 0.5f, 0);

		}
		else
		{
			string pauseBtnOff = Manager.sharedManager().bundle.pathForResource("pause_on1.4", "png");
			CCSprite spriteOff = CCSprite.spriteWithFile(pauseBtnOff);
			
			string pauseBtnOn = Manager.sharedManager().bundle.pathForResource("pause_off1.4", "png");
			CCSprite spriteOn = CCSprite.spriteWithFile(pauseBtnOn);
			
			_pauseButton = new CCMenuItemSprite().initFromNormalSprite(spriteOff, spriteOn, null, this, new SEL("pauseAndShowScreen")) as CCMenuItemSprite;
            _pauseButton.position = new CGPoint(0, winSize.height * 0.5f - spriteOff.contentSize.height * 0.5f);
		}
		
		_menu.addChild(_pauseButton);
	}

	/// <summary>
	/// Act 0 starts on the default parallax and act 1 on the night one, recording the name for
	/// checkpoint restarts; any other act leaves _parallax as it is.
	/// </summary>
	public void setStartParallax()
	{
		switch (_currentAct)
		{
		case 0:
			changeToParallax("default");
			_parallaxWorldOnCheckpoint = _defaultParallax.name;
			break;

		case 1:
			changeToParallax("night");
			_parallaxWorldOnCheckpoint = _nightParallax.name;
			break;
		}
	}

	/// <summary>
	/// Builds everything the modes share. _mode and _loader must already be set, since both are
	/// read here. The order matters: parallaxes before setStartParallax, _nameToSprite before any
	/// registerSprite call, _menu before createPauseButton, and the tile maps and collider before
	/// the level entry points create players.
	/// </summary>
	public virtual void initCommonWithTilemapFrame(string tilemapFrameName)
	{
		string gameModeStr = Utils.gameModeToString(_mode);
		NSDictionary dic = NSDictionary.dictionaryWithObject(gameModeStr, "gameMode");

		_gameTime = 0.0f;
		
		_bike = null;
		_bikeMovement = BikeMovement.kMoveBikeStartEngine;
		_restartingFromCheckpoint = false;
		
		_speedChanger = false;
		_didTutorial = false;
		_afterCamSpeedChangeFunc = null;
		_camTarget = null;
		_starCamSpeedFactor = 0.0f;
		_endCamSpeedFactor = 0.0f;
		_camSpeedChangeDuration = 0.0f;
		
		// Revenge mode starts without pursuit guys; all other modes start with them enabled,
		// though entry points may switch them off afterwards.
		if (_mode == GameMode.kRevengeMode)
		{
			_usePursuitGuys = false;
		}
		else
		{
			_usePursuitGuys = true;
		}
		
		_checkpointXVal = 0.0f;

		_currentRun = 0;
		
		_tileMapTinted = false;
		
		_customRestartInvocation = null;
		
		_hdrValue = 1.0f;
		_desiredTintColor = new ccColor4B(255, 255, 255, 255);
		_tintColorOnCheckpoint = _desiredTintColor;

		// randomize
		StdC.srandom(StdC.time(null));

		// Must exist before createFrontSprites and the ship back sprites register their names.
		_nameToSprite = new NSMutableDictionary().init();

		// All four parallaxes stay in the scene at z 1; changeToParallax only switches which one
		// is visible and current.
		_defaultParallax = new ParallaxController().initWithName("default") as ParallaxController;
		addChild(_defaultParallax, 1);
		_defaultParallax.setupAsDefault();

		_whiteParallax = new ParallaxController().initWithName("white") as ParallaxController;
		addChild(_whiteParallax, 1);
		_whiteParallax.setupAsWhite();

		_sunsetParallax = new ParallaxController().initWithName("sunset") as ParallaxController;
		addChild(_sunsetParallax, 1);
		_sunsetParallax.setupAsSunset();

		_nightParallax = new ParallaxController().initWithName("night") as ParallaxController;
		addChild(_nightParallax, 1);
		_nightParallax.setupAsNight();

		setStartParallax();

		// Reads _parallax, so setStartParallax must have selected one by this point.
		object selectedSheet = _parallax.sheet;
		
		_tilemapFrameName = tilemapFrameName;
		// The back tile map at z 3 and the front one at z 6 sandwich the collider at z 4 and the
		// effects node at z 5.
		_backTileMap = new GSwitchTileMap().initWithAreaSize(AREA_SIZE, NUMBER_QUADS, _loader.visualBlocks, tilemapFrameName).autorelease() as GSwitchTileMap;
		addChild(_backTileMap, 3);
		
		_frontTileMap = new GSwitchTileMap().initWithAreaSize(AREA_SIZE, NUMBER_QUADS, _loader.frontBlocks, tilemapFrameName).autorelease() as GSwitchTileMap;
		addChild(_frontTileMap, 6);
		
		_collider = new Collider().initWithBlocks(_loader.collisionInfoBlocks) as Collider;
		addChild(_collider, 4);
		
		// Kept when already set, because endless mode fills _players with a player before calling
		// here.
		if (_players == null)
		{
			_players = new NSMutableArray<Player>().init();
		}
		if (_pursuitGuys == null)
		{
			_pursuitGuys = new NSMutableArray<PursuitGuy>().init();
		}
		_patrolGuys = new NSMutableArray<PatrolGuy>().init();
		_bullets = new NSMutableArray<Bullet>().init();
		
		// The collider holds the same arrays, so objects the controller adds or removes are seen
		// by collision without further calls.
		_collider.players = _players;
		_collider.pursuitGuys = _pursuitGuys;
		_collider.patrolGuys = _patrolGuys;
		_collider.bullets = _bullets;
		
		_camera = new Camera();
		
		// From here on tick runs every frame, in the Starting state until setLevelState is called.
		schedule(new SEL("tick"));
		
		_levelState = LevelState.kLevelStateStarting;
		_customTimeCounter = 0.0f;
		
		_triggerSystem = new XTriggerSystem().initWithEntities(_loader.entities) as XTriggerSystem;
		
		string shipBack = Manager.sharedManager().bundle.pathForResource("shipBack", "png");
		CCSprite s2 = CCSprite.spriteWithFile(shipBack);
		addChild(s2, 2);
		s2.visible = false;
		registerSprite(s2, "shipBack");
		
		string shipBackFlash = Manager.sharedManager().bundle.pathForResource("shipBack_flash", "png");
		CCSprite s2f = CCSprite.spriteWithFile(shipBackFlash);
		addChild(s2f, 2);
		s2f.visible = false;
		registerSprite(s2f, "shipBack_flash");
		
		_effects = new NSMutableArray().init();
		string playerEffect = Manager.sharedManager().bundle.pathForResource("playerEffects1.4", "png");
		
		_fxNode = new CCSpriteBatchNode().initWithFile(playerEffect, 10).autorelease();
		addChild(_fxNode, 5);
		
		createFrontSprites();
		
		_currentShaker = null;
		createShakers();
		
		_effectsToRemove = new NSMutableArray().init();
		
		_PGCreationRequests = new NSMutableArray().init();
		_pendingInvert = false;
		_prevInvertRequests = new NSMutableArray().init();
		
		// Retained separately because reInitForAnotherLevel removes every child and later adds the
		// menu back.
		_menu = CCMenu.menuWithItems(null).retain();
		addChild(_menu, 50);
		
		createPauseButton();
		
		_score = null;
		_endlessScore = null;

		SoundManager.sharedManager().playMusic("gs_ingameMusic.mp3");
		
		_inputLayer = (InputLayer)new InputLayer().init();
		_inputLayer.@delegate = this;
		addChild(_inputLayer, 20);

		string cpsReviewPlist = CCFileUtils.fullPathFromRelativePath("checkpointsToReview.plist");
		_checkpointsToReview = new NSArray().initWithContentsOfFile(cpsReviewPlist);
		// One false flag per plist entry, so the two arrays always have the same length.
		int checkpointsLength = _checkpointsToReview.count();
		_checkpointsToReviewStatus = new NSMutableArray().initWithCapacity(checkpointsLength);
		
		for (int i = 0; i < checkpointsLength; ++i)
		{
			_checkpointsToReviewStatus.addObject(NSNumber.numberWithBool(false));
		}
		
		_freePuffEffects = new NSMutableArray().initWithCapacity(3);
		
		_explosion = null;
		
		_practiceGameEnd = false;
		_removedCutsceneAndTutorial = false;
		
		_invertControlsForRevengeMode = false;

		AntiPortal.shutdown();

		// Only normal and endless modes get a slowdown object; other modes leave _gameSlowdown
		// null.
		if(_mode == GameMode.kNormalMode || _mode == GameMode.kEndlessMode) {
			_gameSlowdown = (GameSlowdown)new GameSlowdown().init();
			_gameSlowdown.connectToController(this);
			addChild(_gameSlowdown, 51);
		}
		
		// Seeds the death tracking with the starting checkpoint and the count persisted in the
		// savegame, so the count survives a new session on the same checkpoint.
		_deathCheckpoint = _currentCheckpointId;
		_numberOfDeathsOnSameCheckpoint = Savegame.sharedSavegame().numDeathsOnSameCheckpoint;
		_shouldAskToUseSlowdown = false;
		_shouldAskToUseShield = false;
	}

	/// <summary>
	/// Finds the last review entry not greater than the current checkpoint and returns true once if
	/// its flag is set and slowdown is off, clearing the flag. With a list of 3, 7 and 12: current
	/// 7 gives index 1; current 9 walks past 3 and 7, hits 12 and steps back to index 1; current 2
	/// gives index -1 and current 20 gives index 3, both out of range, so false. The result is an
	/// NSNumber because it is passed as a selector to the review request.
	/// </summary>
	public NSNumber verifyReviewConditions()
	{
		int indexFound = 0;
		foreach(var checkpointFromReview in _checkpointsToReview)
		{
			if (checkpointFromReview.intValue() == _currentCheckpointId)
			{
				break;
			}
			
			if (checkpointFromReview.intValue() > _currentCheckpointId)
			{
				--indexFound;
				break;
			}
			
			++indexFound;
		}
		
		// get checkpoint info			
		if (indexFound >= 0 && indexFound < _checkpointsToReview.count()) {
			NSNumber checkpointStatus = (NSNumber)_checkpointsToReviewStatus.objectAtIndex(indexFound);
			
			// check the cp need review and is not in speed challenge		
			if (checkpointStatus.boolValue() == true && _speedChanger == false)
			{
				_checkpointsToReviewStatus.replaceObjectAtIndex(indexFound, NSNumber.numberWithBool(false));
				return NSNumber.numberWithBool(true);
			}
		}

		return NSNumber.numberWithBool(false);
	}

	/// <summary>
	/// Maps the act to its tile map frame; acts other than 1 and 2 pass a null frame name.
	/// </summary>
	public virtual void initCommonWithAct(ActLevelLoaderId actId)
	{
		string tilemapFrameName = null;
		switch (actId)
		{
		case ActLevelLoaderId.kAct1:
			tilemapFrameName = "CreamySingle.png";
			break;
		
		case ActLevelLoaderId.kAct2:
			tilemapFrameName = "GlowRed.png";
			break;
		}
		
		initCommonWithTilemapFrame(tilemapFrameName);
	}
	
	/// <summary>
	/// Tears down and rebuilds the level objects for a new loader while keeping players, pursuit
	/// guys, parallaxes, menu and the named sprites. Players and pursuit guys are detached without
	/// cleanup so they survive the collider's release and the removal of all children, then added
	/// to the new collider. The named sprites are fetched before removeAllChildrenWithCleanup so
	/// they can be re-added afterwards.
	/// </summary>
	public void reInitForAnotherLevel()
	{
		foreach (Player p in _players)
		{
			_collider.removeChild(p, false);
		}

		foreach (PursuitGuy p in _pursuitGuys)
		{
			_collider.removeChild(p, false);
		}

		_collider.release();
		
		_triggerSystem.release();
		
		_effectsToRemove.removeAllObjects();
		_effects.removeAllObjects();
		
		CCSprite flash = getSpriteByName("flash");
		CCSprite fade = getSpriteByName("fade");
		CCSprite s1 = getSpriteByName("shipFront");
		CCSprite s2 = getSpriteByName("shipBack");
		
		flash.visible = false;
		
		_frontFx.removeAllChildrenWithCleanup(false);
		removeAllChildrenWithCleanup(true);
		
		_inputLayer.release();
		_inputLayer = (InputLayer)new InputLayer().init();
		_inputLayer.@delegate = this;
		addChild(_inputLayer, 20);
		
		addChild(_defaultParallax, 1);
		addChild(_whiteParallax, 1);
		addChild(_sunsetParallax, 1);
		addChild(_nightParallax, 1);
		
		changeToParallax("default");
		
		_backTileMap = new GSwitchTileMap().initWithAreaSize(AREA_SIZE, NUMBER_QUADS, _loader.visualBlocks, _tilemapFrameName).autorelease() as GSwitchTileMap;
		addChild(_backTileMap, 3);
		
		_frontTileMap = new GSwitchTileMap().initWithAreaSize(AREA_SIZE, NUMBER_QUADS, _loader.frontBlocks, _tilemapFrameName).autorelease() as GSwitchTileMap;
		addChild(_frontTileMap, 6);
		
		_collider = new Collider().initWithBlocks(_loader.collisionInfoBlocks) as Collider;
		addChild(_collider, 4);
		
		_collider.players = _players;
		_collider.pursuitGuys = _pursuitGuys;
		_collider.patrolGuys = _patrolGuys;
		_collider.bullets = _bullets;

		// reset the camera
		CameraMode mode = _camera.mode;
		// The camera is replaced but keeps its mode, so kill and don't-kill behaviour carries over
		// to the new level.
		_camera.release();
		_camera = new Camera().init() as Camera;
		_camera.setMode(mode);
		
		// add players to collider again
		foreach (Player p in _players)
		{
			_collider.addChild(p);
		}
		
		foreach (PursuitGuy p in _pursuitGuys)
		{
			_collider.addChild(p);
		}
		
		addChild(_menu, 50);
		
		string frontEffect = Manager.sharedManager().bundle.pathForResource("frontEffects", "png");
		
		_frontFx = new CCSpriteBatchNode().initWithFile(frontEffect, 4).autorelease();
		addChild(_frontFx, 8);
		
		_frontFx.addChild(flash, 7);
		_frontFx.addChild(s1, 7);
		
		addChild(fade, 1000);
		
		addChild(s2, 2);

		// Fades the black overlay out over half a second; afterFadeIn then hides it.
		CCFadeOut sf = CCFadeOut.actionWithDuration(0.5f);
		CCIntervalAction safter = CCSequence.actions(sf, CCCallFunc.actionWithTarget(this, new SEL("afterFadeIn")), null);
		fade.stopAllActions();
		fade.runAction(safter);
		
		_freePuffEffects.removeAllObjects();

		string playerEffect = Manager.sharedManager().bundle.pathForResource("playerEffects1.4", "png");
		_fxNode = new CCSpriteBatchNode().initWithFile(playerEffect, 10).autorelease();
		addChild(_fxNode, 5);
		
		_triggerSystem = new XTriggerSystem().initWithEntities(_loader.entities) as XTriggerSystem;
		_customTimeCounter = 0.0f;
		AntiPortal.shutdown();
	}

	/// <summary>
	/// Creates a player with a base x speed of 150 times the scaling factor and centres the camera
	/// on it horizontally, e.g. pos.x 800 in a 1024 wide window puts the camera at 288.
	/// </summary>
	public Player createPlayer(Players id, CGPoint pos)
	{
		Speed speed = new Speed().initWithBaseSpeed(new CGPoint(150.0f * Manager.sharedManager().configuration.scalingFactor, global.PLAYER_BASE_SPEED_Y), new CGPoint(global.PLAYER_BASE_ACCEL_X, 0)).autorelease() as Speed;

		Player p = (new Player().initWithId(id, speed)).autorelease() as Player;
		p.idle();
		p.setStartingPosition(pos, speed.baseSpeed, Gravity.kGravityDown);
		p.position = pos;

		CGSize winSize = CCDirector.sharedDirector().winSize();
		_camera.initWithPos(new CGPoint(pos.x - winSize.width * 0.5f, 0));
		_frontPlayerSpeed = speed;
		
		_players.addObject(p);
		_collider.addChild(p);
		
		return p;
	}

	/// <summary>
	/// Creates a player of the class named by className from a spawn entity. StartSpeedX is scaled
	/// by iPadToLocal. The gravity flag is read from the entity only in multiplayer or endless
	/// mode; everywhere else the player starts with gravity down. The newest player becomes
	/// _frontPlayer. The camera and collider checks matter because endless mode calls this before
	/// initCommonWithAct has created them.
	/// </summary>
	public Player createPlayer(Players id, EntityInfo spawnPoint, bool isMultiplayer, bool skipMorph, string className)
	{
		// get values from entity
		
		float speed = spawnPoint.parameters.objectForKey("StartSpeedX").floatValue();
		bool gravityDown = true;
		// in multiplayer always invert the player
		if (isMultiplayer || _mode == GameMode.kEndlessMode)
		{
			gravityDown = spawnPoint.parameters.objectForKey("GravityDown").boolValue();
		}
		
		CGPoint p = spawnPoint.screenPosition;
		
		Speed playerSpeed = new Speed().initWithBaseSpeed(new CGPoint(speed * Manager.sharedManager().configuration.iPadToLocal * 1.0f, global.PLAYER_BASE_SPEED_Y), new CGPoint(global.PLAYER_BASE_ACCEL_X, 0)).autorelease() as Speed;
		
		// create player
		System.Type cl = NSObject.NSClassFromString(className);
		Player player = ((Player)ObjectRTTID.alloc(cl)).initWithId(id, playerSpeed, isMultiplayer).autorelease() as Player;
		
		Gravity gravity = gravityDown ? Gravity.kGravityDown : Gravity.kGravityUp;
		// skipMorph skips the idle call, which the single player entry point uses when the spawn
		// lies before the camera setup entity.
		if(!skipMorph) {
			player.idle();
		}
		player.setStartingPosition(p, playerSpeed.baseSpeed, gravity);
		player.position = p;

		// Gravity is inverted after setStartingPosition, so the starting position is set up before
		// the inversion and then reapplied.
		if(!gravityDown) {
			player.invertGravity();
		}

		// reset position after inverting gravity
		player.position = player.startingPosition;
		
		CGSize winSize = CCDirector.sharedDirector().winSize();

		if(_camera != null)
		{
			_camera.initWithPos(new CGPoint(p.x - winSize.width * 0.5f, 0));
		}
		_frontPlayerSpeed = playerSpeed;
		_frontPlayer = player;
		
		_players.addObject(player);
		
		if(_collider != null)
		{
			_collider.addChild(player);
		}

		return player;
	}

	public Player createPlayer(Players id, EntityInfo spawnPoint, bool isMultiplayer, bool skipMorph)
	{
		return createPlayer(id, spawnPoint, isMultiplayer, skipMorph, "Player");
	}

	public Player createPlayer(Players id, EntityInfo spawnPoint)
	{
		return createPlayer(id, spawnPoint, false, false);
	}

	/// <summary>
	/// Places a running pursuit guy immediately, without a request, one player-width left of the
	/// camera position and at the front player's starting height, and turns pursuit guys on.
	/// </summary>
	public void spawnPursuitGuyAtCameraPos()
	{
		_usePursuitGuys = true;
		
		CGPoint pointToSpawn = _camera.camPosition;
		
		PursuitGuy obj;
		
		// if it is not going to invert we must do set the position different so polygon.top and down
		// update correctly the offset of the setting pos animation
		obj = (PursuitGuy)new PursuitGuy().initWithPlayer(_frontPlayer, 	0.0f			);
		obj.setStartingPosition(pointToSpawn, _frontPlayer.speed.baseSpeed, _frontPlayer.gravity);
		obj.position = new CGPoint(pointToSpawn.x - _frontPlayer.polygon.right, _frontPlayer.startingPosition.y);
		obj.run();
		
		_pursuitGuys.addObject(obj);
		_collider.addChild(obj);
	}

	/// <summary>
	/// Only queues a request at the front player's position; tickRunning creates the guy later once
	/// the request position has left the screen on the left.
	/// </summary>
	public void spawnPursuitGuys()
	{
		CGPoint pos = _frontPlayer.position;
		PGCreateRequest q = (PGCreateRequest)new PGCreateRequest().initWithPos(pos, _frontPlayer);
		_PGCreationRequests.addObject(q);
	}
	
	/// <summary>
	/// Unschedules itself first, so when scheduled it runs once. It asks the front player for a
	/// request only when no pursuit guy exists and none is queued.
	/// </summary>
	public void createNewPGRequestAtPlayerPos()
	{
		unschedule(new SEL("createNewPGRequestAtPlayerPos"));

		// there was no shield so there must be no PG
		if (_pursuitGuys.count() > 0 || _PGCreationRequests.count() > 0)
			return;

		_frontPlayer.createNewPGRequestWithValidPos();
	}

	/// <summary>
	/// Creates a pursuit guy from a request if its position passes the non-player bounds check,
	/// which allows one screen width of margin on either side. The guy either inverts or starts
	/// running, depending on the request, and then replays any queued inverts. An out-of-bounds
	/// request returns null and asks the front player for a new request instead.
	/// </summary>
	public PursuitGuy createPursuitGuyWithRequest(PGCreateRequest request)
	{
		PursuitGuy obj;
		// create at screen x location "position" and at the same distance from Y axis relative to the player that currently
		// reigns in the game (player x position + some distance)
		CGPoint position = request.position;
		
		// if it is not going to invert we must do set the position different so polygon.top and down
		// update correctly the offset of the setting pos animation
		obj = (PursuitGuy)new PursuitGuy().initWithPlayer(_frontPlayer, 	0.0f			);
		obj.setStartingPosition(position, _frontPlayer.speed.baseSpeed, request.gravity);

		obj.position = new CGPoint(position.x, position.y);
				
		if (checksBoundaries(obj.position, false))
		{
			if (request.shouldInvert)
			{
				obj.invertGravity();
			}
			else
			{
				obj.run();
			}
			
			_pursuitGuys.addObject(obj);
			_collider.addChild(obj);
			
			if(_pendingInvert) {
				int count = _prevInvertRequests.count();
				for (int i = 0; i < count; i++)
				{
					GravityChangeCP q = (GravityChangeCP)_prevInvertRequests.objectAtIndex(i);
					obj.notifyInvertWithRequest(q);
				}
				_pendingInvert = false;
				_prevInvertRequests.removeAllObjects();
			}

			return obj;	
		}
		else
		{
			_frontPlayer.createNewPGRequestWithValidPos();
		}
		
		return null;
	}

	/// <summary>
	/// Order matters: bindCheckpointsToSprites looks checkpoints up in the collider, which needs
	/// its preprocessed data first.
	/// </summary>
	public void preprocessData()
	{
		_collider.preprocessData();
		bindCheckpointsToSprites();
	}

	/// <summary>
	/// Starts a story act, at its beginning when checkpointNumber is -1 or at the numbered
	/// checkpoint otherwise. The start posts the chapter begin notification, and act 1 also enables
	/// pursuit guys. A checkpoint start synthesizes a spawn entity at the checkpoint and forces the
	/// trigger system to that position. The score is then rebuilt from the act's savegame info.
	/// </summary>
	public virtual object initControllerSinglePlayerLevelWithAct(ActLevelLoaderId actId, int checkpointNumber)
	{
		if (init() != null)
		{
			_shouldSplitScreen = false;
			
			_mode = GameMode.kNormalMode;
			_currentAct = (int)actId;

			string key = NSString.stringWithFormat("%d", actId);
			_loader = Manager.sharedManager().getLevelLoaderWithKey(key).retain();
			
			initCommonWithAct(actId);
			if (actId == ActLevelLoaderId.kAct2)
			{
				changeToParallax("night");
				_parallaxWorldOnCheckpoint = _nightParallax.name;
			}

			preprocessData();
			
			// we must add all players
			NSArray<EntityInfo> spawnPoints = _loader.getEntitiesOfType("SpawnPoint");
			
			// check if we found the spawnpoints
			NSObject.NSAssert(spawnPoints.count() > 0, "Did not find any spawn points in the level so cant start the level normally");
			_spawnPointEntityInfo = spawnPoints.objectAtIndex(0);
			
			EntityInfo spawnPoint = null;
			bool shouldCreatePursuitGuys = false;
			if (checkpointNumber == -1)
			{
				_usePursuitGuys = false;

				string notificationString = null;
				switch (_currentAct)
				{
				case 0:
					notificationString = "runChapterBegin";
					break;

				case 1:
					notificationString = "rescueChapterBegin";
					_usePursuitGuys = true;
					shouldCreatePursuitGuys = true;
					break;
				}
				NSNotificationCenter.defaultCenter().postNotificationName(notificationString, this);
			}
			else
				shouldCreatePursuitGuys = true;
			
			if (checkpointNumber >= 0)
			{
				Checkpoint cp = _collider.getCheckpointByNumber(checkpointNumber);
				
				cp.forceAnimationComplete();
				
				_currentCheckpointId = cp.checkpointId;
				
				NSMutableDictionary parameters = NSMutableDictionary.dictionary();
				parameters.setObject(NSNumber.numberWithBool(true), "GravityDown");
				// Divided by iPadToLocal because createPlayer multiplies StartSpeedX by it again,
				// e.g. speed 300 at factor 0.5 is stored as 600 and comes back as 300.
				parameters.setObject(NSNumber.numberWithFloat(cp.speed / Manager.sharedManager().configuration.iPadToLocal), "StartSpeedX");
				
				CGPoint spawnPointPos = new CGPoint(cp.getXValue(), cp.getYValueForFactor(0.0f));

				spawnPoint = new EntityInfo().initWithPosition(spawnPointPos, "SpawnPoint", NSDictionary.dictionaryWithDictionary(parameters)).autorelease() as EntityInfo;
				
				float x = spawnPoint.screenPosition.x;
				CGSize winSize2 = CCDirector.sharedDirector().winSize();
				// Triggers are evaluated up to half a screen ahead of the spawn x, matching what
				// the camera will show when centred on the player.
				float offset = spawnPoint.screenPosition.x + winSize2.width * 0.5f;
				
				_triggerSystem.forcePlayerPos(x, offset, this);
				_triggerSystem.storeCheckpointData();
				
				_parallaxWorldOnCheckpoint = _parallax.name;
				unloadTutorialAndCutscene();
			}
			else
				spawnPoint = _spawnPointEntityInfo;

			_camSetupEntity = null;
			bool hideCharacter = false;
			spawnPoints = _loader.getEntitiesOfType("CamSetupEntity");
			if (spawnPoints.count() > 0)
			{
				_camSetupEntity = spawnPoints.objectAtIndex(0).retain();
				// A spawn before the camera setup entity means the player starts in the
				// camera-setup section: it skips idle and the state goes straight to Running
				// below.
				hideCharacter = spawnPoint.screenPosition.x < _camSetupEntity.screenPosition.x;
			}
			createPlayer(Players.kPlayerBlue, spawnPoint, false, hideCharacter);
			
			if (shouldCreatePursuitGuys)
			{
				spawnPursuitGuys();
			}
			
			CGSize winSize = CCDirector.sharedDirector().winSize();
			float camSetupEntityX = _camSetupEntity != null ? _camSetupEntity.screenPosition.x : 0;
			// If the camera starts left of the setup entity it is moved so the entity is centred;
			// in act 1 the camera also waits for a player trigger.
			if (_camera.camPosition.x < camSetupEntityX)
			{
				// the camera is going up so we configure in a way that it follows the axis
				_camera.setupFromPos(new CGPoint(camSetupEntityX - winSize.width * 0.5f, _camera.camPosition.y));
				if (actId == ActLevelLoaderId.kAct1)
				{
					_camera.setWaitForPlayerTriggerMode();
				}
			}
			
			if (hideCharacter)
			{
				setLevelState(LevelState.kLevelStateRunning);
			}

			// Dark tint for a player restarting inside a tinted section; (50, 50, 50) matches the
			// other entry points.
			if (_tileMapTinted)
			{
				Player p = _players.objectAtIndex(0);
				p.isTinted = true;
				p.wasTintedInCheckpoint = true;
				ccColor3B color = new ccColor3B(50, 50, 50);
				p.animation.sprite.color = color;
			}

			ActInfo info = Savegame.sharedSavegame().getActInfoForActNumber((int)actId);

			_score = new Score().initInCheckpoint(info.currentCheckpoint, info.currentScore, info.timeSpentInLastCheckpoint, Savegame.sharedSavegame().currentPracticeCheckpoint) as Score;
			_score.connectToController(this);

			// Same camera stop as storeCheckpointData uses when this checkpoint is reached during
			// play: the camera speed goes to zero over one second and endControllerLiteVersion
			// follows.
			if(Utils.isLite() && checkpointNumber == 12) {
				changeCameraSpeedFactorTo(0.0f, 1.0f, new SEL("endControllerLiteVersion"));
			}
		}
		
		return this;
	}
	
	/// <summary>
	/// Resumes at the checkpoint saved for this act, which may be -1 for the act start.
	/// </summary>
	public virtual object initControllerSinglePlayerLevelWithAct(ActLevelLoaderId actId)
	{
		int checkpointNumber = Savegame.sharedSavegame().currentCheckpointForAct((int)actId);
		return initControllerSinglePlayerLevelWithAct(actId, checkpointNumber);
	}
		
	/// <summary>
	/// Credits use their own level and tile map frame and never use pursuit guys.
	/// </summary>
	public virtual object initControllerCreditsLevel()
	{
		if (init() != null)
		{
			_shouldSplitScreen = false;
			
			_mode = GameMode.kCreditsMode;
			_loader = new LevelLoader().initWithLevelName("levelCredits") as LevelLoader;
			
			initCommonWithTilemapFrame("CRLightCubeGray.png");
			
			preprocessData();
			
			// we must add all players
			NSArray<EntityInfo> spawnPoints = _loader.getEntitiesOfType("SpawnPoint");
			
			// check if we found the spawnpoints
			NSObject.NSAssert(spawnPoints.count() > 0, "Did not find any spawn points in the level so cant start the level normally");
			_spawnPointEntityInfo = spawnPoints.objectAtIndex(0);
			
			createPlayer(Players.kPlayerBlue, _spawnPointEntityInfo);

			_usePursuitGuys = false;
		}
		return this;
	}
	
	/// <summary>
	/// Starts a custom launch. "preprocessed" and "act2" reuse the act loaders with act ids 0 and
	/// 1; any other name loads an XML level. The info entity supplies the checkpoint, the
	/// invertControls flag and, as a factor, the spawn height. The mode is assigned only at the
	/// end, so initCommonWithAct runs with the mode field's earlier value. The camera is put in
	/// don't-kill mode.
	/// </summary>
	public virtual object initControllerCustomLevel(string filename, EntityInfo info)
	{
		if (init() != null)
		{
			_shouldSplitScreen = false;
			
			string actId = null;
			if (filename.isEqualToString("preprocessed"))
			{
				actId = "0";
				
				_loader = Manager.sharedManager().getLevelLoaderWithKey(actId).retain();
			}
			else if (filename.isEqualToString("act2"))
			{
				actId = "1";
				
				_loader = Manager.sharedManager().getLevelLoaderWithKey(actId).retain();
			}
			else
			{
				// use xml loader
				_loader = new LevelLoader().initWithLevelName(filename) as LevelLoader;
			}
			_currentAct = actId.intValue();

			initCommonWithAct((ActLevelLoaderId)_currentAct);
			
			_didTutorial = true;
			_invertControlsForRevengeMode = info.parameters.objectForKey("invertControls").boolValue();
			preprocessData();
			
			// get the spawnpoint
			NSArray<EntityInfo> spawnPoints = _loader.getEntitiesOfType("SpawnPoint");
			
			// check if we found the spawnpoints
			NSObject.NSAssert(spawnPoints.count() > 0, "Did not find any spawn points in the level so cant start the level normally");
			_spawnPointEntityInfo = spawnPoints.objectAtIndex(0);

			// we must test if it has a checkpoint
			object chkValue = info.parameters.objectForKey("CheckpointNumber");
			int cpInd = chkValue.intValue();
			EntityInfo spawnPoint = null;
			if (cpInd >= 0)
			{

				Checkpoint cp = _collider.getCheckpointByNumber(cpInd);
				
				cp.forceAnimationComplete();
				
				_currentCheckpointId = cp.checkpointId;
				
				NSMutableDictionary parameters = NSMutableDictionary.dictionary();
				parameters.setObject(NSNumber.numberWithBool(true), "GravityDown");
				parameters.setObject(NSNumber.numberWithFloat(cp.speed / Manager.sharedManager().configuration.iPadToLocal), "StartSpeedX");
				
				CGPoint spawnPointPos = new CGPoint(cp.getXValue(), cp.getYValueForFactor(info.screenPosition.y));
				
				spawnPoint = info;
				// The caller's entity is overwritten in place and then used as the spawn point.
				spawnPoint.overridePosition(spawnPointPos, "SpawnPoint", NSDictionary.dictionaryWithDictionary(parameters));
				
				float x = spawnPoint.screenPosition.x;
				CGSize winSize = CCDirector.sharedDirector().winSize();
				float offset = spawnPoint.screenPosition.x + winSize.width * 0.5f;
				
				_triggerSystem.forcePlayerPos(x, offset, this);
				_triggerSystem.storeCheckpointData();
				
				_parallaxWorldOnCheckpoint = _parallax.name;
			}
			else
				spawnPoint = _spawnPointEntityInfo;
			
			createPlayer(Players.kPlayerBlue, spawnPoint);

			if (_tileMapTinted)
			{
				Player p = _players.objectAtIndex(0);
				p.isTinted = true;
				p.wasTintedInCheckpoint = true;
				ccColor3B color = new ccColor3B(50, 50, 50);
				p.animation.sprite.color = color;
			}

			_mode = GameMode.kNormalMode;
			_camera.setMode(CameraMode.kDontKillPlayerMode);
		}
		return this;
	}
	
	/// <summary>
	/// Starts practice on act 1's loader from the checkpoint in info, without pursuit guys or
	/// score. _checkpointXVal is taken from the first node of the checkpoint after the saved
	/// practice checkpoint, which is the goal of the run.
	/// </summary>
	public virtual object initControllerPracticeLevel(string filename, EntityInfo info)
	{
		if (init() != null)
		{
			_shouldSplitScreen = false;
			
			_mode = GameMode.kPracticeMode;
			
			string key = NSString.stringWithFormat("%d", 0);
			_loader = Manager.sharedManager().getLevelLoaderWithKey(key).retain();
			
			initCommonWithAct(ActLevelLoaderId.kAct1);
			
			preprocessData();

			// get the spawnpoint
			NSArray<EntityInfo> spawnPoints = _loader.getEntitiesOfType("SpawnPoint");
			
			// check if we found the spawnpoints
			NSObject.NSAssert(spawnPoints.count() > 0, "Did not find any spawn points in the level so cant start the level normally");
			_spawnPointEntityInfo = spawnPoints.objectAtIndex(0);
			
			// we must test if it has a checkpoint
			object chkValue = info.parameters.objectForKey("CheckpointNumber");
			int cpInd = chkValue.intValue();
			EntityInfo spawnPoint = null;
			if (cpInd >= 0)
			{
				Checkpoint cp = _collider.getCheckpointByNumber(cpInd);
				
				cp.forceAnimationComplete();
				
				_currentCheckpointId = cp.checkpointId;
				
				NSMutableDictionary parameters = NSMutableDictionary.dictionary();
				parameters.setObject(NSNumber.numberWithBool(true), "GravityDown");
				parameters.setObject(NSNumber.numberWithFloat(cp.speed / Manager.sharedManager().configuration.iPadToLocal), "StartSpeedX");
				
				// the y = 0 is not true
				CGPoint spawnPointPos = new CGPoint(cp.getXValue(), cp.getYValueForFactor(0));
				
				spawnPoint = info;
				spawnPoint.overridePosition(spawnPointPos, "SpawnPoint", NSDictionary.dictionaryWithDictionary(parameters));
				
				float x = spawnPoint.screenPosition.x;
				CGSize winSize = CCDirector.sharedDirector().winSize();
				float offset = spawnPoint.screenPosition.x + winSize.width * 0.5f;
				
				_triggerSystem.forcePlayerPos(x, offset, this);
				_triggerSystem.storeCheckpointData();
				
				_parallaxWorldOnCheckpoint = _parallax.name;
			}
			else
				spawnPoint = _spawnPointEntityInfo;
			
			createPlayer(Players.kPlayerBlue, spawnPoint);
			
			_usePursuitGuys = false;

			if (_tileMapTinted)
			{
				Player p = _players.objectAtIndex(0);
				p.isTinted = true;
				p.wasTintedInCheckpoint = true;
				ccColor3B color = new ccColor3B(50, 50, 50);
				p.animation.sprite.color = color;
			}

			// get current checkpoint to compute the scorefor time
			int currentCheckpoint = Savegame.sharedSavegame().currentPracticeCheckpoint + 1;
			Checkpoint cp1 = _collider.getCheckpointByNumber(currentCheckpoint);
			CheckpointNode cpn1 = cp1.getNode(0);
			_checkpointXVal = cpn1.pos.x;
			// there is no score here
		}
		return this;
	}

	/// <summary>
	/// Reached after setupPracticeGameEnd brings the camera speed to zero. Locks camera speed,
	/// stops the player's sonic boom, pauses and shows a popup chosen by whether act 0 is
	/// completed.
	/// </summary>
	public void endControllerPracticeLevel()
	{
		// stop camera and player
		_camera.speedLocked = true;
		
		_frontPlayer.stopSonicBoom();
		
		pauseGameHideButton(true);

		if (Savegame.sharedSavegame().completedAct(0))
		{
			addChild(PopupDescriptionCache.popupWithDescriptionName("practiceModeEndLevelGameFinished", this), 1000);
		}
		else
		{
			addChild(PopupDescriptionCache.popupWithDescriptionName("practiceModeEndLevel", this), 1000);
		}
	}

	public void showEndingPromotionalScreen() // only for the lite version
	{
		pauseGameHideButton(true);
		_promoScreen = new PromotionalScreen().initWithLaterSelector(new SEL("returnToMenuAndAskForReview"), Manager.sharedManager()).autorelease() as PromotionalScreen;
		addChild(_promoScreen, 198);
	}

	/// <summary>
	/// Counts toward the same numberDeathsLite that setupLevelState uses to decide when to show
	/// this screen.
	/// </summary>
	public void showIntermediatePromotionalScreen() // only for the lite version
	{
		pauseGameHideButton(true);
		_promoScreen = new PromotionalScreen().initWithLaterSelector(new SEL("hidePromoScreen"), this).autorelease() as PromotionalScreen;
		addChild(_promoScreen, 198);
		
		Savegame.sharedSavegame().numberDeathsLite++;
	}
	
	public void showTrialSlowdownsPromotionalScreen() // only for the lite version
	{
		pauseGameHideButton(true);
		_promoScreen = new PromotionalScreen().initNoCoundownWithLaterSelector(new SEL("hidePromoScreen"), this).autorelease() as PromotionalScreen;
		addChild(_promoScreen, 198);
	}

	/// <summary>
	/// Resumes play and removes the screen shown by one of the promotional methods.
	/// </summary>
	public void hidePromoScreen()
	{
		unpauseGame();
		this.removeChild(_promoScreen, true);
	}

	/// <summary>
	/// Runs after the camera has stopped; it sets the reset flag in user defaults before showing
	/// the ending screen.
	/// </summary>
	public void endControllerLiteVersion()
	{
		_camera.speedLocked = true;

		endControllerLiteVersionWP7 ();

		showEndingPromotionalScreen();
	}

	public void practicePopupClosed()
	{
		Manager.sharedManager().initCoverflowMenu();
	}

	/// <summary>
	/// Starts story mode one checkpoint before the current one.
	/// </summary>
	public void tryItOnStoryMode()
	{
		Manager.sharedManager().initSinglePlayerLevelWithAct((ActLevelLoaderId)_currentAct, _currentCheckpointId - 1);
	}

	/// <summary>
	/// Sets up endless mode, in full builds only. The player is created before initCommonWithAct,
	/// while the camera and collider do not exist yet, which is why createPlayer checks them.
	/// initCommonWithAct keeps the non-null _players array, and the player is then added to the new
	/// collider by hand. Triggers are forced to the spawn before preprocessData, and the camera is
	/// set to kill mode.
	/// </summary>
	public void startEndlessLevelWithStart(string startSection, string sectionToRepeat, float speedFactor)
	{
		if (Utils.isFull())
		{
			_shouldSplitScreen = false;
			
			_mode = GameMode.kEndlessMode;

			EndlessLevelLoader loader = new EndlessLevelLoader().initEndlessWithStartLevel(startSection, sectionToRepeat, speedFactor) as EndlessLevelLoader;
			_loader = loader;
			
			// prepare game
			_players = new NSMutableArray<Player>().init();
			
			// we must add all players
			NSArray<EntityInfo> spawnPoints = loader.startSection.getEntitiesOfType("SpawnPoint");
			
			// check if we found the spawnpoints
			NSObject.NSAssert(spawnPoints.count() > 0, "Did not find any spawn points in the level so cant start the level normally");
			_spawnPointEntityInfo = spawnPoints.objectAtIndex(0);
			
			Player player = createPlayer(Players.kPlayerBlue, _spawnPointEntityInfo, false, false);
			
			_loader.afterControllerCreation(this);
			
			initCommonWithAct(ActLevelLoaderId.kAct1);
			
			_collider.addChild(player);
			
			float x = _spawnPointEntityInfo.screenPosition.x;
			CGSize winSize = CCDirector.sharedDirector().winSize();
			float offset = _spawnPointEntityInfo.screenPosition.x + winSize.width * 0.5f;
			
			_triggerSystem.forcePlayerPos(x, offset, this);
			_triggerSystem.storeCheckpointData();
			
			_parallaxWorldOnCheckpoint = _parallax.name;
			
			preprocessData();
			
			_camera.setupFromPos(new CGPoint(player.position.x - winSize.width * 0.5f, 0));
			_camera.setMode(CameraMode.kKillPlayerMode);
			
			player.idle();
			
			_usePursuitGuys = true;

			_endlessScore = new EndlessScore().init() as EndlessScore;
			_endlessScore.connectToController(this);
		}
	}

	/// <summary>
	/// Endless play from the first section with no repeating section and a zero speed factor.
	/// </summary>
	public virtual object initControllerEndlessLevel()
	{
		if (init() != null)
		{
			startEndlessLevelWithStart("levelSPSection00", null, 0.0f);
		}
		return this;
	}
	
	/// <summary>
	/// Endless play that starts on and repeats the named section.
	/// </summary>
	public virtual object initControllerEndlessSectionLevel(string filename, float speedFactor)
	{
		if (init() != null)
		{
			startEndlessLevelWithStart(filename, filename, speedFactor);
		}
		return this;
	}
	
	/// <summary>
	/// Sets up split-screen multiplayer in the tutorial-wait state. The pause button is moved left
	/// by its width and hidden until mpTutorialFinished slides it back. The level must have exactly
	/// four spawn points; five random swaps shuffle them, and player i takes shuffled point i, so
	/// at most four ids fit.
	/// </summary>
	public virtual object initControllerMultiPlayerLevel(NSArray ids)
	{
		if (init() != null) 
		{
			_shouldSplitScreen = true;

			_mode = GameMode.kMultiplayerMode;
			
			// choose loader with 1 level
			_loader = new MultiPlayerLevelLoader().initWithPlayerIds(ids, this) as LevelLoader;
			
			initCommonWithAct(ActLevelLoaderId.kAct1);

			_levelState = LevelState.kLevelStateWaitMPTutorial;
			_pauseButton.position = new CGPoint(_pauseButton.position.x - _pauseButton.contentSize.width, 0);
			_pauseButton.visible = false;

			// we must add all players
			NSArray<EntityInfo> spawnPoints = _loader.getEntitiesOfType("SpawnPoint");
			
			// check if we found the spawnpoints
			NSObject.NSAssert(spawnPoints.count() == 4, "Did not find enough spawn points in the level so cant start the level normally");
			NSMutableArray<EntityInfo> shuffledSpawnPoints = NSMutableArray<EntityInfo>.arrayWithArray(spawnPoints);
			
			int count = shuffledSpawnPoints.count();
			for (int i = 0; i < 5; i++)
				shuffledSpawnPoints.exchangeObjectAtIndex((int)(StdC.arc4random() % count), (int)(StdC.arc4random() % count));
			
			for (int i = 0; i < ids.count(); i++)
			{
				NSNumber playerId = (NSNumber)ids.objectAtIndex(i);
				createPlayer((Players)playerId.intValue(), shuffledSpawnPoints.objectAtIndex(i), true, false);
			}
		}
		return this;
	}

	/// <summary>
	/// Starts a level from an already preprocessed loader, in normal mode with one player and a
	/// queued pursuit guy request.
	/// </summary>
	public virtual object initControllerPreprocessorLevel(PreprocessedLevelLoader loader)
	{
		if (init() != null)
		{
			_shouldSplitScreen = false;

			_mode = GameMode.kNormalMode;
			
			_loader = loader.retain();
			
			initCommonWithAct(ActLevelLoaderId.kAct1);
			
			// we must add all players
			NSArray<EntityInfo> spawnPoints = _loader.getEntitiesOfType("SpawnPoint");
			
			// check if we found the spawnpoints
			NSObject.NSAssert(spawnPoints.count() > 0, "Did not find any spawn points in the level so cant start the level normally");
			preprocessData();
			
			createPlayer(Players.kPlayerBlue, spawnPoints.objectAtIndex(0)).autorelease();
			
			spawnPursuitGuys();
		}
		return this;
	}
	
	/// <summary>
	/// Releases what the controller owns. The score writes itself to the savegame before release,
	/// and accumulated play time is added to the savegame total. Effects are cleared before their
	/// array is released so their sprites are removed.
	/// </summary>
	public override void preDealloc()
	{
		string gameModeStr = Utils.gameModeToString(_mode);
		NSDictionary dic = NSDictionary.dictionaryWithObject(gameModeStr, "gameMode");
		
		unschedule(new SEL("tick"));

		_inputLayer.release();

		_inGameAnimation.release();

		_checkpointsToReview.release();
		_checkpointsToReviewStatus.release();
		
		_loader.release();

		_patrolGuys.release();
		_pursuitGuys.release();
		
		_collider.release();
		_camera.release();
		_players.release();
		_triggerSystem.release();
		
		_nameToSprite.release();
		
		_defaultParallax.release();
		_whiteParallax.release();
		_sunsetParallax.release();
		_nightParallax.release();
		
		_effectsToRemove.release();
		// clear effects first so we dont leak
		clearEffects();
		_effects.release();
		
		_pauseButton.release();
		_menu.release();
		
		foreach (var request in _PGCreationRequests)
		{
			request.release();
		}
		_PGCreationRequests.release();
		
		foreach (var shaker in _shakers)
		{
			shaker.release();
		}
		_shakers.release();

		foreach (var request in _prevInvertRequests)
		{
			request.release();
		}
		_prevInvertRequests.release();

		if (_score != null)
		{
			_score.updateSavegame();
		}
		_score.release();
		
		_endlessScore.release();
		
		_bike.release();
		
		if (_checkPointClearedAnimation != null)
		{
			_checkPointClearedAnimation.preDealloc();
			_checkPointClearedAnimation.release();
		}
		
		if (_gameTime > 0.0f)
		{
			Savegame.sharedSavegame().gameTime += _gameTime;
		}

		destroyExplosion();

		_freePuffEffects.release();

		_customRestartInvocation.release();

		_camSetupEntity.release();

		_gameSlowdown.release();

		base.preDealloc();
	}
	
	#region Scene Info
	/// <summary>
	/// Moves all world layers opposite to the camera x, rounded to a whole pixel: (int) truncates
	/// toward zero, so subtracting 0.5 from the negated value rounds it, e.g. 100.3 gives -100 and
	/// 100.7 gives -101. The tile maps also get the unrounded offset, and the collider follows the
	/// back tile map so collisions match what is drawn.
	/// </summary>
	public void setWorldXPosition(float pos)
	{
		float tmpX = -pos;
		tmpX = (int)(tmpX - 0.5f);
		
		backTileMap.setPosition(new CGPoint(tmpX, backTileMap.position.y));
		frontTileMap.setPosition(new CGPoint(tmpX, frontTileMap.position.y));
		_parallax.setPosition(new CGPoint(tmpX, _parallax.position.y), false, true);
		_fxNode.setPosition(new CGPoint(tmpX, _fxNode.position.y));
		
		backTileMap.setOffset(pos);
		frontTileMap.setOffset(pos);
		
		_collider.position = new CGPoint(backTileMap.position.x, _collider.position.y);
	}
	
	/// <summary>
	/// Moves all layers to the given y; the collider again copies the back tile map.
	/// </summary>
	public void setWorldYPosition(float pos)
	{
		float tmpY = pos;
		
		backTileMap.setPosition(new CGPoint(backTileMap.position.x, tmpY));
		frontTileMap.setPosition(new CGPoint(frontTileMap.position.x, tmpY));
		_parallax.setPosition(new CGPoint(_parallax.position.x, tmpY), true, false);
		_fxNode.setPosition(new CGPoint(_fxNode.position.x, tmpY));
		
		_collider.position = new CGPoint(_collider.position.x, backTileMap.position.y);
	}
	
	/// <summary>
	/// Only the x component reaches the world, and setWorldXPosition does its own negation and
	/// rounding of pos.x.
	/// </summary>
	public void setWorldPosition(CGPoint pos)
	{
		CGPoint tmpPos = pos;
		tmpPos.x = -tmpPos.x;
		
		tmpPos.x = (int)(tmpPos.x - 0.5f);
		
		setWorldXPosition(pos.x);
	}
	#endregion
	
	public void tickMove(float dt)
	{
	}

	/// <summary>
	/// Sorts players by descending x, so after sorting index 0 is the player furthest right.
	/// </summary>
	static System.Func<Player, Player, object, int> PlayerComparator = PlayerComparatorIMP;
	static int PlayerComparatorIMP(Player obj1, Player obj2, object context)
	{
		if (obj1.position.x > obj2.position.x)
			return -1;
		if (obj1.position.x < obj2.position.x)
			return 1;
		return 0;
	}

	/// <summary>
	/// Runs on entering the new state. Entering Running clears pause and may ask for a review: a
	/// pending request wins, otherwise a checkpoint restart defers the decision to
	/// verifyReviewConditions. It may pause for urgent news, offer slowdown after repeated deaths,
	/// and show the promotional screen. Entering FadeOut starts the one second fade.
	/// </summary>
	public void setupLevelState(LevelState oldLevelState)
	{
		_customTimeCounter = 0.0f;
		switch (_levelState)
		{
			case LevelState.kLevelStateRunning:
				
				_gamePaused = false;

				if (Utils.isFull())
				{
					if (Manager.sharedManager().reviewRequest.pendingReviewRequest && !_speedChanger)
					{
						Manager.sharedManager().reviewRequest.askForReviewWithTarget(this, null);
						Manager.sharedManager().reviewRequest.pendingReviewRequest = false;
					}
					else if (_restartingFromCheckpoint)
					{
						Manager.sharedManager().reviewRequest.askForReviewWithTarget(this, new SEL("verifyReviewConditions"));
						_restartingFromCheckpoint = false;
					}
				}
			
				if(!_gamePaused && NewsProcessor.sharedNewsProcessor().showUrgentMessagesWithoutControllerTest()) {
					_gamePaused = true;
				}
				
				if (_shouldAskToUseSlowdown)
				{
					// The slowdown offer is capped at three; useSlowdownManyDeaths resets the
					// counter.
					if (Manager.sharedManager().numberOfTimesPushedSlowmotion < 3)
					{
						pauseGameHideButton(true);
						addChild(PopupDescriptionCache.popupWithDescriptionName("useSlowdownManyDeaths", this), 1000);
						++Manager.sharedManager().numberOfTimesPushedSlowmotion;
					}
					_shouldAskToUseSlowdown = false;
				}
				else if (_shouldAskToUseShield)
				{
					_shouldAskToUseShield = false;
				}
			
			
				if (Utils.isLite())
				{
					int totalAttempts = Savegame.sharedSavegame().numberDeathsLite;
					// Shows the promotional screen at 16, 32 and 48 deaths and at no other count.
					if (totalAttempts > 0 && totalAttempts <= 48 && totalAttempts % 16 == 0)
					{
						showIntermediatePromotionalScreen();
					}
				}

				break;

			case LevelState.kLevelStateFadeOut:
			{
				
				CCSprite fade = getSpriteByName("fade");
				fade.visible = true;
				fade.opacity = 0;
				
				float sLength = 1.0f;
				
				// first fade in until black
				CCFadeIn sf = CCFadeIn.actionWithDuration(sLength / 2);
				// go back to transparency and call restartFromCheckpoint
				CCIntervalAction safter = CCSequence.actions(sf, CCCallFunc.actionWithTarget(this, new SEL("afterFadeOut")), CCFadeOut.actionWithDuration(sLength / 2), CCCallFunc.actionWithTarget(this, new SEL("afterFadeIn")), null);
				fade.stopAllActions();
				fade.runAction(safter);
				
			}	break;

		}
	}

	/// <summary>
	/// Actions depend on the state being left: leaving Starting or WaitMPTutorial for Running sets
	/// every living player running (only the first posts the sprint start notification); leaving
	/// EndFall or StartCapture posts the sprint end for any new state. The field is then replaced
	/// and setupLevelState handles the new state.
	/// </summary>
	public void setLevelState(LevelState newState)
	{
		int i;
		
		switch (_levelState)
		{
			case LevelState.kLevelStateStarting:
				
				if (newState == LevelState.kLevelStateRunning)
				{
					for (i = 0; i < _players.count(); ++i)
					{
						Player p = _players.objectAtIndex(i);
						if (!p.isDead)
						{
							p.run();
						}
					}
					NSNotificationCenter.defaultCenter().postNotificationName("playerSprintStarted", this);
				}
				break;
			
			case LevelState.kLevelStateWaitMPTutorial:
				
				if (newState == LevelState.kLevelStateRunning)
				{
					for (i = 0; i < _players.count(); ++i)
					{
						Player p = _players.objectAtIndex(i);
						if (!p.isDead)
						{
							p.run();
						}
					}
				}
				break;

			case LevelState.kLevelStateEndFall:
				
				NSNotificationCenter.defaultCenter().postNotificationName("playerSprintEnded", this);
				break;

			case LevelState.kLevelStateStartCapture:
				
				NSNotificationCenter.defaultCenter().postNotificationName("playerSprintEnded", this);
				break;
		}
		
		LevelState oldLevelState = _levelState;
		_levelState = newState;
		
		setupLevelState(oldLevelState);
	}
	
	/// <summary>
	/// Used by Starting, StartCapture and WaitMPTutorial: only the world position follows the
	/// camera and only living players, pursuit guys and patrol guys move, without the camera,
	/// collider or effects.
	/// </summary>
	public void tickGameNotRunning(float dt)
	{
		// we dont use the camera in these states
		setWorldPosition(_camera.camPosition);

		// moves only players and pursuit guys
		for (int i = 0; i < _players.count(); i++)
		{
			Player p = _players.objectAtIndex(i);
			if (!p.isDead)
			{
				p.tick(dt);
			}
		}

		if (_usePursuitGuys)
		{
			for (int i = 0; i < _pursuitGuys.count(); i++)
			{
				PursuitGuy p = _pursuitGuys.objectAtIndex(i);
				if (!p.isDead)
				{
					p.tick(dt);
				}
			}
		}

		foreach (var p in _patrolGuys)
		{
			p.tick(dt);
		}
	}
	
	private static float END_TITLE_UP_MOVEMENT { get { return 100.0f * IPADTOLOCAL; } }
	
	/// <summary>
	/// Shows the end title fading in while rising by END_TITLE_UP_MOVEMENT, from 125 scaled units
	/// above the centre to 225.
	/// </summary>
	public void showGameEndInfo()
	{
		string endImageStr = Manager.sharedManager().bundle.pathForResource("theEnd", "png");
		CCSprite endSprite = CCSprite.spriteWithFile(endImageStr);
		endSprite.anchorPoint = new CGPoint(0.5f, 0.5f);
		
		addChild(endSprite, 8);
		endSprite.opacity = 0;
		
		CGSize winSize = CCDirector.sharedDirector().winSize();
		
		endSprite.position = new CGPoint(winSize.width * 0.5f, winSize.height * 0.5f + (END_TITLE_UP_MOVEMENT + 25.0f * IPADTOLOCAL));
		
		CCIntervalAction moveTo = CCEaseOut.actionWithAction(CCMoveBy.actionWithDuration(THE_END_ANIM_DURATION, new CGPoint(0, END_TITLE_UP_MOVEMENT)), 2);
		CCIntervalAction fadeTo = CCFadeIn.actionWithDuration(THE_END_ANIM_DURATION);
		CCIntervalAction scaleTo = CCScaleTo.actionWithDuration(THE_END_ANIM_DURATION, 1.0f, 1.0f);
		
		CCIntervalAction moveTogether = moveTo;
		CCSpawn spawn = CCSpawn.actions(moveTogether, fadeTo, scaleTo, null);
		
		endSprite.runAction(spawn);
	}

	/// <summary>
	/// Frame update for the Ending state. With an in-game animation, the collider runs only once
	/// the sequence has ended; without one, players move and the collider always runs. Pursuit guys
	/// keep running, and any dead or out-of-bounds guy goes through notifyPursuitGuyDeath, which
	/// removes it.
	/// </summary>
	public void tickGameEnding(float dt)
	{
		if (_gamePaused)
			return;

		CGSize winSize = CCDirector.sharedDirector().winSize();
		
		_camera.tick(dt);
		
		// first we must trigger the in game animations
		
		if (_inGameAnimation != null)
		{
			if (_inGameAnimation.sequenceEnded)
			{
				// update this only when finished
				_collider.tick(dt);
			}

			_inGameAnimation.tick(dt);
		}
		else
		{
			// moves players
			for (int i = 0; i < _players.count(); i++)
			{
				Player p = _players.objectAtIndex(i);
				if (!p.isDead)
				{
					p.tick(dt);
				}
			}
			_collider.tick(dt);
		}

		// moves only pursuit guys
		for (int i = 0; i < _pursuitGuys.count(); i++)
		{
			PursuitGuy p = _pursuitGuys.objectAtIndex(i);
			if (!p.isDead)
			{
				p.tick(dt);
				
				// update the speed of catchup here so we 
				// keep catching up even if off screen
				float speedX = p.speed.getSpeed().x;
				float maxSpeedX = _frontPlayer.speed.getSpeed().x * p.pGSpeedMultiplier;
				float missedDist = maxSpeedX - speedX;
				// Adds the gap to the front player's speed times the guy's multiplier, scaled by
				// dt, e.g. 300 times 1.1 is 330, minus an own speed of 320 gives 10, so at dt
				// 0.016 the catch-up grows by 0.16.
				float finalCatchUpSpeed = p.speed.catchUpSpeed.x + missedDist * dt;
				p.speed.catchUpSpeed = new CGPoint(finalCatchUpSpeed, 0);
			}
			
			if (!p.isDead && !checksBoundaries(p.position, false))
			{
				p.isDead = true;
				notifyPursuitGuyDeath(p, _frontPlayer);
			}
			else if (p.isDead)
			{
				notifyPursuitGuyDeath(p, _frontPlayer);
			}
		}
		
		// update world position from camera
		setWorldPosition(_camera.camPosition);
		
		_loader.tick(dt);
		
		// update tilemap and with effects with moving world
		foreach (Effect fx in _effects)
		{
			fx.tick(dt);
		}
		
		for (int i = _effectsToRemove.count() - 1; i >= 0; i--)
		{
			Effect fx = (Effect)_effectsToRemove.objectAtIndex(i);
			_effects.removeObject(fx);
		}
		_effectsToRemove.removeAllObjects();

		// update the "montanha russa" montanha effect
		float playerXPos = _frontPlayer.position.x;
		float offsetX = _camera.camPosition.x + winSize.width;
		_triggerSystem.setPlayerPos(playerXPos, offsetX);
	}
	
	/// <summary>
	/// Frame update for Running. The order is fixed: sort players, then camera, then collider, then
	/// players, patrols, bullets, spawn requests and pursuit guys. Next comes the all-dead check,
	/// then the world position, shaker, loader, effects and the trigger system.
	/// </summary>
	public void tickRunning(float dt)
	{
		if(_speedChanger) {
			dt *= _gameSlowdown.slowdownRate;	
		}

		if (_gamePaused)
			return;

		// Frames shorter than a millisecond, including those scaled down by slowdown, are skipped
		// entirely.
		if (dt < 0.001f)
			return;
		
		CGSize winSize = CCDirector.sharedDirector().winSize();
		float winSizeForPlayers = winSize.width * 0.5f;

		// this 2 lines of code are here to not permit some weird glitch in the player position,
		// now it is possible the frontPlayer will be calculate randomly
		_players.sortUsingFunction(PlayerComparator, null);
		NSArray<Player> sortedPlayers = _players;
		_frontPlayer = sortedPlayers.objectAtIndex(0);
		
		// set front player speed
		_frontPlayerSpeed = _frontPlayer.speed;
		
		// update camera, this must be set first so player can calculate their catchup speed correctly on hit
		// camera
		_camera.tick(dt);
		
		// update collider, since we still need to kill the player and update it GFX also
		// players
		_collider.tick(dt);

		int numPlayersDead = 0;

		// moves players
		for (int i = 0; i < _players.count(); i++)
		{
			Player p = _players.objectAtIndex(i);
			if (!p.isDead)
			{
				p.tick(dt);
				
				CGPoint pos = p.position;
				
				// test if the player is catched up, not seeming right point but that is needed
				// to avoid recalc if not needed
				if (pos.x < _camera.camPosition.x + winSizeForPlayers && _shouldSplitScreen)
				{
					CGPoint newCatchUpSpeed = calculateCatchupSpeedForPosition(pos, dt);
					p.speed.catchUpSpeed = newCatchUpSpeed;
				}
				else
				{
					p.speed.catchUpSpeed = CGPoint.Zero;
				}
			}
			else
			{
				++numPlayersDead;
			}
			
			// A player leaving the bounds is marked dead here and reported to the loader;
			// numPlayersDead counts it only from the next frame.
			if (!p.isDead && !checksBoundaries(p.position))
			{
				p.isDead = true;
				_loader.notifyPlayerDeath(p);
			}
		}

		// moves patrols
		foreach (var patrol in _patrolGuys)
		{
			patrol.tick(dt);
		}

		// moves bullets
		foreach (var bullet in _bullets)
		{
			bullet.tick(dt);
		}

		if (_usePursuitGuys)
		{
			foreach (PGCreateRequest request in _PGCreationRequests)
			{
				CGSize bigSize = CCDirector.sharedDirector().winSize();
				Player player = _players.objectAtIndex(0);
				// A request is honoured only once its position plus the player width is left of
				// the camera. At most one request is consumed per frame, and the break also stops
				// the loop after the collection was modified.
				if (request.position.x + player.polygon.right < _camera.camPosition.x)
				{
					if (request.position.x > _camera.camPosition.x + bigSize.width)
					{
						// should not create pursuitguys if they are offscreen
						return;
					}

					createPursuitGuyWithRequest(request);
					_PGCreationRequests.removeObject(request);
					request.release();
					break;
				}
			}
		}

		// moves only pursuit guys
		for (int i = 0; i < _pursuitGuys.count(); i++)
		{
			PursuitGuy p = _pursuitGuys.objectAtIndex(i);
			if (!p.isDead)
			{
				p.tick(dt);
				
				// update the speed of catchup here so we 
				// keep catching up even if off screen
				float speedX = p.speed.getSpeed().x;
				float maxSpeedX = _frontPlayer.speed.getSpeed().x * p.pGSpeedMultiplier;
				float missedDist = maxSpeedX - speedX;
				float finalCatchUpSpeed = p.speed.catchUpSpeed.x + missedDist * dt;
				p.speed.catchUpSpeed = new CGPoint(finalCatchUpSpeed, 0);
			}
			
			if (!p.isDead && !checksBoundaries(p.position, false))
			{
				p.isDead = true;
				notifyPursuitGuyDeath(p, _frontPlayer);
			}
			else if (p.isDead)
			{
				removePursuitGuy(p);
			}
		}
			
		// test if died
		if (_players.count() == numPlayersDead)
		{
			if (_shouldSplitScreen)
			{
				Manager.sharedManager().initMenuScene();
				setLevelState(LevelState.kLevelStateFinished);
			}
			else if (ObjectRTTID.isKindOfClass(_loader, typeof(MultiPlayerLevelLoader)) == false)
			{
				if (Utils.isLite()) {
					Savegame.sharedSavegame().numberDeathsLite++;
				}
				
				// single player game, star fall restart animation
				setLevelState(LevelState.kLevelStateEndFall);
			}
			else
			{
				return;
			}
		}

		// update world position from camera
		setWorldPosition(_camera.camPosition);
		
		// The shaker returns false when done; it is ended and cleared so a new shake of any
		// priority can start.
		if (_currentShaker != null)
		{
			if (_currentShaker.tick(dt) == false)
			{
				_currentShaker.end();
				_currentShaker = null;
			}
		}
		
		_loader.tick(dt);
		
		// update tilemap and with effects with moving world
		foreach (Effect fx in _effects)
		{
			fx.tick(dt);
		}
		
		// Effects that finished during their tick are removed here, after the enumeration;
		// PuffEffect instances go back to the pool for addFx.
		for (int i = _effectsToRemove.count() - 1; i >= 0; i--)
		{
			Effect fx = (Effect)_effectsToRemove.objectAtIndex(i);
			_effects.removeObject(fx);
			if (ObjectRTTID.isMemberOfClass(fx, typeof(PuffEffect)))
			{
				_freePuffEffects.addObject(fx);
			}
		}
		_effectsToRemove.removeAllObjects();

		// update the "montanha russa" montanha effect
		float playerXPos = _frontPlayer.position.x;
		float offsetX = _camera.camPosition.x + winSize.width;
		_triggerSystem.setPlayerPos(playerXPos, offsetX);
	}

	/// <summary>
	/// Scheduled per frame. Outside online multiplayer dt is capped at 0.08, so a 0.2 second hitch
	/// advances the game as 0.08. Play time accumulates only in unpaused normal mode. In 30 fps
	/// mode the running update runs as two half steps.
	/// </summary>
	public void tick(float dt)
	{
		if(!Manager.sharedManager().isOnlineMultiplayer && dt > 0.08f) {
			dt = 0.08f;
		}
		
		if (!_gamePaused && _mode == GameMode.kNormalMode)
		{	
			_gameTime += dt;
		}

		if(_score != null) {
			_score.tick(dt);
		}
		
		if(_endlessScore != null) {
			_endlessScore.tick(dt);
		}

		_parallax.tick(dt);
		switch (_levelState)
		{
			case LevelState.kLevelStateStarting:

				tickGameNotRunning(dt);

				break;
				
			case LevelState.kLevelStateRunning:

				if(((GSwitchAppDelegate)UIApplication.sharedApplication().@delegate()).isRunning30fps)
				{
					tickRunning(dt * 0.5f);
					tickRunning(dt * 0.5f);
				}
				else
				{
					tickRunning(dt);
				}

				break;

			case LevelState.kLevelStateEndFall:

				if (!_practiceGameEnd && _loader.canFadeout())
				{
					setLevelState(LevelState.kLevelStateFadeOut);
				}
				break;

			case LevelState.kLevelStateStartCapture:
				
				tickGameNotRunning(dt);
				break;
				
			case LevelState.kLevelStateEndCapture:
				
				if (_loader.canFadeout())
				{
					setLevelState(LevelState.kLevelStateFadeOut);
				}
				break;

			case LevelState.kLevelStateEnding:

				tickGameEnding(dt);
				break;

			case LevelState.kLevelStateWaitMPTutorial:

				tickGameNotRunning(dt);
				break;
		}
		
		// The loader is placed opposite the camera on x so its content scrolls with the world.
		_loader.position = new CGPoint(-_camera.camPosition.x, _camera.camPosition.y);
	}

	/// <summary>
	/// Removes the guy from the list, the scene and the collider, then releases it; callers must
	/// not touch it afterwards.
	/// </summary>
	public void removePursuitGuy(PursuitGuy p)
	{
		_pursuitGuys.removeObject(p);
		
		removeChild(p, false);
		
		_collider.removeChild(p, false);
		
		p.release();
	}

	public void clearEffects()
	{
		foreach (Effect effect in _effects)
		{
			effect.removeSprite();
		}
		_effects.removeAllObjects();

		// Iterates a copy because removeBullet removes from _bullets.
		NSArray<Bullet> bullets = NSArray<Bullet>.arrayWithArray(_bullets);
		foreach (var b in bullets)
		{
			removeBullet(b);
		}
	}
	
	/// <summary>
	/// Removes and releases the tutorial screen only when its id matches the given one.
	/// </summary>
	public void clearTutorialScreen(string tutId)
	{
		if (_tutScreen != null && _tutScreen.tutId.isEqualToString(tutId))
		{
			removeChild(_tutScreen, true);
			_tutScreen.release();
			_tutScreen = null;
		}
	}
	
	public void addPursuitGuyCreationRequest(PGCreateRequest req)
	{
		_PGCreationRequests.addObject(req);
	}

	/// <summary>
	/// Rolls the level back to the stored checkpoint. It stops any explosion, removes patrol guys,
	/// effects, bullets and the tutorial, and unlocks the camera before restarting the players. It
	/// then replaces all pursuit guys with one request, restores tile maps, parallax, triggers,
	/// tint and death counters, and re-enters Starting. Endless mode also rebuilds the slowdown
	/// object that restartGame removed.
	/// </summary>
	public void restartFromCheckpoint()
	{
		_restartingFromCheckpoint = true;

		if (_explosion != null)
		{
			_explosion.abruptStop();
			destroyExplosion();
		}

		foreach (PatrolGuy patrol in _patrolGuys)
		{
			_collider.removeChild(patrol, true);
			patrol.release();
		}
		_patrolGuys.removeAllObjects();

		clearEffects();

		if (_tutScreen != null)
		{
			clearTutorialScreen(_tutScreen.tutId);
		}

		_camera.posLocked = false;
		_camera.speedLocked = false;

		CGPoint restartPos = new CGPoint();
		foreach (Player p in _players)
		{
			// Every player restarts; the camera uses the position returned by the last player in
			// the list.
			restartPos = p.restartFromCheckpoint();
		}

		CGSize winSize = CCDirector.sharedDirector().winSize();
		_camera.setupFromPos(new CGPoint(restartPos.x - winSize.width * 0.5f, 0));

		// Before the tutorial is done, act 0 in normal mode has no pursuit guys;
		// storeCheckpointData enables them at checkpoint 0.
		if (_mode == GameMode.kNormalMode && !Savegame.sharedSavegame().didTutorial && _currentAct == 0)
		{
			_usePursuitGuys = false;
		}

		if (_camSetupEntity != null && _camera.camPosition.x < _camSetupEntity.screenPosition.x)
		{
			_camera.setupFromPos(new CGPoint(_camSetupEntity.screenPosition.x - winSize.width * 0.5f, _camera.camPosition.y));
			_camera.setWaitForPlayerTriggerMode();
		}

		if (Manager.sharedManager().isCustomLaunch)
		{
			_usePursuitGuys = false;
		}

		foreach (var request in _PGCreationRequests)
		{
			request.release();
		}
		_PGCreationRequests.removeAllObjects();

		int pursuitGuysCount = 0;
		while (_pursuitGuys.count() != 0)
		{
			removePursuitGuy(_pursuitGuys.objectAtIndex(0));
			pursuitGuysCount++;
		}

		Player firstPlayer = _players.objectAtIndex(0);
		CGPoint spawnPos = restartPos;
		if (_usePursuitGuys && _mode != GameMode.kEndlessMode)
		{
			// Whatever number of guys existed, exactly one request is queued at the restart
			// position, and none in endless mode.
			pursuitGuysCount = 1;
			for (int i = 0; i < pursuitGuysCount; i++)
			{
				PGCreateRequest request = (PGCreateRequest)new PGCreateRequest().initWithPos(spawnPos, firstPlayer);
				_PGCreationRequests.addObject(request);
			}
		}

		if (_currentShaker != null)
		{
			_currentShaker.end();
			_currentShaker = null;
		}

		_backTileMap.restartFromCheckpointAtPos(restartPos);
		_frontTileMap.restartFromCheckpointAtPos(restartPos);
		_parallax.restartFromCheckpoint();
		_triggerSystem.restartFromCheckpoint();

		CCSprite flash = getSpriteByName("flash");
		flash.visible = false;
		flash.opacity = 255;
		flash.stopAllActions();

		if (_currentCheckpointId == _deathCheckpoint && !_speedChanger)
		{
			_numberOfDeathsOnSameCheckpoint++;
			// Threshold grows by one every three checkpoints with integer division, e.g.
			// checkpoint 0 needs 6 deaths and checkpoint 9 needs 9.
			if (_numberOfDeathsOnSameCheckpoint >= 6 + _currentCheckpointId / 3)
			{
				_numberOfDeathsOnSameCheckpoint = 0;
				_shouldAskToUseSlowdown = _mode != GameMode.kPracticeMode;
				if (Utils.isLite())
				{
					_shouldAskToUseSlowdown = false;
				}
			}
		}
		else
		{
			_deathCheckpoint = _currentCheckpointId;
			_numberOfDeathsOnSameCheckpoint = 0;
		}
		Savegame.sharedSavegame().numDeathsOnSameCheckpoint = _numberOfDeathsOnSameCheckpoint;

		setLevelState(LevelState.kLevelStateStarting);
		AntiPortal.restartFromCheckpoint();
		// Runs after setLevelState, so the restored parallax and tint apply to the Starting state.
		changeToParallax(_parallaxWorldOnCheckpoint);
		_backTileMap.tileTintColor = _tintColorOnCheckpoint;
		_currentRun++;

		if (_mode == GameMode.kEndlessMode)
		{
			_gameSlowdown = (GameSlowdown)new GameSlowdown().init();
			_gameSlowdown.connectToController(this);
			_gameSlowdown.restoreValuesWithState(_slowdownState, _slowdownElapsedTime);
			addChild(_gameSlowdown, 51);
		}
	}

	/// <summary>
	/// Updates oldSpeed in place and returns the same object: x speed from the acceleration since
	/// the player's last speed change, evaluated at the next x position, and y speed from the y
	/// acceleration.
	/// </summary>
	public Speed calculateNewPlayerSpeed(Speed oldSpeed, float dt, Player player)
	{
		float newPosX = Speed.calcSpeedf(player.position.x, oldSpeed.baseSpeed.x, dt);
		float speedX = Utils.calcSpeedAtX(newPosX, player.xPosOfLastSpeedChange, player.xSpeedOfLastSpeedChange, oldSpeed.accel.x);
		float speedY = Speed.calcSpeedf(oldSpeed.baseSpeed.y, oldSpeed.accel.y, dt);
		oldSpeed.baseSpeed = new CGPoint(speedX, speedY);
		return oldSpeed;
	}

	/// <summary>
	/// Input while not paused. The single player modes invert the first player while running.
	/// Revenge mode splits the screen: by default the right half inverts and the left shoots,
	/// swapped when _invertControlsForRevengeMode is set. Multiplayer maps each touch to a living
	/// player's zone and gathers them in a set, so a player touched by several fingers inverts
	/// once.
	/// </summary>
	public void ccTouchesBegan(NSSet touches, UIEvent @event)
	{
		if (_gamePaused)
			return;

		switch (_mode)
		{
			case GameMode.kNormalMode:
			case GameMode.kPracticeMode:
			case GameMode.kCreditsMode:
			case GameMode.kEndlessMode:

				if (_levelState == LevelState.kLevelStateRunning)
				{
					Player p = _players.objectAtIndex(0);
					p.requestInvert();
				}
				break;

			case GameMode.kRevengeMode:

				if (_levelState == LevelState.kLevelStateRunning)
				{
					foreach (UITouch touch in touches)
					{
						Player p = _players.objectAtIndex(0);
						CGPoint location = CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view()));
						CGSize winSize = CCDirector.sharedDirector().winSize();
						float halfWidth = winSize.width * 0.5f;

						if (_invertControlsForRevengeMode)
						{
							if (location.x > halfWidth)
								p.requestShoot();
							else
								p.requestInvert();
						}
						else if (location.x > halfWidth)
						{
							p.requestInvert();
						}
						else
						{
							p.requestShoot();
						}
					}
				}
				break;

			case GameMode.kMultiplayerMode:
			{
				NSMutableSet touchedPlayers = NSMutableSet.setWithCapacity(4);
				foreach (UITouch touch in touches)
				{
					CGPoint location = CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view()));
					Players touchedId = _loader.findPlayerTouch(location);
					foreach (Player p in _players)
					{
						if (!p.isDead && p.playerId == touchedId)
						{
							touchedPlayers.addObject(p);
							break;
						}
					}
				}

				foreach (Player p in touchedPlayers)
				{
					p.requestInvert();
				}
			}	break;
		}
	}

	/// <summary>
	/// Players always pass in wait-for-player camera mode; in don't-kill mode only the vertical
	/// limits apply; otherwise they also fail once fully left of the view. Non-players get one
	/// screen width of margin on each side, e.g. with the map at -1000 and a 1024 window they stay
	/// alive roughly from x -24 to 2024, adjusted by the front player's width.
	/// </summary>
	public bool checksBoundaries(CGPoint pos, bool isPlayer)
	{
		CGSize winSize = CCDirector.sharedDirector().winSize();
		CGPoint mapPos = _backTileMap.position;

		if (isPlayer)
		{
			if (_camera.mode == CameraMode.kWaitForPlayerMode)
				return true;

			if (_camera.mode == CameraMode.kDontKillPlayerMode)
			{
				if (pos.y < _frontPlayer.polygon.bottom * 2.0f || pos.y > winSize.height + _frontPlayer.polygon.top * 2.0f)
					return false;
				return true;
			}

			if (pos.y < _frontPlayer.polygon.bottom * 2.0f || pos.y > winSize.height + _frontPlayer.polygon.top * 2.0f || pos.x + _frontPlayer.polygon.right < -mapPos.x)
				return false;
			return true;
		}

		if (pos.y < _frontPlayer.polygon.bottom * 2.0f || pos.y > winSize.height + _frontPlayer.polygon.top * 2.0f
			|| pos.x + _frontPlayer.polygon.right + winSize.width < -mapPos.x
			|| pos.x - _frontPlayer.polygon.right > -mapPos.x + winSize.width)
			return false;
		return true;
	}

	public bool checksBoundaries(CGPoint pos)
	{
		return checksBoundaries(pos, true);
	}

	/// <summary>
	/// Snapshots every subsystem at a checkpoint, then applies mode rules. Practice mode ends the
	/// run at the checkpoint after the saved practice checkpoint. Other modes, except revenge,
	/// enable pursuit guys and mark the tutorial done at checkpoint 0, and notify the score. If no
	/// review is pending, a checkpoint listed for review is flagged and a request is marked
	/// pending.
	/// </summary>
	public void storeCheckpointData(Checkpoint cp)
	{
		_currentCheckpointId = cp.checkpointId;

		_backTileMap.saveCurrentIndex();
		_parallax.storeCheckpointData();
		_triggerSystem.storeCheckpointData();
		_collider.storeCheckpointData(cp);
		AntiPortal.storeCheckpointData();

		foreach (Player p in _players)
		{
			p.storeCheckpointData();
		}

		foreach (PursuitGuy pg in _pursuitGuys)
		{
			// Each pursuit guy starts its don't-kill timer before its own state is stored.
			pg.startDontKillTimer();
			pg.storeCheckpointData();
			pg.applyWP7Fixes();
		}

		_parallaxWorldOnCheckpoint = _parallax.name;
		_tintColorOnCheckpoint = _desiredTintColor;

		if (Utils.isLite() && cp.checkpointId == 12)
		{
			changeCameraSpeedFactorTo(0.0f, 1.0f, new SEL("endControllerLiteVersion"));
		}

		if (_mode == GameMode.kPracticeMode)
		{
			if (cp.checkpointId == Savegame.sharedSavegame().currentPracticeCheckpoint + 1)
			{
				// Reaching the goal ends the practice run, and the selection steps back one so the
				// same stretch can be chosen again.
				setupPracticeGameEnd();
				Savegame.sharedSavegame().selectedPracticeCheckpoint = cp.checkpointId - 1;
			}
			else
			{
				Savegame.sharedSavegame().selectedPracticeCheckpoint = cp.checkpointId;
			}
		}
		else
		{
			if (cp.checkpointId == 0 && _mode != GameMode.kRevengeMode)
			{
				_usePursuitGuys = true;
				_didTutorial = true;
				Savegame.sharedSavegame().didTutorial = true;
			}
			if (_score != null)
				_score.notifyCheckpointReached(cp.checkpointId);
		}

		// mark the checkpoint for a review request
		if (!Manager.sharedManager().reviewRequest.pendingReviewRequest)
		{
			int count = _checkpointsToReview.count();
			for (int i = 0; i < count; i++)
			{
				object checkpointFromReview = _checkpointsToReview.objectAtIndex(i);
				if (checkpointFromReview.intValue() == _currentCheckpointId)
				{
					_checkpointsToReviewStatus.replaceObjectAtIndex(i, NSNumber.numberWithBool(true));
					Manager.sharedManager().reviewRequest.pendingReviewRequest = true;
				}
			}
		}
	}

	public void playerDropped(Player player)
	{
	}

	/// <summary>
	/// Removal from _effects is deferred to the tick, which may be iterating that array when an
	/// effect finishes.
	/// </summary>
	public void effectFinished(Effect effect)
	{
		effect.removeSprite();
		_effectsToRemove.addObject(effect);
	}

	/// <summary>
	/// Reuses the last pooled puff effect if there is one, resetting only its position and flips,
	/// and otherwise creates one from the named animation. The retain and autorelease keep a pooled
	/// effect alive while it moves from the pool back into _effects.
	/// </summary>
	public void addFx(string name, CGPoint pos, bool flipX, bool flipY)
	{
		PuffEffect effect = (PuffEffect)_freePuffEffects.lastObject();
		if (effect == null)
		{
			effect = new PuffEffect().initWithAnimationName(name, this, pos, flipX, flipY, _fxNode).autorelease() as PuffEffect;
		}
		else
		{
			effect.retain().autorelease();
			_freePuffEffects.removeObject(effect);
			effect.setupPos(pos, flipX, flipY);
		}
		_effects.addObject(effect);
	}

	public void addFx(string name, CGPoint pos, bool flip)
	{
		addFx(name, pos, false, flip);
	}

	/// <summary>
	/// Starts four effects on the effects node: the checkpoint beam, an effect following the
	/// player, and a ball at each marker. It then plays the cleared animation with the score's last
	/// time bonus, or 0 without a score.
	/// </summary>
	public void addCheckpointFx(Checkpoint checkpoint, Player player, float delta)
	{
		Effect effect = new CheckpointReachedEffect().initWithBlock(checkpoint.beamBlock, this, player.position, delta, _fxNode).autorelease() as Effect;
		_effects.addObject(effect);

		effect = new FollowPlayerEffect().initWithAnimationName("player_checkpoint", player, this, _fxNode).autorelease() as Effect;
		_effects.addObject(effect);

		effect = new Effect().initWithAnimationName("checkpointBall", this, checkpoint.topMarkerPos, _fxNode).autorelease() as Effect;
		effect.sprite.position = NSObject.ccpAdd(effect.sprite.position, NSObject.ccpMult(CGPoint.Zero, Manager.sharedManager().configuration.iPadToLocal));
		_effects.addObject(effect);

		effect = new Effect().initWithAnimationName("checkpointBall", this, checkpoint.bottomMarkerPos, _fxNode).autorelease() as Effect;
		effect.sprite.position = NSObject.ccpAdd(effect.sprite.position, NSObject.ccpMult(CGPoint.Zero, Manager.sharedManager().configuration.iPadToLocal));
		_effects.addObject(effect);

		if (_checkPointClearedAnimation != null)
			_checkPointClearedAnimation.startWithScore(_score != null ? _score.lastTimeBonusAdded : 0);
	}

	public CCSprite getSpriteByName(string spriteName)
	{
		return (CCSprite)_nameToSprite.objectForKey(spriteName);
	}

	public void registerSprite(CCSprite sprite, string name)
	{
		NSObject.NSAssert(_nameToSprite.objectForKey(name) == null, "sprite already exists in the name to sprite dictionary.");
		_nameToSprite.setObject(sprite, name);
	}

	/// <summary>
	/// Runs while the screen is fully black: a queued restart invocation runs first
	/// (realRestartGame after restartGame), then the loader restarts and the score resets.
	/// </summary>
	public void afterFadeOut()
	{
		if (_customRestartInvocation != null)
		{
			_customRestartInvocation.invoke();
			_customRestartInvocation.release();
			_customRestartInvocation = null;
		}

		_loader.restartFromCheckpoint();

		if (_score != null)
		{
			_score.reset();
		}
	}

	public void afterFadeIn()
	{
		CCSprite fade = getSpriteByName("fade");
		fade.visible = false;
		fade.opacity = 0;
	}

	/// <summary>
	/// Shows only the parallax whose name matches and makes it current; an unknown name leaves the
	/// current one selected. The swish nodes of the current parallax are hidden either way.
	/// </summary>
	public void changeToParallax(string parallaxName)
	{
		if (NSString.isEqualToString(parallaxName, _defaultParallax.name))
		{
			_defaultParallax.visible = true;
			_whiteParallax.visible = false;
			_sunsetParallax.visible = false;
			_nightParallax.visible = false;
			_parallax = _defaultParallax;
		}
		else if (NSString.isEqualToString(parallaxName, _sunsetParallax.name))
		{
			_defaultParallax.visible = false;
			_whiteParallax.visible = false;
			_sunsetParallax.visible = true;
			_nightParallax.visible = false;
			_parallax = _sunsetParallax;
		}
		else if (NSString.isEqualToString(parallaxName, _nightParallax.name))
		{
			_defaultParallax.visible = false;
			_whiteParallax.visible = false;
			_sunsetParallax.visible = false;
			_nightParallax.visible = true;
			_parallax = _nightParallax;
		}
		else if (NSString.isEqualToString(parallaxName, _whiteParallax.name))
		{
			_defaultParallax.visible = false;
			_whiteParallax.visible = true;
			_sunsetParallax.visible = false;
			_nightParallax.visible = false;
			_parallax = _whiteParallax;
		}

		_parallax.swishNode.visible = false;
		_parallax.swishNode2.visible = false;
	}

	/// <summary>
	/// Two reusable shakers, land at index 0 and game at index 1, matching the order
	/// shakeWithIntensity expects.
	/// </summary>
	public void createShakers()
	{
		NSMutableArray shakers = NSMutableArray.arrayWithCapacity(2);
		Shaker gameShaker = (Shaker)new Shaker().initWithIntensity(10.0f, 1.5f, ShakePriority.kGameShake);
		Shaker landShaker = (Shaker)new Shaker().initWithIntensity(3.0f, PURSUIT_GUYS_SPAWN_INTERVAL, ShakePriority.kLandShake);
		shakers.addObject(landShaker);
		shakers.addObject(gameShaker);
		_shakers = new NSArray().initWithArray(shakers);
	}

	/// <summary>
	/// A request replaces the current shake only when its priority is at least the current one's.
	/// The shared shaker for that priority is reconfigured, so a new request of equal priority
	/// restarts the same instance with new values.
	/// </summary>
	public void shakeWithIntensity(float intensity, float duration, ShakePriority priority)
	{
		if (_currentShaker == null || _currentShaker.priority <= priority)
		{
			Shaker shaker = (Shaker)_shakers.objectAtIndex((int)priority);
			shaker.intensity = intensity;
			shaker.duration = duration;
			shaker.priority = priority;
			_currentShaker = shaker;
		}
	}

	public void shakeEnded()
	{
		_currentShaker = null;
	}

	/// <summary>
	/// Forwards an invert to every living pursuit guy; with no pursuit guys it is queued so the
	/// next created guy replays it.
	/// </summary>
	public void notifyInvertWithPos(CGPoint pos, Gravity gravity)
	{
		_lastKnownGravity = gravity;
		_LastKnownGoodPos = pos;

		if (_pursuitGuys.count() > 0)
		{
			foreach (PursuitGuy pg in _pursuitGuys)
			{
				if (!pg.isDead)
				{
					pg.notifyInvertWithPos(pos, gravity);
				}
			}
		}
		else
		{
			GravityChangeCP request = (GravityChangeCP)new GravityChangeCP().initWithPosition(pos, gravity);
			_prevInvertRequests.addObject(request);
			_pendingInvert = true;
		}
	}

	public void notifyTintChange(CGPoint pos, float duration, bool fadeToBlack)
	{
		foreach (PursuitGuy pg in _pursuitGuys)
		{
			if (!pg.isDead)
			{
				pg.notifyTintActionWithPos(pos, duration, fadeToBlack);
			}
		}
	}

	/// <summary>
	/// Removes the guy and, while pursuit guys are enabled, queues a replacement at the last invert
	/// position.
	/// </summary>
	public void notifyPursuitGuyDeath(Player pursuitGuy, Player player)
	{
		removePursuitGuy((PursuitGuy)pursuitGuy);

		if (_usePursuitGuys)
		{
			PGCreateRequest request = (PGCreateRequest)new PGCreateRequest().initWithPos(_LastKnownGoodPos, player);
			_PGCreationRequests.addObject(request);
		}
	}

	public void notifyPursuitGuyDeathWithShield(Player pursuitGuy)
	{
		NSObject.NSAssert(false, "Shield not enabled!");
	}

	public void setDesiredTintColor(ccColor4B color)
	{
		_desiredTintColor = color;
	}

	/// <summary>
	/// Scheduled by changeCameraSpeedFactorTo. It interpolates the camera speed factor by elapsed
	/// time over the duration, e.g. from 1 to 0 over 1 second, at 0.25 seconds the factor is 0.75.
	/// Time does not advance while paused. At the end it sets the final factor, unlocks the speed,
	/// performs the stored selector once and unschedules itself.
	/// </summary>
	public void camSpeedChanger(float dt)
	{
		if (_gamePaused)
			return;

		if (elapsedTime2 < _camSpeedChangeDuration)
		{
			float progress = elapsedTime2 / _camSpeedChangeDuration;
			_camera.speedFactor = Utils.lerp(_starCamSpeedFactor, _endCamSpeedFactor, progress);
			elapsedTime2 += dt;
			return;
		}

		_camera.speedFactor = _endCamSpeedFactor;
		_camera.speedLocked = false;
		elapsedTime2 = 0.0f;

		if (_afterCamSpeedChangeFunc != null)
		{
			ObjectRTTID.performSelector(this, _afterCamSpeedChangeFunc);
			_afterCamSpeedChangeFunc = null;
		}

		unschedule(new SEL("camSpeedChanger"));
	}

	/// <summary>
	/// Ignored while the speed is locked. The three-argument overload stores its selector before
	/// this check, so a call made during a running change leaves its selector to be performed when
	/// that earlier change finishes.
	/// </summary>
	public void changeCameraSpeedFactorTo(float speedFactor, float duration)
	{
		if (_camera.speedLocked)
			return;

		_starCamSpeedFactor = _camera.speedFactor;
		_endCamSpeedFactor = speedFactor;
		_camSpeedChangeDuration = duration;
		_camera.speedLocked = true;
		schedule(new SEL("camSpeedChanger"));
	}

	public void changeCameraSpeedFactorTo(float speedFactor, float duration, SEL sel)
	{
		_afterCamSpeedChangeFunc = sel;
		changeCameraSpeedFactorTo(speedFactor, duration);
	}

	/// <summary>
	/// Scheduled by changeCameraPosTo. It blends a free-running position, moving at the front
	/// player's speed times a factor fading to zero, into the lerped target. For a move from 0 to
	/// 1000 at progress 0.5 the target is 500, and the camera goes to 500 times 0.5 plus half the
	/// free-running x. The comparison includes the end time, and afterwards the camera is put
	/// exactly at the end position, unlocked, and the selector is performed on its target.
	/// </summary>
	public void camPosChanger(float dt)
	{
		if (_gamePaused)
			return;

		if (elapsedTime <= _camPosChangeDuration)
		{
			float progress = elapsedTime / _camPosChangeDuration;
			float targetPos = Utils.lerp(_startCamPos, _endCamPos, progress);
			float speedFactor = Utils.lerp(_starCamSpeedFactor, 0.0f, progress);

			Speed playerSpeed = Manager.sharedManager().controller.frontPlayerSpeed;
			_camera.camSpeed = new CGPoint(playerSpeed.baseSpeed.x * speedFactor, 0);
			_fakeCamPos = Speed.calcSpeed2f(_fakeCamPos, _camera.camSpeed, dt);

			_camera.camPosition = new CGPoint(targetPos * progress + _fakeCamPos.x * (1.0f - progress), _camera.camPosition.y);
			elapsedTime += dt;
			return;
		}

		_camera.camPosition = new CGPoint(_endCamPos, _camera.camPosition.y);
		_camera.posLocked = false;
		elapsedTime = 0.0f;

		if (_afterCamPosChangeFunc != null && _camTarget != null)
		{
			ObjectRTTID.performSelector(_camTarget, _afterCamPosChangeFunc);
			_afterCamPosChangeFunc = null;
		}

		unschedule(new SEL("camPosChanger"));
	}

	/// <summary>
	/// Ignored while the position is locked. It records the start position and speed factor and
	/// starts the free-running position at the current camera.
	/// </summary>
	public void changeCameraPosTo(float endPosX, float duration)
	{
		if (_camera.posLocked)
			return;

		_startCamPos = _camera.camPosition.x;
		_starCamSpeedFactor = _camera.speedFactor;
		_endCamPos = endPosX;
		_camPosChangeDuration = duration;
		_camera.posLocked = true;
		_fakeCamPos = _camera.camPosition;
		schedule(new SEL("camPosChanger"));
	}

	public void changeCameraPosTo(float posX, float duration, SEL sel, object target)
	{
		_afterCamPosChangeFunc = sel;
		_camTarget = target;
		changeCameraPosTo(posX, duration);
	}

	public void changeCameraPosTo(float posX, float duration, SEL sel)
	{
		changeCameraPosTo(posX, duration, sel, this);
	}

	public void changeCameraSpeedDone()
	{
		if (_levelState == LevelState.kLevelStateEnding && _mode != GameMode.kPracticeMode)
		{
			_camera.speedLocked = true;
			singlePlayerGameEnd();
		}
	}

	/// <summary>
	/// Sets the Ending state directly rather than through setLevelState, so neither setupLevelState
	/// nor the state-leaving notifications run.
	/// </summary>
	public void changeCameraPosDone()
	{
		if (_levelState == LevelState.kLevelStateRunning)
		{
			_levelState = LevelState.kLevelStateEnding;
		}

		if (_levelState == LevelState.kLevelStateEnding && _mode != GameMode.kPracticeMode)
		{
			_camera.posLocked = true;
			singlePlayerGameEnd();
		}
	}

	/// <summary>
	/// Prepares the story ending: it hides the pause button, saves, and posts the chapter end
	/// notification outside practice. _gameTime is zeroed here, so preDealloc adds no time from
	/// before this point. Pursuit guys are turned off and hidden, and the player is hidden except
	/// in act 1. Full builds add the act's in-game animation, which tickGameEnding then drives;
	/// otherwise the players keep moving there.
	/// </summary>
	public void setupGameEnd()
	{
		hidePauseButton();
		Savegame.sharedSavegame().save();

		if (_mode != GameMode.kPracticeMode)
		{
			string notificationString = null;
			switch (_currentAct)
			{
			case 0:
				notificationString = "runChapterEnd";
				break;

			case 1:
				notificationString = "rescueChapterEnd";
				break;
			}
			NSNotificationCenter.defaultCenter().postNotificationName(notificationString, this);

			NSMutableDictionary parameters = NSMutableDictionary.dictionaryWithCapacity(2);
			float totalTime = Savegame.sharedSavegame().gameTime + _gameTime;
			parameters.setObject(NSNumber.numberWithInt((int)totalTime), "time(seconds)");
			parameters.setObject(NSNumber.numberWithInt(_currentAct + 1), "chapter");
			_gameTime = 0.0f;
		}

		_usePursuitGuys = false;
		_sequenceEnded = false;

		if (_currentAct != 1)
		{
			_frontPlayer.animation.sprite.opacity = 0;
		}

		for (int i = 0; i < _pursuitGuys.count(); i++)
		{
			PursuitGuy pg = _pursuitGuys.objectAtIndex(i);
			pg.animation.sprite.opacity = 0;
		}

		_frontPlayer.stopSonicBoom();

		if (Utils.isFull())
		{
			switch (_currentAct)
			{
			case 0:
				_inGameAnimation = (Act1Ending)new Act1Ending().initWithName("act1Ending", _frontPlayer.position);
				break;

			case 1:
				_inGameAnimation = (Act2Rescue)new Act2Rescue().initWithName("act2Ending", _frontPlayer.position);
				break;
			}
			addChild(_inGameAnimation);
			_inGameAnimation.setup();
		}
	}

	public void singlePlayerGameEnd()
	{
	}

	public void leaveCreditsLevel()
	{
		unpauseGame();
		Manager.sharedManager().returnToMenu();
	}

	/// <summary>
	/// If the review conditions hold, leaving is deferred to the review prompt's callback;
	/// otherwise the level is left at once.
	/// </summary>
	public void reachedEndOfCreditsLevel()
	{
		if (Manager.sharedManager().reviewRequest.verifyRequestConditions())
		{
			Manager.sharedManager().reviewRequest.askForReviewWithTarget(this, null, new SEL("leaveCreditsLevel"));
			return;
		}
		leaveCreditsLevel();
	}

	public void reachedEndOfMultiplayerLevel()
	{
		MultiPlayerLevelLoader mpLoader = (MultiPlayerLevelLoader)Manager.sharedManager().controller.loader;
		mpLoader.reachedEndOfMultiplayerLevel();
	}

	public void callbackEnableDynamicDebug()
	{
		Manager.sharedManager().dynamicShowDebugInfo = true;
	}

	public void callbackDisableDynamicDebug()
	{
		Manager.sharedManager().dynamicShowDebugInfo = false;
	}

	/// <summary>
	/// Ends the multiplayer tutorial wait visually: every player plays its morph to run and the
	/// pause button slides back in.
	/// </summary>
	public void mpTutorialFinished()
	{
		for (int i = 0; i < _players.count(); i++)
		{
			Player p = _players.objectAtIndex(i);
			p.animation.playAnimation("morphToRun");
		}
		showPauseButton();
	}

	/// <summary>
	/// Returns the front player to the level's first spawn point with checkpoint -1 and no pursuit
	/// guys. It posts the chapter begin notification, clears tinting and forces the trigger system
	/// to the spawn.
	/// </summary>
	public void restartController()
	{
		EntityInfo spawnPoint = _spawnPointEntityInfo;
		_currentCheckpointId = -1;
		_usePursuitGuys = false;

		string notificationString = null;
		switch (_currentAct)
		{
		case 0:
			notificationString = "runChapterBegin";
			break;

		case 1:
			notificationString = "rescueChapterBegin";
			break;
		}
		NSNotificationCenter.defaultCenter().postNotificationName(notificationString, this);

		_tileMapTinted = false;
		_desiredTintColor = new ccColor4B(255, 255, 255, 255);

		_frontPlayer.checkPointId = _currentCheckpointId;
		_frontPlayer.restartFromSpawnPoint(spawnPoint);
		_frontPlayer.isTinted = false;
		_frontPlayer.wasTintedInCheckpoint = false;
		_frontPlayer.animation.sprite.color = new ccColor3B(255, 255, 255);

		float x = spawnPoint.screenPosition.x;
		CGSize winSize = CCDirector.sharedDirector().winSize();
		float offset = spawnPoint.screenPosition.x + winSize.width * 0.5f;

		_triggerSystem.forcePlayerPos(x, offset, this);
		_triggerSystem.storeCheckpointData();

		_parallaxWorldOnCheckpoint = _parallax.name;
	}

	/// <summary>
	/// Kills the front player and enters EndFall, so the usual fade path runs. Normal mode queues
	/// realRestartGame for afterFadeOut. Endless mode saves the slowdown state and destroys the
	/// slowdown object, which restartFromCheckpoint rebuilds with those values.
	/// </summary>
	public void restartGame()
	{
		_frontPlayer.isDead = true;
		setLevelState(LevelState.kLevelStateEndFall);

		switch (_mode)
		{
			case GameMode.kNormalMode:
			{
				SEL restartSelector = new SEL("realRestartGame");
				NSMethodSignature signature = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Controller), restartSelector);
				_customRestartInvocation = NSInvocation.invocationWithMethodSignature(signature);
				_customRestartInvocation.setTarget(this);
				_customRestartInvocation.setSelector(restartSelector);
				_customRestartInvocation.retain();
			}	break;

			case GameMode.kEndlessMode:

				_slowdownState = _gameSlowdown.state;
				_slowdownElapsedTime = _gameSlowdown.elapsedTime;
				_gameSlowdown.disconnectFormController(this);
				removeChild(_gameSlowdown, true);
				_gameSlowdown.release();
				_gameSlowdown = null;
				break;
		}
	}

	/// <summary>
	/// Resets to the act start: it clears high scores, restores the starting parallax, restarts the
	/// controller, re-shows the checkpoints, restarts the collider and reloads the tutorial
	/// animations. The flag is set so unloadTutorialAndCutscene returns at once.
	/// </summary>
	public void realRestartGame()
	{
		_score.restartHighscores();
		setStartParallax();
		restartController();
		showAllCheckpoints();
		_collider.restart();
		_removedCutsceneAndTutorial = true;
		Manager.sharedManager().loadSinglePlayerTutorialAnimations();
	}

	public void restartEndlessCustomSection()
	{
		_endlessScore.reset();
		setStartParallax();
		restartController();
		_collider.restart();
		_removedCutsceneAndTutorial = true;
	}

	public void applicationWillResignActive()
	{
		string gameModeStr = Utils.gameModeToString(_mode);
		NSDictionary dic = NSDictionary.dictionaryWithObject(gameModeStr, "gameMode");
	}

	public void applicationDidBecomeActive()
	{
		string gameModeStr = Utils.gameModeToString(_mode);
		NSDictionary dic = NSDictionary.dictionaryWithObject(gameModeStr, "gameMode");
	}

	public void createExplosionWithSoundName(string soundName)
	{
		_explosion = (Explosion)new Explosion().initWithSoundName(soundName);
		addChild(_explosion);
		_explosion.boom();
	}

	/// <summary>
	/// Removes the explosion from the scene, releases it and clears the field.
	/// </summary>
	public void destroyExplosion()
	{
		removeChild(_explosion, true);
		_explosion.release();
		_explosion = null;
	}

	/// <summary>
	/// _practiceGameEnd keeps tick from fading out in EndFall; the camera slows to zero over one
	/// second and endControllerPracticeLevel follows.
	/// </summary>
	public void setupPracticeGameEnd()
	{
		_practiceGameEnd = true;
		changeCameraSpeedFactorTo(0.0f, 1.0f, new SEL("endControllerPracticeLevel"));
	}

	/// <summary>
	/// Zeroes the player's vertical base speed before ending the practice run.
	/// </summary>
	public void setupPracticeGameEndLastCheckpoint()
	{
		_frontPlayer.speed.baseSpeed = new CGPoint(_frontPlayer.speed.baseSpeed.x, 0);
		setupPracticeGameEnd();
	}

	/// <summary>
	/// Frees the cutscene frames, texture and tutorial animations; the flag makes later calls
	/// return at once, including after realRestartGame sets it.
	/// </summary>
	public void unloadTutorialAndCutscene()
	{
		if (_removedCutsceneAndTutorial)
			return;

		string plistPath = Manager.sharedManager().bundle.pathForResource("cutscene", "plist");
		string texturePath = Manager.sharedManager().bundle.pathForResource("cutscene", "png");

		NSDictionary plist = NSDictionary.dictionaryWithContentsOfFile(plistPath);
		NSDictionary frames = (NSDictionary)plist.objectForKey("frames");
		CCSpriteFrameCache frameCache = CCSpriteFrameCache.sharedSpriteFrameCache();
		NSArray frameNames = frames.allKeys();
		foreach (string frameName in frameNames)
		{
			frameCache.removeSpriteFrameByName(frameName);
		}

		CCTextureCache.sharedTextureCache().removeTextureForKey(texturePath);
		Manager.sharedManager().unloadSinglePlayerTutorialAnimations();

		_removedCutsceneAndTutorial = true;
	}

	/// <summary>
	/// Endless mode kills players the camera leaves behind; other modes use the don't-kill mode.
	/// </summary>
	public void startCameraMovement()
	{
		if (_mode == GameMode.kEndlessMode)
		{
			_camera.setMode(CameraMode.kKillPlayerMode);
		}
		else
		{
			_camera.setMode(CameraMode.kDontKillPlayerMode);
		}
		_camera.reset();
	}

	/// <summary>
	/// The new patrol guy goes into the array the collider shares and into the collider's children;
	/// the controller releases it in removePatrolGuy or restartFromCheckpoint.
	/// </summary>
	public PatrolGuy createPatrolGuyFromEntity(PatrolEntity pEnt)
	{
		PatrolGuy patrol = (PatrolGuy)new PatrolGuy().initWithEntity(pEnt);
		_patrolGuys.addObject(patrol);
		_collider.addChild(patrol);
		return patrol;
	}

	public void removePatrolGuy(PatrolGuy patrol)
	{
		_collider.removeChild(patrol, true);
		_patrolGuys.removeObject(patrol);
		patrol.release();
	}

	public void removeBullet(Bullet b)
	{
		_collider.removeChild(b, true);
		_bullets.removeObject(b);
	}

	public bool canShoot()
	{
		if (_bullets.count() > MAX_BULLETS)
			return false;
		return true;
	}

	public void createBulletAtPos(CGPoint pos)
	{
		Bullet bullet = new Bullet().initWithPos(pos).autorelease() as Bullet;
		_bullets.addObject(bullet);
		_collider.addChild(bullet);
	}

	/// <summary>
	/// Cycles default, sunset, night; the white parallax is not in the cycle, and while it is
	/// current nothing changes.
	/// </summary>
	public void cycleParallax()
	{
		if (_parallax == _defaultParallax)
		{
			changeToParallax(_sunsetParallax.name);
		}
		else if (_parallax == _sunsetParallax)
		{
			changeToParallax(_nightParallax.name);
		}
		else if (_parallax == _nightParallax)
		{
			changeToParallax(_defaultParallax.name);
		}
	}

	public void showEndlessEndScreen()
	{
		if (Utils.isFull() && _loader is EndlessLevelLoader)
		{
			((EndlessLevelLoader)_loader).showEndlessEndScreen();
		}
	}

	public void startSlowdown()
	{
		_speedChanger = true;
	}

	public void stopSlowdown()
	{
		_speedChanger = false;
	}

	public bool isSlowdown()
	{
		return _speedChanger;
	}

	/// <summary>
	/// Catch-up shrinks as the player moves right of the camera, e.g. with scaling factor 1 and a
	/// player 400 right of the camera the distance is 600 and the speed is 1000 times dt, 16 at dt
	/// 0.016; past about 1067 it turns negative.
	/// </summary>
	public CGPoint calculateCatchupSpeedForPosition(CGPoint pos, float dt)
	{
		float distance = (pos.x - _camera.camPosition.x) * 1.5f;
		return new CGPoint((1600.0f * Manager.sharedManager().configuration.scalingFactor - distance) * dt, 0);
	}

	/// <summary>
	/// Leaves slowdown before entering the Ending state and hides the slowdown display.
	/// </summary>
	public void setupLevelEnding()
	{
		_speedChanger = false;
		setLevelState(LevelState.kLevelStateEnding);
		_gameSlowdown.hide();
	}

	/// <summary>
	/// Adds a yellow player standing still: its base speed is zeroed after the starting position is
	/// set, and the extra animations it needs are created up front.
	/// </summary>
	public Player createSpecialPlayerAtPos(CGPoint pos)
	{
		float startSpeedX = 120.0f;
		bool gravityDown = true;

		Speed playerSpeed = new Speed().initWithBaseSpeed(new CGPoint(startSpeedX * Manager.sharedManager().configuration.iPadToLocal * 1.0f, global.PLAYER_BASE_SPEED_Y), new CGPoint(global.PLAYER_BASE_ACCEL_X, 0)).autorelease() as Speed;

		Player player = new Player().initWithId(Players.kPlayerYellow, playerSpeed, true).autorelease() as Player;

		Gravity gravity = gravityDown ? Gravity.kGravityDown : Gravity.kGravityUp;
		player.setStartingPosition(pos, playerSpeed.baseSpeed, gravity);
		player.position = pos;
		player.speed.baseSpeed = new CGPoint(0, 0);

		player.animation.createAnimation("turnAround");
		player.animation.createAnimation("shoot");
		player.animation.createAnimation("shootEnd");
		player.animation.createAnimation("trappedBeam");

		player.position = player.startingPosition;

		_players.addObject(player);
		_collider.addChild(player);

		return player;
	}

	/// <summary>
	/// Act 2 only; forwards to the rescue animation created in setupGameEnd.
	/// </summary>
	public void pursuitGuysEscapeFromPods()
	{
		if (_currentAct == 1)
		{
			((Act2Rescue)_inGameAnimation).setupPursuitGuys();
		}
	}

	public void yellowIsReadyToShoot()
	{
		if (_currentAct == 1)
		{
			((Act2Rescue)_inGameAnimation).turnedAround();
		}
	}

	/// <summary>
	/// Assumes the in-game animation is the act 2 rescue, since the cast is not guarded by act.
	/// </summary>
	public void hideTopParallax()
	{
		_parallax.hideTopSprites();
		((Act2Rescue)_inGameAnimation).setupTopParallax();
	}

	public void showTopParallax()
	{
		_parallax.showTopSprites();
	}

	/// <summary>
	/// Declining the offer just resumes play and shows the pause button.
	/// </summary>
	public void denySlowdown()
	{
		unpauseGameShowButton(true);
	}

	/// <summary>
	/// Resets the offer counter that setupLevelState caps at three, then starts slowdown.
	/// </summary>
	public void useSlowdownManyDeaths()
	{
		Manager.sharedManager().numberOfTimesPushedSlowmotion = 0;
		_gameSlowdown.useSlowdown();
	}

	public void denyShield()
	{
		unpauseGameShowButton(true);
	}

	public void killPursuitGuyWithShield(PursuitGuy pg)
	{
		NSObject.NSAssert(false, "Shield not enabled!");
	}

	/// <summary>
	/// Persists the reset flag immediately so it survives the app closing;
	/// delayedEndControllerLiteVersionWP7 consumes it.
	/// </summary>
	public void endControllerLiteVersionWP7()
	{
		NSUserDefaults.standardUserDefaults().setObject(true, RESET_SCORES_TAG);
		NSUserDefaults.standardUserDefaults().synchronize();
	}

	/// <summary>
	/// Static so it can run without a controller. The stored flag is removed whenever present. Only
	/// a build that is not full and had the flag set resets checkpoint, score, tutorial and play
	/// time in the savegame and saves.
	/// </summary>
	public static void delayedEndControllerLiteVersionWP7()
	{
		bool resetScores = false;
		NSNumber storedValue = NSUserDefaults.standardUserDefaults().numberForKey(RESET_SCORES_TAG);
		if (storedValue != null)
		{
			resetScores = storedValue.boolValue();
			NSUserDefaults.standardUserDefaults().remove(RESET_SCORES_TAG);
			NSUserDefaults.standardUserDefaults().synchronize();
		}

		if (!Utils.isFull() && resetScores)
		{
			Savegame.sharedSavegame().setCurrentCheckpoint(-1, 0);
			Savegame.sharedSavegame().setCurrentScore(0.0f, 0);
			Savegame.sharedSavegame().didTutorial = false;
			Savegame.sharedSavegame().gameTime = 0.0f;
			Savegame.sharedSavegame().save();
		}
	}
}
