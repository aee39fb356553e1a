using System;
using System.Linq;
using Xunit;

public class EndlessTests
{
	static CCScene Scene { get { return CCDirector.sharedDirector().runningScene; } }

	// From the full main menu: PLAY, SINGLE, ENDLESS.
	static MultiMenu TapEndless()
	{
		MultiMenu menu = CreditsTests.FullMenu();
		CreditsTests.TapSlot(menu, 0);
		// Each screen change must finish before the next slot takes a tap.
		Phone.TickUntil(() => menu.canClickSlot);
		CreditsTests.TapSlot(menu, 0);
		Phone.TickUntil(() => menu.canClickSlot);
		CreditsTests.TapSlot(menu, 1);
		return menu;
	}

	internal static Controller StartRun()
	{
		TapEndless();
		Phone.TickUntil(() => Scene is Controller && ((Controller)Scene).levelState == LevelState.kLevelStateRunning);
		return (Controller)Scene;
	}

	// Lets the player run off the end of the start section without a tap; returns the end screen once it takes taps.
	internal static EndlessEndLevelScreen DieAndWaitForEndScreen(Controller c)
	{
		// The test waits for either screen, because the review popup may come before the end
		// screen.
		Phone.TickUntil(() => c.children.items.OfType<EndlessEndLevelScreen>().Any() || c.children.items.OfType<Popup>().Any());
		if (!c.children.items.OfType<EndlessEndLevelScreen>().Any())
		{
			// the review request asked first: LATER (the back key) goes on to the end screen
			Phone.Tick(60);
			Phone.Back();
			Phone.TickUntil(() => c.children.items.OfType<EndlessEndLevelScreen>().Any());
		}
		EndlessEndLevelScreen screen = c.children.items.OfType<EndlessEndLevelScreen>().Single();
		Phone.TickUntil(() => screen.scale == 1);
		Phone.Tick(2);
		return screen;
	}

	// The text of a label of the screen (the engine stand-in's CCLabel keeps it without a getter).
	static string Text(CCNode node, int tag)
	{
		return (string)typeof(CCLabel).GetField("string_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(node.getChildByTag(tag));
	}

	/// <summary>
	/// Sets the save values a test needs and puts the previous ones back on Dispose. Act 2's
	/// checkpoint is set to -1 while the test runs.
	/// </summary>
	internal sealed class Saved : IDisposable
	{
		readonly Savegame save = Savegame.sharedSavegame();
		readonly int practice, act2, highest, deaths;

		public Saved(int practiceCheckpoint, int highestScore, int endlessDeaths)
		{
			practice = save.currentPracticeCheckpoint;
			act2 = save.currentCheckpointForAct((int)ActLevelLoaderId.kAct2);
			highest = save.highestEndlessScore;
			deaths = save.numEndlessDeaths;
			save.currentPracticeCheckpoint = practiceCheckpoint;
			save.setCurrentCheckpoint(-1, (int)ActLevelLoaderId.kAct2);
			save.highestEndlessScore = highestScore;
			save.numEndlessDeaths = endlessDeaths;
		}

		// Leaves a run for the menu the way the pause screen's MENU does (the next test starts from the menu).
		public void Dispose()
		{
			if (Scene is Controller)
			{
				Manager.sharedManager().returnToMenu();
				Phone.TickUntil(() => Scene is MultiMenu);
			}
			save.currentPracticeCheckpoint = practice;
			save.setCurrentCheckpoint(act2, (int)ActLevelLoaderId.kAct2);
			save.highestEndlessScore = highest;
			save.numEndlessDeaths = deaths;
			// Dispose always ends on the trial licence, whatever the licence was before.
			CreditsTests.BackToTrial();
		}
	}

	[Fact]
	public void EndlessAsksToPlayTheStoryFirstWithoutProgress()
	{
		// A practice checkpoint of -1 means no progress, so ENDLESS shows a popup instead of
		// starting a run.
		using (new Saved(-1, 0, 0))
		{
			MultiMenu menu = TapEndless();
			Phone.TickUntil(() => menu.children.items.OfType<Popup>().Any());
			Phone.Tick(30);
			// The menu stays the running scene while the popup is shown.
			Assert.Same(menu, Scene);
			Phone.Tick(30);
			Phone.Back();
			Phone.TickUntil(() => !menu.children.items.OfType<Popup>().Any());
		}
	}

	[Fact]
	public void RunScoresItsDistanceAnnouncesAHighScoreAndEndsOnTheEndScreen()
	{
		using (new Saved(0, 100, 0))
		{
			Controller c = StartRun();
			Assert.Equal(GameMode.kEndlessMode, c.gameMode);

			Phone.Tick(10);
			int early = c.endlessScore.currentScore;
			Phone.Tick(10);
			int later = c.endlessScore.currentScore;
			Assert.True(later > early, early + " then " + later);
			// This is the distance from the spawn point, divided by iPadToLocal to be in the
			// score's units.
			float run = (c.frontPlayer.position.x - c.spawnPointEntityInfo.screenPosition.x) / Manager.sharedManager().configuration.iPadToLocal;
			// The score may lag the distance by up to 200, but it never passes it.
			Assert.InRange(later, run - 200, run);

			// passing the saved best of 100 announces a new high score
			Assert.Contains(c.children.items, o => o is NewHighscoreAnimation);

			EndlessEndLevelScreen screen = DieAndWaitForEndScreen(c);
			int score = c.endlessScore.currentScore;
			Assert.True(score > 100);
			Assert.Equal(score.ToString(), Text(screen, 3));	// Your Score
			Assert.Equal(score.ToString(), Text(screen, 1));	// Highest Score
			Assert.Equal(score, Savegame.sharedSavegame().highestEndlessScore);
		}
	}

	[Fact]
	public void PlayAgainStartsANewRunAndMenuReturns()
	{
		using (new Saved(0, 0, 0))
		{
			Controller c = StartRun();
			EndlessEndLevelScreen screen = DieAndWaitForEndScreen(c);
			int first = c.endlessScore.currentScore;

			CreditsTests.TapItem(screen.children.items.OfType<FramedSpriteButton>().ElementAt(1).menuItem);	// PLAY AGAIN
			Phone.TickUntil(() => c.levelState == LevelState.kLevelStateRunning && screen.parent == null);
			Assert.Same(c, Scene);
			// The new run starts its score again, and restarting must leave exactly one
			// GameSlowdown.
			Assert.True(c.endlessScore.currentScore < first);
			Assert.Single(c.children.items.OfType<GameSlowdown>());

			screen = DieAndWaitForEndScreen(c);
			Assert.Equal(first.ToString(), Text(screen, 1));
			CreditsTests.TapItem(screen.children.items.OfType<FramedSpriteButton>().ElementAt(0).menuItem);	// MENU
			Phone.TickUntil(() => Scene is MultiMenu);
		}
	}

	[Fact]
	public void FifteenthDeathStillShowsTheEndScreen()
	{
		// With 14 deaths saved this run is the fifteenth, after which the saved count goes back to
		// 0.
		using (new Saved(0, 0, 14))
		{
			Controller c = StartRun();
			DieAndWaitForEndScreen(c);
			Assert.Equal(0, Savegame.sharedSavegame().numEndlessDeaths);
		}
	}
}
