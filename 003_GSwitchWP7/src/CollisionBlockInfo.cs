/// <summary>
/// Holds the data for one collision block: a position and size, a separate screen position and
/// size, a speed and an object type. All of these are plain get/set properties with no logic or
/// checks.
/// </summary>
public class CollisionBlockInfo : NSObject
{
	CGPoint _position;
	
	public CGPoint position { get { return _position; } set { _position = value; } }
	
	CGSize _size;
	
	public CGSize size { get { return _size; } set { _size = value; } }
	
	CGPoint _screenPosition;
	public CGPoint screenPosition
	{
		get
		{
			return _screenPosition;
		}
		set
		{
			_screenPosition = value;
		}
	}
	
	CGSize _screenSize;
	public CGSize screenSize
	{
		get
		{
			return _screenSize;
		}
		set
		{
			_screenSize = value;
		}
	}
	
	float _speed;
	
	public float speed { get { return _speed; } set { _speed = value; } }
	
	EObjectType _objectType;
	public EObjectType objectType { get { return _objectType; } set { _objectType = value; } }
};
