using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

// Runs actions queued from any thread (e.g. async service callbacks) on the game thread, in Update.
// It also advances the NSTimers.
public class XnaTaskQueue : GameComponent
{
	static readonly object queueLock = new object();
	static List<Action> queued = new List<Action>();

	public XnaTaskQueue(Game game)
		: base(game)
	{
	}

	public static void RunOnMainThread(Action action)
	{
		lock (queueLock)
		{
			queued.Add(action);
		}
	}

	/// <summary>
	/// The list is swapped under the lock and run outside it. Actions queued while running wait for
	/// the next Update.
	/// </summary>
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
