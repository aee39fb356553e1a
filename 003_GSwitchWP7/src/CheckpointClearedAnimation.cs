public class CheckpointClearedAnimation : CCNode, CCRGBAProtocol
{
    private const float MIN_SCALE = 0.7f;

    private const float MAX_SCALE = 1.3f;

    private const float SCALE_TIME = 0.1f;

    private const float WAIT_TIME = 0.8f;

    private const float INITIAL_WAIT_TIME = 0.3f;

    private const float POINTS_WAIT_TIME = 0.7f;

    private CCSprite _levelCleared;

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
            string text = Manager.sharedManager().bundle.pathForResource("LevelClear-1.3", "png");
            CCSpriteBatchNode cCSpriteBatchNode = ObjectExtensions.autorelease<CCSpriteBatchNode>(new CCSpriteBatchNode().initWithFile(text, 2u));
            base.addChild(cCSpriteBatchNode, -10);
            float num = 0f;
            CCDirector.sharedDirector().winSize();
            CCSpriteFrame cCSpriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("levelclear.png");
            this._levelCleared = CCSprite.spriteWithBatchNode(cCSpriteBatchNode, cCSpriteFrame.rect);
            this._levelCleared.setDisplayFrame(cCSpriteFrame);
            this._levelCleared.anchorPoint = new CGPoint(0.5f, 0f);
            CGPoint position = new CGPoint(0f, 0f);
            this._levelCleared.position = position;
            cCSpriteBatchNode.addChild(this._levelCleared);
            num = StdC.fmaxf(num, this._levelCleared.contentSize.width);
            cCSpriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("levelclearWhite.png");
            this._levelClearedWhite = CCSprite.spriteWithBatchNode(cCSpriteBatchNode, cCSpriteFrame.rect);
            this._levelClearedWhite.setDisplayFrame(cCSpriteFrame);
            this._levelClearedWhite.anchorPoint = new CGPoint(this._levelCleared.anchorPoint.x, 0f);
            this._levelClearedWhite.position = position;
            cCSpriteBatchNode.addChild(this._levelClearedWhite, 1);
            num = StdC.fmaxf(num, this._levelClearedWhite.contentSize.width);
            if (supportScore)
            {
                cCSpriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("timeBonus.png");
                this._timeBonus = CCSprite.spriteWithBatchNode(cCSpriteBatchNode, cCSpriteFrame.rect);
                this._timeBonus.setDisplayFrame(cCSpriteFrame);
                this._timeBonus.anchorPoint = new CGPoint(0.5f, 0.1f);
                position = new CGPoint(0f, -this._timeBonus.contentSize.height);
                this._timeBonus.position = position;
                cCSpriteBatchNode.addChild(this._timeBonus);
                num = StdC.fmaxf(num, this._timeBonus.contentSize.width);
                cCSpriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("timeBonusHL.png");
                this._timeBonusWhite = CCSprite.spriteWithBatchNode(cCSpriteBatchNode, cCSpriteFrame.rect);
                this._timeBonusWhite.setDisplayFrame(cCSpriteFrame);
                this._timeBonusWhite.anchorPoint = new CGPoint(this._timeBonus.anchorPoint.x, 0.1f);
                this._timeBonusWhite.position = position;
                cCSpriteBatchNode.addChild(this._timeBonusWhite, 1);
                num = StdC.fmaxf(num, this._timeBonusWhite.contentSize.width);
                string fileName = Manager.sharedManager().bundle.pathForResource("stageClearedFont", "fnt");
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
            base.visible = false;
            CGSize winSize2 = CCDirector.sharedDirector().winSize();
            base.position = new CGPoint(30f + num * 0.6f, winSize2.height * 0.25f);
            this._levelClearedWhiteAction = null;
            this._levelClearedAction = null;
            this._timeBonusAction = null;
            this._timeBonusWhiteAction = null;
            this._pointsAction = null;
            this._pointsWhiteAction = null;
            CCScaleTo action = CCScaleTo.actionWithDuration(SCALE_TIME, MAX_SCALE);
            CCIntervalAction scaleSequence = CCSequence.actions(action, new object[]
			{
				CCScaleTo.actionWithDuration(SCALE_TIME, 1f),
				CCDelayTime.actionWithDuration(WAIT_TIME),
				CCScaleTo.actionWithDuration(SCALE_TIME, MAX_SCALE),
				CCScaleTo.actionWithDuration(SCALE_TIME, MIN_SCALE),
				CCCallFuncN.actionWithTarget(this, new SEL("hideCallback")),
				null
			});
            CCFadeIn action2 = CCFadeIn.actionWithDuration(0.1f);
            CCIntervalAction fadeSequence = CCSequence.actions(action2, new object[]
			{
				CCFadeOut.actionWithDuration(0.3f),
				null
			});
            this._levelClearedWhiteAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
			{
				CCSpawn.actions(ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())), new object[]
				{
					ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(fadeSequence, base.zone())),
					null
				}),
				null
			}));
            this._levelClearedAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
			{
				CCCallFunc.actionWithTarget(this, new SEL("playLevelClearedSound")),
				ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())),
				null
			}));
            if (this._timeBonusWhite != null)
            {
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
                this._timeBonusAction = ObjectExtensions.retain<CCSequence>(CCSequence.actions(CCDelayTime.actionWithDuration(1f), new object[]
				{
					CCCallFunc.actionWithTarget(this, new SEL("playLevelClearedSound")),
					CCShow.action(),
					ObjectExtensions.autorelease<CCIntervalAction>(ObjectExtensions.copyWithZone<CCIntervalAction>(scaleSequence, base.zone())),
					null
				}));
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
        base.stopAllActions();
        this._levelCleared.visible = true;
        this._levelClearedWhite.visible = true;
        this._levelClearedWhite.opacity = 0;
        this._levelClearedWhite.runAction(this._levelClearedWhiteAction);
        this._levelCleared.runAction(this._levelClearedAction);
        float num = 1.2f;
        if (this._timeBonusWhite != null)
        {
            this._timeBonusWhite.runAction(this._timeBonusWhiteAction);
            this._timeBonus.runAction(this._timeBonusAction);
            this._pointsWhite.runAction(this._pointsWhiteAction);
            this._points.runAction(this._pointsAction);
            this._timeBonusWhite.visible = false;
            this._timeBonusWhite.opacity = 0;
            this._timeBonus.visible = false;
            this._pointsWhite.visible = false;
            this._pointsWhite.opacity = 0;
            this._points.visible = false;
            num += POINTS_WAIT_TIME;
        }
        node.runAction(CCSequence.actions(CCDelayTime.actionWithDuration(INITIAL_WAIT_TIME), new object[]
		{
			CCCallFunc.actionWithTarget(this, new SEL("startCallback")),
			CCDelayTime.actionWithDuration(num),
			CCHide.action(),
			null
		}));
    }

    public void startWithScore(int score)
    {
        string format = NSString.stringWithFormat("+%d points", new object[]
		{
			score
		});
        if (this._timeBonusWhite != null)
        {
            this._points.setString(format);
            this._pointsWhite.setString(format);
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
            return this._pointsWhite.opacity;
        }
    }

    public void setOpacity(byte opacity)
    {
        bool visible = !(opacity == 0);
        this._pointsWhite.visible = visible;
        this._levelClearedWhite.visible = visible;
        this._pointsWhite.setOpacity(opacity);
        this._levelClearedWhite.setOpacity(opacity);
    }
}
