/*
 * Runs a local multiplayer match: it cycles a fixed list of levels and backgrounds, builds
 * on-screen tap areas that route screen touches to players, and keeps per-player win totals across
 * rounds. The owned MPRound records deaths and placings; when it reports the round finished,
 * notifyPlayerDeath credits the survivor and shows a round screen. popupClosed then moves to the
 * next level, and restartFromCheckpoint loads it, respawns everyone and re-adds the tap areas. The
 * first touch starts the countdown; later touches map to players by screen quadrant.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Random = System.Random;

public class MultiPlayerLevelLoader : LevelLoader
{
	int _currentRoundNr;
	int _nrOfPlayersInGame;
	
 	NSArray _levels;
 	NSArray _roundParallaxes;
	
	NSMutableDictionary<NSNumber, NSNumber> _playerIdToWins;
	
	MPRound _currentRound;

	NSMutableArray _tapAreas;

	bool _isShowingTutorial;
	
	public int currentRoundNr
	{
		get{return _currentRoundNr;}
	}
	
	public int nrOfPlayersInGame
	{
		get{return _nrOfPlayersInGame;}
	}

	/// <summary>
	/// findPlayerTouch indexes this by quadrant: 0 right-bottom, 1 left-bottom, 2 right-top, 3
	/// left-top; slots left as kPlayerNone ignore touches.
	/// </summary>
	Players[] _areaToPlayer = new Players[4];	/// The 4 tap areas maps to their attached player
													/// Area 0 and 2 are attached to the same player, same for 1 and 3

	public int playerToWeight(Players player)
	{
		// The fixed order blue, green, red, yellow gives each player a slot from 0 to 3. It picks
		// the drawn area in the quarter layout and the left-half owner in the two-player layout;
		// unknown players get -1.
		switch (player)
		{
		case Players.kPlayerBlue: return 0;
		case Players.kPlayerGreen: return 1;
		case Players.kPlayerRed: return 2;
		case Players.kPlayerYellow: return 3;
		default: return -1;
		}
	}

	public void createTapArea(Players playerId, int area, bool down, Controller controller)
	{
		// Works in half-screen units, and the rect origin is later used as the tap area's centre.
		// Example on an 800x480 screen: half is 400x240, so quarter area 2 is 400x240 centred at
		// (600, 360).
		CGSize size = CCDirector.sharedDirector().winSize();
		size.width /= 2;
		size.height /= 2;

		CGRect rec = new CGRect();

		// Two-player layout: a full-height strip half the screen wide, on the left for areas below
		// 2 and on the right otherwise.
		if (down)
		{
			rec.size = new CGSize(size.width, size.height * 2);
			if (area < 2)
				rec.origin = new CGPoint(size.width * 0.5F, size.height);
			else
				rec.origin = new CGPoint(size.width * 1.5F, size.height);
		}
		else
		{
			rec.size = new CGSize(size.width, size.height);

			// Quarter layout: 0 top-left, 1 bottom-left, 2 top-right, 3 bottom-right; any other
			// area value leaves the origin at zero.
			switch(area)
			{
			case 0: rec.origin = new CGPoint(size.width * 0.5F, size.height * 1.5F); break;
			case 1: rec.origin = new CGPoint(size.width * 0.5F, size.height * 0.5F); break;
			case 2: rec.origin = new CGPoint(size.width * 1.5F, size.height * 1.5F); break;
			case 3: rec.origin = new CGPoint(size.width * 1.5F, size.height * 0.5F); break;
			}
		}

		// Kept in _tapAreas so that countdownEnded can later swap it for a simple area.
		TapArea tapArea = ((TapArea)new TapArea().initForPlayer(playerId, rec, area)).autorelease();
		
		controller.addChild(tapArea, 19);
		_tapAreas.addObject(tapArea);
	}

	public virtual object initWithPlayerIds(NSArray playerIds, Controller controller)
	{
		if(base.init() != null)
		{
			Manager.sharedManager().isOnlineMultiplayer = false;

			_currentRoundNr = 0;
			_nrOfPlayersInGame = playerIds.count();
			
			// Eight levels, each paired with the background at the same index; popupClosed walks
			// both lists by round number.
			NSMutableArray levels = NSMutableArray.arrayWithCapacity(3);
			NSMutableArray parallaxes = NSMutableArray.arrayWithCapacity(3);
			levels.addObject("levelMP02");
			parallaxes.addObject("default");
			levels.addObject("levelMP03");
			parallaxes.addObject("sunset");
			levels.addObject("levelMP04");
			parallaxes.addObject("night");
			levels.addObject("levelMP05");
			parallaxes.addObject("default");
			levels.addObject("levelMP06");
			parallaxes.addObject("sunset");
			levels.addObject("levelMP07");
			parallaxes.addObject("night");
			levels.addObject("levelMP08");
			parallaxes.addObject("default");
			levels.addObject("levelMP09");
			parallaxes.addObject("sunset");
			
			_roundParallaxes = NSArray.arrayWithArray(parallaxes).retain();
			_levels = NSArray.arrayWithArray(levels).retain();
			
			// The first round is set up and started here, so the first level loads during init.
			_currentRound = (MPRound)new MPRound().initWithLevelLoader(this);
			_currentRound.filename = (string)_levels.objectAtIndex(0);
			_currentRound.parallaxName = (string)_roundParallaxes.objectAtIndex(0);
			_currentRound.startRound();

			// Win totals are created on the first finished round, from the players present at that
			// point.
			_playerIdToWins = null;

			_tapAreas = new NSMutableArray().initWithCapacity(4);

			if(_nrOfPlayersInGame == 2)
			{
				// Lowest index player gets top tap areas
				Players topPlayer = Players.kPlayerCount;
				// 4 is above every valid weight, so the first known player replaces it;
				// kPlayerCount remains only if no id is known.
				int topPlayerWeight = 4;
				for(int i = 0; i < playerIds.count(); i++)
				{
					Players player = (Players)((NSNumber)playerIds.objectAtIndex(i)).intValue();
					int playerWeight = playerToWeight(player);
					if (playerWeight < topPlayerWeight)
					{
						topPlayer = player;
						topPlayerWeight = playerWeight;
					}
				}

				// Slots 1 and 3 form the left half in findPlayerTouch, matching the left strip
				// drawn for area 0.
				_areaToPlayer[3] = topPlayer;
				_areaToPlayer[1] = topPlayer;

				createTapArea(topPlayer, 0, true, controller);

				// Green is a fallback, used only if every id equals the chosen top player.
				Players bottomPlayer = Players.kPlayerGreen;
				for(int i = 0; i < playerIds.count(); i++)
				{
					Players player2 = (Players)((NSNumber)playerIds.objectAtIndex(i)).intValue();

					if (player2 != topPlayer)
					{
						bottomPlayer = player2;
						break;
					}
				}
				
				_areaToPlayer[2] = bottomPlayer;
				_areaToPlayer[0] = bottomPlayer;

				createTapArea(bottomPlayer, 2, true, controller);

			}
			else
			{
				// Clear all slots so that quadrants without a player return kPlayerNone.
				for (int i = 0; i < 4; ++i)
					_areaToPlayer[i] = Players.kPlayerNone;

				for(int i = 0; i < playerIds.count(); i++)
				{
					Players player = (Players)((NSNumber)playerIds.objectAtIndex(i)).intValue();

					// The lookup slot is the player's numeric id, so ids must lie in 0..3; the
					// drawn area comes from the weight instead.
					_areaToPlayer[(int)player] = player;

					createTapArea(player, playerToWeight(player), false, controller);
				}	
			}
			// The next touch will start the countdown instead of controlling a player.
			_isShowingTutorial = true;
		}
		
		return this;
	}
	
	public override void dealloc()
	{
		_levels.release();
		_roundParallaxes.release();
		_playerIdToWins.release();
		_tapAreas.release();
		_currentRound.release();
		base.dealloc();
	}
	
	public void dump(){}

	/// <summary>
	/// Each TapArea fades out and removes itself from its parent, and returns a SimpleTapArea that
	/// is drawn in its place. The old array is released, and the simple areas are kept for
	/// restartFromCheckpoint to re-add each round.
	/// </summary>
	public void countdownEnded()
	{
		NSMutableArray transitionTapAreas = new NSMutableArray().initWithCapacity(_tapAreas.count());
		foreach (TapArea tapArea in _tapAreas)
		{
			SimpleTapArea transitionArea = tapArea.transitionToSimpleArea(_nrOfPlayersInGame == 2);
			Manager.sharedManager().controller.addChild(transitionArea, 19);
			transitionTapAreas.addObject(transitionArea);
		}
		_tapAreas.release();
		_tapAreas = transitionTapAreas; 

		Manager.sharedManager().controller.mpTutorialFinished();
	}

	/// <summary>
	/// Later rounds skip the tap-area swap and only bring back the pause button.
	/// </summary>
	public void newRoundCountdownEnded()
	{
		Manager.sharedManager().controller.showPauseButton();
		Manager.sharedManager().controller.mpTutorialFinished();
	}

	public void reachedEndOfMultiplayerLevel()
	{
		// Kills every living player, starting from the back of the list. Once all but one are dead
		// the round finishes, so the earliest living player in the list wins; the later call for
		// that survivor is ignored by MPRound.
		NSArray<Player> players = Manager.sharedManager().controller.players;
		IEnumerator<Player> playerEnumerator = players.reverseObjectEnumerator().GetEnumerator();
		Player player;
		while((player = playerEnumerator.nextObject()) != null)
		{
			if (!player.isDead)
			{
				player.isDead = true;
				notifyPlayerDeath(player);
			}
		}
	}

	public override void notifyPlayerDeath(Player player)
	{
		// Only the death that ends the round goes past this check; earlier deaths only record a
		// placing.
		if (!_currentRound.playerDied(player))
			return;
		
		// Stays false until popupClosed sets it back after the round screen.
		_canFadeOut = false;

		NSArray<Player> players = Manager.sharedManager().controller.players;

		if (_playerIdToWins == null)
		{
			_playerIdToWins = new NSMutableDictionary<NSNumber,NSNumber>().initWithCapacity(players.count());
			foreach (Player p in players)
			{
				_playerIdToWins.setObject(NSNumber.numberWithInt(0), NSNumber.numberWithInt((int)p.playerId));
			}
		}
		Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateEndFall);

		// The first player still alive is the winner; index 0 stands in if none is found.
		Player victor = players.objectAtIndex(0);
		foreach (Player pl in players)
		{
			if (!pl.isDead)
			{
				victor = pl;
				break;
			}
		}

		NSNumber victorId = NSNumber.numberWithInt((int)victor.playerId);
		
		NSNumber nrOfWins = _playerIdToWins.objectForKey(victorId);
		// The count is rebuilt and stored back under the same id, e.g. 2 wins become 3.
		nrOfWins = NSNumber.numberWithInt(nrOfWins.intValue() + 1);
		_playerIdToWins.setObject(nrOfWins, victorId);

		player.stopLoopedAnimSound();

		// We should show a round screen
		MultiplayerRoundScreen roundScreen = (MultiplayerRoundScreen)new MultiplayerRoundScreen().initWithPlacingToPlayer(_currentRound.placingToPlayer, _playerIdToWins);
		Manager.sharedManager().controller.addChild(roundScreen, 200);

		NSMutableDictionary parameters = NSMutableDictionary.dictionaryWithCapacity(2);
		parameters.setObject(NSNumber.numberWithInt(_nrOfPlayersInGame).stringValue(), "playerCount");
		parameters.setObject("NO", "Online");


	}
		

	public void popupClosed()
	{
		// The round number grows without bound and wraps by modulo: with 8 levels, round 8 reuses
		// index 0. The next level is loaded only later, by restartFromCheckpoint.
		_currentRoundNr += 1;
		_currentRound.filename = (string)_levels.objectAtIndex(_currentRoundNr % _levels.count());
		_currentRound.parallaxName = (string)_roundParallaxes.objectAtIndex(_currentRoundNr % _roundParallaxes.count());
		
		_canFadeOut = true;
	}
	
	public override void restartFromCheckpoint()
	{
		NSMutableArray<Player> players = Manager.sharedManager().controller.players;
		
		// Resets placings and loads the round's level before the controller is reset and the
		// background changed.
		_currentRound.startRound();
		
		Manager.sharedManager().controller.reInitForAnotherLevel();
		Manager.sharedManager().controller.changeToParallax(_currentRound.parallaxName);
		
		NSArray<EntityInfo> spawnPoints = getEntitiesOfType("SpawnPoint");
		// The level must hold exactly four spawn points; players take them in shuffled order.
		NSObject.NSAssert(spawnPoints.count() == 4, "Did not find enough spawn points in the level so cant start the level normally");
		
		// mix it a little
		NSMutableArray<EntityInfo> mixedSpawnPointArray = NSMutableArray<EntityInfo>.arrayWithArray(spawnPoints);
		int count = mixedSpawnPointArray.count();
		// Five swaps of random index pairs; a pair may be the same index, so fewer points can
		// move.
		for(int i = 0; i < 5; ++i)
			mixedSpawnPointArray.exchangeObjectAtIndex((int)(StdC.arc4random() % count), (int)(StdC.arc4random() % count));
		
		Player leaderPlayer = null;
		int spawnPointNr = 0;
		// Each player takes the next shuffled point. leaderPlayer ends as the last player and must
		// be non-null below, so at least one player is needed.
		foreach(Player player in players)
		{
			player.restartFromSpawnPoint(mixedSpawnPointArray.objectAtIndex(spawnPointNr++));
			
			leaderPlayer = player;
		}
		
		// Tell the camera to move to a position where the floor cant be seen
		CGSize size = CCDirector.sharedDirector().winSize(); 
		// Camera x is the leader's x minus half the screen width, with y at 0; e.g. a leader at
		// 1000 on an 800-wide screen gives 600.
		Manager.sharedManager().controller.gameCamera.setupFromPos(new CGPoint(leaderPlayer.position.x - size.width * 0.5F, 0.0F));
		Manager.sharedManager().controller.setLevelState(LevelState.kLevelStateStarting);


		// The simple tap areas are added to the controller again on every restart.
		foreach (SimpleTapArea tapArea in _tapAreas)
		{
			Manager.sharedManager().controller.addChild(tapArea, 19);
		}

	}
	
	public override Players findPlayerTouch(CGPoint pos)
	{
		// The tutorial touch only starts the 3-2-1 countdown, whose end calls countdownEnded, and
		// it is passed to no player.
		if (_isShowingTutorial)
		{
			Manager.sharedManager().controller.addChild(Countdown321Object.countdownWithTarget(this, new SEL("countdownEnded")), 20);
			_isShowingTutorial = false;
			return Players.kPlayerNone;
		}

		// Touches count only while the level is running.
		if (Manager.sharedManager().controller.levelState != LevelState.kLevelStateRunning)
			return Players.kPlayerNone;

		CGSize size = CCDirector.sharedDirector().winSize();
		size.width /= 2;
		size.height /= 2;

		int q = 0;

		// Quadrant by half-screen split: e.g. on 800x480, a touch at (600, 100) is right of 400
		// and below 240, so q is 0.
		if (pos.x < size.width)
		{
			q = pos.y < size.height ? 1 : 3;
		}
		else
		{
			q = pos.y < size.height ? 0 : 2;
		}

		return _areaToPlayer[q];
	}
}
