/*
 * Holds one tutorial step's text, animation dictionary, frame size and position. initWithText sets
 * them once, and the class exposes them only through getter-only properties.
 */
using System;

public class TutorialInfo : NSObject
{
	const int SECOND_LAYER_DEPTH = 2;

	private String _text;
	public String text
	{
		get
		{
			return _text;
		}
	}

	private NSDictionary _animInfo;
	public NSDictionary animInfo
	{
		get
		{
			return _animInfo;
		}
	}

	private CGPoint _pos;
	public CGPoint pos
	{
		get
		{
			return _pos;
		}
	}

	private CGSize _size;
	public CGSize size
	{
		get
		{
			return _size;
		}
	}

	public virtual object initWithText(String text, NSDictionary animInfo, CGSize size, CGPoint pos)
	{
		
		if (base.init() != null)
		{
			_text = text;
			// Text and animInfo are both retained here, and the releases in dealloc balance them.
			_text.retain();
			_animInfo = animInfo;
			_animInfo.retain();
			_pos = pos;
			_size = size;
		}

		return this;
	}

	public override void dealloc()
	{
		_text.release();
		_animInfo.release();
		base.dealloc();
	}
}
