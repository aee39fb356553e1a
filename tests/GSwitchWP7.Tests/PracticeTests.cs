/*
 * Exercises full-version practice mode through the same menus a player uses. Each test unlocks
 * practice checkpoints in the saved game, opens the checkpoint strip from the main menu, then taps
 * or drags on it. Touches go straight to the touch delegate and frames advance through Phone,
 * while StoryTests supplies the menu, level and item helpers. xUnit disposes each test's instance
 * after it runs, so Dispose leaves the game and restores the trial licence for the tests that
 * follow.
 */
using System;
using Xunit;
using Microsoft.Xna.Framework.GamerServices;

// Practice mode (full version): the checkpoint coverflow and a practice run.
public class PracticeTests : IDisposable
{
	const int RUN = 0;

	/// <summary>
	/// Runs after each test, including a failing one, so the next test finds the trial licence
	/// reported again.
	/// </summary>
	public void Dispose()
	{
		StoryTests.Leave();
		Guide.SimulateTrialMode = true;
		GSwitchAppDelegate.notifyCheckForPurchase();
	}

	static CCScene Scene { get { return CCDirector.sharedDirector().runningScene; } }

	static void Unlocked(int practiceCheckpoint)
	{
		// Sets both the reached and the selected checkpoint, so the strip opens on the last
		// unlocked section; -1 means none has been reached.
		Savegame.sharedSavegame().currentPracticeCheckpoint = practiceCheckpoint;
		Savegame.sharedSavegame().selectedPracticeCheckpoint = practiceCheckpoint;
		StoryTests.SavedProgress(-1);
	}

	// Full menu: PLAY, SINGLE, then PRACTICE.
	static MultiMenu TapPractice()
	{
		MultiMenu menu = StoryTests.Menu(false);
		// Slot 0 (PLAY), slot 0 again (SINGLE), then slot 2 (PRACTICE) on the screens that follow.
		// Each tap first waits until the menu accepts taps again after the previous transition.
		foreach (int slot in new int[] { 0, 0, 2 })
		{
			Phone.TickUntil(() => menu.canClickSlot);
			StoryTests.TapSlot(menu, slot);
			Phone.Tick();
		}
		return menu;
	}

	static CoverflowMenu Coverflow()
	{
		TapPractice();
		Phone.TickUntil(() => Scene is CoverflowMenu);
		Phone.Tick(10);
		return (CoverflowMenu)Scene;
	}

	// A slow horizontal drag on the strip (a second long), in steps, as the glue reports a moving mouse.
	static void Drag(float fromX, float toX, float y)
	{
		// UITouch takes (y, x), as in Phone.Tap, so the horizontal game position goes in touch.y.
		// From 500 to 250, step 15 puts it at 500 + (250 - 500) * 15 / 30 = 375.
		UITouch touch = new UITouch(y, fromX);
		UIView.touchDelegate.touchesBegan(new NSSet().initWithObjects(touch), new UIEvent());
		Phone.Tick();
		for (int i = 1; i <= 30; i++)
		{
			// The previous position is saved before each step, so each touchesMoved reports a
			// one-step move.
			touch.prevX = touch.x;
			touch.prevY = touch.y;
			touch.y = fromX + (toX - fromX) * i / 30;
			UIView.touchDelegate.touchesMoved(new NSSet().initWithObjects(touch), new UIEvent());
			Phone.Tick();
		}
		UIView.touchDelegate.touchesEnded(new NSSet().initWithObjects(touch), new UIEvent());
		Phone.Tick(30);
	}

	static string CheckpointText(CoverflowMenu coverflow)
	{
		// Reads the coverflow's label text through its private fields.
		return (string)StoryTests.Field(StoryTests.Field(coverflow, "_checkpointText"), "string_");
	}

	[Fact]
	public void ATappedSectionStartsThePracticeRunThereAndTheNextCheckpointEndsItWithThePopupWhoseStoryStartsThere()
	{
		Unlocked(3);
		Coverflow();
		Phone.Tap(400, 240);
		Controller c = StoryTests.Level();
		Assert.Equal(GameMode.kPracticeMode, c.gameMode);
		Assert.Equal(3, c.checkpointNum);
		Assert.Equal(StoryTests.CheckpointX(c, 3), c.frontPlayer.startingPosition.x);

		StoryTests.RunUntilCheckpoint(c, 4);
		StoryTests.TapItem("tryItOnStoryMode");
		Assert.True(c.gamePaused);
		Phone.TickUntil(() => Scene is Controller && Scene != c);
		Controller story = StoryTests.Level();
		Assert.Equal(GameMode.kNormalMode, story.gameMode);
		Assert.Equal(3, story.checkpointNum);
		Assert.Equal(StoryTests.CheckpointX(story, 3), story.frontPlayer.startingPosition.x);
	}

	[Fact]
	public void BackOnThePracticePopupReturnsToTheCoverflow()
	{
		Unlocked(29);
		Coverflow();
		Phone.Tap(400, 240);
		Controller c = StoryTests.Level();
		Assert.Equal(29, c.checkpointNum);
		StoryTests.RunUntilCheckpoint(c, 30);
		StoryTests.TapItem("practicePopupClosed");
		Phone.TickUntil(() => Scene is CoverflowMenu);
	}

	[Fact]
	public void ADragSelectsAnotherSectionLockedOnesDoNotStartAndBackReturnsToTheMenu()
	{
		Unlocked(1);
		CoverflowMenu coverflow = Coverflow();
		// The shown number is one higher than the checkpoint, so checkpoint 1 reads 2 / 30.
		Assert.Equal("2 / 30", CheckpointText(coverflow));
		// the strip runs right to left: dragging to the left brings the later, locked, sections
		Drag(500, 250, 240);
		Assert.Equal("3 / 30", CheckpointText(coverflow));
		Phone.Tap(400, 240);
		Phone.Tick(30);
		// Section 3 is locked, so tapping it leaves the same coverflow running.
		Assert.Same(coverflow, Scene);
		Drag(250, 500, 240);
		Drag(250, 500, 240);
		Assert.Equal("1 / 30", CheckpointText(coverflow));

		StoryTests.TapItem("back");
		Phone.TickUntil(() => Scene is MultiMenu);
	}

	[Fact]
	public void WithoutACheckpointReachedPracticeAsksToPlayTheStoryFirst()
	{
		Unlocked(-1);
		TapPractice();
		Phone.Tick(60);
		Assert.IsType<MultiMenu>(Scene);
		// the "playStoryFirst" popup: BACK or PLAY
		Assert.NotNull(StoryTests.FindItem("callBackTransitionToSinglePlayerAct1"));
		StoryTests.TapItem("scaleFinished");
		Phone.TickUntil(() => StoryTests.FindItem("scaleFinished") == null);
	}
}
