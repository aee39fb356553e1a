/// <summary>
/// Minimal view: viewWithFrame keeps only the frame size and asserts a zero depth format.
/// swapBuffers and setMultipleTouchEnabled do nothing, and setting exclusiveTouch only asserts that
/// the value is true.
/// </summary>
public class EAGLView : UIView
{
    public NSArray subviews = new NSArray();

    public EAGLView(CGSize size) : base(size) { }

	public static EAGLView viewWithFrame(CGRect frame, string pixelFormat, int depthFormat, bool preserveBackbuffer)
    {
		NSObject.NSAssert(depthFormat == 0);
		
		return new EAGLView(frame.size);
	}
	
	internal void swapBuffers()
	{
	}
	
	private bool exclusiveTouch_ = true;
	public bool exclusiveTouch {
		get { return exclusiveTouch_; }
		set { NSObject.NSAssert(value); }
	}
	
	public void setMultipleTouchEnabled(bool p)
	{
	}
}
