using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// Local multiplayer, 2 to 4 players on one device.
public class MultiplayerTests
{
	/// <summary>
	/// These private fields are read by reflection. If one is renamed, GetField returns null and
	/// the tests that use it fail with a NullReferenceException, not at compile time.
	/// </summary>
	static readonly FieldInfo winsField = typeof(MultiPlayerLevelLoader).GetField("_playerIdToWins", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly FieldInfo selectSpritesField = typeof(MultiplayerSelect).GetField("_playerButtonSprites", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly FieldInfo tapFrameField = typeof(TapArea).GetField("_frame", BindingFlags.NonPublic | BindingFlags.Instance);

	static CCScene Running { get { return CCDirector.sharedDirector().runningScene; } }

	// A tap in the middle of a menu item's rect (the item's point is its top left, its rect (0, h, w, -h)).
	static void TapItem(CCMenuItem item)
	{
		CGRect r = item.rect();
		CGPoint p = NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width * 0.5f, r.size.height * 0.5f), item.nodeToWorldTransform());
		Phone.Tap(p.x, p.y);
	}

	// PLAY, MULTI on the full version's main menu: the select screen.
	static MultiplayerSelect OpenSelect()
	{
		MultiMenu menu = Phone.MainMenu();
		// Slot 0 then slot 1 is PLAY then MULTI. Each slot is tapped through the transparent item
		// whose invocation targets it.
		foreach (int slot in new[] { 0, 1 })
		{
			MultiMenuSlot s = menu.children.items.OfType<MultiMenuSlot>().ElementAt(slot);
			TapItem(menu.menu.children.items.OfType<TransparentMenuItem>().First(i => i.invocation.target() == s));
			// After the second tap the select screen replaces the menu, so canClickSlot may never
			// come back; either condition ends the wait.
			Phone.TickUntil(() => menu.canClickSlot || Running is MultiplayerSelect);
		}
		Phone.TickUntil(() => Running is MultiplayerSelect);
		return (MultiplayerSelect)Running;
	}

	static CCMenuItem Quadrant(MultiplayerSelect select, Players player)
	{
		// The quadrant items carry their player's enum value as their tag.
		return select.menu.children.items.OfType<MPTransparentMenuItem>().First(i => i.tag == (int)player);
	}

	/// <summary>
	/// GO and the back button are told apart only by the order the select screen adds them: back
	/// first, GO second.
	/// </summary>
	static MPSpriteMenuItem Go(MultiplayerSelect select) { return select.menu.children.items.OfType<MPSpriteMenuItem>().ElementAt(1); }
	static MPSpriteMenuItem BackButton(MultiplayerSelect select) { return select.menu.children.items.OfType<MPSpriteMenuItem>().ElementAt(0); }

	// Selects the players, GO, and waits at the tutorial (the corner areas shown).
	static Controller StartGame(params Players[] players)
	{
		MultiplayerSelect select = OpenSelect();
		foreach (Players p in players)
			TapItem(Quadrant(select, p));
		TapItem(Go(select));
		Phone.TickUntil(() => Running is Controller);
		return (Controller)Running;
	}

	// The first tap ends the tutorial; after the 3-2-1 countdown and the morph the round runs
	// (a few frames on, so that the players stand: a tap in the air waits for a landing).
	static void RunRound(Controller c)
	{
		// This is the centre of the 800x480 screen.
		Phone.Tap(400, 240);
		Phone.TickUntil(() => c.levelState == LevelState.kLevelStateRunning);
		Phone.Tick(3);
	}

	static Player PlayerWithId(Controller c, Players id) { return c.players.Cast<Player>().First(p => p.playerId == id); }

	static MultiplayerRoundScreen RoundScreen(Controller c) { return c.children.items.OfType<MultiplayerRoundScreen>().FirstOrDefault(); }

	// The round's END and NEXT buttons, in the order the screen makes them.
	static CCMenuItem RoundButton(MultiplayerRoundScreen screen, int index)
	{
		return screen.menu.children.items.OfType<CCMenuItem>().Where(i => !(i is AbsorbMenuItem)).ElementAt(index);
	}

	// Two players run until one is left: the floor runner falls in the level's gap, the one under the ceiling passes it.
	static Player PlayRoundToTheEnd(Controller c, Players tapper, Players other)
	{
		RunRound(c);
		Player a = PlayerWithId(c, tapper), b = PlayerWithId(c, other);
		// with two players the one of lower weight has the left half of the screen
		MultiPlayerLevelLoader loader = (MultiPlayerLevelLoader)c.loader;
		// When both players already have opposite gravity, nothing needs tapping.
		if (a.gravity == b.gravity)
		{
			// The centres of the two halves are x 200 (left) and x 600 (right).
			Phone.Tap(loader.playerToWeight(tapper) < loader.playerToWeight(other) ? 200 : 600, 240);
			SwitchDone(() => a.gravity != b.gravity);
		}
		// The player under the ceiling has gravity up. The other runs on the floor into the gap.
		Player survivor = a.gravity == Gravity.kGravityUp ? a : b;
		// The round screen appears once only one player is left.
		Phone.TickUntil(() => RoundScreen(c) != null);
		return survivor;
	}

	// A tap in the air is kept for half a second and switches on landing.
	static void SwitchDone(Func<bool> switched)
	{
		// 20 frames at 1/30 s is about 0.67 s, which covers the half second a tap in the air is
		// kept.
		Phone.TickUntil(switched, 20);
	}

	static void WithFullVersion(Action test)
	{
		// The finally block runs even when the test fails, so the next test starts at the main
		// menu in trial mode.
		try
		{
			// The multiplayer entry exists only on the full version's menu.
			Guide.SimulateTrialMode = false;
			GSwitchAppDelegate.notifyCheckForPurchase();
			test();
		}
		finally
		{
			// leave to the main menu the way the game does (Phone.AtMenu expects the menu's resources loaded)
			CCDirector.sharedDirector().resume();
			// The running scene's type is only checked once any transition has finished.
			Phone.TickUntil(() => !(Running is ScreenTransition));
			if (Running is Controller)
			{
				Manager.sharedManager().returnToMenu();
				Phone.TickUntil(() => Running is MultiplayerSelect);
			}
			if (Running is MultiplayerSelect)
			{
				Phone.Back();
				Phone.TickUntil(() => Running is MultiMenu);
			}
			Guide.SimulateTrialMode = true;
			GSwitchAppDelegate.notifyCheckForPurchase();
			// The licence is taken back in the same way Phone.AtMenu reloads after a purchase.
			GSwitchAppDelegate.checkForPurchase(false);
		}
	}

	[Fact]
	public void TwoPlayersSelectedAndGoStartsTheRound()
	{
		WithFullVersion(() =>
		{
			MultiplayerSelect select = OpenSelect();
			// GO stays disabled until at least two players are selected.
			Assert.False(Go(select).customEnable);

			// the Ready sign shown is the one in the quadrant tapped
			TapItem(Quadrant(select, Players.kPlayerGreen));
			Assert.False(Go(select).customEnable);
			CCSprite[,] sprites = (CCSprite[,])selectSpritesField.GetValue(select);
			// Column 2 of the sprite table holds each player's Ready sign, and exactly one of them
			// is visible.
			CCSprite ready = Enumerable.Range(0, 4).Select(i => sprites[i, 2]).Single(r => r.visible);
			// Green's quadrant is the bottom left one (x < 400, y < 240).
			Assert.True(ready.position.x < 400 && ready.position.y < 240);
			TapItem(Quadrant(select, Players.kPlayerYellow));
			// Selecting a second player enables GO.
			Assert.True(Go(select).customEnable);
			// a second tap takes the player out again
			TapItem(Quadrant(select, Players.kPlayerYellow));
			Assert.False(Go(select).customEnable);
			TapItem(Quadrant(select, Players.kPlayerRed));
			Assert.True(Go(select).customEnable);

			TapItem(Go(select));
			Phone.TickUntil(() => Running is Controller);
			Controller c = (Controller)Running;
			Assert.Equal(GameMode.kMultiplayerMode, c.gameMode);
			Assert.Equal(LevelState.kLevelStateWaitMPTutorial, c.levelState);
			// The players are sorted by enum value, so the comparison does not depend on the order
			// of the list.
			Assert.Equal(new[] { Players.kPlayerGreen, Players.kPlayerRed }, c.players.Cast<Player>().Select(p => p.playerId).OrderBy(p => p));
			// There is one tap area per selected player.
			Assert.Equal(2, c.children.items.OfType<TapArea>().Count());

			RunRound(c);
			Assert.All(c.players.Cast<Player>(), p => Assert.False(p.isDead));
		});
	}

	// Each corner area is drawn in its player's colour where a tap switches that player, and only that player.
	[Fact]
	public void ATapInAPlayersOwnCornerSwitchesOnlyThatPlayer()
	{
		WithFullVersion(() =>
		{
			// The order of this array pairs each player with quadrant[i] and the colour checks
			// below.
			Players[] all = { Players.kPlayerYellow, Players.kPlayerGreen, Players.kPlayerRed, Players.kPlayerBlue };
			MultiplayerSelect select = OpenSelect();
			CGPoint[] quadrant = all.Select(p =>
			{
				CCMenuItem item = Quadrant(select, p);
				CGRect r = item.rect();
				return NSObject.CGPointApplyAffineTransform(new CGPoint(r.size.width * 0.5f, r.size.height * 0.5f), item.nodeToWorldTransform());
			}).ToArray();
			foreach (Players p in all)
				TapItem(Quadrant(select, p));
			TapItem(Go(select));
			Phone.TickUntil(() => Running is Controller);
			Controller c = (Controller)Running;

			// the drawn areas: one per player, centred in the quadrant the player had on the select screen
			TapArea[] areas = c.children.items.OfType<TapArea>().ToArray();
			Assert.Equal(4, areas.Length);
			for (int i = 0; i < 4; i++)
			{
				ccColor3B colour = Utils.playerIdToColor(all[i]);
				// Single requires exactly one area in each player's colour.
				TapArea area = areas.Single(a => ((FramedSprite)tapFrameField.GetValue(a)).color.Equals(colour));
				Assert.Equal(quadrant[i].x < 400, area.position.x < 400);
				Assert.Equal(quadrant[i].y < 240, area.position.y < 240);
			}

			RunRound(c);
			for (int i = 0; i < 4; i++)
			{
				// All four gravities are recorded before each tap, so the check below can show
				// that only player i changed.
				Gravity[] before = all.Select(p => PlayerWithId(c, p).gravity).ToArray();
				Phone.Tap(quadrant[i].x, quadrant[i].y);
				SwitchDone(() => before[i] != PlayerWithId(c, all[i]).gravity);
				for (int j = 0; j < 4; j++)
					Assert.True((i == j) == (before[j] != PlayerWithId(c, all[j]).gravity), "tap " + all[i] + " at " + quadrant[i].x + "," + quadrant[i].y + " player " + all[j] + " " + before[j] + " -> " + PlayerWithId(c, all[j]).gravity);
			}

			// two fingers in one corner at once switch that player once
			Gravity first = PlayerWithId(c, all[0]).gravity;
			// UITouch takes y first, as in Phone.Tap. The second finger is 10 points off and still
			// in the same corner.
			NSSet fingers = new NSSet().initWithObjects(new UITouch(quadrant[0].y, quadrant[0].x), new UITouch(quadrant[0].y + 10, quadrant[0].x + 10));
			UIView.touchDelegate.touchesBegan(fingers, new UIEvent());
			UIView.touchDelegate.touchesEnded(fingers, new UIEvent());
			// Had both fingers switched the player, the gravity would be back to first and this
			// wait would fail.
			SwitchDone(() => first != PlayerWithId(c, all[0]).gravity);
		});
	}

	[Fact]
	public void TheLastOneStandingWinsTheRoundAndTheRoundScreenShows()
	{
		WithFullVersion(() =>
		{
			Controller c = StartGame(Players.kPlayerGreen, Players.kPlayerRed);
			Player survivor = PlayRoundToTheEnd(c, Players.kPlayerGreen, Players.kPlayerRed);

			Assert.False(survivor.isDead);
			Assert.Single(c.players.Cast<Player>(), p => p.isDead);
			// The wins are keyed by the player id as an int wrapped in an NSNumber.
			NSMutableDictionary<NSNumber, NSNumber> wins = (NSMutableDictionary<NSNumber, NSNumber>)winsField.GetValue(c.loader);
			foreach (Player p in c.players)
				Assert.Equal(p == survivor ? 1 : 0, wins.objectForKey(NSNumber.numberWithInt((int)p.playerId)).intValue());
			Assert.NotNull(RoundScreen(c));
		});
	}

	// NEXT plays the next level; the round screen is gone, so the back key pauses the new round.
	[Fact]
	public void NextPlaysTheNextRoundAndTheBackKeyThenPauses()
	{
		WithFullVersion(() =>
		{
			Controller c = StartGame(Players.kPlayerGreen, Players.kPlayerRed);
			PlayRoundToTheEnd(c, Players.kPlayerGreen, Players.kPlayerRed);
			MultiplayerRoundScreen screen = RoundScreen(c);
			Phone.Tick(30);

			// Index 1 is NEXT.
			TapItem(RoundButton(screen, 1));
			Phone.TickUntil(() => c.levelState == LevelState.kLevelStateRunning);
			// currentRoundNr counts from 0, so 1 is the second round.
			Assert.Equal(1, ((MultiPlayerLevelLoader)c.loader).currentRoundNr);
			Assert.Equal("levelMP03", c.loader.name);
			Assert.Null(RoundScreen(c));
			Assert.All(c.players.Cast<Player>(), p => Assert.False(p.isDead));

			Phone.Back();
			// With the round screen gone, the back key adds exactly one pause screen.
			Assert.Single(c.children.items.OfType<PauseScreen>());
		});
	}

	[Fact]
	public void EndOnTheRoundScreenAndBackOnTheSelectScreenReturnToTheMenu()
	{
		WithFullVersion(() =>
		{
			Controller c = StartGame(Players.kPlayerGreen, Players.kPlayerRed);
			PlayRoundToTheEnd(c, Players.kPlayerGreen, Players.kPlayerRed);
			MultiplayerRoundScreen screen = RoundScreen(c);
			Phone.Tick(30);
			// Index 0 is END.
			TapItem(RoundButton(screen, 0));
			Phone.TickUntil(() => Running is MultiMenu);

			MultiplayerSelect select = OpenSelect();
			// The select screen's own back button and the back key both lead to the menu.
			TapItem(BackButton(select));
			Phone.TickUntil(() => Running is MultiMenu);

			OpenSelect();
			Phone.Back();
			Phone.TickUntil(() => Running is MultiMenu);
		});
	}
}
