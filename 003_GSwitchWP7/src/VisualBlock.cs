/// <summary>
/// Holds the display settings for one visual block: screen position and size, a sprite frame, an
/// animation id and Animation object, depth, separate x and y scale, a tag, and tint, visibility
/// and managed flags. All are plain get/set properties with no checks. init turns tinting and
/// visibility on and sets the tag to 0. Other fields keep their C# defaults, so scaleX and scaleY
/// start at 0 and managed starts as false. dealloc only calls the base.
/// </summary>
public class VisualBlock : NSObject
{
	CCSpriteFrame _frame;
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
	CGPoint _screenPosition;
	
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
	CGSize _screenSize;
	
	public CCSpriteFrame spriteFrame
	{
		get
		{
			return _frame;
		}
		set
		{
			_frame = value;
		}
	}
	
	public string animId
	{
		get
		{
			return _animId;
		}
		set
		{
			_animId = value;
		}
	}
	string _animId;
	
	public int depth
	{
		get
		{
			return _depth;
		}
		set
		{
			_depth = value;
		}
	}
	int _depth;
	
	public Animation anim
	{
		get
		{
			return _anim;
		}
		set
		{
			_anim = value;
		}
	}
	Animation _anim;
	
	public float scaleX
	{
		get
		{
			return _scaleX;
		}
		set
		{
			_scaleX = value;
		}
	}
	float _scaleX;
	
	public float scaleY
	{
		get
		{
			return _scaleY;
		}
		set
		{
			_scaleY = value;
		}
	}
	float _scaleY;
	
	public bool allowTint
	{
		get
		{
			return _allowTint;
		}
		set
		{
			_allowTint = value;
		}
	}
	bool _allowTint;
	
	public int tag
	{
		get
		{
			return _tag;
		}
		set
		{
			_tag = value;
		}
	}
	int _tag;
	
	public bool visible
	{
		get
		{
			return _visible;
		}
		set
		{
			_visible = value;
		}
	}
	bool _visible;
	
	public bool managed
	{
		get
		{
			return _managed;
		}
		set
		{
			_managed = value;
		}
	}
	bool _managed;
	
	public override object init()
	{
		if(base.init() != null)
		{
			_allowTint = true;
			_tag = 0;
			_visible = true;
		}
		return this;
	}
	public override void dealloc()
	{
		base.dealloc();
	}
};
