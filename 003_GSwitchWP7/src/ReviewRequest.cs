using System;
using System.Linq;
using Microsoft.Phone.Tasks;

public class ReviewRequest : NSObject
{
    #region Constants
    const string GAME_REVIEW_URL = "itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=APP_ID_PLACEHOLDER&pageNumber=0&sortOrdering=1&type=Purple+Software&mt=8"; // Full link to the review page of the app
    #endregion

    #region Members
    NSDate _gameStartTime;          // Saves as NSDouble
    float _gameVersion;             // Saves as NSNumber
    int _numberOfTries;             // Integer, value going from 0 to 3
    CCNode _target;                 // Pointer, not saved, reference to the layer
    SEL _verifyFunc;                // Pointer, not saved, reference to the verification function when the sel is asked
    SEL _noReviewSel;               // Pointer, not saved, reference to invoke when the user did not want to review.
    bool _canAsk;                   // Boolean, if the user clicked yes once, then it cannot ask again.
    bool _askedThisSession;         // Boolean, not saved, if the player has already been asked this session, we wont ask again.
    bool _pendingReviewRequest;

    NSMutableDictionary _saveData;
    #endregion

    #region Accessors
    public CCNode target
    {
        get
        {
            return _target;
        }
        set
        {
            _target = value;
        }
    }

    public bool pendingReviewRequest
    {
        get
        {
            return this._pendingReviewRequest;
        }
        set
        {
            this._pendingReviewRequest = value;
        }
    }
    #endregion

    #region Functions

    /// <summary>
    /// Performs the given SEL function if possible, and returns the result of the function
    /// </summary>
    /// <param name="selector">
    /// A <see cref="SEL"/>
    /// </param>
    /// <param name="target">
    /// A <see cref="System.Object"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
    public bool safePerformSelector(SEL selector, object target)
    {
        // Short-circuits, so a target without the selector yields false and the selector is never
        // invoked.
        return ObjectRTTID.respondsToSelector(target, selector) && ObjectRTTID.performSelector(target, selector).boolValue();
    }

    /// <summary>
    /// Performs the given SEL function if possible and does not return the result
    /// </summary>
    /// <param name="selector">
    /// A <see cref="SEL"/>
    /// </param>
    /// <param name="target">
    /// A <see cref="System.Object"/>
    /// </param>
    public void safePerformSelectorNoReturn(SEL selector, object target)
    {
        if (ObjectRTTID.respondsToSelector(target, selector))
            ObjectRTTID.performSelector(target, selector);
    }

    /// <summary>
    /// Verifies if the review can be made.
    /// </summary>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
    public bool verifyRequestConditions()
    {
        bool retValue = true;
        NSDate currentGameStartTime = NSDate.date();

        float currentGameVersion = Utils.getCurrentGameVersion();

        // A newer game version resets the try count, restarts the session and re-enables asking,
        // so the first check after an update passes unless the verify function rejects it.
        if (_gameVersion < currentGameVersion)
        {
            _gameVersion = currentGameVersion;
            _numberOfTries = 0;
            this._gameStartTime = currentGameStartTime.retain();
            this._canAsk = true;
        }
        else
        {
            //Either the user said "yes" or he said "no" already 3 times.
            retValue &= _canAsk;
            
            if (retValue)
            {
                //verify number of tries
                retValue &= _numberOfTries < 3;

                if (retValue)
                {
                    //Verify time				
                    double timeChecker = currentGameStartTime.timeIntervalSinceDate(_gameStartTime);
                    // Once a full session has elapsed, a new session starts now. Within the same
                    // session, asking is allowed only if it has not already happened.
                    retValue &= timeChecker > @global.SESSION_DURATION;

                    if (retValue)
                    {
                        //We have played the alloted time for a new session
                        _gameStartTime.release();
                        this._gameStartTime = currentGameStartTime.retain();
                    }
                    else
                    {
                        //We are still in the same session.
                        retValue = !_askedThisSession;
                    }
                }
            }
        }

        // The extra verify function is consulted only when a target exists and every other check
        // passed.
        if (_target != null)
        {
            if (retValue && _verifyFunc != null)
            {
                retValue &= safePerformSelector(_verifyFunc, _target);
            }
        }

        return retValue;
    }

    /// <summary>
    /// Loads all variables from save data.
    /// </summary>
    public void loadVars()
    {
        _gameVersion = _saveData.objectForKey("GameVersion").floatValue();
        _numberOfTries = _saveData.objectForKey("NumberOfTries").intValue();
        _canAsk = _saveData.objectForKey("CanAskForReview").boolValue();
        _gameStartTime = new NSDate().initWithTimeIntervalSinceReferenceDate(_saveData.objectForKey("GameStartTime").doubleValue());

        // A stored start time of 0 is written by endCurrentSession, and is replaced with the
        // current time on load.
        if (_gameStartTime.timeIntervalSinceReferenceDate() == 0)
        {
            _gameStartTime.release();
            _gameStartTime = new NSDate().initWithTimeIntervalSinceReferenceDate(NSDate.date().timeIntervalSinceReferenceDate());
        }

        _pendingReviewRequest = _saveData.objectForKey("pendingReviewRequest").boolValue();
    }

    /// <summary>
    /// Saves all local variables to the save data object.
    /// </summary>
    public void saveVars()
    {
        _saveData.setObject(NSNumber.numberWithFloat(_gameVersion), "GameVersion");
        _saveData.setObject(NSNumber.numberWithInt(_numberOfTries), "NumberOfTries");
        _saveData.setObject(NSNumber.numberWithBool(_canAsk), "CanAskForReview");
        _saveData.setObject(NSNumber.numberWithDouble(_gameStartTime.timeIntervalSinceReferenceDate()), "GameStartTime");
        _saveData.setObject(NSNumber.numberWithBool(_pendingReviewRequest), "pendingReviewRequest");
    }

    public void save()
    {
        saveVars();

        NSUserDefaults userDefaults = NSUserDefaults.standardUserDefaults();
        if (userDefaults != null)
        {
            userDefaults.setObject(_saveData, "ReviewRequest");
            userDefaults.synchronize();
        }

    }

    public void reset()
    {
        string resourcePath = CCFileUtils.fullPathFromRelativePath("ReviewRequestDefaults.plist");
        _saveData = new NSMutableDictionary().initWithContentsOfFile(resourcePath);

        // Overwrites the plist's version with the current one before loading, so a fresh install
        // is not treated as an update.
        NSNumber gameVersion = NSNumber.numberWithFloat(Utils.getCurrentGameVersion());
        _saveData.setObject(gameVersion, "GameVersion");
        _saveData.setObject(NSNumber.numberWithDouble(NSDate.date().timeIntervalSinceReferenceDate()), "GameStartTime");

        _pendingReviewRequest = false;
        loadVars();
    }

    public virtual System.Object initWithTarget(CCNode target, SEL verifyFunc)
    {
        if (base.init() != null)
        {
            _verifyFunc = verifyFunc;
            _target = target;
            _askedThisSession = false;

            NSUserDefaults userDefaults = NSUserDefaults.standardUserDefaults();
            NSDictionary resourceData = userDefaults.dictionaryForKey("ReviewRequest");
            if (resourceData != null)
            {
                _saveData = new NSMutableDictionary().initWithDictionary(resourceData);
                loadVars();
            }
            else
            {
                reset();
            }

        }
        return this;
    }

    public void endCurrentSession()
    {
        _gameStartTime.release();
        _gameStartTime = new NSDate().initWithTimeIntervalSinceReferenceDate(0.0f);
    }

    public override void dealloc()
    {
        // Must run before save so the persisted start time is 0, which loadVars turns into the
        // time of the next launch.
        endCurrentSession();
        save();

        _gameStartTime.release();

        base.dealloc();
    }

    public void askForReview()
    {
        if (verifyRequestConditions())
        {			
            if (Manager.sharedManager().controller != null)
            {
                Manager.sharedManager().controller.pauseGame();
				
            }

            // The game is paused before the popup is added at z-order 198.
            _target.addChild(PopupDescriptionCache.popupWithDescriptionName("askForReview", this), 198);
        }
        else
        {
            // The no-review callback fires at most once per request and is then cleared.
            if (_noReviewSel != null)
            {
                safePerformSelectorNoReturn(_noReviewSel, _target);
                _noReviewSel = null;
            }
        }
    }

    public void askForReviewWithTarget(CCNode target, SEL sel, SEL noReviewSel)
    {
        this._noReviewSel = noReviewSel;
        askForReviewWithTarget(target, sel);
    }

    public void askForReviewWithTarget(CCNode target, SEL sel)
    {
        _target = target;
        _verifyFunc = sel;
        askForReview();
    }

    public void requestForReviewPopupClosed()
    {
        // Closing the popup counts as one declined try and blocks asking again this session.
        _numberOfTries++;
        _askedThisSession = true;

        if (_noReviewSel != null)
        {
            safePerformSelectorNoReturn(_noReviewSel, _target);
            _noReviewSel = null;
        }
    }

    public void askForReviewPopupStart()
    {
        if (Manager.sharedManager().controller != null)
        {
			Manager.sharedManager().controller.pauseGameHideButton(true);
        }
    }

    public void askForReviewPopupEnd()
    {
        if (Manager.sharedManager().controller != null)
        {
            Manager.sharedManager().controller.unpauseGame();
        }
    }

    public void reviewTheGame()
    {
        // Accepting disables every future request. Only a newer game version re-enables asking.
        _canAsk = false;
        askForReviewPopupEnd();

        NSDictionary.dictionaryWithObject(NSNumber.numberWithInt(_numberOfTries).stringValue(), "numberOfTries");

        MarketplaceReviewTask review = new MarketplaceReviewTask();
        review.Show();

        NSNotificationCenter.defaultCenter().addObserver(this, new SEL("returnFromBackground"), "ReturnFromBackGround", null);
    }

    public void returnFromBackground(NSNotification notification)
    {
        if (_noReviewSel != null)
        {
            safePerformSelectorNoReturn(_noReviewSel, _target);
        }

        // Removes the observer so the callback runs only on the first return.
        NSNotificationCenter.defaultCenter().removeObserver(this);
    }

    #endregion
}
