// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCSpriteFrame, a rectangle of a texture
namespace cocos2d
{
	/// <summary>
	/// Read-only texture rectangle; frameWithTexture uses the rect's size as original size and no
	/// rotation.
	/// </summary>
	public class CCSpriteFrame : NSObject
	{
		CCTexture2D texture_;
		CGRect rect_;
		CGPoint offset_;
		CGSize originalSize_;
		bool rotated_;

		public CCTexture2D texture { get { return texture_; } }
		public CGRect rect { get { return rect_; } }
		public CGPoint offset { get { return offset_; } }
		public CGSize originalSize { get { return originalSize_; } }
		public bool rotated { get { return rotated_; } }

		public static CCSpriteFrame frameWithTexture(CCTexture2D texture, CGRect rect, CGPoint offset)
		{
			return new CCSpriteFrame().initWithTexture(texture, rect, offset, rect.size, false);
		}

		internal CCSpriteFrame initWithTexture(CCTexture2D texture, CGRect rect, CGPoint offset, CGSize originalSize, bool rotated)
		{
			texture_ = texture;
			rect_ = rect;
			offset_ = offset;
			originalSize_ = originalSize;
			rotated_ = rotated;
			return this;
		}
	}
}
