// States of a SoundSource.

public enum SoundState
{
	/// <summary>
	/// Stopped is zero, so a default-initialized SoundState reads as stopped.
	/// </summary>
	kSoundStateStopped = 0,
	kSoundStatePlaying,
	kSoundStatePaused,
	kSoundStateFadingIn,
	kSoundStateFadingOut
}
