/*
 * Drives the game's application lifecycle. At launch it sets up resource path lookup, a
 * landscape-only root view controller, the OpenGL view and the cocos2d director, then runs a
 * Loader scene. Later lifecycle callbacks pause and resume the director, and they save savegame,
 * review and achievement data through shared singletons when the app goes to the background or
 * terminates. A static pair of methods tracks trial versus full status: a check is armed at launch
 * and on reactivation, and the menu scene is rebuilt if the status changes. The hardware back
 * button goes to whichever overlay or screen is frontmost, and DLC setup adds a manager component
 * and subscribes to purchase events.
 */
using DLCFramework;
using System;

/// <summary>
/// Root controller whose view hosts the GL view; it accepts rotation only to the two landscape
/// orientations, so portrait requests are refused.
/// </summary>
public class AppDelegateViewController : UIViewController {
    public bool shouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation)
    {
        return (toInterfaceOrientation == UIInterfaceOrientation.LandscapeLeft || toInterfaceOrientation == UIInterfaceOrientation.LandscapeRight);
    }
}
    
public class GSwitchAppDelegate : NSObject, NorronorUIApplicationDelegate, UIApplicationDelegate, UIAlertViewDelegate
{
    /// <summary>
    /// Prefix of the launch SessionID that ConstructDLC treats as a rehydrate launch.
    /// </summary>
    private const string rehydrate_token = "rehydrate";
    /// <summary>
    /// Set when the app resigns or goes to the background; applicationDidBecomeActive restarts
    /// animation and posts its return notification only while this is true.
    /// </summary>
    private bool _animationPaused;
    private bool _isRetinaMode;
    private OnlineUpdater _onlineUpdater;
    private bool _hasValidOrientation;
    private UIViewController _rootController;
    private bool _isRunning30fps;
    /// <summary>
    /// Arms checkForPurchase for a single run; notifyCheckForPurchase sets it and checkForPurchase
    /// clears it.
    /// </summary>
    private static bool needsCheckForPurchase = true;
    /// <summary>
    /// Stays false until checkForPurchase records its first baseline in previousIsFull, so that
    /// first run never counts as a purchase.
    /// </summary>
    private static bool gotPreviousIsFull = false;
    private static bool previousIsFull;

    public UIWindow window { get; set;}

    public bool paused
    {
        get { return _animationPaused; }
    }

    public bool isRetinaMode
    {
        get { return _isRetinaMode; }
    }

    public OnlineUpdater onlineUpdater
    {
        get { return _onlineUpdater; }
    }

    public bool isRunning30fps
    {
        get { return _isRunning30fps; }
    }

    public virtual void initNorronorLibrary()
    {
    }

    public virtual void initializeGLView()
    {
        string format = null;
        format = "kEAGLColorFormatRGBA8";
        // The view fills the window and uses an RGBA8 color format. The director receives it at
        // the end, so this must run after the window and _rootController exist, as application()
        // ensures.
        EAGLView glView = EAGLView.viewWithFrame(window.bounds(), format, 0, false);

        glView.setMultipleTouchEnabled(true);

        glView.exclusiveTouch = (true);
        
        //need to use this to tell iPad that root view controller is used for orientation
        if (window.respondsToSelector(new SEL("setRootViewController")))
        {
            _rootController.view = glView;
        }

        CCDirector.sharedDirector().setOpenGLView(glView);
    }

    public void afterRetinaDownloadInit()
    {
    }

    public static void uncaughtExceptionHandler(Exception exception)
    {
    }

    /// <summary>
    /// Saves the review request and puts a running game into its pause screen. It then resends
    /// leaderboard scores and writes achievement state. Called on backgrounding and on termination.
    /// </summary>
    public void saveDelicateData()
    {
        Manager.sharedManager().reviewRequest.save();
        
        if (Manager.sharedManager().controller != null)
            Manager.sharedManager().controller.pauseAndShowScreen();
        
        if (GKAchievementSubmitter.sharedGKAchievementSubmitter() != null) {
            GKAchievementSubmitter.sharedGKAchievementSubmitter().resubmitScores();
            GKAchievementSubmitter.sharedGKAchievementSubmitter().saveAchievementData();
        }
    }

    public void applicationWillResignActive(UIApplication application)
    {
        _animationPaused = true;
        CCDirector.sharedDirector().stopAnimation();
        CCDirector.sharedDirector().pause();
    }

    /// <summary>
    /// Pauses the director the same way applicationWillResignActive does, then saves review,
    /// achievement and savegame data and tells the controller the app is resigning.
    /// </summary>
    public void applicationDidEnterBackground(UIApplication application)
    {
        _animationPaused = true;
        CCDirector.sharedDirector().stopAnimation();
        CCDirector.sharedDirector().pause();
        saveDelicateData();
        Savegame.sharedSavegame().save();
        if (Manager.sharedManager().controller != null)
            Manager.sharedManager().controller.applicationWillResignActive();
        // The slow-motion and shield use counters start again from zero after each trip to the
        // background.
        Manager.sharedManager().numberOfTimesPushedSlowmotion = 0;
        Manager.sharedManager().numberOfTimesPushedShield = 0;
    }

    public void applicationDidBecomeActive(UIApplication application)
    {
        // Re-reads trial mode on every activation, so a purchase made outside the app is noticed
        // by the next checkForPurchase.
        notifyCheckForPurchase();
        CCDirector.sharedDirector().resume();
        // Only a resume after a pause restarts animation. ReturnFromBackGround is posted once per
        // pause because the flag is cleared here.
        if (_animationPaused)
        {
            CCDirector.sharedDirector().startAnimation();
            _animationPaused = false;
            if (Manager.sharedManager().controller != null)
                Manager.sharedManager().controller.applicationDidBecomeActive();
            NSNotificationCenter.defaultCenter().postNotificationName("ReturnFromBackGround", this);
        }
    }

    public void applicationDidReceiveMemoryWarning(UIApplication application)
    {
        // Caches are purged and data saved only after the initial load has finished; achievement
        // data is written only in the full version.
        if (Manager.sharedManager().initialLoadComplete)
        {
            CCBitmapFontAtlas.purgeCachedData();
            FramedSpriteCache.clearCache();
            PopupDescriptionCache.clearCache();
            TutorialInfoCache.clearCache();
            Savegame.sharedSavegame().save();
            if (Utils.isFull())
                GKAchievementSubmitter.sharedGKAchievementSubmitter().saveAchievementData();
        }
    }

    public void applicationSignificantTimeChange(UIApplication application)
    {
        // Makes the next frame's delta zero, so a large clock jump isn't applied as one long game
        // step.
        CCDirector.sharedDirector().setNextDeltaTimeZero(true);
    }

    public void applicationWillTerminate(UIApplication application)
    {
        // Delicate data is saved before the manager and director are ended, and the savegame is
        // written last.
        saveDelicateData();
        Manager.sharedManager().end();
        CCDirector.sharedDirector().end();
        Savegame.sharedSavegame().save();
    }

    public override void dealloc()
    {
        window.release();
        _onlineUpdater.release();
        base.dealloc();
    }
    public bool application(UIApplication application, NSDictionary launchOptions)
    {
        // Resolves a relative path through the manager's bundle by splitting off the extension.
        // For "gs_click.mp3" the extension is "mp3" and the basename takes 12 - 3 - 1 = 8
        // characters, giving "gs_click".
        CCFileUtils.CustomPathFunc =   (relPath) =>
            {
                string extension = NSString.pathExtension(relPath);
                string basename = NSString.substringToIndex(relPath, NSString.length(relPath) - NSString.length(extension) - 1u);
                return Manager.sharedManager().bundle.pathForResource(basename, extension);
            };
        
        notifyCheckForPurchase();
        _hasValidOrientation = false;
        NSObject.NSSetUncaughtExceptionHandler(uncaughtExceptionHandler);
        _animationPaused = false;
        _isRetinaMode = false;
        window = new UIWindow().initWithFrame(UIScreen.mainScreen().bounds);
        
        CCDirector director = CCDirector.sharedDirector();
        // The controller is autoreleased and kept in _rootController; initializeGLView later
        // assigns the GL view to it.
        AppDelegateViewController tmpController =
            ((new AppDelegateViewController().init()) as AppDelegateViewController).autorelease();
        _rootController = tmpController;
        // Landscape-left is the default; further down it is replaced by portrait when the window
        // supports setRootViewController.
        director.setDeviceOrientation(ccDeviceOrientation.CCDeviceOrientationLandscapeLeft);

        Newsfeed.sharedNewsfeed().sandBox = false;
        Crosspromotion.sharedCrosspromotion().sandBox = false;

        Newsfeed.sharedNewsfeed().registerApplication();
        Crosspromotion.sharedCrosspromotion().checkProductsWithDelegate(null);
        int unreadCount = NewsProcessor.sharedNewsProcessor().unread;
        CCScene scene = CCScene.node();
        // The top scene must exist before GKAchievementSubmitter is first created, because its
        // init adds the submitter as a child of this scene.
        CCDirector.sharedDirector().topScene = scene;
        // An interval of 1/60 s targets 60 frames per second, which is why _isRunning30fps is
        // false.
        director.setAnimationInterval(1.0 / 60.0);
        _isRunning30fps = false;
        _onlineUpdater = new OnlineUpdater().init() as OnlineUpdater;
        afterRetinaDownloadInit();
        initializeGLView();
        director.setProjection(ccDirectorProjection._2D);
        Loader start = (Loader)new Loader().init();
        start.visible = true;
        // The Loader is the first scene the director runs.
        CCDirector.sharedDirector().runWithScene(start);
        UIAccelerometer.sharedAccelerometer().updateInterval = 10;
        UIAccelerometer.sharedAccelerometer().setDelegate(null);

        if (window.respondsToSelector(new SEL("setRootViewController")))
        {
            director.setDeviceOrientation(ccDeviceOrientation.CCDeviceOrientationPortrait);
        }
        
        initNorronorLibrary();
        return true;
    }

    /// <summary>
    /// Copies the platform trial flag into Utils and arms the next checkForPurchase; called at
    /// launch and on each activation.
    /// </summary>
    public static void notifyCheckForPurchase()
    {
        Utils._isTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
        needsCheckForPurchase = true;
    }

    /// <summary>
    /// Does its work at most once per notifyCheckForPurchase. The first armed run only records
    /// Utils.isFull() as the baseline. Later runs compare against it: if the baseline was false and
    /// isFull() is now true, or the reverse, the manager's objects are cleared and the menu scene
    /// rebuilt. That rebuild needs reloadMenuSceneIfPurchased to be true and a menu scene to exist.
    /// </summary>
    public static void checkForPurchase(bool reloadMenuSceneIfPurchased = true)
    {
        if (!needsCheckForPurchase)
            return;
        needsCheckForPurchase = false;

        if (!gotPreviousIsFull)
        {
            previousIsFull = Utils.isFull();
            gotPreviousIsFull = true;
            return;
        }

        bool purchaseHappened = previousIsFull != Utils.isFull();
        previousIsFull = Utils.isFull();
        if (purchaseHappened)
        {
            if (reloadMenuSceneIfPurchased && (Manager.sharedManager().menuScene != null))
            {
                Manager.sharedManager().clearObjects();
                Manager.sharedManager().initMenuScene();
            }

        }
    }

    /// <summary>
    /// Maps the back button to the frontmost UI. Among the running scene's children, the last child
    /// of a listed overlay type wins, and a Popup child of that node overrides it. The checks below
    /// then run in a fixed order and stop at the first match.
    /// </summary>
    public void applicationBackButton(UIApplication application)
    {
        CCScene scene = CCDirector.sharedDirector().runningScene;
        CCNode focusNode = scene;
        foreach (CCNode node in scene.children)
        {
            if (node is Popup)
                focusNode = node;
            if (node is PauseScreen)
                focusNode = node;
            if (node is PromotionalScreen)
                focusNode = node;
            if (node is EndScreen)
                focusNode = node;
            if (node is EndlessEndLevelScreen)
                focusNode = node;
            if (node is MultiplayerRoundScreen)
                focusNode = node;
            if (node is AchievementsScreen || node is LeaderboardsScreen)
                focusNode = node;
        }
        foreach (CCNode node in focusNode.children)
        {
            if (node is Popup)
                focusNode = node;
        }
        if (focusNode is Popup)
        {
            Popup p = (focusNode as Popup);
            // A popup is answered as if its first button had been pressed.
            p.callbackOptionMade((PopupButton)p.buttons.objectAtIndex(0));
            return;
        }
        if (focusNode is CoverflowMenu)
        {
            (focusNode as CoverflowMenu).back();
            return;
        }
        if (focusNode is EndScreen)
        {
            (focusNode as EndScreen).backToMenuClick(null);
            return;
        }
        if (focusNode is EndlessEndLevelScreen)
        {
            (focusNode as EndlessEndLevelScreen).endButtonClick(null);
            return;
        }
        if (focusNode is MultiplayerRoundScreen)
        {
            (focusNode as MultiplayerRoundScreen).nextButtonClick(null);
            return;
        }
        if (focusNode is MultiplayerSelect)
        {
            (focusNode as MultiplayerSelect).backButtonClick(null);
            return;
        }
        if (focusNode is PauseScreen)
        {
            (focusNode as PauseScreen).continueButtonClick(null);
            return;
        }
        if (focusNode is PromotionalScreen)
        {
            (focusNode as PromotionalScreen).clickBuyLater(null);
            SoundManager.sharedManager().playSound("gs_click.mp3");
            return;
        }
        if (focusNode is AchievementsScreen)
        {
            (focusNode as AchievementsScreen).backButtonClick();
            return;
        }
        if (focusNode is LeaderboardsScreen)
        {
            (focusNode as LeaderboardsScreen).backButtonClick();
            return;
        }
        // The comic strip is handled by calling its touch-began handler with null touches and
        // event.
        if (focusNode is ComicStripScene)
        {
            (focusNode as ComicStripScene).ccTouchesBegan(null, null);
            return;
        }
        // When no overlay matched, back during an unpaused game opens the pause screen; this check
        // comes before the MultiMenu one.
        if ((Manager.sharedManager().controller != null) && !(Manager.sharedManager().controller.gamePaused))
        {
            Manager.sharedManager().controller.pauseAndShowScreen();
            return;
        }
        if (focusNode is MultiMenu)
        {
            MultiMenu mMenu = (focusNode as MultiMenu);
            // If the menu doesn't consume the press itself, back at the main menu exits the
            // application.
            if (mMenu.backButtonPressed())
                return;
            application.exitApplication();
            return;
        }
        if (focusNode is NewsFeedPopup)
        {
            (focusNode as NewsFeedPopup).backPressed();
            return;
        }
        // Loading, screen transitions and a paused game with nothing on top (the 3-2-1 countdown) take no input.
        if (focusNode is Loader || focusNode is ScreenTransition || focusNode is CCTransitionScene || Manager.sharedManager().controller != null)
            return;
        // Any other focused node reaches this assertion.
        NSObject.NSAssert(false, "No back button handler defined!");
    }

    /// <summary>
    /// Stores the title id and starts the DLC state manager, in rehydrate mode only when the launch
    /// SessionID exists and begins with "rehydrate".
    /// </summary>
    public void ConstructDLC(int titleId, Microsoft.Xna.Framework.LaunchParameters launchParameters)
    {
        DLCFramework.DLCManager.TitleId = titleId;

        bool isRehydrateMode = false;
        string sessionId = null;

        if (launchParameters.TryGetValue("SessionID", out sessionId))
        {
            isRehydrateMode = sessionId.StartsWith(rehydrate_token);
        }

        DLCFramework.DLCStatesManager.Initialize(isRehydrateMode);
    }

    /// <summary>
    /// Adds the DLC manager as a game component, subscribes to offer, purchase history and asset
    /// balance changes, then initializes PurchaseCenter.
    /// </summary>
    public void InitDLC(Microsoft.Xna.Framework.Game game)
    {
        game.Components.Add(new MyDLCManager(game));
        DLCFramework.DLCManager.Instance.OffersChanged += DLCManager_OffersChanged;
        DLCFramework.DLCManager.Instance.PurchaseHistoryChanged += Instance_PurchaseHistoryChanged;
        DLCFramework.DLCManager.Instance.AssetBalancesChanged += Instance_AssetBalancesChanged;

        PurchaseCenter.Initialize();
    }

    void DLCManager_OffersChanged()
    {
        bool result = DLCFramework.DLCManager.Instance.HaveValidOfferData;
    }

    void Instance_PurchaseHistoryChanged()
    {

    }
    void Instance_AssetBalancesChanged() { }

}
