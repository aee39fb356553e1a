// Player ids (colours) used by MultiPlayerLevelLoader, Controller and MultiplayerSelect.

public enum Players
{
	kPlayerYellow = 0,
	kPlayerGreen = 1,
	kPlayerRed = 2,
	kPlayerBlue = 3,
	/// <summary>
	/// There are four real colours; kPlayerNone lies past kPlayerCount.
	/// </summary>
	kPlayerCount = 4,
	kPlayerNone = 5
}
