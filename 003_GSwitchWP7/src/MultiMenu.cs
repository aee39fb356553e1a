/*
 * Builds and animates a menu scene made of five tilted slots that swap their options page by page.
 * The init method lays out background sprites in two sprite batch nodes and creates five
 * MultiMenuSlot nodes. It then fills several MultiMenuScreen pages whose options are bound to slot
 * indices and wired to callbacks by selector name. A scheduled tick runs a two-phase slot swing
 * whenever transitionToScreen sets a target page: the target page is started at the swing's peak,
 * and the same tick animates the spotlight, parallax layers, running figure and column. Callbacks
 * open popups, overlays or other game modes through the shared Manager, and preDealloc unhooks
 * notifications, stops tick and releases what init created.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Microsoft.Phone.Marketplace;

/// <summary>
/// Scene class; the three Game Kit delegate interfaces are met by the empty or minimal handler
/// methods near the end of the class.
/// </summary>
public class MultiMenu : MCScene, GKLeaderboardViewControllerDelegate,
                                 GKAchievementViewControllerDelegate,
                                 GKMatchmakerViewControllerDelegate
{
    /// <summary>
    /// Option pages, addressed by the index passed to transitionToScreen and held in _targetScreen;
    /// tick calls start() on the page that becomes current.
    /// </summary>
    private MultiMenuScreen[] _screens = new MultiMenuScreen[6];
    /// <summary>
    /// The five slot nodes shared by every page; an option a page stores at index n is laid out
    /// against _slots[n], and slot 0 is the largest one, at the top of the stack.
    /// </summary>
    private MultiMenuSlot[] _slots = new MultiMenuSlot[5];

    private const string _MENU_FONT_NAME ="Marker Felt";
    /// <summary>
    /// Font size that follows the configuration's positionScaleFactor, for example 24 * 2 = 48 when
    /// the factor is 2.
    /// </summary>
    private static float _MENU_FONT_SIZE { get { return 24 * Manager.sharedManager().configuration.positionScaleFactor; } }

    /// <summary>
    /// Time unit of the slot swing: a motion factor of 1 equals 0.3 units of _currentTime, so the
    /// peak factor 3 needs 0.9 units, which tick covers in 0.6 seconds because it advances
    /// _currentTime at 1.5 times real time.
    /// </summary>
    private const float MOVEMENT_TIME = 0.3f;
    /// <summary>
    /// Stagger between neighbouring slots in motion-factor units: slot i lags the driving factor by
    /// (4 - i) * 0.3, so slot 4 leads and slot 0 trails by 1.2.
    /// </summary>
    private const float FACTOR_OFFSET_BETWEEN_SLOTS = 0.3f;
    
	private const float OFFSET_FOR_BUTTON_MOVEMENT = 0.3f;
    
    private MultiMenuScreen _activeScreen;
    
    private CCMenu _menu;
    /// <summary>
    /// Clock of the slot swing: 0 at start and when a transition begins, positive while slots swing
    /// out, negative while they swing back after the page switch, and parked at 1 once idle.
    /// </summary>
    private float _currentTime;
    /// <summary>
    /// Page to start when the outward swing peaks, or -1 when no switch is pending; a value of 0 or
    /// more is also what marks the outward phase in tick.
    /// </summary>
    private int _targetScreen;
    /// <summary>
    /// Each batch node is created from a single texture file with capacity 40, and both are exposed
    /// through the batchNode and batchNode2 properties.
    /// </summary>
    private CCSpriteBatchNode _batchNode;
    private CCSpriteBatchNode _batchNode2;
    
    /// <summary>
    /// Sprite swung back and forth in tick around its custom anchor; _spotlightTimer is the time
    /// fed into the sine.
    /// </summary>
    private CCSprite _spotlight;
    private float _spotlightTimer;
    
    private MultiMenuParallax _frontParallax;
    private MultiMenuParallax _backParallax;
    
    /// <summary>
    /// Index of the slot that backButtonPressed clicks; its initial -1 means a back press is not
    /// handled here.
    /// </summary>
    public int backOption = -1;
    
    /// <summary>
    /// Animated figure: _runningAnimation supplies frames, _runningGuyTime drives a sine sway, and
    /// _runningGuyStartPos is the centre of that sway.
    /// </summary>
    private CCSprite _runningGuy;
    private Animation _runningAnimation;
    private float _runningGuyTime;
    private CGPoint _runningGuyStartPos;
    
    /// <summary>
    /// Column sprite that waits a random time and then slides along the front parallax offset;
    /// _columnWaitTime counts down the wait and _columnMovementTime counts down the 0.6-second
    /// slide that starts from _columnInitialPos.
    /// </summary>
    private CCSprite _column;
    private float _columnWaitTime;
    private float _columnMovementTime;
    private CGPoint _columnInitialPos;

    public CCMenu menu { get { return _menu; } }
    public CCSpriteBatchNode batchNode { get { return _batchNode; } }
    public CCSpriteBatchNode batchNode2 { get { return _batchNode2; } }

    /// <summary>
    /// True during either swing phase: _targetScreen &gt;= 0 while swinging out, _currentTime &lt;
    /// 0 while swinging back. After init _targetScreen is -1 and _currentTime is 0, so this stays
    /// false until transitionToScreen or moveToNavigateState runs.
    /// </summary>
    public bool isTransitionning { get { return _targetScreen >= 0 || _currentTime < 0; } }
    /// <summary>
    /// True only outside both swing phases and in state 1, so it is false throughout the logo stage
    /// (state 0).
    /// </summary>
    public bool canClickSlot { get { return !isTransitionning && _state == 1; } }
    
    private CustomLaunchLevelViewController _customLaunchLevelViewController;
    private CustomLaunchEndlessViewController _customLaunchEndlessViewController;
    
    private CCSprite _logoSprite;
    private CCSprite _clickHereLabel;
    /// <summary>
    /// Menu state: 0 is the logo stage set by initWithLogoStage, 1 is normal navigation; tick
    /// animates slot transitions only in state 1.
    /// </summary>
    private int _state;

    /// <summary>
    /// Keeps the logo hidden; initWithLogoStage shows it and moveToNavigateState slides it up by
    /// its own height.
    /// </summary>
    public void setLogoSprite(CCSprite sprite)
    {
        _logoSprite = sprite;
        _logoSprite.visible = false;
    }

    /// <summary>
    /// Centres the label horizontally in the window and keeps only the y of the given point,
    /// ignoring its x; in an 800-wide window the label lands at x = 400. It stays hidden until
    /// initWithLogoStage shows it.
    /// </summary>
    public void setClickLabelPos(CGPoint position)
    {
        CGSize screenSize = CCDirector.sharedDirector().winSize();
        _clickHereLabel.position = new CGPoint(screenSize.width * 0.5f, position.y);
        _clickHereLabel.visible = false;
    }

    /// <summary>
    /// Modal controller that dismissTempController dismisses, releases and clears; preDealloc
    /// releases it when it is still set, and it is null after init.
    /// </summary>
    UIViewController tempController;

    UINavigationController _navController;
    
    MoreGames _moreGames;

    NewsfeedButton _newsfeedButton;

    /// <summary>
    /// Copy of Utils.isFull() taken in init and again in initWithLogoStage.
    /// </summary>
    bool isFull = false;
    
	
	public void showNewsFeed()
	{
	}
	
    /// <summary>
    /// Nothing is built unless base.init() succeeds, yet this returns this in either case. The
    /// order below matters: slots must exist before each option calls calcRelativePos on one, and
    /// every page must be stored before callbacks are wired and before updateRescueButtonState
    /// reads _screens[5].
    /// </summary>
    public virtual object initWithNewsFeed(bool showNewsFeed)
    {
        if (base.init() != null)
        {
            // Runs the purchase check with false, where tick passes true every frame, then samples
            // the full-version state.
            GSwitchAppDelegate.checkForPurchase(false);
            isFull = Utils.isFull();

            // Coordinates written as value * _YIPAD_TO_LOCAL come from a layout whose top edge is
            // 768, so 768 * _YIPAD_TO_LOCAL is the top used by the top-anchored sprites below.
            float _YIPAD_TO_LOCAL = Manager.sharedManager().configuration.yiPadToLocal;

            int i;
            // Defaults to navigation; initWithLogoStage later switches to state 0.
            _state = 1;

            String fileName = Manager.sharedManager().bundle.pathForResource("MultiLevelPart1", "png");
            // Both batch nodes sit behind the slots and the menu: _batchNode at z -10 draws below
            // _batchNode2 at z -9.
            _batchNode = ObjectExtensions.autorelease<CCSpriteBatchNode>(new CCSpriteBatchNode().initWithFile(fileName, 40));
            addChild(_batchNode, -10);

            fileName = Manager.sharedManager().bundle.pathForResource("MultiLevelPart2-1.3", "png");
            _batchNode2 = ObjectExtensions.autorelease<CCSpriteBatchNode>(new CCSpriteBatchNode().initWithFile(fileName, 40));
            addChild(_batchNode2, -9);

            // Empty menu at z 10; initWithLogoStage adds a full-screen tap item to it.
            _menu = CCMenu.menuWithItems(null, new object[0]);
            addChild(_menu, 10);

            // Two parallax groups, front at speed 2 and back at speed 1; the city sprites are
            // registered with them below and tick advances both.
            _frontParallax = (MultiMenuParallax)new MultiMenuParallax().initWithSpeed(2);
            _backParallax = (MultiMenuParallax)new MultiMenuParallax().initWithSpeed(1);

            CCSprite bg = null;
            CCSpriteFrame frame = null;

            fileName = Manager.sharedManager().bundle.pathForResource("MultiMenu_text", "png");
            // Click label centre-anchored at z 20, above the batch nodes; setClickLabelPos places
            // it later.
            _clickHereLabel =  CCSprite.spriteWithFile(fileName);
            _clickHereLabel.anchorPoint = new CGPoint(0.5f,0.5f);
            _clickHereLabel.position = CGPoint.Zero;
            addChild(_clickHereLabel, 20);

            // Lite builds load the purchase-button sprite frames into the shared frame cache, so
            // later lookups by frame name can find them.
            if (Utils.isLite())
            {
                fileName = Manager.sharedManager().bundle.pathForResource("buyNow", "plist");
                CCSpriteFrameCache frameCache = CCSpriteFrameCache.sharedSpriteFrameCache();
                frameCache.addSpriteFramesWithFile(fileName);
            }
            // The running figure's frames come from the MultiMenuRun definition; its first frame
            // seeds the sprite, and tick swaps in the current frame each update.
            AnimationDefinition runningGuyAD = (AnimationDefinition)Manager.sharedManager().multiMenuAnimations.objectForKey("MultiMenuRun");
            _runningAnimation = (Animation)new Animation().initWithDefinition(runningGuyAD);
            frame = runningGuyAD.getFrame(0);
            _runningGuy = (CCSprite)new CCSprite().initWithSpriteFrame(frame);
            // Doubles the figure's size; it is added straight to the scene at z 10 rather than to
            // a batch node.
            _runningGuy.scale = 2;

            float scale = 1;

            // Background pieces use anchor (0, 1), so each position is the sprite's top-left
            // corner; the z passed to addChild orders them inside the batch node, with lower
            // values drawn first.
            frame = Utils.getSpriteFrame("MultiMenu_BG1.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.scale = scale;
            bg.position = new CGPoint(642 * _YIPAD_TO_LOCAL, 768 * _YIPAD_TO_LOCAL);
            _batchNode.addChild(bg, -20);

            frame = Utils.getSpriteFrame("MultiMenu_BG2.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.scale = scale;
            bg.position = new CGPoint(422 * _YIPAD_TO_LOCAL, 768 * _YIPAD_TO_LOCAL - 330.95f * _YIPAD_TO_LOCAL);
            _batchNode.addChild(bg, -20);

            frame = Utils.getSpriteFrame("MultiMenu_BG3.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.position = new CGPoint(1023 * _YIPAD_TO_LOCAL, 768 * _YIPAD_TO_LOCAL);
            _batchNode.addChild(bg, -18);

            frame = Utils.getSpriteFrame("MultiMenu_BG4a.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.position = new CGPoint(1023 * _YIPAD_TO_LOCAL + 80, 768 * _YIPAD_TO_LOCAL);
            _batchNode.addChild(bg, -18);

            frame = Utils.getSpriteFrame("MultiMenu_BG4b.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.position = new CGPoint(1023 * _YIPAD_TO_LOCAL + 80, 768 * _YIPAD_TO_LOCAL - 240);
            _batchNode.addChild(bg, -18);

            frame = Utils.getSpriteFrame("MultiMenu_backcity.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            // Four back-city copies share the same tilt of about 10 degrees and step about 340
            // right and 60 down from one to the next, forming one slanted strip for _backParallax;
            // the two flags passed to addSprite differ per copy.
            bg.rotation = 10.000198f;
            bg.position = new CGPoint(502.9f * _YIPAD_TO_LOCAL, 305.1f * _YIPAD_TO_LOCAL);
            _backParallax.addSprite(bg, true, false);
            _batchNode.addChild(bg, -15);

            frame = Utils.getSpriteFrame("MultiMenu_backcity.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.rotation = 10.000198f;
            bg.position = new CGPoint(844.9f * _YIPAD_TO_LOCAL, 244.1f * _YIPAD_TO_LOCAL);
            _backParallax.addSprite(bg, false, true);
            _batchNode.addChild(bg, -15);

            frame = Utils.getSpriteFrame("MultiMenu_backcity.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.rotation = 10.000198f;
            bg.position = new CGPoint(1183.9f * _YIPAD_TO_LOCAL, 184.1f * _YIPAD_TO_LOCAL);
            _backParallax.addSprite(bg, false, false);
            _batchNode.addChild(bg, -15);

            frame = Utils.getSpriteFrame("MultiMenu_backcity.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.rotation = 10.000198f;
            bg.position = new CGPoint(1522.9f * _YIPAD_TO_LOCAL, 124.100006f * _YIPAD_TO_LOCAL);
            _backParallax.addSprite(bg, false, false);
            _batchNode.addChild(bg, -15);

            frame = Utils.getSpriteFrame("MultiMenu_lightSpaceShip.png");
            _spotlight = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            _spotlight.setDisplayFrame(frame);
            // The anchor lies near the top right of the frame, so the swing set in tick pivots
            // around that point.
            _spotlight.anchorPoint = new CGPoint(0.7684825f, 0.9434389f);
            _spotlight.rotation = 0;
            _spotlight.position = new CGPoint(941.9f * _YIPAD_TO_LOCAL, 669.05f * _YIPAD_TO_LOCAL);
            _batchNode.addChild(_spotlight, -10);

            // Three front-city copies use the same tilt, each 658.95 layout units right and 116
            // down from its neighbour, and are moved by _frontParallax.
            frame = Utils.getSpriteFrame("MultiMenu_frontcity.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.rotation = 10.000198f;
            bg.position = new CGPoint(1142.95f * _YIPAD_TO_LOCAL, 290.05f * _YIPAD_TO_LOCAL);
            _frontParallax.addSprite(bg, false, true);
            _batchNode.addChild(bg, -5);

            frame = Utils.getSpriteFrame("MultiMenu_frontcity.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.rotation = 10.000198f;
            bg.position = new CGPoint(484 * _YIPAD_TO_LOCAL, 406.05f * _YIPAD_TO_LOCAL);
            _frontParallax.addSprite(bg, true, false);
            _batchNode.addChild(bg, -5);

            frame = Utils.getSpriteFrame("MultiMenu_frontcity.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.rotation = 10.000198f;
            bg.position = new CGPoint(1801.8999f * _YIPAD_TO_LOCAL, 174.04999f * _YIPAD_TO_LOCAL);
            _frontParallax.addSprite(bg, false, false);
            _batchNode.addChild(bg, -5);

            // Column sprite, centre-anchored with the same tilt; it is stretched at the end of
            // init and moved in tick.
            frame = Utils.getSpriteFrame("MultiMenu_black");
            _column = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            _column.setDisplayFrame(frame);
            _column.anchorPoint = new CGPoint(0.5f, 0.5f);
            _column.rotation = 10.000198f;
            _column.position = new CGPoint(1312.9f * _YIPAD_TO_LOCAL + 85, 303.05f * _YIPAD_TO_LOCAL);
            _batchNode.addChild(_column, -10);

            // The glow sits at z 0 and both buildings at z 10, above all other sprites in this
            // batch node.
            frame = Utils.getSpriteFrame("MultiMenu_solbrilho.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.position = new CGPoint(660.45f * _YIPAD_TO_LOCAL, 194.55f * _YIPAD_TO_LOCAL);
            _batchNode.addChild(bg, 0);

            frame = Utils.getSpriteFrame("MultiMenu_building1.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.position = new CGPoint(0 * _YIPAD_TO_LOCAL, 768 * _YIPAD_TO_LOCAL);
            _batchNode.addChild(bg, 10);

            frame = Utils.getSpriteFrame("MultiMenu_building2.png");
            bg = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
            bg.setDisplayFrame(frame);
            bg.anchorPoint = new CGPoint(0, 1);
            bg.position = new CGPoint(0 * _YIPAD_TO_LOCAL, 768 * _YIPAD_TO_LOCAL - 427 * _YIPAD_TO_LOCAL);
            _batchNode.addChild(bg, 10);

            // Anchored at bottom centre so the figure stands just above y 0; tick recomputes its x
            // on each update from _runningGuyStartPos.
            _runningGuy.position = new CGPoint(775.95f * _YIPAD_TO_LOCAL, 1.05f * _YIPAD_TO_LOCAL);
            _runningGuy.anchorPoint = new CGPoint(0.5f, 0.0f);
            addChild(_runningGuy, 10);

            // Each slot is created with its index, this menu and two layout points; slot 0 is the
            // top one.
            _slots[0] = (MultiMenuSlot)new MultiMenuSlot().initMultiMenuSlot(0, this, new CGPoint(58.65f * _YIPAD_TO_LOCAL, 792f * _YIPAD_TO_LOCAL), new CGPoint(654, 467.05f) * _YIPAD_TO_LOCAL);
            _slots[1] = (MultiMenuSlot)new MultiMenuSlot().initMultiMenuSlot(1, this, new CGPoint(-30f * _YIPAD_TO_LOCAL, 782.75f * _YIPAD_TO_LOCAL), new CGPoint(644f, 430.05f) * _YIPAD_TO_LOCAL);
            _slots[2] = (MultiMenuSlot)new MultiMenuSlot().initMultiMenuSlot(2, this, new CGPoint(-30f * _YIPAD_TO_LOCAL, 637.5f * _YIPAD_TO_LOCAL), new CGPoint(597, 343) * _YIPAD_TO_LOCAL);
            _slots[3] = (MultiMenuSlot)new MultiMenuSlot().initMultiMenuSlot(3, this, new CGPoint(-30f * _YIPAD_TO_LOCAL, 459.45f * _YIPAD_TO_LOCAL), new CGPoint(546, 236.05f) * _YIPAD_TO_LOCAL);
            _slots[4] = (MultiMenuSlot)new MultiMenuSlot().initMultiMenuSlot(4, this, new CGPoint(-31f * _YIPAD_TO_LOCAL, 295.95f * _YIPAD_TO_LOCAL), new CGPoint(488, 131.05f) * _YIPAD_TO_LOCAL);

            // Each slot's rectangle gets an origin, a size and a third value that rises from 16.74
            // for slot 4 to 28.65 for slot 0.
            _slots[4].setRect(new CGPoint(1.75f, 278.05f) * _YIPAD_TO_LOCAL, new CGSize(510.51788f, 113.892365f) * _YIPAD_TO_LOCAL, 16.735489f);
            _slots[3].setRect(new CGPoint(0.15f, 430.3f) * _YIPAD_TO_LOCAL, new CGSize(576.9562f, 127.74811f) * _YIPAD_TO_LOCAL, 19.457642f);
            _slots[2].setRect(new CGPoint(-30.45f, 621f) * _YIPAD_TO_LOCAL, new CGSize(685.8444f, 127.747345f) * _YIPAD_TO_LOCAL, 23.203125f);
            _slots[1].setRect(new CGPoint(15.2f, 784.75f) * _YIPAD_TO_LOCAL, new CGSize(718.8217f, 127.74658f) * _YIPAD_TO_LOCAL, 26.698486f);
            // big one
            _slots[0].setRect(new CGPoint(154.55f, 945.5f) * _YIPAD_TO_LOCAL, new CGSize(677.0828f, 175.36163f) * _YIPAD_TO_LOCAL, 28.65297f);

            // Slot i uses image MultiMenuButton(i + 1), so slot 0 gets MultiMenuButton1 and slot 4
            // gets MultiMenuButton5.
            for (i = 0; i < 5; ++i)
            {
                _slots[i].setImage(NSString.stringWithFormat("MultiMenuButton%d", i + 1));
                addChild(_slots[i]);
            }

            MultiMenuScreen screen = null;
            MultiMenuSingleTextOption option = null;
            MultiMenuCheckboxOption checkbox = null;

            // Every option below is built the same way: it is created for the page and a slot
            // index and given its label image at labelPos[index] plus a per-language offset. It is
            // then placed relative to the slot of the same index and stored on the page at that
            // index.
            screen = (MultiMenuScreen)new MultiMenuScreen().initWithMenu(this);

            // Base label position per slot index in unscaled units, stepping about 33 to 35 left
            // and 62 to 72 down from slot 0 to slot 4.
            CGPoint[] labelPos = new CGPoint[] {
                new CGPoint(415, 288),
                new CGPoint(382, 216),
                new CGPoint(348, 150),
                new CGPoint(315, 82),
                new CGPoint(280, 20)
            };

            Func<string, CGPoint> _offset = null;

            // Per-label offsets: each key is the label name plus the slot index it is used in, and
            // each array holds one entry for each language index 0 to 5 chosen below.
            Dictionary<string, CGPoint[]> offsets = new Dictionary<string, CGPoint[]>();

            offsets["play0"] = new CGPoint[] {
                new CGPoint(17, 24), new CGPoint(15, 18), new CGPoint(12, 16), new CGPoint(12, 16), new CGPoint(-2, 18), new CGPoint(13, 13)
            };
            offsets["achievements1"] = new CGPoint[] {
                new CGPoint(12, 20), new CGPoint(16, 16), new CGPoint(17, 17), new CGPoint(12, 17), new CGPoint(13, 17), new CGPoint(17, 17)
            };
            offsets["leaderboards2"] = new CGPoint[] {
                new CGPoint(7, 18), new CGPoint(14, 12), new CGPoint(15, 12), new CGPoint(14, 14), new CGPoint(13, 13), new CGPoint(15, 12)
            };
            offsets["options3"] = new CGPoint[] {
                new CGPoint(6, 18), new CGPoint(11, 12), new CGPoint(13, 14), new CGPoint(10, 15), new CGPoint(9, 14), new CGPoint(12, 17)
            };
            offsets["purchase4"] = new CGPoint[] {
                new CGPoint(16, 10), new CGPoint(17, 7), new CGPoint(14, 6), new CGPoint(16, 9), new CGPoint(16, 8), new CGPoint(14, 8)
            };
            offsets["credits4"] = new CGPoint[] {
                new CGPoint(15, 11), new CGPoint(15, 12), new CGPoint(14, 11), new CGPoint(14, 12), new CGPoint(15, 11), new CGPoint(12, 10)
            };
            offsets["music0"] = new CGPoint[] {
                new CGPoint(12, 19), new CGPoint(11, 20), new CGPoint(12, 19), new CGPoint(14, 18), new CGPoint(14, 18), new CGPoint(11, 19)
            };
            offsets["soundFX1"] = new CGPoint[] {
                new CGPoint(10, 19), new CGPoint(11, 20), new CGPoint(12, 19), new CGPoint(14, 18), new CGPoint(14, 18), new CGPoint(12, 19)
            };
            offsets["resetScores2"] = new CGPoint[] {
                new CGPoint(11, 14), new CGPoint(10, 9), new CGPoint(12, 10), new CGPoint(15, 10), new CGPoint(11, 8), new CGPoint(12, 10)
            };
            offsets["back4"] = new CGPoint[] {
                new CGPoint(10, 15), new CGPoint(10, 8), new CGPoint(10, 9), new CGPoint(7, 7), new CGPoint(9, 10), new CGPoint(10, 9)
            };
            offsets["single0"] = new CGPoint[] {
                new CGPoint(16, 13), new CGPoint(10, 17), new CGPoint(10, 17), new CGPoint(11, 17), new CGPoint(22, 13), new CGPoint(10, 15)
            };
            offsets["multi1"] = new CGPoint[] {
                new CGPoint(16, 12), new CGPoint(10, 17), new CGPoint(10, 17), new CGPoint(10, 15), new CGPoint(16, 10), new CGPoint(10, 15)
            };
            offsets["story0"] = new CGPoint[] {
                new CGPoint(18, 25), new CGPoint(18, 25), new CGPoint(7, 15), new CGPoint(14, 19), new CGPoint(2, 15), new CGPoint(4, 17)
            };
            offsets["endless1"] = new CGPoint[] {
                new CGPoint(10, 20), new CGPoint(13, 23), new CGPoint(10, 18), new CGPoint(11, 16), new CGPoint(13, 21), new CGPoint(10, 20)
            };
            offsets["practice2"] = new CGPoint[] {
                new CGPoint(10, 17), new CGPoint(15, 10), new CGPoint(-2, 10), new CGPoint(15, 14), new CGPoint(15, 12), new CGPoint(0, 18)
            };
            offsets["run0"] = new CGPoint[] {
                new CGPoint(10, 22), new CGPoint(13, 19), new CGPoint(6, 17), new CGPoint(13, 21), new CGPoint(14, 17), new CGPoint(2, 18)
            };
            offsets["rescue1"] = new CGPoint[] {
                new CGPoint(16, 20), new CGPoint(15, 13), new CGPoint(18, 17), new CGPoint(16, 18), new CGPoint(14, 18), new CGPoint(11, 20)
            };
            offsets["practice1"] = new CGPoint[] {
                new CGPoint(10, 15), new CGPoint(10, 15), new CGPoint(10, 15), new CGPoint(10, 15), new CGPoint(10, 15), new CGPoint(10, 15)
            };

            // Language index into the offset arrays: 1 for de, 2 es, 3 fr, 4 it, and 5 for pt only
            // with region br; plain pt elsewhere and any other language stay at 0.
            int lang = 0;
            if (NSBundle.CurrentLanguage == "de") lang = 1;
            if (NSBundle.CurrentLanguage == "es") lang = 2;
            if (NSBundle.CurrentLanguage == "fr") lang = 3;
            if (NSBundle.CurrentLanguage == "it") lang = 4;
            if (NSBundle.CurrentLanguage == "pt" && NSBundle.CurrentRegion == "br") lang = 5;

            // Looks up an offset by key and language, asserting and falling back to (0, 0) when
            // the key is missing or the index is out of range. Example: play0 under de gives (15,
            // 18), so the play label sits at (415, 288) + (15, 18) = (430, 306).
            _offset = delegate(string name)
            {
                if (!offsets.ContainsKey(name))
                {
                    NSObject.NSAssert(false, "Missing offset");
                    return CGPoint.Zero;
                }
                else if (lang < 0 || lang >= offsets[name].Length)
                {
                    NSObject.NSAssert(false, "Missing offset");
                    return CGPoint.Zero;
                }
                else
                    return offsets[name][lang];
            };

            // Full version: play, achievements, leaderboards, options and credits fill slots 0 to
            // 4.
            if (Utils.isFull())
            {
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 4);
                option.setImage("MultiMenu_credits", NSObject.ccpAdd(labelPos[4], _offset("credits4")));
                option.calcRelativePos(_slots[4]);
                screen.setOption(4, option);

                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 3);
                option.setImage("MultiMenu_options", NSObject.ccpAdd(labelPos[3], _offset("options3")));
                option.calcRelativePos(_slots[3]);
                screen.setOption(3, option);

                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 2);
                option.setImage("MultiMenu_leaderboards", NSObject.ccpAdd(labelPos[2], _offset("leaderboards2")));
                option.calcRelativePos(_slots[2]);
                screen.setOption(2, option);

                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 1);
                option.setImage("MultiMenu_achievements", NSObject.ccpAdd(labelPos[1], _offset("achievements1")));
                option.calcRelativePos(_slots[1]);
                screen.setOption(1, option);

                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 0);
                option.setImage("MultiMenu_play", NSObject.ccpAdd(labelPos[0], _offset("play0")));
                option.calcRelativePos(_slots[0]);
                screen.setOption(0, option);
            }
            else
            {
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 4);
                option.setImage("MultiMenu_purchase", NSObject.ccpAdd(labelPos[4], _offset("purchase4")));
                option.calcRelativePos(_slots[4]);
                screen.setOption(4, option);
                
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 2);
                option.setImage("MultiMenu_leaderboards", NSObject.ccpAdd(labelPos[2], _offset("leaderboards2")));
                option.calcRelativePos(_slots[2]);
                option.setOpacity(128);
                screen.setOption(2, option);
                
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 1);
                option.setImage("MultiMenu_achievements", NSObject.ccpAdd(labelPos[1], _offset("achievements1")));
                option.calcRelativePos(_slots[1]);
                option.setOpacity(128);
                screen.setOption(1, option);

                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 0);
                option.setImage("MultiMenu_play", NSObject.ccpAdd(labelPos[0], _offset("play0")));
                option.calcRelativePos(_slots[0]);
                screen.setOption(0, option);
                
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 3);
                option.setImage("MultiMenu_options", NSObject.ccpAdd(labelPos[3], _offset("options3")));
                option.calcRelativePos(_slots[3]);
                screen.setOption(3, option);
            }

            _screens[0] = screen;

            // Page 1: two checkboxes in slots 0 and 1, reset scores in slot 2 and back in slot 4;
            // just before storing, the checkboxes get ON-sign images at scaled positions.
            screen = (MultiMenuScreen)new MultiMenuScreen().initWithMenu(this);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 4);
            option.setImage("MultiMenu_back", NSObject.ccpAdd(labelPos[4], _offset("back4")));
            option.calcRelativePos(_slots[4]);
            screen.setOption(4, option);

            checkbox = (MultiMenuCheckboxOption)new MultiMenuCheckboxOption().initWithScreen(screen, 1);
            checkbox.setImage("MultiMenu_soundFX", NSObject.ccpAdd(labelPos[1], _offset("soundFX1")));
            checkbox.calcRelativePos(_slots[1]);
            screen.setOption(1, checkbox);

            checkbox = (MultiMenuCheckboxOption)new MultiMenuCheckboxOption().initWithScreen(screen, 0);
            checkbox.setImage("MultiMenu_music", NSObject.ccpAdd(labelPos[0], _offset("music0")));
            checkbox.calcRelativePos(_slots[0]);
            screen.setOption(0, checkbox);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 2);
            option.setImage("MultiMenu_resetScores", NSObject.ccpAdd(labelPos[2], _offset("resetScores2")));
            option.calcRelativePos(_slots[2]);
            screen.setOption(2, option);

            ((MultiMenuCheckboxOption)screen.getOption(0)).setImageCheck("MultiMenu_ONsign", new CGPoint(614.95f, 559) * _YIPAD_TO_LOCAL);
            ((MultiMenuCheckboxOption)screen.getOption(1)).setImageCheck("MultiMenu_ONsign", new CGPoint(557.95f, 447) * _YIPAD_TO_LOCAL);

            _screens[1] = screen;

            // Page 2: single in slot 0, multi in slot 1, back in slot 4.
            screen = (MultiMenuScreen)new MultiMenuScreen().initWithMenu(this);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 0);
            option.setImage("MultiMenu_single", NSObject.ccpAdd(labelPos[0], _offset("single0")));
            option.calcRelativePos(_slots[0]);
            screen.setOption(0, option);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 1);
            option.setImage("MultiMenu_multi", NSObject.ccpAdd(labelPos[1], _offset("multi1")));
            option.calcRelativePos(_slots[1]);
            screen.setOption(1, option);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 4);
            option.setImage("MultiMenu_back", NSObject.ccpAdd(labelPos[4], _offset("back4")));
            option.calcRelativePos(_slots[4]);
            screen.setOption(4, option);

            _screens[2] = screen;

            // Page 3 differs by version: the full build offers story, endless and practice in
            // slots 0 to 2, while others offer story and practice in slots 0 and 1, so the
            // practice offset key ends in 2 or 1.
            screen = (MultiMenuScreen)new MultiMenuScreen().initWithMenu(this);

            if (Utils.isFull())
            {
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 4);
                option.setImage("MultiMenu_back", NSObject.ccpAdd(labelPos[4], _offset("back4")));
                option.calcRelativePos(_slots[4]);
                screen.setOption(4, option);

                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 1);
                option.setImage("MultiMenu_endless", NSObject.ccpAdd(labelPos[1], _offset("endless1")));
                option.calcRelativePos(_slots[1]);
                screen.setOption(1, option);

                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 0);
                option.setImage("MultiMenu_story", NSObject.ccpAdd(labelPos[0], _offset("story0")));
                option.calcRelativePos(_slots[0]);
                screen.setOption(0, option);
            
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 2);
                option.setImage("MultiMenu_practice", NSObject.ccpAdd(labelPos[2], _offset("practice2")));
                option.calcRelativePos(_slots[2]);
                screen.setOption(2, option);
            }
            else
            {
                // Move BACK to be the option in the slot 4
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 4);
                option.setImage("MultiMenu_back", NSObject.ccpAdd(labelPos[4], _offset("back4")));
                option.calcRelativePos(_slots[4]);
                screen.setOption(4, option);
                
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 1);
                option.setImage("MultiMenu_practice", NSObject.ccpAdd(labelPos[1], _offset("practice1")));
                option.calcRelativePos(_slots[1]);
                screen.setOption(1, option);
                
                option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 0);
                option.setImage("MultiMenu_story", NSObject.ccpAdd(labelPos[0], _offset("story0")));
                option.calcRelativePos(_slots[0]);
                screen.setOption(0, option);
            }
            _screens[3] = screen;

            // Page 5: run in slot 0, rescue in slot 1, back in slot 4.
            screen = (MultiMenuScreen)new MultiMenuScreen().initWithMenu(this);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 4);
            option.setImage("MultiMenu_back", NSObject.ccpAdd(labelPos[4], _offset("back4")));
            option.calcRelativePos(_slots[4]);
            screen.setOption(4, option);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 0);
            option.setImage("MultiMenu_run", NSObject.ccpAdd(labelPos[0], _offset("run0")));
            option.calcRelativePos(_slots[0]);
            screen.setOption(0, option);

            option = (MultiMenuSingleTextOption)new MultiMenuSingleTextOption().initWithScreen(screen, 1);
            option.setImage("MultiMenu_rescue", NSObject.ccpAdd(labelPos[1], _offset("rescue1")));
            option.calcRelativePos(_slots[1]);
            screen.setOption(1, option);

            _screens[5] = screen;

            // Sets the slot rectangles again with the earlier values, except for slot 4's height
            // of 113.8916; these are the values in place once init returns.
            _slots[4].setRect(new CGPoint(1.75f, 278.05f) * _YIPAD_TO_LOCAL, new CGSize(510.51788f, 113.8916f) * _YIPAD_TO_LOCAL, 16.735489f);
            _slots[3].setRect(new CGPoint(0.15f, 430.3f) * _YIPAD_TO_LOCAL, new CGSize(576.9562f, 127.74811f) * _YIPAD_TO_LOCAL, 19.457642f);
            _slots[2].setRect(new CGPoint(-30.45f, 621f) * _YIPAD_TO_LOCAL, new CGSize(685.8444f, 127.747345f) * _YIPAD_TO_LOCAL, 23.203125f);
            _slots[1].setRect(new CGPoint(15.2f, 784.75f) * _YIPAD_TO_LOCAL, new CGSize(718.8217f, 127.74658f) * _YIPAD_TO_LOCAL, 26.698486f);
            _slots[0].setRect(new CGPoint(154.55f, 945.5f) * _YIPAD_TO_LOCAL, new CGSize(677.0828f, 175.36163f) * _YIPAD_TO_LOCAL, 28.65297f);

            // Logo anchored top-left at x 60 on the top edge at z 20; setLogoSprite hides it until
            // the logo stage shows it.
            fileName = Manager.sharedManager().bundle.pathForResource("MultiMenu_Logo", "png");
            CCSprite logo = CCSprite.spriteWithFile(fileName);
            logo.anchorPoint = new CGPoint(0, 1);
            logo.rotation = 0;
            logo.position = new CGPoint(60 * _YIPAD_TO_LOCAL, (768) * _YIPAD_TO_LOCAL);
            addChild(logo, 20);

            setLogoSprite(logo);

            // Only y = 51.05 layout units is used; setClickLabelPos centres x.
            setClickLabelPos(new CGPoint(574.45f, 51.05f) * _YIPAD_TO_LOCAL);

            // Callbacks are wired by selector name with an NSNumber argument, so each name must
            // match a public method of the target. Lite builds send play straight to act 1 and
            // show the promotional screen for achievements and leaderboards; other builds send
            // play to page 2 and open the achievements and leaderboards screens.
            if (Utils.isLite())
            {
                _screens[0].getOption(0).setCall(this, new SEL("callBackTransitionToSinglePlayerAct1"), NSNumber.numberWithInt(0));
                _screens[0].getOption(1).setCall(this, new SEL("callBackShowPromotionalScreen"), NSNumber.numberWithInt(0));
                _screens[0].getOption(2).setCall(this, new SEL("callBackShowPromotionalScreen"), NSNumber.numberWithInt(0));
            }
            else
            {
                _screens[0].getOption(0).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(2));
                _screens[0].getOption(1).setCall(this, new SEL("callBackTransitionToAchievements"), NSNumber.numberWithInt(0));
                _screens[0].getOption(2).setCall(this, new SEL("callBackTransitionToLeaderboards"), NSNumber.numberWithInt(0));
            }

            // Slot 4 of page 0 starts a purchase in Lite builds and opens the credits otherwise.
            if(Utils.isLite())
            {
                _screens[0].getOption(4).setCall(this, new SEL("callbackBuyNow"), NSNumber.numberWithInt(0));
            }
            else
                _screens[0].getOption(4).setCall(this, new SEL("callBackTransitionToCreditsMenu"), NSNumber.numberWithInt(0));

            // Options open page 1 in every build; page 0 offers no back slot, which -1 marks.
            _screens[0].getOption(3).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(1));
            _screens[0].backOption = -1;

            // The two checkboxes toggle through Manager setters and read their state back through
            // the matching getters.
            _screens[1].getOption(0).setCall(Manager.sharedManager(), new SEL("setIsMusicEnabled"), NSNumber.numberWithInt(0));
            ((MultiMenuCheckboxOption)_screens[1].getOption(0)).setGetSelector(new SEL("getIsMusicEnabled"));
            _screens[1].getOption(1).setCall(Manager.sharedManager(), new SEL("setIsSoundEnabled"), NSNumber.numberWithInt(0));
            ((MultiMenuCheckboxOption)_screens[1].getOption(1)).setGetSelector(new SEL("getIsSoundEnabled"));
            _screens[1].getOption(2).setCall(this, new SEL("callBackResetHighscores"), NSNumber.numberWithInt(0));
            // Back from page 1 returns to page 0.
            _screens[1].getOption(4).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(0));

            // Single leads to page 3, multi opens the multiplayer menu, and back returns to page
            // 0.
            _screens[2].getOption(0).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(3));
            _screens[2].getOption(1).setCall(this, new SEL("callBackTransitionToMultiplayerMenu"), NSNumber.numberWithInt(0));
            _screens[2].getOption(4).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(0));

            // Story leads to page 5; the practice callback goes on slot 2 or slot 1 to match where
            // the practice label was placed, and back returns to page 2.
            _screens[3].getOption(0).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(5));
            if (Utils.isFull())
            {
                _screens[3].getOption(1).setCall(this, new SEL("callBackTransitionToEndlessMenu"), NSNumber.numberWithInt(0));
                _screens[3].getOption(2).setCall(this, new SEL("callBackTransitionToPracticeMenu"), NSNumber.numberWithInt(0));
            }
            else
            {
                _screens[3].getOption(1).setCall(this, new SEL("callBackTransitionToPracticeMenu"), NSNumber.numberWithInt(0));
            }
            _screens[3].getOption(4).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(2));

            // Page 5 gets its act 1, act 2 and back callbacks only in the full version.
            if(Utils.isFull())
            {
                _screens[5].getOption(0).setCall(this, new SEL("callBackTransitionToSinglePlayerAct1"), NSNumber.numberWithInt(0));
                _screens[5].getOption(1).setCall(this, new SEL("callBackTransitionToSinglePlayerAct2"), NSNumber.numberWithInt(0));
                _screens[5].getOption(4).setCall(this, new SEL("callBackTransitionToScreen"), NSNumber.numberWithInt(3));
            }

            // Starts idle: _currentTime 0 with _targetScreen -1 keeps isTransitionning false, page
            // 0 is started directly, and tick runs every frame.
            _currentTime = 0;
            schedule(new SEL("tick"));
            _screens[0].start();
            _targetScreen = -1;

            // Spotlight stretched to 1.5 in y; the sine in tick starts from time 0.
            _spotlight.scaleY = 1.5f;
            _spotlightTimer = 0;

            _runningGuyTime = 0;
            _runningGuyStartPos = _runningGuy.position;
            // The centre of the sway sits 110 layout units right of the placed position.
            _runningGuyStartPos = NSObject.ccpAdd(_runningGuyStartPos, new CGPoint(110f * Manager.sharedManager().configuration.yiPadToLocal, 0));

            // Column stretched 15 by 50; the first wait falls between 1.5 and 5.5 seconds, since
            // CCRANDOM_0_1 yields 0 to 1.
            _column.scaleX = 15;
            _column.scaleY = 50;
            _columnInitialPos = _column.position;
            _columnMovementTime = 0;
            _columnWaitTime = @global.CCRANDOM_0_1() * 4 + 1.5f;

            tempController = null;
            tempController = null;

            // Purchase notifications are observed only in the full version; preDealloc removes the
            // observer under the same condition.
            if (Utils.isFull())
            {
                NSNotificationCenter.defaultCenter().addObserver(this, new SEL("storePurchaseSucceeded"), "STORE_PURCHASE_SUCCEEDED", null);
            }

            // Must run after page 5 exists, because it reads option 1 of _screens[5].
            updateRescueButtonState();
        }

        return this;   
    }

    /// <summary>
    /// One-shot scheduled callback: it unschedules itself first, then shows the newsfeed button
    /// only if the news processor has loaded.
    /// </summary>
    public void displayNewsfeedButton(double dt)
    {
        unschedule(new SEL("displayNewsfeedButton"));

        if (NewsProcessor.sharedNewsProcessor().loaded)
        {
            _newsfeedButton.show();
        }
    }
     
    /// <summary>
    /// Builds the normal menu, then switches it to the logo stage: state 0, slots held at motion
    /// factor 2, logo and click label visible, and one full-screen menu item that calls
    /// moveToNavigateState on the first tap.
    /// </summary>
    public virtual object initWithLogoStage()
    {
        if (initWithNewsFeed(false) != null)
        {
            isFull = Utils.isFull();
            _state = 0;

            CallbackButtonMenuItem imageItem = CallbackButtonMenuItem.CallbackButtonMenuItemWithTarget(this, new SEL("moveToNavigateState"), new SEL("callbackAbsorb"));
            // The rectangle spans -10000 to +10000 on both axes, so the item catches a tap
            // anywhere; z -1000 keeps it below other menu items.
            imageItem.setRect(new CGPoint(-10000, -10000), new CGSize(20000, 20000));
            _menu.anchorPoint = CGPoint.Zero;
            _menu.addChild(imageItem, -1000);
            int i;

            for (i = 0; i < 5; ++i)
            {
                _slots[i].setMotionFactor(2.0f);
            }

            _clickHereLabel.visible = true;
            _logoSprite.visible = true;

            // The label blinks forever: fade out 0.5 s, fade in 0.5 s, hold 0.5 s, so one cycle
            // lasts 1.5 s.
            _clickHereLabel.runAction(CCRepeatForever.actionWithAction(CCSequence.actions(CCFadeOut.actionWithDuration(0.5f),
                                                                                          CCFadeIn.actionWithDuration(0.5f),
                                                                                          CCDelayTime.actionWithDuration(0.5f),
                                                                                          null)));
        }
        return this;
    }
    
    /// <summary>
    /// Plain init builds the menu in navigation state and returns this whether or not the build
    /// succeeded.
    /// </summary>
    public override object init()
    {
        initWithNewsFeed(true);
        return this;
    }
    
    public void scaleFinished()
    {
    }

    /// <summary>
    /// Takes a frame time so it can be scheduled, unschedules itself so it runs once, then removes
    /// each UIKit subview of the director's OpenGL view; preDealloc also calls it directly with 0.
    /// </summary>
    public void cleanup(float dt)
    {
        unschedule(new SEL("cleanup"));

        NSArray<object> subviews = CCDirector.sharedDirector().openGLView.subviews;

        foreach (UIView view in subviews)
        {
            view.removeFromSuperview();
        }
    }

    /// <summary>
    /// Teardown order: stop purchase notifications and tick first so neither reaches a
    /// half-released scene, end any open custom launch controllers, release the objects created in
    /// init, remove leftover subviews, and let the base class finish last.
    /// </summary>
    public override void preDealloc()
    {
        if (Utils.isFull())
        {
            NSNotificationCenter.defaultCenter().removeObserver(this, "STORE_PURCHASE_SUCCEEDED", null);
        }

        unschedule(new SEL("tick"));

        if (_customLaunchLevelViewController != null)
        {
            _customLaunchLevelViewController.end();
        }

        if (Utils.isFull() && _customLaunchEndlessViewController != null)
        {
            _customLaunchEndlessViewController.end();
        }

        int i;

        for (i = 0; i < 5; ++i)
        {
            _slots[i].release();
        }

        for (i = 0; i < 6; ++i)
        {
            _screens[i].release();
        }

        _frontParallax.release();
        _backParallax.release();

        _runningGuy.release();
        _runningAnimation.release();
        
        if (tempController != null)
            tempController.release();
        
        cleanup(0);

        base.preDealloc();
    }

    /// <summary>
    /// Clicks the slot named by backOption as if it were tapped and reports the back press as
    /// handled; returns false while backOption is negative, leaving the press to the caller.
    /// </summary>
    public bool backButtonPressed()
    {
        if (backOption >= 0 && _slots[backOption] != null)
        {
            _slots[backOption].callBackClickOnItem(null);
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void onEnterTransitionDidFinish()
    {
        base.onEnterTransitionDidFinish();
        // After this scene has fully entered, drops these textures from the shared cache by key so
        // their memory can be freed while the menu is shown.
        CCTextureCache.sharedTextureCache().removeTextureForKey("Content\\Default");
        CCTextureCache.sharedTextureCache().removeTextureForKey("Content\\sections@2x");
        CCTextureCache.sharedTextureCache().removeTextureForKey("Content\\coverflow@2x");
        CCTextureCache.sharedTextureCache().removeTextureForKey("Content\\blocksCredits@2x");
        CCTextureCache.sharedTextureCache().removeTextureForKey("Content\\MultiplayerSelect@2x");
        CCTextureCache.sharedTextureCache().removeTextureForKey("Content\\MultiplayerSelect2@2x");
        CCTextureCache.sharedTextureCache().removeTextureForKey("Content\\cutscene@2x");
    }

    /// <summary>
    /// Plays the click and menu swing sounds, then starts a page transition to the index held in
    /// the NSNumber.
    /// </summary>
    public void callBackTransitionToScreen(NSNumber index)
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        SoundManager.sharedManager().playSound("gs_menuOutIn.mp3");

        transitionToScreen(index.intValue());
    }

    /// <summary>
    /// Both act entry points end here: a click sound, then the Manager starts single-player levels
    /// for the act.
    /// </summary>
    public void callBackTransitionToSinglePlayerMenuWithAct(ActLevelLoaderId actId)
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        Manager.sharedManager().initSinglePlayerLevelWithAct(actId);
    }

    public void callBackTransitionToSinglePlayerAct1()
    {
        callBackTransitionToSinglePlayerMenuWithAct(ActLevelLoaderId.kAct1);
    }

    /// <summary>
    /// Act 2 gate: Lite builds do nothing, having completed act 0 unlocks it, and otherwise owning
    /// at least one unit of the chapter 2 product does; without it the act2Locked popup appears at
    /// z 198.
    /// </summary>
    public void callBackTransitionToSinglePlayerAct2()
    {
        if (Utils.isLite())
        {
            return;
        }

        if (Savegame.sharedSavegame().completedAct(0))
        {
            callBackTransitionToSinglePlayerMenuWithAct(ActLevelLoaderId.kAct2);
        }
        else
        {
            if (StoreManager.sharedStoreManager().productQuantity("com.norronor.gravityguywp7.chapter2") < 1)
            {                
                addChild(PopupDescriptionCache.popupWithDescriptionName("act2Locked",this), 198);
            }
            else
            {
				callBackTransitionToSinglePlayerMenuWithAct(ActLevelLoaderId.kAct2);
            }
        }
    }
    /// <summary>
    /// Buys the chapter 2 product only when the store is usable and returns that product; in both
    /// other cases the purchasesUnavailable popup is shown at z 198.
    /// </summary>
    public void buyAct2()
	{
		if (StoreManager.sharedStoreManager().canUseStore) 
		{
			SKProduct product = StoreManager.sharedStoreManager().getProductWithId("com.norronor.gravityguywp7.chapter2");

			if (product != null) 
			{
                StoreManager.sharedStoreManager().buy(product.productIdentifier);
			} 
			else 
			{
                addChild(PopupDescriptionCache.popupWithDescriptionName("purchasesUnavailable", this), 198);
			}
		} 
		else
		{
            addChild(PopupDescriptionCache.popupWithDescriptionName("purchasesUnavailable", this), 198);
		}
	}

    /// <summary>
    /// Clears the online flag first, then opens practice only when the practice checkpoint is 0 or
    /// more; a negative value shows playStoryFirst.
    /// </summary>
    public void callBackTransitionToPracticeMenu()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");

        Manager.sharedManager().isOnlineMultiplayer = false;

        if (Savegame.sharedSavegame().currentPracticeCheckpoint >= 0)
        {
            Manager.sharedManager().initCoverflowMenu();
        }
        else
        {
            addChild(PopupDescriptionCache.popupWithDescriptionName("playStoryFirst", this), 1000);
        }
    }

    /// <summary>
    /// Endless opens when either the practice checkpoint or the act 2 checkpoint is 0 or more, and
    /// otherwise playStoryFirstEndless is shown.
    /// </summary>
    public void callBackTransitionToEndlessMenu()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        Manager.sharedManager().isOnlineMultiplayer = false;

        if (Savegame.sharedSavegame().currentPracticeCheckpoint >= 0 || Savegame.sharedSavegame().currentCheckpointForAct((int)ActLevelLoaderId.kAct2) >= 0)
        {
            Manager.sharedManager().initEndlessLevel();
        }
        else
        {
            addChild(PopupDescriptionCache.popupWithDescriptionName("playStoryFirstEndless", this), 1000);
        }
    }

    public void callBackTransitionToMultiplayerMenu()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        Manager.sharedManager().isOnlineMultiplayer = false;
        Manager.sharedManager().initMultiPlayerMenu();
    }

    /// <summary>
    /// Opens the platform Marketplace through the XNA Guide for the first player.
    /// </summary>
    public void callbackBuyNow()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");

        NSDictionary data = NSDictionary.dictionaryWithObject("main menu", "place");

        Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);
    }

    public void callBackTransitionToCreditsMenu()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        Manager.sharedManager().initCreditsLevel();
    }

    /// <summary>
    /// Opens a fixed web address through UIApplication.
    /// </summary>
    public void callBackTransitionToMoreMenu()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        NSURL url = NSURL.URLWithString("http://www.norronor.com");
        UIApplication.sharedApplication().openURL(url);
    }

    /// <summary>
    /// Only asks for confirmation, passing this scene to the popup; the scores are cleared in
    /// resetHighscoresConfirmed.
    /// </summary>
    public void callBackResetHighscores()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");

        addChild(PopupDescriptionCache.popupWithDescriptionName("resetHighscores", this), 1000);
    }

    public void resetHighscoresConfirmed()
    {
        Score.resetHighscores();
    }

    /// <summary>
    /// Starts the outward swing: tick sees _targetScreen &gt;= 0 and raises _currentTime from 0.
    /// Calling it mid-transition restarts the swing from 0 with the new target.
    /// </summary>
    public void transitionToScreen(int multiMenuScreen)
    {
        _targetScreen = multiMenuScreen;
        _currentTime = 0;
    }

    /// <summary>
    /// Hands the option to the slot of the same index, which must be 0 to 4.
    /// </summary>
    public void bindOption(MultiMenuOption option, int index)
    {
        _slots[index].setWithOption(option);
    }

    public float calcMaxFactor()
    {
        // Peak motion factor of a transition; tick clamps each slot to 0 to this value.
        return 3.0f;  //  enough to fully rotate slots
    }

    /// <summary>
    /// Per-frame update: slot transitions run only in state 1, while the spotlight, parallax,
    /// figure and column animate in every state.
    /// </summary>
    public void tick(float delta)
    {
        // Check for the pruchase completion separatedly
        GSwitchAppDelegate.checkForPurchase(true);

        if (_state == 1)
        {
            if (_targetScreen >= 0 || _currentTime < 0)
            {
                // While a transition runs, _currentTime advances at 1.5 times real time and the
                // driving factor is _currentTime / 0.3; during the return phase both are negative.
                _currentTime += delta * 1.5f;
                float newFactor = _currentTime / MOVEMENT_TIME;

                float maxFactor = calcMaxFactor();

                // Peak reached: start the target page, clear the target and jump to -0.9, so later
                // frames count back up toward 0 while the factor falls from 3. At 60 frames per
                // second _currentTime grows by 0.025 per frame, so each phase lasts 36 frames.
                if (newFactor > maxFactor)
                {
                    _screens[_targetScreen].start();
                    _targetScreen = -1;

                    _currentTime = -MOVEMENT_TIME * maxFactor;
                }

                // Return phase done: park the clock at 1 so isTransitionning turns false and the
                // slots settle at factor 0.
                if (_targetScreen < 0 && _currentTime >= 0)
                {
                    newFactor = 0;
                    _currentTime = 1;
                }

                int i;
                for (i = 0; i < 5; ++i)
                {
                    // Each slot's factor is the driving factor's magnitude minus its lag, clamped
                    // to 0 to 3. With a magnitude of 1.5, slot 4 gets 1.5, slot 2 gets 0.9 and
                    // slot 0 gets 0.3; on the way back slot 0 reaches 0 once the magnitude falls
                    // to 1.2, and slot 4 reaches 0 last.
                    float factor = StdC.clampf(StdC.fabs(newFactor) - (4 -i) * FACTOR_OFFSET_BETWEEN_SLOTS, 0.0f, maxFactor);
                    _slots[i].setMotionFactor(factor);
                }
            }
        }

        _spotlightTimer += delta;
        // Rotation swings between -10 and 20 degrees around 5, with a period of 2π, about 6.3
        // seconds.
        _spotlight.rotation = StdC.sin(_spotlightTimer) * 15 + 5.0f;

        _frontParallax.tick(delta);
        _backParallax.tick(delta);

        if (_runningAnimation != null)
        {
            _runningAnimation.tick(delta);
            _runningGuy.setDisplayFrame(_runningAnimation.getCurrentFrame());

            _runningGuyTime += delta;
            float offset = 30 * Manager.sharedManager().configuration.yiPadToLocal;
            offset = 80 * Manager.sharedManager().configuration.yiPadToLocal;
            // The figure sways 80 layout units to either side of its start position, with a period
            // of 2π / 1.2, about 5.2 seconds.
            _runningGuy.position = NSObject.ccpAdd(_runningGuyStartPos, new CGPoint(StdC.sin(_runningGuyTime * 1.2f) * offset, 0));
        }
        
        // Catches the first frame on which the wait drops below zero: waiting was still true
        // before the decrement, so the slide is armed with 0.6 seconds.
        bool waiting = _columnWaitTime >= 0;
        _columnWaitTime -= delta;
        
        if (_columnWaitTime < 0)
        {
            if (waiting)
            {
                _columnMovementTime = 0.6f;
            }
            
            _columnMovementTime -= delta;
            // Slide progress 1 - t / 0.6 runs from 0 to 1, moving the column toward twice the
            // front parallax movement offset read this frame; at t = 0.3 it is halfway, at one
            // times that offset.
            _column.position = NSObject.ccpAdd(_columnInitialPos, NSObject.ccpMult(NSObject.ccpMult(_frontParallax.movementOffset, 2.0f), 1.0f - _columnMovementTime / 0.6f));
            
            // Slide done: draw a new wait of 1.5 to 5.5 seconds; the column keeps its last
            // position until the next slide restarts from _columnInitialPos.
            if (_columnMovementTime < 0)
            {
                _columnWaitTime = @global.CCRANDOM_0_1() * 4 + 1.5f;
            }
        }
    }

    /// <summary>
    /// Resets all five slots to white, whatever index is passed.
    /// </summary>
    public void unselectSlot(int index)
    {
        int i;

        for (i = 0; i < 5; ++i)
        {
            _slots[i].setColor(ccColor3B.ccWHITE);
        }
    }

    /// <summary>
    /// Grays only the slot at index and leaves the other slots' colours as they are; an index
    /// outside 0 to 4 changes nothing.
    /// </summary>
    public void selectSlot(int index)
    {
        for (int i = 0; i < 5; ++i)
        {
            if (i == index)
            {
                _slots[i].setColor(ccColor3B.ccGRAY);
            }
        }
    }
    
    /// <summary>
    /// Tap handler of the logo stage: switch to navigation, start page 0 and set _currentTime to
    /// -0.9, so tick swings the slots back from the peak toward rest. Disabling the item lets the
    /// full-screen tap fire only once; the logo slides up by its height and the blinking label
    /// fades out, both over 0.3 seconds.
    /// </summary>
    public void moveToNavigateState(CCMenuItem item)
    {
        _state = 1;
        _screens[0].start();
        _targetScreen = -1;
        _currentTime = -MOVEMENT_TIME * calcMaxFactor();
        item.isEnabled = false;

        _logoSprite.runAction(CCMoveBy.actionWithDuration(MOVEMENT_TIME, new CGPoint(0, _logoSprite.contentSize.height)));
        _clickHereLabel.stopAllActions();
        _clickHereLabel.runAction(CCFadeOut.actionWithDuration(MOVEMENT_TIME));
		
		showNewsFeed();
		
        SoundManager.sharedManager().playSound("gs_menuIn.mp3");
    }

    public void callbackAbsorb(CCMenuItem item)
    {

    }

    /// <summary>
    /// Defers the opening step to realOpenLeaderboards through the scheduler.
    /// </summary>
    public void openLeaderboards()
    {
        schedule(new SEL("realOpenLeaderboards"));
    }

    public void realOpenLeaderboards()
    {

    }

    /// <summary>
    /// Defers the opening step to realOpenAchievements through the scheduler.
    /// </summary>
    public void openAchievements()
    {
        schedule(new SEL("realOpenAchievements"));
    }

    public void realOpenAchievements()
    {
    }

    /// <summary>
    /// Dismisses and releases the modal controller, then restores the status bar to the director's
    /// device orientation without animation.
    /// </summary>
    public void leaderboardViewControllerDidFinish(GKLeaderboardViewController viewController)
    {
        dismissTempController();
        UIApplication.sharedApplication().setStatusBarOrientation(CCDirector.sharedDirector().deviceOrientation, /*animated:*/ false);
        NSDictionary data = NSDictionary.dictionaryWithObject("leaderboard", "location");
    }

    public void achievementViewControllerDidFinish(GKAchievementViewController viewController)
    {
        dismissTempController();
        UIApplication.sharedApplication().setStatusBarOrientation(CCDirector.sharedDirector().deviceOrientation, /*animated:*/ false);

        NSDictionary data = NSDictionary.dictionaryWithObject("achievements", "location");
    }

    /// <summary>
    /// Needs tempController to be set; it is dismissed with animation, released and then cleared.
    /// </summary>
    public void dismissTempController()
    {
        tempController.dismissModalViewControllerAnimated(true);
        tempController.release();
        tempController = null;
    }

    /// <summary>
    /// Reports idle in every case.
    /// </summary>
    public bool isIdle
    {
        get { return true; }
    }

    /// <summary>
    /// The achievements and leaderboards screens are added as children at z 1000, on top of the
    /// menu.
    /// </summary>
    public void callBackTransitionToAchievements()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        addChild(AchievementsScreen.node(), 1000);
    }

    public void callBackTransitionToLeaderboards()
    {
        SoundManager.sharedManager().playSound("gs_click.mp3");
        addChild(LeaderboardsScreen.node(), 1000);
    }

    public void callBackTransitionToGameCenterMultiplayer()
    {
    }

    public void matchmakerViewControllerWasCancelled(GKMatchmakerViewController viewController)
    {
    }

    public void matchmakerViewController(GKMatchmakerViewController viewController, NSError error)
    {
    }

    public void matchmakerViewController(GKMatchmakerViewController viewController, GKMatch match)
    {
    }

    public void match(GKMatch match, string playerID, GKPlayerConnectionState state)
    {
    }
    
    /// <summary>
    /// Reacts only to the chapter 2 product id in the notification's userInfo: it refreshes the
    /// rescue option, then starts act 2 directly.
    /// </summary>
    public void storePurchaseSucceeded(NSNotification notification)
    {
        if (NSString.isEqualToString((string)notification.userInfo().objectForKey("productId"), "com.norronor.gravityguywp7.chapter2"))
        {
            updateRescueButtonState();
            callBackTransitionToSinglePlayerMenuWithAct(ActLevelLoaderId.kAct2);
        }
    }
    
    /// <summary>
    /// Tints the rescue option, page 5 slot 1, to colour (0, 0, 0).
    /// </summary>
    public void updateRescueButtonState()
    {
        MultiMenuSingleTextOption option = (MultiMenuSingleTextOption)_screens[5].getOption(1);
        option.tintTo(new ccColor3B(0, 0,0));
    }

    /// <summary>
    /// Current promotional overlay, kept so that hidePromoScreen and hidePromoScreenComplete act on
    /// the same instance.
    /// </summary>
    PromotionalScreen _promoScreen;

    public void callBackShowPromotionalScreen()
    {
        // Creates the promotional screen without a countdown, with hidePromoScreen on this scene
        // as its later selector, and adds it at z 1000.
        _promoScreen = ObjectExtensions.autorelease<PromotionalScreen>((PromotionalScreen)new PromotionalScreen().initNoCoundownWithLaterSelector(new SEL("hidePromoScreen"), this));
        addChild(_promoScreen, 1000);
    }

    public void hidePromoScreen()
    {
        // Plays the popup's out animation first and removes the screen only in its completion
        // callback, so the overlay stays visible while it animates out.
        Utils.addPopupOutAnimation(_promoScreen, CCCallFunc.actionWithTarget(this, new SEL("hidePromoScreenComplete")));
    }

    public void hidePromoScreenComplete()
    {
        // Removes the overlay with cleanup true, which also stops its actions and scheduled
        // selectors.
        removeChild(_promoScreen, true);
    }
}
