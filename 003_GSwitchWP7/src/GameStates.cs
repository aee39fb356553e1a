// Music states used by SoundManager and tutorial screen states used by TutorialScreen.

public enum MusicState
{
	/// <summary>
	/// Stopped is explicitly 0, so a default-initialised field reads as stopped.
	/// </summary>
	kMusicStateStopped = 0,
	kMusicStatePlaying,
	kMusicStatePaused,
	kMusicStateFadingIn,
	kMusicStateFadingOut
}

public enum TutorialState
{
	kFadingIn = 0,
	kRunning,
	kFadingOut
}
