/// <summary>
/// Describes an entity placed on screen: a position, a type string, a name, a parameter dictionary
/// and an optional name suffix. The three-argument initWithPosition delegates with an empty name.
/// The four-argument one retains the name, copies the parameters into a new dictionary and clears
/// nameSuffix. overridePosition releases the current type and parameters, then reruns that
/// initialization with the existing name, which replaces position, type and parameters and clears
/// nameSuffix again.
/// </summary>
public class EntityInfo : NSObject
{
	CGPoint _screenPosition;
	
	public CGPoint screenPosition { get { return _screenPosition; } set { _screenPosition = value; } }
	
	string _type;
	
	public string entityType { get { return _type; } }
	
	public string name { get { return _name; } }
	
	public NSDictionary parameters { get { return _parameters; } }
	NSDictionary _parameters;
	
	string _name;
	string _nameSuffix;
	
	public string nameSuffix { get { return _nameSuffix; } set { _nameSuffix = value; } }
	
	public void overridePosition(CGPoint position, string type, NSDictionary parameters)
	{
		_type.release();
		_parameters.release();
		initWithPosition(position, type, _name, parameters);
	}
	
	public virtual object initWithPosition(CGPoint position, string type, string name, NSDictionary parameters)
	{
		if(init() != null) {
			_screenPosition = position;
			_type = type;
			_name = name.retain();
			_parameters = new NSDictionary().initWithDictionary(parameters);
			nameSuffix = null;
		}
		return this;
	}
	
	public virtual object initWithPosition(CGPoint position, string type, NSDictionary parameters)
	{
		if (init() != null)
		{
			initWithPosition(position, type, "", parameters);
		}
		return this;
	}
	
	public override void dealloc()
	{
		_type.release();
		_parameters.release();
		_name.release();
		nameSuffix = null;
		base.dealloc();
	}
};
