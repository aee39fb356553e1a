// Told by an Animation when a non-looping animation has finished.

public interface AnimationTarget
{
	/// <summary>
	/// Animation.tick calls this once per loop boundary crossed, so it can repeat.
	/// </summary>
	void animationFinished(Animation animation);
}
