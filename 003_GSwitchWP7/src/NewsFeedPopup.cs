/*
 * Animated popup that shows one or more wrapped native views with a close button, an optional buy
 * link and, for several views, buttons to cycle between them. A static factory builds the frame
 * and buttons and stores the views, then bindToView fades in the current view and reports it as
 * read. Each button is a normal sprite with tag 1, 3, 5 or 7, a hidden highlighted copy at tag+1,
 * and an invisible, enlarged menu item with the same tag that routes presses to selectItem and
 * clicks to clickItem. Input is accepted only from the end of the scale-in until a close starts;
 * when the scale-out ends, the close selector is called on the target and the game is unpaused.
 */
using cocos2d;

public class NewsFeedPopup : CCNode
{
	private NSArray _views;
	private int _currentViewIndex;
	private CCSprite[] _sprites = new CCSprite[4];
	private CCMenu _menu;
	private CGPoint _cornerPosition;
	private CCUIViewWrapper _viewNode;
	private string _upselLink;

	private object _target;
	private SEL _selector;
	private bool _allowInput;

	public static CGRect webViewRect()
	{
		// Half-width and half-height of a 906 by 420 area in iPad units, scaled to this device;
		// the rect is centred on the origin, so with iPadToLocal 0.5 it is (-226.5, -105, 453,
		// 210) before conversion to UI coordinates.
		float w = 906f * Manager.sharedManager().configuration.iPadToLocal * 0.5f;
		float h = 420f * Manager.sharedManager().configuration.iPadToLocal * 0.5f;

		CGRect rect = new CGRect(-w, -h, w * 2f,h * 2f);
		rect = Utils.transformRectToUICoords(rect);
		return rect;
	}

	static ccColor3B NORMAL_COLOR
	{
		get
		{
			return new ccColor3B(0x99, 0xFB, 0xFF);
		}
	}
	
	static ccColor3B HIGHLIGHT_COLOR
	{
		get
		{
			return new ccColor3B(0xEF, 0xFF, 0xE1);
		}
	}


	public CallbackButtonMenuItem createMenuItemAt(CCNode node, SEL click, SEL select)
	{
		CallbackButtonMenuItem item = CallbackButtonMenuItem.CallbackButtonMenuItemWithTarget(this, click, select);
		
		// The hit area starts at the node's bottom-left corner and grows by 25 scaled units on
		// every side; a 40x20 node at (100,50) with anchor (1,1) and scale 1 gives origin (35,5)
		// and size 90x70.
		CGPoint pos = NSObject.ccpSub(node.position, node.anchorPointInPixels);
		pos = NSObject.ccpSub(pos, new CGPoint(25f * Manager.sharedManager().configuration.iPadToLocal,25f * Manager.sharedManager().configuration.iPadToLocal));
		CGSize size = new CGSize(node.contentSize.width +50f * Manager.sharedManager().configuration.iPadToLocal,node.contentSize.height + 50f * Manager.sharedManager().configuration.iPadToLocal);
		item.setRect(pos,size);
		item.drawArea = false;
		// The shared tag lets selectItem find the sprites and lets clickItem choose the action.
		item.tag = node.tag;
		_menu.addChild(item);
		
		return item;
	}
	public CCSprite makeSpriteCopy(CCSprite sprite, string frameName)
	{
		CCSpriteFrame spriteFrame = Utils.getSpriteFrame(frameName);
		CCSprite item = CCSprite.spriteWithSpriteFrame(spriteFrame);
		item.setDisplayFrame(spriteFrame);
		item.anchorPoint = sprite.anchorPoint;
		item.position = sprite.position;
		// The highlighted copy sits at tag+1 and starts hidden, so the source sprite's tag must be
		// set before this call.
		item.tag = sprite.tag+1;
		item.visible = false;
		this.addChild(item);
		return item;
	}
	
	virtual public object initWithTarget(object target, SEL closeSelector)
	{
		if (base.init() != null)
		{
			_target = target;
			_selector = closeSelector;
			
			_currentViewIndex = 0;
			_allowInput = false;
			
			CCSpriteFrame cornerSpriteFrame = Utils.getSpriteFrame("Newsfeed_Corner");
			for (int i=0; i<4; i++)
			{
				_sprites[i] = CCSprite.spriteWithSpriteFrame(cornerSpriteFrame);
				_sprites[i].anchorPoint = new CGPoint(1.0f,1.0f);
				this.addChild(_sprites[i]);
			}

			// Negative scale turns one corner frame into four: index 0 is unflipped, 1 is flipped
			// horizontally, 2 vertically, and 3 both ways.
			_sprites[1].scaleX = -1.0f;
			_sprites[2].scaleY = -1.0f;
			_sprites[3].scaleX = -1.0f;
			_sprites[3].scaleY = -1.0f;
			
			float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;
			float borderX = 23.0f * iPadToLocal;
			float borderY = 5.0f * iPadToLocal;
			
			// These are the frame's inner half-extents; the title and buttons are placed at plus
			// or minus these values.
			_cornerPosition = new CGPoint(_sprites[0].contentSize.width - borderX, _sprites[0].contentSize.height - borderY);

			_menu = CCMenu.menuWithItems(null);
			this.addChild(_menu,10);

			#region Back buttons
			CallbackButtonMenuItem item = (CallbackButtonMenuItem)new AbsorbMenuItem().init();
			
			_menu.addChild(item, 1000);
			item.drawArea = false;
			
			CCSpriteFrame frame = Utils.getSpriteFrame("Newsfeed_X");
			CCSprite closeButton = CCSprite.spriteWithSpriteFrame(frame);
			closeButton.setDisplayFrame(frame);
			closeButton.anchorPoint = new CGPoint(1.0f, 1.0f);
			closeButton.position = new CGPoint(_cornerPosition.x, _cornerPosition.y-1f);
			closeButton.tag = 1;

			makeSpriteCopy(closeButton, "Newsfeed_X_ON");
			this.addChild(closeButton);
			
			createMenuItemAt(closeButton,new SEL("clickItem"), new SEL("selectItem"));
			#endregion

			CGSize s = CCDirector.sharedDirector().winSize();
			// The popup sits at the window centre and starts at scale 0. Input stays disabled
			// until scaleUpFinished runs at the end of the in-animation.
			this.position = new CGPoint(s.width*0.5f, s.height*0.5f);

			_viewNode = null;
			this.scale = 0.0f;

			Utils.addPopupInAnimation(this, CCCallFunc.actionWithTarget(this, new SEL("scaleUpFinished")));
		}
		return this;
	}

	public void bindToView()
	{
		// remove previous view
		if (_viewNode != null)
		{
			// The outgoing view fades for 0.2 s and is then removed by removeViewNode, which
			// receives the node from CCCallFuncN.
			_viewNode.runAction(CCSequence.actions(CCFadeOut.actionWithDuration(0.2f),
			                           CCCallFuncN.actionWithTarget(this, new SEL("removeViewNode")), null));
		}
		
		// add new view
		UIView v = (UIView)_views.objectAtIndex(_currentViewIndex);
		// _views must already be set and _currentViewIndex must lie within its range.
		_viewNode = CCUIViewWrapper.wrapperForUIView(v);
		this.addChild(_viewNode);
		
		_viewNode.position = _viewNode.position;
		_viewNode.opacity = 0;
		_viewNode.runAction(CCSequence.actions(CCFadeIn.actionWithDuration(0.2f), null));

		// mark as read.
		NewsProcessor.sharedNewsProcessor().performSelector(new SEL("newsRead"), v);
	}

	public void removeViewNode(CCUIViewWrapper node)
	{
		this.removeChild(node, true);
	}
	
	public void createTitle(bool isUrgent)
	{
		float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;
		if (isUrgent)
		{
			CCLabel news = CCLabel.labelWithString(NSObject.NSLocalizedString("Urgent News", "News feed popup"), "defaultFont.ttf", 45f*iPadToLocal);
			news.anchorPoint = new CGPoint(0f,1f);
			// Anchored at its top-left corner, 25 scaled units in from the left inner edge and 7
			// below the top.
			news.position = new CGPoint(-_cornerPosition.x+25f*iPadToLocal,_cornerPosition.y-7f*iPadToLocal);
			this.addChild(news);
		}
		else
		{
			CCLabel news = CCLabel.labelWithString(NSObject.NSLocalizedString("News", "News feed popup"), "defaultFont.ttf", 45f*iPadToLocal);
			news.anchorPoint = new CGPoint(0f,1f);
			news.position = new CGPoint(-_cornerPosition.x+25f*iPadToLocal,_cornerPosition.y-7f*iPadToLocal);
			this.addChild(news);
		}
	}
	
	#region for multiple views
	public void createPrevNext()
	{
		#region create prev button
		CCSpriteFrame frame = Utils.getSpriteFrame("Newsfeed_Previous");
		CCSprite left = CCSprite.spriteWithSpriteFrame(frame);
		
		left.setDisplayFrame(frame);

		left.anchorPoint = new CGPoint(0.0f,0.0f);
		// The previous button anchors its bottom-left on the frame's bottom-left inner corner; the
		// next button mirrors it on the bottom-right.
		left.position = NSObject.ccpMult(_cornerPosition, -1f);
		left.tag = 3;

		makeSpriteCopy(left, "Newsfeed_Previous_ON");
		this.addChild(left);
		
		createMenuItemAt(left, new SEL("clickItem"), new SEL("selectItem"));
		#endregion
		
		#region create next button
		frame = Utils.getSpriteFrame("Newsfeed_Next");
		CCSprite right = CCSprite.spriteWithSpriteFrame(frame);
		
		right.setDisplayFrame(frame);

		right.anchorPoint = new CGPoint(1.0f,0.0f);
		right.position = new CGPoint(_cornerPosition.x, -_cornerPosition.y);
		right.tag = 5;

		makeSpriteCopy(right, "Newsfeed_Next_ON");
		this.addChild(right);
		
		createMenuItemAt(right, new SEL("clickItem"), new SEL("selectItem"));
		#endregion
	}
	#endregion
	
	public void createUpselLink(string link)
	{
		// A null or empty link adds no buy button, so tag 7 can never reach clickItem.
		if (link == null || NSString.isEqualToString(link, ""))
			return;

		_upselLink = link.retain<string>();
		CCSpriteFrame frame = Utils.getSpriteFrame("Newsfeed_BuyNow");
		CCSprite left = CCSprite.spriteWithSpriteFrame(frame);
		
		left.setDisplayFrame(frame);
		
		left.anchorPoint = new CGPoint(0.5f,0.0f);
		// The buy button is centred horizontally on the bottom edge.
		left.position = new CGPoint(0, -_cornerPosition.y);
		left.tag = 7;
		
		makeSpriteCopy(left, "Newsfeed_BuyNow_ON");
		this.addChild(left);
		
		createMenuItemAt(left, new SEL("clickItem"), new SEL("selectItem"));
	}
	
	public static object newsFeedPopupView(UIWebView view, string upselLink, object target, SEL selector)
	{
		NewsFeedPopup newsPopup = (NewsFeedPopup)new NewsFeedPopup().initWithTarget(target, selector).autorelease();

		// A single view gets the urgent title and may get a buy button, but never previous or next
		// buttons.
		newsPopup.createTitle(true);
		newsPopup.createUpselLink(upselLink);

		newsPopup._views = new NSArray().initWithObjects(view, null);
		newsPopup.bindToView();
		
		return newsPopup;
	}

	public static object newsFeedPopupViews(NSArray views, object target, SEL selector)
	{
		NewsFeedPopup newsPopup = (NewsFeedPopup)new NewsFeedPopup().initWithTarget(target, selector).autorelease();

		newsPopup._views = views.retain<NSArray>();

		newsPopup.createTitle(false);

		// Previous and next buttons are added only for more than one view; this variant never adds
		// a buy button.
		if (views.count() > 1)
			newsPopup.createPrevNext();

		newsPopup.bindToView();
		
		return newsPopup;
	}

	public override void dealloc()
	{
		_views.release<NSArray>();
		_views = null;

		_upselLink.release<string>();
		_upselLink = null;
		
		base.dealloc();
	}

	#region Callbacks
	public void callbackAbsorb(CallbackButtonMenuItem item)
	{

	}

	public void selectItem(CallbackButtonMenuItem item)
	{
		// The tag selects the normal sprite and tag+1 its highlighted copy; only one of the two is
		// shown at a time.
		CCNode off = this.getChildByTag(item.tag);
		CCNode on = this.getChildByTag(item.tag + 1);

		off.visible = !item.isSelected;
		on.visible = item.isSelected;
	}

	
	public void clickItem(CallbackButtonMenuItem item)
	{
		// Clicks during the scale-in, or after a close has started, are ignored.
		if(!_allowInput)
			return;
		switch (item.tag)
		{
			case 1:
			{
				backPressed();
				break;
			}
			case 3:
			{
				// Prev
				++_currentViewIndex;
				// Tag 3 moves forward and wraps: with 3 views, index 2 becomes 3 and then 0.
				if (_currentViewIndex >= _views.count())
					_currentViewIndex = 0;
				
				bindToView();
				
				break;
			}
			case 5:
			{
				// Next
				--_currentViewIndex;
				// Tag 5 moves back and wraps: index 0 becomes -1 and then count-1, which is 2 for
				// 3 views.
				if (_currentViewIndex < 0)
					_currentViewIndex = _views.count()-1;;
				
				bindToView();
				break;
			}
			case 7:
			{
				// Upsel
				NewsProcessor.sharedNewsProcessor().performSelector(new SEL("newsClicked"), _viewNode.uiItem);

				// After reporting the bound view as clicked, this opens the link stored by
				// createUpselLink.
				UIApplication.sharedApplication().openURL(NSURL.URLWithString(_upselLink));
				break;
			}
		}
	}

	#region Page flipping

	public void backPressed()
	{
		Utils.addPopupOutAnimation(this, CCCallFunc.actionWithTarget(this, new SEL("scaleDownFinished")));

		// Input is cut off at once, so a second press cannot start another close while the
		// out-animation plays.
		_allowInput = false;
	}
	
	public override void transform()
	{
		// Refreshes the wrapped view's transform each time this node applies its own, before the
		// base transform runs.
		this._viewNode.updateUIViewTransform();
		
		base.transform();
	}

	public void scaleUpFinished()
	{
		_allowInput = true;
	}
	
	public void scaleDownFinished()
	{
		// Calls the close selector given to initWithTarget and passes it this popup.
		_target.performSelector(_selector, this);

		// unpause the game
		if (Manager.sharedManager().controller != null)
			Manager.sharedManager().controller.unpauseGame();
	}
	#endregion
	#endregion
}
