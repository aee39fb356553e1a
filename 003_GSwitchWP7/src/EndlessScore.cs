/*
 * Tracks an endless run's score as the horizontal distance the front player has moved from the
 * spawn point, divided by the configuration's iPadToLocal factor, and shows it in labels on the
 * controller. connectToController creates the labels, so it must run before reset, tick,
 * updateLabels, submit or dealloc. tick recomputes the score every 0.1 seconds and posts an
 * "endlessScoreChanged" notification every second, and updateLabels flashes a highlight label the
 * first time the run passes the saved best. submit saves a higher score, reports it to the endless
 * leaderboard and stops tick until reset.
 */
using cocos2d;
using CocosDenshion;

public class EndlessScore : NSObject
{
	const float TIME_BONUS_ADD_TIME = 1.0f;
	/// <summary>
	/// Fade-in time of the highlight flash; the fade-out after it lasts 0.8 seconds.
	/// </summary>
	const float TIME_BONUS_FADE_TIME = 0.2f;
	
	CCBitmapFontAtlas _scoreLabel;
	CCBitmapFontAtlas _scoreLabelHL;
	
	/// <summary>
	/// Starts at the default 0, so the first unpaused tick with a positive delta refreshes the
	/// score at once.
	/// </summary>
	float _timeToNextUpdate;
	float _timeToNextNotification;
	int _currentScore;
	/// <summary>
	/// Once true, the highlight cannot fire again in this run, and the Best label follows the
	/// current score.
	/// </summary>
	bool _isAboveHighestScore;
	
	/// <summary>
	/// Cleared by submit and set again by init and reset; tick does nothing while it is false.
	/// </summary>
	bool _allowLabelUpdate;
	
	CCLabel _highestScoreLabel;
	
	// GET
	public int currentScore {
		get {
			return _currentScore;
		}
	}
	
	public override object init() {
		if (base.init() != null) {
			// A saved best of zero or less counts as already passed, so a first run gets no flash
			// and the Best label tracks the score from the start.
			_isAboveHighestScore = (Savegame.sharedSavegame().highestEndlessScore <= 0);
			_currentScore = 0;
			_allowLabelUpdate = true;
		}
		
		return this;
	}
	
	public override void dealloc()
	{
		_scoreLabel.release();
		_scoreLabelHL.release();
		
		_highestScoreLabel.release();
		
		base.dealloc();
	}
	
	public void newHighscore()
	{
		// Starts the highlight at zero opacity, fades it in and out, then hideCallback hides it so
		// updateLabels stops writing to it.
		_scoreLabelHL.visible = true;
		_scoreLabelHL.opacity = 0;
		
		CCInstantAction action = CCCallFuncN.actionWithTarget(this, new SEL("hideCallback"));
		var seq = CCSequence.actions(CCFadeIn.actionWithDuration(TIME_BONUS_FADE_TIME), CCFadeOut.actionWithDuration(0.8f), action, null);
		
		_scoreLabelHL.runAction(seq);
	}
	
	public void updateLabels()
	{
		// The comparison is strict: with a saved best of 500, a score of 500 does not trigger the
		// flash but 501 does.
		if (!_isAboveHighestScore && _currentScore > Savegame.sharedSavegame().highestEndlessScore) {
			// New high score!
			newHighscore();
			
			((EndlessLevelLoader)Manager.sharedManager().controller.loader).notifyHighscoreReached();
			
			// Done!
			_isAboveHighestScore = true;
		}
		
		// Update highest score labels if there's one
		if (_isAboveHighestScore) {
			_highestScoreLabel.setString(NSString.stringWithFormat(NSObject.NSLocalizedString("Best:", "Score") + " %d", _currentScore));
		}
		
		string str = NSString.stringWithFormat("%d", _currentScore);
		_scoreLabel.setString(str);
		
		// The highlight label is only rewritten while it is showing, so it matches the main label
		// during the flash.
		if (_scoreLabelHL.visible) {
			_scoreLabelHL.setString(str);
		}
	}
	
	public void reset()
	{
		_allowLabelUpdate = true;
		
		_currentScore = 0;
		_isAboveHighestScore = (Savegame.sharedSavegame().highestEndlessScore <= 0);
		updateLabels();
		
		// A label with no parent was removed from the controller, so all three are added again
		// with z-orders 50 and 51, keeping the highlight and Best labels above the main one.
		if (_scoreLabel.parent == null) {
			Manager.sharedManager().controller.addChild(_scoreLabel, 50);
			Manager.sharedManager().controller.addChild(_scoreLabelHL, 51);
			Manager.sharedManager().controller.addChild(_highestScoreLabel, 51);
		}
	}
	
	public void hideCallback(CCNode node)
	{
		node.visible = false;
	}
	
	public void tick(float delta)
	{
		if (_allowLabelUpdate && !Manager.sharedManager().controller.gamePaused) {
			_timeToNextUpdate -= delta;
			_timeToNextNotification -= delta;
			
			if (_timeToNextUpdate < 0) {
				// For example, front player at x 1300, spawn at 100 and iPadToLocal 2 give (1300 -
				// 100) / 2 = 600; the int cast truncates toward zero.
				_currentScore = (int)((Manager.sharedManager().controller.frontPlayer.position.x - Manager.sharedManager().controller.spawnPointEntityInfo.screenPosition.x) / Manager.sharedManager().configuration.iPadToLocal);
				updateLabels();
				
				_timeToNextUpdate = 0.1f;
			}
			
			if (_timeToNextNotification < 0) {
				// The payload holds the current score under "valueToReach" and the name
				// "endlessScore" under "valueName".
				NSMutableDictionary dict = NSMutableDictionary.dictionaryWithCapacity(2);
				dict.setObject(NSNumber.numberWithInt(_currentScore), "valueToReach");
				dict.setObject("endlessScore", "valueName");
				
				NSNotificationCenter.defaultCenter().postNotificationName(@"endlessScoreChanged", this, dict);
				
				_timeToNextNotification = 1f;
			}
		}
	}
	
	public void submit()
	{
		// To ensure correct highest score and achievements even if possibly missed an update, recalculate
		updateLabels();
		
		if (Savegame.sharedSavegame().highestEndlessScore < _currentScore) {
			Savegame.sharedSavegame().highestEndlessScore = _currentScore;
			GKAchievementSubmitter.sharedGKAchievementSubmitter().updateScore(_currentScore, @global.ENDLESS_MODE_LEADERBOARD);
		}
		
		// Blocks further tick updates, so the submitted score stays on screen until reset.
		_allowLabelUpdate = false;
	}
	
	public void connectToController(Controller controller)
	{
		// Add labels to the controller
		CGSize size = CCDirector.sharedDirector().winSize();
		
		var path = Manager.sharedManager().bundle.pathForResource("scoreFont", "fnt");
		_scoreLabel = new CCBitmapFontAtlas().initWithString("0000000 points", path);
		_scoreLabel.anchorPoint = new CGPoint(1f, 1f);
		// Anchor (1,1) placed at the window size pins the label's top-right corner to the screen's
		// top-right corner.
		_scoreLabel.position = NSObject.ccpFromSize(size);
		controller.addChild(_scoreLabel, 50);
		
		path = Manager.sharedManager().bundle.pathForResource("scoreFontHL", "fnt");
		
		_scoreLabelHL = new CCBitmapFontAtlas().initWithString("0000000 points", path);
		_scoreLabelHL.anchorPoint = new CGPoint(1f, 1f);
		_scoreLabelHL.position = NSObject.ccpFromSize(size);
		_scoreLabelHL.visible = false;
		controller.addChild(_scoreLabelHL, 51);
		
		_highestScoreLabel = new CCLabel().initWithString(
			NSObject.NSLocalizedString("Best:", "Score") + " 0",
			"defaultFont",
			24 * Manager.sharedManager().configuration.iPadToLocal
		);
		// Puts the Best label 2 units left of the score label's right edge and 85% of its height
		// below its top.
		_highestScoreLabel.position = new CGPoint(_scoreLabel.position.x - 2f,
		                                              (_scoreLabel.position.y) - _scoreLabel.contentSize.height * 0.85f);
		_highestScoreLabel.anchorPoint = new CGPoint(1f, 1f);
		_highestScoreLabel.setColor(new ccColor3B(153, 251, 255));
		controller.addChild(_highestScoreLabel, 51);
		
		// Shows the saved best first; if the run already counts as above it, the updateLabels call
		// right after replaces it with the current score.
		_highestScoreLabel.setString(NSString.stringWithFormat(NSObject.NSLocalizedString("Best:", "Score") + " %d", Savegame.sharedSavegame().highestEndlessScore));
		updateLabels();
	}
}
