/// <summary>
/// Shows a single "new highscore" banner: a coloured sprite with a white copy that flashes over it.
/// init loads both sprites into one batch node and builds two retained action sequences. start
/// calls addAnimation, which runs those sequences and makes this node visible after 0.3 s and hides
/// it 1.2 s later. preDealloc releases the retained sequences, and the opacity interface drives
/// only the white copy.
/// </summary>
public class NewHighscoreAnimation : CCNode, CCRGBAProtocol
{
    /// <summary>
    /// Same bounce as the level-cleared banner: up to 1.3, back to 1, hold 0.8 s, up to 1.3, then
    /// down to 0.7 before the sprite hides.
    /// </summary>
    private const float MIN_SCALE = 0.7f;

    private const float MAX_SCALE = 1.3f;

    private const float SCALE_TIME = 0.1f;

    private const float WAIT_TIME = 0.8f;

    private const float INITIAL_WAIT_TIME = 0.3f;

    private const float POINTS_WAIT_TIME = 0.7f;

    private CCSprite _levelCleared;

    private CCSprite _levelClearedWhite;

    private CCIntervalAction _action;

    private CCSequence _levelClearedWhiteAction;

    private CCSequence _levelClearedAction;

    public override object init()
    {
        if (base.init() != null)
        {
            this._action = null;
            string path = Manager.sharedManager().bundle.pathForResource("endless", "png");
            CCSpriteBatchNode batchNode = ObjectExtensions.autorelease<CCSpriteBatchNode>(new CCSpriteBatchNode().initWithFile(path, 2u));
            base.addChild(batchNode, -10);
            CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("newEndlessHighscore.png");
            this._levelCleared = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
            this._levelCleared.setDisplayFrame(frame);
            // Centre anchor, so the banner is centred on this node's origin.
            this._levelCleared.anchorPoint = new CGPoint(0.5f, 0.5f);
            CGPoint position = CGPoint.Zero;
            this._levelCleared.position = position;
            batchNode.addChild(this._levelCleared);
            frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("newEndlessHighscoreHL.png");
            this._levelClearedWhite = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
            this._levelClearedWhite.setDisplayFrame(frame);
            this._levelClearedWhite.anchorPoint = new CGPoint(0.5f, 0.5f);
            this._levelClearedWhite.position = position;
            batchNode.addChild(this._levelClearedWhite, 1);
            base.visible = false;
            CGSize winSize = CCDirector.sharedDirector().winSize();
            // Example: a banner 300 wide places the node at x 210, a quarter of the screen height
            // up.
            base.position = new CGPoint(30f + this._levelCleared.contentSize.width * 0.6f, winSize.height * 0.25f);
            this._levelClearedWhiteAction = null;
            this._levelClearedAction = null;
            CCScaleTo scaleUp = CCScaleTo.actionWithDuration(SCALE_TIME, MAX_SCALE);
            // Template lasting 1.2 s in total, ending with hideCallback on the sprite that ran it.
            CCIntervalAction scaleSequence = CCSequence.actions(scaleUp, new object[]
			{
				CCScaleTo.actionWithDuration(SCALE_TIME, 1f),
				CCDelayTime.actionWithDuration(WAIT_TIME),
				CCScaleTo.actionWithDuration(SCALE_TIME, MAX_SCALE),
				CCScaleTo.actionWithDuration(SCALE_TIME, MIN_SCALE),
				CCCallFuncN.actionWithTarget(this, new SEL("hideCallback")),
				null
			});
            CCFadeIn fadeIn = CCFadeIn.actionWithDuration(0.1f);
            CCIntervalAction fadeSequence = CCSequence.actions(fadeIn, new object[]
			{
				CCFadeOut.actionWithDuration(0.3f),
				null
			});
            // The white copy waits 0.3 s, then scales and flashes using its own copies of the
            // templates.
            this._levelClearedWhiteAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
			{
				CCSpawn.actions(ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())), new object[]
				{
					ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(fadeSequence, base.zone())),
					null
				}),
				null
			}));
            // The coloured banner waits 0.3 s, plays the sound, then runs its own copy of the
            // scale bounce.
            this._levelClearedAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
			{
				CCCallFunc.actionWithTarget(this, new SEL("playLevelClearedSound")),
				ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())),
				null
			}));
        }
        return this;
    }

    public void preDealloc()
    {
        // The sequences were retained at creation, so each is released once here and its field
        // nulled.
        ObjectExtensions.release<CCIntervalAction>(this._action);
        ObjectExtensions.release<CCSequence>(this._levelClearedWhiteAction);
        this._levelClearedWhiteAction = null;
        ObjectExtensions.release<CCSequence>(this._levelClearedAction);
        this._levelClearedAction = null;
        this._action = null;
    }

    public override void dealloc()
    {
        this.preDealloc();
        base.dealloc();
    }

    public void addAnimation(CCNode node)
    {
        // Stops an earlier show/hide sequence on this node before the new one starts.
        base.stopAllActions();
        this._levelCleared.visible = true;
        this._levelClearedWhite.visible = true;
        // Starts transparent so the fade-in begins from zero.
        this._levelClearedWhite.opacity = 0;
        this._levelClearedWhite.runAction(this._levelClearedWhiteAction);
        this._levelCleared.runAction(this._levelClearedAction);
        // 1.2 s matches the scale bounce, so the node hides once the banner has shrunk away.
        float time = 1.2f;
        node.runAction(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
		{
			CCCallFunc.actionWithTarget(this, new SEL("startCallback")),
			CCDelayTime.actionWithDuration(time),
			CCHide.action(),
			null
		}));
    }

    public void start()
    {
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
            return this._levelClearedWhite.opacity;
        }
    }

    public void setOpacity(byte opacity)
    {
        // Zero opacity hides the white copy; any other value shows it and applies the opacity.
        bool visible = !(opacity == 0);
        this._levelClearedWhite.visible = visible;
        this._levelClearedWhite.setOpacity(opacity);
    }
}
