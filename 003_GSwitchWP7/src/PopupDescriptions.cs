using System;
using Microsoft.Xna.Framework.Graphics;

public class ContentDescription : NSObject
{
	internal CGSize _minSize;

	protected CGPoint _offset;

	protected ccColor3B _normalColor;

	protected ccColor3B _highlightColor;

	public CGSize minSize
	{
		get { return (_minSize); }
	}

	public ccColor3B highlightColor
	{
		set { _highlightColor = value; }
		get { return (_highlightColor); }
	}

	public ccColor3B normalColor
	{
		set { _normalColor = value; }
		get { return (_normalColor); }
	}

	public virtual object initFromData(NSDictionary data)
	{
		if (init() != null)
		{
			_offset = CGPoint.Zero;
			object obj = data.objectForKey("offsetX");
			if (obj != null)
			{
				_offset.x = ((NSNumber)obj).floatValue() * global.CONVERSION_FACTOR;
			}
			obj = data.objectForKey("offsetY");
			if (obj != null)
			{
				_offset.y = ((NSNumber)obj).floatValue() * global.CONVERSION_FACTOR;
			}
			_normalColor = global.NORMAL_COLOR;
			_highlightColor = global.HIGHLIGHT_COLOR;
		}
		return this;
	}

	public static ContentDescription factoryAllocFullName(string fullName, NSDictionary data)
	{
		Type type = NSObject.NSClassFromString(fullName);
		if (type == null)
		{
			return null;
		}
		return (ContentDescription)((ContentDescription)ObjectRTTID.alloc(type)).initFromData(data);
	}

	public static ContentDescription factoryAllocWithData(NSDictionary data)
	{
		string text = (string)data.objectForKey("content");
		if (text != null)
		{
			return factoryAllocFullName(NSString.stringWithFormat("Content%@Description", text), data);
		}
		return null;
	}

	public virtual CCNode renderTo(CGRect rect, CCNode node)
	{
		NSObject.NSAssert(false, "cannot call RenderTo method");
		return null;
	}

	public virtual CCNode renderTo(CGRect rect, CCNode node, CGSize size)
	{
		CCNode cCNode = renderTo(rect, node);
		cCNode.scaleX = size.width / cCNode.contentSize.width;
		cCNode.scaleY = size.height / cCNode.contentSize.height;
		return cCNode;
	}

	public void add(CCNode node, CCNode parent, CGRect rect)
	{
		node.anchorPoint = new CGPoint(0.5f, 0.5f);
		node.position = new CGPoint((int)(rect.origin.x + 0.5f + _offset.x + rect.size.width * 0.5f), (int)(rect.origin.y + _offset.y - rect.size.height * 0.5f));
		parent.addChild(node);
	}

	public virtual void setSelected(CCNode toChange, bool isSelected)
	{
		if (isSelected)
		{
			setColor(toChange, _highlightColor);
		}
		else
		{
			setColor(toChange, _normalColor);
		}
	}

	public virtual void setColor(CCNode toChange, ccColor3B color)
	{
	}

	public void mergeMinSizeAndOffset()
	{
		_minSize.width += StdC.fabsf(_offset.x) * 2f;
		_minSize.height += StdC.fabsf(_offset.y) * 2f;
	}
}
public class ContentTextDescription : ContentDescription
{
	protected string _text;

	public bool readText(NSDictionary data)
	{
		object obj = data.objectForKey("text");
		if (obj != null)
		{
			_text = ((string)obj).retain();
			_text = NSObject.NSLocalizedString(_text, "Popup data");
			return true;
		}
		obj = data.objectForKey("multiline");
		NSArray nSArray = (NSArray)obj;
		_text = null;
		foreach (string item in nSArray)
		{
			if (_text == null)
			{
				_text = item;
			}
			else if (item == "")
			{
				_text = NSString.stringWithFormat("%@\n\n", _text);
			}
			else if (_text.Length == 0 || _text.EndsWith("\n") || _text.EndsWith(" ") || item.StartsWith(" "))
			{
				_text = NSString.stringWithFormat("%@%@", _text, item);
			}
			else
			{
				_text = NSString.stringWithFormat("%@ %@", _text, item);
			}
		}
		_text = NSObject.NSLocalizedString(_text.Trim(), "Popup data");
		_text.retain();
		return true;
	}

	public override void dealloc()
	{
		_text.release();
		base.dealloc();
	}
}
public class ContentTTTextDescription : ContentTextDescription
{
	private string _font;

	private float _fontSize;

	private CGSize _originalMinSize;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			if (!readText(data))
			{
				return null;
			}
			string text = (string)data.objectForKey("font");
			object obj = data.objectForKey("fontSize");
			if (text == null || obj == null)
			{
				return null;
			}
			_font = text.retain();
			_fontSize = ((NSNumber)obj).floatValue() * global.CONVERSION_FACTOR;
			_minSize = _text.sizeWithFont(UIFont.fontWithName(_font, _fontSize));
			_originalMinSize = _minSize;
			mergeMinSizeAndOffset();
		}
		return this;
	}

	public override void dealloc()
	{
		_font.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		CCLabel cCLabel = CCLabel.labelWithString(_text, _originalMinSize, 0, _font, _fontSize);
		add(cCLabel, node, rect);
		cCLabel.color = _normalColor;
		return cCLabel;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCLabel cCLabel = (CCLabel)toChange;
		cCLabel.color = color;
	}
}
public class ContentBitmapFontTextDescription : ContentTextDescription
{
	private string _font;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			if (!readText(data))
			{
				return null;
			}
			object obj = data.objectForKey("font");
			if (obj == null)
			{
				return null;
			}
			_font = Manager.sharedManager().bundle.pathForResource((string)obj, "fnt").retain();
			CCBitmapFontAtlas cCBitmapFontAtlas = CCBitmapFontAtlas.bitmapFontAtlasWithString(_text, _font);
			_minSize = cCBitmapFontAtlas.contentSize;
			mergeMinSizeAndOffset();
		}
		return this;
	}

	public override void dealloc()
	{
		_font.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		CCBitmapFontAtlas cCBitmapFontAtlas = CCBitmapFontAtlas.bitmapFontAtlasWithString(_text, _font);
		add(cCBitmapFontAtlas, node, rect);
		cCBitmapFontAtlas.color = _normalColor;
		return cCBitmapFontAtlas;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCBitmapFontAtlas cCBitmapFontAtlas = (CCBitmapFontAtlas)toChange;
		cCBitmapFontAtlas.color = color;
	}
}
public class ContentSpriteDescription : ContentDescription
{
	private string _image;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			string text = (string)data.objectForKey("image");
			if (text == null)
			{
				return null;
			}
			string text2 = Manager.sharedManager().bundle.pathForResource(text, "png");
			_image = text2.retain();
			CCTexture2D cCTexture2D = CCTextureCache.sharedTextureCache().addImage(text2);
			_minSize = cCTexture2D.contentSize;
			mergeMinSizeAndOffset();
			_normalColor = new ccColor3B(byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
		return this;
	}

	public override void dealloc()
	{
		_image.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		CCSprite cCSprite = CCSprite.spriteWithFile(_image);
		add(cCSprite, node, rect);
		cCSprite.color = _normalColor;
		return cCSprite;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCSprite cCSprite = (CCSprite)toChange;
		cCSprite.color = color;
	}
}
public class ContentSpriteFrameDescription : ContentDescription
{
	private string _frameName;

	private CCSpriteFrame _frame;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			string text = (string)data.objectForKey("frame");
			if (text == null)
			{
				return null;
			}
			_frameName = text.retain();
			_frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(_frameName).retain();
			NSObject.NSAssert(_frame, "Could not find sprite frame");
			_minSize = _frame.rect.size;
			mergeMinSizeAndOffset();
			_normalColor = new ccColor3B(byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
		return this;
	}

	public override void dealloc()
	{
		_frameName.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		CCSprite cCSprite = CCSprite.spriteWithSpriteFrame(_frame);
		add(cCSprite, node, rect);
		cCSprite.color = _normalColor;
		return cCSprite;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCSprite cCSprite = (CCSprite)toChange;
		cCSprite.color = color;
	}
}
public class ContentFramedSpriteDescription : ContentDescription
{
	private string _framedSprite;

	private CGSize _size;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			string text = (string)data.objectForKey("framedSprite");
			if (text == null)
			{
				return null;
			}
			_framedSprite = text.retain();
			object obj = data.objectForKey("height");
			object obj2 = data.objectForKey("width");
			_size.height = ((NSNumber)obj).floatValue() * global.CONVERSION_FACTOR;
			_size.width = ((NSNumber)obj2).floatValue() * global.CONVERSION_FACTOR;
			FramedSprite framedSprite = FramedSpriteCache.framedSpriteWithName(_framedSprite);
			_minSize = framedSprite.requestSize(_size, kFramedSpriteRoundPreference.kFramedSpriteRoundUpward);
			mergeMinSizeAndOffset();
			_normalColor = new ccColor3B(byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
		return this;
	}

	public override void dealloc()
	{
		_framedSprite.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		FramedSprite framedSprite = FramedSpriteCache.framedSpriteWithName(_framedSprite);
		framedSprite.anchorPoint = new CGPoint(0.5f, 0.5f);
		framedSprite.requestSize(_size, kFramedSpriteRoundPreference.kFramedSpriteRoundUpward);
		add(framedSprite, node, rect);
		framedSprite.color = _normalColor;
		return framedSprite;
	}

	public override CCNode renderTo(CGRect rect, CCNode node, CGSize size)
	{
		FramedSprite framedSprite = FramedSpriteCache.framedSpriteWithName(_framedSprite);
		framedSprite.anchorPoint = new CGPoint(0.5f, 0.5f);
		framedSprite.requestSize(size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
		add(framedSprite, node, rect);
		framedSprite.color = _normalColor;
		return framedSprite;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		FramedSprite framedSprite = (FramedSprite)toChange;
		framedSprite.color = color;
	}
}
public class PopupSectionDescription : NSObject
{
	protected float _minHeight;

	protected float _height;

	protected CGSize _size;

	public float height
	{
		get { return (_height); }
	}

	public CGSize size
	{
		get { return (_size); }
	}

	public virtual object initFromData(NSDictionary data)
	{
		if ((PopupSectionDescription)init() != null)
		{
			object obj = data.objectForKey("minHeight");
			if (obj != null)
			{
				_minHeight = ((NSNumber)obj).floatValue() * global.CONVERSION_FACTOR;
			}
			else
			{
				_minHeight = 0f;
			}
			_height = _minHeight;
			_size.height = _height;
		}
		return this;
	}

	public virtual CCNode renderTo(CGRect rect, CCNode node)
	{
		NSObject.NSAssert(false, "cannot call RenderTo method");
		return null;
	}

	public CCNode renderContent(ContentDescription content, CGRect rect, CCNode node)
	{
		return content.renderTo(rect, node);
	}

	public CCNode renderContent(ContentDescription content, CGRect rect, CCNode node, CGSize size)
	{
		return content.renderTo(rect, node, size);
	}
}
public class PopupTitleDescription : PopupSectionDescription
{
	private ContentDescription _front;

	private ContentDescription _back;

	private CGPoint _topLeftBorder;

	private CGPoint _bottomRightBorder;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			_front = ContentDescription.factoryAllocWithData((NSDictionary)data.objectForKey("front"));
			_back = ContentDescription.factoryAllocWithData((NSDictionary)data.objectForKey("back"));
			_topLeftBorder.x = ((NSNumber)data.objectForKey("borderLeft")).floatValue() * global.CONVERSION_FACTOR;
			_topLeftBorder.y = ((NSNumber)data.objectForKey("borderTop")).floatValue() * global.CONVERSION_FACTOR;
			_bottomRightBorder.x = ((NSNumber)data.objectForKey("borderRight")).floatValue() * global.CONVERSION_FACTOR;
			_bottomRightBorder.y = ((NSNumber)data.objectForKey("borderBottom")).floatValue() * global.CONVERSION_FACTOR;
			_height = StdC.fmaxf(_height, _topLeftBorder.y + _front.minSize.height + _bottomRightBorder.y);
			_height = StdC.fmaxf(_height, _back.minSize.height);
			_size.height = _height;
			_size.width = StdC.fmaxf(_back.minSize.width, _topLeftBorder.x + _front.minSize.width + _bottomRightBorder.x);
		}
		return this;
	}

	public override void dealloc()
	{
		_front.release();
		_back.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		CGSize minSize = _back.minSize;
		CGSize cGSize = new CGSize(_topLeftBorder.x + _front.minSize.width + _bottomRightBorder.x, _topLeftBorder.y + _front.minSize.height + _bottomRightBorder.y);
		if (minSize.width < cGSize.width)
		{
			minSize.width = cGSize.width;
		}
		if (minSize.height < cGSize.height)
		{
			minSize.height = cGSize.height;
		}
		renderContent(_back, rect, node, minSize);
		CCNode result = renderContent(_front, rect, node);
		return result;
	}
}
public class PopupTextDescription : PopupSectionDescription
{
	private ContentDescription _content;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			_content = ContentDescription.factoryAllocWithData(data);
			_content.normalColor = new ccColor3B(byte.MaxValue, byte.MaxValue, byte.MaxValue);
			_height = StdC.fmaxf(_height, _content.minSize.height);
			_size = _content.minSize;
		}
		return this;
	}

	public override void dealloc()
	{
		_content.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		return renderContent(_content, rect, node);
	}
}
public class PopupButtonDescription : PopupSectionDescription
{
	protected SEL _selector;

	protected ContentDescription _highlightContent;

	public SEL selector
	{
		get { return _selector; }
	}

	public static PopupButtonDescription factoryAllocFullName(string fullName, NSDictionary data)
	{
		Type type = NSObject.NSClassFromString(fullName);
		if (type == null)
		{
			return null;
		}
		return (PopupButtonDescription)((PopupButtonDescription)ObjectRTTID.alloc(type)).initFromData(data);
	}

	public static PopupButtonDescription factoryAllocWithData(NSDictionary data)
	{
		string text = (string)data.objectForKey("content");
		if (text != null)
		{
			return factoryAllocFullName(NSString.stringWithFormat("Popup%@Description", text), data);
		}
		return null;
	}

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			_selector = NSObject.NSSelectorFromString((string)data.objectForKey("selector"));
		}
		return this;
	}

	public virtual void setSelected(CCNode toChange, bool isSelected)
	{
		_highlightContent.setSelected(toChange, isSelected);
	}
}
public class PopupDualButtonDescription : PopupButtonDescription
{
	private const int DUAL_BUTTON_BACK_ON_TAG = 0;

	private const int DUAL_BUTTON_BACK_TAG = 1;

	private const int DUAL_BUTTON_FRONT_TAG = 2;

	private ContentDescription _back_on;

	private ContentDescription _back;

	private ContentDescription _front;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			NSDictionary nSDictionary = (NSDictionary)data.objectForKey("back");
			NSObject.NSAssert(nSDictionary, "Dual button must have a representation for the back");
			NSDictionary nSDictionary2 = (NSDictionary)nSDictionary.objectForKey("normal");
			NSObject.NSAssert(nSDictionary2, "Dual button must have at leat a normal representation");
			_back = ContentDescription.factoryAllocWithData(nSDictionary2);
			NSDictionary nSDictionary3 = (NSDictionary)nSDictionary.objectForKey("on");
			if (nSDictionary3 != null)
			{
				_back_on = ContentDescription.factoryAllocWithData(nSDictionary3);
			}
			else
			{
				_back_on = ContentDescription.factoryAllocWithData(nSDictionary2);
			}
			_front = ContentDescription.factoryAllocWithData((NSDictionary)data.objectForKey("front"));
			_highlightContent = _front;
			ContentFramedSpriteDescription contentFramedSpriteDescription = _back as ContentFramedSpriteDescription;
			if (contentFramedSpriteDescription != null)
			{
				float num = _front.minSize.width + 50f;
				if (contentFramedSpriteDescription._minSize.width < num)
				{
					contentFramedSpriteDescription._minSize = new CGSize(num, contentFramedSpriteDescription._minSize.height);
					contentFramedSpriteDescription.mergeMinSizeAndOffset();
				}
			}
			_height = StdC.fmaxf(_height, _back.minSize.height);
			_height = StdC.fmaxf(_height, _front.minSize.height);
			_size.height = _height;
			_size.width = StdC.fmaxf(_back.minSize.width, _front.minSize.width);
		}
		return this;
	}

	public override void dealloc()
	{
		_front.release();
		_back.release();
		_back_on.release();
		base.dealloc();
	}

	public override CCNode renderTo(CGRect rect, CCNode node)
	{
		CCNode cCNode = CCNode.node();
		node.addChild(cCNode);
		CGPoint cGPoint = Utils.transformToPixelPosition(rect.origin, _back.minSize);
		cCNode.position = cGPoint;
		rect.origin = CGPoint.Zero;
		CCNode cCNode2 = renderContent(_back_on, rect, cCNode, _back.minSize);
		cCNode2.visible = false;
		cCNode2.tag = 0;
		CCNode cCNode3 = renderContent(_back, rect, cCNode, _back.minSize);
		cCNode3.visible = true;
		cCNode3.tag = 1;
		CCNode cCNode4 = renderContent(_front, rect, cCNode);
		cCNode4.tag = 2;
		return cCNode;
	}

	public override void setSelected(CCNode toChange, bool isSelected)
	{
		base.setSelected(toChange.getChildByTag(2), isSelected);
		CCNode childByTag = toChange.getChildByTag(0);
		CCNode childByTag2 = toChange.getChildByTag(1);
		childByTag.visible = isSelected;
		childByTag2.visible = !isSelected;
	}
}
