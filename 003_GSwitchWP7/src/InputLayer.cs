/*
 * Touch-enabled layer, with the accelerometer turned off, that passes ccTouchesBegan on to its
 * delegate object, but only when that delegate responds to the selector.
 */
using cocos2d;

public class InputLayer : CCLayer 
{
	private object _delegate;
	public object @delegate { get {return _delegate;} set {_delegate = value;} }
	
	public override object init()	
	{
		if (base.init() != null)
		{
			_delegate = null;
			this.isTouchEnabled = true;
			this.isAccelerometerEnabled = false;
		}

		return this;
	}

	#region Touches
	public void ccTouchesBegan(NSSet touches,UIEvent ev)
	{
		if(_delegate.respondsToSelector(new SEL("ccTouchesBegan")))
			_delegate.performSelector(new SEL("ccTouchesBegan"),touches,ev);

	}
	#endregion
}
