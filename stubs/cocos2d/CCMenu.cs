// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCMenu, a layer that hit-tests its menu items
namespace cocos2d
{
	public class CCMenu : CCLayer
	{
		public const int kCCMenuTouchPriority = -128;
		const float kDefaultPadding = 5;

		enum MenuState
		{
			Waiting,
			TrackingTouch,
		}

		MenuState state_;
		CCMenuItem selectedItem_;

		// Called null-terminated, with an explicit object[] or without terminator: nulls end the list.
		public static CCMenu menuWithItems(CCMenuItem item, params object[] rest)
		{
			return new CCMenu().initWithItems(item, rest);
		}

		public CCMenu initWithItems(CCMenuItem item, object[] rest)
		{
			base.init();
			isTouchEnabled = true;

			CGSize s = CCDirector.sharedDirector().winSize();
			isRelativeAnchorPoint_ = false;
			anchorPoint_ = new CGPoint(0.5f, 0.5f);
			setContentSize(s);
			position = new CGPoint(s.width / 2, s.height / 2);

			if (item != null)
			{
				int z = 0;
				addChild(item, z);
				if (rest != null)
				{
					foreach (object o in rest)
					{
						if (o == null)
						{
							break;
						}
						z++;
						addChild((CCMenuItem)o, z);
					}
				}
			}

			selectedItem_ = null;
			state_ = MenuState.Waiting;
			return this;
		}

		public override void registerWithTouchDispatcher()
		{
			CCTouchDispatcher.sharedDispatcher().addTargetedDelegate(this, kCCMenuTouchPriority, true);
		}

		public override void onExit()
		{
			if (state_ == MenuState.TrackingTouch)
			{
				if (selectedItem_ != null)
				{
					selectedItem_.unselected();
				}
				state_ = MenuState.Waiting;
				selectedItem_ = null;
			}
			base.onExit();
		}

		// The item whose rect() (in the item's own space, origin at zero) contains the touch.
		CCMenuItem itemForTouch(UITouch touch)
		{
			CGPoint touchLocation = touch.locationInView(touch.view());
			touchLocation = CCDirector.sharedDirector().convertToGL(touchLocation);

			foreach (object o in children_.items)
			{
				CCMenuItem item = o as CCMenuItem;
				if (item == null || !item.visible || !item.isEnabled)
				{
					continue;
				}
				CGPoint local = item.convertToNodeSpace(touchLocation);
				CGRect r = item.rect();
				r.origin = CGPoint.Zero;
				if (NSObject.CGRectContainsPoint(r, local))
				{
					return item;
				}
			}
			return null;
		}

		public override bool ccTouchBegan(UITouch touch, UIEvent @event)
		{
			if (state_ != MenuState.Waiting || !visible_)
			{
				return false;
			}
			for (CCNode c = parent_; c != null; c = c.parent_)
			{
				if (!c.visible)
				{
					return false;
				}
			}

			selectedItem_ = itemForTouch(touch);
			if (selectedItem_ != null)
			{
				selectedItem_.selected();
				state_ = MenuState.TrackingTouch;
				return true;
			}
			return false;
		}

		/// <summary>
		/// There is no check that a touch is being tracked. cocos2d asserts the tracking state
		/// here, and also in ccTouchMoved and ccTouchCancelled.
		/// </summary>
		public override void ccTouchEnded(UITouch touch, UIEvent @event)
		{
			if (selectedItem_ != null)
			{
				CCMenuItem item = selectedItem_;
				item.unselected();
				item.activate();
			}
			state_ = MenuState.Waiting;
		}

		public override void ccTouchCancelled(UITouch touch, UIEvent @event)
		{
			if (selectedItem_ != null)
			{
				selectedItem_.unselected();
			}
			state_ = MenuState.Waiting;
		}

		public override void ccTouchMoved(UITouch touch, UIEvent @event)
		{
			CCMenuItem currentItem = itemForTouch(touch);
			if (currentItem != selectedItem_)
			{
				if (selectedItem_ != null)
				{
					selectedItem_.unselected();
				}
				selectedItem_ = currentItem;
				if (selectedItem_ != null)
				{
					selectedItem_.selected();
				}
			}
		}

		public void alignItemsVertically()
		{
			float padding = kDefaultPadding;
			float height = -padding;
			foreach (object o in children_.items)
			{
				CCNode item = (CCNode)o;
				height += item.contentSize.height * item.scaleY + padding;
			}

			float y = height / 2.0f;
			foreach (object o in children_.items)
			{
				CCNode item = (CCNode)o;
				float h = item.contentSize.height * item.scaleY;
				item.position = new CGPoint(0, y - h / 2.0f);
				y -= h + padding;
			}
		}
	}
}
