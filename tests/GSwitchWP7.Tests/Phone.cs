using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game as Program and Cocos2DGame do, without a window: launch, frames, touches, the back key.
public static class Phone
{
	public static GSwitchAppDelegate app;
	/// <summary>
	/// One queue serves the whole run and is updated every Tick, standing in for the game's
	/// component.
	/// </summary>
	static readonly XnaTaskQueue taskQueue = new XnaTaskQueue(null);

	// Each test run starts with no saved games: isolated storage goes to a new folder, removed at the end.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void FreshStorage()
	{
		// The module initializer runs before any other code in the assembly, so no saved game is
		// read from the usual folder.
		string folder = System.IO.Directory.CreateTempSubdirectory("gswitch-tests").FullName;
		// On Unix, .NET places isolated storage under XDG_DATA_HOME.
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => System.IO.Directory.Delete(folder, true);
	}

	public static GSwitchAppDelegate Start()
	{
		app = new GSwitchAppDelegate();
		UIApplication._delegate = app;
		app.application(UIApplication.sharedApplication(), null);
		return app;
	}

	// The main menu running, launched once per test run; later calls reload it as a purchase does (checkForPurchase).
	public static MultiMenu AtMenu()
	{
		if (app == null)
			Start();
		else
		{
			// A paused director would not run the scheduler, so a pending transition would never
			// end.
			CCDirector.sharedDirector().resume();
			TickUntil(() => !(CCDirector.sharedDirector().runningScene is ScreenTransition));
			Manager.sharedManager().clearObjects();
			Manager.sharedManager().initMenuScene();
		}
		// The old MultiMenu may still run while initMenuScene builds a new one, so the wait also
		// requires the manager's menuScene.
		TickUntil(() => CCDirector.sharedDirector().runningScene is MultiMenu && CCDirector.sharedDirector().runningScene == Manager.sharedManager().menuScene);
		return (MultiMenu)CCDirector.sharedDirector().runningScene;
	}

	// The main menu with its slots ready for a tap (the first menu shows the logo stage: a tap opens the slots).
	public static MultiMenu MainMenu()
	{
		MultiMenu menu = AtMenu();
		// Up to 100 frames (about 3.3 s) are allowed for the slots to become ready on their own.
		// Only after that is the logo stage tapped away.
		for (int i = 0; i < 100 && !menu.canClickSlot; i++)
			Tick();
		if (!menu.canClickSlot)
			Tap(400, 240);
		TickUntil(() => menu.canClickSlot);
		return menu;
	}

	public static void Tick(int frames = 1, float dt = 1 / 30f)
	{
		for (int i = 0; i < frames; i++)
		{
			CCDirector director = CCDirector.sharedDirector();
			director.calculateDeltaTime();
			// While paused, the queue and drawing still run, so timers and work handed to the game
			// thread keep going.
			if (!director.isPaused)
				CCScheduler.sharedScheduler().tick(dt);
			// then the game's components, Cocos2DGame's XnaTaskQueue among them: what was handed to the game thread, the NSTimers
			taskQueue.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(dt)));
			director.drawScene();
		}
	}

	public static void TickUntil(Func<bool> done, int maxFrames = 3000)
	{
		// done is checked before every frame. 3000 frames is 100 s of game time.
		for (int i = 0; i < maxFrames && !done(); i++)
			Tick();
		// Reaching the limit fails the test instead of returning quietly.
		Assert.True(done(), "not reached in " + maxFrames + " frames");
	}

	// A tap at a point of the game's landscape space (origin bottom left, 800x480).
	public static void Tap(float x, float y)
	{
		UITouch touch = new UITouch(y, x);
		UIView.touchDelegate.touchesBegan(new NSSet().initWithObjects(touch), new UIEvent());
		// A frame between began and ended lets the game see the press on its own.
		Tick();
		UIView.touchDelegate.touchesEnded(new NSSet().initWithObjects(touch), new UIEvent());
		Tick();
	}

	public static void Back()
	{
		app.applicationBackButton(UIApplication.sharedApplication());
		Tick();
	}
}
