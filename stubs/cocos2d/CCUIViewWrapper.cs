// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCUIViewWrapper, a node that carries a UIKit view
namespace cocos2d
{
	// There are no native views to place on screen: the wrapper keeps the view, its colour and opacity
	// (so that fade actions run on it) and draws nothing.
	public class CCUIViewWrapper : CCNode, CCRGBAProtocol
	{
		UIView uiItem_;
		ccColor3B color_ = ccColor3B.ccWHITE;
		byte opacity_ = 255;

		public static CCUIViewWrapper wrapperForUIView(UIView ui)
		{
			return new CCUIViewWrapper().initForUIView(ui);
		}

		public CCUIViewWrapper initForUIView(UIView ui)
		{
			init();
			uiItem_ = ui;
			return this;
		}

		public UIView uiItem
		{
			get { return uiItem_; }
		}

		public void updateUIViewTransform()
		{
		}

		public ccColor3B color
		{
			get { return color_; }
			set { setColor(value); }
		}

		public byte opacity
		{
			get { return opacity_; }
			set { setOpacity(value); }
		}

		public void setColor(ccColor3B color)
		{
			color_ = color;
		}

		public void setOpacity(byte opacity)
		{
			opacity_ = opacity;
		}
	}
}
