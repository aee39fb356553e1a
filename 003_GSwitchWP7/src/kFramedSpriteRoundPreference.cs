// How FramedSprite rounds the repeat count of its middle tiles.

public enum kFramedSpriteRoundPreference
{
	/// <summary>
	/// Zero, so rounding down is the default value.
	/// </summary>
	kFramedSpriteRoundDownward = 0,
	kFramedSpriteRoundClosest,
	kFramedSpriteRoundUpward
}
