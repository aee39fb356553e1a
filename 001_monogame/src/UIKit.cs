// UIKit types of the glue: orientations, touches and the delegate interfaces.

// Values as cocos2d's ccDeviceOrientation, which is cast to this type.
public enum UIInterfaceOrientation
{
	/// <summary>
	/// Numbering starts at 1. The casts from ccDeviceOrientation depend on these exact values.
	/// </summary>
	UIDeviceOrientationPortrait = 1,
	UIDeviceOrientationPortraitUpsideDown = 2,
	UIDeviceOrientationLandscapeLeft = 3,
	UIDeviceOrientationLandscapeRight = 4,

	/// <summary>
	/// These aliases share their values with the UIDevice names, so both compare equal.
	/// </summary>
	LandscapeLeft = UIDeviceOrientationLandscapeLeft,
	LandscapeRight = UIDeviceOrientationLandscapeRight,
}

// One finger on the screen, in UIKit coordinates (origin top left), kept up to date by XNAGlue.
public class UITouch : NSObject
{
	public float x, y;
	public float prevX, prevY;

	public UITouch(float x, float y)
	{
		this.x = x;
		this.y = y;
		// The previous position starts equal to the current one, so a new touch shows no movement.
		prevX = x;
		prevY = y;
	}

	/// <summary>
	/// The view argument is ignored: every location is in screen coordinates.
	/// </summary>
	public CGPoint locationInView(UIView view)
	{
		return new CGPoint(x, y);
	}

	public CGPoint previousLocationInView(UIView view)
	{
		return new CGPoint(prevX, prevY);
	}

	// There is one view (the screen), and locations are always in it: callers only hand this back to locationInView.
	public UIView view()
	{
		return null;
	}
}

public class UIEvent : NSObject
{
}

// Receives the touches XNAGlue reads from the touch panel (set through UIView.setTouchDelegate).
public interface UITouchDelegate
{
	void touchesBegan(NSSet touches, UIEvent @event);
	void touchesMoved(NSSet touches, UIEvent @event);
	void touchesEnded(NSSet touches, UIEvent @event);
	void touchesCancelled(NSSet touches, UIEvent @event);
}

// The application's delegate; its lifecycle methods are called by name (Cocos2DGame).
public interface UIApplicationDelegate
{
}

public interface UIAccelerometerDelegate
{
}

public interface UIAlertViewDelegate
{
}
