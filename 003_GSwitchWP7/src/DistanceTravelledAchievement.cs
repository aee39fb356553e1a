/// <summary>
/// Measures how far the front player moves horizontally during sprints, adding each sprint's
/// displacement between the start and end notifications. Progress is the total over a target scaled
/// by iPadToLocal.
/// </summary>
public class DistanceTravelledAchievement : Achievement
{
    private float _distanceTravelled = 0;
    private float _targetDistance;
	
	private bool _isTravelling;
	private float _startX;
	
	public void startTravelling(NSNotification not)
	{
		// Without a controller the start position is taken as 0.
		_startX = Manager.sharedManager().controller == null ? 0 : Manager.sharedManager().controller.frontPlayer.position.x;
		_isTravelling = true;
	}
	
	public void countDistance(NSNotification not)
	{
		if (!_isComplete && _isTravelling)
		{
			float endX = Manager.sharedManager().controller.frontPlayer.position.x;
			// Displacement is signed, so moving left lowers the total; progress itself never
			// drops.
			_distanceTravelled += endX - _startX;
			_isTravelling = true;
			_startX = endX;
			
			progress = _distanceTravelled / _targetDistance;
		}
	}
	
	public override object initWithDictionary(NSDictionary data, string iid)
	{
		if (base.initWithDictionary (data, iid) != null)
		{
			_allowIntermediateProgress = true;
			NSNotificationCenter.defaultCenter().addObserver(this, new SEL("startTravelling"), "playerSprintStarted", null);
			NSNotificationCenter.defaultCenter().addObserver(this, new SEL("countDistance"), "playerSprintEnded", null);
			
			// Target and saved distance are scaled by iPadToLocal: dist 1000 with a factor of 2
			// gives 2000, and 500 travelled shows progress 0.25.
			_targetDistance = ((NSNumber)data.objectForKey("dist")).floatValue() * Manager.sharedManager().configuration.iPadToLocal;
			_distanceTravelled = 0;
			_startX = -1;
			_isTravelling = false;
		}
		return this;
	}

    public override void readState(NSDictionary state)
    {
        base.readState(state);
        if (!_isComplete)
        {
            _startX = ((NSNumber)state.objectForKey("startX")).floatValue();
			_isTravelling = ((NSNumber)state.objectForKey("isTravelling")).boolValue();
			// Saved distance is stored unscaled and multiplied back here; progress is set
			// directly, so loading never completes the achievement.
			_distanceTravelled = ((NSNumber)state.objectForKey("distanceTravelled")).floatValue() * Manager.sharedManager().configuration.iPadToLocal;
			_progress = _distanceTravelled / _targetDistance;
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
            state.setObject(NSNumber.numberWithFloat(_startX), "startX");
            state.setObject(NSNumber.numberWithBool(_isTravelling), "isTravelling");
            state.setObject(NSNumber.numberWithFloat(_distanceTravelled / Manager.sharedManager().configuration.iPadToLocal), "distanceTravelled");
        }
    }
}
