public partial class NSObject
{
	// Text alignment of labels (the values of UITextAlignment*).
	public enum NSTextAlignment
	{
		/// <summary>
		/// Left is -1, so default(NSTextAlignment) is Center, not Left.
		/// </summary>
		NSTextAlignmentLeft = -1,
		NSTextAlignmentCenter = 0,
		NSTextAlignmentRight = 1,
	}

}
