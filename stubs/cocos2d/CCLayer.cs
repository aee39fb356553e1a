// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCLayer, CCColorLayer and CCMultiplexLayer
using System.Collections.Generic;

namespace cocos2d
{
	/// <summary>
	/// CCLayer sizes itself to the window and registers with the touch dispatcher only while it is
	/// running and touch-enabled; CCColorLayer draws an untextured coloured quad whose corners
	/// follow setContentSize; CCMultiplexLayer keeps its layers in a list and has only the one
	/// chosen by switchTo as a child.
	/// </summary>
	public class CCLayer : CCNode, CCTargetedTouchDelegate
	{
		bool isTouchEnabled_;
		bool isAccelerometerEnabled_;

		public CCLayer()
		{
		}

		public override object init()
		{
			base.init();
			CGSize s = CCDirector.sharedDirector().winSize();
			isRelativeAnchorPoint_ = false;
			anchorPoint_ = new CGPoint(0.5f, 0.5f);
			setContentSize(s);
			isTouchEnabled_ = false;
			isAccelerometerEnabled_ = false;
			return this;
		}

		// Registers the layer with the touch dispatcher. Default: a standard (multi-touch) delegate,
		// whose ccTouchesBegan/Moved/Ended/Cancelled(NSSet, UIEvent) are called by name.
		public virtual void registerWithTouchDispatcher()
		{
			CCTouchDispatcher.sharedDispatcher().addStandardDelegate(this, 0);
		}

		public bool isTouchEnabled
		{
			get { return isTouchEnabled_; }
			set
			{
				if (isTouchEnabled_ == value)
				{
					return;
				}
				isTouchEnabled_ = value;
				if (isRunning_)
				{
					if (value)
					{
						registerWithTouchDispatcher();
					}
					else
					{
						CCTouchDispatcher.sharedDispatcher().removeDelegate(this);
					}
				}
			}
		}

		// There is no accelerometer: the flag is kept only.
		public bool isAccelerometerEnabled
		{
			get { return isAccelerometerEnabled_; }
			set { isAccelerometerEnabled_ = value; }
		}

		public override void onEnter()
		{
			if (isTouchEnabled_)
			{
				registerWithTouchDispatcher();
			}
			base.onEnter();
		}

		public override void onExit()
		{
			if (isTouchEnabled_)
			{
				CCTouchDispatcher.sharedDispatcher().removeDelegate(this);
			}
			base.onExit();
		}

		public virtual bool ccTouchBegan(UITouch touch, UIEvent @event)
		{
			NSObject.NSAssert(false, "Layer#ccTouchBegan override me");
			return true;
		}

		public virtual void ccTouchMoved(UITouch touch, UIEvent @event)
		{
		}

		public virtual void ccTouchEnded(UITouch touch, UIEvent @event)
		{
		}

		public virtual void ccTouchCancelled(UITouch touch, UIEvent @event)
		{
		}
	}

	public class CCColorLayer : CCLayer, CCRGBAProtocol
	{
		ccColor3B color_;
		byte opacity_;
		readonly float[] squareVertices_ = new float[8];
		readonly byte[] squareColors_ = new byte[16];

		public static CCColorLayer layerWithColor(ccColor4B color)
		{
			return new CCColorLayer().initWithColor(color);
		}

		public CCColorLayer initWithColor(ccColor4B color)
		{
			CGSize s = CCDirector.sharedDirector().winSize();
			return initWithColor(color, s.width, s.height);
		}

		public CCColorLayer initWithColor(ccColor4B color, float w, float h)
		{
			base.init();
			color_ = new ccColor3B(color.r, color.g, color.b);
			opacity_ = color.a;
			updateColor();
			setContentSize(new CGSize(w, h));
			return this;
		}

		public override void setContentSize(CGSize size)
		{
			squareVertices_[2] = size.width;
			squareVertices_[5] = size.height;
			squareVertices_[6] = size.width;
			squareVertices_[7] = size.height;
			base.setContentSize(size);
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

		public virtual void setColor(ccColor3B color)
		{
			color_ = color;
			updateColor();
		}

		public virtual void setOpacity(byte opacity)
		{
			opacity_ = opacity;
			updateColor();
		}

		void updateColor()
		{
			for (int i = 0; i < 4; i++)
			{
				squareColors_[i * 4] = color_.r;
				squareColors_[i * 4 + 1] = color_.g;
				squareColors_[i * 4 + 2] = color_.b;
				squareColors_[i * 4 + 3] = opacity_;
			}
		}

		public override void draw()
		{
			// Without a graphics device this stub draws nothing, while cocos2d always issues these
			// GL calls.
			if (Cocos2DGame.graphicsDevice == null)
			{
				return;
			}

			// Untextured quad: vertex and colour arrays only.
			NSObject.glDisableClientState(@global.GL_TEXTURE_COORD_ARRAY);
			NSObject.glDisable(@global.GL_TEXTURE_2D);

			NSObject.glVertexPointer(2, @global.GL_FLOAT, 0, squareVertices_);
			NSObject.glColorPointer(4, @global.GL_UNSIGNED_BYTE, 0, squareColors_);

			bool newBlend = opacity_ != 255;
			if (newBlend)
			{
				NSObject.glBlendFunc(@global.GL_SRC_ALPHA, @global.GL_ONE_MINUS_SRC_ALPHA);
			}

			NSObject.glDrawArrays(@global.GL_TRIANGLE_STRIP, 0, 4);

			if (newBlend)
			{
				NSObject.glBlendFunc(@global.CC_BLEND_SRC, @global.CC_BLEND_DST);
			}

			NSObject.glEnableClientState(@global.GL_TEXTURE_COORD_ARRAY);
			NSObject.glEnable(@global.GL_TEXTURE_2D);
		}
	}

	public class CCMultiplexLayer : CCLayer
	{
		readonly List<CCLayer> layers_ = new List<CCLayer>();
		int enabledLayer_;

		// Called null-terminated, with an explicit object[] or without terminator: nulls end the list.
		public static CCMultiplexLayer layerWithLayers(CCLayer layer, params object[] rest)
		{
			return new CCMultiplexLayer().initWithLayers(layer, rest);
		}

		public CCMultiplexLayer initWithLayers(CCLayer layer, object[] rest)
		{
			base.init();
			if (layer != null)
			{
				layers_.Add(layer);
				if (rest != null)
				{
					foreach (object o in rest)
					{
						if (o == null)
						{
							break;
						}
						layers_.Add((CCLayer)o);
					}
				}
			}
			enabledLayer_ = 0;
			if (layers_.Count > 0)
			{
				addChild(layers_[enabledLayer_]);
			}
			return this;
		}

		public void switchTo(int n)
		{
			NSObject.NSAssert(n < layers_.Count, "Invalid index in MultiplexLayer switchTo message");
			removeChild(layers_[enabledLayer_], true);
			enabledLayer_ = n;
			addChild(layers_[n]);
		}
	}
}
