using System;
using System.Linq;

public class ActInfo : NSObject
{
    #region Members
    /// <summary>
    /// Set to -1 by reset and by Savegame's digest check when a stored digest does not match.
    /// </summary>
    private int _currentCheckpoint;
    private float _currentScore;
    private float _highestScore;
    private float _timeSpentInLastCheckpoint;
    private float _gameTime;
    private bool _complete;
    private int _actNumber;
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

    public float currentScore
    {
        get
        {
            return this._currentScore;
        }
        set
        {
            this._currentScore = value;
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

    public bool complete
    {
        get
        {
            return this._complete;
        }
        set
        {
            this._complete = value;
        }
    }

    public int actNumber
    {
        get
        {
            return this._actNumber;
        }
        set
        {
            this._actNumber = value;
        }
    }
    #endregion 

    #region Functions
    /// <summary>
    /// Calls base init first and sets the act number only if it succeeds; this is returned in both
    /// cases.
    /// </summary>
    public virtual System.Object initWithActNumber(int actNumber)
    {
        if (base.init() != null)
        {
            this._actNumber = actNumber;	
        }
        return this;
    }

    /// <summary>
    /// Initializes from the givem NSDictionary, use the verification
    /// to avoid saver tampering.
    /// </summary>
    /// <param name="dic">
    /// A <see cref="NSDictionary"/>
    /// </param>
    /// <param name="actNumber">
    /// A <see cref="System.Int32"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Object"/>
    /// </returns>
    public virtual System.Object initFromDictionary(NSDictionary dic, int actNumber)
    {
        // The act number comes from the caller (Savegame passes the entry's position in its
        // array), not from the dictionary's "actNumber" key.
        if (initWithActNumber(actNumber) != null)
        {
            _currentCheckpoint = dic.objectForKey("currentCheckpoint").intValue();

            _currentScore = dic.objectForKey("currentScore").floatValue();

            // The key is "highscore", not the property name; it must match the key written in
            // writeToNSDictionary.
            _highestScore = dic.objectForKey("highscore").floatValue();

            float time = dic.objectForKey("timeSpentInLastCheckpoint").floatValue();

            // Negative stored times are clamped, so -2.5 loads as 0.
            _timeSpentInLastCheckpoint = StdC.fmaxf(0.0f, time);

            _complete = dic.objectForKey("complete").boolValue();
        }
        return this;
    }

    public static string obfuscateActInfoWithCurrentCheckpoint(int currentCheckpoint, float currentScore, float highestScore, float timeSpentInLastCheckpoint, bool complete, int actNumber)
    {
        // The fields are joined without separators, and complete becomes 1 or 0. For example,
        // checkpoint 3, score 12.5, best 40, time 1.25, complete, act 0 gives
        // "312.50000040.0000001.25000010" with %f's six decimals. Changing the order or format
        // changes every digest, and saved acts would then fail the check.
        string str = NSString.stringWithFormat("%d%f%f%f%d%d", currentCheckpoint, currentScore, highestScore, timeSpentInLastCheckpoint, complete ? 1 : 0, actNumber);
			
        string md5Str1 = Utils.md5(str);
        // Hashes the first digest again behind a fixed prefix; the prefix must stay identical or
        // every stored digest stops matching.
        string md5Str2 = Utils.md5(NSString.stringWithFormat("HASH_SALT_PLACEHOLDER %@", md5Str1));

        return md5Str2;
    }

    public string obfuscate()
    {
        // Uses the fields' current values, so the digest is only valid for the values as they
        // stand at the moment of the call.
        return ActInfo.obfuscateActInfoWithCurrentCheckpoint(this._currentCheckpoint, this._currentScore, this._highestScore, this._timeSpentInLastCheckpoint, this._complete, this._actNumber);
    }

    public NSMutableDictionary writeToNSDictionary()
    {
        // Starting from the defaults plist keeps any other keys it defines in the written
        // dictionary.
        string path = NSBundle.mainBundle().pathForResource("ActInfoDefaults", "plist", null);
        NSMutableDictionary dic = new NSMutableDictionary().initWithContentsOfFile(path);

        dic.setObject(NSNumber.numberWithInt(_currentCheckpoint), "currentCheckpoint");

        dic.setObject(NSNumber.numberWithFloat(_currentScore), "currentScore");

        dic.setObject(NSNumber.numberWithFloat(_highestScore), "highscore");

        dic.setObject(NSNumber.numberWithFloat(_timeSpentInLastCheckpoint), "timeSpentInLastCheckpoint");

        dic.setObject(NSNumber.numberWithBool(_complete), "complete");

        // The digest also covers actNumber, even though that key is written after this line.
        dic.setObject(obfuscate(), "md5");

        dic.setObject(NSNumber.numberWithInt(_actNumber), "actNumber");

        return dic;
    }

    public void reset()
    {
        // actNumber and gameTime are left unchanged, so the act keeps its slot.
        _currentCheckpoint = -1;
        _currentScore = 0.0f;
        _highestScore = 0.0f;
        _timeSpentInLastCheckpoint = 0.0f;
        _complete = false;
    }

    #endregion 
}
