/*
 * Builds popup layouts from dictionary data. A "content" key picks a ContentDescription subclass
 * by name, such as "Content" + "Sprite" + "Description", and each subclass reads its own keys,
 * measures its minimum size once at init, and later renders nodes into a rectangle. Section
 * descriptions (title, text, buttons) combine content descriptions and add up their own height and
 * size from those minimum sizes, so a caller can lay sections out before drawing. Buttons are
 * found the same way under the "Popup%@Description" pattern. The dual button draws three tagged
 * children and switches between them when selected.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

public class ContentDescription : NSObject
{
	/// <summary>
	/// Smallest size the content needs, padded by twice its offset. It is internal so
	/// PopupDualButtonDescription can widen a framed back.
	/// </summary>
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
			// Missing offset keys leave that axis at 0. Values given in data units are scaled by
			// CONVERSION_FACTOR.
			_offset = CGPoint.Zero;
			object offset = data.objectForKey("offsetX");
			if (offset != null)
			{
				_offset.x = ((NSNumber)offset).floatValue() * global.CONVERSION_FACTOR;
			}
			offset = data.objectForKey("offsetY");
			if (offset != null)
			{
				_offset.y = ((NSNumber)offset).floatValue() * global.CONVERSION_FACTOR;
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
		// Returns null if no class has that name. A subclass's initFromData also returns null when
		// a required key is missing, and that null is passed on to the caller.
		return (ContentDescription)((ContentDescription)ObjectRTTID.alloc(type)).initFromData(data);
	}

	public static ContentDescription factoryAllocWithData(NSDictionary data)
	{
		string content = (string)data.objectForKey("content");
		if (content != null)
		{
			// For example content "BitmapFontText" resolves to ContentBitmapFontTextDescription.
			return factoryAllocFullName(NSString.stringWithFormat("Content%@Description", content), data);
		}
		return null;
	}

	public virtual CCNode renderTo(CGRect rect, CCNode node)
	{
		NSObject.NSAssert(false, "cannot call RenderTo method");
		return null;
	}

	/// <summary>
	/// Stretches the rendered node to the requested size: content 100 wide asked for 150 gives
	/// scaleX 1.5. ContentFramedSpriteDescription overrides this to resize its frame instead of
	/// scaling.
	/// </summary>
	public virtual CCNode renderTo(CGRect rect, CCNode node, CGSize size)
	{
		CCNode rendered = renderTo(rect, node);
		rendered.scaleX = size.width / rendered.contentSize.width;
		rendered.scaleY = size.height / rendered.contentSize.height;
		return rendered;
	}

	public void add(CCNode node, CCNode parent, CGRect rect)
	{
		node.anchorPoint = new CGPoint(0.5f, 0.5f);
		// Treats rect.origin as the top-left corner with y going up, and centres the node in the
		// rect plus the offset. With origin (10,200), size 100x40 and no offset, x = (int)(10.5 +
		// 50) = 60 and y = (int)(200 - 20) = 180. The casts drop fractions.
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

	/// <summary>
	/// Does nothing here, so content types that do not override it ignore selection colours.
	/// </summary>
	public virtual void setColor(CCNode toChange, ccColor3B color)
	{
	}

	public void mergeMinSizeAndOffset()
	{
		// Adds the offset on both sides so content shifted off-centre still fits. Size 100x40 with
		// offset (5,-3) becomes 110x46. Each call pads again.
		_minSize.width += StdC.fabsf(_offset.x) * 2f;
		_minSize.height += StdC.fabsf(_offset.y) * 2f;
	}
}
public class ContentTextDescription : ContentDescription
{
	protected string _text;

	public bool readText(NSDictionary data)
	{
		// A single "text" string is localized as a whole. Otherwise the "multiline" array is
		// joined first and the joined result is localized.
		object value = data.objectForKey("text");
		if (value != null)
		{
			_text = ((string)value).retain();
			_text = NSObject.NSLocalizedString(_text, "Popup data");
			return true;
		}
		value = data.objectForKey("multiline");
		NSArray lines = (NSArray)value;
		_text = null;
		// Lines are joined with one space unless the text already ends in a space or newline or
		// the line starts with a space, and an empty line adds a paragraph break. For example
		// ["Buy", "a shield", "", "now"] becomes "Buy a shield\n\nnow".
		foreach (string item in lines)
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
			string font = (string)data.objectForKey("font");
			object fontSize = data.objectForKey("fontSize");
			if (font == null || fontSize == null)
			{
				return null;
			}
			_font = font.retain();
			_fontSize = ((NSNumber)fontSize).floatValue() * global.CONVERSION_FACTOR;
			// Measures the text with the font to get its size. The unpadded size is kept, so the
			// label is drawn at the text's own size while layout uses the size padded by the
			// offset.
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
		CCLabel label = CCLabel.labelWithString(_text, _originalMinSize, 0, _font, _fontSize);
		add(label, node, rect);
		label.color = _normalColor;
		return label;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCLabel label = (CCLabel)toChange;
		label.color = color;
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
			object font = data.objectForKey("font");
			if (font == null)
			{
				return null;
			}
			_font = Manager.sharedManager().bundle.pathForResource((string)font, "fnt").retain();
			// Builds a temporary label only to measure the text's size.
			CCBitmapFontAtlas label = CCBitmapFontAtlas.bitmapFontAtlasWithString(_text, _font);
			_minSize = label.contentSize;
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
		CCBitmapFontAtlas label = CCBitmapFontAtlas.bitmapFontAtlasWithString(_text, _font);
		add(label, node, rect);
		label.color = _normalColor;
		return label;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCBitmapFontAtlas label = (CCBitmapFontAtlas)toChange;
		label.color = color;
	}
}
public class ContentSpriteDescription : ContentDescription
{
	private string _image;

	public override object initFromData(NSDictionary data)
	{
		if (base.initFromData(data) != null)
		{
			string imageName = (string)data.objectForKey("image");
			if (imageName == null)
			{
				return null;
			}
			string path = Manager.sharedManager().bundle.pathForResource(imageName, "png");
			_image = path.retain();
			// Loads the image into the texture cache at init to read its size; renderTo later
			// builds the sprite from the same path.
			CCTexture2D texture = CCTextureCache.sharedTextureCache().addImage(path);
			_minSize = texture.contentSize;
			mergeMinSizeAndOffset();
			// White is the normal colour, so the sprite shows its texture's own colours until it
			// is selected.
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
		CCSprite sprite = CCSprite.spriteWithFile(_image);
		add(sprite, node, rect);
		sprite.color = _normalColor;
		return sprite;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCSprite sprite = (CCSprite)toChange;
		sprite.color = color;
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
			string frameName = (string)data.objectForKey("frame");
			if (frameName == null)
			{
				return null;
			}
			_frameName = frameName.retain();
			// The frame has to be in the shared sprite frame cache already; the assert catches a
			// name that is not there.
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
		CCSprite sprite = CCSprite.spriteWithSpriteFrame(_frame);
		add(sprite, node, rect);
		sprite.color = _normalColor;
		return sprite;
	}

	public override void setColor(CCNode toChange, ccColor3B color)
	{
		CCSprite sprite = (CCSprite)toChange;
		sprite.color = color;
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
			string framedSpriteName = (string)data.objectForKey("framedSprite");
			if (framedSpriteName == null)
			{
				return null;
			}
			_framedSprite = framedSpriteName.retain();
			object height = data.objectForKey("height");
			object width = data.objectForKey("width");
			// Width and height are read without null checks, so framed sprite entries must carry
			// both.
			_size.height = ((NSNumber)height).floatValue() * global.CONVERSION_FACTOR;
			_size.width = ((NSNumber)width).floatValue() * global.CONVERSION_FACTOR;
			FramedSprite framedSprite = FramedSpriteCache.framedSpriteWithName(_framedSprite);
			// The minimum size is whatever size the framed sprite settles on when rounding upward
			// from the requested size, not the raw width and height.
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
		// Unlike the base version, this resizes the frame to the given size, rounding to the
		// closest size it can make, so the border is not stretched.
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
			object minHeight = data.objectForKey("minHeight");
			if (minHeight != null)
			{
				// minHeight is optional and defaults to 0. Subclasses raise _height from it with
				// fmaxf, so it is a lower bound.
				_minHeight = ((NSNumber)minHeight).floatValue() * global.CONVERSION_FACTOR;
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
			// Height is the largest of minHeight, the front plus top and bottom borders, and the
			// back. Width is the larger of the back and the bordered front.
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
		// The back is stretched to cover the bordered front. A front of 100x30 with borders
		// 10/5/10/5 over an 80x50 back gives a 120x50 back. The front is drawn on top and is the
		// node returned.
		CGSize frontSize = new CGSize(_topLeftBorder.x + _front.minSize.width + _bottomRightBorder.x, _topLeftBorder.y + _front.minSize.height + _bottomRightBorder.y);
		if (minSize.width < frontSize.width)
		{
			minSize.width = frontSize.width;
		}
		if (minSize.height < frontSize.height)
		{
			minSize.height = frontSize.height;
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
			// Text sections are drawn white whatever the content's default colour is, and the
			// section's size is the content's padded minimum size.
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
		string content = (string)data.objectForKey("content");
		if (content != null)
		{
			// For example content "DualButton" resolves to PopupDualButtonDescription.
			return factoryAllocFullName(NSString.stringWithFormat("Popup%@Description", content), data);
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
		// Subclasses must set _highlightContent; it is the content whose colour changes when the
		// button is selected.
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
			NSDictionary back = (NSDictionary)data.objectForKey("back");
			NSObject.NSAssert(back, "Dual button must have a representation for the back");
			NSDictionary backNormal = (NSDictionary)back.objectForKey("normal");
			NSObject.NSAssert(backNormal, "Dual button must have at leat a normal representation");
			_back = ContentDescription.factoryAllocWithData(backNormal);
			// The "on" look is optional. Without it, a second description is built from the normal
			// data, so both backs are separate objects to render and release.
			NSDictionary backOn = (NSDictionary)back.objectForKey("on");
			if (backOn != null)
			{
				_back_on = ContentDescription.factoryAllocWithData(backOn);
			}
			else
			{
				_back_on = ContentDescription.factoryAllocWithData(backNormal);
			}
			_front = ContentDescription.factoryAllocWithData((NSDictionary)data.objectForKey("front"));
			_highlightContent = _front;
			ContentFramedSpriteDescription contentFramedSpriteDescription = _back as ContentFramedSpriteDescription;
			if (contentFramedSpriteDescription != null)
			{
				// A framed back narrower than the front plus 50 is widened to that width, then
				// padded again for its offset. A 120 wide front forces at least 170.
				float minWidth = _front.minSize.width + 50f;
				if (contentFramedSpriteDescription._minSize.width < minWidth)
				{
					contentFramedSpriteDescription._minSize = new CGSize(minWidth, contentFramedSpriteDescription._minSize.height);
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
		CCNode container = CCNode.node();
		node.addChild(container);
		CGPoint position = Utils.transformToPixelPosition(rect.origin, _back.minSize);
		container.position = position;
		// Children are placed relative to the container, which has already been moved into
		// position, so the rect origin is reset to zero.
		rect.origin = CGPoint.Zero;
		// Both backs are drawn at the normal back's size, so switching between them does not
		// change the button's size. The tags 0, 1 and 2 match the DUAL_BUTTON constants.
		CCNode backOn = renderContent(_back_on, rect, container, _back.minSize);
		backOn.visible = false;
		backOn.tag = 0;
		CCNode back = renderContent(_back, rect, container, _back.minSize);
		back.visible = true;
		back.tag = 1;
		CCNode front = renderContent(_front, rect, container);
		front.tag = 2;
		return container;
	}

	public override void setSelected(CCNode toChange, bool isSelected)
	{
		// toChange must be the container returned by renderTo. The front is recoloured through its
		// tag, and the "on" back replaces the normal back while selected.
		base.setSelected(toChange.getChildByTag(2), isSelected);
		CCNode backOn = toChange.getChildByTag(0);
		CCNode back = toChange.getChildByTag(1);
		backOn.visible = isSelected;
		back.visible = !isSelected;
	}
}
