// Game modes, level states, act ids and collider events used by Controller.

public enum GameMode
{
	kNormalMode = 0,
	/// <summary>
	/// kStoryMode is an alias of kNormalMode, so kPracticeMode continues from it and is 1.
	/// </summary>
	kStoryMode = kNormalMode,
	kPracticeMode,
	kCreditsMode,
	kEndlessMode,
	kMultiplayerMode,
	kRevengeMode
}

public enum LevelState
{
	kLevelStateStarting = 0,
	kLevelStateRunning,
	kLevelStateEndFall,
	kLevelStateFadeOut,
	kLevelStateStartCapture,
	kLevelStateEndCapture,
	kLevelStateEnding,
	kLevelStateWaitMPTutorial,
	kLevelStateFinished,
	kLevelStateManual
}

public enum ActLevelLoaderId
{
	kAct1 = 0,
	/// <summary>
	/// Sp0 and Sp1 are aliases that share the values of kAct1 and kAct2.
	/// </summary>
	Sp0 = kAct1,
	kAct2 = 1,
	Sp1 = kAct2
}

public interface ColliderEvents
{
	void playerDropped(Player player);
	void storeCheckpointData(Checkpoint cp);
	void notifyPursuitGuyDeath(Player pursuitGuy, Player player);
}
