/*
 * Full-screen touch layer over a mostly opaque black backdrop that turns cocos2d touch callbacks
 * into a single emulated XNA touch point with id 1. The began, moved and ended callbacks each
 * rebuild that point with mirrored coordinates and flag that fresh input has arrived. Derived
 * classes poll GetTouchPanelState, which returns the point as a one-element TouchCollection, or an
 * empty collection once a released touch has been reported.
 */
using System.Collections.Generic;
using cocos2d;
using XboxLiveWP7Sample;

public class XboxLiveScreen : CCXnaLayer
{
	protected List<Button> buttonList = new List<Button>();
	Microsoft.Xna.Framework.Input.Touch.TouchLocation mouseTouch = new Microsoft.Xna.Framework.Input.Touch.TouchLocation(1, 
	                                                                                                                   Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Invalid,
	                                                                                                                   Microsoft.Xna.Framework.Vector2.Zero);
	protected Microsoft.Xna.Framework.Input.Touch.TouchLocation? curMouseTouch = null;
	bool hasHadUpdate = false;
	
	public override object init()
	{
		if (base.init() != null)
		{
			this.isTouchEnabled = true;
			
			CCColorLayer layerBlack = CCColorLayer.layerWithColor(new ccColor4B(0, 0, 0, 224));
			this.addChild(layerBlack, -10);
		}
		return this;
	}

	public override void registerWithTouchDispatcher()
	{
		// Registers ahead of almost every other targeted delegate and swallows the touches it
		// claims, so layers below do not receive them.
		CCTouchDispatcher.sharedDispatcher().addTargetedDelegate(this, int.MinValue + 1, true);
	}
	
	public void backButtonClick()
	{
		// Detaches the layer only if it is still attached.
		if (parent != null) parent.removeChild(this, true);
	}
	
	private void UpdateMouseTouch(Microsoft.Xna.Framework.Input.Touch.TouchLocationState state, CGPoint newPosition, CGPoint oldPosition)
	{
		Microsoft.Xna.Framework.Vector2 newMousePos = XNAGlue.ViewportToLCD(new Microsoft.Xna.Framework.Vector2(newPosition.x, newPosition.y));
		Microsoft.Xna.Framework.Vector2 oldMousePos = XNAGlue.ViewportToLCD(new Microsoft.Xna.Framework.Vector2(oldPosition.x, oldPosition.y));
		
		// After conversion to LCD space, X is mirrored across 0 to 799, so 100 becomes 699.
		newMousePos.X = 799f - newMousePos.X;
		oldMousePos.X = 799f - oldMousePos.X;
		
		// A fresh press gets no previous state; other events carry the prior state forward as
		// their previous state.
		mouseTouch = new Microsoft.Xna.Framework.Input.Touch.TouchLocation(1, state, newMousePos,
		                                                                   (state == Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Pressed) ?
		                                                                   Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Invalid :
		                                                                   mouseTouch.State,
		                                                                   oldMousePos);
		curMouseTouch = mouseTouch;
		
		// Marks that new input has arrived since the last GetTouchPanelState poll.
		hasHadUpdate = true;
	}
	
	private void ClearMouseMove()
	{
		if (!curMouseTouch.HasValue)
			return;
		
		// With no new input, a released touch is dropped after being reported once, while a held
		// touch is repeated at its last position and state, without previous data.
		if (curMouseTouch.Value.State == Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Released)
		{
			curMouseTouch = null;
		}
		else
		{
			curMouseTouch = new Microsoft.Xna.Framework.Input.Touch.TouchLocation(
				1, mouseTouch.State, mouseTouch.Position);
		}
	}

	protected Microsoft.Xna.Framework.Input.Touch.TouchCollection GetTouchPanelState()
	{
		// ClearMouseMove runs only when no touch event has arrived since the last poll.
		if (!hasHadUpdate)
			ClearMouseMove();
		
		Microsoft.Xna.Framework.Input.Touch.TouchCollection local_touchPanelState = curMouseTouch.HasValue ?
			new Microsoft.Xna.Framework.Input.Touch.TouchCollection(new Microsoft.Xna.Framework.Input.Touch.TouchLocation[]{curMouseTouch.Value}) :
		        default(Microsoft.Xna.Framework.Input.Touch.TouchCollection);
		
		// Resetting the flag lets the next poll without new touch events age the stored touch.
		hasHadUpdate = false;

		return local_touchPanelState;
	}

	public override bool ccTouchBegan(UITouch touch, UIEvent event_)
	{
		UpdateMouseTouch(Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Pressed, touch.locationInView(null), touch.previousLocationInView(null));
		// Returning true claims the touch, so the moved and ended callbacks follow for it.
		return true;
	}
	
	public override void ccTouchMoved(UITouch touch, UIEvent event_)
	{
		UpdateMouseTouch(Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Moved, touch.locationInView(null), touch.previousLocationInView(null));
	}

	public override void ccTouchEnded(UITouch touch, UIEvent event_) 
	{
		UpdateMouseTouch(Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Released, touch.locationInView(null), touch.previousLocationInView(null));
	}
}
