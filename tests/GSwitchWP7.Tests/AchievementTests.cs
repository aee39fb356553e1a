using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

// Achievements and leaderboards: earned in play in the full version, shown by the Xbox LIVE screens.
public class AchievementTests
{
	// Centres of the main menu's ACHIEVEMENTS and LEADERBOARDS slots (landscape, origin bottom left).
	const float AchievementsX = 192, AchievementsY = 354;
	const float LeaderboardsX = 162, LeaderboardsY = 267;

	/// <summary>
	/// XBoxLIVE keeps its switch in a private static field, so the test sets it by reflection and
	/// restores the value it read through IsEnabled.
	/// </summary>
	static readonly FieldInfo xboxLiveEnabled = typeof(XBoxLIVE).GetField("isEnabled", BindingFlags.NonPublic | BindingFlags.Static);

	/// <summary>
	/// The first child of type T, or null when there is none. Open needs the tap to have added the
	/// screen already.
	/// </summary>
	static T Child<T>(CCNode parent) where T : CCNode
	{
		foreach (CCNode node in parent.children)
			if (node is T)
				return (T)node;
		return null;
	}

	// A MonoGame game with its graphics device (no window is shown), kept for the test run as the program keeps its own.
	static Game xna;

	// Opens an Xbox LIVE screen from its menu slot. Its XNA part loads its fonts and buttons on a graphics device as it enters
	// the scene; the tests have none, so the game's is lent to it then, as Cocos2DGame lends its own.
	static T Open<T>(MultiMenu menu, float x, float y) where T : XboxLiveScreen
	{
		Phone.Tap(x, y);
		T screen = Child<T>(menu);
		// The Game is made once and kept for the run. RunOneFrame creates its graphics device, and
		// later calls reuse it.
		if (xna == null)
		{
			xna = new Game();
			new GraphicsDeviceManager(xna);
			xna.Content.RootDirectory = "Content";
			xna.RunOneFrame();
		}
		// The device and content are lent only around the re-entry. The finally block sets both
		// back to null, so other tests run without a device.
		Cocos2DGame.graphicsDevice = xna.GraphicsDevice;
		XNAGlue.contentManager = xna.Content;
		try
		{
			// Leaving and entering again runs the XNA part's first-enter step now that a device
			// exists. The tap added the screen while there was none.
			screen.onExit();
			screen.onEnter();
		}
		finally
		{
			Cocos2DGame.graphicsDevice = null;
			XNAGlue.contentManager = null;
		}
		Phone.Tick(2);
		return screen;
	}

	// The rows the Leaderboards screen draws: the entries of the board it read last.
	static System.Collections.Generic.IList<LeaderboardEntry> Rows(LeaderboardsScreen screen)
	{
		return ((LeaderboardReader)StoryTests.Field(screen, "leaderboardReader")).Entries;
	}

	// The back key closes the screen once; the screen's own back-button poll in the same press leaves the menu alone.
	static void BackCloses(MultiMenu menu, XboxLiveScreen screen)
	{
		Phone.Back();
		// After the back key the screen is detached. Calling its own back handler again must not
		// leave the menu as well.
		Assert.Null(screen.parent);
		screen.backButtonClick();
		Assert.Same(menu, CCDirector.sharedDirector().runningScene);
		Assert.True(menu.canClickSlot);
	}

	[Fact]
	public void PlayInTheFullVersionEarnsWhatTheXboxLiveScreensShow()
	{
		// The trial flag and the Xbox LIVE switch are process-wide. Both are restored, and the
		// purchase is checked again, so later tests see them as before.
		bool wasTrial = Guide.SimulateTrialMode;
		bool wasEnabled = XBoxLIVE.IsEnabled;
		try
		{
			// Before the start, as Program starts the full version: Xbox LIVE on, the licence bought; nobody signed in, nothing saved.
			if (Phone.app == null)
				Phone.AtMenu();
			StoryTests.Leave();
			Guide.SimulateTrialMode = false;
			GSwitchAppDelegate.notifyCheckForPurchase();
			GSwitchAppDelegate.checkForPurchase(false);
			xboxLiveEnabled.SetValue(null, true);
			Gamer.SignedInGamers.gamers.Clear();
			NSUserDefaults.standardUserDefaults().remove("achievement.plist");
			StoryTests.SavedProgress(0);
			// the start's last step (Loader): the menu's logo stage, which signs the gamer in; a tap enters the menu
			Manager.sharedManager().initMenuSceneWithoutTransition();
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene == Manager.sharedManager().menuScene);
			MultiMenu menu = Manager.sharedManager().menuScene;
			Phone.Tick(30);
			Phone.Tap(400, 240);
			Phone.TickUntil(() => menu.canClickSlot);

			// chapter 1 resumes at checkpoint 0: a tap switches gravity up, another down, and the next checkpoint is reached
			StoryTests.Play(menu);
			Controller c = StoryTests.Level();
			// Two taps switch gravity up and then down. Each one waits up to 60 ticks for the
			// player to land.
			for (int i = 0; i < 2; i++)
			{
				Phone.Tap(400, 240);
				Phone.TickUntil(() => StoryTests.OnGround(c.frontPlayer), 60);
			}
			StoryTests.RunUntilCheckpoint(c, 1);
			// This is read before leaving the level. The board holds it as a long, so the
			// comparison below truncates it.
			float runScore = Savegame.sharedSavegame().currentScoreForAct(0);
			StoryTests.Leave();
			menu = Manager.sharedManager().menuScene;
			Phone.TickUntil(() => menu.canClickSlot);

			// the progress is saved as the menu is entered
			Assert.Equal(2, GKAchievementSubmitter.sharedGKAchievementSubmitter().getActiveAchievementData("switcher").objectForKey("currentCount").intValue());

			AchievementsScreen achievements = Open<AchievementsScreen>(menu, AchievementsX, AchievementsY);
			AchievementCollection listed = (AchievementCollection)StoryTests.Field(achievements, "achievements");
			bool firstCheckpoint = false;
			for (int i = 0; i < listed.Count; i++)
				firstCheckpoint |= listed[i].Key == "firstCheckpoint" && listed[i].IsEarned;
			Assert.True(firstCheckpoint);
			BackCloses(menu, achievements);

			// the Run board, the one shown first: the rows it draws
			LeaderboardsScreen leaderboards = Open<LeaderboardsScreen>(menu, LeaderboardsX, LeaderboardsY);
			LeaderboardEntry row = Assert.Single(Rows(leaderboards));
			Assert.Equal("Player", row.Gamer.Gamertag);
			Assert.Equal((long)runScore, row.Rating);
			BackCloses(menu, leaderboards);

			// an endless run (open with practice progress) ends with a death; its score is on the Endless board
			using (new EndlessTests.Saved(0, 0, 0))
			{
				Controller run = EndlessTests.StartRun();
				EndlessTests.DieAndWaitForEndScreen(run);
				int endlessScore = run.endlessScore.currentScore;
				StoryTests.Leave();
				menu = Manager.sharedManager().menuScene;
				Phone.TickUntil(() => menu.canClickSlot);
				leaderboards = Open<LeaderboardsScreen>(menu, LeaderboardsX, LeaderboardsY);
				// its ENDLESS button, pressed and released (a touch reaches it through the device's viewport, which the tests lack)
				XboxLiveWP7Sample.Button endless = (XboxLiveWP7Sample.Button)StoryTests.Field(leaderboards, "bestScoresButton");
				// The button gets a press and then a release at its centre under one touch id, the
				// same as a real tap.
				foreach (TouchLocationState state in new[] { TouchLocationState.Pressed, TouchLocationState.Released })
					endless.HandleTouch(new TouchLocation(1, state, endless.Position + endless.Size / 2));
				row = Assert.Single(Rows(leaderboards));
				Assert.Equal(endlessScore, row.Rating);
				BackCloses(menu, leaderboards);
			}
		}
		finally
		{
			Guide.SimulateTrialMode = wasTrial;
			xboxLiveEnabled.SetValue(null, wasEnabled);
			GSwitchAppDelegate.notifyCheckForPurchase();
			GSwitchAppDelegate.checkForPurchase(false);
		}
	}
}
