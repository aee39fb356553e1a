// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCMenuItem, CCMenuItemLabel and CCMenuItemSprite
namespace cocos2d
{
	public class CCMenuItem : CCNode
	{
		// Target and selector of the item; activate() sends the selector with the item as its argument.
		public NSInvocation invocation;
		protected bool isEnabled_;
		protected bool isSelected_;

		public CCMenuItem()
		{
		}

		public virtual object initWithTarget(object target, SEL selector)
		{
			base.init();
			anchorPoint = new CGPoint(0.5f, 0.5f);
			invocation = null;
			if (target != null && (object)selector != null)
			{
				invocation = NSInvocation.invocationWithMethodSignature(null);
				invocation.setTarget(target);
				invocation.setSelector(selector);
			}
			isEnabled_ = true;
			isSelected_ = false;
			return this;
		}

		public object initWithTarget(object target, string selector)
		{
			return initWithTarget(target, selector == null ? null : new SEL(selector));
		}

		public virtual CGRect rect()
		{
			return new CGRect(position_.x - contentSize_.width * anchorPoint_.x,
				position_.y - contentSize_.height * anchorPoint_.y,
				contentSize_.width, contentSize_.height);
		}

		public virtual void selected()
		{
			isSelected_ = true;
		}

		public virtual void unselected()
		{
			isSelected_ = false;
		}

		public virtual void activate()
		{
			if (isEnabled_ && invocation != null)
			{
				ObjectRTTID.performSelector(invocation.target(), invocation.selector(), this);
			}
		}

		public bool isEnabled
		{
			get { return isEnabled_; }
			set { setIsEnabled(value); }
		}

		public virtual void setIsEnabled(bool enabled)
		{
			isEnabled_ = enabled;
		}

		public bool isSelected
		{
			get { return isSelected_; }
		}
	}

	// An item showing a label; it grows a little while selected and greys out when disabled.
	public class CCMenuItemLabel : CCMenuItem
	{
		CCNode label_;
		float originalScale_ = 1.0f;
		ccColor3B colorBackup_ = ccColor3B.ccWHITE;
		ccColor3B disabledColor_ = new ccColor3B(126, 126, 126);

		public static CCMenuItemLabel itemWithLabel(CCLabel label, object target, SEL selector)
		{
			return new CCMenuItemLabel().initWithLabel(label, target, selector);
		}

		public CCMenuItemLabel initWithLabel(CCNode label, object target, SEL selector)
		{
			initWithTarget(target, selector);
			originalScale_ = 1.0f;
			setLabel(label);
			return this;
		}

		public void setLabel(CCNode label)
		{
			if (label_ != null)
			{
				removeChild(label_, true);
			}
			label_ = label;
			if (label_ != null)
			{
				label_.anchorPoint = CGPoint.Zero;
				addChild(label_);
				setContentSize(label_.contentSize);
			}
		}

		public override void selected()
		{
			if (isEnabled_)
			{
				base.selected();
				originalScale_ = scale;
				// The scale changes at once. cocos2d instead runs a 0.1 second CCScaleTo to 1.2
				// times the scale here, scales back the same way in unselected, and stops the zoom
				// in activate.
				scale = originalScale_ * 1.2f;
			}
		}

		public override void unselected()
		{
			if (isEnabled_)
			{
				base.unselected();
				scale = originalScale_;
			}
		}

		public override void activate()
		{
			if (isEnabled_)
			{
				scale = originalScale_;
				base.activate();
			}
		}

		public override void setIsEnabled(bool enabled)
		{
			CCRGBAProtocol rgba = label_ as CCRGBAProtocol;
			if (isEnabled_ != enabled && rgba != null)
			{
				if (!enabled)
				{
					colorBackup_ = rgba.color;
					rgba.setColor(disabledColor_);
				}
				else
				{
					rgba.setColor(colorBackup_);
				}
			}
			base.setIsEnabled(enabled);
		}
	}

	// An item showing one of three nodes: normal, selected (while touched) and disabled.
	public class CCMenuItemSprite : CCMenuItem
	{
		CCNode normalImage_;
		CCNode selectedImage_;
		CCNode disabledImage_;

		public object initFromNormalSprite(CCNode normalSprite, CCNode selectedSprite, CCNode disabledSprite, object target, SEL selector)
		{
			initWithTarget(target, selector);
			normalImage_ = addImage(normalSprite);
			selectedImage_ = addImage(selectedSprite);
			disabledImage_ = addImage(disabledSprite);
			if (normalImage_ != null)
			{
				setContentSize(normalImage_.contentSize);
			}
			updateImagesVisibility();
			return this;
		}

		CCNode addImage(CCNode image)
		{
			if (image != null)
			{
				addChild(image);
				image.anchorPoint = CGPoint.Zero;
			}
			return image;
		}

		void updateImagesVisibility()
		{
			if (isEnabled_)
			{
				bool showSelected = isSelected_ && selectedImage_ != null;
				if (normalImage_ != null) normalImage_.visible = !showSelected;
				if (selectedImage_ != null) selectedImage_.visible = showSelected;
				if (disabledImage_ != null) disabledImage_.visible = false;
			}
			else
			{
				bool showDisabled = disabledImage_ != null;
				if (normalImage_ != null) normalImage_.visible = !showDisabled;
				if (selectedImage_ != null) selectedImage_.visible = false;
				if (disabledImage_ != null) disabledImage_.visible = showDisabled;
			}
		}

		public override void selected()
		{
			base.selected();
			updateImagesVisibility();
		}

		public override void unselected()
		{
			base.unselected();
			updateImagesVisibility();
		}

		public override void setIsEnabled(bool enabled)
		{
			base.setIsEnabled(enabled);
			updateImagesVisibility();
		}
	}
}
