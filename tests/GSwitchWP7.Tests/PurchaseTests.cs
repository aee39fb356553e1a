using System;
using System.Collections.Generic;
using DLCFramework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// Trial and full version, the promotional screens, the slowdown power-up and its purchase, the DLC framework at start.
public class PurchaseTests
{
	const string SlowdownId = "com.norronor.gravityguywp7.slowdown";

	// Centres of the main menu's five slots (PLAY, ACHIEVEMENTS, LEADERBOARDS, OPTIONS, PURCHASE/CREDITS) in the game's space, origin bottom left.
	static readonly CGPoint Slot0 = new CGPoint(256, 441);
	static readonly CGPoint Slot1 = new CGPoint(192, 354);
	static readonly CGPoint Slot4 = new CGPoint(144, 94);

	static void TapAt(CGPoint p)
	{
		Phone.Tap(p.x, p.y);
	}

	// The point of the game's space that a menu item answers at its centre (as CCMenu finds the item under a touch).
	static void TapItem(CCMenuItem item)
	{
		CGRect r = item.rect();
		TapAt(NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width / 2, r.size.height / 2), item.nodeToWorldTransform()));
	}

	static CCScene Running
	{
		get { return CCDirector.sharedDirector().runningScene; }
	}

	// The phone leaves the game for the marketplace and comes back, as Cocos2DGame reports it (OnDeactivated, OnActivated).
	static void LeaveAndReturn()
	{
		UIApplication application = UIApplication.sharedApplication();
		Phone.app.applicationWillResignActive(application);
		Phone.app.applicationDidEnterBackground(application);
		Phone.app.applicationSignificantTimeChange(application);
		Phone.app.applicationDidBecomeActive(application);
	}

	// Out of a running game as its pause screen leaves it.
	static void LeaveGame()
	{
		if (Phone.app == null || Manager.sharedManager().controller == null)
			return;
		CCDirector.sharedDirector().resume();
		Manager.sharedManager().returnToMenu();
		Phone.TickUntil(() => Running is MultiMenu && Running == Manager.sharedManager().menuScene);
	}

	// The stand-in reports the licence; the game takes it in when it becomes active again. A running menu then rebuilds
	// itself if the licence changed; a menu built later takes it in as it starts.
	static void SetLicence(bool trial)
	{
		Guide.SimulateTrialMode = trial;
		if (Phone.app == null)
			return;
		CCScene before = Running;
		LeaveAndReturn();
		if (before is MultiMenu)
		{
			Phone.Tick();
			if (Manager.sharedManager().menuScene != before)
			{
				Phone.TickUntil(() => Running is MultiMenu && Running != before && Running == Manager.sharedManager().menuScene);
				MultiMenu rebuilt = (MultiMenu)Running;
				Phone.TickUntil(() => rebuilt.canClickSlot);
			}
		}
	}

	// The main menu with the licence the stand-in reports, ready for its slots to be tapped.
	static MultiMenu MenuWithLicence(bool trial)
	{
		LeaveGame();
		SetLicence(trial);
		MultiMenu menu = Phone.MainMenu();
		Assert.Equal(trial, Utils.isLite());
		return menu;
	}

	// Chapter 1 from its start (no checkpoint saved, no review request pending), running.
	static Controller Chapter1(bool trial)
	{
		MultiMenu menu = MenuWithLicence(trial);
		Savegame.sharedSavegame().setCurrentCheckpoint(-1, 0);
		Savegame.sharedSavegame().setCurrentScore(0, 0);
		Manager.sharedManager().reviewRequest.pendingReviewRequest = false;
		if (trial)
			TapAt(Slot0);
		else
			Manager.sharedManager().initSinglePlayerLevelWithAct(ActLevelLoaderId.kAct1);
		Phone.TickUntil(() => Manager.sharedManager().controller != null && Running == Manager.sharedManager().controller
			&& Manager.sharedManager().controller.levelState == LevelState.kLevelStateRunning);
		return Manager.sharedManager().controller;
	}

	static T ChildOf<T>(CCNode node) where T : CCNode
	{
		foreach (object child in node.children)
			if (child is T)
				return (T)child;
		return null;
	}

	// The buttons of a popup or a promotional screen, in the order they were made.
	static List<CCMenuItem> Buttons(CCNode node)
	{
		List<CCMenuItem> buttons = new List<CCMenuItem>();
		foreach (object child in ChildOf<CCMenu>(node).children)
			if (child is CallbackButtonMenuItem && !(child is AbsorbMenuItem))
				buttons.Add((CCMenuItem)child);
		return buttons;
	}

	static CCMenuItem SlowdownButton(Controller c)
	{
		foreach (object child in c.menu.children)
			if (child is CCMenuItem && ((CCMenuItem)child).invocation != null && ((CCMenuItem)child).invocation.target() == c.slowdown)
				return (CCMenuItem)child;
		return null;
	}

	static float Advance(Controller c, int frames)
	{
		float x = c.frontPlayer.position.x;
		Phone.Tick(frames);
		return c.frontPlayer.position.x - x;
	}

	[Fact]
	public void TrialMenuPurchaseAndBuyNowAskTheMarketplaceAndBuyNothing()
	{
		bool trial = Guide.SimulateTrialMode;
		try
		{
			MultiMenu menu = MenuWithLicence(true);
			int asked = Guide.MarketplaceShown;

			TapAt(Slot4);
			Assert.Equal(asked + 1, Guide.MarketplaceShown);

			// ACHIEVEMENTS is dimmed in the trial: it shows the promotional screen, whose BUY NOW asks the marketplace too.
			TapAt(Slot1);
			PromotionalScreen promo = ChildOf<PromotionalScreen>(menu);
			Assert.NotNull(promo);
			Phone.Tick(30);
			TapItem(Buttons(promo)[1]);
			Assert.Equal(asked + 2, Guide.MarketplaceShown);
			Phone.TickUntil(() => ChildOf<PromotionalScreen>(menu) == null);

			Phone.Tick(10);
			Assert.True(Guide.IsTrialMode);
			Assert.True(Utils.isLite());
			Assert.Same(menu, Running);
		}
		finally
		{
			LeaveGame();
			SetLicence(trial);
		}
	}

	[Fact]
	public void AfterSixteenTrialDeathsThePromotionalScreenShowsAndItsLaterWaitsForTheCountdown()
	{
		bool trial = Guide.SimulateTrialMode;
		int deaths = Savegame.sharedSavegame().numberDeathsLite;
		try
		{
			// Sixteen deaths counted in the trial's saved game: the next run of the level starts with the promotional screen.
			Savegame.sharedSavegame().numberDeathsLite = 16;
			Controller c = Chapter1(true);
			PromotionalScreen promo = ChildOf<PromotionalScreen>(c);
			Assert.NotNull(promo);
			Assert.True(c.gamePaused);
			Assert.Equal(17, Savegame.sharedSavegame().numberDeathsLite);

			Phone.Tick(30);
			TapItem(Buttons(promo)[0]);
			Phone.Tick(30);
			Assert.Same(promo, ChildOf<PromotionalScreen>(c));
			Assert.True(c.gamePaused);

			Phone.Tick(300);
			TapItem(Buttons(promo)[0]);
			Assert.Null(ChildOf<PromotionalScreen>(c));
			Assert.False(c.gamePaused);
		}
		finally
		{
			Savegame.sharedSavegame().numberDeathsLite = deaths;
			LeaveGame();
			SetLicence(trial);
		}
	}

	[Fact]
	public void BecomingFullWhileTheMenuRunsRebuildsItInTheFullLayout()
	{
		bool trial = Guide.SimulateTrialMode;
		try
		{
			MultiMenu trialMenu = MenuWithLicence(true);

			Guide.SimulateTrialMode = false;
			LeaveAndReturn();
			Phone.TickUntil(() => Running is MultiMenu && Running != trialMenu);
			Assert.True(Utils.isFull());

			MultiMenu fullMenu = (MultiMenu)Running;
			Phone.TickUntil(() => fullMenu.canClickSlot);
			// PLAY now opens the menu's next screen instead of starting the trial's chapter 1.
			TapAt(Slot0);
			Assert.True(fullMenu.isTransitionning);
			Phone.TickUntil(() => fullMenu.canClickSlot);
			Assert.Same(fullMenu, Running);
		}
		finally
		{
			LeaveGame();
			SetLicence(trial);
		}
	}

	[Fact]
	public void AnOwnedSlowdownSlowsTheGameForItsDurationThenReturnsToSpeed()
	{
		bool trial = Guide.SimulateTrialMode;
		try
		{
			StoreManager.Quantities[SlowdownId] = 1;
			Controller c = Chapter1(false);
			float normal = Advance(c, 10);

			Assert.Null(ChildOf<Popup>(c));
			TapItem(SlowdownButton(c));
			Popup useSlowdown = ChildOf<Popup>(c);
			Assert.NotNull(useSlowdown);
			Assert.True(c.gamePaused);
			Phone.Tick(30);
			TapItem(Buttons(useSlowdown)[1]);
			Phone.TickUntil(() => c.isSlowdown(), 30);

			Assert.Equal(0, StoreManager.sharedStoreManager().productQuantity(SlowdownId));
			Assert.True(c.isSlowdown());
			Assert.False(c.gamePaused);
			Assert.True(Advance(c, 10) < normal * 0.5f);

			// The bar over the button starts full and empties with the time left.
			CCSprite bar = null;
			foreach (object child in c.children)
				if (child is CCSprite && ((CCSprite)child).rotation == 180 && ((CCSprite)child).anchorPoint.y == 1.0f)
					bar = (CCSprite)child;
			float full = Utils.getSpriteFrame("GravitySnailLigths.png").rect.size.height;
			Assert.True(bar.textureRect.size.height <= full);
			Phone.TickUntil(() => c.slowdown.elapsedTime >= 40);
			Assert.InRange(bar.textureRect.size.height, full * 0.4f, full * 0.6f);

			Phone.TickUntil(() => c.slowdown.state == SlowdownState.kDisabled);
			Assert.False(c.isSlowdown());
			Assert.Equal(1.0f, c.slowdown.slowdownRate);
			Assert.True(Advance(c, 10) > normal * 0.8f);
		}
		finally
		{
			StoreManager.Quantities.Remove(SlowdownId);
			LeaveGame();
			SetLicence(trial);
		}
	}

	[Fact]
	public void WithNoSlowdownOwnedTheBuyOfferIsAnsweredUnpaid()
	{
		bool trial = Guide.SimulateTrialMode;
		bool disabled = PurchaseCenter.WP7DisabledPurchases;
		bool available = StoreManager.StoreAvailable;
		bool succeed = StoreManager.PurchasesSucceed;
		try
		{
			// With purchases disabled (the default) the button is not on screen while none is owned.
			PurchaseCenter.WP7DisabledPurchases = false;
			StoreManager.StoreAvailable = false;
			StoreManager.PurchasesSucceed = false;
			StoreManager.Quantities.Remove(SlowdownId);
			Controller c = Chapter1(false);

			Assert.Null(ChildOf<Popup>(c));
			TapItem(SlowdownButton(c));
			Popup buy = ChildOf<Popup>(c);
			Assert.NotNull(buy);
			Phone.Tick(30);
			TapItem(Buttons(buy)[1]);
			Phone.TickUntil(() => ChildOf<Popup>(c) != null && ChildOf<Popup>(c) != buy);
			Popup unavailable = ChildOf<Popup>(c);
			Assert.Single(Buttons(unavailable));
			Phone.Tick(30);
			TapItem(Buttons(unavailable)[0]);
			Phone.TickUntil(() => !c.gamePaused);

			// A store that offers the product, but the purchase fails.
			StoreManager.StoreAvailable = true;
			TapItem(SlowdownButton(c));
			buy = ChildOf<Popup>(c);
			Phone.Tick(30);
			TapItem(Buttons(buy)[1]);
			Phone.TickUntil(() => !c.gamePaused);

			Assert.Null(ChildOf<Popup>(c));
			Assert.Equal(0, StoreManager.sharedStoreManager().productQuantity(SlowdownId));
			Assert.False(c.isSlowdown());
		}
		finally
		{
			PurchaseCenter.WP7DisabledPurchases = disabled;
			StoreManager.StoreAvailable = available;
			StoreManager.PurchasesSucceed = succeed;
			LeaveGame();
			SetLicence(trial);
		}
	}

	[Fact]
	public void TheSlowdownInTheTrialShowsTheTrialPromotionalScreen()
	{
		bool trial = Guide.SimulateTrialMode;
		try
		{
			Controller c = Chapter1(true);

			// The trial places the button out of sight; activated as a tap would, it offers the full game.
			SlowdownButton(c).activate();
			PromotionalScreen promo = ChildOf<PromotionalScreen>(c);
			Assert.NotNull(promo);
			Assert.True(c.gamePaused);
			Phone.Tick(30);
			TapItem(Buttons(promo)[0]);
			Assert.Null(ChildOf<PromotionalScreen>(c));
			Assert.False(c.gamePaused);
			Assert.False(c.isSlowdown());
		}
		finally
		{
			LeaveGame();
			SetLicence(trial);
		}
	}

	[Fact]
	public void TheDlcFrameworkAsksTheMarketplaceAndReadsItsEmptyCachesBack()
	{
		string history = "DLC/PurchaseHistoryCache.xml";
		string balances = "DLC/AssetBalancesCache.xml";
		IsoStorageHelpers.SafeDeleteFile(history);
		IsoStorageHelpers.SafeDeleteFile(balances);
		Guide.ShowSignIn(1, false);

		// Started as Program starts it, then updated as the game updates its components.
		GSwitchAppDelegate app = new GSwitchAppDelegate();
		using (Game game = new Game())
		{
			app.ConstructDLC(0, new LaunchParameters());
			app.InitDLC(game);
			MyDLCManager dlc = (MyDLCManager)game.Components[0];
			Assert.Same(DLCManager.Instance, dlc);
			dlc.Initialize();
			for (int i = 0; i < 3; i++)
				dlc.Update(new GameTime());

			Assert.True(dlc.HaveValidOfferData);
			Assert.Empty(dlc.Offers);
			Assert.True(dlc.HaveRefreshedPurchaseHistoryThisInstance);
			Assert.Empty(dlc.GetAssetBalences());
			Assert.True(IsoStorageHelpers.IsoStore.FileExists(history));
			Assert.True(IsoStorageHelpers.IsoStore.FileExists(balances));
		}

		// The next start reads the caches back (an unreadable cache would be deleted).
		using (Game game = new Game())
		{
			app.ConstructDLC(0, new LaunchParameters());
			app.InitDLC(game);
			MyDLCManager dlc = (MyDLCManager)game.Components[0];
			dlc.Initialize();
			Assert.True(IsoStorageHelpers.IsoStore.FileExists(history));
			Assert.True(IsoStorageHelpers.IsoStore.FileExists(balances));
			Assert.Empty(dlc.GetAssetBalences());
			Assert.False(dlc.HaveValidOfferData);
		}

		// A start resumed from a tombstone that left no data for the DLC manager still registers and reads its caches.
		using (Game game = new Game())
		{
			app.ConstructDLC(0, new LaunchParameters { { "SessionID", "rehydrate" } });
			app.InitDLC(game);
			MyDLCManager dlc = (MyDLCManager)game.Components[0];
			dlc.Initialize();
			Assert.True(DLCStatesManager.Instance.WasLaunchedFromTombstoned);
			Assert.Empty(dlc.GetAssetBalences());
		}
	}
}
