/// <summary>
/// Counts occurrences of a configured notification toward a target count. An optional reset
/// notification zeroes the count, and an optional test method named in the data decides whether a
/// notification counts. The two checkpoint tests keep the last checkpoint number in _customValue,
/// which is -2 until set and is persisted once set.
/// </summary>
public class SimpleCountAchievement : Achievement
{
    private int _currentCount;
    private int _targetCount;
    private string _event;
    private string _resetEvent;
    private SEL _customNotificationTest;
	
	public void count(NSNotification not)
	{
		if (!customNotificationTest(not))
		{
			return;
		}
		
		if (!_isComplete)
		{
			_currentCount++;			
			// Progress only rises: with target 5 and count 3 it is 0.6, and after a reset, counts
			// of 1 or 2 leave it there.
			progress = _currentCount / (float)_targetCount;
		}
	}
	
	public void reset(NSNotification not)
	{
		if (!_isComplete)
		{
			_currentCount = 0;
		}
	}
	
	public override object initWithDictionary(NSDictionary data, string iid)
	{
		if (base.initWithDictionary (data, iid) != null)
		{
			_currentCount = 0;
			_customNotificationTest = null;
			_event = ((string)data.objectForKey("event")).retain();
			
			NSNotificationCenter.defaultCenter().addObserver(this, new SEL("count"), _event, null);
			
			object resEvent = data.objectForKey("resetEvent");
			if (resEvent != null)
			{
				_resetEvent = ((string)resEvent).retain();
				if (_resetEvent != null && !_resetEvent.isEqualToString(""))
				{
					NSNotificationCenter.defaultCenter().addObserver(this, new SEL("reset"), _resetEvent, null);
				}
			}
			
			_targetCount = ((NSNumber)data.objectForKey("count")).intValue();
			string customTest = (string)data.objectForKey("customTest");
			if (customTest != null && !customTest.isEqualToString(""))
			{
				// The selector is resolved here and invoked on this object by
				// customNotificationTest.
				_customNotificationTest = NSSelectorFromString(customTest);
			}
            _customValue = -2;
		}
		return this;
	}
	
	public override void dealloc()
	{
		_event.release();
		_resetEvent.release();
		base.dealloc ();
	}

    public override void readState(NSDictionary state)
    {
        base.readState(state);
		if (!_isComplete)
		{
	        _currentCount = ((NSNumber)state.objectForKey("currentCount")).intValue();
			_progress = _currentCount / (float)_targetCount;
			
			NSNumber custVal = (NSNumber)state.objectForKey("customValue");
			if (custVal != null)
			{
				_customValue = custVal.intValue();
			}
		}
		else
		{
			_progress = 1;
		}
    }

    public override void saveState(NSMutableDictionary state)
    {
        base.saveState(state);
		if (!_isComplete)
		{
	        state.setObject(NSNumber.numberWithInt(_currentCount), "currentCount");
			// -2 means no checkpoint was recorded, so nothing is saved.
			if (_customValue != -2)
			{
				state.setObject(NSNumber.numberWithInt(_customValue), "customValue");
			}
		}
    }
	
	public bool customNotificationTest (NSNotification not)
	{
        if (_customNotificationTest != null)
            return ObjectRTTID.performSelector(this, _customNotificationTest, new object[] { not }).boolValue();
        else
            return true;
	}
    
    public NSValue checkCheckpoint (NSNotification not)
    {
        GameMode mode = Manager.sharedManager().controller.gameMode;
        // Endless and revenge modes never count. Otherwise only notifications within one
        // checkpoint accumulate, and moving to another checkpoint restarts the count at 1 there.
        if (mode == GameMode.kEndlessMode || mode == GameMode.kRevengeMode)  {
            return NSNumber.numberWithBool(false);
        }
        int currentCheckpoint = Manager.sharedManager().controller.checkpointNum;
        if (currentCheckpoint == _customValue)
        {
            return NSNumber.numberWithBool(true);
        }
        reset(not);
        _customValue = currentCheckpoint;
        return NSNumber.numberWithBool(true);
    }
    
    public NSValue checkConsecutiveCheckpoint (NSNotification not)
    {
        // The first count records the checkpoint, and consecutive checkpoints extend the run: at
        // 3, then 4, counting continues; jumping to 6 resets, records 6, and that notification
        // counts as 1.
        if (_currentCount == 0)
        {
            _customValue = Manager.sharedManager().controller.checkpointNum;
            return NSNumber.numberWithBool(true);
        }
        
        int currentCheckpoint = Manager.sharedManager().controller.checkpointNum;
        if (_customValue == Manager.sharedManager().controller.checkpointNum - 1)
        {
            _customValue = Manager.sharedManager().controller.checkpointNum;
            return NSNumber.numberWithBool(true);
        }
        reset(not);
        _customValue = currentCheckpoint;
        return NSNumber.numberWithBool(true);
    }
}
