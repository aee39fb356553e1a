/// <summary>
/// Menu item that forwards touches to a target through selectors. initWithTarget makes its own
/// click the base action and stores the target and both selectors. click plays a sound and then
/// performs the click selector with this item, while selected and unselected both perform the same
/// select selector, so the target must read isSelected to tell them apart. When customEnable is
/// false, activate, selected and unselected do nothing. The hit rect comes from setRect, which
/// takes a screen bottom-left and a size: in an 800x480 window, bl (0,0) and size (100,50) give
/// position (-400,-190) and rect (0,50,100,-50), which draw outlines when drawArea is set.
/// </summary>
public class CallbackButtonMenuItem : CCMenuItem 
{
	private CGRect _rect;
	private SEL _selectSelector;
	private bool _customEnable;
	private bool _drawArea;
	
	private object _cbTarget;
	private SEL _cbSelector;

	public bool drawArea {
		get {
			return _drawArea;
		}
		set {
			_drawArea = value;
		}
	}

	public bool customEnable	 {
		get {
			return _customEnable;
		}
		set {
			setCustomEnable (value);
		}
	}
	
	public void setCustomEnable (bool val)
	{
		_customEnable = val;
	}

	
	public static CallbackButtonMenuItem CallbackButtonMenuItemWithTarget (object target, SEL clickSelector, SEL selectSelector)
	{
		return callbackButtonMenuItemWithTarget (target, clickSelector, selectSelector);
	}
	
	public static CallbackButtonMenuItem callbackButtonMenuItemWithTarget (object target, SEL clickSelector, SEL selectSelector)
	{
		return (CallbackButtonMenuItem)new CallbackButtonMenuItem ().initWithTarget (target, clickSelector, selectSelector).autorelease ();
	}
	
	public virtual object initWithTarget (object target, SEL clickSelector, SEL selectSelector)
	{
		
		#region region_7
						if (base.initWithTarget (this, new SEL ("click")) != null) {
							_cbTarget = target;
							_cbSelector = clickSelector;
							_selectSelector = selectSelector;
							_customEnable = true;
							_drawArea = false;
						}
						return this;
		#endregion
	}
	
	public override CGRect rect ()
	{
		return _rect;
	}
	
	public override void activate ()
	{
		
		#region region_11
						if (_customEnable) {
							base.activate ();
						}
		#endregion
	}
	
	public override void selected ()
	{
		
		#region region_13
						if (_customEnable) {
							base.selected ();
							_cbTarget.performSelector (_selectSelector, this);
						}
		#endregion
	}
	
	public override void unselected ()
	{
		
		#region region_15
						if (_customEnable) {
							base.unselected ();
							_cbTarget.performSelector (_selectSelector, this);
						}
		#endregion
	}
	
	public virtual void click (CCMenuItem item)
	{
		SoundManager.sharedManager ().playSound ("gs_click.mp3");
		_cbTarget.performSelector (_cbSelector, this);
	}
	
	public void setRect (CGPoint bl, CGSize size)
	{
		var screenSize = CCDirector.sharedDirector ().winSize ();
		screenSize.width *= 0.5f;
		screenSize.height *= 0.5f;
		base.position = NSObject.ccpSub (new CGPoint (bl.x, bl.y + size.height), new CGPoint (screenSize.width, screenSize.height));
		_rect = new CGRect (0, CGPoint.Zero.y + size.height, size.width, -size.height);
	}
	
	public void setTopLeft (CGPoint tl, CGSize size)
	{
		this.setRect (new CGPoint (tl.x, tl.y - size.height), size);
	}
	
	public override void draw ()
	{
		
		#region region_10
						if (_drawArea) {
							var screen_correction = ((float)(0));
							var vertices = new CGPoint[] {new CGPoint (_rect.origin.x, -_rect.origin.y - screen_correction), new CGPoint (_rect.origin.x, -_rect.origin.y - _rect.size.height - screen_correction), new CGPoint (_rect.origin.x + _rect.size.width, -_rect.origin.y - _rect.size.height - screen_correction), new CGPoint (_rect.origin.x + _rect.size.width, -_rect.origin.y - screen_correction)};
							NSObject.glColor4ub (255, 255, 255, 150);
							NSObject.ccDrawPoly (vertices, 4, true);
						}
		#endregion
	}
}
