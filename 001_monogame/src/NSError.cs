// GameKit's error codes (the same values as NSObject's GKError* constants).
public enum GKError
{
	GKErrorNotSupported = 1478959105,
	GKErrorInvalidPlayer = 1478959106,
	GKErrorGameUnrecognized = 1478959107,
	GKErrorInvalidParameter = 1478959108,
	GKErrorUnknown = 1478959109,
}

// An error handed to completion handlers; code is the GKError value.
public class NSError : NSObject
{
	public int code;

	public NSError(GKError error)
	{
		code = (int)error;
	}

	public override string description()
	{
		// Casts back to GKError so the text shows the constant's name. A code that is not in the
		// enum prints as its number.
		return "NSError " + (GKError)code;
	}
}
