/*
 * Central singleton that owns the game's active scene and the shared data that scenes read:
 * animation definitions loaded from plist files, tile configuration, volumes, sound lists and
 * preprocessed level loaders. Scene changes follow one pattern. A public initX method packs a call
 * to the matching realInitX method into an NSInvocation and hands it, with a resource state name,
 * to the ScreenTransition. It then records a return method through setReturnInvocation. The
 * realInitX method calls clearObjects, builds the new scene or Controller and stores it with
 * setScene. returnToMenu later runs the recorded return method once and drops it; sharedManager
 * runs init first, loadTransitionSprites must create the transition before any initX call, and
 * switchingToRetina tears most of this down and swaps in a larger configuration.
 */
using System;
using cocos2d;

public class Manager : NSObject
{
    /// <summary>
    /// Tile size and vertical offset for the level grid; init builds it with 38 by 38 and 1.041,
    /// and switchingToRetina releases it and builds a new one with 50 by 50 and 1.388.
    /// </summary>
    private Configuration _configuration;
    /// <summary>
    /// The gameplay scene for every level kind; each level realInit method replaces it after
    /// clearObjects has released the previous one, and the same object is passed to setScene.
    /// </summary>
    private Controller _controller;
    private ResourceManager _resourceManager;

    // Screens
    private MultiMenu _menuScene;
    /// <summary>
    /// Only one of these screen fields is meant to be live at a time: every realInit method calls
    /// clearObjects, which releases and nulls all of them, before it builds its own.
    /// </summary>
    private MultiplayerSelect _multiplayerSelect;
    private CoverflowMenu _coverflow;
    private HighScoresScene _highScores;
    private ComicStripScene _comicScene;

    /// <summary>
    /// Last scene handed to setScene; clearObjects nulls it without releasing it, and
    /// initMenuSceneWithoutTransition reads it to build its fade.
    /// </summary>
    private CCScene _currentScene;

    private CustomBundle _customBundle;

    /// <summary>
    /// Player animation definitions keyed by plist key plus a suffix; each player load method
    /// releases the previous dictionary and replaces it as a whole.
    /// </summary>
    private NSDictionary _playerAnimations;
    /// <summary>
    /// Read directly by debugMode and combined with _dynamicShowDebugInfo in isCustomLaunch. The
    /// single-player, endless, practice and credits realInit methods set it to false;
    /// realInitCustomLevel and initPreprocessorLevel set it from their input.
    /// </summary>
    private bool _isCustomLaunch;

    // Changed from NSDictionary to NSMutable because we need to remove
    // some key-value pairs later.
    private NSMutableDictionary _levelAnimations;

    private NSDictionary _bgAnimations;
    private NSDictionary _multiMenuAnimations;

    // Changed from NSDictionary to NSMutable because we need to remove
    // some key-value pairs later.
    private NSMutableDictionary _preprocessedWorldLoaders;
    /// <summary>
    /// Created by loadTransitionSprites, not by init; the scene entry points named initX, apart
    /// from initPreprocessorLevel and initMenuSceneWithoutTransition, call invoke on it, so that
    /// load must come first.
    /// </summary>
    private ScreenTransition _screenTransition;
    /// <summary>
    /// Call to run when gameplay ends; setReturnInvocation stores it, and returnToMenu runs it
    /// once, then releases it and sets it to null.
    /// </summary>
    private NSInvocation _returnToMenuInvocation;

    /// <summary>
    /// Set true only by the successful authentication callback or the public setter, and false in
    /// init and on one specific error code.
    /// </summary>
    private bool _isLocalPlayerAuthenticated;
    private bool _isGameCenterPossible;

    private bool _dynamicShowDebugInfo;

    private ReviewRequest _reviewRequest;
    /// <summary>
    /// Set by returnToMenuAndAskForReview and cleared by realInitMenuScene right after it asks, so
    /// one request is shown per such return.
    /// </summary>
    private bool _shouldAskForReviewAtMenu;

    /// <summary>
    /// Fixed by setupVolumes to 0.45 for music and 0.8 for effects; _effectsVolume is also the
    /// level setIsSoundEnabled restores when sound is turned back on.
    /// </summary>
    private float _backgroundMusicVolume;
    private float _effectsVolume;

    private bool _initialLoadComplete;

    private int _worldToLoad;
    private int _ownedPlayerId;
    private bool _shouldHanldeInvite;
    private GKMatchmakerVC _mmvc;
    private bool _waitingForAuthentication;
    private bool _isOnlineMultiplayer;
    private bool _shouldHandlePauseRequest;
    private bool _pausedPlayerCameback;
    private bool _shouldRevertToOriginalFps;
    private int _numberOfTimesPushedSlowmotion;
    private int _numberOfTimesPushedShield;
    /// <summary>
    /// Act index stored by the one-argument initSinglePlayerLevelWithAct; loadSPSounds and
    /// unloadSPSounds turn it into a one-based chapter sound list name.
    /// </summary>
    private int _actToLoad;

    public Controller controller
    {
        get {
            return this._controller;
        }
    }
    public Configuration configuration
    {
        get {
            return this._configuration;
        }
    }
    public MultiMenu menuScene
    {
        get {
            return this._menuScene;
        }
    }
    public CCScene currentScene
    {
        get {
            return this._currentScene;
        }
    }
    public NSDictionary playerAnimations
    {
        get {
            return this._playerAnimations;
        }
    }
    public NSDictionary backgroundAnimations
    {
        get {
            return this._bgAnimations;
        }
    }

    private NSDictionary _playerEffects;

    public NSDictionary playerEffects
    {
        get {
            return this._playerEffects;
        }
    }

    public NSDictionary multiMenuAnimations
    {
        get {
            return this._multiMenuAnimations;
        }
    }
    public bool dynamicShowDebugInfo
    {
        get {
            return this._dynamicShowDebugInfo;
        }
        set {
            this._dynamicShowDebugInfo = value;
        }
    }
    private PreprocessedLevelLoader _preprocessedLoader;
    public PreprocessedLevelLoader preprocessedLevelLoader {
        get {
            return this._preprocessedLoader;
        }
    }

    public ResourceManager resourceManager
    {
        get {
            return this._resourceManager;
        }
    }
    public bool isLocalPlayerAuthenticated
    {
        get {
            return this._isLocalPlayerAuthenticated;
        }
        set {
            this._isLocalPlayerAuthenticated = value;
        }
    }
    public bool isGameCenterPossible
    {
        get {
            return this._isGameCenterPossible;
        }
    }
    public ReviewRequest reviewRequest
    {
        get {
            return this._reviewRequest;
        }
    }
    public bool debugMode
    {
        // Reports only the launch flag; isCustomLaunch below is also true when the debug display
        // was switched on at runtime.
        get {
            return this._isCustomLaunch;
        }
    }
    public float backgroundMusicVolume
    {
        get {
            return this._backgroundMusicVolume;
        }
    }
    public float effectsVolume
    {
        get {
            return this._effectsVolume;
        }
    }
    public bool initialLoadComplete
    {
        get {
            return this._initialLoadComplete;
        }
        set {
            this._initialLoadComplete = value;
        }
    }
    public int ownedPlayerId
    {
        get {
            return this._ownedPlayerId;
        }
        set {
            this._ownedPlayerId = value;
        }
    }
    public bool shouldHandleInvite
    {
        get {
            return this._shouldHanldeInvite;
        }
        set {
            this._shouldHanldeInvite = value;
        }
    }
    public GKMatchmakerVC mmvc
    {
        get {
            return this._mmvc;
        }
    }
    public bool waitingForAuthentication
    {
        get {
            return this._waitingForAuthentication;
        }
    }
    public bool isOnlineMultiplayer
    {
        get {
            return this._isOnlineMultiplayer;
        }
        set {
            this._isOnlineMultiplayer = value;
        }
    }
    public bool shouldHandlePauseRequest
    {
        get {
            return this._shouldHandlePauseRequest;
        }
        set {
            this._shouldHandlePauseRequest = value;
        }
    }
    public bool pausedPlayerCameback
    {
        get {
            return this._pausedPlayerCameback;
        }
        set {
            this._pausedPlayerCameback = value;
        }
    }
    public bool shouldRevertToOriginalFps
    {
        get {
            return this._shouldRevertToOriginalFps;
        }
        set {
            this._shouldRevertToOriginalFps = value;
        }
    }
    public int numberOfTimesPushedSlowmotion
    {
        get {
            return this._numberOfTimesPushedSlowmotion;
        }
        set {
            this._numberOfTimesPushedSlowmotion = value;
        }
    }
    public int numberOfTimesPushedShield
    {
        get {
            return this._numberOfTimesPushedShield;
        }
        set {
            this._numberOfTimesPushedShield = value;
        }
    }
    /// <summary>
    /// True when the scene was launched as custom or debug, or when dynamicShowDebugInfo was set
    /// since the last clearObjects.
    /// </summary>
    public bool isCustomLaunch
    {
        get {
            return this._isCustomLaunch || this._dynamicShowDebugInfo;
        }
    }

    /// <summary>
    /// Runs at the start of every realInit method, so the previous screen's objects are released
    /// before the next one is built. Each screen field and the controller are released and nulled,
    /// while _currentScene is only nulled. The runtime debug display flag is reset too, so it does
    /// not carry over into the next scene built by a realInit method.
    /// </summary>
    public void clearObjects()
    {
        _controller.release();
        _menuScene.release();
        _multiplayerSelect.release();
        _coverflow.release();
        _highScores.release();
        _comicScene.release();

        this._controller = null;
        this._menuScene = null;
        this._multiplayerSelect = null;
        this._coverflow = null;
        this._highScores = null;
        this._comicScene = null;
        this._currentScene = null;
        this._dynamicShowDebugInfo = false;
    }

    /// <summary>
    /// Single shared instance, created on the first sharedManager call and kept for the rest of the
    /// run.
    /// </summary>
    static private Manager _manager;
    static public Manager sharedManager ()
    {
        if (_manager == null) {
            // init runs here, so everything init sets up exists once the first caller receives the
            // instance.
            _manager = (Manager)new Manager().init();
        }
        return _manager;
    }

    /// <summary>
    /// Reads through sharedManager, which is this same instance once it exists.
    /// </summary>
    public CustomBundle bundle {
        get {
            return Manager.sharedManager()._customBundle;
        }
    }

    static public Object allocWithZone (NSZone zone)
    {
        // For singleton we need to override allocWithZone to make sure we never allocate a new
        // object, instead we return the existing one.
        return Manager.sharedManager();
    }

    /// <summary>
    /// Copying yields the same instance, which keeps the singleton unique.
    /// </summary>
    public override Object copyWithZone (NSZone zone)
    {
        return this;
    }

    /// <summary>
    /// retain, release, autorelease and retainCount are neutralized so reference counting through
    /// them cannot free the shared instance: retain and autorelease return it, release does
    /// nothing, and retainCount reports uint.MaxValue. Because they are declared with new rather
    /// than override, they take effect only on calls made through a Manager-typed reference.
    /// </summary>
    public new Object retain ()
    {
        return this;
    }

    public new uint retainCount ()
    {
        return uint.MaxValue;
    }

    public new void release ()
    {
    }

    public new Object autorelease ()
    {
        return this;
    }

    // For both single and multi-player.
    public void loadCommonAnimations ()
    {
        // Each top-level key of animations.plist becomes one AnimationDefinition under the same
        // key in _levelAnimations; a key already present, for example from the tutorial set, is
        // overwritten.
        var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("animations.plist"));

        // _levelAnimations is created on the first load of either level set and is shared by both,
        // so the two loads can come in any order.
        if (_levelAnimations == null) {
            // Explicit initialization.
            _levelAnimations = new NSMutableDictionary().init();
        }

        {
            AnimationDefinition def;
            foreach  (string key in animationDictionary.allKeys()) {
                def = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
                def.autorelease();
                _levelAnimations.setObject(def, key);
            }
        }
    }

    public void unloadCommonAnimations ()
    {
        // The plist is read again only to get the same key list. Only this file's keys are
        // removed, so tutorial keys stay, but a key defined in both files is removed for both. The
        // dictionary must already exist, meaning a load has run first.
        var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("animations.plist"));
        foreach (string key in animationDictionary.allKeys()) {
            _levelAnimations.removeObjectForKey(key);
        }
    }

    public void loadSinglePlayerTutorialAnimations ()
    {
        if (_levelAnimations == null) {
            // Explicit initialization.
            _levelAnimations = new NSMutableDictionary().init();
        }

        // Same scheme as loadCommonAnimations, adding the tutorial definitions into the shared
        // _levelAnimations under their plain keys.
        var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("singlePlayerTutorialAnimations.plist"));
        AnimationDefinition def;
        foreach  (string key in animationDictionary.allKeys()) {
            def = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
            def.autorelease();
            _levelAnimations.setObject(def, key);
        }
    }

    public void unloadSinglePlayerTutorialAnimations ()
    {
        // Removes exactly the keys listed in the tutorial plist, which is read again for that
        // purpose.
        var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("singlePlayerTutorialAnimations.plist"));
        foreach (string key in animationDictionary.allKeys()) {
            _levelAnimations.removeObjectForKey(key);
        }
    }

    /// <summary>
    /// Called at the end of each player-animation loader, so effect definitions are rebuilt
    /// whenever the player set changes.
    /// </summary>
    public void loadEffectAnimations ()
    {
        var dict = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("playerFx.plist"));
        NSMutableDictionary dictm = NSMutableDictionary.dictionary();
        AnimationDefinition def;
        foreach (string key in dict.allKeys()) {
            def = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)dict.objectForKey(key));
            def.autorelease();
            dictm.setObject(def, key);
        }
        // The mutable staging dictionary is copied into a new dictionary, which becomes
        // _playerEffects.
        _playerEffects = new NSDictionary().initWithDictionary(dictm);
    }

    public void loadSinglePlayerAnimations ()
    {
        // The previous player set is released first because the dictionary is rebuilt from scratch
        // rather than updated.
        if (_playerAnimations != null) {
            _playerAnimations.release();
        }
        // Plain player animations keep their plist keys unchanged.
        var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("playerAnimations.plist"));

        // Explicit allocation.
        var tempDictionary = NSMutableDictionary.dictionary();

        AnimationDefinition def;
        foreach (string key in animationDictionary.allKeys()) {
            def = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
            def.autorelease();
            tempDictionary.setObject(def, key);
        }

        // Chase definitions get "C" appended to their key, so a chase key such as run is stored as
        // runC and cannot replace the player's run.
        animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("chaseAnimations.plist"));
        AnimationDefinition def2;
        string key2;
        foreach (string key in animationDictionary.allKeys()) {
            def2 = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
            def2.autorelease();

            key2 = NSString.stringByAppendingString(key, "C");
            tempDictionary.setObject(def2, key2);
        }

        // The finished staging dictionary is copied into the new _playerAnimations; lookups
        // through getPlayerAnimationDefinitionWithName must use the suffixed keys.
        _playerAnimations = new NSDictionary().initWithDictionary(tempDictionary);

        loadEffectAnimations();
    }

    /// <summary>
    /// Builds the same player and chase set as loadSinglePlayerAnimations, plus a third set from
    /// player0Animations.plist.
    /// </summary>
    public void loadSinglePlayerRescueAnimations ()
    {
        if (_playerAnimations != null) {
            _playerAnimations.release();
        }
        var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("playerAnimations.plist"));

        // Explicit allocation.
        var tempDictionary = NSMutableDictionary.dictionary();

        AnimationDefinition def;
        foreach (string key in animationDictionary.allKeys()) {
            def = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
            def.autorelease();
            tempDictionary.setObject(def, key);
        }

        animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("chaseAnimations.plist"));
        AnimationDefinition def2;
        string key2;
        foreach (string key in animationDictionary.allKeys()) {
            def2 = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
            def2.autorelease();

            key2 = NSString.stringByAppendingString(key, "C");
            tempDictionary.setObject(def2, key2);
        }

        animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("player0Animations.plist"));
        AnimationDefinition def3;
        string key3;
        foreach (string key in animationDictionary.allKeys()) {
            def3 = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
            def3.autorelease();

            // Keys from player0Animations.plist get the suffix "0", the same naming
            // loadMultiPlayerAnimations uses for player index 0, so run becomes run0.
            key3 = NSString.stringByAppendingString(key, NSNumber.numberWithInt(0).stringValue());
            tempDictionary.setObject(def3, key3);
        }

        _playerAnimations = new NSDictionary().initWithDictionary(tempDictionary);

        loadEffectAnimations();
    }

    public void loadMultiPlayerAnimations ()
    {
        if (_playerAnimations != null) {
            _playerAnimations.release();
        }

        var tempDictionary = NSMutableDictionary.dictionary();

        // Loads four player sets, player0Animations.plist through player3Animations.plist, into
        // one dictionary. Each key is suffixed with its player index, so key run from the third
        // file (index 2) is stored as run2, and the four sets never collide.
        for (int i = 0; i < 4; ++i) {
            string playerAnimationFileName = NSString.stringWithFormat("player%dAnimations.plist", i);
            var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(
                CCFileUtils.fullPathFromRelativePath(playerAnimationFileName));
            AnimationDefinition def;
            string key2;
            foreach (string key in animationDictionary.allKeys()) {
                def = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
                def.autorelease();
                key2 = NSString.stringByAppendingString(key, NSNumber.numberWithInt(i).stringValue());
                tempDictionary.setObject(def, key2);
            }
        }

        _playerAnimations = new NSDictionary().initWithDictionary(tempDictionary);

        loadEffectAnimations();
    }

    /// <summary>
    /// Releases both player dictionaries and sets them to null; a load method must run again before
    /// getPlayerAnimationDefinitionWithName is used.
    /// </summary>
    public void unloadPlayerAnimations ()
    {
        _playerAnimations.release();
        _playerAnimations = null;
        _playerEffects.release();
        _playerEffects = null;
    }

    /// <summary>
    /// Menu animations go into their own dictionary, read through multiMenuAnimations, under their
    /// plain plist keys.
    /// </summary>
    public void loadMultiLevelAnimationDefinitions ()
    {
        var animationDictionary = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("MultiMenuAnimations.plist"));

        // Explicit allocation.
        var tempDictionary = NSMutableDictionary.dictionary();

        AnimationDefinition def;
        foreach (string key in animationDictionary.allKeys()) {
            def = (AnimationDefinition)new AnimationDefinition().initWithName(key, (NSDictionary)animationDictionary.objectForKey(key));
            def.autorelease();
            tempDictionary.setObject(def, key);
        }

        _multiMenuAnimations = new NSDictionary().initWithDictionary(tempDictionary);
    }

    /// <summary>
    /// Registers the TransitionTile sprite frames in the shared frame cache before the
    /// ScreenTransition is built. This must run before any scene entry point that calls
    /// _screenTransition.invoke. It must also run again after switchingToRetina, which releases the
    /// transition and sets it to null.
    /// </summary>
    public void loadTransitionSprites ()
    {
        var plistName = Manager.sharedManager().bundle.pathForResource("TransitionTile", "plist");
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(plistName);

        _screenTransition = (ScreenTransition)new ScreenTransition().init();
    }

    /// <summary>
    /// Registers the six frame sheets used by framed popup buttons and their _ON variants, popup
    /// frames and titles.
    /// </summary>
    public void loadPopupRelatedStuf ()
    {
        #region Popups
        var plistName = Manager.sharedManager().bundle.pathForResource("FramedSpriteButton1", "plist");
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(plistName);

        plistName = Manager.sharedManager().bundle.pathForResource("FramedSpriteButton1_ON", "plist");
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(plistName);

        plistName = Manager.sharedManager().bundle.pathForResource("FramedSpriteButton2", "plist");
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(plistName);

        plistName = Manager.sharedManager().bundle.pathForResource("FramedSpriteButton2_ON", "plist");
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(plistName);

        plistName = Manager.sharedManager().bundle.pathForResource("FramedSprite1", "plist");
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(plistName);

        plistName = Manager.sharedManager().bundle.pathForResource("FramedSprite_title", "plist");
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(plistName);
        // Called only to touch the shared popup description cache at this point; its return value
        // is not kept.
        PopupDescriptionCache.sharedPopupDescriptionCache();
        #endregion
    }

    public void unloadMultiLevelAnimationDefinitions ()
    {
        _multiMenuAnimations.release();
        _multiMenuAnimations = null;
    }

    public void loadMusic(string name){
    }

    public void loadIngameMusic ()
    {
        loadMusic("gs_ingameMusic.mp3");
    }

    public void loadMenuMusic ()
    {
        loadMusic("gs_menuMusic.mp3");
    }

    /// <summary>
    /// Sound lists are loaded and unloaded by name through SoundManager, so each unload must name
    /// the same list its load used.
    /// </summary>
    public void loadGlobalSounds ()
    {
        SoundManager.sharedManager().loadResourceStateWithSoundList("GlobalSoundList");
    }

    public void unloadGlobalSounds ()
    {
        SoundManager.sharedManager().unloadResourceStateWithSoundList("GlobalSoundList");
    }

    /// <summary>
    /// Loads the general single-player list plus the list for the current act.
    /// </summary>
    public void loadSPSounds ()
    {
        SoundManager.sharedManager().loadResourceStateWithSoundList("SPSoundList");

        int actId = _actToLoad;
        // Chapter numbers are one-based: _actToLoad 0 gives chapter1Sounds and 1 gives
        // chapter2Sounds.
        var actSoundList = NSString.stringWithFormat("chapter%dSounds", actId + 1);
        SoundManager.sharedManager().loadResourceStateWithSoundList(actSoundList);
    }

    public void unloadSPSounds ()
    {
        SoundManager.sharedManager().unloadResourceStateWithSoundList("SPSoundList");

        // The chapter is read from _actToLoad again, so this must run before _actToLoad changes,
        // or it unloads a different chapter's list than loadSPSounds loaded.
        int actId = _actToLoad;
        var actSoundList = NSString.stringWithFormat("chapter%dSounds", actId + 1);
        SoundManager.sharedManager().unloadResourceStateWithSoundList(actSoundList);
    }

    public void loadMPSounds ()
    {
        SoundManager.sharedManager().loadResourceStateWithSoundList("MPSoundList");
    }

    public void unloadMPSounds ()
    {
        SoundManager.sharedManager().unloadResourceStateWithSoundList("MPSoundList");
    }

    public void loadCreditsSounds ()
    {
        SoundManager.sharedManager().loadResourceStateWithSoundList("CreditsSoundList");
    }

    public void unloadCreditsSounds ()
    {
        SoundManager.sharedManager().unloadResourceStateWithSoundList("CreditsSoundList");
    }


    /// <summary>
    /// Each finger tap image is loaded as its own texture and wrapped in one sprite frame covering
    /// the whole texture, with its origin at zero and its size taken from the texture. The frame is
    /// then registered under the file name, so sprites can look it up by that name.
    /// </summary>
    public void loadFingerTapAnim ()
    {
        var texture = CCTextureCache.sharedTextureCache().addImage(Manager.sharedManager().bundle.pathForResource(
            "fingertap01_1.4", "png")
        );
        CGRect rect = CGRect.Zero;
        rect.size = texture.contentSize;
        var frame = CCSpriteFrame.frameWithTexture(texture, rect, CGPoint.Zero);
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFrame(frame, "fingertap01_1.4.png");

        texture = CCTextureCache.sharedTextureCache().addImage(Manager.sharedManager().bundle.pathForResource(
            "fingertap02_1.4", "png")
        );
        rect = CGRect.Zero;
        rect.size = texture.contentSize;
        frame = CCSpriteFrame.frameWithTexture(texture, rect, CGPoint.Zero);
        CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFrame(frame, "fingertap02_1.4.png");
    }

    /// <summary>
    /// Removes only the two frames, by name; the textures added through the texture cache are not
    /// touched here.
    /// </summary>
    public void unloadFingerTapAnim ()
    {
        CCSpriteFrameCache.sharedSpriteFrameCache().removeSpriteFrameByName("fingertap01_1.4.png");
        CCSpriteFrameCache.sharedSpriteFrameCache().removeSpriteFrameByName("fingertap02_1.4.png");
    }

    /// <summary>
    /// The two preprocessed act loaders are stored under the string keys "0" and "1", the same
    /// strings unloadPreprocessedLevelWithIndex and getLevelLoaderWithKey expect.
    /// </summary>
    public void preprocessAct1Levels ()
    {
        // Loads the levels whose names start with levelSP00-.
        var loader = new PreprocessedLevelLoader().initWithLevelPrefix("levelSP00-");
        _preprocessedWorldLoaders.setObject(loader, NSString.stringWithFormat("%d", 0));
    }

    public void preprocessAct2Levels ()
    {
        var loader = new PreprocessedLevelLoader().initWithLevelPrefix("levelSP01-");
        _preprocessedWorldLoaders.setObject(loader, NSString.stringWithFormat("%d", 1));
    }

    public void unloadPreprocessedLevelWithIndex (int index)
    {
        // Index 1 becomes the key "1", matching preprocessAct2Levels.
        string key = NSString.stringWithFormat("%d", index);
        PreprocessedLevelLoader loader = (PreprocessedLevelLoader)_preprocessedWorldLoaders.objectForKey(key);
        _preprocessedWorldLoaders.removeObjectForKey(key); // Dealloc the loader.

        // The loader was read before its entry was removed, so it can still be released
        // afterwards.
        loader.release();
    }

    public void unloadPreprocessedLevelAct1 ()
    {
        unloadPreprocessedLevelWithIndex(0);
    }

    public void unloadPreprocessedLevelAct2 ()
    {
        unloadPreprocessedLevelWithIndex(1);
    }

    /// <summary>
    /// Keys are the suffixed names built by the player loaders, such as runC for a chase animation
    /// or run2 for multiplayer player 2.
    /// </summary>
    public AnimationDefinition getPlayerAnimationDefinitionWithName (string name)
    {
        return (AnimationDefinition)_playerAnimations.objectForKey(name);
    }

    /// <summary>
    /// Looks up common and tutorial definitions together, since both share _levelAnimations.
    /// </summary>
    public AnimationDefinition getAnimationDefinitionWithName (string name)
    {
        return (AnimationDefinition)_levelAnimations.objectForKey(name);
    }

    /// <summary>
    /// Always returns true, so realInitMenuSceneWithLogoStage always takes the authentication
    /// branch.
    /// </summary>
    public bool checkGameCenterCalls ()
    {
        return true;
    }

    public void startInviteSupport ()
    {
    }

    // Initialize after login
    public virtual void initGameCenterCapabilities ()
    {
        GKAchievementSubmitter submitter = GKAchievementSubmitter.sharedGKAchievementSubmitter();
        startInviteSupport();
        // enterMenus is posted after this setup, either from the authentication success callback
        // or directly from realInitMenuSceneWithLogoStage.
        NSNotificationCenter.defaultCenter().postNotificationName("enterMenus", this);
    }

    public void authenticateLocalPlayer ()
    {
        // Raised before the request; only the success branch lowers it, so after any error it
        // stays true.
        _waitingForAuthentication = true;

        GKLocalPlayer localPlayer = GKLocalPlayer.localPlayer();
        localPlayer.authenticateWithCompletionHandler((NSError error) => {
            if (error == null) {
                _isLocalPlayerAuthenticated = true;
                // GKPlayerAuthenticated is posted before waitingForAuthentication is cleared and
                // before initGameCenterCapabilities posts enterMenus, so listeners of this
                // notification still see waiting as true.
                NSNotificationCenter.defaultCenter().postNotificationName("GKPlayerAuthenticated", this);
                _waitingForAuthentication = false;
                // Now that we are authenticated, we can initialize the rest of systems
                initGameCenterCapabilities();
            } else if (error.code == 1478959105) {
                // For this one error code both flags are lowered; any other error code leaves
                // every flag as it was.
                _isGameCenterPossible = false;
                _isLocalPlayerAuthenticated = false;
            }
        });
    }

    /// <summary>
    /// Sets up only state that needs no scene: the bundle, the 38 by 38 configuration, sound flags,
    /// volumes and the loader dictionary. The resource manager and review request come later from
    /// initResourceManager, and the screen transition from loadTransitionSprites.
    /// </summary>
    public override Object init ()
    {
        if (base.init() != null) {
            _isCustomLaunch = false;
            _dynamicShowDebugInfo = false;

            _isLocalPlayerAuthenticated = false;

            _initialLoadComplete = false;


            _customBundle = (CustomBundle)new CustomBundle().initWithCustomSufix("@2x");

            float x, y;
            y = x = 38; // Rescaled for WP7

            float tileVerticalOffset = 1.041f; // Rescaled for WP7
            _configuration = (Configuration)new Configuration().initWithTileWidth(x, y, tileVerticalOffset);

            // The saved music and sound flags are read and written straight back through the
            // update methods, leaving Savegame with the same values.
            updateIsMusicEnabled(NSNumber.numberWithBool(Savegame.sharedSavegame().isMusicEnabled));
            updateIsSoundEnabled(NSNumber.numberWithBool(Savegame.sharedSavegame().isSoundEnabled));

            // Runs after the sound flag is in place, because setupVolumes picks the effects volume
            // from it.
            setupVolumes();

            _reviewRequest = null;

            // Capacity 2 matches the two act loaders stored under "0" and "1".
            _preprocessedWorldLoaders = new NSMutableDictionary().initWithCapacity(2);
            _shouldHanldeInvite = false;
            _waitingForAuthentication = false;
            _isOnlineMultiplayer = false;
            _shouldHandlePauseRequest = false;
            _pausedPlayerCameback = false;
            _shouldRevertToOriginalFps = false;
            _numberOfTimesPushedSlowmotion = 0;
            _numberOfTimesPushedShield = 0;
        }
        return this;
    }

    /// <summary>
    /// The review request is created only once and keeps whatever controller is present at that
    /// moment as its target; controllers built later by realInit methods do not replace it.
    /// </summary>
    public virtual void initResourceManager ()
    {
        _resourceManager = (ResourceManager)new ResourceManager().init();

        if (_reviewRequest == null) {
            _reviewRequest = (ReviewRequest)new ReviewRequest().initWithTarget(_controller, new SEL("verifyReviewConditions"));
        }
    }

    public void setScene (CCScene scene)
    {
        _currentScene = scene;
    }

    /// <summary>
    /// Scene entry points that start gameplay or credits call this right after starting their
    /// transition, naming the method returnToMenu should run later. The old invocation is released
    /// first. The new one is retained so it outlives this call, and then leaveMenus is posted.
    /// </summary>
    public void setReturnInvocation (SEL selector)
    {
        _returnToMenuInvocation.release();
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), selector);
        _returnToMenuInvocation = NSInvocation.invocationWithMethodSignature(sig);
        _returnToMenuInvocation.setTarget(this);
        _returnToMenuInvocation.setSelector(selector);
        _returnToMenuInvocation.retain();

        NSNotificationCenter.defaultCenter().postNotificationName("leaveMenus", this);
    }

    /// <summary>
    /// The flag makes the next realInitMenuScene ask for a review once the menu is built.
    /// </summary>
    public void returnToMenuAndAskForReview ()
    {
        _shouldAskForReviewAtMenu = true;
        this.returnToMenu();
    }

    /// <summary>
    /// setReturnInvocation must have run since the last returnToMenu, because the stored call is
    /// run once here and then released and set to null.
    /// </summary>
    public void returnToMenu ()
    {
        // Required for switching the Music.
        SoundManager.sharedManager().playMusic("gs_menuMusic.mp3");

        NSNotificationCenter.defaultCenter().postNotificationName("enterMenus", this);
        NSNotificationCenter.defaultCenter().postNotificationName("playerSprintEnded", this);
        // For example, after initEndlessLevel this runs returnFromEndless, which starts the
        // transition back to the main menu.
        _returnToMenuInvocation.invoke();
        _returnToMenuInvocation.release();
        _returnToMenuInvocation = null;
    }

    // This method is required so the invocation can find the correct symbol.
    public CCScene realInitSinglePlayerLevelWithCutSceneForAct (ActLevelLoaderId actId)
    {
        this.clearObjects();
        this._isCustomLaunch = false;
        // The cutscene class is found by name: act 0 gives Chapter1Cutscene and act 1 gives
        // Chapter2Cutscene, so each act needs a scene class with exactly that name.
        string sceneName = NSString.stringWithFormat("Chapter%dCutscene", actId + 1);

        System.Type sceneClass = NSObject.NSClassFromString(sceneName);
        // Created through reflection from the looked-up type and then initialized like any other
        // scene.
        this._comicScene = (ComicStripScene)((NSObject)ObjectRTTID.alloc(sceneClass)).init();
        this.setScene(this._comicScene);
        return this._comicScene;
    }

    // This method is required so the invocation can find the correct symbol.
    public CCScene realInitSinglePlayerLevelWithAct (ActLevelLoaderId actId)
    {
        this.clearObjects();
        this._isCustomLaunch = false;
        // The controller built for the act is itself the scene that is stored and returned.
        this._controller = (Controller)new Controller().initControllerSinglePlayerLevelWithAct(actId);
        this.setScene(_controller);
        return this._controller;
    }

    /// <summary>
    /// Entry point for story play: chooses between the act's cutscene and its level, then runs the
    /// chosen method through the screen transition.
    /// </summary>
    public virtual void initSinglePlayerLevelWithAct (ActLevelLoaderId actId)
    {
        NSMethodSignature sig = null;

        // Stored for loadSPSounds and unloadSPSounds.
        _actToLoad = (int)actId;

        Controller.delayedEndControllerLiteVersionWP7();

        // A checkpoint index above -1 selects the level directly; -1 or less selects the cutscene.
        // For example, 3 picks realInitSinglePlayerLevelWithAct and -1 picks
        // realInitSinglePlayerLevelWithCutSceneForAct.
        int levelIndex = Savegame.sharedSavegame().currentCheckpointForAct((int)actId);
        if (levelIndex > -1) {
            sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
                "realInitSinglePlayerLevelWithAct"));
        } else {
            sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
                "realInitSinglePlayerLevelWithCutSceneForAct"));
        }
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);

        // The selector is chosen by the same test as the signature above, so both always name the
        // same method.
        if (levelIndex > -1) {
            inv.setSelector(new SEL("realInitSinglePlayerLevelWithAct"));
        } else {
            inv.setSelector(new SEL("realInitSinglePlayerLevelWithCutSceneForAct"));
        }

        int levelMin = (int)actId;


        // Index 2 is the first real argument, since indexes 0 and 1 hold the target and selector
        // in NSInvocation.
        inv.setArgument(ref levelMin, 2);

        // The transition receives the invocation together with the act's resource state name;
        // setReturnInvocation runs right after, once invoke has returned.
        _screenTransition.invoke(inv, actIdToResourceStateName(actId));

        // returnFromStory later leads back to the main menu through
        // initMenuSceneFromDifferentState.
        this.setReturnInvocation(new SEL("returnFromStory"));

        // startSPPlay is posted before the general startPlay.
        NSNotificationCenter.defaultCenter().postNotificationName("startSPPlay", this);
        NSNotificationCenter.defaultCenter().postNotificationName("startPlay", this);
    }


    public CCScene realInitSinglePlayerLevelWithActFromPracticeCheckpoint (ActLevelLoaderId actId, int checkpointNumber)
    {
        this.clearObjects();
        this._isCustomLaunch = false;
        this._controller = (Controller)new Controller().initControllerSinglePlayerLevelWithAct(actId, checkpointNumber);
        this.setScene(this._controller);
        return this._controller;
    }

    /// <summary>
    /// Practice entry at a given checkpoint, always routed to
    /// realInitSinglePlayerLevelWithActFromPracticeCheckpoint. Unlike the one-argument overload, it
    /// leaves _actToLoad unchanged, so single-player sounds follow the act stored last.
    /// </summary>
    public virtual void initSinglePlayerLevelWithAct (ActLevelLoaderId actId, int checkpointNumber)
    {
        NSMethodSignature sig = null;

        sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitSinglePlayerLevelWithActFromPracticeCheckpoint"));

        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);

        inv.setSelector(new SEL("realInitSinglePlayerLevelWithActFromPracticeCheckpoint"));

        int levelMin = (int)actId;

        inv.setArgument(ref levelMin, 2);
        // The checkpoint number is the second real argument, at index 3.
        inv.setArgument(ref checkpointNumber, 3);

        _screenTransition.invoke(inv, actIdToResourceStateName(actId));

        setReturnInvocation(new SEL("returnFromStory"));

        NSNotificationCenter.defaultCenter().postNotificationName("startSPPlay", this);
        NSNotificationCenter.defaultCenter().postNotificationName("startPlay", this);
    }

    // This method is required so the invocation can find the correct symbol.
    public CCScene realInitEndlessLevel ()
    {
        this.clearObjects();
        this._isCustomLaunch = false;
        this._controller = (Controller)new Controller().initControllerEndlessLevel();
        this.setScene(_controller);
        return this._controller;
    }

    /// <summary>
    /// Endless play returns to the main menu through returnFromEndless.
    /// </summary>
    public virtual void initEndlessLevel ()
    {
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitEndlessLevel"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitEndlessLevel"));
        _screenTransition.invoke(inv, "EndlessState");

        setReturnInvocation(new SEL("returnFromEndless"));

        NSNotificationCenter.defaultCenter().postNotificationName("startPlay", this);
    }

    // This method is required so the invocation can find the correct symbol.
    public CCScene realInitEndlessSectionLevel (string filename, NSNumber speedFactor)
    {
        clearObjects();
        this._isCustomLaunch = false;
        // The boxed factor is unwrapped to a float for the controller and then released, ending
        // the ownership taken when initEndlessSectionLevel created it.
        this._controller = (Controller)new Controller().initControllerEndlessSectionLevel(filename, speedFactor.floatValue());
        this.setScene(_controller);
        speedFactor.release();
        return this._controller;
    }

    public virtual void initEndlessSectionLevel (string filename, float speedFactor)
    {
        // The float is boxed in an NSNumber so it can be stored as an invocation argument;
        // realInitEndlessSectionLevel releases it.
        NSNumber speedFactorNumber = new NSNumber().initWithFloat(speedFactor);

        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitEndlessSectionLevel"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitEndlessSectionLevel"));

        inv.setArgument(ref filename, 2);
        inv.setArgument(ref speedFactorNumber, 3);

        // Both endless entry points use the EndlessState resource state.
        _screenTransition.invoke(inv, "EndlessState");

        setReturnInvocation(new SEL("returnFromEndless"));

        NSNotificationCenter.defaultCenter().postNotificationName("startPlay", this);
    }

    public CCScene realInitPracticeLevel (string filename, EntityInfo info)
    {
        this.clearObjects();
        this._isCustomLaunch = false;
        this._controller = (Controller)new Controller().initControllerPracticeLevel(filename, info);
        this.setScene(_controller);
        filename.release();
        info.release();
        return this._controller;
    }

    /// <summary>
    /// Practice levels use the SinglePlayerRunState resource state and return to the coverflow menu
    /// through returnFromPractice.
    /// </summary>
    public virtual void initPracticeLevel (string filename, EntityInfo info)
    {
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitPracticeLevel"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitPracticeLevel"));
        inv.setArgument(ref filename, 2);
        inv.setArgument(ref info, 3);
        _screenTransition.invoke(inv, "SinglePlayerRunState");
        setReturnInvocation(new SEL("returnFromPractice"));
        NSNotificationCenter.defaultCenter().postNotificationName("startPracticePlay", this);
        NSNotificationCenter.defaultCenter().postNotificationName("startPlay", this);
    }

    public CCScene realInitCustomLevel (string filename, EntityInfo info)
    {
        this.clearObjects();
        // The launch flag comes from the GravityDown entry in the level parameters, which must
        // hold an NSNumber.
        this._isCustomLaunch = ((NSNumber)info.parameters.objectForKey("GravityDown")).boolValue();
        this._controller = (Controller)new Controller().initControllerCustomLevel(filename, info);
        this.setScene(_controller);
        // These releases balance the retains taken in initCustomLevel.
        filename.release();
        info.release();
        return this._controller;
    }

    public virtual void initCustomLevel (string filename, EntityInfo info)
    {
        // Retained so both values stay alive until realInitCustomLevel runs and releases them.
        filename = filename.retain();
        info = info.retain();
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL("realInitCustomLevel"
            ));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitCustomLevel"));
        inv.setArgument(ref filename, 2);
        inv.setArgument(ref info, 3);

        // The resource state depends on the file name: preprocessed gives SinglePlayerRunState,
        // act2 gives SinglePlayerRescueState, and any other name passes null.
        string state = null;
        if (NSString.isEqualToString(filename, "preprocessed")) {
            state = "SinglePlayerRunState";
        } else if (NSString.isEqualToString(filename, "act2")) {
            state = "SinglePlayerRescueState";
        }

        _screenTransition.invoke(inv, state);

        setReturnInvocation(new SEL("returnFromStory"));
    }

    public CCScene realInitMultiPlayerLevel (NSArray ids)
    {
        this.clearObjects();
        this._controller = (Controller)new Controller().initControllerMultiPlayerLevel(ids);
        this.setScene(_controller);
        // Releases the retain taken in initMultiPlayerLevel.
        ids.release();
        return this._controller;
    }

    public virtual void initMultiPlayerLevel (NSArray ids)
    {
        // Retained to keep the array alive until realInitMultiPlayerLevel releases it.
        ids = ids.retain();
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitMultiPlayerLevel"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitMultiPlayerLevel"));
        inv.setArgument(ref ids, 2);
        // Multiplayer levels use MultiPlayerState and return to the multiplayer menu through
        // returnFromMultiplayer.
        _screenTransition.invoke(inv, "MultiPlayerState");

        setReturnInvocation(new SEL("returnFromMultiplayer"));

        NSNotificationCenter.defaultCenter().postNotificationName("startPlay", this);
    }

    /// <summary>
    /// Builds the controller at once from _preprocessedLoader, with no invocation and no screen
    /// transition; debugView becomes the launch flag read by debugMode.
    /// </summary>
    public virtual void initPreprocessorLevel (bool debugView)
    {
        this.clearObjects();
        this._isCustomLaunch = debugView;
        this._controller = (Controller)new Controller().initControllerPreprocessorLevel(this._preprocessedLoader);
        this.setScene(_controller);
        setReturnInvocation(new SEL("returnFromStory"));
        NSNotificationCenter.defaultCenter().postNotificationName("startPlay", this);
    }

    public CCScene realInitCreditsLevel ()
    {
        this.clearObjects();
        this._isCustomLaunch = false;
        this._controller = (Controller)new Controller().initControllerCreditsLevel();
        this.setScene(_controller);
        return this._controller;
    }

    public virtual void initCreditsLevel ()
    {
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitCreditsLevel"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitCreditsLevel"));

        // Credits use the CreditsPlayState resource state and post no startPlay notification.
        _screenTransition.invoke(inv, "CreditsPlayState");

        setReturnInvocation(new SEL("returnFromCredits"));
    }

    public CCScene realInitMenuScene ()
    {
        this.clearObjects();
        this._menuScene = (MultiMenu)new MultiMenu().init();
        this.setScene(_menuScene);

        // Asks for a review on top of the new menu only after returnToMenuAndAskForReview, then
        // clears the request so it is not repeated.
        if (_shouldAskForReviewAtMenu) {
            _reviewRequest.askForReviewWithTarget(_menuScene, null);
            _shouldAskForReviewAtMenu = false;
        }

        return this._menuScene;
    }

    public CCScene realInitMenuSceneWithLogoStage ()
    {
        // Authentication starts before the store and the menu are built, and its result arrives
        // later through the callback; the else branch calls initGameCenterCapabilities directly.
        _isGameCenterPossible = this.checkGameCenterCalls();

        if (_isGameCenterPossible) {
            this.authenticateLocalPlayer();
        } else {
            this.initGameCenterCapabilities();
        }

        // The store is started before the old scene objects are cleared and the logo-stage menu is
        // built.
        StoreManager.sharedStoreManager().start();

        this.clearObjects();
        this._menuScene = (MultiMenu)new MultiMenu().initWithLogoStage();
        this.setScene(_menuScene);

        return this._menuScene;
    }

    /// <summary>
    /// Does nothing while a menu scene exists. Otherwise it restores the normal frame rate if
    /// requested and runs realInitMenuScene through the transition with no resource state name.
    /// </summary>
    public virtual void initMenuScene ()
    {
        // This was causing some crashes the way it was designed.
        if (_menuScene != null) {
            return;
        }

        if (_shouldRevertToOriginalFps) {
            this.switchBackToOriginalFramerate();
        }

        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitMenuScene"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitMenuScene"));


        _screenTransition.invoke(inv);
    }

    /// <summary>
    /// Return path into the main menu from gameplay or credits. It goes on when no menu exists, or
    /// when _shouldHanldeInvite is set even if one does. Before the transition to MultiMenuState,
    /// it restores the frame rate if flagged, switches to menu music and saves the savegame.
    /// </summary>
    public virtual void initMenuSceneFromDifferentState ()
    {
        // This was causing some crashes the way it was designed.
        if (_menuScene != null && !_shouldHanldeInvite) {
            return;
        }

        if (_shouldRevertToOriginalFps) {
            this.switchBackToOriginalFramerate();
        }

        // Required for switching the Music.
        SoundManager.sharedManager().playMusic("gs_menuMusic.mp3");
        Savegame.sharedSavegame().save();

        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitMenuScene"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitMenuScene"));

        _screenTransition.invoke(inv, "MultiMenuState");
    }

    /// <summary>
    /// Builds the logo-stage menu synchronously, which also starts authentication and the store. It
    /// then shows the menu with a one-second fade to _currentScene, which that call has just set.
    /// </summary>
    public virtual void initMenuSceneWithoutTransition ()
    {
        SoundManager.sharedManager().playMusic("gs_menuMusic.mp3");
        this.realInitMenuSceneWithLogoStage();
        CCDirector.sharedDirector().replaceScene(CCFadeTransition.transitionWithDuration(1f, _currentScene));
    }

    public CCScene realInitMultiPlayerMenu ()
    {
        this.clearObjects();
        this._multiplayerSelect = (MultiplayerSelect)new MultiplayerSelect().init();
        this.setScene(_multiplayerSelect);

        return this._multiplayerSelect;
    }

    /// <summary>
    /// Same invocation and state as initMultiPlayerMenu; this one is the target of
    /// returnFromMultiplayer.
    /// </summary>
    public virtual void initMultiPlayerMenuFromDifferentState ()
    {
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitMultiPlayerMenu"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitMultiPlayerMenu"));


        _screenTransition.invoke(inv, "MultiPlayerSelectState");
    }


    public virtual void initMultiPlayerMenu ()
    {
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitMultiPlayerMenu"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitMultiPlayerMenu"));


        _screenTransition.invoke(inv, "MultiPlayerSelectState");
    }

    public CCScene realInitCoverflowMenu ()
    {
        this.clearObjects();
        this._coverflow = (CoverflowMenu)new CoverflowMenu().init();
        this.setScene(_coverflow);

        return this._coverflow;
    }

    public virtual void initCoverflowMenu ()
    {
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realInitCoverflowMenu"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realInitCoverflowMenu"));


        _screenTransition.invoke(inv, "CoverflowMenuState");
    }

    /// <summary>
    /// The selector strings in initMCScoresMenu must match this name exactly, including its
    /// lower-case i.
    /// </summary>
    public CCScene realinitMCScoresMenu ()
    {
        this.clearObjects();
        this._highScores = (HighScoresScene)new HighScoresScene().init();
        this.setScene(_highScores);

        return this._highScores;
    }

    public virtual void initMCScoresMenu ()
    {
        NSMethodSignature sig = ObjectRTTID.instanceMethodSignatureForSelector(typeof(Manager), new SEL(
            "realinitMCScoresMenu"));
        NSInvocation inv = NSInvocation.invocationWithMethodSignature(sig);
        inv.setTarget(this);
        inv.setSelector(new SEL("realinitMCScoresMenu"));


        _screenTransition.invoke(inv, "HighScoresMenuState");
    }

    /// <summary>
    /// Releases everything the manager owns after clearing the scene objects, including each
    /// preprocessed loader.
    /// </summary>
    public override void dealloc ()
    {
        this.clearObjects();

        _screenTransition.release();

        _configuration.release();
        _playerAnimations.release();

        _levelAnimations.release();
        _playerEffects.release();
        _multiMenuAnimations.release();
        _bgAnimations.release();

        {
            // Each key is used to fetch its loader, which is then released; the dictionary itself
            // is not emptied here.
            foreach (string key in _preprocessedWorldLoaders) {
                var levelloader = (PreprocessedLevelLoader)_preprocessedWorldLoaders.objectForKey(key);
                levelloader.release();
            }
        }

        _resourceManager.release();

        if (_mmvc != null) {
            _mmvc.release();
        }
        base.dealloc();
    }

    /// <summary>
    /// Tears down the current scene objects, releases the configuration and the review request,
    /// then marks the initial load as not done.
    /// </summary>
    public void end ()
    {
        this.clearObjects();

        _configuration.release();

        _reviewRequest.release();

        this._initialLoadComplete = false;
    }

    /// <summary>
    /// Music and sound flags live in the savegame, so these read it fresh on each call.
    /// </summary>
    public bool isMusicEnabled ()
    {
        return Savegame.sharedSavegame().isMusicEnabled;
    }

    public bool isSoundEnabled ()
    {
        return Savegame.sharedSavegame().isSoundEnabled;
    }

    /// <summary>
    /// Boxed versions of the flags, for callers that need an object.
    /// </summary>
    public NSNumber getIsMusicEnabled ()
    {
        return NSNumber.numberWithBool(this.isMusicEnabled());
    }

    public NSNumber getIsSoundEnabled ()
    {
        return NSNumber.numberWithBool(this.isSoundEnabled());
    }

    /// <summary>
    /// Only stores the flag; setIsMusicEnabled also starts or stops music.
    /// </summary>
    public void updateIsMusicEnabled (NSNumber @is)
    {
        // Update value
        Savegame.sharedSavegame().isMusicEnabled = @is.boolValue();
    }

    /// <summary>
    /// Turning music off stops it, and turning it on starts the menu track, whichever scene is
    /// showing.
    /// </summary>
    public void setIsMusicEnabled (NSNumber @is)
    {
        // Update value
        this.updateIsMusicEnabled(@is);
        if (!@is.boolValue()) {
            SoundManager.sharedManager().stopMusic();
        } else if (@is.boolValue()) {
            SoundManager.sharedManager().playMusic("gs_menuMusic.mp3");
        }
    }

    public void updateIsSoundEnabled (NSNumber @is)
    {
        // Update value
        Savegame.sharedSavegame().isSoundEnabled = @is.boolValue();
    }

    /// <summary>
    /// Sound effects are muted by volume rather than stopped: off sets the effects volume to 0, and
    /// on restores _effectsVolume, which is 0.8 after setupVolumes.
    /// </summary>
    public void setIsSoundEnabled (NSNumber @is)
    {
        // Update value
        this.updateIsSoundEnabled(@is);
        if (@is.boolValue()) {
            SimpleAudioEngine.sharedEngine().setEffectsVolume(_effectsVolume);
        } else {
            SimpleAudioEngine.sharedEngine().setEffectsVolume(0f);
        }
    }

    /// <summary>
    /// Return targets named in setReturnInvocation: story, endless and credits go back to the main
    /// menu, practice to the coverflow menu, and multiplayer to the multiplayer menu. Their names
    /// must stay as they are, because the selectors refer to them by string.
    /// </summary>
    public void returnFromStory ()
    {
        initMenuSceneFromDifferentState();
    }

    public void returnFromPractice ()
    {
        initCoverflowMenu();
    }

    public void returnFromEndless ()
    {
        initMenuSceneFromDifferentState();
    }

    public void returnFromMultiplayer ()
    {
        this.initMultiPlayerMenuFromDifferentState();
    }
    public void returnFromCredits ()
    {
        this.initMenuSceneFromDifferentState();
    }

    /*
     *  Update properties.
     *  Deallocate textures from menus.
     *  Prepare objects for retina version.
     */

    public void switchingToRetina ()
    {
        /* Tell the Main Menu that we are switching the Resolution.
         * So the container is delloc first. 
         * That is the only way to workaround the OpenGL problenm with releasing Textures.
         * This might need a similar approach for the other layers:
         * mp layer selct, etc.
         * */
        if (_currentScene is MCScene) {
            ((MCScene)_currentScene).preDealloc();
        }

        // Scene objects are released only after preDealloc has run when the current scene is an
        // MCScene.
        this.clearObjects();

        // All animation dictionaries are released and nulled, so each load method must run again
        // before lookups.
        _playerAnimations.release();
        _playerAnimations = null;

        _levelAnimations.release();
        _levelAnimations = null;

        _playerEffects.release();
        _playerEffects = null;

        _multiMenuAnimations.release();
        _multiMenuAnimations = null;

        _bgAnimations.release();
        _bgAnimations = null;

        {
            // Loaders are released one by one and then the dictionary is emptied, so the acts must
            // be preprocessed again before their keys are present.
            foreach (string key in _preprocessedWorldLoaders) {
                var levelloader = (PreprocessedLevelLoader)_preprocessedWorldLoaders.objectForKey(key);
                levelloader.release();
            }
        }

        _preprocessedWorldLoaders.removeAllObjects();

        // The transition is stopped before release; loadTransitionSprites must run again before
        // any scene entry point that uses it.
        _screenTransition.forceStop();
        _screenTransition.release();
        this._screenTransition = null;

        // initResourceManager must run again to rebuild it.
        _resourceManager.release();
        this._resourceManager = null;


        // Shared caches and all loaded sounds are cleared as well.
        PopupDescriptionCache.clearCache();
        FramedSpriteCache.clearCache();
        TutorialInfoCache.clearCache();
        GKAchievementSubmitter.clearCache();

        SoundManager.sharedManager().stopAndUnloadAllSounds();

        _customBundle.customSufix = "@2x";

        // The old configuration is replaced by one with 50 by 50 tiles and a 1.388 vertical
        // offset, compared with 38 by 38 and 1.041 from init.
        _configuration.release();

        {
            float x, y;
            x = y = 50; // Rescaled for WP7
            float tileVerticalOffset = 1.388f; // Rescaled for WP7
            _configuration = (Configuration)new Configuration().initWithTileWidth(x, y, tileVerticalOffset);
        }
    }

    /// <summary>
    /// Music volume is fixed at 0.45 and applied at once; effects volume 0.8 is stored and applied
    /// only when sound is enabled, otherwise the engine gets 0.
    /// </summary>
    public void setupVolumes ()
    {
        _backgroundMusicVolume = 0.45f;
        SimpleAudioEngine.sharedEngine().backgroundMusicVolume = _backgroundMusicVolume;

        _effectsVolume = 0.8f;

        if (Savegame.sharedSavegame().isSoundEnabled) {
            SimpleAudioEngine.sharedEngine().effectsVolume = _effectsVolume;
        } else {
            SimpleAudioEngine.sharedEngine().effectsVolume = 0;
        }
    }

    /// <summary>
    /// Keys are "0" and "1", as stored by preprocessAct1Levels and preprocessAct2Levels.
    /// </summary>
    public PreprocessedLevelLoader getLevelLoaderWithKey (string key)
    {
        return (PreprocessedLevelLoader)_preprocessedWorldLoaders.objectForKey(key);
    }

    /// <summary>
    /// Clears the request flag, then sets a frame interval of 1.0 / 60, about 0.0167 seconds, which
    /// is 60 frames per second.
    /// </summary>
    public void switchBackToOriginalFramerate ()
    {
        _shouldRevertToOriginalFps = false;
        CCDirector.sharedDirector().setAnimationInterval(1.0 / 60);
    }

    // This method makes to whole workflow cleaner:
    // The chapter launch code must be recycled between different parts of the code (menu, start new, etc)
    // This method let us avoid code repetition.
    public string actIdToResourceStateName (ActLevelLoaderId actId)
    {
        // Sp0 maps to SinglePlayerRunState and Sp1 to SinglePlayerRescueState; any other act
        // leaves null.
        string stateName = null;
        switch (actId) {
            case ActLevelLoaderId.Sp0:
                stateName = "SinglePlayerRunState";
                break;
            case ActLevelLoaderId.Sp1:
                stateName = "SinglePlayerRescueState";
                break;
        }
        return stateName;
    }
}
