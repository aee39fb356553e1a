/*
 * Mutable int and float boxes whose value can be changed in place, and which can be copied,
 * compared and hashed like numbers. A copy is a new, separately initialised box with the same
 * value. isEqual also accepts an NSNumber and compares against its int or float value.
 */
using cocos2d;

public class MutableInt : NSObject, NSCopying
{
	private int _value;
	public int value { get {return _value;} set {_value = value;} }

	public override object init()
	{
		if (base.init() != null)
		{
			_value = 0;
		}
		return this;
	}
	
	public override object copyWithZone(NSZone zone)
	{
		// The zone argument is not used; the copy is an independent box, so changing one later
		// leaves the other as it was.
		MutableInt number = (MutableInt)new MutableInt().init();
		number.value = _value;
		return number;
	}
	
	public override bool isEqual(object obj2)
	{
		// allow check with a number
		if (obj2 is NSNumber)
			return ((NSNumber)obj2).intValue() == _value;
		else if (!obj2.isKindOfClass(typeof(MutableInt)))
			return false;
		MutableInt num2 = (MutableInt)obj2;
		return _value == num2.value;
	}
	
	public uint hash()
	{
		// The hash is the value itself, so equal ints always share a hash; 5 hashes to 5.
		return (uint)_value;
	}
	
	// for easy coding
	public object replaceValue(int newValue)
	{
		value = newValue;
		// Returning the box lets one expression both set the value and use the object.
		return this;
	}
}

public class MutableFloat : NSObject, NSCopying
{
	private float _value;
	public float value { get {return _value;} set {_value = value;} }
	public override object init()
	{
		if (base.init() != null)
		{
			_value = 0f;
		}
		return this;
	}
	
	public override object copyWithZone(NSZone zone)
	{
		MutableFloat number = (MutableFloat)new MutableFloat().init();
		number.value = _value;
		return number;
	}
	
	public override bool isEqual(object obj2)
	{
		// allow check with a number
		if (obj2 is NSNumber)
			return ((NSNumber)obj2).floatValue() == _value;
		else if (!obj2.isKindOfClass(typeof(MutableFloat)))
			return false;
		MutableFloat num2 = (MutableFloat)obj2;
		return _value == num2.value;
	}
	
	public uint hash()
	{
		// The cast drops the fraction, so 2.2 and 2.7 both hash to 2; equal floats still share a
		// hash.
		return (uint)_value;
	}
	
	// for easy coding
	public MutableFloat replaceValue(float newValue)
	{
		value = newValue;
		return this;
	}
}
