using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// The review request, suspend and resume, and the back key on the screens.
public class LifecycleTests
{
	// Sends an application event to the delegate by name, as Cocos2DGame does.
	static void Send(string name)
	{
		SEL sel = new SEL(name);
		// Events the delegate does not implement are skipped.
		if (ObjectRTTID.respondsToSelector(Phone.app, sel))
			ObjectRTTID.performSelector(Phone.app, sel, UIApplication.sharedApplication());
	}

	// Cocos2DGame.OnDeactivated: the user switches away from the window.
	static void Deactivate()
	{
		// Resigning active comes before entering the background, in that order.
		Send("applicationWillResignActive");
		Send("applicationDidEnterBackground");
	}

	// Cocos2DGame.OnActivated: the user comes back.
	static void Activate()
	{
		Send("applicationWillEnterForeground");
		Send("applicationSignificantTimeChange");
		Send("applicationDidBecomeActive");
	}

	// What the next start reads: the settings file as written by the last save.
	static Dictionary<string, object> Saved(string key)
	{
		return (Dictionary<string, object>)new IsolatedStorageSettings()[key];
	}

	static T ChildOf<T>(CCNode node) where T : CCNode
	{
		foreach (CCNode child in node.children)
			if (child is T)
				return (T)child;
		return null;
	}

	static Popup PopupOn(CCNode node)
	{
		return ChildOf<Popup>(node);
	}

	// Taps the middle of a menu item's area.
	static void TapItem(CCMenuItem item)
	{
		CGRect r = item.rect();
		CGPoint p = NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width / 2, r.size.height / 2), item.nodeToWorldTransform());
		Phone.Tap(p.x, p.y);
	}

	// The popup's button items in the order of popups.plist.
	static List<CCMenuItem> Buttons(Popup popup)
	{
		List<CCMenuItem> items = new List<CCMenuItem>();
		foreach (CCNode child in popup.menu.children)
			if (child is CallbackButtonMenuItem && !(child is AbsorbMenuItem))
				items.Add((CCMenuItem)child);
		return items;
	}

	// The licence as the stand-in reports it: the running menu sees a change and rebuilds itself.
	static MultiMenu MenuWithLicence(bool trial)
	{
		Guide.SimulateTrialMode = trial;
		Phone.AtMenu();
		GSwitchAppDelegate.notifyCheckForPurchase();
		// One tick lets the running menu see the change before the wait for a MultiMenu.
		Phone.Tick();
		Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is MultiMenu);
		return (MultiMenu)CCDirector.sharedDirector().runningScene;
	}

	static MultiMenu FullMenu()
	{
		return MenuWithLicence(false);
	}

	static void RestoreTrial(bool trial)
	{
		// The director is resumed first, so a test that paused it does not leave the next test
		// paused.
		CCDirector.sharedDirector().resume();
		MenuWithLicence(trial);
	}

	// A fresh review state (defaults, a new session), as on a first start.
	static ReviewRequest FreshReviewRequest()
	{
		ReviewRequest review = Manager.sharedManager().reviewRequest;
		// Writes the defaults, then starts a new session so the popup may ask once.
		review.reset();
		review.save();
		review.initWithTarget(null, new SEL("verifyReviewConditions"));
		review.endCurrentSession();
		return review;
	}

	class ActiveGame : Cocos2DGame
	{
		public ActiveGame() : base(Phone.app)
		{
			// No window activates the game in a test, so OnActivated is called directly. The
			// finally block disposes the game and clears UIApplication._game.
			OnActivated(this, EventArgs.Empty);
		}
	}

	[Fact]
	public void RateNowAtTheEndOfTheCreditsLeavesForTheReviewPageAndComesBackToTheMenu()
	{
		bool trial = Guide.SimulateTrialMode;
		ReviewRequest review = null;
		// The game as Program makes it, its window active: the phone takes the program out to the review page and back through it.
		Cocos2DGame game = new ActiveGame();
		try
		{
			MultiMenu menu = CreditsTests.FullMenu();
			review = FreshReviewRequest();
			int shown = MarketplaceReviewTask.TimesShown;
			CreditsTests.TapSlot(menu, 4);
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is Controller);
			Controller c = (Controller)CCDirector.sharedDirector().runningScene;
			Phone.TickUntil(() => c.levelState == LevelState.kLevelStateRunning);
			Phone.Tap(400, 240);

			// At the end of the credits the review request asks: RATE NOW.
			Phone.TickUntil(() => PopupOn(c) != null);
			Phone.Tick(30);
			// Index 1 is RATE NOW. Index 0 is LATER, the button the back key takes.
			TapItem(Buttons(PopupOn(c))[1]);
			// back from the review page the credits are left at once
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene != c, 15);
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is MultiMenu);
			Assert.Equal(shown + 1, MarketplaceReviewTask.TimesShown);

			// Leaving the game saved the answer: the next start asks no more.
			Assert.False(Convert.ToBoolean(Saved("ReviewRequest")["CanAskForReview"]));
			// A new ReviewRequest reads the saved state, as the next start would.
			ReviewRequest nextStart = (ReviewRequest)new ReviewRequest().initWithTarget(null, null);
			Assert.False(nextStart.verifyRequestConditions());
		}
		finally
		{
			game.Dispose();
			// Cleared because later tests expect no game to be set, as the exit test in MenuTests
			// asserts.
			UIApplication._game = null;
			if (review != null)
			{
				review.reset();
				review.save();
			}
			RestoreTrial(trial);
		}
	}

	[Fact]
	public void BackKeyOnTheReviewPopupAnswersLaterWhichCountsATry()
	{
		bool trial = Guide.SimulateTrialMode;
		ReviewRequest review = null;
		try
		{
			MultiMenu menu = FullMenu();
			review = FreshReviewRequest();
			int shown = MarketplaceReviewTask.TimesShown;
			review.askForReviewWithTarget(menu, null);
			Phone.Tick(30);

			// The back key takes the popup's first button: LATER.
			Phone.Back();
			Phone.TickUntil(() => PopupOn(menu) == null);
			Assert.Equal(shown, MarketplaceReviewTask.TimesShown);
			review.save();
			// The state is saved first because the count is read back from the user defaults.
			Assert.Equal(1, NSUserDefaults.standardUserDefaults().dictionaryForKey("ReviewRequest").objectForKey("NumberOfTries").intValue());

			// Asked once this session: not again until the next one.
			review.askForReviewWithTarget(menu, null);
			Assert.Null(PopupOn(menu));
		}
		finally
		{
			if (review != null)
			{
				review.reset();
				review.save();
			}
			RestoreTrial(trial);
		}
	}

	// The slot's area on the menu (the last one made for it).
	static CCMenuItem SlotItem(MultiMenu menu, int index)
	{
		List<MultiMenuSlot> slots = new List<MultiMenuSlot>();
		foreach (CCNode child in menu.children)
			if (child is MultiMenuSlot)
				slots.Add((MultiMenuSlot)child);
		// Several items may target one slot, and the loop keeps the last one.
		CCMenuItem found = null;
		foreach (CCNode child in menu.menu.children)
			if (child is TransparentMenuItem && ((CCMenuItem)child).invocation.target() == slots[index])
				found = (CCMenuItem)child;
		return found;
	}

	[Fact]
	public void BackKeyOnTheOptionsScreenReturnsToTheMainScreen()
	{
		MultiMenu menu = Phone.MainMenu();
		// backOption is -1 on the main screen and 4 on the options screen.
		Assert.Equal(-1, menu.backOption);

		TapItem(SlotItem(menu, 3));
		Phone.TickUntil(() => menu.canClickSlot);
		Assert.Equal(4, menu.backOption);

		Phone.Back();
		Phone.TickUntil(() => menu.canClickSlot);
		Assert.Equal(-1, menu.backOption);
		Assert.Same(menu, CCDirector.sharedDirector().runningScene);
	}

	[Fact]
	public void LeavingTheWindowPausesTheGameBehindThePauseScreenAndSavesAndTheBackKeyResumesIt()
	{
		Savegame save = Savegame.sharedSavegame();
		int checkpoint = save.currentCheckpointForAct(0);
		int deaths = save.numberDeathsLite;
		try
		{
			Phone.AtMenu();
			save.setCurrentCheckpoint(0, 0);
			Manager.sharedManager().initSinglePlayerLevelWithAct(ActLevelLoaderId.kAct1);
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is Controller
				&& ((Controller)CCDirector.sharedDirector().runningScene).levelState == LevelState.kLevelStateRunning);
			Controller game = (Controller)CCDirector.sharedDirector().runningScene;
			Phone.Tick(10);
			// A changed value to find in the settings file once Deactivate has saved.
			save.numberDeathsLite = deaths + 1;

			Deactivate();
			Assert.True(CCDirector.sharedDirector().isPaused);
			Assert.True(game.gamePaused);
			Assert.NotNull(ChildOf<PauseScreen>(game));
			Assert.Equal(deaths + 1, Convert.ToInt32(Saved("Savegame")["numberDeathsLite"]));

			Activate();
			Assert.False(CCDirector.sharedDirector().isPaused);
			Phone.Tick(30);
			// Activating resumes the director, but the game stays paused until the pause screen is
			// answered.
			Assert.True(game.gamePaused);

			// RESUME by the back key: the pause screen goes, the 3-2-1 countdown (where the back key does nothing) resumes the game.
			Phone.Back();
			Phone.TickUntil(() => ChildOf<PauseScreen>(game) == null);
			Assert.True(game.gamePaused);
			// This press comes during the countdown and changes nothing.
			Phone.Back();
			Assert.Null(ChildOf<PauseScreen>(game));
			Phone.TickUntil(() => !game.gamePaused);
		}
		finally
		{
			CCDirector.sharedDirector().resume();
			// Any transition must end before returning to the menu, so the next test starts there.
			Phone.TickUntil(() => !(CCDirector.sharedDirector().runningScene is ScreenTransition));
			if (!(CCDirector.sharedDirector().runningScene is MultiMenu))
			{
				Manager.sharedManager().returnToMenu();
				Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is MultiMenu);
			}
			save.setCurrentCheckpoint(checkpoint, 0);
			save.numberDeathsLite = deaths;
			save.save();
		}
	}
}
