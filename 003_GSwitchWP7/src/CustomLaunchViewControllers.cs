// The iOS debug screens that launch a custom level or an endless run (menus keep them and end them when leaving).

public class CustomLaunchLevelViewController : UIViewController
{
	// Removes the debug screen: none is ever shown on this platform, so there is nothing to remove.
	public void end()
	{
	}
}

/// <summary>
/// Kept so menus can end it exactly as they end the level screen.
/// </summary>
public class CustomLaunchEndlessViewController : UIViewController
{
	// Removes the debug screen: none is ever shown on this platform, so there is nothing to remove.
	public void end()
	{
	}
}
