using MonoTouch.UIKit;
using MonoTouch.Foundation;

public class KeyboardStateListener : NSObject
{
	private bool _visible;

}
