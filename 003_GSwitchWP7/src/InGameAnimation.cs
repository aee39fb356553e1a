/*
 * Base class for scripted in-game sequences. initWithName stores the name and spawn point.
 * Subclasses must override setup and tick, and set _sequenceEnded, which is exposed read-only
 * through sequenceEnded.
 */
using cocos2d;

public class InGameAnimation : CCNode
{
	#region properties
	protected string _name;
	protected bool _sequenceEnded;
	protected CGPoint _spawningPoint;

	public bool sequenceEnded
	{
		get { return _sequenceEnded; }
	}
	#endregion
	
	#region Public methods
	public virtual object initWithName(string name,CGPoint spawnPoint)
	{
		if(this.init()!=null)
		{
			_name = name;
			_spawningPoint = spawnPoint;
		}
		return this;
	}
	
	public virtual void setup()
	{
		NSObject.NSAssert(false,"OVERRIDE ME!");
	}
	
	public virtual void tick(float dt)
	{
		NSObject.NSAssert(false,"OVERRIDE ME!");
	}
	#endregion
}
