// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCTextAlignment (Left -1, Center 0, Right 1, as the glue's UITextAlignment*)
namespace cocos2d
{
	public enum CCTextAlignment
	{
		CCTextAlignmentLeft = -1,
		CCTextAlignmentCenter = 0,
		CCTextAlignmentRight = 1,
		kCCTextAlignmentLeft = CCTextAlignmentLeft,
		kCCTextAlignmentCenter = CCTextAlignmentCenter,
		kCCTextAlignmentRight = CCTextAlignmentRight,
	}
}
