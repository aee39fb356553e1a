/*
 * Keeps the single shared save state: settings, counters and one ActInfo per act, mirrored in a
 * dictionary stored in NSUserDefaults under "Savegame". init loads that dictionary, or the
 * SavegameDefaults plist, and readVars copies its keys into fields, converts a save that has no
 * "actsInfo" array and runs digest checks that zero scores whose stored hashes do not match. save
 * calls writeVars to copy the fields back with fresh digests, then writes and synchronizes. The
 * per-act accessors index _actsInfo directly, so readVars must have built it before they are
 * called.
 */
using System;
using System.IO.IsolatedStorage;

public class Savegame : NSObject
{
    #region Members
    NSMutableDictionary _saveData;

    /// <summary>
    /// Built in readVars, either from the stored "actsInfo" entries or as two fresh acts; the index
    /// equals the act number.
    /// </summary>
    NSArray _actsInfo;
    int _currentCheckpoint;
    /// <summary>
    /// These top-level values are read in readVars, are only used to seed act 0 when no "actsInfo"
    /// array exists, and are not written back by writeVars.
    /// </summary>
    float _currentScore;
    float _highestScore;
    float _timeSpentInLastCheckpoint;
    float _gameTime;
    /// <summary>
    /// Loaded in readVars, but the isStoryModeComplete getter ignores it and combines the per-act
    /// flags instead.
    /// </summary>
    bool _isStoryModeComplete;

    int _currentPracticeCheckpoint;
    int _selectedPracticeCheckpoint;

    bool _isMusicEnabled;

    bool _isSoundEnabled;

    string _playerName;

    bool _didTutorial;

    /// <summary>
    /// readVars sets this to 0; only checkScoresForTampering restores the stored value, and only
    /// when its "md7" digest matches.
    /// </summary>
    int _highestEndlessScore;


    int _numEndlessDeaths;
    int _numDeathsOnSameCheckpoint;

    /// <summary>
    /// Read from storage only when the "numberDeathsLite" tag is set; otherwise it defaults to 1.
    /// </summary>
    int _numberDeathsLite;


    #endregion
    #region Accessors
    public int currentCheckpoint
    {
        get
        {
            return this._currentCheckpoint;
        }
        set
        {
            this._currentCheckpoint = value;
        }
    }

    public int currentPracticeCheckpoint
    {
        get
        {
            return _currentPracticeCheckpoint;
        }
        set
        {
            _currentPracticeCheckpoint = value;
        }
    }

    public int selectedPracticeCheckpoint
    {
        get
        {
            return _selectedPracticeCheckpoint;
        }
        set
        {
            _selectedPracticeCheckpoint = value;
        }
    }

    public float currentScore
    {
        get
        {
            return this._currentScore;
        }
        set
        {
            // Goes through setCurrentScore, which stores the top-level score only and does not
            // touch any act.
            setCurrentScore(value);
        }
    }

    public float highestScore
    {
        get
        {
            return this._highestScore;
        }
        set
        {
            this._highestScore = value;
        }
    }

    public float timeSpentInLastCheckpoint
    {
        get
        {
            return this._timeSpentInLastCheckpoint;
        }
        set
        {
            this._timeSpentInLastCheckpoint = value;
        }
    }

    public bool isMusicEnabled
    {
        get
        {
            return _isMusicEnabled;
        }
        set
        {
            _isMusicEnabled = value;
        }
    }

    public bool isSoundEnabled
    {
        get
        {
            return _isSoundEnabled;
        }
        set
        {
            _isSoundEnabled = value;
        }
    }

    public string playerName
    {
        get
        {
            return _playerName;
        }
        set
        {
            _playerName = value;
        }
    }

    public bool didTutorial
    {
        get
        {
            return _didTutorial;
        }
        set
        {
            _didTutorial = value;
        }
    }

    public float gameTime
    {
        get
        {
            return this._gameTime;
        }
        set
        {
            this._gameTime = value;
        }
    }

    public int highestEndlessScore
    {
        get
        {
            return this._highestEndlessScore;
        }
        set
        {
            this._highestEndlessScore = value;
        }
    }

    public int numEndlessDeaths
    {
        get
        {
            return this._numEndlessDeaths;
        }
        set
        {
            this._numEndlessDeaths = value;
        }
    }

    public int numDeathsOnSameCheckpoint
    {
        get
        {
            return this._numDeathsOnSameCheckpoint;
        }
        set
        {
            this._numDeathsOnSameCheckpoint = value;
        }
    }

    public int numberDeathsLite
    {
        get
        {
            return this._numberDeathsLite;
        }
        set
        {
            this._numberDeathsLite = value;
        }
    }

    public bool isStoryModeComplete
    {
        get
        {
            // Starts true and ANDs in each act's flag, so a single incomplete act makes the result
            // false.
            bool tmpResult = true;

            foreach (ActInfo actInfo in _actsInfo)
            {
                tmpResult &= actInfo.complete;
            }

            return tmpResult;
        }
    }
    #endregion 

    public void setCurrentScore(float score)
    {
        _currentScore = score;
    }

    #region Functions

    private static Savegame _savegame;

    /// <summary>
    /// Creates the instance on first call; its init loads the stored save, so that first call also
    /// reads storage.
    /// </summary>
    public static Savegame sharedSavegame()
    {
        if (_savegame == null)
        {
            _savegame = (Savegame)new Savegame().init();
        }

        return _savegame;

    }

    /// <summary>
    /// Checks the layout that has no act array. "md5" must match the digest of the current score
    /// and checkpoint, and "md6" must match the digest of the best score with a fixed 1. A digest
    /// that is missing when required, or that differs, resets the matching fields.
    /// </summary>
    public void oldCheckForScoresTampering(bool shouldHaveMd5)
    {
        System.String storedMd5 = (System.String)_saveData.objectForKey("md5");
        System.String computedMd5 = Utils.obfuscateScore(this._currentScore, _currentCheckpoint);

        if ((shouldHaveMd5 && (storedMd5 == null)) || (NSString.isEqualToString(storedMd5, computedMd5) == false))
        {
            _currentScore = 0;
            _currentCheckpoint = -1;
        }

        storedMd5 = (System.String)_saveData.objectForKey("md6");
        computedMd5 = Utils.obfuscateScore(_highestScore, 1);

        if ((shouldHaveMd5 && (storedMd5 == null)) || (NSString.isEqualToString(storedMd5, computedMd5) == false))
        {
            _highestScore = 0;
        }
    }

    /// <summary>
    /// Pairs each stored act dictionary with the ActInfo at the same index and recomputes its
    /// digest from the loaded values. On a mismatch the act's scores and checkpoint are reset,
    /// while complete and time are kept.
    /// </summary>
    public void checkScoresForTampering(bool shouldHaveMd5)
    {
        NSArray actsData = (NSArray)_saveData.objectForKey("actsInfo");
        int i = 0;
        foreach (NSDictionary dic in actsData)
        {
            ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
            System.String storedMd5 = (System.String)dic.objectForKey("md5");
            System.String computedMd5 = actInfo.obfuscate();

            if ((shouldHaveMd5 && (storedMd5 == null)) || (NSString.isEqualToString(storedMd5, computedMd5) == false))
            {
                actInfo.currentScore = 0;
                actInfo.currentCheckpoint = -1;
                actInfo.highestScore = 0;
            }
            i++;
        }

        if (_saveData.objectForKey("endlessScore") != null && (_saveData.objectForKey("md7") != null))
        {
            string storedMd5 = (string)_saveData.objectForKey("md7");
            int score = _saveData.objectForKey("endlessScore").intValue();
            string computedMd5 = Utils.obfuscateScore((float)score, score);
            if (NSString.isEqualToString(storedMd5, computedMd5))
            {
                _highestEndlessScore = score;
            }
        }
    }

    /// <summary>
    /// Order matters: scalar fields first, then the version comparison, then building the acts,
    /// then the digest checks, and finally making "Tags" mutable.
    /// </summary>
    public void readVars()
    {
        _currentCheckpoint = _saveData.objectForKey("currentCheckpoint").intValue();
        _currentScore = _saveData.objectForKey("currentScore").floatValue();

        float time = _saveData.objectForKey("timeSpentInLastCheckpoint").floatValue();
        // Clamps negative stored times to 0.
        _timeSpentInLastCheckpoint = StdC.fmaxf(0.0f, time);

        _isStoryModeComplete = _saveData.objectForKey("storyModeComplete").boolValue();

        _currentPracticeCheckpoint = _saveData.objectForKey("currentPracticeCheckpoint").intValue();

        _selectedPracticeCheckpoint = _saveData.objectForKey("selectedPracticeCheckpoint").intValue();

        _isMusicEnabled = _saveData.objectForKey("isMusicEnabled").boolValue();

        _isSoundEnabled = _saveData.objectForKey("isSoundEnabled").boolValue();

        _didTutorial = _saveData.objectForKey("didTutorial").boolValue();

        // Zeroed here; checkScoresForTampering below is the only place that reads "endlessScore".
        _highestEndlessScore = 0;

        _numEndlessDeaths = _saveData.objectForKey("numEndlessDeath").intValue();

        _numDeathsOnSameCheckpoint = _saveData.objectForKey("numDeathsOnSameCheckpoint").intValue();

        // writeVars always writes "numberDeathsLite", but it is only read back while this tag
        // exists.
        if (this.hasTag("numberDeathsLite"))
        {
            _numberDeathsLite = _saveData.objectForKey("numberDeathsLite").intValue();
        }
        else
        {
            _numberDeathsLite = 1;
        }

        // A missing name becomes an empty string, so playerName is never null after loading.
        playerName = (string)_saveData.objectForKey("playerName");

        if (_playerName == null)
        {
            playerName = "";
        }

        _gameTime = _saveData.objectForKey("gameTime").floatValue();

        string lastVersionNumber = null;
        // "lastVersion" may be a number, formatted with one decimal (1.2 becomes "1.2"), or a
        // string. If it is missing, the current bundle version is used, so the save is not treated
        // as an update.
        object lastVersionObj = _saveData.objectForKey("lastVersion");
        if (lastVersionObj != null)
        {
            if (lastVersionObj is NSNumber == true)
            {
                lastVersionNumber = NSString.stringWithFormat("%.1f", ((NSNumber)lastVersionObj).floatValue());

            }
            else
            {
                lastVersionNumber = (string)lastVersionObj;
            }
        }
        else
        {
            lastVersionNumber = Utils.getBundleVersion();
        }

        string currentVersion = Utils.getBundleVersion();

        NSComparisonResult versionCompareResult = NSString.compare(lastVersionNumber, currentVersion);
        NSComparisonResult beta101CompareResult = NSString.compare(lastVersionNumber, "1.0.1");
        NSComparisonResult beta10CompareResult = NSString.compare(lastVersionNumber, "1.0");

        // On an update from a version ordered before "1.0.1", story completion is cleared and the
        // selected practice checkpoint is set to the current one.
        bool isUpdate = (versionCompareResult != NSComparisonResult.NSOrderedSame);
        if (isUpdate && beta101CompareResult == NSComparisonResult.NSOrderedAscending)
        {
            _isStoryModeComplete = false;
            _selectedPracticeCheckpoint = _currentPracticeCheckpoint;
        }

        NSArray actsInfoArray = (NSArray)_saveData.objectForKey("actsInfo");
        if (actsInfoArray != null)
        {
            NSMutableArray actsInfoArrayLoad = new NSMutableArray().initWithCapacity(2);
            int i = 0;
            foreach (NSDictionary dic in actsInfoArray)
            {
                // Each act's number is its position in the stored array.
                ActInfo actInfo = (ActInfo)new ActInfo().initFromDictionary(dic, i);
                actsInfoArrayLoad.addObject(actInfo);
                i++;
            }

            _actsInfo = new NSArray().initWithArray(actsInfoArrayLoad);
            actsInfoArrayLoad.release();
        }
        else
        {
            // With no "actsInfo" key, two default acts are created and act 0 is seeded from the
            // top-level fields; act 1 keeps the defaults from initWithActNumber.
            NSMutableArray actsInfoArrayInit = new NSMutableArray().initWithCapacity(2);
            for (int i = 0; i < 2; i++)
            {
                ActInfo actInfo = (ActInfo)new ActInfo().initWithActNumber(i);
                actsInfoArrayInit.addObject(actInfo);
            }
            _actsInfo = new NSArray().initWithArray(actsInfoArrayInit);
            actsInfoArrayInit.release();

            ActInfo actInfo1 = (ActInfo)_actsInfo.objectAtIndex(0);
            actInfo1.currentCheckpoint = _currentCheckpoint;
            actInfo1.currentScore = _currentScore;
            // The top-level "highscore" key is only read in this branch.
            _highestScore = _saveData.objectForKey("highscore").floatValue();
            actInfo1.highestScore = _highestScore;
            actInfo1.timeSpentInLastCheckpoint = _timeSpentInLastCheckpoint;
            actInfo1.complete = _isStoryModeComplete;

            // Builds the replacement "actsInfo" array from the defaults plist, one dictionary per
            // act tagged with its number; only act 0 gets a digest, at 954.
            NSMutableArray index = new NSMutableArray().initWithCapacity(2);
            string path = NSBundle.mainBundle().pathForResource("ActInfoDefaults", "plist", null);
            for (int i = 0; i < 2; i++)
            {
                NSMutableDictionary actInfoDic1 = new NSMutableDictionary().initWithContentsOfFile(path);
                actInfoDic1.setObject(NSNumber.numberWithInt(i), "actNumber");
                index.addObject(actInfoDic1);
            }

            // Digests are required only when the last version compares before "1.0".
            bool shouldHaveMd5 = (beta10CompareResult == NSComparisonResult.NSOrderedAscending);
            oldCheckForScoresTampering(shouldHaveMd5);

            NSMutableDictionary actInfoDic = (NSMutableDictionary)index.objectAtIndex(0);
            actInfoDic.setObject(actInfo1.obfuscate(), "md5");
            // Storing this array means checkScoresForTampering below iterates these new
            // dictionaries.
            _saveData.setObject(index, "actsInfo");
        }

        bool shouldHaveMd5a = (beta10CompareResult == NSComparisonResult.NSOrderedAscending);
        checkScoresForTampering(shouldHaveMd5a);

        NSDictionary tagsDic = (NSDictionary)_saveData.objectForKey("Tags");
        // A Tags dictionary whose class is exactly NSDictionary is replaced by a mutable copy, so
        // the NSMutableDictionary cast in markTag works.
        if (ObjectRTTID.isMemberOfClass(tagsDic, typeof(NSDictionary)))
        {
            tagsDic = NSMutableDictionary.dictionaryWithDictionary(tagsDic);
            _saveData.setObject(tagsDic, "Tags");
        }
    }

    /// <summary>
    /// Replaces "actsInfo" with fresh dictionaries, each carrying a digest of its act's current
    /// values.
    /// </summary>
    public void writeActInfo()
    {
        NSMutableArray dicArray = new NSMutableArray().initWithCapacity(2);
        foreach (ActInfo actInfo in _actsInfo)
        {
            NSMutableDictionary dic = actInfo.writeToNSDictionary();
            dicArray.addObject(dic);
        }
        _saveData.setObject(dicArray, "actsInfo");
    }

    /// <summary>
    /// Key names must mirror readVars, including "numEndlessDeath" and "endlessScore"; "md7" is
    /// computed from the same value written to "endlessScore".
    /// </summary>
    public void writeVars()
    {
        writeActInfo();

        _saveData.setObject(NSNumber.numberWithInt(_currentPracticeCheckpoint), "currentPracticeCheckpoint");
        _saveData.setObject(NSNumber.numberWithInt(_selectedPracticeCheckpoint), "selectedPracticeCheckpoint");
        _saveData.setObject(NSNumber.numberWithBool(_isMusicEnabled), "isMusicEnabled");
        _saveData.setObject(NSNumber.numberWithBool(_isSoundEnabled), "isSoundEnabled");
        _saveData.setObject(_playerName, "playerName");
        _saveData.setObject(NSNumber.numberWithBool(_didTutorial), "didTutorial");
        _saveData.setObject(Utils.getBundleVersion(), "lastVersion");
        _saveData.setObject(NSNumber.numberWithFloat(_gameTime), "gameTime");
        _saveData.setObject(NSNumber.numberWithInt(_highestEndlessScore), "endlessScore");
        _saveData.setObject(NSNumber.numberWithInt(_numEndlessDeaths), "numEndlessDeath");
        _saveData.setObject(NSNumber.numberWithInt(_numDeathsOnSameCheckpoint), "numDeathsOnSameCheckpoint");
        _saveData.setObject(Utils.obfuscateScore(_highestEndlessScore, _highestEndlessScore), "md7");
        _saveData.setObject(NSNumber.numberWithInt(_numberDeathsLite), "numberDeathsLite");
    }

    /// <summary>
    /// Fields get defaults first, then the stored dictionary or the defaults plist is loaded; this
    /// is returned even if base init fails.
    /// </summary>
    public override System.Object init()
    {
        if (base.init() != null)
        {
            _playerName = "";
            _gameTime = 0f;

            _actsInfo = null;

            NSUserDefaults userDefaults = NSUserDefaults.standardUserDefaults();
            NSDictionary resourceData = userDefaults.dictionaryForKey("Savegame");
            if (resourceData != null)
            {
                _saveData = new NSMutableDictionary().initWithDictionary(resourceData);
                readVars();
            }
            else
            {
                string resourcePath = NSBundle.mainBundle().pathForResource("SavegameDefaults", "plist", null);
                _saveData = new NSMutableDictionary().initWithContentsOfFile(resourcePath);
                reset();
            }
        }
        return this;
    }

    /// <summary>
    /// Replaces all in-memory state with the defaults plist and rereads it; storage is unchanged
    /// until save is called.
    /// </summary>
    public void reset()
    {
        string resourcePath = NSBundle.mainBundle().pathForResource("SavegameDefaults", "plist", null);
        _saveData = new NSMutableDictionary().initWithContentsOfFile(resourcePath);

        readVars();
    }

    /// <summary>
    /// Copies fields into the dictionary first, so the stored dictionary includes the current
    /// digests.
    /// </summary>
    public void save()
    {
        writeVars();

        NSUserDefaults userDefaults = NSUserDefaults.standardUserDefaults();
        if (userDefaults != null)
        {
            userDefaults.setObject(_saveData, "Savegame");
            userDefaults.synchronize();
        }
    }

    /// <summary>
    /// True when the key is present, whatever its value.
    /// </summary>
    public bool hasTag(string tag)
    {
        NSDictionary tags = (NSDictionary)_saveData.objectForKey("Tags");
        return (tags.objectForKey(tag) != null);
    }

    /// <summary>
    /// Relies on "Tags" being mutable, which readVars ensures when its class is exactly
    /// NSDictionary.
    /// </summary>
    public void markTag(string tag)
    {
        NSMutableDictionary tags = (NSMutableDictionary)_saveData.objectForKey("Tags");
        tags.setObject(NSNumber.numberWithBool(true), tag);
    }

    public ActInfo getActInfoForActNumber(int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        return actInfo;
    }

    public int currentCheckpointForAct(int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        return actInfo.currentCheckpoint;
    }

    public float currentScoreForAct(int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        return actInfo.currentScore;
    }

    public float highestScoreForAct(int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        return actInfo.highestScore;
    }

    public float timeSpentInLastCheckpointForAct(int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        return actInfo.timeSpentInLastCheckpoint;
    }

    public bool completedAct(int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        return actInfo.complete;
    }

    public void setCurrentCheckpoint(int currentCheckpoint, int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        actInfo.currentCheckpoint = currentCheckpoint;
    }

    public void setCurrentScore(float currentScore, int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        actInfo.currentScore = currentScore;
    }

    /// <summary>
    /// Only raises the best score. With 40 stored, passing 35 keeps 40, while passing 55 stores 55.
    /// </summary>
    public void setHighestScore(float highestScore, int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        if (actInfo.highestScore < highestScore)
        {
            actInfo.highestScore = highestScore;
        }
    }

    public void setTimeSpentInLastCheckpoint(float time, int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        actInfo.timeSpentInLastCheckpoint = time;
    }

    public void setCompleted(bool completed, int i)
    {
        ActInfo actInfo = (ActInfo)_actsInfo.objectAtIndex(i);
        actInfo.complete = completed;
    }

    /// <summary>
    /// Resets every act in memory only; nothing is saved until save is called.
    /// </summary>
    public void resetAllActs()
    {
        foreach (ActInfo actInfo in _actsInfo)
        {
            actInfo.reset();
        }
    }

    public void resetEndless()
    {
        // The next save writes 0 together with a matching "md7" digest.
        _highestEndlessScore = 0;
    }
    #endregion 
}
