using System.Diagnostics;
using System.Runtime.CompilerServices;

public partial class NSObject
{
	// Text alignment of labels (the values of UITextAlignment*).
	public enum NSTextAlignment
	{
		NSTextAlignmentLeft = -1,
		NSTextAlignmentCenter = 0,
		NSTextAlignmentRight = 1,
	}

	// Objective-C's implicit _cmd: the selector of the method that reads it.
	protected SEL _cmd
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get { return new SEL(new StackFrame(1, false).GetMethod().Name); }
	}
}
