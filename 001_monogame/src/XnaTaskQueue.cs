using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

// Runs actions queued from any thread (e.g. async service callbacks) on the game thread, in Update.
// It also advances the NSTimers.
public class XnaTaskQueue : GameComponent
{
	static readonly object queueLock = new object();
	static List<Action> queued = new List<Action>();
	static Thread gameThread;

	public XnaTaskQueue(Game game)
		: base(game)
	{
		gameThread = Thread.CurrentThread;
	}

	public static void RunOnMainThread(Action action)
	{
		lock (queueLock)
		{
			queued.Add(action);
		}
	}

	// Runs the action on the game thread and returns once it has run: at once on the game thread (or before there is one),
	// else queued for the next Update while the caller waits.
	public static void RunOnMainThreadAndWait(Action action)
	{
		if (gameThread == null || Thread.CurrentThread == gameThread)
		{
			action();
			return;
		}
		using (ManualResetEventSlim done = new ManualResetEventSlim())
		{
			RunOnMainThread(() => { try { action(); } finally { done.Set(); } });
			done.Wait();
		}
	}

	public override void Update(GameTime gameTime)
	{
		List<Action> run;
		lock (queueLock)
		{
			run = queued;
			queued = new List<Action>();
		}
		foreach (Action action in run)
		{
			action();
		}

		NSTimer._tick(gameTime.ElapsedGameTime.TotalSeconds);

		base.Update(gameTime);
	}
}
