// Stands in for Apple GameKit's matchmaking and view-controller delegate types (GKMatch, GKPlayerConnectionState, GK*ViewControllerDelegate), which the game only names; Game Center does not exist on this platform.
public interface GKLeaderboardViewControllerDelegate
{
}

public interface GKAchievementViewControllerDelegate
{
}

public interface GKMatchmakerViewControllerDelegate
{
}

public class GKMatch : NSObject
{
}

public enum GKPlayerConnectionState
{
	GKPlayerStateUnknown,
	GKPlayerStateConnected,
	GKPlayerStateDisconnected
}
