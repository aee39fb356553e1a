using System;

/// <summary>
/// Splash screen.
/// </summary>
public class SplashScreen : CCScene, CCTargetedTouchDelegate
{
	/// <summary>
	/// Specifies if the delegate has been removed - conveniently, since the splash screen manages the singleton used to remove it
	/// </summary>
	bool _removedDelegate;

	public override object init()
	{
		if (base.init() != null)
		{
			String splashPath = Manager.sharedManager().bundle.pathForResource("splashScreen", "png");
			CCSprite splash = CCSprite.spriteWithFile(splashPath);
			// because it's a CC image and this is counting with 320x480
			splash.anchorPoint = new CGPoint(0, 0);
			addChild(splash);

			_removedDelegate = false;
			// Priority 0 and false for swallowing, so other targeted delegates still get these
			// touches. leaveScene removes this registration.
			CCTouchDispatcher.sharedDispatcher().addTargetedDelegate(this, 0, false);
			schedule(new SEL("tick"));

		}

		return this;
	}

	/// <summary>
	/// Static, so it is shared by all instances. It resets only when the 3-second limit is reached,
	/// not when a touch leaves the scene.
	/// </summary>
	static float time = 0;

	/// <summary>
	/// Leaves the scene.
	/// </summary>
	public void leaveScene()
	{
		// Unschedule and unregister before the menu scene starts, so the splash gets no further
		// ticks or touches.
		unschedule(new SEL("tick"));
		CCTouchDispatcher.sharedDispatcher().removeDelegate(this);
		_removedDelegate = true;
		Manager.sharedManager().initMenuScene();
	}

	/// <summary>
	/// Manager function, called each frame to update the state.
	/// </summary>
	/// <param name='dt'>Amount of time elapsed since last frame.</param>
	public void tick(float dt)
	{
		time += dt;
		if (time >= 3)
		{
			time = 0;
			// check if we haven't exited already
			if (!_removedDelegate)
			{
				leaveScene();
			}
		}
	}

	#region Input callbacks

	public bool ccTouchBegan(UITouch touch, UIEvent @event)
	{
		// Claiming the touch here is what makes ccTouchEnded get called for it.
		return true;
	}

	public void ccTouchMoved(UITouch touch, UIEvent @event)
	{

	}

	public void ccTouchEnded(UITouch touch, UIEvent @event)
	{
		leaveScene();
	}

	#endregion
}
