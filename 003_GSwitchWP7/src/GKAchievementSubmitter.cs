/*
 * Keeps achievement and leaderboard progress for the current Game Center player and reports it.
 * Saved state lives in NSUserDefaults as one dictionary holding per-player achievement and
 * leaderboard sub-dictionaries plus the last player id. Init loads that state, builds live
 * Achievement objects from AchievementDescription.plist, restores their state and attaches
 * GKAchievement objects from the server. Progress is reported when a MenuTransition notification
 * arrives, scores go out through resubmitScores, and saveAchievementData writes everything back. A
 * small pool of AchievementPopup views shows unlock banners in a queue, and a five-second tick
 * drives timed achievements.
 */
using System;
using System.Linq;

public class GKAchievementSubmitter : CCNode, AchievementDataSource
{
	private const string ACHIEVEMENT_DATA
		= "achData";
	private const string LEADERBOARD_DATA
		= "leaderboardData";
	/// <summary>
	/// Player id under which progress is kept before any player has authenticated.
	/// </summary>
	private const string NO_USER_LOGGED_IN
		= "__++GravGuyNoLogin++__";
	private const string LAST_PLAYER_ID
		= "lastPlayer";
	/// <summary>
	/// Used as the NSUserDefaults key under which the whole save dictionary is stored.
	/// </summary>
	private const string ACHIEVEMENT_DAT_FILE
		= "achievement.plist";

	#region Private Members
	/// <summary>
	/// _saveData is the root saved dictionary; _achievementSaveData and _leaderboardSaveData are
	/// its achData and leaderboardData entries, each keyed by player id.
	/// </summary>
	private NSMutableDictionary _achievementSaveData;
	private NSMutableDictionary _leaderboardSaveData;
	private NSMutableDictionary _saveData;
	
	/// <summary>
	/// Number of popups currently animating; showPopup passes it to animate as the new popup's
	/// queue position.
	/// </summary>
	int viewsInQueue = 0;
	/// <summary>
	/// Pool of idle AchievementPopup views; a popup leaves the pool while it is showing and returns
	/// when its animation completes.
	/// </summary>
	NSMutableSet _bakery;
	
	/// <summary>
	/// Live achievements keyed by gkId; _timedAchievements holds the TimedAchievement ones a second
	/// time so tick can reach them.
	/// </summary>
	NSMutableDictionary _activeAchievements;
	NSMutableArray _timedAchievements;
	string _lastPlayerId;
	
	NSMutableDictionary _localGKAchiements;
	/// <summary>
	/// Live leaderboard scores keyed by leaderboard id.
	/// </summary>
	NSMutableDictionary _activeLeaderboardScores;
	
	AchievementDataSource _dataSource; 
	#endregion
	
	#region Singleton Methods
	static GKAchievementSubmitter sharedInstance = null;
	/// <summary>
	/// The first call runs the whole init below, which loads saved state and adds the instance to
	/// the director's top scene.
	/// </summary>
	public static GKAchievementSubmitter sharedGKAchievementSubmitter ()
	{
		if (sharedInstance == null) {
			sharedInstance = ((GKAchievementSubmitter) (new GKAchievementSubmitter ().init ()));
		}
		return sharedInstance;
	}
    #endregion
	
	#region Accessors
    public NSMutableDictionary localGKAchiements {
		get { return _localGKAchiements; }
		set { _localGKAchiements = value; }
	}
    
	public AchievementDataSource dataSource {
		get { return _dataSource; }
		set { _dataSource = value; }
	}
    #endregion
	
	
	#region Storage for Active Achievement State from prior Games
	/// <summary>
	/// Returns the achievement dictionary for _lastPlayerId, creating and storing an empty one if
	/// it is missing, so callers never get null. The three getters below follow the same pattern,
	/// one level deeper or for leaderboards.
	/// </summary>
	public NSMutableDictionary getLocalPlayerAchievementData ()
	{
		var achievements = (NSMutableDictionary)(_achievementSaveData.objectForKey(_lastPlayerId));
		if (achievements == null)
		{
			achievements = NSMutableDictionary.dictionaryWithCapacity(4);
			_achievementSaveData.setObject(achievements, _lastPlayerId);
		}
		return achievements;
	}
	
	public NSMutableDictionary getActiveAchievementData (string gkId)
	{
		var achievements = getLocalPlayerAchievementData();
		var data = (NSMutableDictionary)(achievements.objectForKey(gkId));
		if (data == null)
		{
			data = NSMutableDictionary.dictionaryWithCapacity(4);
			achievements.setObject (data, gkId);
		}
		return data;
	}

	public NSMutableDictionary getLocalPlayerLeaderboardData ()
	{
		var leaderboards = (NSMutableDictionary)(_leaderboardSaveData.objectForKey(_lastPlayerId));
		if (leaderboards == null)
		{
			leaderboards = NSMutableDictionary.dictionaryWithCapacity(1);
			_leaderboardSaveData.setObject(leaderboards, _lastPlayerId);
		}
		return leaderboards;
	}
	
	public NSMutableDictionary getActiveLeaderboardData (string leaderboard)
	{
		var leaderboards = getLocalPlayerLeaderboardData();
		var data = (NSMutableDictionary)(leaderboards.objectForKey(leaderboard));
		if (data == null)
		{
			data = NSMutableDictionary.dictionaryWithCapacity(4);
			leaderboards.setObject (data, leaderboard);
		}
		return data;
	}

	/// <summary>
	/// Loads the saved dictionary from NSUserDefaults. Without one, a fresh root is built with
	/// empty achData and leaderboardData and the current _lastPlayerId. The two sub-dictionaries
	/// are then cached in fields, and a stored last player id replaces _lastPlayerId, so init must
	/// set _lastPlayerId before calling this.
	/// </summary>
	public void readSavedState()
	{

		
        NSUserDefaults userDefaults = NSUserDefaults.standardUserDefaults();
        NSDictionary tempDict = userDefaults.dictionaryForKey(ACHIEVEMENT_DAT_FILE);
        if (tempDict != null)
        {
            _saveData = new NSMutableDictionary().initWithDictionary(tempDict); 
        }
        else
        {
            _saveData = null;
        }
		string data = null; 
		
		
		if (data != null || _saveData == null) //no initialization
		{
			data.release();
			_saveData = new NSMutableDictionary().initWithCapacity(3);
			
			//setup the achievements dictionary
			_saveData.setObject(NSMutableDictionary.dictionaryWithCapacity(10), ACHIEVEMENT_DATA);
			_saveData.setObject(NSMutableDictionary.dictionaryWithCapacity(10), LEADERBOARD_DATA);
			_saveData.setObject(_lastPlayerId, LAST_PLAYER_ID);
		}
		
		_achievementSaveData = (NSMutableDictionary)(_saveData.objectForKey(ACHIEVEMENT_DATA));
		_leaderboardSaveData = (NSMutableDictionary)(_saveData.objectForKey(LEADERBOARD_DATA));
		var lastId = (string)(_saveData.objectForKey(LAST_PLAYER_ID));
		if (lastId != null)
		{
			_lastPlayerId.release();
			_lastPlayerId = lastId.retain();
		}
	}

	#endregion
	
	#region Readin All Achievement State from prior sessions into Live Objects
	/// <summary>
	/// Copies the current player's saved state into each live achievement; an achievement with no
	/// saved data gets a newly created empty dictionary.
	/// </summary>
	public void readPlayerAchievementState()
	{
		foreach (Achievement ach in _activeAchievements.allValues())
        {
            var achData = getActiveAchievementData(ach.gkId);
            if (achData != null)       
            {
                ach.readState(achData);
            }
        }
	}

    /// <summary>
    /// Formats the name with an empty suffix, so the result has the same text as the input.
    /// </summary>
    public static string processGameKitName(string name)
    {
        return NSString.stringWithFormat("%@%@", name, "");
    }
	#endregion
	
	
	#region Creating Live Objects for all Achievements
    /// <summary>
    /// Rebuilds the live achievements. Each entry of AchievementDescription.plist names a class and
    /// params, Achievement.factoryAlloc makes the object, and entries for which it returns null are
    /// skipped. Each result is indexed by its gkId. Saved state for the current player is read back
    /// at the end, so this must follow readSavedState and be rerun when the player changes.
    /// </summary>
    public virtual void initAchievementData()
	{
		//reset the data
		if (_activeAchievements == null)
		{	
			_activeAchievements = new NSMutableDictionary().initWithCapacity(17);
			_timedAchievements = new NSMutableArray().initWithCapacity(4);
		}
		else
		{
			_activeAchievements.removeAllObjects();
			_timedAchievements.removeAllObjects();
		}
		
		//load the file from xml -> the desc and params with class names
		//factory the class types -> add to Active Achievements dict
		var activeAchievements = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("AchievementDescription.plist"));
		foreach (string k in activeAchievements.allKeys())
		{
            var key =  processGameKitName(k);
			var node = (NSDictionary)(activeAchievements.objectForKey(k));
			var cl = (string)(node.objectForKey("class"));
			var pms = (NSDictionary)(node.objectForKey("params"));
			
			var ach = Achievement.factoryAlloc(cl, key, pms);
			
			if (ach != null)
			{
				if (ach is TimedAchievement)
				{
					_timedAchievements.addObject(ach);
				}
				// The raw plist key becomes the image name; imageForIdentifier appends ".png" to
				// it.
				ach.imageName = k;
				_activeAchievements.setObject(ach.autorelease(), ach.gkId);
			}
		}
		
		this.readPlayerAchievementState();
	}
	
	/// <summary>
	/// Recreates a GKPersistentScore for each leaderboard saved for the current player, restores
	/// its state, and keeps it only if it reports itself valid.
	/// </summary>
	public virtual void initLeaderboardData()
	{
		//reset the leaderboard
		if (_activeLeaderboardScores == null)
		{	
			_activeLeaderboardScores = new NSMutableDictionary().initWithCapacity(2);
		}
		else
		{
			_activeLeaderboardScores.removeAllObjects();
		}
		
		var leaderboards = this.getLocalPlayerLeaderboardData();
		foreach (string k in leaderboards.allKeys())
		{
			var lb = GKPersistentScore.gkPersistentScoreWithLeaderboard(k, this);
			lb.readState(this.getActiveLeaderboardData(k));
			if (lb.isValid)
			{
				_activeLeaderboardScores.setObject(lb, k);
			}
		}
	}

	#endregion
	
	#region Process GKAchievements into Live objs
	/// <summary>
	/// Attaches server GKAchievement objects to live achievements by identifier and ignores unknown
	/// ones. It then gives each achievement still without one a new GKAchievement for its gkId, so
	/// afterwards every live achievement has a gkAchievement, even when achievements is null.
	/// </summary>
	public virtual void initAchievementDataWithGKAchievements(NSArray achievements)
	{
		if (achievements != null)
		{
			foreach (GKAchievement a in achievements)
			{
				var ach = (Achievement)(_activeAchievements.objectForKey(a.identifier));
				if (ach != null)
				{
					ach.gkAchievement = a;
				}
			}
		}
		
		foreach (Achievement ach in _activeAchievements.allValues())
		{
			if (ach.gkAchievement == null)
			{
                ach.gkAchievement = new GKAchievement().initWithIdentifier(ach.gkId).autorelease();
			}
		}
	}
	#endregion

	#region Cocos2d Crap
	public override object init ()
	{
		if (base.init() != null)
		{
			// Set before readSavedState, which stores it into a fresh save and may replace it with
			// the stored last player.
			_lastPlayerId = NO_USER_LOGGED_IN.retain();
			_activeAchievements = null;
			_timedAchievements = null;
			_activeLeaderboardScores = null;
			
			// Order matters: the two init methods read the per-player dictionaries that
			// readSavedState prepares.
			readSavedState();
			initAchievementData();
			initLeaderboardData();
			

            bool gotLastPlayerFromGC = false;
            GKLocalPlayer localPlayer = GKLocalPlayer.localPlayer();
            // When Game Center already has a different authenticated player, authenticationChanged
            // switches the player data and loads server achievements. Otherwise the server
            // achievements are loaded further down under the current id.
            if (localPlayer.isAuthenticated && !NSString.isEqualToString(_lastPlayerId, localPlayer.playerID))
            {
                this.authenticationChanged();
                gotLastPlayerFromGC = true;      
            }
            
			if (Manager.sharedManager().isGameCenterPossible)
			{
                NSNotificationCenter.defaultCenter().addObserver(this, new SEL("resubmitAchievements"), "MenuTransition", null);
                NSNotificationCenter.defaultCenter().addObserver(this, new SEL("authenticationChanged"), "GKPlayerAuthenticationDidChangeNotification", null);
            }
            
            _bakery = new NSMutableSet().initWithCapacity(3); //just make 3 max, because of the memory 
            // Preallocates three popups; showPopup makes more when the pool is empty.
            for (int i = 0; i < 3; ++i)
            {
                _bakery.addObject(new AchievementPopup().initWithGKAchievementSubmitter(this).autorelease());
            }
			
            // tick runs every 5 seconds to advance timed achievements.
            this.schedule(new SEL("tick"), 5f);
			
			// The submitter lives in the director's top scene, which is also where popups are
			// added.
			CCDirector.sharedDirector().topScene.addChild(this);
            // The submitter is its own data source for popup names and images.
            this.dataSource =  this;
            if (!gotLastPlayerFromGC)
            {
                if (localPlayer.isAuthenticated)
                {
                    System.Action<NSArray, NSError> handler = null;
                    if (handler == null)
                    {
                        handler = delegate(NSArray achievements, NSError error)
                        {
                            if (error != null)
                            {
                                return;
                            }
                            if (achievements != null)
                            {
                                this.initAchievementDataWithGKAchievements(achievements);
                            }
                        };
                    }
                    GKAchievement.loadAchievementsWithCompletionHandler(handler);
                }
            }
        }
		return this;
	}
	
	/// <summary>
	/// Empties the popup pool; popups that are showing return to it when their animation completes.
	/// </summary>
	public static void clearCache()
	{
		if (sharedGKAchievementSubmitter() != null)
		{
			sharedGKAchievementSubmitter()._bakery.removeAllObjects();
		}
	}
	#endregion
	
	#region Processing Achievements 
	/// <summary>
	/// Writes every live achievement's and leaderboard's state into the current player's
	/// dictionaries and records _lastPlayerId. It then stores the whole root dictionary in
	/// NSUserDefaults and synchronizes.
	/// </summary>
	public void saveAchievementData()
	{
		_saveData.setObject(_lastPlayerId, LAST_PLAYER_ID);
		foreach (Achievement ach in _activeAchievements.allValues())
		{
			var achData = getActiveAchievementData(ach.gkId);
			if (achData != null)
			{
				ach.saveState(achData);
			}
		}
		
		foreach (GKPersistentScore lb in _activeLeaderboardScores.allValues())
		{
			var lbData = getActiveLeaderboardData(lb.gkId);
			if (lbData != null)
			{
				lb.saveState(lbData);
			}
		}

        NSUserDefaults userDefaults = NSUserDefaults.standardUserDefaults();
        if (userDefaults != null)
        {
            userDefaults.setObject(_saveData, ACHIEVEMENT_DAT_FILE);
            userDefaults.synchronize();
        }
    }

	/// <summary>
	/// Sets the current score for any leaderboard id, creating and registering the score object on
	/// first use.
	/// </summary>
	public void updateScore(long score, string leaderboardId)
	{
		var lb = (GKPersistentScore)(_activeLeaderboardScores.objectForKey(leaderboardId));
		if (lb == null)
		{
			lb = GKPersistentScore.gkPersistentScoreWithLeaderboard(leaderboardId, this);
			_activeLeaderboardScores.setObject(lb, leaderboardId);
		}
		lb.currentScore=(score);
	}
	
	//this will only work for our 2 active leaderboards
	public void updateScore(long score, int actId)
	{
		GKPersistentScore lb = null;

	    // Only in the full version: act 0 maps to CHAPTER1_LEADERBOARD and act 1 to
	    // CHAPTER2_LEADERBOARD, and that leaderboard's updateScore receives the score together
	    // with the act.
	    if (Utils.isFull())
		{
			string leaderboardId = null;
			switch (actId)
			{
				case 0:
					leaderboardId = @global.CHAPTER1_LEADERBOARD;
					break;
				case 1:
					leaderboardId = @global.CHAPTER2_LEADERBOARD;
					break;
			}
			
			lb = (GKPersistentScore)(_activeLeaderboardScores.objectForKey(leaderboardId));
			if (lb == null)
			{
				lb = GKPersistentScore.gkPersistentScoreWithLeaderboard(leaderboardId, this);
				_activeLeaderboardScores.setObject(lb, leaderboardId);
			}

            lb.updateScore(score, actId);
		}
	}
	#endregion
	
	public override void dealloc ()
	{
		_timedAchievements.release();
		
		if (Manager.sharedManager().isGameCenterPossible)
		{
			NSNotificationCenter.defaultCenter().removeObserver(this, "MenuTransition", null);
            NSNotificationCenter.defaultCenter().removeObserver(this, "GKPlayerAuthenticationDidChangeNotification", null);
        }
        
        // Saving happens before the live collections are released, because saveAchievementData
        // reads them.
        this.saveAchievementData();
		_activeAchievements.release();
        _activeLeaderboardScores.release();
        _saveData.release();
        _bakery.release();
		base.dealloc();
	}
	
	/// <summary>
	/// Runs on MenuTransition while a player is authenticated. Progress is held as a fraction and
	/// reported as a percentage, and hidden achievements are reported only from 0.99 on. At 0.5
	/// percent or less nothing is sent. Above that, an achievement is reported only if it allows
	/// intermediate progress or has reached 99.5 percent. For example, progress 0.4 gives 40
	/// percent and is reported only with intermediate progress allowed. A successful report marks
	/// the achievement as submitted, so later calls skip it.
	/// </summary>
	public void resubmitAchievements()
	{
		if (Manager.sharedManager().isLocalPlayerAuthenticated)
		{
			foreach (Achievement a in _activeAchievements.allValues())
			{
				if (a.gkAchievement != null && !a.isSubmited)
				{
					if (!a.gkAchievement.hidden || a.progress >= .99f)
					{
						var progress = a.progress * 100.0f;
						a.gkAchievement.percentComplete = progress;
						
						if (progress <= .5f)
						{
							
						}
						else if (a.allowIntermediateProgress || progress <= .5f || progress >= 99.5f)
						{
                            var achievement = a;
                            System.Action<NSError> handler = delegate(NSError error2)
                            {
                                if (error2 == null)
                                {
                                    achievement.isSubmited=(true);
                                }
                            };
                            a.gkAchievement.reportAchievementWithCompletionHandler(handler);
						}
					}
				}
			}
			// Scores are resent and state saved after the achievement reports have been started.
			this.resubmitScores();
			saveAchievementData();
		}
	}
	
	public void resubmitScores()
	{
		if (Manager.sharedManager().isLocalPlayerAuthenticated)
		{
			foreach (GKPersistentScore lb in _activeLeaderboardScores.allValues())
			{
				lb.submitScore();
			}
		}
	}
	
	/// <summary>
	/// For an authenticated player, loads server achievements and, once they arrive without error,
	/// switches to that player's data. With no authenticated player, only the manager's
	/// authenticated flag is cleared.
	/// </summary>
	public void authenticationChanged()
	{
		if (GKLocalPlayer.localPlayer().isAuthenticated)
		{
            System.Action<NSArray, NSError> handler = null;
            if (handler == null)
            {
                handler = delegate(NSArray achievements, NSError error)
                {
                    if (error != null)
                    {
                        return;
                    }
                    if (achievements != null)
                    {
                        var pId = GKLocalPlayer.localPlayer().playerID;
                        // Progress recorded under the no-login id is carried over: the id is
                        // switched first, so the save writes the current live state under the new
                        // player. For a known previous player, the save happens first, under the
                        // old id.
                        if ((_lastPlayerId == NO_USER_LOGGED_IN))
                        {
                            _lastPlayerId.release();
                            _lastPlayerId=(pId.retain());
                            this.saveAchievementData();
                        }
                        else
                        {
                            this.saveAchievementData();
                            _lastPlayerId.release();
                            _lastPlayerId=(pId.retain());
                        }
                        // Live objects are rebuilt from the new player's saved data before the
                        // server achievements are attached.
                        this.initAchievementData();
                        this.initLeaderboardData();
                        this.initAchievementDataWithGKAchievements(achievements);
                        Manager.sharedManager().isLocalPlayerAuthenticated = true;
                    }
                };
            }
            GKAchievement.loadAchievementsWithCompletionHandler(handler);
                
            return;
		}

        Manager.sharedManager().isLocalPlayerAuthenticated = false;
	}
	
	//actual achievement at this point is not stored, 
	//use dataSource to pull out information - keeps logic in 1 place, only do it once
	public void showPopup(string identifier)
	{
        // Takes a popup from the pool, making one if the pool is empty, and fills in name and
        // image from dataSource. It then adds the popup to the top scene and animates it with the
        // current queue length. The popup stays out of the pool until popupAnimationComplete
        // returns it.
        if (Manager.sharedManager().isGameCenterPossible)
        {
            //make sure we always have a bakery entry
            if (_bakery.count() == 0)
            {
                _bakery.addObject(new AchievementPopup().initWithGKAchievementSubmitter(this).autorelease());
            }
            
            var view = (AchievementPopup)(_bakery.anyObject());
            if (this.dataSource.respondsToSelector(new SEL("nameForIdentifier")))
            {
                var im = this.dataSource.imageForIdentifier(identifier);
                var aName = this.dataSource.nameForIdentifier(identifier);
                
                
                view.setName(aName, im);
            }
            else
            {
                view.setName("datasource not set", null);
            }
            CCDirector.sharedDirector().topScene.addChild(view);
            view.animate(viewsInQueue);

            viewsInQueue++;

            _bakery.removeObject(view);
        }
	}
	
	/// <summary>
	/// Called when a popup finishes: shortens the queue, detaches the view and puts it back in the
	/// pool.
	/// </summary>
	public void popupAnimationComplete(AchievementPopup popupView)
	{
		viewsInQueue--;
		CCDirector.sharedDirector().topScene.removeChild(popupView, false);
		_bakery.addObject(popupView);
	}

	/// <summary>
	/// Passes the scheduled delta, about 5 seconds, to each timed achievement.
	/// </summary>
	public void tick(float dt)
	{
		foreach (TimedAchievement t in _timedAchievements)
		{
			t.tick(dt);
		}
	}
	
	/// <summary>
	/// Image file name for a popup: the achievement's imageName plus ".png".
	/// </summary>
	public string imageForIdentifier(string identifier)
	{
        Achievement ach = (Achievement)_activeAchievements.objectForKey(identifier);
        string im = NSString.stringWithFormat("%@.png", ach.imageName);
		return im;
	}
	public string nameForIdentifier(string identifier)
	{
        var ad = (Achievement)(_activeAchievements.objectForKey(identifier));
		return ad.text;
	}
	
}
