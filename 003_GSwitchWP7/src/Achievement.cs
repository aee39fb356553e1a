/// <summary>
/// Tracks one achievement's progress from 0 to 1, with completion and submitted flags, and reports
/// completion to its GKAchievement. factoryAlloc builds a subclass by class name. Subclasses
/// subscribe to notifications in initWithDictionary and move progress through setProgress or
/// achievementComplete. Progress only rises, and completion is final and unsubscribes the object
/// from all notifications. saveState and readState persist the flags, and subclasses extend them
/// after calling the base.
/// </summary>
public class Achievement : NSObject
{
    protected string _id;
    protected NSDictionary _data;
    protected GKAchievement _gkAchievement;
    protected bool _isComplete;
    protected bool _isSubmited;
    protected float _progress = 0;
    protected string _text;
    protected bool _allowIntermediateProgress = false;
    protected int _customValue = 0;
    protected string _imageName;
    
    public GKAchievement gkAchievement
    {
        get { return _gkAchievement; }
        set { setGkAchievement(value); }
    }
    
    public string gkId
    {
        get { return _id; }
    }
    
    public bool isSubmited
    {
        get { return _isSubmited; }
        set { _isSubmited = value; }
    }
    
    public string text
    {
        get { return _text; }
    }
    
    public string imageName
    {
        get { return _imageName; }
        set { _imageName = value; }
    }
    
    public bool allowIntermediateProgress
    {
        get { return _allowIntermediateProgress; }
    }

    public void setGkAchievement(GKAchievement value)
    {
        _gkAchievement = value;
        // The game-service name replaces the text taken from the data dictionary.
        _text = value.name;
    }
	
	public void achievementComplete()
	{
		if (!_isComplete)
		{
			_isComplete = true;
			_progress = 1;
			_isSubmited = false;
			// Unsubscribing here stops all subclass handlers after completion.
			NSNotificationCenter.defaultCenter().removeObserver(this);
			if (Utils.isFull())
			{
				NSObject.NSAssert(_gkAchievement != null);
				if (_gkAchievement != null)
				{
					_gkAchievement.percentComplete = _progress * 100;
					_gkAchievement.reportAchievementWithCompletionHandler(error2 => {});
				}
			}
		}
	}
    
    public float progress
    {
        get { return _progress; }
        set { setProgress(value); }
    }
	
	public void setProgress(float progress)
	{
        // Only increases on an incomplete achievement count: at 0.4, a call with 0.3 is ignored,
        // while 1.2 is clamped to 1 and completes it.
        progress = StdC.clampf(progress, 0.0f, 1.0f);
		if (!_isComplete && _progress < progress)
		{
			_progress = progress;
			_isSubmited = false;
	
			if (_progress >= 1)
			{
				achievementComplete();
			}
		}
	}
    
    public static Achievement factoryAlloc(string type, string iid, NSDictionary data) {
        // Unknown type names yield null instead of an achievement.
        var achievementClass = NSObject.NSClassFromString(type);
        if (achievementClass == null)
            return null;
        return (Achievement)((Achievement)ObjectRTTID.alloc(achievementClass)).initWithDictionary(data, iid);
    }
    
    public virtual object initWithDictionary(NSDictionary data, string iid) {
        if (base.init() != null) {
            _id = iid.retain();
            _data = data.retain<NSDictionary>();
            // A new achievement starts with nothing pending to submit.
            _isSubmited = true;
            _isComplete = false;
            _allowIntermediateProgress = false;
            _allowIntermediateProgress = ((NSNumber)data.objectForKey("submitProgress")).boolValue();
            _text = ((string)data.objectForKey("name")).retain();
            
            // Without a "name" entry the id is the display text.
            if (_text == null) {
                _text = _id.retain();
            }
            
            imageName = _id;
        }
        return this;
    }
    
    public override void dealloc () {
        _id.release();
        _data.release();
        _text.release();
        NSNotificationCenter.defaultCenter().removeObserver(this);
        base.dealloc();
    }

    public virtual void readState(NSDictionary state) {
        // Flags are restored directly, without calling achievementComplete, so no report is sent
        // here.
        _isComplete = ((NSNumber)state.objectForKey("complete")).boolValue();
		_isSubmited = ((NSNumber)state.objectForKey("submited")).boolValue();
    }
    
    public virtual void saveState(NSMutableDictionary state) {
		// The dictionary is cleared first, so subclasses must call the base before adding their
		// own keys.
		state.removeAllObjects();
        state.setObject(NSNumber.numberWithBool(_isComplete), "complete");
        state.setObject(NSNumber.numberWithBool(_isSubmited), "submited");
    }
}
