using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// The start to the main menu, the menu's screens, and the options (music, sound, reset scores).
public class MenuTests
{
	static readonly FieldInfo screensField = typeof(MultiMenu).GetField("_screens", BindingFlags.NonPublic | BindingFlags.Instance);

	static MultiMenuSlot Slot(MultiMenu menu, int index)
	{
		return menu.children.items.OfType<MultiMenuSlot>().ElementAt(index);
	}

	// The index of the screen whose options the slots show (every screen fills slot 4).
	static int Screen(MultiMenu menu)
	{
		MultiMenuScreen[] screens = (MultiMenuScreen[])screensField.GetValue(menu);
		// The option shown in slot 4 identifies the screen. Null entries of _screens are skipped.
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
		// The wait also stops when a popup opens, since RESET SCORES opens one instead of changing
		// screen.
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
			MultiMenu menu = Phone.MainMenu();
			Assert.Equal(0, Screen(menu));

			// In the full version PLAY goes to screen 2, then 3, then 5. The back key, or slot 4,
			// goes back one step.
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
			// With no Game set, exitApplication throws a NullReferenceException. That exception is
			// the proof that the exit was reached.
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
			MultiMenu menu = Phone.MainMenu();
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
			// Music starts within 300 ticks, not at once.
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
		// The score is set in both places, because a confirmed reset must clear both.
		Norronor.sharedNorronor().rememberSavedScore(1234);
		MultiMenu menu = Phone.MainMenu();
		TapSlot(menu, 3);

		// The button whose selector is scaleFinished closes the popup and leaves the scores as
		// they were.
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
		// The menu items without AbsorbMenuItem are taken to be in the same order as
		// popup.buttons.
		int button = popup.buttons.items.Cast<PopupButton>().ToList().FindIndex(b => b.description.selector.Equals(new SEL(selector)));
		TapItem(items[button]);
		Phone.TickUntil(() => !menu.children.items.OfType<Popup>().Any());
	}

	// The menu's texts are drawn on their own slots, so a tap on a text chooses that slot.
	static readonly FieldInfo leftField = typeof(MultiMenuSingleTextOption).GetField("_leftSprite", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly FieldInfo rightField = typeof(MultiMenuSingleTextOption).GetField("_rightSprite", BindingFlags.NonPublic | BindingFlags.Instance);



	static MultiMenuSingleTextOption Shown(MultiMenu menu, int index)
	{
		return Slot(menu, index).children.items.OfType<MultiMenuSingleTextOption>().FirstOrDefault();
	}

	// The corners and the middle of the part of a sprite's frame that is drawn, in the game's space.
	static CGPoint[] Drawn(CCSprite sprite)
	{
		float x1 = sprite.offsetPosition_.x, y1 = sprite.offsetPosition_.y;
		float x2 = x1 + sprite.textureRect.size.width, y2 = y1 + sprite.textureRect.size.height;
		// Example: a 40x20 frame with offset (5, 3) has corners from (5, 3) to (45, 23) and its
		// middle at (25, 13).
		CGPoint[] local = { new CGPoint((x1 + x2) / 2, (y1 + y2) / 2), new CGPoint(x1, y1), new CGPoint(x2, y1), new CGPoint(x1, y2), new CGPoint(x2, y2) };
		return local.Select(p => NSObject.CGPointApplyAffineTransform(p, sprite.nodeToWorldTransform())).ToArray();
	}

	static CCSprite Left(MultiMenuSingleTextOption option) { return (CCSprite)leftField.GetValue(option); }
	static CCSprite Right(MultiMenuSingleTextOption option) { return (CCSprite)rightField.GetValue(option); }

	static void TapText(MultiMenu menu, int index)
	{
		// Index 0 is the middle of the left half's drawn part.
		CGPoint p = Drawn(Left(Shown(menu, index)))[0];
		Phone.Tap(p.x, p.y);
		Phone.TickUntil(() => menu.canClickSlot);
	}

	[Fact]
	public void TappingATextChoosesItsSlot()
	{
		Savegame.sharedSavegame().isMusicEnabled = true;
		try
		{
			MultiMenu menu = Phone.MainMenu();
			MultiMenuScreen[] screens = (MultiMenuScreen[])screensField.GetValue(menu);

			// The text in slot 3 opens the options (screen 1). The text in slot 0 then switches
			// the music, and the text in slot 4 returns to screen 0.
			TapText(menu, 3);
			Assert.Same(screens[1].getOption(0), Shown(menu, 0));

			TapText(menu, 0);
			Assert.False(Savegame.sharedSavegame().isMusicEnabled);

			TapText(menu, 4);
			Assert.Same(screens[0].getOption(4), Shown(menu, 4));
		}
		finally
		{
			Savegame.sharedSavegame().isMusicEnabled = true;
			Savegame.sharedSavegame().save();
		}
	}

	// Both halves of every text of every screen, trial and full (they place some texts in other slots), are drawn
	// inside the touch area of the slot that shows them.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void EveryTextIsDrawnInsideItsSlotsTouchArea(bool trial)
	{
		try
		{
			Guide.SimulateTrialMode = trial;
			GSwitchAppDelegate.notifyCheckForPurchase();
			MultiMenu menu = Phone.MainMenu();
			Assert.Equal(trial, Utils.isLite());
			foreach (int screen in new int[] { 0, 1, 2, 3, 5 })
			{
				if (screen != 0)
				{
					// Each screen is reached directly. Screen 0 is already showing.
					menu.callBackTransitionToScreen(NSNumber.numberWithInt(screen));
					Phone.TickUntil(() => menu.canClickSlot);
				}
				for (int i = 0; i < 5; i++)
				{
					MultiMenuSingleTextOption option = Shown(menu, i);
					if (option == null)
						continue;
					// A slot may have several touch items, and each point needs to be inside only
					// one of them.
					TransparentMenuItem[] items = menu.menu.children.items.OfType<TransparentMenuItem>().Where(it => it.invocation.target() == Slot(menu, i)).ToArray();
					foreach (CGPoint p in Drawn(Left(option)).Concat(Drawn(Right(option))))
						Assert.True(items.Any(it => Inside(it, p)), "screen " + screen + " slot " + i + ": text at " + p.x + "," + p.y + " is off its slot");
				}
			}
		}
		finally
		{
			Guide.SimulateTrialMode = true;
			GSwitchAppDelegate.notifyCheckForPurchase();
			GSwitchAppDelegate.checkForPurchase(false);
		}
	}

	// As CCMenu finds the item under a touch.
	static bool Inside(CCMenuItem item, CGPoint p)
	{
		CGRect r = item.rect();
		// The origin is reset to (0, 0), so the rect spans from the node's own origin, in the
		// space that convertToNodeSpace maps p into.
		r.origin = CGPoint.Zero;
		return NSObject.CGRectContainsPoint(r, item.convertToNodeSpace(p));
	}
}
