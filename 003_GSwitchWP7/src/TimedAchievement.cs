/// <summary>
/// Accumulates elapsed time from tick between start and stop notifications, and completes once the
/// total reaches a target time from the data. An optional reset notification zeroes the time and
/// stops counting. Time is not scaled, and it is saved with the counting flag while incomplete.
/// </summary>
public class TimedAchievement : TickedAchievement
{
    private float _targetTime;
    private float _currentTime = 0;
    private string _startEvent;
    private string _stopEvent;
    private string _resetEvent;
	
    private bool _isTimeCounting;
	
    public void startTimer(NSNotification not)
	{
		if (!_isComplete)
		{
			_isTimeCounting = true;
		}
	}
    
    public void stopTimer(NSNotification not)
    {
        if (!_isComplete)
        {
            _isTimeCounting = false;
        }
    }
	
	public void reset(NSNotification not)
	{
		if (!_isComplete)
		{
			_currentTime = 0;
			// Reset also stops the timer, so counting resumes only on the next start.
			_isTimeCounting = false;
		}
	}
	
	public override object initWithDictionary(NSDictionary data, string iid)
	{
		if (base.initWithDictionary(data, iid) != null)
		{
			_startEvent = ((string)data.objectForKey("startTimerEvent")).retain();
			NSNotificationCenter.defaultCenter().addObserver(this, new SEL("startTimer"), _startEvent, null);
			
			object stopEvent = data.objectForKey("stopTimerEvent");
			if (stopEvent != null)
			{
				_stopEvent = ((string)stopEvent).retain();
				if (_stopEvent != null && !_stopEvent.isEqualToString(""))
				{
					NSNotificationCenter.defaultCenter().addObserver(this, new SEL("stopTimer"), _stopEvent, null);
				}
			}

			object resetEvent = data.objectForKey("resetEvent");
			if (resetEvent != null)
			{
				_resetEvent = ((string)resetEvent).retain();
				if (_resetEvent != null && !_resetEvent.isEqualToString(""))
				{
					NSNotificationCenter.defaultCenter().addObserver(this, new SEL("reset"), _resetEvent, null);
				}
			}
			
			// The target time is in the same units as tick's dt.
			_targetTime = ((NSNumber)data.objectForKey("time")).floatValue();
			_isTimeCounting = false;
		}
		return this;
	}
	
	public override void dealloc()
	{
		_stopEvent.release();
		_resetEvent.release();
		
		base.dealloc();
	}
	
    public override void readState(NSDictionary state)
    {
        base.readState(state);
		if (!_isComplete)
		{
			_currentTime = ((NSNumber)state.objectForKey("currentTime")).floatValue();
			// A timer saved while running resumes counting after loading.
			_isTimeCounting = ((NSNumber)state.objectForKey("isStarted")).boolValue();
			
			// Progress is set directly, so a restored ratio of 1 or more does not complete it
			// here.
			_progress = _currentTime / _targetTime;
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
            state.setObject(NSNumber.numberWithFloat(_currentTime), "currentTime");
            state.setObject(NSNumber.numberWithBool(_isTimeCounting), "isStarted");
        }
    }
	
	public override void tick (float dt)
	{
		if (_isTimeCounting)
		{
			// Paused games add no time, though the timer stays running.
			if (Manager.sharedManager().controller != null && Manager.sharedManager().controller.gamePaused)
			{
				return;
			}
			
			_currentTime += dt;
			
			// setProgress completes once the ratio reaches 1: with target 10, a time of 10.2
			// clamps to 1 and completes; the check below then stops the timer, and its second
			// completion call returns early.
			setProgress(_currentTime / _targetTime);

			if (_currentTime > _targetTime)
			{
				_isTimeCounting = false;
				achievementComplete();
			}
		}
	}
}
