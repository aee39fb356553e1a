/// <summary>
/// Shows a "level cleared" banner and, with score support, a time-bonus banner and a points label.
/// Each element is a coloured node plus a white copy that flashes over it. initWithScoreSupport
/// builds the sprites in one batch node and prepares retained action sequences. startWithScore sets
/// the points text and calls addAnimation, which runs those sequences. It also makes this node
/// visible after 0.3 s and hides it 1.2 s later, or 1.9 s later with score parts. preDealloc
/// releases the retained sequences and labels. The opacity interface only drives the white copies.
/// </summary>
public class CheckpointClearedAnimation : CCNode, CCRGBAProtocol
{
    /// <summary>
    /// Scale bounce: up to 1.3, back to 1, hold 0.8 s, up to 1.3 again, then down to 0.7 before the
    /// sprite hides.
    /// </summary>
    private const float MIN_SCALE = 0.7f;

    private const float MAX_SCALE = 1.3f;

    private const float SCALE_TIME = 0.1f;

    private const float WAIT_TIME = 0.8f;

    /// <summary>
    /// Delay before the banner appears and starts animating.
    /// </summary>
    private const float INITIAL_WAIT_TIME = 0.3f;

    /// <summary>
    /// Extra time the node stays shown when the time-bonus parts exist.
    /// </summary>
    private const float POINTS_WAIT_TIME = 0.7f;

    private CCSprite _levelCleared;

    /// <summary>
    /// White highlight copy that fades in and out on top of the coloured banner.
    /// </summary>
    private CCSprite _levelClearedWhite;

    private CCSprite _timeBonus;

    private CCSprite _timeBonusWhite;

    private CCBitmapFontAtlas _points;

    private CCBitmapFontAtlas _pointsWhite;

    private CCIntervalAction _action;

    private CCSequence _levelClearedWhiteAction;

    private CCSequence _levelClearedAction;

    private CCSequence _timeBonusAction;

    private CCSequence _timeBonusWhiteAction;

    private CCSequence _pointsAction;

    private CCSequence _pointsWhiteAction;

    public virtual object initWithScoreSupport(bool supportScore)
    {
        if (base.init() != null)
        {
            this._action = null;
            string path = Manager.sharedManager().bundle.pathForResource("LevelClear-1.3", "png");
            // Only the texture is loaded here; the frame names below are looked up in the shared
            // sprite frame cache.
            CCSpriteBatchNode batchNode = ObjectExtensions.autorelease<CCSpriteBatchNode>(new CCSpriteBatchNode().initWithFile(path, 2u));
            base.addChild(batchNode, -10);
            // Tracks the widest element so the whole group can be placed from the left edge.
            float maxWidth = 0f;
            CCDirector.sharedDirector().winSize();
            CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("levelclear.png");
            this._levelCleared = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
            this._levelCleared.setDisplayFrame(frame);
            // Bottom-centre anchor at the origin puts the banner just above this node's origin;
            // the time-bonus parts go below it.
            this._levelCleared.anchorPoint = new CGPoint(0.5f, 0f);
            CGPoint position = new CGPoint(0f, 0f);
            this._levelCleared.position = position;
            batchNode.addChild(this._levelCleared);
            maxWidth = StdC.fmaxf(maxWidth, this._levelCleared.contentSize.width);
            frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("levelclearWhite.png");
            this._levelClearedWhite = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
            this._levelClearedWhite.setDisplayFrame(frame);
            this._levelClearedWhite.anchorPoint = new CGPoint(this._levelCleared.anchorPoint.x, 0f);
            this._levelClearedWhite.position = position;
            batchNode.addChild(this._levelClearedWhite, 1);
            maxWidth = StdC.fmaxf(maxWidth, this._levelClearedWhite.contentSize.width);
            if (supportScore)
            {
                frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("timeBonus.png");
                this._timeBonus = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
                this._timeBonus.setDisplayFrame(frame);
                this._timeBonus.anchorPoint = new CGPoint(0.5f, 0.1f);
                // The time bonus sits one of its own heights below the origin; the points label
                // shares this point but hangs from its top edge.
                position = new CGPoint(0f, -this._timeBonus.contentSize.height);
                this._timeBonus.position = position;
                batchNode.addChild(this._timeBonus);
                maxWidth = StdC.fmaxf(maxWidth, this._timeBonus.contentSize.width);
                frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("timeBonusHL.png");
                this._timeBonusWhite = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
                this._timeBonusWhite.setDisplayFrame(frame);
                this._timeBonusWhite.anchorPoint = new CGPoint(this._timeBonus.anchorPoint.x, 0.1f);
                this._timeBonusWhite.position = position;
                batchNode.addChild(this._timeBonusWhite, 1);
                maxWidth = StdC.fmaxf(maxWidth, this._timeBonusWhite.contentSize.width);
                string fileName = Manager.sharedManager().bundle.pathForResource("stageClearedFont", "fnt");
                // Placeholder text; startWithScore replaces it with the real score.
                this._points = new CCBitmapFontAtlas().initWithString("+999999 points", fileName);
                this._points.anchorPoint = new CGPoint(this._timeBonus.anchorPoint.x, 1f);
                this._points.position = position;
                this._points.scale = 0.5f;
                base.addChild(this._points);
                fileName = Manager.sharedManager().bundle.pathForResource("stageClearedWhiteFont", "fnt");
                this._pointsWhite = new CCBitmapFontAtlas().initWithString("+999999 points", fileName);
                this._pointsWhite.anchorPoint = new CGPoint(this._timeBonus.anchorPoint.x, 1f);
                this._pointsWhite.position = position;
                this._pointsWhite.scale = 0.5f;
                base.addChild(this._pointsWhite);
            }
            else
            {
                this._timeBonus = null;
                this._timeBonusWhite = null;
                this._points = null;
                this._pointsWhite = null;
            }
            // Kept hidden until startCallback runs.
            base.visible = false;
            CGSize winSize = CCDirector.sharedDirector().winSize();
            // Example: a widest element of 300 puts the node at x 30 + 180 = 210, a quarter of the
            // screen height up.
            base.position = new CGPoint(30f + maxWidth * 0.6f, winSize.height * 0.25f);
            this._levelClearedWhiteAction = null;
            this._levelClearedAction = null;
            this._timeBonusAction = null;
            this._timeBonusWhiteAction = null;
            this._pointsAction = null;
            this._pointsWhiteAction = null;
            // Template lasting 0.1 + 0.1 + 0.8 + 0.1 + 0.1 = 1.2 s; hideCallback then receives the
            // sprite that ran it.
            CCScaleTo scaleUp = CCScaleTo.actionWithDuration(SCALE_TIME, MAX_SCALE);
            CCIntervalAction scaleSequence = CCSequence.actions(scaleUp, new object[]
			{
				CCScaleTo.actionWithDuration(SCALE_TIME, 1f),
				CCDelayTime.actionWithDuration(WAIT_TIME),
				CCScaleTo.actionWithDuration(SCALE_TIME, MAX_SCALE),
				CCScaleTo.actionWithDuration(SCALE_TIME, MIN_SCALE),
				CCCallFuncN.actionWithTarget(this, new SEL("hideCallback")),
				null
			});
            // Template flash: 0.1 s fade in, 0.3 s fade out.
            CCFadeIn fadeIn = CCFadeIn.actionWithDuration(0.1f);
            CCIntervalAction fadeSequence = CCSequence.actions(fadeIn, new object[]
			{
				CCFadeOut.actionWithDuration(0.3f),
				null
			});
            // Each sequence gets its own copy of the templates, because one action instance drives
            // only one target. The white banner waits 0.3 s, then scales and flashes at the same
            // time.
            this._levelClearedWhiteAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
			{
				CCSpawn.actions(ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())), new object[]
				{
					ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(fadeSequence, base.zone())),
					null
				}),
				null
			}));
            // The coloured banner waits 0.3 s, plays the sound, then runs the same scale bounce so
            // it stays in step with its white copy.
            this._levelClearedAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
			{
				CCCallFunc.actionWithTarget(this, new SEL("playLevelClearedSound")),
				ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())),
				null
			}));
            if (this._timeBonusWhite != null)
            {
                // The time-bonus parts start at 1 s. CCShow reveals them because addAnimation
                // hides them first.
                this._timeBonusWhiteAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(1f), new object[]
				{
					CCSpawn.actions(CCShow.action(), new object[]
					{
						ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())),
						ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(fadeSequence, base.zone())),
						null
					}),
					null
				}));
                // The sound plays a second time as the time bonus appears.
                this._timeBonusAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(1f), new object[]
				{
					CCCallFunc.actionWithTarget(this, new SEL("playLevelClearedSound")),
					CCShow.action(),
					ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())),
					null
				}));
                // The points labels are only revealed and flashed, with no scaling; they stay up
                // until the whole node is hidden.
                this._pointsWhiteAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(1f), new object[]
				{
					CCSpawn.actions(CCShow.action(), new object[]
					{
						ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(fadeSequence, base.zone())),
						null
					}),
					null
				}));
                this._pointsAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(1f), new object[]
				{
					CCShow.action(),
					null
				}));
            }
        }
        return this;
    }

    /// <summary>
    /// The labels were made with init rather than autoreleased, so they are released here along
    /// with the retained sequences. Each field is nulled after release.
    /// </summary>
    public void preDealloc()
    {
        ObjectExtensions.release<CCIntervalAction>(this._action);
        ObjectExtensions.release<CCSequence>(this._levelClearedWhiteAction);
        this._levelClearedWhiteAction = null;
        ObjectExtensions.release<CCSequence>(this._levelClearedAction);
        this._levelClearedAction = null;
        ObjectExtensions.release<CCSequence>(this._timeBonusAction);
        this._timeBonusAction = null;
        ObjectExtensions.release<CCSequence>(this._timeBonusWhiteAction);
        this._timeBonusWhiteAction = null;
        ObjectExtensions.release<CCSequence>(this._pointsAction);
        this._pointsAction = null;
        ObjectExtensions.release<CCSequence>(this._pointsWhiteAction);
        this._pointsWhiteAction = null;
        ObjectExtensions.release<CCBitmapFontAtlas>(this._points);
        this._points = null;
        ObjectExtensions.release<CCBitmapFontAtlas>(this._pointsWhite);
        this._pointsWhite = null;
        this._action = null;
        this._points = null;
        this._pointsWhite = null;
    }

    public override void dealloc()
    {
        this.preDealloc();
        base.dealloc();
    }

    public void addAnimation(CCNode node)
    {
        // Stops any earlier show/hide sequence running on this node before a new one is scheduled.
        base.stopAllActions();
        this._levelCleared.visible = true;
        this._levelClearedWhite.visible = true;
        // Starts transparent so the fade-in begins from zero.
        this._levelClearedWhite.opacity = 0;
        this._levelClearedWhite.runAction(this._levelClearedWhiteAction);
        this._levelCleared.runAction(this._levelClearedAction);
        // 1.2 s matches the scale bounce; with score parts the extra 0.7 s covers the time bonus,
        // which runs from 1 s to 2.2 s.
        float time = 1.2f;
        if (this._timeBonusWhite != null)
        {
            this._timeBonusWhite.runAction(this._timeBonusWhiteAction);
            this._timeBonus.runAction(this._timeBonusAction);
            this._pointsWhite.runAction(this._pointsWhiteAction);
            this._points.runAction(this._pointsAction);
            // Hidden now and revealed by their own CCShow steps after the 1 s delay.
            this._timeBonusWhite.visible = false;
            this._timeBonusWhite.opacity = 0;
            this._timeBonus.visible = false;
            this._pointsWhite.visible = false;
            this._pointsWhite.opacity = 0;
            this._points.visible = false;
            time += POINTS_WAIT_TIME;
        }
        // The node that receives the show/hide sequence: 0.3 s wait, startCallback, wait time,
        // then hide.
        node.runAction(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
		{
			CCCallFunc.actionWithTarget(this, new SEL("startCallback")),
			CCDelayTime.actionWithDuration(time),
			CCHide.action(),
			null
		}));
    }

    public void startWithScore(int score)
    {
        // For example, a score of 1500 gives "+1500 points"; the text is only used when the score
        // parts exist.
        string pointsText = NSString.stringWithFormat("+%d points", new object[]
		{
			score
		});
        if (this._timeBonusWhite != null)
        {
            this._points.setString(pointsText);
            this._pointsWhite.setString(pointsText);
        }
        this.addAnimation(this);
    }

    public void hideCallback(CCNode node)
    {
        node.visible = false;
    }

    public void playLevelClearedSound()
    {
        SoundManager.sharedManager().playSound("gs_levelClearedHalf.mp3");
    }

    public void startCallback()
    {
        base.visible = true;
    }

    /// <summary>
    /// Colour changes are ignored, and the reported colour is always white.
    /// </summary>
    public void setColor(ccColor3B color)
    {
    }

    public ccColor3B color
    {
        get
        {
            return ccColor3B.ccWHITE;
        }
    }

    public byte opacity
    {
        get
        {
            // Opacity is reported from the white points label.
            return this._pointsWhite.opacity;
        }
    }

    public void setOpacity(byte opacity)
    {
        // Zero opacity hides both white copies; any other value shows them and applies the
        // opacity.
        bool visible = !(opacity == 0);
        this._pointsWhite.visible = visible;
        this._levelClearedWhite.visible = visible;
        this._pointsWhite.setOpacity(opacity);
        this._levelClearedWhite.setOpacity(opacity);
    }
}
