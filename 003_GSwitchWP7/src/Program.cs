using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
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

	// Escape, taken from the window's key events so that a press shorter than a frame still counts; once a press.
	class BackKey : GameComponent
	{
		GSwitchAppDelegate appDelegate;
		bool held, pressed;

		public BackKey(Game game, GSwitchAppDelegate appDelegate) : base(game)
		{
			this.appDelegate = appDelegate;
			game.Window.KeyDown += (sender, e) => { if (e.Key == Keys.Escape && !held) held = pressed = true; };
			game.Window.KeyUp += (sender, e) => { if (e.Key == Keys.Escape) held = false; };
		}

		public override void Update(GameTime gameTime)
		{
			if (pressed)
				appDelegate.applicationBackButton(UIApplication.sharedApplication());
			pressed = false;
		}
	}

	// MonoGame's SDL platform leaves the touch panel empty for the mouse (EnableMouseTouchPoint only works on Windows):
	// the left button's SDL events are handed to the touch panel as the Windows platform does, so the glue reads them as the
	// touch screen. One event a frame, so a click shorter than a frame still presses, and releases a frame later.
	class MouseTouch : GameComponent
	{
		delegate int EventFilter(IntPtr userdata, IntPtr sdlEvent);

		[DllImport("libSDL2-2.0.so.0")]
		static extern void SDL_AddEventWatch(EventFilter filter, IntPtr userdata);

		static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
			null, new Type[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
		readonly EventFilter watch;
		readonly Queue<Tuple<bool, Vector2>> buttons = new Queue<Tuple<bool, Vector2>>();
		Vector2 pointer;
		bool down;

		public MouseTouch(Game game) : base(game)
		{
			watch = OnEvent;
			SDL_AddEventWatch(watch, IntPtr.Zero);
		}

		// SDL_MOUSEBUTTONDOWN/UP of the left button: type, then button at 16, x at 20 and y at 24 (SDL_MouseButtonEvent);
		// SDL_MOUSEMOTION: x at 20 and y at 24 too (SDL_MouseMotionEvent), the pointer a held button's touch follows.
		int OnEvent(IntPtr userdata, IntPtr e)
		{
			int type = Marshal.ReadInt32(e);
			if (type == 0x400 || (type == 0x401 || type == 0x402) && Marshal.ReadByte(e, 16) == 1)
				lock (buttons)
				{
					pointer = new Vector2(Marshal.ReadInt32(e, 20), Marshal.ReadInt32(e, 24));
					if (type != 0x400)
						buttons.Enqueue(Tuple.Create(type == 0x401, pointer));
				}
			return 1;
		}

		public override void Update(GameTime gameTime)
		{
			Tuple<bool, Vector2> button = null;
			Vector2 position;
			lock (buttons)
			{
				if (buttons.Count > 0)
					button = buttons.Dequeue();
				position = pointer;
			}
			if (button != null && button.Item1 != down)
			{
				down = button.Item1;
				addEvent.Invoke(null, new object[] { 0, down ? TouchLocationState.Pressed : TouchLocationState.Released, button.Item2, true });
			}
			else if (down)
				addEvent.Invoke(null, new object[] { 0, TouchLocationState.Moved, position, true });
		}
	}
}
