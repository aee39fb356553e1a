/// <summary>
/// Completes once a success notification arrives after a start notification, unless a disable
/// notification cancelled the start in between. The start name is required; success and disable
/// names are optional, and empty ones are ignored. The started flag is saved as "wasStarted" while
/// incomplete.
/// </summary>
public class SimpleOneShotAchievement : Achievement
{
    private string _startEvent;
    private string _successEvent;
    private string _disableEvent;
	
    private bool _isStarted;
	
    public void start(NSNotification not)
    {
        // A repeated start just re-arms; completion removes all observers, so nothing arrives
        // afterwards.
        _isStarted = true;
    }
    
    public void successEvent(NSNotification not)
    {
        if (_isStarted && !_isComplete)
        {
            // Success without a prior start is ignored.
            achievementComplete();
        }
    }
    
    public void disableEvent(NSNotification not)
    {
            if (!_isComplete)
        {
                // Disabling only clears the armed state; a later start re-arms it.
                _isStarted = false;
            }
        }
    
	public override object initWithDictionary(NSDictionary data, string iid)
	{
		if (base.initWithDictionary(data, iid) != null)
		{
			_isStarted = false;
			_startEvent = ((string)data.objectForKey("startEvent")).retain();
			NSNotificationCenter.defaultCenter().addObserver(this, new SEL("start"), _startEvent, null);
			
			object successEvent = data.objectForKey("successEvent");
			if (successEvent != null)
			{
				_successEvent = ((string)successEvent).retain();
				if (_successEvent != null && !_successEvent.isEqualToString(""))
				{
					NSNotificationCenter.defaultCenter().addObserver(this, new SEL("successEvent"), _successEvent, null);
				}
			}
			
			object stopEvent = data.objectForKey("disableEvent");
			if (stopEvent != null)
			{
				_disableEvent = ((string)stopEvent).retain();
				if (_disableEvent != null && !_disableEvent.isEqualToString(""))
				{
					NSNotificationCenter.defaultCenter().addObserver(this, new SEL("disableEvent"), _disableEvent, null);
				}
			}
		}
		return this;
	}
	
	public override void dealloc()
	{
		_startEvent.release();
		_successEvent.release();
		_disableEvent.release();
		
		base.dealloc();
	}

    public override void readState(NSDictionary state)
    {
        base.readState(state);
		if (!_isComplete)
		{
			// Only incomplete achievements save this key, so it is read only then.
			_isStarted = ((NSNumber)state.objectForKey("wasStarted")).boolValue();
		}
    }

    public override void saveState(NSMutableDictionary state)
    {
        base.saveState(state);
		if (!_isComplete)
		{
			state.setObject(NSNumber.numberWithBool(_isStarted), "wasStarted");
		}
    }
}
