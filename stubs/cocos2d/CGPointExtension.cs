// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CGPointExtension (point helpers)
namespace cocos2d
{
	public static class CGPointExtension
	{
		public static CGPoint ccpSub(CGPoint a, CGPoint b)
		{
			return NSObject.ccpSub(a, b);
		}

		public static CGPoint ccpMult(CGPoint a, float b)
		{
			return NSObject.ccpMult(a, b);
		}
	}
}
