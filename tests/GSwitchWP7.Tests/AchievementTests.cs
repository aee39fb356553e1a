using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// Achievements and leaderboards through the Xbox LIVE stand-in (job 13).
public class AchievementTests
{
	// Centres of the main menu's ACHIEVEMENTS and LEADERBOARDS slots (landscape, origin bottom left).
	const float AchievementsX = 192, AchievementsY = 354;
	const float LeaderboardsX = 162, LeaderboardsY = 267;

	static readonly FieldInfo xboxLiveEnabled = typeof(XBoxLIVE).GetField("isEnabled", BindingFlags.NonPublic | BindingFlags.Static);

	// The main menu, rebuilt for the licence in force, its slots ready for a tap.
	static MultiMenu MainMenu()
	{
		GSwitchAppDelegate.notifyCheckForPurchase();
		GSwitchAppDelegate.checkForPurchase(false);
		if (Phone.app == null)
			Phone.AtMenu();
		return Phone.MainMenu();
	}

	// Runs what Cocos2DGame's XnaTaskQueue component runs each frame: the Xbox LIVE answers handed to the game thread.
	static void RunQueued()
	{
		new XnaTaskQueue(null).Update(new GameTime());
	}

	// The full version as Program runs it (Xbox LIVE on, the licence bought), the gamer signed in through the game's
	// GKLocalPlayer, and the achievement state of a first run (nothing saved yet).
	static void FullVersionSignedIn(Action<GKAchievementSubmitter> test)
	{
		bool wasTrial = Guide.SimulateTrialMode;
		bool wasEnabled = XBoxLIVE.IsEnabled;
		try
		{
			Guide.SimulateTrialMode = false;
			xboxLiveEnabled.SetValue(null, true);
			MainMenu();

			NSUserDefaults.standardUserDefaults().remove("achievement.plist");
			GKAchievementSubmitter submitter = GKAchievementSubmitter.sharedGKAchievementSubmitter();
			submitter.readSavedState();
			submitter.initAchievementData();
			submitter.initLeaderboardData();

			Manager.sharedManager().authenticateLocalPlayer();
			NSNotificationCenter.defaultCenter().postNotificationName("GKPlayerAuthenticationDidChangeNotification", null);
			RunQueued();
			Assert.Equal("Player", GKLocalPlayer.localPlayer().playerID);
			Assert.True(Manager.sharedManager().isLocalPlayerAuthenticated);

			test(submitter);
		}
		finally
		{
			Guide.SimulateTrialMode = wasTrial;
			xboxLiveEnabled.SetValue(null, wasEnabled);
			GSwitchAppDelegate.notifyCheckForPurchase();
			GSwitchAppDelegate.checkForPurchase(false);
		}
	}

	static T Child<T>(CCNode parent) where T : CCNode
	{
		foreach (CCNode node in parent.children)
			if (node is T)
				return (T)node;
		return null;
	}

	static Microsoft.Xna.Framework.GamerServices.Achievement Awarded(string key)
	{
		AchievementCollection all = Gamer.SignedInGamers[0].EndGetAchievements(Gamer.SignedInGamers[0].BeginGetAchievements(null, null));
		for (int i = 0; i < all.Count; i++)
			if (all[i].Key == key)
				return all[i];
		return null;
	}

	[Fact]
	public void BackKeyClosesEachXboxLiveScreenOnce()
	{
		FullVersionSignedIn(submitter =>
		{
			MultiMenu menu = (MultiMenu)CCDirector.sharedDirector().runningScene;

			Phone.Tap(AchievementsX, AchievementsY);
			AchievementsScreen achievements = Child<AchievementsScreen>(menu);
			Assert.NotNull(achievements);
			Phone.Back();
			Assert.Null(Child<AchievementsScreen>(menu));
			achievements.backButtonClick(); // the screen's own back-button poll, in the same press
			Assert.Same(menu, CCDirector.sharedDirector().runningScene);

			Phone.Tap(LeaderboardsX, LeaderboardsY);
			LeaderboardsScreen leaderboards = Child<LeaderboardsScreen>(menu);
			Assert.NotNull(leaderboards);
			Phone.Back();
			Assert.Null(Child<LeaderboardsScreen>(menu));
			leaderboards.backButtonClick();
			Assert.Same(menu, CCDirector.sharedDirector().runningScene);
			Assert.True(menu.canClickSlot);
		});
	}

	[Fact]
	public void GravitySwitchesCompleteAnAchievementThatIsSavedAndAwarded()
	{
		FullVersionSignedIn(submitter =>
		{
			for (int i = 0; i < 99; i++)
				NSNotificationCenter.defaultCenter().postNotificationName("playerGravitySwitch", null);
			Assert.False(Awarded("switcher").IsEarned);

			NSNotificationCenter.defaultCenter().postNotificationName("playerGravitySwitch", null);
			Assert.True(Awarded("switcher").IsEarned);
			Assert.False(Awarded("firstCheckpoint").IsEarned);

			NSNotificationCenter.defaultCenter().postNotificationName("MenuTransition", null);
			submitter.readSavedState();
			Assert.True(submitter.getActiveAchievementData("switcher").objectForKey("complete").boolValue());
			Assert.Equal(0, submitter.getActiveAchievementData("tenCheckpoints").objectForKey("currentCount").intValue());
		});
	}

	[Fact]
	public void EndlessScoreGoesToItsLeaderboard()
	{
		FullVersionSignedIn(submitter =>
		{
			submitter.updateScore(4321, @global.ENDLESS_MODE_LEADERBOARD);
			NSNotificationCenter.defaultCenter().postNotificationName("MenuTransition", null);

			// read as the Leaderboards screen reads its Endless board
			LeaderboardReader reader = LeaderboardReader.EndRead(LeaderboardReader.BeginRead(
				LeaderboardIdentity.Create(LeaderboardKey.BestScoreLifeTime, 1), Gamer.SignedInGamers[0], 10, null, null));
			LeaderboardEntry entry = Assert.Single(reader.Entries);
			Assert.Equal("Player", entry.Gamer.Gamertag);
			Assert.Equal(4321, entry.Rating);
			Assert.Equal(DateTime.Now.Date, entry.Columns.GetValueDateTime("TimeStamp").Date);
		});
	}

	class AchievementsScreenFrame : AchievementsScreen
	{
		public void Frame()
		{
			Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 30f)));
		}
	}

	[Fact]
	public void AchievementsScreenListsTheTitleAchievementsForAGamerAlreadySignedIn()
	{
		FullVersionSignedIn(submitter =>
		{
			// an endless run's score, posted as EndlessScore posts it
			NSMutableDictionary score = NSMutableDictionary.dictionaryWithCapacity(2);
			score.setObject(NSNumber.numberWithInt(1000), "valueToReach");
			score.setObject("endlessScore", "valueName");
			NSNotificationCenter.defaultCenter().postNotificationName("endlessScoreChanged", null, score);

			AchievementsScreenFrame screen = new AchievementsScreenFrame();
			screen.init();
			screen.Frame();

			AchievementCollection listed = (AchievementCollection)typeof(AchievementsScreen)
				.GetField("achievements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
			Assert.NotNull(listed);
			NSDictionary described = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("AchievementDescription.plist"));
			Assert.Equal(described.allKeys().count(), listed.Count);
			for (int i = 0; i < listed.Count; i++)
			{
				Assert.NotNull(described.objectForKey(listed[i].Key));
				if (listed[i].Key == "endless1000")
					Assert.True(listed[i].IsEarned);
				if (listed[i].Key == "firstCheckpoint")
					Assert.False(listed[i].IsEarned);
			}
		});
	}

	[Fact]
	public void InTheTrialTheAchievementsSlotOpensThePromotionalScreen()
	{
		bool wasTrial = Guide.SimulateTrialMode;
		try
		{
			Guide.SimulateTrialMode = true;
			MultiMenu menu = MainMenu();
			Phone.Tap(AchievementsX, AchievementsY);
			Assert.NotNull(Child<PromotionalScreen>(menu));
			Assert.Null(Child<AchievementsScreen>(menu));
		}
		finally
		{
			Guide.SimulateTrialMode = wasTrial;
			GSwitchAppDelegate.notifyCheckForPurchase();
			GSwitchAppDelegate.checkForPurchase(false);
		}
	}
}
