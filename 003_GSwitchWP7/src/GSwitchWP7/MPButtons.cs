/*
 * Menu items for the multiplayer screens. MPTransparentMenuItem is a hit area whose rectangle
 * comes from setRect. While its custom-enable flag is false it ignores activation and selection;
 * while true it forwards both select and unselect to a second selector on the invocation's target.
 * MPSpriteMenuItem makes itself that target, so a click plays a sound and then calls the caller's
 * selector. Selection and enable changes show one of up to three state sprites: 0 while pressed, 1
 * at rest, and 2 when disabled, if one was given.
 */
namespace GSwitchWP7
{
	public class MPTransparentMenuItem : CCMenuItem
	{
		#region iPadFields
		private CGRect				_rect;
		private SEL				_selectSelector;
		private bool					_customEnable;
		#endregion
		#region iPadProperties
		public bool customEnable
		{
			get { return _customEnable; }
			set { setCustomEnable(value); }
		}
		#endregion
		#region iPadPublicMethods
		public virtual void setCustomEnable(bool val)
		{
			_customEnable = val;
		}
		#endregion
		#region iPadVirtualOverloads
		/// <summary>
		/// The item starts enabled, and the select selector receives this item on both selected and
		/// unselected.
		/// </summary>
		public virtual object initWithTarget(object target, SEL clickSelector, SEL selectSelector)
		{
			if (base.initWithTarget(target, clickSelector) != null)
			{
				_selectSelector = selectSelector;
				_customEnable = true;
			}
			
			return this;
		}
		
		public override CGRect rect()
		{
			return _rect;
		}
		
		public override void activate()
		{
			if (_customEnable)
			{
				base.activate();
			}
		}
		
		public override void selected()
		{
			if (_customEnable)
			{
				base.selected();
				ObjectRTTID.performSelector(invocation.target(), _selectSelector, this);
			}
		}
		
		public override void unselected()
		{
			//we must call super first because we are interested in isSelected
			if (_customEnable)
			{
				base.unselected();
				ObjectRTTID.performSelector(invocation.target(), _selectSelector, this);
			}
		}
		#endregion
		
		/// <summary>
		/// Places the item relative to the window centre, at the top-left corner of the area given
		/// by its bottom-left corner bl and its size. Its rect runs down from there with a negative
		/// height. Example: with a 1024x768 window, bl (100,50) and size (200,100), the position is
		/// (100-512, 150-384) = (-412,-234) and the rect is (0,100,200,-100).
		/// </summary>
		public void setRect(CGPoint bl, CGSize size)
		{
			CGSize winSize = CCDirector.sharedDirector().winSize();
			winSize.width *= 0.5f;
			winSize.height *= 0.5f;
			
			CGPoint position = NSObject.ccpSub(new CGPoint(bl.x, bl.y + size.height), new CGPoint(winSize.width, winSize.height));
			this.position = position;
			_rect = new CGRect(0, CGPoint.Zero.y + size.height, size.width, -size.height);
		}
	}//class
	
	public class MPSpriteMenuItem : MPTransparentMenuItem
	{
		#region iPadFields
		private CCSprite[]				_buttonSprites = new CCSprite[3];
		private object					_myTarget;
		private SEL				_mySelector;

		#endregion
		#region iPadVirtualOverloads
		public override object initWithTarget(object target, SEL clickSelector)
		{
			// The item registers itself for both callbacks so it can play the click sound and swap
			// sprites. The caller's target and selector are kept here and called later from
			// buttonClick.
			if (base.initWithTarget(this, new SEL("buttonClick"), new SEL("buttonSelected")) != null)
			{
				_myTarget = target;
				_mySelector = clickSelector;
			}
			
			return this;
		}
		#endregion
		#region iPadPublicMethods
		
		public void buttonClick(MPTransparentMenuItem item)
		{
			SoundManager.sharedManager().playSound("gs_click.mp3");
			ObjectRTTID.performSelector(_myTarget, _mySelector, this);
		}
		
		/// <summary>
		/// Runs on both press and release; the base call before the dispatch has already updated
		/// isSelected.
		/// </summary>
		public void buttonSelected(MPTransparentMenuItem item)
		{
			if (this.isSelected)
			{
				_buttonSprites[0].visible = true;
				_buttonSprites[1].visible = false;
				if (_buttonSprites[2] != null)
				{
					_buttonSprites[2].visible = false;
				}
			}
			else
			{
				_buttonSprites[0].visible = false;
				_buttonSprites[1].visible = true;
				if (_buttonSprites[2] != null)
				{
					_buttonSprites[2].visible = false;
				}
			}
		}
		#endregion
		#region iPadVirtualOverloads
		/// <summary>
		/// Sprites 0 and 1 must already be set through setSprite. Enabling shows the resting
		/// sprite, and disabling hides both and shows sprite 2 when it exists.
		/// </summary>
		public override void setCustomEnable(bool newVal)
		{
			if (newVal)
			{
				_buttonSprites[0].visible = false;
				_buttonSprites[1].visible = true;
				if (_buttonSprites[2] != null)
				{
					_buttonSprites[2].visible = false;
				}
			}
			else
			{
				_buttonSprites[0].visible = false;
				_buttonSprites[1].visible = false;
				if (_buttonSprites[2] != null)
				{
					_buttonSprites[2].visible = true;
				}
			}
			base.setCustomEnable(newVal);
		}
		#endregion
		
		/// <summary>
		/// state indexes _buttonSprites: 0 pressed, 1 resting, 2 disabled, the same meanings used
		/// by buttonSelected and setCustomEnable.
		/// </summary>
		public void setSprite(CCSprite sprite, int state)
		{
			_buttonSprites[state] = sprite;
			this.isEnabled = true;
		}
	}//class
}
