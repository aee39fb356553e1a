/*
 * Builds a modal pause scene: a background frame, a title and two or three buttons, all laid out
 * in iPad coordinates scaled by iPadToLocal. init posts "gamePause" and dealloc posts
 * "gameUnpause". A full-screen AbsorbMenuItem sits in the same menu as the buttons. Input stays
 * off until fadeInComplete runs, and each resume or restart path turns it off again before a
 * popup-out action. That action later calls cont or restart, which act on the game controller and
 * remove the scene.
 */
using cocos2d;

public class PauseScreen : CCScene
{
    const int SECOND_LAYER_DEPTH = 2;
    private CCMenu _menu;
    private bool _acceptInput;

    /// <summary>
    /// Scale factor from the layout numbers below, which are iPad values, to the current screen.
    /// </summary>
    private static float IPADTOLOCAL
    {
        get { return Manager.sharedManager().configuration.iPadToLocal; }
    }

    public CGSize createFrame(CGPoint pos, CGSize size)
    {
        CGSize wSize = CCDirector.sharedDirector().winSize();

        // Only pos.y is used: the frame's top edge sits at that height and the frame is centred
        // horizontally.
        CGPoint position = new CGPoint((int)wSize.width*0.5f, (int)pos.y);

        FramedSprite frame = null;
        frame = FramedSpriteCache.framedSpriteWithName("FramedSprite1Desc");
        this.addChild(frame,0);

        frame.anchorPoint = new CGPoint(0.5f, 1.0f);

        // Returns the size the framed sprite settles on after rounding to its nearest allowed
        // size, which can differ from the size requested.
        CGSize fSize = frame.requestSize(size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);

        frame.position = position;

        return fSize;
    }

    public void createButton(CGPoint pos, CGSize size, int type)
    {
        CGSize wSize = CCDirector.sharedDirector().winSize();
        // Layout x values assume a 3:2 screen and shift by half of any extra width. Example:
        // 800x480 has ratio 1.667, so (0.1667)*240 moves the button about 40 units right.
        CGPoint position = new CGPoint((int)(pos.x + (wSize.width/wSize.height-1.5f)*wSize.height/2), (int)pos.y);

        SEL action = new SEL("endButtonClick");
        string s = NSObject.NSLocalizedString("MENU", "Pause screen");

        // Type 1 is Resume, type 2 is Restart, and any other value, including 0, gives the Menu
        // button.
        if(type == 1)
        {
            action = new SEL("continueButtonClick");
            s = NSObject.NSLocalizedString("RESUME", "Pause screen");
        }
        else if(type == 2)
        {
            action = new SEL("restartButtonClick");
            s = NSObject.NSLocalizedString("RESTART", "Pause screen");
        }

        FramedSpriteButton button = FramedSpriteButton.framedSpriteButton("FramedSpriteButton1Desc",
                                                                      "FramedSpriteButton1_ONDesc",
                                                                      this,
                                                                      action);
        button.position = position;

        button.contentSize = size;
        
        // The button is drawn as a child of the scene, but touches reach it only through its
        // menuItem, which is added to _menu below.
        this.addChild(button, SECOND_LAYER_DEPTH);
        float fontSize = 45 * IPADTOLOCAL;
        CCLabel l = CCLabel.labelWithString(s, new CGSize(button.contentSize.width, fontSize), 0, "defaultFont", fontSize);
        button.setText(l, new CGPoint(-button.contentSize.width*0.08f, -button.contentSize.height*0.35f));

        _menu.addChild(button.menuItem);
    }

    public void createTitle(CGPoint pos, CGSize size)
    {
        CGSize wSize = CCDirector.sharedDirector().winSize();

        // The title is centred horizontally; pos.y marks its top, so its centre sits half a height
        // below.
        CGPoint position = new CGPoint(wSize.width*0.5f, (int)(pos.y-size.height*0.5f));

        FramedSprite title = null;
        title = FramedSpriteCache.framedSpriteWithName("FramedSprite_titleDesc");
        this.addChild(title, SECOND_LAYER_DEPTH);

        title.anchorPoint = new CGPoint(0.5f,0.5f);
        title.position = position;

        title.requestSize(size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);

        CCLabel label = CCLabel.labelWithString(NSObject.NSLocalizedString("GAME PAUSED", "Pause screen"), "defaultFont", 30 * IPADTOLOCAL);
        label.position = CGPoint.Zero;
        label.anchorPoint = new CGPoint(0.5f, 0.5f);
        title.addChild(label, 3);
    }

    public override object init()
    {
        object ret = this;
        if (base.init() != null)
        {
            CGSize wSize = CCDirector.sharedDirector().winSize();
            int currentAct = Manager.sharedManager().controller.currentAct;
            bool currentActHasMedals = Savegame.sharedSavegame().completedAct(currentAct);

            // Restart is offered in endless mode, or in normal mode once the current act has been
            // completed.
            bool createRestartButton = Manager.sharedManager().controller.gameMode == GameMode.kNormalMode && currentActHasMedals;
            createRestartButton = createRestartButton || Manager.sharedManager().controller.gameMode == GameMode.kEndlessMode;

            _menu = CCMenu.menuWithItems(null);
            this.addChild(_menu, 10);

            // Covers the whole window without drawing, at z 1000 inside the menu.
            AbsorbMenuItem abs = (AbsorbMenuItem)new AbsorbMenuItem().init();

            _menu.addChild(abs, 1000);
            abs.setRect(CGPoint.Zero, wSize);
            abs.drawArea = false;

            float iPadToLocal = IPADTOLOCAL;
            float localPosCorr = 0;

            if(createRestartButton)
            {
                createFrame(new CGPoint(501.75f*iPadToLocal, 576.05f*iPadToLocal+localPosCorr), new CGSize(635.6f*iPadToLocal, 515.95f*iPadToLocal));
            }
            else
            {
                // Without the restart row the frame is shorter (361 rather than 515.95 units) and
                // every element moves down 45 scaled units.
                localPosCorr = 0-45f*iPadToLocal;
                createFrame(new CGPoint(501.75f*iPadToLocal, 576.05f*iPadToLocal+localPosCorr), new CGSize(635.6f*iPadToLocal, 361*iPadToLocal));
            }

            createButton(new CGPoint(499.9f*iPadToLocal, 451.05f*iPadToLocal+localPosCorr), new CGSize(422.95f*iPadToLocal, 98*iPadToLocal),0);
            createButton(new CGPoint(499.9f*iPadToLocal, 328.05f*iPadToLocal+localPosCorr), new CGSize(422.95f*iPadToLocal, 98*iPadToLocal),1);

            if(createRestartButton)
            {
                createButton(new CGPoint(499.9f*iPadToLocal, 158.05f*iPadToLocal+localPosCorr), new CGSize(422.95f*iPadToLocal, 98*iPadToLocal),2);
            }

            createTitle(new CGPoint(234.8f*iPadToLocal, 595f*iPadToLocal+localPosCorr), new CGSize(529f*iPadToLocal, 43f*iPadToLocal));

            Utils.addPopupInAnimation(this, CCCallFunc.actionWithTarget(this, new SEL("fadeInComplete")));

            // The scene starts at scale 0, and input stays off until the fadeInComplete callback
            // given to addPopupInAnimation runs.
            scale = 0;

            _acceptInput = false;

            NSNotificationCenter.defaultCenter().postNotificationName("gamePause", this);
        }

        return ret;
    }

    public override void dealloc()
    {
        NSNotificationCenter.defaultCenter().postNotificationName("gameUnpause", this);
        base.dealloc();
    }

    public void fadeInComplete()
    {
        _acceptInput = true;
    }

    public void endButtonClick(CCMenuItem item)
    {
        if(_acceptInput)
        {
            SoundManager.sharedManager().playSound("gs_click.mp3", false);
            // Resets the sound pitch multiplier to normal before leaving the game.
            SoundManager.sharedManager().pitchChanger = 1.0f;

            if(Manager.sharedManager().controller.gameMode != GameMode.kCreditsMode)
            {
                // Normal mode warns about losing progress and other modes use a plain leave
                // prompt; credits skip the prompt and return straight to the menu.
                string resDesc = Manager.sharedManager().controller.gameMode == GameMode.kNormalMode ? "leaveCurrentGameProgress" : "leaveCurrentGame";

                this.addChild(PopupDescriptionCache.popupWithDescriptionName(resDesc, this), 1000);
            }
            else
            {
                Manager.sharedManager().returnToMenu();
            }
        }
    }

    public void end()
    {
        Manager.sharedManager().returnToMenu();
    }

    public void continueButtonClick(CCMenuItem item)
    {
        if(_acceptInput)
        {
            SoundManager.sharedManager().playSound("gs_click.mp3", false);
            Utils.addPopupOutAnimation(this, CCCallFunc.actionWithTarget(this, new SEL("cont")));

            // Turned off so that repeated taps cannot start a second popup-out while the first one
            // runs.
            _acceptInput = false;
        }
    }

    public void restartControllerConfirmed()
    {
        Utils.addPopupOutAnimation(this, CCCallFunc.actionWithTarget(this, new SEL("restart")));
        // The game restarts at once. The controller is unpaused only when the popup-out action
        // later calls restart.
        Manager.sharedManager().controller.restartGame();

        _acceptInput = false;
    }

    public void restartButtonClick(CCMenuItem item)
    {
        if(_acceptInput)
        {
            SoundManager.sharedManager().playSound("gs_click.mp3", false);
            bool hasShownRestartPopup = false;
            hasShownRestartPopup = true;

            if(Manager.sharedManager().controller.gameMode == GameMode.kEndlessMode && !hasShownRestartPopup)
            {
                restartControllerConfirmed();
            }
            else
            {
                this.addChild(PopupDescriptionCache.popupWithDescriptionName("restartController", this), 1000);
            }
        }
    }

    public void selfDestroy()
    {
        parent.removeChild(this, true);
    }

    public void cont()
    {
        // The countdown is added to the controller at this scene's z-order and calls unpauseGame
        // on the controller when it ends; the pause scene removes itself right away.
        Countdown321Object cont = Countdown321Object.countdownWithTarget(Manager.sharedManager().controller, new SEL("unpauseGame"));

        Manager.sharedManager().controller.addChild(cont, zOrder);
        selfDestroy();
    }

    public void restart()
    {
        Manager.sharedManager().controller.unpauseGame();
        selfDestroy();
    }
}
