/*
 * Plays chapter 1 through the simulated phone. Each test seeds the shared savegame with
 * SavedProgress, reaches the main menu with Menu, starts the chapter with Play, and waits in Level
 * until the Controller is running with the player standing. It then taps, ticks and asserts on
 * level state, checkpoints and the savegame. The helpers walk the running scene's node tree with
 * Nodes and read private fields through Field, so buttons are found by the selector they call
 * rather than by screen position. Leave runs at the start of Menu and in Dispose after every test,
 * and takes whatever scene is running back to the main menu; VisualTests reuses these internal
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using Microsoft.Xna.Framework.GamerServices;

// Story chapter 1 "Run": the comic, the level, checkpoints, deaths, pause, the trial's end and the chapter's end.
public class StoryTests : IDisposable
{
	/// <summary>
	/// The act index that every savegame call here passes for this chapter.
	/// </summary>
	const int RUN = 0;
	/// <summary>
	/// Used to measure distance along the level, as in 15 * TILE past a checkpoint.
	/// </summary>
	const float TILE = 38;

	/// <summary>
	/// Maps the centre of the item's local rect through its full world transform. For a 100x40
	/// item, local (50, 20) is tapped wherever the item is placed, scaled or nested.
	/// </summary>
	internal static void TapItem(CCMenuItem item)
	{
		CGRect r = item.rect();
		CGPoint p = NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width * 0.5f, r.size.height * 0.5f), item.nodeToWorldTransform());
		Phone.Tap(p.x, p.y);
	}

	/// <summary>
	/// Walks up the base-class chain because GetField with NonPublic and Instance does not return
	/// private fields declared on a base class. The null for an unknown name looks the same as a
	/// field that holds null.
	/// </summary>
	internal static object Field(object o, string name)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
			if (f != null)
				return f.GetValue(o);
		}
		return null;
	}

	/// <summary>
	/// Depth-first preorder: the root first, then each child's subtree in child order. Find and
	/// FindItem therefore return the earliest match in this order.
	/// </summary>
	internal static IEnumerable<CCNode> Nodes(CCNode root)
	{
		yield return root;
		foreach (object o in root.children.items)
			foreach (CCNode n in Nodes((CCNode)o))
				yield return n;
	}

	// The selector a menu item calls: its invocation's, a callback button's, or a popup button's.
	static string SelectorOf(CCMenuItem item)
	{
		// For callback buttons the target decides: a PopupButton gives its description's selector,
		// a FramedSpriteButton gives its own private selector, and any other target gives the
		// item's callback selector, which may be null.
		if (item is CallbackButtonMenuItem)
		{
			object target = Field(item, "_cbTarget");
			if (target is PopupButton)
				return ((PopupButton)target).description.selector.FullName;
			if (target is FramedSpriteButton)
				return ((SEL)Field(target, "_selector")).FullName;
			SEL sel = (SEL)Field(item, "_cbSelector");
			return sel == null ? null : sel.FullName;
		}
		// Plain menu items use their invocation. With no invocation or selector this returns null,
		// so such items never match a name.
		return item.invocation == null || item.invocation.selector() == null ? null : item.invocation.selector().FullName;
	}

	/// <summary>
	/// Searches the whole running scene. If two items call the same selector, the first one in
	/// preorder wins; if none does, it returns null.
	/// </summary>
	internal static CCMenuItem FindItem(string selector)
	{
		foreach (CCNode n in Nodes(CCDirector.sharedDirector().runningScene))
			if (n is CCMenuItem && SelectorOf((CCMenuItem)n) == selector)
				return (CCMenuItem)n;
		return null;
	}

	// Taps the item once it is there and its screen's pop-in animation is over.
	internal static void TapItem(string selector)
	{
		// The item is looked up again after the 30 ticks, so the tap goes to whatever item carries
		// the selector once the animation has run.
		Phone.TickUntil(() => FindItem(selector) != null);
		Phone.Tick(30);
		TapItem(FindItem(selector));
	}

	/// <summary>
	/// Can return the root itself when it is a T.
	/// </summary>
	internal static T Find<T>(CCNode root) where T : CCNode
	{
		foreach (CCNode n in Nodes(root))
			if (n is T)
				return (T)n;
		return null;
	}

	/// <summary>
	/// Slot indices are positions in the menu's private slot array, not screen order.
	/// </summary>
	internal static void TapSlot(MultiMenu menu, int slot)
	{
		MultiMenuSlot[] slots = (MultiMenuSlot[])Field(menu, "_slots");
		TapItem((CCMenuItem)Field(slots[slot], "_menuItem"));
	}

	// The main menu (trial or full), past the logo stage, its slots at rest.
	internal static MultiMenu Menu(bool trial)
	{
		// Leaves any scene first, so a test can start from anywhere. The app is told to re-check
		// its purchase state after the trial flag changes, so the menu it returns matches that
		// mode.
		Leave();
		Guide.SimulateTrialMode = trial;
		GSwitchAppDelegate.notifyCheckForPurchase();
		return Phone.MainMenu();
	}

	// PLAY: in the trial it starts chapter 1 at once; in full it goes PLAY, SINGLE, STORY, RUN.
	internal static void Play(MultiMenu menu)
	{
		// Every tap is on slot 0. Waiting for canClickSlot before each tap makes it land on the
		// next screen's slots instead of during the slide.
		int taps = Utils.isLite() ? 1 : 4;
		for (int i = 0; i < taps; i++)
		{
			Phone.TickUntil(() => menu.canClickSlot);
			TapSlot(menu, 0);
			Phone.Tick();
		}
	}

	// Back to the menu as the pause screen's MENU (or the coverflow's BACK) does, when a test stopped elsewhere.
	internal static void Leave()
	{
		// Returns early when the app has not been started, so there is no scene to leave.
		if (Phone.app == null)
			return;
		// During a transition the running scene is the transition, not its target, so the checks
		// below wait for it to end.
		Phone.TickUntil(() => !(Scene is ScreenTransition) && !(Scene is CCTransitionScene));
		if (Scene is MultiMenu)
			return;
		// the comic is skipped into its level, left from there
		for (int i = 0; i < 10 && Scene is ComicStripScene; i++)
		{
			// Taps the screen centre up to 10 times, 10 ticks apart, to skip a comic into its
			// level. The bound ends the loop if the comic ignores taps.
			Phone.Tap(400, 240);
			Phone.Tick(10);
		}
		Phone.TickUntil(() => !(Scene is ComicStripScene) && !(Scene is CCTransitionScene));
		// The coverflow has its own back item. Any other scene, such as a level that may be
		// paused, resumes the director before returning to the menu.
		if (Scene is CoverflowMenu)
			TapItem("back");
		else
		{
			CCDirector.sharedDirector().resume();
			Manager.sharedManager().returnToMenu();
		}
		Phone.TickUntil(() => Scene is MultiMenu);
	}

	// Every test ends in the menu, as the next test class expects.
	public void Dispose()
	{
		Leave();
	}

	internal static float CheckpointX(Controller c, int checkpoint)
	{
		return c.collider.getCheckpointByNumber(checkpoint).getXValue();
	}

	/// <summary>
	/// Only sets values on the shared savegame instance and does not save them. Checkpoint -1 means
	/// no progress and a score of 0; otherwise the score is 100 * (checkpoint + 1), e.g. 100 for
	/// checkpoint 0 and 1200 for checkpoint 11.
	/// </summary>
	internal static void SavedProgress(int checkpoint)
	{
		Savegame save = Savegame.sharedSavegame();
		save.setCurrentCheckpoint(checkpoint, RUN);
		save.setCurrentScore(checkpoint < 0 ? 0 : 100 * (checkpoint + 1), RUN);
		save.setTimeSpentInLastCheckpoint(0, RUN);
		save.setCompleted(false, RUN);
		NSUserDefaults.standardUserDefaults().remove("__resetScoresIfNotFull__");
	}

	internal static CCScene Scene { get { return CCDirector.sharedDirector().runningScene; } }

	internal static Controller Level()
	{
		Phone.TickUntil(() => Scene is Controller);
		Controller c = (Controller)Scene;
		// A test starts only once the level is running and the front player stands, so the first
		// tap is a gravity switch, not a tap during the start-up.
		Phone.TickUntil(() => c.levelState == LevelState.kLevelStateRunning && OnGround(c.frontPlayer));
		return c;
	}

	internal static bool OnGround(Player p)
	{
		// A vertical collision means standing on the floor, or on the ceiling when gravity is up.
		return p.vCollisionState == CollisionState.kColliding;
	}

	internal static void RunUntilCheckpoint(Controller c, int checkpoint)
	{
		// Uses >= so a checkpoint already reached returns at once; otherwise the level plays for
		// up to 1500 ticks.
		Phone.TickUntil(() => c.checkpointNum >= checkpoint, 1500);
	}

	[Fact]
	public void PlayShowsTheComicThatTapsSkipIntoTheLevelWhereATapSwitchesGravity()
	{
		// -1 clears the progress, so PLAY starts at the chapter's beginning and shows the comic.
		SavedProgress(-1);
		MultiMenu menu = Menu(true);
		Play(menu);
		Phone.TickUntil(() => Scene is GSwitchWP7.Chapter1Cutscene);
		for (int i = 0; i < 3; i++)
		{
			Phone.Tick(10);
			Phone.Tap(400, 240);
		}
		// the whole comic lasts about 11 s; skipped, the level follows its 1 s fade
		Phone.TickUntil(() => Scene is Controller, 60);
		Controller c = Level();
		Assert.Equal(GameMode.kNormalMode, c.gameMode);
		Assert.Equal(Gravity.kGravityDown, c.frontPlayer.gravity);
		// the tutorial screen comes up at the start
		Phone.TickUntil(() => Find<TutorialScreen>(c) != null, 60);

		Phone.Tap(400, 240);
		// The switch is checked on the same tick as the tap.
		Assert.Equal(Gravity.kGravityUp, c.frontPlayer.gravity);
		Phone.TickUntil(() => OnGround(c.frontPlayer), 60);
		Assert.True(c.frontPlayer.position.y > 240, "the player runs on the ceiling");
		Phone.Tap(400, 240);
		Phone.TickUntil(() => OnGround(c.frontPlayer) && c.frontPlayer.position.y < 240, 60);
		// and fades away near the first checkpoint; past it, pursuit guys chase
		Assert.Equal(0, c.collider.pursuitGuys.count());
		Phone.TickUntil(() => Find<TutorialScreen>(c) == null, 150);
		RunUntilCheckpoint(c, 0);
		Phone.TickUntil(() => c.collider.pursuitGuys.count() > 0, 60);
	}

	[Fact]
	public void CheckpointsSaveProgressAndALaterPlayResumesThereWithoutTheComic()
	{
		// Saved at checkpoint 0, so the level resumes there, and the player starts at that
		// checkpoint's x.
		SavedProgress(0);
		MultiMenu menu = Menu(true);
		Play(menu);
		Controller c = Level();
		Assert.Equal(0, c.checkpointNum);
		Assert.Equal(CheckpointX(c, 0), c.frontPlayer.startingPosition.x);

		RunUntilCheckpoint(c, 1);
		// Reaching checkpoint 1 writes it to the savegame at once.
		Assert.Equal(1, Savegame.sharedSavegame().currentCheckpointForAct(RUN));
		// the saved 100, the checkpoint's 200 and a time bonus
		Assert.True(Savegame.sharedSavegame().currentScoreForAct(RUN) > 100 + 200);
		// the "level cleared" banner tells the time bonus
		bool banner = false;
		foreach (CCNode n in Nodes(c))
		{
			string text = n is CCBitmapFontAtlas ? (string)Field(n, "string_") : null;
			if (text != null && text.StartsWith("+") && text.EndsWith(" points") && text != "+999999 points")
			{
				banner = true;
				Assert.Matches("^\\+[0-9]+ points$", text);
			}
		}
		Assert.True(banner);

		// Menu leaves the running level first, so this second PLAY starts from the saved
		// checkpoint 1.
		menu = Menu(true);
		Play(menu);
		bool comic = false;
		Phone.TickUntil(() => { comic |= Scene is ComicStripScene; return Scene is Controller; });
		Assert.False(comic);
		c = Level();
		Assert.Equal(1, c.checkpointNum);
		Assert.Equal(CheckpointX(c, 1), c.frontPlayer.startingPosition.x);
	}

	[Fact]
	public void FallingOffRestartsAtTheLastCheckpoint()
	{
		SavedProgress(2);
		MultiMenu menu = Menu(true);
		Play(menu);
		Controller c = Level();
		float checkpointX = CheckpointX(c, 2);
		// past the middle of the section the sky is open: switching gravity there throws the player off the top
		Phone.TickUntil(() => c.frontPlayer.position.x > checkpointX + 15 * TILE);
		Assert.Equal(2, c.checkpointNum);
		Phone.Tap(400, 240);
		Phone.TickUntil(() => c.frontPlayer.isDead, 60);
		Phone.TickUntil(() => c.levelState == LevelState.kLevelStateStarting, 60);
		// After the death the player is back exactly at checkpoint 2's x with gravity down, and
		// the saved checkpoint is unchanged.
		Assert.Equal(checkpointX, c.frontPlayer.position.x);
		Assert.Equal(Gravity.kGravityDown, c.frontPlayer.gravity);
		Phone.TickUntil(() => c.levelState == LevelState.kLevelStateRunning, 60);
		Assert.False(c.frontPlayer.isDead);
		Assert.Equal(2, Savegame.sharedSavegame().currentCheckpointForAct(RUN));
	}

	[Fact]
	public void RestartAfterResumingAtACheckpointRunsTheChapterFromItsStart()
	{
		SavedProgress(3);
		// The chapter is marked completed.
		Savegame.sharedSavegame().setCompleted(true, RUN);
		MultiMenu menu = Menu(true);
		Play(menu);
		Controller c = Level();
		Phone.Back();
		TapItem("restartButtonClick");
		TapItem("restartControllerConfirmed");
		// After the restart confirmation, checkpointNum goes back to -1. The chapter's start must
		// then run to checkpoint 0 without a death.
		Phone.TickUntil(() => c.checkpointNum == -1 && c.levelState == LevelState.kLevelStateRunning && !c.frontPlayer.isDead, 300);
		bool died = false;
		Phone.TickUntil(() => { died |= c.frontPlayer.isDead; return c.checkpointNum >= 0; }, 1500);
		Assert.False(died);
	}

	[Fact]
	public void PauseResumesAfterTheCountdownAndMenuLeavesAfterTheConfirmation()
	{
		SavedProgress(3);
		MultiMenu menu = Menu(true);
		Play(menu);
		Controller c = Level();

		Phone.Back();
		Assert.True(c.gamePaused);
		PauseScreen pause = Find<PauseScreen>(c);
		Assert.NotNull(pause);
		float x = c.frontPlayer.position.x;
		TapItem("continueButtonClick");
		// For 60 ticks after CONTINUE the countdown keeps the game paused and the player still; at
		// most 90 more ticks end the pause.
		Phone.Tick(60);
		Assert.True(c.gamePaused, "the 3-2-1 countdown runs first");
		Assert.Equal(x, c.frontPlayer.position.x);
		Phone.TickUntil(() => !c.gamePaused, 90);
		Phone.Tick(5);
		Assert.True(c.frontPlayer.position.x > x);

		// The in-level pause button is tapped directly, without the 30-tick wait that
		// TapItem(string) adds for pop-in screens.
		TapItem(FindItem("pauseAndShowScreen"));
		Assert.True(c.gamePaused);
		TapItem("endButtonClick");
		TapItem("end");
		Phone.TickUntil(() => Scene is MultiMenu);
	}

	[Fact]
	public void TrialStopsAtCheckpoint12AndTheNextPlayStartsTheChapterOver()
	{
		// Saved one checkpoint before 12, where the trial stops.
		SavedProgress(11);
		MultiMenu menu = Menu(true);
		Play(menu);
		Controller c = Level();
		RunUntilCheckpoint(c, 12);
		Phone.TickUntil(() => Find<PromotionalScreen>(c) != null, 90);
		Assert.True(c.gamePaused);
		// LATER answers only once its countdown is over
		TapItem("clickBuyLater");
		// A tap 30 ticks after the screen appears leaves the level running; after 300 more ticks,
		// the same tap leaves for the menu.
		Phone.Tick(30);
		Assert.Same(c, Scene);
		Phone.Tick(300);
		TapItem("clickBuyLater");
		Phone.TickUntil(() => Scene is MultiMenu);

		menu = (MultiMenu)Scene;
		// the menu may ask for a review first: "later"
		Phone.Tick(30);
		if (FindItem("requestForReviewPopupClosed") != null)
		{
			TapItem("requestForReviewPopupClosed");
			Phone.TickUntil(() => FindItem("requestForReviewPopupClosed") == null);
		}
		Play(menu);
		// Once the trial ends, the saved checkpoint is -1, so PLAY shows the comic again.
		Phone.TickUntil(() => Scene is ComicStripScene || Scene is Controller);
		Assert.IsAssignableFrom<ComicStripScene>(Scene);
		Assert.Equal(-1, Savegame.sharedSavegame().currentCheckpointForAct(RUN));
	}

	[Fact]
	public void FullVersionLastCheckpointLeadsToTheEndingAndTheEndScreen()
	{
		try
		{
			// Resumes at 28. The level has no checkpoint 31, so checkpoint 30 is the last one
			// before the ending.
			SavedProgress(28);
			MultiMenu menu = Menu(false);
			Play(menu);
			Controller c = Level();
			Assert.Null(c.collider.getCheckpointByNumber(31));
			RunUntilCheckpoint(c, 30);
			Phone.TickUntil(() => c.levelState == LevelState.kLevelStateEnding, 30);
			Phone.TickUntil(() => Find<Act1Ending>(c) != null, 300);
			Phone.TickUntil(() => Find<EndScreen>(c) != null, 600);
			TapItem("backToMenuClick");
			Phone.TickUntil(() => Scene is MultiMenu);
			Assert.True(Savegame.sharedSavegame().completedAct(RUN));
		}
		finally
		{
			// The test switched to the full version, so the trial mode is restored even if an
			// assertion fails.
			Guide.SimulateTrialMode = true;
			GSwitchAppDelegate.notifyCheckForPurchase();
		}
	}
}
