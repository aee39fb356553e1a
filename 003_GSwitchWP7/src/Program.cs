using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

// The start, missing from the first commit: the desktop window stands for the phone,
// the mouse for its touch screen and Escape for its back key.
public static class Program
{
	[STAThread]
	public static void Main(string[] args)
	{
		GSwitchAppDelegate appDelegate = new GSwitchAppDelegate();
		appDelegate.ConstructDLC(0, new LaunchParameters());
		using (Cocos2DGame game = new Cocos2DGame(appDelegate, true))
		{
			game.GraphicsDeviceManager.IsFullScreen = false;
			TouchPanel.EnableMouseTouchPoint = true;
			appDelegate.InitDLC(game);
			game.Components.Add(new BackKey(game, appDelegate));
			game.Components.Add(new MouseTouch(game));
			game.Run();
		}
	}

	class BackKey : GameComponent
	{
		GSwitchAppDelegate appDelegate;
		bool wasDown;

		public BackKey(Game game, GSwitchAppDelegate appDelegate) : base(game)
		{
			this.appDelegate = appDelegate;
		}

		public override void Update(GameTime gameTime)
		{
			bool down = Game.IsActive && Keyboard.GetState().IsKeyDown(Keys.Escape);
			if (down && !wasDown)
				appDelegate.applicationBackButton(UIApplication.sharedApplication());
			wasDown = down;
		}
	}

	// MonoGame's SDL platform leaves the touch panel empty for the mouse (EnableMouseTouchPoint only works on Windows):
	// hand the left button to the touch panel as the Windows platform does, so the glue reads it as the touch screen.
	class MouseTouch : GameComponent
	{
		static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
			null, new Type[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
		bool wasDown;

		public MouseTouch(Game game) : base(game)
		{
		}

		public override void Update(GameTime gameTime)
		{
			MouseState mouse = Mouse.GetState();
			bool down = Game.IsActive && mouse.LeftButton == ButtonState.Pressed;
			if (down || wasDown)
			{
				TouchLocationState state = !wasDown ? TouchLocationState.Pressed : down ? TouchLocationState.Moved : TouchLocationState.Released;
				addEvent.Invoke(null, new object[] { 0, state, new Vector2(mouse.X, mouse.Y), true });
			}
			wasDown = down;
		}
	}
}
