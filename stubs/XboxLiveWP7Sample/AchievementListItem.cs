// Stands in for the XNA "Xbox LIVE for Windows Phone" sample's AchievementListItem: one row of the achievements list (name, description, gamerscore), dimmed while not earned.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XboxLiveWP7Sample
{
	public class AchievementListItem
	{
		readonly Microsoft.Xna.Framework.GamerServices.Achievement achievement;
		readonly SpriteFont mainFont;
		readonly SpriteFont detailFont;

		public AchievementListItem(GraphicsDevice graphicsDevice, Microsoft.Xna.Framework.GamerServices.Achievement achievement, SpriteFont mainFont, SpriteFont detailFont)
		{
			this.achievement = achievement;
			this.mainFont = mainFont;
			this.detailFont = detailFont;
		}

		public Vector2 Position { get; set; }
		public Vector2 Size { get; set; }

		// Draws inside the caller's Begin/End, moved by offset.
		public void Draw(SpriteBatch spriteBatch, Vector2 offset)
		{
			Vector2 position = Position + offset;
			Color color = achievement.IsEarned ? Color.White : Color.Gray;

			spriteBatch.DrawString(mainFont, achievement.Name, position, color);
			spriteBatch.DrawString(detailFont, achievement.Description, position + new Vector2(0, mainFont.LineSpacing), color);

			string score = achievement.GamerScore + " G";
			Vector2 scoreSize = mainFont.MeasureString(score);
			spriteBatch.DrawString(mainFont, score, position + new Vector2(Size.X - scoreSize.X, 0), color);
		}
	}
}
