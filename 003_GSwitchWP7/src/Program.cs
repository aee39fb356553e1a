using System;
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
		using (Cocos2DGame game = new Cocos2DGame(appDelegate))
		{
			game.GraphicsDeviceManager.IsFullScreen = false;
			TouchPanel.EnableMouseTouchPoint = true;
			appDelegate.InitDLC(game);
			game.Components.Add(new BackKey(game, appDelegate));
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
}
