using System;
using System.Linq;
using System.Reflection;
using Xunit;
using Microsoft.Xna.Framework.GamerServices;

// Story chapter 2 "Rescue": the gate on the story screen, the comic, the night level and the rescue ending.
public class RescueTests
{
	/// <summary>
	/// Restore removes this product's quantity so a purchase made by one test never unlocks chapter
	/// 2 for the next.
	/// </summary>
	const string Chapter2Product = "com.norronor.gravityguywp7.chapter2";

	static CCScene Running { get { return CCDirector.sharedDirector().runningScene; } }

	// Taps a menu item at the centre of its touch area.
	static void TapItem(CCMenuItem item)
	{
		CGRect r = item.rect();
		// The rect is in the item's own space, so its centre is taken there and then moved to
		// world space, where the tap lands.
		CGPoint p = NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width * 0.5f, r.size.height * 0.5f), item.nodeToWorldTransform());
		Phone.Tap(p.x, p.y);
	}

	// Taps the menu's slot (0 top .. 4 bottom) and waits until the menu has settled or left.
	static void TapSlot(MultiMenu menu, int slot)
	{
		// Items sharing a row are reduced to one point by grouping on the truncated y. Higher y is
		// higher on screen, so the descending order makes slot 0 the top row.
		CGPoint p = menu.menu.children.items.OfType<TransparentMenuItem>().Select(item =>
		{
			CGRect r = item.rect();
			return NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width * 0.5f, r.size.height * 0.5f), item.nodeToWorldTransform());
		}).GroupBy(c => (int)c.y).Select(g => g.First()).OrderByDescending(c => c.y).ElementAt(slot);
		Phone.Tap(p.x, p.y);
		// Lets the tap take effect before canClickSlot is checked, so the wait does not end on the
		// state from before the tap.
		Phone.Tick(10);
		Phone.TickUntil(() => menu.canClickSlot || Running != menu);
	}

	// The full version's story screen (PLAY, SINGLE PLAYER, STORY), with the savegame holding the given chapter 1 state.
	static MultiMenu StoryScreen(bool chapter1Completed)
	{
		Guide.SimulateTrialMode = false;
		GSwitchAppDelegate.notifyCheckForPurchase();
		Savegame save = Savegame.sharedSavegame();
		save.resetAllActs();
		save.setCompleted(chapter1Completed, 0);
		save.save();
		Phone.AtMenu();
		Phone.Tick(60);
		MultiMenu menu = (MultiMenu)Running;
		if (!menu.canClickSlot)
			Phone.Tap(790, 470);
		Phone.TickUntil(() => menu.canClickSlot);
		// Three taps go through PLAY, SINGLE PLAYER and STORY. Slot 1 of the story screen is then
		// Rescue.
		TapSlot(menu, 0);
		TapSlot(menu, 0);
		TapSlot(menu, 0);
		return menu;
	}

	static Popup PopupOn(CCNode node)
	{
		// The last popup added is the one on top. This is null when none is open.
		return node.children.items.OfType<Popup>().LastOrDefault();
	}

	// Taps the popup button whose selector is the given one, once the popup has scaled in, and lets it close.
	static void TapPopupButton(Popup popup, string selector)
	{
		Phone.Tick(30);
		// Once AbsorbMenuItem entries are dropped, the menu's items are taken to follow the order
		// of popup.buttons, so the button's index picks its item.
		int index = popup.buttons.Cast<PopupButton>().ToList().FindIndex(b => b.description.selector.FullName == selector);
		Assert.True(index >= 0, "no button " + selector);
		TapItem(popup.menu.children.items.OfType<CallbackButtonMenuItem>().Where(i => !(i is AbsorbMenuItem)).ElementAt(index));
		Phone.Tick(30);
	}

	// Back to the menu the way the pause screen leaves a story (a comic first runs into its level), then the trial and the store as they were.
	static void Restore()
	{
		// A comic runs on into its level, so the test waits for the Controller before leaving
		// through returnToMenu.
		if (!(Running is MultiMenu))
		{
			Phone.TickUntil(() => Running is Controller);
			Manager.sharedManager().returnToMenu();
			Phone.TickUntil(() => Running is MultiMenu);
		}
		// These are the defaults the other tests rely on: store off, purchases failing, trial on,
		// no acts played.
		StoreManager.StoreAvailable = false;
		StoreManager.PurchasesSucceed = false;
		StoreManager.Quantities.Remove(Chapter2Product);
		Savegame.sharedSavegame().resetAllActs();
		Savegame.sharedSavegame().save();
		Guide.SimulateTrialMode = true;
		GSwitchAppDelegate.notifyCheckForPurchase();
		Phone.AtMenu();
	}

	[Fact]
	public void AfterChapterOneRescuePlaysTheComicTheNightLevelAndTheRescueToTheEndScreen()
	{
		try
		{
			MultiMenu menu = StoryScreen(true);
			TapSlot(menu, 1);

			// The comic: four panels, each played to its end, into the level.
			Phone.TickUntil(() => Running is Chapter2Cutscene);
			Chapter2Cutscene comic = (Chapter2Cutscene)Running;
			// This reads a private field by name, so renaming _currentSquare breaks this test.
			FieldInfo square = typeof(ComicStripScene).GetField("_currentSquare", BindingFlags.NonPublic | BindingFlags.Instance);
			int panels = 0;
			Phone.TickUntil(() =>
			{
				// Keeps the highest panel index seen before the level takes over. It should reach
				// 4 for the four panels.
				panels = Math.Max(panels, (int)square.GetValue(comic));
				return Running is Controller;
			});
			Assert.Equal(4, panels);

			// The night level, chased from the start.
			Controller c = (Controller)Running;
			// Acts count from 0, so act 1 is chapter 2.
			Assert.Equal(1, c.currentAct);
			Assert.Equal("night", c.currentParallax.name);
			Phone.TickUntil(() => c.levelState == LevelState.kLevelStateRunning);
			Phone.TickUntil(() => c.collider.pursuitGuys.count() > 0, 60);

			// Its end: the rescue runs to the end screen.
			Phone.TickUntil(() => c.children.items.OfType<Act2Rescue>().Any());
			// The rescue sequence gets up to 3000 ticks to reach the end screen.
			Phone.TickUntil(() => c.children.items.OfType<EndScreen>().Any(), 3000);
			Assert.True(c.children.items.OfType<Act2Rescue>().Single().sequenceEnded);

			// The end screen offers MENU and RATE NOW; MENU completes the chapter and brings the menu back.
			EndScreen end = c.children.items.OfType<EndScreen>().Single();
			Assert.Equal(2, end.children.items.OfType<FramedSpriteButton>().Count());
			Phone.Tick(60);
			// The first of the two buttons is MENU.
			TapItem(end.children.items.OfType<FramedSpriteButton>().First().menuItem);
			Phone.TickUntil(() => Running is MultiMenu);
			Assert.True(Savegame.sharedSavegame().completedAct(1));
		}
		finally
		{
			Restore();
		}
	}

	[Fact]
	public void LockedRescueOffersTheChapterAndTheUnavailableStoreLeavesItLocked()
	{
		try
		{
			MultiMenu menu = StoryScreen(false);
			TapSlot(menu, 1);
			Popup locked = PopupOn(menu);
			Assert.NotNull(locked);
			Assert.Contains(locked.buttons.Cast<PopupButton>(), b => b.description.selector.FullName == "buyAct2");

			// The store stand-in offers nothing: the purchasesUnavailable popup, whose only button closes it.
			TapPopupButton(locked, "buyAct2");
			Popup unavailable = PopupOn(menu);
			Assert.NotNull(unavailable);
			Assert.NotSame(locked, unavailable);
			Assert.Equal(new[] { "buyCancelled" }, unavailable.buttons.Cast<PopupButton>().Select(b => b.description.selector.FullName));
			TapPopupButton(unavailable, "buyCancelled");
			Assert.Null(PopupOn(menu));
			Assert.Same(menu, Running);
			Assert.Equal(0, StoreManager.sharedStoreManager().productQuantity(Chapter2Product));
		}
		finally
		{
			Restore();
		}
	}

	[Fact]
	public void AFailedPurchaseLeavesRescueLocked()
	{
		try
		{
			MultiMenu menu = StoryScreen(false);
			// The store is open but PurchasesSucceed is still false from Restore, so the purchase
			// fails.
			StoreManager.StoreAvailable = true;
			TapSlot(menu, 1);
			TapPopupButton(PopupOn(menu), "buyAct2");
			// A failed purchase closes the popup and opens no other.
			Assert.Null(PopupOn(menu));
			Phone.Tick(30);
			Assert.Same(menu, Running);
			Assert.Equal(0, StoreManager.sharedStoreManager().productQuantity(Chapter2Product));

			// The chapter is still locked, so Rescue brings the locked popup up again.
			TapSlot(menu, 1);
			Assert.NotNull(PopupOn(menu));
			Assert.Same(menu, Running);
		}
		finally
		{
			Restore();
		}
	}

	[Fact]
	public void BuyingChapterTwoFromTheLockedPopupStartsIt()
	{
		try
		{
			MultiMenu menu = StoryScreen(false);
			StoreManager.StoreAvailable = true;
			StoreManager.PurchasesSucceed = true;
			TapSlot(menu, 1);
			TapPopupButton(PopupOn(menu), "buyAct2");
			Phone.TickUntil(() => Running is Chapter2Cutscene);
			Assert.Equal(1, StoreManager.sharedStoreManager().productQuantity(Chapter2Product));
		}
		finally
		{
			Restore();
		}
	}

	[Fact]
	public void ResumingAtTheLastCheckpointSkipsTheComicAndStillEndsInTheRescue()
	{
		try
		{
			MultiMenu menu = StoryScreen(true);
			// Saves checkpoint 1 of act 1, so play resumes there and the comic is not shown.
			Savegame.sharedSavegame().setCurrentCheckpoint(1, 1);
			Savegame.sharedSavegame().save();
			TapSlot(menu, 1);
			bool comic = false;
			Phone.TickUntil(() =>
			{
				comic |= Running is Chapter2Cutscene;
				return Running is Controller;
			});
			Assert.False(comic);
			Controller c = (Controller)Running;
			Phone.TickUntil(() => c.children.items.OfType<EndScreen>().Any(), 3000);
			Assert.Equal(LevelState.kLevelStateEnding, c.levelState);
		}
		finally
		{
			Restore();
		}
	}
}
