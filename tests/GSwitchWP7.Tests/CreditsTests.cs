using System.Linq;
using Xunit;
using Microsoft.Xna.Framework.GamerServices;

public class CreditsTests
{
	// Taps a menu item at the centre of its touch area.
	internal static void TapItem(CCMenuItem item)
	{
		CGRect r = item.rect();
		// Half the rect's size in the item's own space, mapped to world space, is the point the
		// phone taps.
		CGPoint p = NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width * 0.5f, r.size.height * 0.5f), item.nodeToWorldTransform());
		Phone.Tap(p.x, p.y);
	}

	// Taps a slot of the main menu (0 top .. 4 bottom); the slots' touch areas are added bottom first.
	internal static void TapSlot(MultiMenu menu, int slot)
	{
		// The touch areas are added bottom first, so slot 0 is the fifth item (index 4) and slot 4
		// is the first.
		TapItem(menu.menu.children.items.OfType<TransparentMenuItem>().ElementAt(4 - slot));
		// The wait stops at whichever comes first: the slots settle, another scene runs, or a
		// popup opens.
		Phone.TickUntil(() => menu.canClickSlot || CCDirector.sharedDirector().runningScene != menu || menu.children.items.OfType<Popup>().Any());
	}

	// The full version's main menu past the logo stage, its slots ready for a tap.
	internal static MultiMenu FullMenu()
	{
		// A licence change takes effect only through notifyCheckForPurchase.
		Guide.SimulateTrialMode = false;
		GSwitchAppDelegate.notifyCheckForPurchase();
		return Phone.MainMenu();
	}

	internal static void BackToTrial()
	{
		Guide.SimulateTrialMode = true;
		GSwitchAppDelegate.notifyCheckForPurchase();
	}

	static Controller Running()
	{
		Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is Controller
			&& ((Controller)CCDirector.sharedDirector().runningScene).levelState == LevelState.kLevelStateRunning);
		return (Controller)CCDirector.sharedDirector().runningScene;
	}

	[Fact]
	public void CreditsRunReachesItsEndAndReturnsToTheMenu()
	{
		try
		{
			TapSlot(FullMenu(), 4);
			Controller c = Running();
			Assert.Equal(GameMode.kCreditsMode, c.gameMode);

			Player player = c.frontPlayer;
			Phone.Tap(400, 240);
			Phone.TickUntil(() => player.gravity == Gravity.kGravityUp, 60);

			// the level's last entity calls reachedEndOfCreditsLevel; a first review request may ask first (back = LATER)
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene != c || c.children.items.OfType<Popup>().Any());
			// If the credits are still running, the review popup came first. The 60 ticks let it
			// finish appearing before the back key answers LATER.
			if (CCDirector.sharedDirector().runningScene == c)
			{
				Phone.Tick(60);
				Phone.Back();
			}
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is MultiMenu);
		}
		finally
		{
			BackToTrial();
		}
	}

	[Fact]
	public void PauseMenuLeavesTheCreditsAtOnce()
	{
		try
		{
			TapSlot(FullMenu(), 4);
			Controller c = Running();
			Phone.Back();
			PauseScreen pause = c.children.items.OfType<PauseScreen>().Single();
			// The test waits for the pause screen to reach full size before tapping its button.
			Phone.TickUntil(() => pause.scale == 1);
			TapItem(pause.children.items.OfType<FramedSpriteButton>().First().menuItem);	// MENU, the first button
			Phone.TickUntil(() => CCDirector.sharedDirector().runningScene is MultiMenu);
		}
		finally
		{
			BackToTrial();
		}
	}
}
