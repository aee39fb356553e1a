using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// Job 6: the start to the main menu, the menu's screens, and the options (music, sound, reset scores).
public class MenuTests
{
	static readonly FieldInfo screensField = typeof(MultiMenu).GetField("_screens", BindingFlags.NonPublic | BindingFlags.Instance);

	// The main menu past its logo stage, with its slots at rest.
	static MultiMenu MainMenu()
	{
		MultiMenu menu = Phone.AtMenu();
		Phone.Tick();
		if (!menu.canClickSlot && !menu.isTransitionning)
			Phone.Tap(400, 240);
		Phone.TickUntil(() => menu.canClickSlot);
		return menu;
	}

	static MultiMenuSlot Slot(MultiMenu menu, int index)
	{
		return menu.children.items.OfType<MultiMenuSlot>().ElementAt(index);
	}

	// The index of the screen whose options the slots show (every screen fills slot 4).
	static int Screen(MultiMenu menu)
	{
		MultiMenuScreen[] screens = (MultiMenuScreen[])screensField.GetValue(menu);
		object shown = Slot(menu, 4).children.objectAtIndex(0);
		return Array.FindIndex(screens, s => s != null && s.getOption(4) == shown);
	}

	// A tap in the middle of a menu item's rect (rect() is (0, h, w, -h): the item's point is its top left).
	static void TapItem(CCMenuItem item)
	{
		CGRect r = item.rect();
		CGPoint p = NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width * 0.5f, r.size.height * 0.5f), item.nodeToWorldTransform());
		Phone.Tap(p.x, p.y);
	}

	// Taps where the slot's touch area is, then lets the slots move to the next screen.
	static void TapSlot(MultiMenu menu, int index)
	{
		MultiMenuSlot slot = Slot(menu, index);
		TapItem(menu.menu.children.items.OfType<TransparentMenuItem>().First(i => i.invocation.target() == slot));
		Phone.TickUntil(() => menu.canClickSlot || menu.children.items.OfType<Popup>().Any());
	}

	static void Back(MultiMenu menu)
	{
		Phone.Back();
		Phone.TickUntil(() => menu.canClickSlot);
	}

	[Fact]
	public void StartsAtTheLogoStageAndATapEntersTheMainMenu()
	{
		Phone.AtMenu();
		Manager.sharedManager().initMenuSceneWithoutTransition();
		Phone.TickUntil(() => CCDirector.sharedDirector().runningScene == Manager.sharedManager().menuScene);
		MultiMenu menu = (MultiMenu)CCDirector.sharedDirector().runningScene;
		Phone.Tick(30);
		Assert.False(menu.canClickSlot);

		Phone.Tap(700, 100);
		Phone.TickUntil(() => menu.canClickSlot);
		Assert.Equal(0, Screen(menu));
		Assert.Equal(-1, menu.backOption);
	}

	[Fact]
	public void SlotsMoveBetweenScreensAndBackReturnsUntilTheMainScreenExits()
	{
		try
		{
			Guide.SimulateTrialMode = false;
			GSwitchAppDelegate.notifyCheckForPurchase();
			MultiMenu menu = MainMenu();
			Assert.Equal(0, Screen(menu));

			TapSlot(menu, 0);
			Assert.Equal(2, Screen(menu));
			TapSlot(menu, 0);
			Assert.Equal(3, Screen(menu));
			TapSlot(menu, 0);
			Assert.Equal(5, Screen(menu));
			Back(menu);
			Assert.Equal(3, Screen(menu));
			TapSlot(menu, 4);
			Assert.Equal(2, Screen(menu));
			Back(menu);
			Assert.Equal(0, Screen(menu));
			TapSlot(menu, 3);
			Assert.Equal(1, Screen(menu));
			Back(menu);
			Assert.Equal(0, Screen(menu));

			// The back key on the main screen exits: UIApplication.exitApplication ends the Game (none in a test).
			Assert.Null(UIApplication._game);
			Exception exit = Record.Exception(() => Phone.Back());
			Assert.IsType<NullReferenceException>(exit);
			Assert.Equal("exitApplication", exit.TargetSite.Name);
		}
		finally
		{
			Guide.SimulateTrialMode = true;
			GSwitchAppDelegate.notifyCheckForPurchase();
			GSwitchAppDelegate.checkForPurchase(false);
		}
	}

	[Fact]
	public void MusicSlotSwitchesMusicAndTheSavedSettingSurvivesARestart()
	{
		Savegame.sharedSavegame().isMusicEnabled = true;
		try
		{
			MultiMenu menu = MainMenu();
			TapSlot(menu, 3);
			Assert.Equal(1, Screen(menu));

			TapSlot(menu, 0);
			Assert.False(Savegame.sharedSavegame().isMusicEnabled);
			Assert.False(SimpleAudioEngine.sharedEngine().isBackgroundMusicPlaying());

			// The program saves when it goes to the background (and when it exits).
			Phone.app.applicationDidEnterBackground(UIApplication.sharedApplication());
			Phone.app.applicationDidBecomeActive(UIApplication.sharedApplication());
			Assert.False(((Savegame)new Savegame().init()).isMusicEnabled);
			Dictionary<string, object> saved = (Dictionary<string, object>)new IsolatedStorageSettings()["Savegame"];
			Assert.Equal(false, saved["isMusicEnabled"]);

			TapSlot(menu, 0);
			Assert.True(Savegame.sharedSavegame().isMusicEnabled);
			Phone.TickUntil(() => SimpleAudioEngine.sharedEngine().isBackgroundMusicPlaying(), 300);
		}
		finally
		{
			Savegame.sharedSavegame().isMusicEnabled = true;
			Savegame.sharedSavegame().save();
		}
	}

	[Fact]
	public void ResetScoresClearsTheHighScoresOnlyWhenConfirmed()
	{
		Savegame.sharedSavegame().getActInfoForActNumber(0).highestScore = 1234;
		Norronor.sharedNorronor().rememberSavedScore(1234);
		MultiMenu menu = MainMenu();
		TapSlot(menu, 3);

		AnswerResetPopup(menu, "scaleFinished");
		Assert.Equal(1234, Savegame.sharedSavegame().highestScoreForAct(0));
		Assert.True(Norronor.sharedNorronor().isScoreSaved(NSNumber.numberWithInt(1234)));

		AnswerResetPopup(menu, "resetHighscoresConfirmed");
		Assert.Equal(0, Savegame.sharedSavegame().highestScoreForAct(0));
		Assert.False(Norronor.sharedNorronor().isScoreSaved(NSNumber.numberWithInt(1234)));
	}

	// RESET SCORES, then a tap on the popup's button that performs the selector.
	static void AnswerResetPopup(MultiMenu menu, string selector)
	{
		TapSlot(menu, 2);
		Popup popup = menu.children.items.OfType<Popup>().Single();
		Phone.Tick(30);
		List<CCMenuItem> items = popup.menu.children.items.OfType<CCMenuItem>().Where(i => !(i is AbsorbMenuItem)).ToList();
		int button = popup.buttons.items.Cast<PopupButton>().ToList().FindIndex(b => b.description.selector.Equals(new SEL(selector)));
		TapItem(items[button]);
		Phone.TickUntil(() => !menu.children.items.OfType<Popup>().Any());
	}
}
