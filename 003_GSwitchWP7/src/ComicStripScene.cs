/*
 * An abstract comic-strip cutscene made of numbered squares that are revealed in order.
 * initWithSquareCount builds the per-square collections, calls setupBlackCovers and adds an input
 * layer that delegates to this scene. afterSetupStage then calls setupGrid, reveals square 1 and
 * pauses the background music. Each reveal clears that square's black cover and then calls
 * playScene{n}, looked up by name. A touch calls a fadeToScene or fadeOutScene method the same
 * way. _currentSquare counts the squares revealed so far. endCutscene tears the scene down and
 * moves on to the act's level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


public abstract class ComicStripScene : MCScene
{
#region Constants
    /// <summary>
    /// Child depths offered to subclasses; the input layer is added at 20, which is above all of
    /// them.
    /// </summary>
    protected const int TOPMOST_DEPTH = 5;
    protected const int OTHER_SCENE_DEPTH = 4;
    protected const int PLAYING_SCENE_DEPTH = 3;
    protected const float IPAD_HEIGHT_FIX = 85f;
    protected const float FADE_DURATION = 0.2f;
#endregion

#region Member Variables
protected InputLayer _inputLayer;
protected int _totalSquares;
protected int _currentSquare;
protected NSMutableArray _sceneAnimators;
protected NSMutableArray _scenes;
protected NSMutableArray _squares;
protected NSMutableArray _sceneBlacks;
protected SoundSource _cutsceneAudio;
protected NSMutableArray _nameToSprite;
protected int _actId;
#endregion

#region Properties
    protected static float IPADTOLOCAL
    {
        get
            {
            return Manager.sharedManager().configuration.iPadToLocalWP7Adjusted;
            }
    }
    
    /// <summary>
    /// Layout sizes are given in iPad pixels and scaled by the configured factor; with a factor of
    /// 0.5, GRID_WIDTH is 7.5.
    /// </summary>
    protected static float GRID_WIDTH
          {
        get
            {
            return 15f * IPADTOLOCAL;
            }
    }
    protected static CGPoint OUTSIDE_SCREEN_POS
          {
        get
            {
            return new CGPoint(-10000f, -10000f);
            }

    }
    protected static byte OPACITY_VALUE
          {
        get
            {
            return 204;
            }
    }

    protected static float MID_GRID_BAR_HEIGHT
          {
        get
            {
            return 320f * IPADTOLOCAL; 
            }
    }

    protected static float BOTTOM_SQUARE_HEIGHT
          {
        get
            {
            return 335f * IPADTOLOCAL;
            }
    }
#endregion

#region Inheritance Methods
    public virtual object initWithSquareCount(int totalSquareCount, int actId) 
    {
	if (base.init() != null) 
	    {
	    _currentSquare = 0;
	    _totalSquares = totalSquareCount;
        _actId = actId;
        _cutsceneAudio = null;
        _sceneAnimators = new NSMutableArray().init();
        _scenes = new NSMutableArray().init();
        _squares = new NSMutableArray().init();
        _sceneBlacks = new NSMutableArray().init();
        _nameToSprite = new NSMutableArray().init();
        // Adds one empty dictionary per square, so square n's entry sits at index n - 1.
        for (int i = 0; i < totalSquareCount; ++i)
            {
						NSMutableDictionary nd = NSMutableDictionary.dictionary();
            _nameToSprite.addObject(nd);
            }
        // Called only after the collections are created, so the subclass implementation can use
        // them.
        setupBlackCovers();
	    _inputLayer = new InputLayer().init() as InputLayer;
	    _inputLayer.@delegate = this;
	    base.addChild(_inputLayer, 20);
	    }
	return this;
	}

    public void afterSetupStage()
        {
        // Setup current scene
        setupGrid();
        fadeInComicSquare(1);

        SimpleAudioEngine.sharedEngine().pauseBackgroundMusic();
        }

    public override void preDealloc()
        {
	_sceneAnimators.release();
	_scenes.release();
	_squares.release();
	_sceneBlacks.release();
	_nameToSprite.release();
	base.preDealloc();
	}

    public void ccTouchesBegan(NSSet touches, UIEvent @event)
        {
        string sceneName = null;
        NSArray them, two;
        them = NSArray.arrayWithObjects("type", "act", null);
        two = null;
	    // Once every square is revealed, a touch calls fadeOutScene{total}; otherwise it calls the
	    // next square's fadeToScene. With 4 squares and 2 revealed, the selector is fadeToScene3.
	    if (_currentSquare >= _totalSquares)
		    {
		    sceneName = NSString.stringWithFormat("fadeOutScene%d", _totalSquares);
            two = NSArray.arrayWithObjects("fullSkip", NSNumber.numberWithInt(_actId).stringValue(), null);
		    }
	    else
		    {
		    sceneName = NSString.stringWithFormat("fadeToScene%d", _currentSquare + 1);
            two = NSArray.arrayWithObjects("partialSkip", NSNumber.numberWithInt(_actId).stringValue(), null);
		    }
        NSDictionary dd = NSDictionary.dictionaryWithObjects(two,them);
	    ObjectRTTID.performSelector(this, NSObject.NSSelectorFromString(sceneName));
        }
    
    public void endCutscene()
        {
	    // Actions are stopped and children removed before the scene is replaced. The next scene is
	    // built from the act id and shown behind a one-second fade.
	    base.stopAllActions();
	    removeAllChildrenWithCleanup(true);
        if (_cutsceneAudio.isPlaying)
            {
            _cutsceneAudio.fadeOut();
            }
        CCScene initNextScene = Manager.sharedManager().realInitSinglePlayerLevelWithAct((ActLevelLoaderId)_actId);
	    CCDirector.sharedDirector().replaceScene(CCFadeTransition.transitionWithDuration(1f,initNextScene));
        }
#endregion

#region Setup Methods
    public abstract void setupBlackCovers();
    public abstract void setupGrid();
#endregion	

#region Actions

    public void fadeInComicSquare(int squareNum)
        {
        string runableSelectorName = NSString.stringWithFormat("playScene%d", squareNum);
        
        CCPropertyAction firstFade = CCPropertyAction.actionWithDuration(FADE_DURATION, "opacity", OPACITY_VALUE,0f);
        
                
    
	    // playScene{n} runs only after the cover has faded from 204 to 0, because it is the second
	    // step of this sequence.
	    CCIntervalAction blackFadeSequence = CCSequence.actions(firstFade, CCCallFunc.actionWithTarget(this, NSObject.NSSelectorFromString(runableSelectorName)), null);
        CCPropertyAction secondFade = CCPropertyAction.actionWithDuration(FADE_DURATION, "opacity", 0f, OPACITY_VALUE);
        
        // Runs only when squareNum is one past _currentSquare, so repeated and skipped calls are
        // ignored. With 2 squares revealed, a call for 3 runs and sets the count to 3, and a
        // second call for 3 does nothing. The count rises at once, before the fade finishes.
        if(_currentSquare == squareNum - 1)
		    {
		    _currentSquare++;
		    if (squareNum == 1)
			    {
			    CCSprite firstBlack = (CCSprite) (_sceneBlacks.objectAtIndex(squareNum - 1));
			    firstBlack.runAction(blackFadeSequence);
			    }
		    else
			    {
			    // From square 2 on, the previous square's cover fades back up to 204 while the new
			    // one clears.
			    CCSprite firstBlack = (CCSprite) (_sceneBlacks.objectAtIndex(squareNum - 2));
			    CCSprite secondBlack = (CCSprite) (_sceneBlacks.objectAtIndex(squareNum - 1));
			    firstBlack.runAction(secondFade);
			    secondBlack.runAction(blackFadeSequence);
			    }
		    }
        }
#endregion

#region Helper Methods
    public void hideNode(CCNode node)
        {
	    node.visible = false;
        }
    
    public void showNode(CCNode node)
        {
	    node.visible = true;
        }
#endregion
}
