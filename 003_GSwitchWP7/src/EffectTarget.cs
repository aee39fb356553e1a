// Told by an Effect when it has finished.

public interface EffectTarget
{
	/// <summary>
	/// The finished effect is passed in, so one target can serve several effects.
	/// </summary>
	void effectFinished(Effect effect);
}
