/*
 * Holds one checkpoint's fixed number, its strip position in the coverflow menu, and a lock flag
 * that starts set and is cleared by unlock.
 */
using System.Windows;

public class Section : NSObject
{
	int _number;
	CGPoint _position;
	bool _isLocked;
	public int number
	{
		get { return _number; }
	}
	public bool isLocked
	{
		get { return _isLocked; }
	}
	public CGPoint position
	{
		get { return _position; }
		set { _position = value; }
	}
	public virtual object initWithNumber(int number)
	{
		var that = base.init();
		if (that != null)
		{
			_number = number;
			_isLocked = true;
		}
		return this;
	}
	public void unlock()
	{
		_isLocked = false;
	}
	public void startGameFromHere()
	{
	}
}
