/// <summary>
/// Four empty classes in two base-and-derived pairs; each has only a parameterless constructor and
/// no other members.
/// </summary>
public class GKLeaderboardViewController {
	public GKLeaderboardViewController(){}
}

public class GKLeaderboardVC : GKLeaderboardViewController {
	public GKLeaderboardVC(){}
}

public class GKAchievementViewController {
	public GKAchievementViewController(){}
}

public class GKAchievementVC : GKAchievementViewController {
	public GKAchievementVC(){}
}
