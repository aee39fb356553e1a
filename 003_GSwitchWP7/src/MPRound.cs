/// <summary>
/// Holds one multiplayer round: its level and background names, a finished flag and a map from
/// finishing place to player. startRound clears the placings and has the loader load the stored
/// level, so filename must be set before it is called. playerDied is called on each death and hands
/// out places from last upward; once at most one player is alive it marks the round finished and
/// gives the survivor first place.
/// </summary>
public class MPRound : CCNode
{
	Players _winner;
	bool _isFinished;

	MultiPlayerLevelLoader _loader;
	string _filename;
	string _parallaxName;
	
	NSMutableDictionary<NSNumber, Player> _placingToPlayer;

	public bool isFinished
	{
		get { return _isFinished; }
	}

	public string filename
	{
		get { return _filename; }
		set { _filename = value; }
	}

	public string parallaxName
	{
		get { return _parallaxName; }
		set { _parallaxName = value; }
	}

	public NSMutableDictionary<NSNumber, Player> placingToPlayer
	{
		get { return _placingToPlayer; }
	}

	public virtual object initWithLevelLoader(MultiPlayerLevelLoader loader)
	{
		if(base.init() != null)
		{
			_loader = loader;
			
			_isFinished = false;
			_placingToPlayer = new NSMutableDictionary<NSNumber, Player>().initWithCapacity(_loader.nrOfPlayersInGame);
			
			filename = "";
			parallaxName = "";
		}
		
		return this;
	}
	
	public override void dealloc()
	{
		_placingToPlayer.release();
		base.dealloc();
	}

	public void startRound()
	{
		_placingToPlayer.removeAllObjects();
		_isFinished = false;
		_loader.startWithLevelName(_filename, true);
	}
	
	public void dump()
	{
	}

	public bool playerDied(Player player)
	{
		// Once the round has ended, further deaths are ignored and return false, so no second win
		// is counted.
		if (_isFinished)
			return false;

		NSArray<Player> players = Manager.sharedManager().controller.players;

		int nrDead = 0;
		Player victor = players.objectAtIndex(0);
		foreach (Player p in players)
		{
			if (p.isDead)
				nrDead++;
			else
				victor = p;
		}

		_isFinished = nrDead >= _loader.nrOfPlayersInGame - 1;
		
		// The place is the player count minus the dead count plus one, with the reported player
		// already counted as dead: with 4 players the first death gives place 4, and the third
		// gives place 2 and ends the round.
		_placingToPlayer.setObject(player, NSNumber.numberWithInt(_loader.nrOfPlayersInGame - nrDead + 1));
		
		if (_isFinished)
		{
			_placingToPlayer.setObject(victor, NSNumber.numberWithInt(1));
		}
		return _isFinished;
	}
}
