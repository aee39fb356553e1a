/// <summary>
/// Button built from two framed sprites and an optional text sprite, driven by a
/// CallbackButtonMenuItem it creates but does not add as a child. The item's click reaches
/// framedSpriteButtonClicked, which performs the caller's selector with the item. Both select and
/// unselect reach framedSpriteButtonSelected, which swaps frame visibility and text colour
/// according to isSelected. setContentSize takes the larger of each frame's closest allowed size
/// and gives the item a hit rect of that size centred on the node's current position, so position
/// must be set first. setText retains the new text, widens CCLabel buttons to fit, and draws the
/// text above the frames; disabling dims it to half colour at opacity 100.
/// </summary>
public class FramedSpriteButton : CCNode 
{
	private FramedSprite _normal;
	private FramedSprite _highlight;
	private ccColor3B _normalTextColor;
	private ccColor3B _highlightTextColor;
	private CallbackButtonMenuItem _menuItem;
	private object _target;
	private SEL _selector;
	private CCSprite _text;
	public CallbackButtonMenuItem menuItem {
		get {
			return _menuItem;
		}
	}

	public ccColor3B normalColor {
		get {
			return _normalTextColor;
		}
	}

	public ccColor3B highlightColor {
		get {
			return _highlightTextColor;
		}
	}

	public CCSprite text {
		get {
			return _text;
		}
	}

	public bool isEnabled {
		get {
			return _menuItem.isEnabled;
		}
		set {
			setIsEnabled (value);
		}
	}
	
	public void setIsEnabled (bool val)
	{
		_menuItem.isEnabled = val;
		
		#region region_236
						if (val) {
							text.setColor (_normalTextColor);
							text.setOpacity (255);
						} else {
							text.setColor (new ccColor3B (_normalTextColor.r * 0.5f, _normalTextColor.g * 0.5f, _normalTextColor.b * 0.5f));
							text.setOpacity (100);
						}
		#endregion
	}
	
	public static FramedSpriteButton framedSpriteButton (string normal, string highlight, NSObject target, SEL selector)
	{
		return (FramedSpriteButton)new FramedSpriteButton ().initSpriteButton (normal, highlight, target, selector).autorelease ();
	}
	
	public virtual object initSpriteButton (string normal, string highlight, NSObject target, SEL selector)
	{
		
		#region region_231
						if (base.init () != null) {
							_normal = FramedSpriteCache.framedSpriteWithName (normal);
							base.addChild (_normal);
							_normal.anchorPoint = new CGPoint (0.5f, 0.5f);
							_highlight = FramedSpriteCache.framedSpriteWithName (highlight);
							base.addChild (_highlight);
							_highlight.anchorPoint = new CGPoint (0.5f, 0.5f);
							_highlight.visible = false;
							_target = target;
							_selector = selector;
							_normalTextColor = new ccColor3B (153, 251, 255);
							_highlightTextColor = new ccColor3B (239, 255, 225);
							_menuItem = (CallbackButtonMenuItem)new CallbackButtonMenuItem ().initWithTarget (this, new SEL ("framedSpriteButtonClicked"), new SEL ("framedSpriteButtonSelected"));
						}
						return this;
		#endregion
	}
	
	public void framedSpriteButtonClicked (CCMenuItem item)
	{
		_target.performSelector (_selector, item);
	}
	
	public void framedSpriteButtonSelected (CallbackButtonMenuItem item)
	{
		
		#region region_235
						if (item.isSelected) {
							_normal.visible = false;
							_highlight.visible = true;
							
							#region region_238
										if (text != null) {
											text.setColor (_highlightTextColor);
										}
							#endregion
						} else {
							_normal.visible = true;
							_highlight.visible = false;
							
							#region region_239
										if (text != null) {
											text.setColor (_normalTextColor);
										}
							#endregion
						}
		#endregion
	}
	
	public override void dealloc ()
	{
		_menuItem.release ();
		_text.release ();
		base.dealloc ();
	}
	
	public override void setContentSize (CGSize size)
	{
		var normalSize = _normal.requestSize (size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
		var highlightSize = _highlight.requestSize (size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
		var newSize = new CGSize (StdC.fmaxf (normalSize.width, highlightSize.width), StdC.fmaxf (normalSize.height, highlightSize.height));
		var screenOrigin = NSObject.ccpAdd (base.position, new CGPoint (-newSize.width * 0.5f, -newSize.height * 0.5f));
		_menuItem.setRect (screenOrigin, newSize);
		base.setContentSize (newSize);
	}
	
	public void setText (CCSprite text, CGPoint offset)
	{
		
		#region region_241
						if (_text != null) {
							removeChild (this.text, true);
							_text.release ();
						}
						
						#region region_250
									if (text is CCLabel) {
										var newText = (CCLabel)text;
										contentSize = Utils.AdjustFramedButtonWidth (contentSize, newText);
									}
						#endregion
		#endregion
		#region region_242
						_text = text;
						_text.retain ();
						_text.position = CGPoint.Zero;
						_text.anchorPoint = new CGPoint (0.5f, 0.5f);
						base.addChild (text, 1);
						var color = _menuItem.isSelected ? _highlightTextColor : _normalTextColor;
						this.text.setColor (color);
		#endregion
	}
}
