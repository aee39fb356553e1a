// Gives the image and the name of an achievement id (GKAchievementSubmitter is its own source).

public interface AchievementDataSource
{
	/// <summary>
	/// Returns a string naming the image, not the image itself.
	/// </summary>
	string imageForIdentifier(string identifier);
	string nameForIdentifier(string identifier);
}
