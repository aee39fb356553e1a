// Network connection kinds returned by Utils.getConnectionType.

public enum ConnectionType
{
	/// <summary>
	/// The only kind defined here; 0 means no connection.
	/// </summary>
	kConnectionTypeNone = 0
}
