// Stages of ScreenTransition.

public enum SceneTransitionState
{
	/// <summary>
	/// Zero, the default, so an unassigned SceneTransitionState field reads as stopped.
	/// </summary>
	kStopped = 0,
	kFirstStageStarted,
	kFirstStageCompleted,
	kSecondStageStarted,
	kSecondStageComeplted
}
