/// <summary>
/// Builds the end-of-run popup for endless mode: a frame, a title, MENU and PLAY AGAIN buttons, and
/// the highest-score and your-score label/value pairs, laid out in iPad units scaled by
/// iPadToLocal. init starts the scene at scale 0 with input off, posts "gamePause" and runs a
/// pop-in animation that calls fadeInComplete. fadeInComplete turns input on and pulses the labels,
/// and pulses the values too when the current score equals the saved high score. The button
/// handlers check _acceptInput, and restarting runs a pop-out that ends in restart, which removes
/// the scene.
/// </summary>
public class EndlessEndLevelScreen : CCScene
{
    private const int SECOND_LAYER_DEPTH = 1;
    private const string _MENU_FONT_NAME = "Marker Felt";
    private const float START_DELAY = 0.5f;
    private const float SCALE_IN = 0.1f;
    private const float SCALE_OUT = 0.4f;

    private static float IPADTOLOCAL
    {
        get
        {
            return (Manager.sharedManager()).configuration.iPadToLocal;
        }
    }

    private CCMenu _menu;
    private bool _acceptInput;

    /// <summary>
    /// Places a frame centred across the window, with its top edge at pos.y because of the (0.5, 1)
    /// anchor. It returns the size requestSize settles on after rounding to the closest size it
    /// supports, and init does not use that value.
    /// </summary>
    public CGSize createFrame(CGPoint pos, CGSize size)
    {
        CGSize winSize = (CCDirector.sharedDirector()).winSize();
        // The width is cast to int before halving, so only pos.y is truncated after scaling.
        CGPoint framePos = new CGPoint((int)winSize.width * 0.5f,
            (int)pos.y);
        FramedSprite frame = null;
        frame = FramedSpriteCache.framedSpriteWithName(
            "FramedSprite1Desc");
        this.addChild(frame, 0);
        frame.anchorPoint = new CGPoint(0.5f, 1f);
        CGSize realSize = frame.requestSize(size,
            kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
        frame.position = framePos;

        return realSize;
    }

    /// <summary>
    /// Type 1 makes PLAY AGAIN wired to restartButtonClick; any other type makes MENU wired to
    /// endButtonClick.
    /// </summary>
    public void createButton(CGPoint pos, CGSize size, int type)
    {
        CGSize winSize = (CCDirector.sharedDirector()).winSize();
        // Adds (width − 1.5 × height) / 2, half the width beyond a 3:2 window, to keep the layout
        // centred. On an 800×480 window this is (800 − 720) / 2 = 40.
        CGPoint buttonPos = new CGPoint(
            (int)(pos.x + (winSize.width / winSize.height
            - 1.5f) * winSize.height * 0.5f), (int)pos.y);
        SEL buttonSelector = new SEL("endButtonClick");
        string text = NSObject.NSLocalizedString("MENU",
            "Endless end level screen");
        float fontSize = 45 * EndlessEndLevelScreen.IPADTOLOCAL;

        if (type == 1)
        {
            buttonSelector = new SEL("restartButtonClick");
            text = NSObject.NSLocalizedString("PLAY AGAIN",
                "Endless end level screen");
            fontSize = 38 * EndlessEndLevelScreen.IPADTOLOCAL;
        }

        FramedSpriteButton sprite = FramedSpriteButton.framedSpriteButton(
            "FramedSpriteButton1Desc", "FramedSpriteButton1_ONDesc", this,
            buttonSelector);
        sprite.position = buttonPos;
        sprite.contentSize = size;
        this.addChild(sprite, 1);

        // The label box is as wide as the button and one font size tall.
        CCLabel label = CCLabel.labelWithString(text,
            new CGSize(sprite.contentSize.width, fontSize), 0,
            "defaultFont", fontSize);

        // Shifts the text left by 8% of the button width and down by 35% of its height.
        sprite.setText(label, new CGPoint(-sprite.contentSize.width * 0.08f,
            -sprite.contentSize.height * 0.35f));

        // Only the menu item joins _menu; the framed sprite is drawn as a direct child of the
        // scene.
        this._menu.addChild(sprite.menuItem);
    }

    /// <summary>
    /// Writes the caption of a label/value pair. Its anchor (1, 0.5) makes the text end at pos,
    /// while createValue starts its number at a slightly larger x, leaving a gap between them.
    /// </summary>
    public void createLabel(CGPoint pos, CGSize size, int type)
    {
        CGSize winSize = (CCDirector.sharedDirector()).winSize();
        CGPoint labelPos = new CGPoint(
            (int)(pos.x + (winSize.width / winSize.height
            - 1.5f) * winSize.height * 0.5f), (int)pos.y);
        string text = NSObject.NSLocalizedString("Highest Score:",
            "Endless end level screen");
        float fontSize = 35f * EndlessEndLevelScreen.IPADTOLOCAL;
        ccColor3B color = ccColor3B.ccWHITE;

        // Type 3 is the current-score caption: larger, cyan, and 85% size in Portuguese.
        if (type == 3)
        {
            text = NSObject.NSLocalizedString("Your Score:",
                "Endless end level screen");
            fontSize = 45f * EndlessEndLevelScreen.IPADTOLOCAL;
            if (NSBundle.CurrentLanguage == "pt")
            {
                fontSize *= 0.85f;
            }
            color = new ccColor3B(153, 251, 255);
        }

        CCLabel numLabel = CCLabel.labelWithString(text, size, 1,
            "defaultFont", fontSize);
        // Captions get tag type + 1, so types 1 and 3 become tags 2 and 4, while createValue uses
        // tags 1 and 3. fadeInComplete relies on this numbering.
        numLabel.tag = type + 1;
        numLabel.position = labelPos;
        numLabel.anchorPoint = new CGPoint(1, 0.5f);
        numLabel.color = color;
        this.addChild(numLabel, 1);
    }

    /// <summary>
    /// Shows the saved highest endless score, or the controller's current score for type 3,
    /// left-aligned at pos through the (0, 0.5) anchor.
    /// </summary>
    public void createValue(CGPoint pos, CGSize size, int type)
    {
        CGSize winSize = (CCDirector.sharedDirector()).winSize();
        CGPoint labelPos = new CGPoint(
            (int)(pos.x + (winSize.width / winSize.height
            - 1.5f) * winSize.height * 0.5f), (int)pos.y);
        string text = (NSNumber.numberWithInt(
            Savegame.sharedSavegame().highestEndlessScore)).stringValue();
        float fontSize = 35 * EndlessEndLevelScreen.IPADTOLOCAL;
        ccColor3B color = ccColor3B.ccWHITE;

        if (type == 3)
        {
            text = (NSNumber.numberWithInt(
                Manager.sharedManager().controller.endlessScore
                .currentScore)).stringValue();
            fontSize = 45 * EndlessEndLevelScreen.IPADTOLOCAL;
            color = new ccColor3B(153, 251, 255);
        }

        CCLabel numLabel = CCLabel.labelWithString(text, size, -1,
            "defaultFont", fontSize);
        numLabel.tag = type;
        numLabel.position = labelPos;
        numLabel.anchorPoint = new CGPoint(0, 0.5f);
        numLabel.color = color;
        this.addChild(numLabel, 1);
    }

    public void createTitle(CGPoint pos, CGSize size)
    {
        CGSize winSize = (CCDirector.sharedDirector()).winSize();
        // Centres the title across the window, with its vertical centre half its height below
        // pos.y. pos.x is not used.
        CGPoint titlePos = new CGPoint(winSize.width * 0.5f, (int)(pos.y
            - (size.height * 0.5f)));
        FramedSprite title = null;
        title = FramedSpriteCache.framedSpriteWithName(
            "FramedSprite_titleDesc");
        this.addChild(title, 1);
        title.anchorPoint = new CGPoint(0.5f, 0.5f);
        title.position = titlePos;

        title.requestSize(size,
            kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);

        CCLabel titleLabel = CCLabel.labelWithString(NSObject.NSLocalizedString(
            "Your Score", "Endless end level screen"), "defaultFont",
            30f * EndlessEndLevelScreen.IPADTOLOCAL);
        // Zero is the title's own origin, because the label is added as the title's child.
        titleLabel.position = CGPoint.Zero;
        titleLabel.anchorPoint = new CGPoint(0.5f, 0.5f);

        title.addChild(titleLabel, 2);
    }

    private static float _MENU_FONT_SIZE
    {
        get
        {
            return 24f * Manager.sharedManager().configuration
                .positionScaleFactor;
        }
    }

    public override object init()
    {
        if (base.init() != null)
        {
            CGSize s = CCDirector.sharedDirector().winSize();

            // The menu holds the invisible full-window item and every button's menu item, and sits
            // above the rest of the popup at z 10.
            this._menu = CCMenu.menuWithItems(null, new object[0]);
            this.addChild(_menu, 10);

            // An item sized to the whole window and not drawn (drawArea false), placed at z 1000
            // in the menu.
            AbsorbMenuItem absorbMenuItem = ((AbsorbMenuItem)
                new AbsorbMenuItem().init());
            this._menu.addChild(absorbMenuItem, 1000);
            absorbMenuItem.setRect(CGPoint.Zero, s);
            absorbMenuItem.drawArea = false;
            float positionScale = EndlessEndLevelScreen.IPADTOLOCAL;
            float frameXStretch = 0f;

            // Widens the frame on both sides for longer translations and moves the MENU button
            // left by the same amount. For "de" at scale 1 the frame becomes 791.6 + 160 = 951.6
            // wide.
            if (NSBundle.CurrentLanguage == "de"
                || NSBundle.CurrentLanguage == "es")
            {
                frameXStretch = 80 * positionScale;
            }
            else if (NSBundle.CurrentLanguage == "it")
            {
                frameXStretch = 30 * positionScale;
            }
            else if (NSBundle.CurrentLanguage == "pt")
            {
                frameXStretch = 50 * positionScale;
            }

            this.createFrame(new CGPoint(501.75f * positionScale,
                576.05f * positionScale), new CGSize(791.6f * positionScale
                + frameXStretch * 2, 332.95f * positionScale));
            this.createButton(new CGPoint(291.2f * positionScale
                - frameXStretch, 329.1f * positionScale), new CGSize(
                269.95f * positionScale, 84f * positionScale), 0);
            this.createButton(new CGPoint(655.75f * positionScale,
                330.1f * positionScale), new CGSize(414f * positionScale,
                84f * positionScale), 1);
            this.createLabel(new CGPoint(623.75f * positionScale,
                496f * positionScale), new CGSize(402.7f
                * positionScale, 39f * positionScale), 1);
            this.createLabel(new CGPoint(624.75f * positionScale,
                436f * positionScale), new CGSize(504f
                * positionScale, 49f * positionScale), 3);
            this.createValue(new CGPoint(653.95f * positionScale,
                495.45f * positionScale), new CGSize(182.1f * positionScale,
                39f * positionScale), 1);
            this.createValue(new CGPoint(653.95f * positionScale,
                436f * positionScale), new CGSize(233f * positionScale,
                49f * positionScale), 3);

            this.createTitle(new CGPoint(234.8f * positionScale,
                595f * positionScale), new CGSize(529f * positionScale,
                43f * positionScale));

            // The pop-in action ends by calling fadeInComplete, which is the only place
            // _acceptInput becomes true after init.
            Utils.addPopupInAnimation(this, CCCallFunc.actionWithTarget(
                this, new SEL("fadeInComplete")));
            this.scale = 0;
            this._acceptInput = false;
            // Paired with the "gameUnpause" that dealloc posts.
            NSNotificationCenter.defaultCenter().postNotificationName(
                "gamePause", this);
        }
        return this;
    }

    public override void dealloc()
    {
        NSNotificationCenter.defaultCenter().postNotificationName(
            "gameUnpause", this);
        base.dealloc();
    }

    /// <summary>
    /// Starts 0.5 s after pop-in. The nodes with tags 3 and 4 (current-score value and "Your
    /// Score:" caption) scale to 1.1 over 0.1 s, then back to 1 over 0.4 s, ending at 1.0 s. Only
    /// the first sequence plays the sound, so it plays once for the pair.
    /// </summary>
    public void fadeInComplete()
    {
        this._acceptInput = true;
        SoundManager.sharedManager().playSound("gs_win.mp3");
        CCNode highestScore = this.getChildByTag(3);
        CCNode yourScore = this.getChildByTag(4);
        highestScore.runAction(CCSequence.actions(
            CCDelayTime.actionWithDuration(0.5f),
            CCCallFunc.actionWithTarget(this, new SEL(
            "playLevelClearedSound")), CCScaleTo.actionWithDuration(
            EndlessEndLevelScreen.SCALE_IN, 1.1f), CCScaleTo.actionWithDuration(
            EndlessEndLevelScreen.SCALE_OUT, 1), null));
        yourScore.runAction(CCSequence.actions(
            CCDelayTime.actionWithDuration(0.5f),
            CCScaleTo.actionWithDuration(EndlessEndLevelScreen.SCALE_IN, 1.1f),
            CCScaleTo.actionWithDuration(EndlessEndLevelScreen.SCALE_OUT, 1),
            null));

        // On a new high score, the nodes with tags 1 and 2 (highest-score value and caption) pulse
        // to 1.15 at 1.1 s, after the first pulse has finished.
        if (Savegame.sharedSavegame().highestEndlessScore
            == Manager.sharedManager().controller.endlessScore.currentScore)
        {
            CCNode highestScoreValue = this.getChildByTag(1);
            CCNode yourScoreValue = this.getChildByTag(2);

            highestScoreValue.runAction(CCSequence.actions(
                CCDelayTime.actionWithDuration(1.1f),
                CCCallFunc.actionWithTarget(this, new SEL(
                "playLevelClearedSound")), CCScaleTo.actionWithDuration(
                EndlessEndLevelScreen.SCALE_IN, 1.15f), CCScaleTo
                .actionWithDuration(EndlessEndLevelScreen.SCALE_OUT, 1), null));
            yourScoreValue.runAction(CCSequence.actions(
                CCDelayTime.actionWithDuration(1.1f),
                CCScaleTo.actionWithDuration(EndlessEndLevelScreen.SCALE_IN,
                1.15f), CCScaleTo.actionWithDuration(EndlessEndLevelScreen
                .SCALE_OUT, 1), null));
        }
    }

    /// <summary>
    /// Ignored until the pop-in has finished; it leaves for the menu at once, with no pop-out.
    /// </summary>
    public void endButtonClick(CCMenuItem item)
    {
        if (this._acceptInput)
        {
            SoundManager.sharedManager().playSound("gs_click.mp3");
            Manager.sharedManager().returnToMenu();
        }
    }

    /// <summary>
    /// Leaves for the menu with no input check and no sound.
    /// </summary>
    public void end()
    {
        Manager.sharedManager().returnToMenu();
    }

    /// <summary>
    /// Starts the game restart at once, while the pop-out plays and then calls restart. Clearing
    /// _acceptInput makes further taps do nothing.
    /// </summary>
    public void restartButtonClick(CCMenuItem item)
    {
        if (this._acceptInput)
        {
            SoundManager.sharedManager().playSound("gs_click.mp3");
            Utils.addPopupOutAnimation(this, CCCallFunc.actionWithTarget(
                this, new SEL("restart")));
            Manager.sharedManager().controller.restartGame();
            this._acceptInput = false;
        }
    }

    public void selfDestroy()
    {
        // Removes the scene from its parent with cleanup set to true.
        this.parent.removeChild(this, true);
    }

    /// <summary>
    /// Called at the end of the pop-out; tells the endless loader the screen is closed before
    /// removing the scene.
    /// </summary>
    public void restart()
    {
        ((EndlessLevelLoader)Manager.sharedManager().controller.loader)
            .notifyEndlessScreenClosed();
        this.selfDestroy();
    }

    public void playLevelClearedSound()
    {
        SoundManager.sharedManager().playSound("gs_levelClearedHalf.mp3");
    }

    /// <summary>
    /// The cast throws InvalidCastException if the controller's loader is not an
    /// EndlessLevelLoader.
    /// </summary>
    public void saveRun(CCMenuItem item)
    {
        ((EndlessLevelLoader)Manager.sharedManager().controller.loader)
            .saveLevel();
    }
}
