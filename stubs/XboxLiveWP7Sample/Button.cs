// Stands in for the XNA "Xbox LIVE for Windows Phone" sample's Button: a text button drawn as a filled box, clicked by a touch pressed and released on it.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace XboxLiveWP7Sample
{
	public class Button
	{
		readonly GraphicsDevice graphicsDevice;
		readonly SpriteFont font;
		readonly string text;
		Texture2D pixel;
		bool pressed;

		public Button(GraphicsDevice graphicsDevice, SpriteFont font, string text)
		{
			this.graphicsDevice = graphicsDevice;
			this.font = font;
			this.text = text;
			IsVisible = true;
		}

		public Vector2 Position { get; set; }
		public Vector2 Size { get; set; }
		public bool IsVisible { get; set; }

		// Drawn highlighted (e.g. the leaderboard being shown).
		public bool IsLatched { get; set; }

		public event Action<object> OnClick;

		bool Contains(Vector2 point)
		{
			return point.X >= Position.X && point.X < Position.X + Size.X && point.Y >= Position.Y && point.Y < Position.Y + Size.Y;
		}

		// Returns true when the touch was on this button.
		public bool HandleTouch(TouchLocation touch)
		{
			if (!IsVisible)
			{
				pressed = false;
				return false;
			}

			bool inside = Contains(touch.Position);
			switch (touch.State)
			{
				case TouchLocationState.Pressed:
					pressed = inside;
					return inside;
				case TouchLocationState.Moved:
					if (pressed && !inside)
					{
						pressed = false;
					}
					return pressed;
				case TouchLocationState.Released:
					if (pressed && inside)
					{
						pressed = false;
						if (OnClick != null)
						{
							OnClick(this);
						}
						return true;
					}
					pressed = false;
					return false;
			}
			return false;
		}

		// Draws with its own Begin/End (callers draw buttons after ending their batch).
		public void Draw(SpriteBatch spriteBatch)
		{
			if (!IsVisible)
			{
				return;
			}
			if (pixel == null)
			{
				pixel = new Texture2D(graphicsDevice, 1, 1);
				pixel.SetData(new[] { Color.White });
			}

			Rectangle bounds = new Rectangle((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);
			Color fill = pressed ? Color.Gray : (IsLatched ? Color.DarkOrange : Color.DimGray);

			spriteBatch.Begin();
			spriteBatch.Draw(pixel, bounds, Color.White);
			spriteBatch.Draw(pixel, new Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, bounds.Height - 4), fill);
			Vector2 textSize = font.MeasureString(text);
			Vector2 textPosition = new Vector2((int)(Position.X + (Size.X - textSize.X) / 2), (int)(Position.Y + (Size.Y - textSize.Y) / 2));
			spriteBatch.DrawString(font, text, textPosition, Color.White);
			spriteBatch.End();
		}
	}
}
