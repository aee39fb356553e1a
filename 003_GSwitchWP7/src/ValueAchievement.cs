/// <summary>
/// Completes when a notification's userInfo names the configured value and carries a number at or
/// above the configured threshold.
/// </summary>
public class ValueAchievement : Achievement
{
    private NSNumber _valueToReach;
    private string _valueName;
    private string _event;
    
	public void valueChanged (NSNotification not)
	{
        if (!_isComplete)
        {
            NSDictionary info = not.userInfo();
            NSNumber valueToReach = (NSNumber)info.objectForKey("valueToReach");
            string valueName = (string)info.objectForKey("valueName");
            // Anything but ascending means the reported value is at least the target: with target
            // 50, a value of 50 or 60 completes and 49 does nothing.
            NSComparisonResult order = valueToReach.compare(_valueToReach);
            
            if (order != NSComparisonResult.OrderedAscending && _valueName.isEqualToString(valueName))
            {
                achievementComplete();
            }
        }
	}
    
    public override object initWithDictionary(NSDictionary data, string iid)
    {
        if (base.initWithDictionary(data, iid) != null)
        {
            _valueName = ((string)data.objectForKey("valueName")).retain();
            _event = ((string)data.objectForKey("event")).retain();
            // Every notification of this name is checked; the name inside userInfo selects the
            // value.
            NSNotificationCenter.defaultCenter().addObserver(this, new SEL("valueChanged"), _event, null);
            NSNumber valueToReach = (NSNumber)data.objectForKey("valueToReach");
            _valueToReach = valueToReach;
        }
        return this;
    }
    
    public override void dealloc()
    {
		_event.release();
		base.dealloc();
    }
}
