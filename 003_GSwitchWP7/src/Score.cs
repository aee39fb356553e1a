/*
 * Keeps the story-mode score as a banked total plus a distance bonus for the stretch between the
 * last checkpoint and the next one, and shows it in labels on the controller.
 * notifyCheckpointReached banks a fixed bonus and a time bonus that shrinks the longer the stretch
 * took, then resets the stretch and writes checkpoint, score and best to the savegame. tick
 * advances the stretch timer, refreshes the labels every 0.1 seconds and saves the time spent.
 * updateLabels counts the fresh time bonus up into the shown score over one second.
 * connectToController creates the labels, so it must run before tick, updateLabels,
 * notifyCheckpointReached or dealloc.
 */
using cocos2d;
using CocosDenshion;

public class Score : NSObject
{
	const float TIME_BONUS_ADD_TIME = 1.0f;
	const float TIME_BONUS_FADE_TIME = 0.2f;
	
	/// <summary>
	/// -1 means no checkpoint has been passed yet and distances are measured from the spawn point.
	/// </summary>
	int _currentCheckpoint;
	/// <summary>
	/// Furthest checkpoint reached in act 0, saved as the savegame's practice checkpoint.
	/// </summary>
	int _currentPracticeCheckpoint;
	int _selectedPracticeCheckpoint;
	
	/// <summary>
	/// Seconds spent since the last checkpoint; calcTimeBonus turns it into the time bonus.
	/// </summary>
	float _timeWithinCheckpoint;
	/// <summary>
	/// Banked total including the checkpoint and time bonuses of every checkpoint passed.
	/// </summary>
	float _scoreAtCheckpointStart;
	
	/// <summary>
	/// Recomputed by updateLabels from the player's progress toward the next checkpoint.
	/// </summary>
	float _currentDistanceBonus;
	
	CCBitmapFontAtlas _scoreLabel;
	CCBitmapFontAtlas _scoreLabelHL;
	
	CCLabel _highestScoreLabel;
	
	float _timeToNextUpdate;
	/// <summary>
	/// Holds the negated last time bonus, which updateLabels lerps toward 0 for the count-up.
	/// </summary>
	float _timeBonusToAdd;
	/// <summary>
	/// Counts down from TIME_BONUS_ADD_TIME in tick; below zero the count-up is finished.
	/// </summary>
	float _timeBonusAddedTime;
	
	bool _allowLabelUpdate;
	/// <summary>
	/// Starts false and is set only in updateLabels, so the highlight fires at most once per Score
	/// object.
	/// </summary>
	bool _isAboveHighestScore;
	
	// GET
	public float scoreAtCheckpointStart {
		get { return _scoreAtCheckpointStart; }
	}
	
	public void newHighscore()
	{
		_scoreLabelHL.visible = true;
		_scoreLabelHL.opacity = 0;
		
		CCInstantAction action = CCCallFuncN.actionWithTarget(this, new SEL("hideCallback"));
		var seq = CCSequence.actions(CCFadeIn.actionWithDuration(TIME_BONUS_FADE_TIME), CCFadeOut.actionWithDuration(0.8f), action, null);
		
		_scoreLabelHL.runAction(seq);
	}
	
	// GET
	public float currentScore {
		// Leaves out the count-up offset, so during the first second after a checkpoint this can
		// be ahead of the label.
		get { return _scoreAtCheckpointStart + _currentDistanceBonus; }
	}
	
	// GET
	public int lastTimeBonusAdded {
		// For example, a time bonus of 245 is stored as -245 and returned as 245.
		get { return (int)-_timeBonusToAdd; }
	}
	
	public float calcCheckpointBonus(int checkpoint)
	{
		// Checkpoint n is worth (n + 1) * 100: checkpoint 0 gives 100 and checkpoint 4 gives 500.
		return (float)(checkpoint + 1) * 100;
	}
	
	/// <summary>
	/// For checkpoint 1 the maximum is 200 * 2.5 = 500; after 30 seconds factor = 150 / 500 = 0.3,
	/// (1 - 0.3)^2 = 0.49, so the bonus is 245, reaching 0 at 100 seconds.
	/// </summary>
	public float calcTimeBonus(int checkpointNumber)
	{
		// Determine max time bonus for this checkpoint
		float maxTimeBonus = calcCheckpointBonus(checkpointNumber) * 2.5f;
		
		// How many seconds are we at?
		float factor = ((_timeWithinCheckpoint * 5) / maxTimeBonus);
		// Capping at 1 matters because (1 - factor)^2 would grow again past 1, so a very slow
		// stretch would otherwise earn more.
		factor = StdC.fminf(1f, factor);
		
		// Inverse distance, nice!
		float realFactor = (-factor + 1) * (-factor + 1);
		
		return realFactor * maxTimeBonus;
	}
	
	/// <summary>
	/// Returns how far the front player is along the current stretch: with the previous checkpoint
	/// at x 1000, the next at 3000 and the player at 2500, the result is 0.75.
	/// </summary>
	public float calcCheckpointCompletionFactor()
	{
		float playerX = Manager.sharedManager().controller.frontPlayer.position.x;
		float prevX = 0f;
		
		if (_currentCheckpoint < 0) {
			prevX = Manager.sharedManager().controller.spawnPointEntityInfo.screenPosition.x;
		} else {
			prevX = Manager.sharedManager().controller.collider.getCheckpointByNumber(_currentCheckpoint).getXValue();
		}
		
		var nextCheckpoint = Manager.sharedManager().controller.collider.getCheckpointByNumber(_currentCheckpoint + 1);
		float nextX = nextCheckpoint == null ? 0f : nextCheckpoint.getXValue();
		
		// Done here
		return StdC.clampf((playerX - prevX) / (nextX - prevX), 0f, 1f);
	}
	
	/// <summary>
	/// Rewinds the run to before the first checkpoint with nothing banked, clears the tutorial flag
	/// and game time, and stops tick until reset.
	/// </summary>
	public void restartHighscores()
	{
		_currentCheckpoint = -1;
		_scoreAtCheckpointStart = 0f;
		_timeWithinCheckpoint = 0f;
		
		Savegame.sharedSavegame().didTutorial = false;
		Savegame.sharedSavegame().gameTime = 0f;
		
		_allowLabelUpdate = false;
	}
	
	/// <summary>
	/// Wipes every act's saved progress, the endless data and the practice checkpoint, and clears
	/// scores through Norronor.sharedNorronor().
	/// </summary>
	public static void resetHighscores()
	{
		Savegame.sharedSavegame().resetAllActs();
		Savegame.sharedSavegame().resetEndless();
		Savegame.sharedSavegame().currentPracticeCheckpoint = -1;
		Savegame.sharedSavegame().didTutorial = false;
		Savegame.sharedSavegame().gameTime = 0f;
		
		Norronor.sharedNorronor().clearMyScores();
	}
	
	public void reset()
	{
		_allowLabelUpdate = true;
	}
	
	/// <summary>
	/// Both checkpoint counters start at -1, before any checkpoint.
	/// </summary>
	public override object init() {
		if (base.init() != null) {
			_currentCheckpoint = -1;
			_currentPracticeCheckpoint = -1;
			_timeWithinCheckpoint = 0f;
			_scoreAtCheckpointStart = 0f;
			_currentDistanceBonus = 0f;
			
			// Reset variables
			_timeToNextUpdate = 0f;
			_timeBonusAddedTime = 0f;
			
			_allowLabelUpdate = true;
		}
		
		return this;
	}
	
	/// <summary>
	/// Saves the banked total, not the distance bonus, so a resumed run starts from the last
	/// checkpoint's score; the act's best only ever goes up.
	/// </summary>
	public void updateSavegame()
	{
		int act = Manager.sharedManager().controller.currentAct;
		
		// Store position
		Savegame.sharedSavegame().setCurrentCheckpoint(_currentCheckpoint, act);
		
		// Store score
		Savegame.sharedSavegame().setCurrentScore(_scoreAtCheckpointStart, act);
		
		// New highest score?
		if (Savegame.sharedSavegame().highestScoreForAct(act) < _scoreAtCheckpointStart) {
			Savegame.sharedSavegame().setHighestScore(_scoreAtCheckpointStart, act);
		}
		
		if (act == 0) {
			Savegame.sharedSavegame().currentPracticeCheckpoint = _currentPracticeCheckpoint;
		}
	}
	
	public override void dealloc()
	{
		_scoreLabel.release();
		_scoreLabelHL.release();
		
		// Saves checkpoint and score on teardown, after releasing the labels.
		updateSavegame();
		
		base.dealloc();
	}
	
	/// <summary>
	/// Resumes at a saved checkpoint: init sets the defaults and the arguments then replace them,
	/// including the time already spent, so the time bonus keeps shrinking.
	/// </summary>
	public virtual object initInCheckpoint(int checkpoint, float prevScore, float time, int practiceCheckpoint) {
		if (init() != null) {
			// Set current checkpoint
			_currentCheckpoint = checkpoint;
			_currentPracticeCheckpoint = practiceCheckpoint;
			_timeWithinCheckpoint = time;
			_scoreAtCheckpointStart = prevScore;
			_currentDistanceBonus = 0f;
		}
		
		return this;
	}
	
	public void connectToController(Controller controller)
	{
		// Add labels to the controller
		CGSize size = CCDirector.sharedDirector().winSize();
		
		var path = Manager.sharedManager().bundle.pathForResource("scoreFont", "fnt");
		_scoreLabel = new CCBitmapFontAtlas().initWithString("0000000 points", path);
		_scoreLabel.anchorPoint = new CGPoint(1f, 1f);
		_scoreLabel.position = new CGPoint(size.width - 3, size.height);
		controller.addChild(_scoreLabel, 50);
		
		path = Manager.sharedManager().bundle.pathForResource("scoreFontHL", "fnt");
		
		_scoreLabelHL = new CCBitmapFontAtlas().initWithString("0000000 points", path);
		_scoreLabelHL.anchorPoint = new CGPoint(1f, 1f);
		_scoreLabelHL.position = _scoreLabel.position;
		_scoreLabelHL.visible = false;
		controller.addChild(_scoreLabelHL, 51);
		
		// See if score components are needed
		int act = controller.currentAct;
		// The Best label exists only once the act has been completed; otherwise the field stays
		// null, which updateLabels checks.
		var completedAct = Savegame.sharedSavegame().completedAct(act);
		
		if (completedAct) {
			// Labels
			_highestScoreLabel = new CCLabel().initWithString(
				"Best: 0",
				"defaultFont",
				24 * Manager.sharedManager().configuration.iPadToLocal
			);
			
			_highestScoreLabel.position = new CGPoint(_scoreLabel.position.x,
			                                              (_scoreLabel.position.y) - _scoreLabel.contentSize.height * 0.85f);
			_highestScoreLabel.anchorPoint = new CGPoint(1f, 1f);
			_highestScoreLabel.setColor(new ccColor3B(153, 251, 255));
			controller.addChild(_highestScoreLabel, 51);
			
			// Shows the act's saved best, truncated to an int.
			_highestScoreLabel.setString(NSString.stringWithFormat(NSObject.NSLocalizedString("Best:", "Score") + " %d", (int)Savegame.sharedSavegame().highestScoreForAct(controller.currentAct)));
		}
	}

	public void notifyCheckpointReached(int checkpointNumber)
	{
		// Only forward progress scores; a checkpoint at or below the current one is ignored.
		if (checkpointNumber > _currentCheckpoint) {
			// Calculate extra time bonus
			float timeBonus = calcTimeBonus(checkpointNumber);
			float bonus = calcCheckpointBonus(checkpointNumber);
			
			_timeBonusToAdd = -timeBonus;
			_timeBonusAddedTime = TIME_BONUS_ADD_TIME;
			
			// Update score, does NOT update checkpoint
			_scoreAtCheckpointStart += (bonus + timeBonus);
			
			// Reports the banked total, passing the current act as the second argument.
			GKAchievementSubmitter.sharedGKAchievementSubmitter().updateScore((long)_scoreAtCheckpointStart, Manager.sharedManager().controller.currentAct);
			
			_timeWithinCheckpoint = 0f;
			_currentDistanceBonus = 0f;
			
			// Animate weeeeeee
			_timeToNextUpdate = 0f;
			
			// NOW update
			_currentCheckpoint = checkpointNumber;
			
			// Checkpoint 30 is treated as the end: the count-up is cancelled so the full banked
			// total shows at once.
			if (checkpointNumber == 30) {
				_timeBonusToAdd = 0f;
				_timeBonusAddedTime = 0f;
			}
			
			// Show HL labels
			_scoreLabelHL.visible = true;
			// Same highlight flash as newHighscore.
			_scoreLabelHL.opacity = 0;
			
			CCInstantAction action = CCCallFuncN.actionWithTarget(this, new SEL("hideCallback"));
			var seq = CCSequence.actions(CCFadeIn.actionWithDuration(TIME_BONUS_FADE_TIME), CCFadeOut.actionWithDuration(0.8f), action, null);
			
			_scoreLabelHL.runAction(seq);
			
			int act = Manager.sharedManager().controller.currentAct;
			
			// If this checkpoint is higher than practice checkpoint and is not end, update
			if (_currentCheckpoint > _currentPracticeCheckpoint && checkpointNumber < 30 && act == 0) {
				// Checkpoint 30 is excluded, so the practice checkpoint never points at the end.
				_currentPracticeCheckpoint = _currentCheckpoint;
			}

			// Saves after every new checkpoint so progress survives a restart.
			updateSavegame();
		}
	}
	
	public void hideCallback(CCNode node)
	{
		node.visible = false;
	}
	
	public void notifyStoryEnd()
	{
		// Clears the run first, then marks the act completed, so the next run of this act gets the
		// Best label.
		restartHighscores();
		
		int act = Manager.sharedManager().controller.currentAct;
		
		Savegame.sharedSavegame().setCompleted(true, act);
	}
	
	public void updateLabels()
	{
		// Update BONUS
		float factor = calcCheckpointCompletionFactor();
		// Uses the bonus of the checkpoint being approached: after checkpoint 2 the next is worth
		// 400, so halfway there the distance bonus is 200.
		float bonus = calcCheckpointBonus(_currentCheckpoint + 1);
		
		_currentDistanceBonus = Utils.lerp(0, bonus, factor);
		
		// factor2 goes from 0 right after a checkpoint to 1 a second later; with a bonus of 245
		// and 0.5 seconds left, about -122 is shown, so the label climbs to the banked total.
		float factor2 = 1.0f - StdC.fmaxf(0f, _timeBonusAddedTime) / TIME_BONUS_ADD_TIME;
		float timeBonusToShow = Utils.lerp(_timeBonusToAdd, 0, factor2);
		
		// The int cast truncates the fractional part before display and comparison.
		int result = (int)(_scoreAtCheckpointStart + _currentDistanceBonus + timeBonusToShow);
		string scoreStr = NSString.stringWithFormat("%d", result);
		_scoreLabel.setString(scoreStr);
		
		// Both labels should be updated!
		if (_scoreLabelHL.visible) {
			_scoreLabelHL.setString(scoreStr);
		}
		
		int act = Manager.sharedManager().controller.currentAct;
		var completedAct = Savegame.sharedSavegame().completedAct(act);
		
		if (completedAct) {
			// Here equalling the act's best already counts as a new high score.
			if (!_isAboveHighestScore && result >= Savegame.sharedSavegame().highestScoreForAct(Manager.sharedManager().controller.currentAct)) {
				// New high score!
				newHighscore();
				
				((PreprocessedLevelLoader)Manager.sharedManager().controller.loader).notifyHighscoreReached();
				
				// Done!
				_isAboveHighestScore = true;
			}
			
			// Update highest score labels if there's one
			if (_isAboveHighestScore && _highestScoreLabel != null) {
				// While above the best, the Best label shows the score currently displayed.
				_highestScoreLabel.setString(NSString.stringWithFormat(NSObject.NSLocalizedString("Best:", "Score") + " %d", result));
			}
		}
	}
	
	public void tick(float delta)
	{
		if (_allowLabelUpdate && !Manager.sharedManager().controller.gamePaused) {
			// The stretch timer only runs while unpaused, so pausing does not shrink the time
			// bonus.
			_timeWithinCheckpoint += delta;
			_timeToNextUpdate -= delta;
			_timeBonusAddedTime -= delta;
			
			if (_timeToNextUpdate < 0) {
				updateLabels();
				
				_timeToNextUpdate = 0.1f;
			}
			
			int act = Manager.sharedManager().controller.currentAct;
			
			// Saved every tick so a resumed run can restore the stretch time through
			// initInCheckpoint.
			Savegame.sharedSavegame().setTimeSpentInLastCheckpoint(_timeWithinCheckpoint, act);
		}
	}
	
}
