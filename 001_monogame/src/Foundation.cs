// Small Foundation types the glue and the game name.

// Memory zones do not exist in managed code: only null is ever passed.
public class NSZone
{
}

// Marks objects that copy themselves through NSObject.copyWithZone.
public interface NSCopying
{
	object copyWithZone(NSZone zone);
}

public enum NSComparisonResult
{
	/// <summary>
	/// The values match the sign of a comparison. The short aliases below reuse them, so both
	/// spellings compare equal.
	/// </summary>
	NSOrderedAscending = -1,
	NSOrderedSame = 0,
	NSOrderedDescending = 1,

	OrderedAscending = NSOrderedAscending,
	OrderedSame = NSOrderedSame,
	OrderedDescending = NSOrderedDescending,
}

public enum NSStringEncoding
{
	NSUTF8StringEncoding = 4,
}
