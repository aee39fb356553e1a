/// <summary>
/// A banner that slides down from the top of the screen, shows an achievement's name and optional
/// sprite-frame image, slides back up and then notifies its GKAchievementSubmitter. setName lays
/// out the content, and animate then runs the single retained move sequence, delayed by the
/// caller's queue position.
/// </summary>
public class AchievementPopup : CCNode {
	GKAchievementSubmitter _delegate;
    FramedSprite _frame;
    CCSprite _image;
    CCLabel _label;
    CCIntervalAction _action;
    
    public virtual object initWithGKAchievementSubmitter (GKAchievementSubmitter @delegate) {
        if (base.init() != null) {
			_delegate = @delegate;
            CGSize winSize = CCDirector.sharedDirector().winSize();
            float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;
            _frame = FramedSpriteCache.framedSpriteWithName("FramedSpriteButton2Desc");
            // The frame sits above the node's origin and is centred on it, so x 0 is the banner's
            // centre and y 0 its bottom edge.
            _frame.anchorPoint = new CGPoint(0.5f, 0);
            _frame.position = CGPoint.Zero;
            contentSize = _frame.requestSize(new CGSize(winSize.width * 0.7f, 100 * iPadToLocal), kFramedSpriteRoundPreference.kFramedSpriteRoundUpward);
            addChild(_frame, 0);
            _image = new CCSprite().init() as CCSprite;
			_image.anchorPoint = new CGPoint(0, 0.5f);
			addChild(_image, 1);
            _label = CCLabel.labelWithString("Debug Launch", "defaultFont.ttf", 30 * iPadToLocal);
            _label.anchorPoint = new CGPoint(0, 0.5f);
            addChild(_label, 1);
            // The banner moves down by its own height in 0.3 s, holds for 1.5 s, moves back up and
            // then calls doneCallback; the action is retained so each animate call can reuse it.
            _action = (CCSequence.actions(CCMoveBy.actionWithDuration(0.3f, new CGPoint(0, -this.contentSize.height)),
                                              CCDelayTime.actionWithDuration(1.5f),
                                              CCMoveBy.actionWithDuration(0.3f, new CGPoint(0, this.contentSize.height)),
                                              CCCallFuncN.actionWithTarget(this, new SEL("doneCallback")))).retain();
            position = new CGPoint(winSize.width * 0.5f, winSize.height);
        }
        return this;
    }
    
    public override void dealloc () {
        _action.release();
        base.dealloc();
    }
    
    public void setName(string name, string image) {
        _label.setString(name);
        if (image != null) {
            _image.visible = true;
            CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(image);
            _image.setDisplayFrame(frame);
        }
        else {
            _image.visible = false;
        }
        // The image slot is twice the image's width and the row is centred: a 40-wide image and a
        // 200-wide label give width 280, the image at x -140 and the label at -60.
        float imageSize = _image.visible ? _image.contentSize.width * 2 : 0;
        float width = imageSize + _label.contentSize.width;
        float x = -width * 0.5f;
        float y = contentSize.height * 0.5f;
        _image.position = new CGPoint(x, y);
        _label.position = new CGPoint(x + imageSize, y);
    }
    
    public void animate (int queueSize) {
        stopAllActions();
        // Each queued popup ahead adds global.TOTAL_TIME of delay; stopAllActions first drops any
        // run already in progress.
        runAction(CCSequence.actions(CCDelayTime.actionWithDuration(queueSize * global.TOTAL_TIME), _action));
        SoundManager.sharedManager().playSound("gs_achievement.mp3");
    }
    
    public void doneCallback(CCNode node) {
        // The delegate is told only when Utils.isFull() is true.
        if (Utils.isFull())
            _delegate.popupAnimationComplete(this);
    }
}
