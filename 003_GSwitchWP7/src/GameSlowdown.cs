/*
 * Runs the consumable slowdown power-up. It puts a button, snail icon, shrinking neon bar and
 * stock counter onto the game controller, and exposes slowdownRate (1 normal, 0.3 slowed). The
 * button checks stock and routes either to a confirm popup or to start, which consumes one unit or
 * opens a buy flow. Store results arrive as notifications registered in init. tick drives the
 * states kDisabled → kStartingSlowdown → kSlowdown → k5slowSecondsLeft → kStoppingSlowdown →
 * kDisabled. It also uses the HUD sprites made by connectToController. GKPersistentScore, below,
 * keeps the best score for each of two acts and submits their sum to Game Center only when it
 * beats the last submitted value.
 */
using System;

public class GameSlowdown : CCNode
{
    private CCMenuItemSprite _button;
    private SlowdownState _state;
    /// <summary>
    /// 1 at normal speed, 0.3 while slowed, and ramped between the two during kStoppingSlowdown.
    /// </summary>
    private Single _slowdownRate;
    /// <summary>
    /// Accumulates dt only while the level runs unpaused. States reset it to zero at their
    /// transitions, so it measures time within the current phase.
    /// </summary>
    private Single _elapsedTime;

    /// <summary>
    /// The neon light's full texture rect, saved so the bar can be cut down from its full height
    /// each tick.
    /// </summary>
    private CGRect _fullBarRect;
    private CCSprite _neonLight;
    private CCSprite _snail;
    private CCBitmapFontAtlas _countLabel;
    /// <summary>
    /// Static, so one heartbeat sound handle is shared across instances; it is swapped for the fast
    /// heartbeat near the end.
    /// </summary>
    private static SoundSource _heartBeat;

    public Single slowdownRate { 
        get { 
            return _slowdownRate; 
        }
    }

    public SlowdownState state { 
        get { 
            return _state; 
        }
    }

    public Single elapsedTime { 
        get { 
            return _elapsedTime; 
        }
    }

    /// <summary>
    /// Scheduling tick here means the state machine runs whenever the node is running. The store
    /// notifications stay registered until cleanup.
    /// </summary>
    public override object init() {
        if(base.init() != null) {
            // start disable

            _state = SlowdownState.kDisabled;

            base.schedule(new SEL("tick"));

            _slowdownRate = 1.0f;

            NSNotificationCenter.defaultCenter().addObserver(this, new SEL("purchaseSucceeded"), "STORE_PURCHASE_SUCCEEDED", null);
            NSNotificationCenter.defaultCenter().addObserver(this, new SEL("purchaseFailed"), "STORE_PURCHASE_FAILED", null);
        }
        
        return this;
    }

    public override void cleanup() {
        NSNotificationCenter.defaultCenter().removeObserver(this, "STORE_PURCHASE_SUCCEEDED", null);
        NSNotificationCenter.defaultCenter().removeObserver(this, "STORE_PURCHASE_FAILED", null);
    }

    /// <summary>
    /// Starts only from kDisabled while the level is running and not paused; otherwise it does
    /// nothing.
    /// </summary>
    public void slowdownButtonPressed() {

        if(_state == SlowdownState.kDisabled && Manager.sharedManager().controller.levelState == LevelState.kLevelStateRunning &&
            Manager.sharedManager().controller.gamePaused == false) {

            start();
        }
    }

    /// <summary>
    /// With units in stock, the game is paused and a "useSlowdown" popup is shown, with this object
    /// passed to it. With no stock, start handles purchase or rejection.
    /// </summary>
    public void slowdownButtonPressedWithConfirmation()
    {
        if(_state == SlowdownState.kDisabled && Manager.sharedManager().controller.levelState == LevelState.kLevelStateRunning &&
            Manager.sharedManager().controller.gamePaused == false) {

            if(StoreManager.sharedStoreManager().productQuantity("com.norronor.gravityguywp7.slowdown") > 0) {
                Manager.sharedManager().controller.pauseGameHideButton(true);

                Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName ("useSlowdown", this), 1000);
            }
            else
                start();
        }
    }

    /// <summary>
    /// Reads the stored quantity each call, so it reflects the latest consumption or purchase. The
    /// label is hidden when the count is zero.
    /// </summary>
    public void updateSlowdownCount()
    {
        Int32 count = StoreManager.sharedStoreManager().productQuantity("com.norronor.gravityguywp7.slowdown");

        // change label string
        String p_s = NSString.stringWithFormat ("%d", count);


        _countLabel.setString(p_s);

        if(count == 0)
            _countLabel.visible = false;
        else
            _countLabel.visible = true;
    }

    /// <summary>
    /// Must run before tick uses the snail, neon light, count label and button. By default the
    /// button sits flush with the top-left corner. With a 480-high window and an 80-high button,
    /// elevation is 400, so y = −240 + 40 + 400 = 200, putting the top edge at 240.
    /// </summary>
    public void connectToController(Controller c)
    {
        CGSize winSize = CCDirector.sharedDirector().winSize();

        CCSpriteFrame frame = Utils.getSpriteFrame("GravitySnailFrameDark.png");
        CCSprite normalButton = CCSprite.spriteWithSpriteFrame (frame);
        frame = Utils.getSpriteFrame("GravitySnailFrame.png");
        CCSprite selectedButton = CCSprite.spriteWithSpriteFrame (frame);

        Single elevation = winSize.height - normalButton.contentSize.height;

        // An elevation of 2000 pushes the button and its decorations far off screen: in the lite
        // build, and when purchases are disabled with no stock left.
        if(Utils.isLite())
            elevation = 2000;

        if(PurchaseCenter.WP7DisabledPurchases && StoreManager.sharedStoreManager().productQuantity("com.norronor.gravityguywp7.slowdown") <= 0)
            elevation = 2000;

        _button = new CCMenuItemSprite().initFromNormalSprite(normalButton, selectedButton, null, this, new SEL("slowdownButtonPressedWithConfirmation")).autorelease() as CCMenuItemSprite;
        // Menu coordinates are centred on the screen, so half the window is subtracted to reach
        // the bottom-left corner.
        _button.position = new CGPoint((-winSize.width * 0.5f) + normalButton.contentSize.width * 0.5f,
                                        (-winSize.height * 0.5f) + normalButton.contentSize.height * 0.5f + elevation);

        // Neon
        frame = Utils.getSpriteFrame("GravitySnailLigths.png");
        _neonLight = CCSprite.spriteWithSpriteFrame (frame);
        _neonLight.position = new CGPoint(normalButton.contentSize.width * 0.5f, elevation);
        _neonLight.visible = false;
        // Rotated 180° with its anchor at the top centre, so it grows upward from the button.
        // Cutting its rect height in tick makes the visible bar shorter.
        _neonLight.rotation = 180;
        _neonLight.anchorPoint = new CGPoint(0.5f, 1.0f);
        _fullBarRect = _neonLight.textureRect;

        c.addChild(_neonLight, 51);

        // Snail
        frame = Utils.getSpriteFrame("GravitySnailHL.png");
        _snail = CCSprite.spriteWithSpriteFrame (frame);
        _snail.position = new CGPoint(normalButton.contentSize.width * 0.5f, normalButton.contentSize.height * 0.5f + elevation);
        _snail.visible = false;
        c.addChild(_snail, 51);

        // Count
        String pS = Manager.sharedManager().bundle.processResourceName("scoreFont", "fnt");
        _countLabel = (new CCBitmapFontAtlas()).initWithString("0", pS);

        _countLabel.anchorPoint = new CGPoint(0.0f, 0.0f);
        _countLabel.position = new CGPoint(_snail.position.x + normalButton.contentSize.width * 0.55f, 14.0f*@global.IPADTOLOCAL + elevation);

        c.addChild(_countLabel, 50);

        updateSlowdownCount();

        // The button goes into the controller's menu, not into this node, so its taps reach
        // slowdownButtonPressedWithConfirmation.
        c.menu.addChild(_button);
    }

    /// <summary>
    /// Takes the HUD pieces off the controller and restores normal sound pitch in case a slowdown
    /// was active.
    /// </summary>
    public void disconnectFormController(Controller c)
    {
        c.menu.removeChild(_button, true);
        c.removeChild(_snail, true);
        c.removeChild(_neonLight, true);
        c.removeChild(_countLabel, true);

        _button = null;

        SoundManager.sharedManager().pitchChanger = 1.0f;
    }

    /// <summary>
    /// Visibility is pushed to the HUD pieces because they are children of the controller, not of
    /// this node.
    /// </summary>
    public override void setVisible(Boolean vis)
    {
        base.setVisible(vis);

        _button.visible = vis;
        _neonLight.visible = vis;
        _snail.visible = vis;
        _countLabel.visible = vis;
    }

    /// <summary>
    /// Stopping actions first keeps a running CCBlink from switching the snail back to visible
    /// after it is hidden.
    /// </summary>
    public void hide()
    {
        // Stop blink action on snail if present
        _snail.stopAllActions();

        setVisible(false);
    }

    public void show()
    {
        setVisible(true);
    }

    /// <summary>
    /// Called after a unit is consumed, so refreshing the count shows the new stock.
    /// </summary>
    public void startSlowdown()
    {
        updateSlowdownCount();

        _state = SlowdownState.kStartingSlowdown;

        Manager.sharedManager().controller.startSlowdown();

        // Lowering the pitch and pausing music marks the slowed period; stopping restores pitch
        // 1.0 and fades the music back in.
        SoundManager.sharedManager().pitchChanger = 0.4f;
        SoundManager.sharedManager().playSound("gs_slowdown.mp3", false);

        SoundManager.sharedManager().pauseMusic();

        _heartBeat = SoundManager.sharedManager().playSound("gs_heartBeat.mp3", false);
    }

    /// <summary>
    /// The lite build never consumes; it only shows the promotional screen.
    /// </summary>
    public void start()
    {
        if(Utils.isLite()) {
            Manager.sharedManager().controller.showTrialSlowdownsPromotionalScreen();
            return;
        }

        // A true result means one unit was taken from stock. Otherwise the game pauses and the
        // "buySlowdown" popup is shown at z 198.
        if(StoreManager.sharedStoreManager().consumeProduct("com.norronor.gravityguywp7.slowdown", 1)) {

            startSlowdown();
        }
        else {

            Manager.sharedManager().controller.pauseGameHideButton(true);

            Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName ("buySlowdown", this), 198);
        }
    }

    public void stop()
    {
        _state = SlowdownState.kStoppingSlowdown;
    }

    /// <summary>
    /// tick runs every frame once scheduled. At the end of the slowed period the total is 80 units
    /// of elapsed time: 75 in kSlowdown, then 5 more in k5slowSecondsLeft.
    /// </summary>
    public void tick(Single dt)
    {
        if(Manager.sharedManager().controller.gamePaused == false && Manager.sharedManager().controller.levelState == LevelState.kLevelStateRunning)
            _elapsedTime += dt;

        // Slowdown state machine
        switch(_state) {
            case SlowdownState.kDisabled:
            {
                _elapsedTime = 0;
                _snail.visible = false;
                _neonLight.visible = false;

                // The y < 5000 check moves the button up by 10000 only once, not on every tick.
                if(PurchaseCenter.WP7DisabledPurchases && StoreManager.sharedStoreManager().productQuantity("com.norronor.gravityguywp7.slowdown") <= 0 && _button.position.y < 5000)
                    _button.position = new CGPoint(_button.position.x, _button.position.y + 10000);
            } break;

            case SlowdownState.kStartingSlowdown:
            {
                _snail.visible = true;
                _neonLight.visible = true;

                _neonLight.setTextureRect(_fullBarRect);

                // The rate is set straight to 0.3, so the check below always passes: the state
                // moves to kSlowdown on the first tick and elapsed time restarts.
                _slowdownRate = 0.3f;
                if(_slowdownRate <= 0.3f) {
                    _slowdownRate = 0.3f;

                    _state = SlowdownState.kSlowdown;
                    _elapsedTime = 0;
                }
            }
            break;

            case SlowdownState.kSlowdown:
            {
                CGRect fullRect = _fullBarRect;
                // The bar shrinks linearly over 80 units. With a full height of 200 and elapsed
                // 40, the height is 200 − 200·40/80 = 100.
                fullRect.size.height = (Int32)(fullRect.size.height - ((fullRect.size.height * _elapsedTime) / 80));
                _neonLight.setTextureRect(fullRect);

                // After 75 units the fast heartbeat starts and the snail blinks 10 times over 12.5
                // units to warn that time is running out.
                if(_elapsedTime > 75) {
                    _state = SlowdownState.k5slowSecondsLeft;
                    
                    if(_heartBeat != null)
                        _heartBeat.stopSound();
                    
                    _heartBeat = SoundManager.sharedManager().playSound("gs_heartBeatFast.mp3", false);
                    CCAction blink = CCBlink.actionWithDuration(5 * 2.5f, 10);
                    _snail.runAction (blink);
                }
            }
            break;

            case SlowdownState.k5slowSecondsLeft:
            {
                CGRect fullRect = _fullBarRect;
                fullRect.size.height = (Int32)(fullRect.size.height - ((fullRect.size.height * _elapsedTime) / 80));
                _neonLight.setTextureRect(fullRect);

                // After 80 units the bar is empty; stop switches to kStoppingSlowdown and elapsed
                // time restarts for the ramp.
                if(_elapsedTime > 80) {
                    stop();
                    _elapsedTime = 0;
                }
            }
            break;

            case SlowdownState.kStoppingSlowdown:
            {
                // The rate ramps from 0.3 to 1 as elapsed runs from 0 to 7.5. At elapsed 3.75 it
                // is about 0.65.
                _slowdownRate = Utils.containedLerp(0.3f, 1, _elapsedTime / 7.5f);
                if (_slowdownRate >= 1)
                {
                    _slowdownRate = 1;

                    Manager.sharedManager().controller.stopSlowdown();

                    _snail.visible = false;
                    _neonLight.visible = false;

                    SoundManager.sharedManager().pitchChanger = 1.0f;
                    SoundManager.sharedManager().playSound("gs_speedUp.mp3");

                    if(_heartBeat != null)
                        _heartBeat.stop();

                    SoundManager.sharedManager().fadeInMusic("gs_ingameMusic.mp3");

                     // Back to kDisabled, so the button can start a new slowdown.
                     _state = SlowdownState.kDisabled;
                     _elapsedTime = 0;
                }
            }
            break;
        }
    }

    /// <summary>
    /// Resumes after a three-two-one countdown that calls unpauseGame on the controller.
    /// </summary>
    public void buyCancelled()
    {
        Manager.sharedManager().controller.addChild(Countdown321Object.countdownWithTarget(Manager.sharedManager().controller, new SEL("unpauseGame")), 199);
    }

    /// <summary>
    /// Only the store purchase goes through buy; its result comes back through the
    /// purchaseSucceeded or purchaseFailed notifications.
    /// </summary>
    public void buySlowdown()
    {
        // If PurchaseCenter is disabled, just resume the game
        if(PurchaseCenter.WP7DisabledPurchases) {
            buyCancelled();
            return;
        }

        // If in a state in which the purchase is not returning at the moment, show the temporary message, give one free item and resume
        if(PurchaseCenter.WP8PurchasesReturningSoon) {
            // The first callback refreshes the count and offers the "useSlowdown" popup; the
            // second resumes play as if the purchase were cancelled.
            PurchaseCenter.WP8ShowPopupAndGiveFreePurchases(() =>
            {
                updateSlowdownCount();
                Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName("useSlowdown", this), 1000);
            }
            ,() =>
            {
                buyCancelled();
            });

            return;
        }

        // Get the slowdown product
        SKProduct product = StoreManager.sharedStoreManager().getProductWithId("com.norronor.gravityguywp7.slowdown");

        // If the product was found on the store, attempt to buy it
        if(product != null) {
            // Only starts the purchase; nothing here updates the count, which waits for the
            // success notification.
            StoreManager.sharedStoreManager().buy(product.productIdentifier);
        }
        // Otherwise show a message saying the purchases are currently unavailable
        else {
            Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName("purchasesUnavailable", this), 198);
        }
    }

    /// <summary>
    /// Reacts only when the notification's productId is the slowdown product; other purchases are
    /// ignored here.
    /// </summary>
    public void purchaseSucceeded(NSNotification not)
    {
        if(NSString.isEqualToString ((String)not.userInfo().objectForKey("productId"), "com.norronor.gravityguywp7.slowdown")) {
            updateSlowdownCount();
            Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName("useSlowdown", this), 1000);
        }
    }

    /// <summary>
    /// Unpausing has to come first: slowdownButtonPressed does nothing while the game is paused.
    /// </summary>
    public void useSlowdown()
    {
        Manager.sharedManager().controller.unpauseGameShowButton(true);
        slowdownButtonPressed();
    }

    /// <summary>
    /// Any failure notification resumes play through the countdown, whatever the product.
    /// </summary>
    public void purchaseFailed(NSNotification not)
    {
        buyCancelled();
    }

    /// <summary>
    /// Re-applies the visuals and sound for a saved state and elapsed time. kDisabled and
    /// kStoppingSlowdown only set the fields. kStartingSlowdown leaves the rate alone, and the next
    /// tick sets it.
    /// </summary>
    public void restoreValuesWithState(SlowdownState state, Single elapsedTime)
    {
        _state = state;
        _elapsedTime = elapsedTime;

        switch(_state) {
            case SlowdownState.kStartingSlowdown:
            {
                _snail.visible = true;
                _neonLight.visible = true;

                _neonLight.setTextureRect(_fullBarRect);

                SoundManager.sharedManager().pitchChanger = 0.4f;
                SoundManager.sharedManager().pauseMusic();
            } break;
            case SlowdownState.kSlowdown:
            {
                _snail.visible = true;
                _neonLight.visible = true;

                _neonLight.setTextureRect(_fullBarRect);

                SoundManager.sharedManager().pitchChanger = 0.4f;

                _slowdownRate = 0.3f;
            } break;
            case SlowdownState.k5slowSecondsLeft:
            {
                _snail.visible = true;
                _neonLight.visible = true;

                _neonLight.setTextureRect(_fullBarRect);

                SoundManager.sharedManager().pitchChanger = 0.4f;

                if(_heartBeat != null)
                    _heartBeat.stopSound();

                _heartBeat = SoundManager.sharedManager().playSound("gs_heartBeatFast.mp3", false);
                // The blink duration is the full 12.5 units less the restored elapsed time.
                CCAction blink = CCBlink.actionWithDuration(5 * 2.5f - _elapsedTime, 10);
                _snail.runAction(blink);
            } break;
        }
    }
}



/// <summary>
/// The slowdown phases, in the order tick moves through them.
/// </summary>
public enum SlowdownState
{
    kDisabled,
    kStartingSlowdown,
    kSlowdown,
    k5slowSecondsLeft,
    kStoppingSlowdown,
}




/**
 *  Class that encapsulates the logic to store the achievement or leaderboard score that will be submited
 *  to Game Center. It also stores the last submited score in order to avoid submitting scores that were
 *  lower than what was submited before.
 */
public class GKPersistentScore : NSObject {

    /// <summary>
    /// Receives the Game Center submission; kept for the score's lifetime.
    /// </summary>
    private GKAchievementSubmitter _submitter;
    private String _leaderboardId;
    /// <summary>
    /// The value last confirmed by Game Center. isSubmitted compares against it, so submitScore
    /// only sends higher scores.
    /// </summary>
    private Int64 _lastSubmitedScore;
    private Int64 _currentScore;
    private Int64 _act1Score;
    private Int64 _act2Score;
    /// <summary>
    /// Cleared by readState when the saved failsafe string does not match the saved current score.
    /// </summary>
    private Boolean _isValid;

    public String gkId { 
        get { 
            return _leaderboardId; 
        }
    }
    
    public Int64 currentScore { 
        get { 
            return _currentScore; 
        }
        
        set { 
            setCurrentScore(value); 
        }
    }
    
    public Int64 act1Score { 
        get { 
            return _act1Score; 
        }
        
        set { 
            _act1Score = value; 
        }
    }
    
    public Int64 act2Score { 
        get { 
            return _act2Score; 
        }
        
        set { 
            _act2Score = value; 
        }
    }
    
    public Boolean isValid { 
        get { 
            return _isValid; 
        }
    }

    /// <summary>
    /// Only raises the score; a lower or equal value is ignored.
    /// </summary>
    public void setCurrentScore(Int64 newScore) {

        if(_currentScore < newScore)
            _currentScore = newScore;
    }

    /**
     *  Calculates the submit score as being the total of the two individually stored acts scores.
     */
    public void recalculateScore() {
        _currentScore = _act1Score + _act2Score;
    }

    /**
     *  Updates the score and recalculates the total score.
     */
    public void updateScore(Int64 score, Int32 actId) {
        // Each act keeps its best; an actId other than 0 or 1 changes no act score but still
        // triggers the recalculation.
        switch(actId) {
            case 0:
            {
                if(_act1Score < score)
                    _act1Score = score;
            } break;
            case 1:
            {
                if(_act2Score < score)
                    _act2Score = score;
            } break;
        }

        // The total is always replaced by the sum. For act scores 500 and 300 it becomes 800, even
        // if setCurrentScore had stored more.
        this.recalculateScore();
    }

    /// <summary>
    /// True while the current score is at or below the last submitted one. That includes the start,
    /// when both are 0.
    /// </summary>
    public Boolean isSubmitted { 
        get { 
            return _currentScore <= _lastSubmitedScore; 
        }
    }

    /// <summary>
    /// Builds an instance for one leaderboard and returns it autoreleased.
    /// </summary>
    public static GKPersistentScore gkPersistentScoreWithLeaderboard ( String lbId, GKAchievementSubmitter submitter ) {
        return ((GKPersistentScore)(new GKPersistentScore())
            .initWithLeaderboard ( lbId, submitter ))
            .autorelease();
    }

    public virtual object initWithLeaderboard ( String lbId, GKAchievementSubmitter submitter ) {

        if ( base.init() != null ) {
            this._leaderboardId = lbId;
            this._submitter = submitter;
            // Both scores start at zero, so a new instance counts as submitted until a score is
            // raised.
            this._lastSubmitedScore = 0;
            this._currentScore = _lastSubmitedScore;
            this._isValid = true;
        }

        return this;
    }

    /**
     *  Method overrides internal score state by the one found in the provided dictionary. If the state is
     *  found to be corrupted, score will be set to 0 and a flag indicating it will be set.
     */
    public void readState(NSDictionary state) {

        // The leaderboard id is also overwritten from the state, replacing the one given at
        // creation.
        this._lastSubmitedScore = state.objectForKey("lastSubmittedScore").longValue();
        this._currentScore = state.objectForKey("currentScore").longValue();
        this._act1Score = state.objectForKey("act1Score").longValue();
        this._act2Score = state.objectForKey("act2Score").longValue();
        this._leaderboardId = (String)state.objectForKey("leaderboard");
        String failSafe = (String)state.objectForKey("failsafe");
        // The failsafe string is derived again from the loaded current score and must match the
        // saved one exactly.
        String encoded = Utils.obfuscateScore(_currentScore);

        // On a mismatch only the current score is zeroed; act scores and the last submitted value
        // keep their loaded values.
        if(failSafe == null || NSString.isEqualToString(failSafe, encoded) == false) {
            this._isValid = false;
            this._currentScore = 0;
        }
    }

    /**
     *  Method stores the current score on the provided dictionary.
     */
    public void saveState(NSMutableDictionary state) {
        // Clearing first means the dictionary holds exactly these six keys afterwards.
        state.removeAllObjects();

        state.setObject(NSNumber.numberWithLong(this._lastSubmitedScore), "lastSubmittedScore");
        state.setObject(NSNumber.numberWithLong(this._currentScore), "currentScore");
        state.setObject(NSNumber.numberWithLong(this._act1Score), "act1Score");
        state.setObject(NSNumber.numberWithLong(this._act2Score), "act2Score");
        state.setObject(this._leaderboardId, "leaderboard");

        String encoded = Utils.obfuscateScore(_currentScore);

        state.setObject(encoded, "failsafe");
    }

    /// <summary>
    /// Sends only when the score beats the last submitted one. Nothing is recorded until the report
    /// succeeds.
    /// </summary>
    public void submitScore() {
        if(isSubmitted == false) {

            GKScore scoreObject = new GKScore().initWithCategory(_leaderboardId).autorelease();
            scoreObject.value = _currentScore;
            
            // On error the handler returns without recording, so the same score is sent again on
            // the next call.
            scoreObject.reportScoreWithCompletionHandler((NSError error) => {
                if(error != null)
                    return;
                
                // Records whatever _currentScore holds when the handler runs, which later
                // isSubmitted checks compare against.
                _lastSubmitedScore = _currentScore;
            });
        }
    }
}
