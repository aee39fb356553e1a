/*
 * Builds a popup node from a PopupDescription: a framed background, a title, text and a row of
 * buttons, with the background then scaled in. Clicks are ignored until the in-animation calls
 * scaleUpFinished. The first accepted click stores the pressed button, blocks further clicks and
 * runs the out-animation. When that animation finishes, it calls the description's end selector
 * and then the button's selector on the target, and schedules clean, which removes the popup from
 * its parent. Each selector is invoked only if the target responds to it.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
    public class Popup : CCNode
    {
		#region Constants
		
		const float BG_Z = -10.0f;
		#endregion

        #region Properties

		public NSArray buttons
		{
			get
			{
				return _buttons;
			}
		}

		public CCNode bg
		{
			get
			{
				return _bg;
			}
		}

		public CCMenu menu
		{
			get
			{
				return _menu;
			}
		}

		/// <summary>
		/// Calls the selector only when the target responds to it, so a description or button may
		/// name a selector the target lacks.
		/// </summary>
		public void safePerformSelector(SEL selector, object target)
		{
			if (target.respondsToSelector(selector)) target.performSelector(selector);
		}

		#endregion

		#region Fields

		PopupDescription _description;
		object _target;
		NSArray _buttons;
		CCNode _bg;
		CCMenu _menu;
		bool _ignoreClicks;
		PopupButton _clickedButton;

		#endregion

		#region Static methods

		#endregion

		#region Constructors

		public static Popup popupWithDescription(PopupDescription desc, object target)
		{
			return ((Popup)new Popup().initWithDescription(desc, target)).autorelease();
		}

		public virtual object initWithDescription(PopupDescription desc, object target)
		{
			if (base.init() != null)
			{
				_target = target;
				// Retained here and released in dealloc.
				_description = desc.retain();

				// The start selector fires before any of the layout is built.
				safePerformSelector(_description.startSelector, _target);

				// Buttons add their hit areas to this menu, which sits above the background (z 10
				// against -10).
				_menu = CCMenu.menuWithItems(null, new object[0]);
				base.addChild(_menu, 10);

				// When absorbAllInput is set, an AbsorbMenuItem goes above the button items at z
				// 1000, with its area not drawn.
				if (_description.absorbAllInput)
				{
					CallbackButtonMenuItem absorb = (AbsorbMenuItem)new AbsorbMenuItem().init();
                    _menu.addChild(absorb, 1000);
					absorb.drawArea = false;
				}

				FramedSprite desiredSprite = null;
				desiredSprite = FramedSpriteCache.framedSpriteWithName(_description.framedSprite);

				_bg = desiredSprite;
				base.addChild(_bg, (int)BG_Z);
				desiredSprite.anchorPoint = new CGPoint(0.5f, 0.5f);
				desiredSprite.position = CGPoint.Zero;

				var topLeftBorder = _description.topLeftBorder;
				var bottomRightBorder = _description.bottomRightBorder;

				// Content width is the larger of the summed button widths and the text width.
				// Height is title plus text plus the tallest button. For example, buttons 100 and
				// 150 wide beside 200-wide text give a width of 250.
				float titleTopCoord = (int)topLeftBorder.y - _description.title.height * 0.5f;
				float totalHeight = _description.title.height + _description.text.height;
				float buttonHeight = 0f, buttonWidth = 0f;
				
				foreach (PopupButtonDescription buttonDesc in _description.buttonDescriptions)
				{
					buttonHeight = StdC.fmaxf(buttonDesc.height, buttonHeight);
					buttonWidth += buttonDesc.size.width;
				}

				totalHeight += buttonHeight;
				
				float width = StdC.fmaxf(buttonWidth, _description.text.size.width);

				// requestSize may round the frame upward, so frameSize can exceed the request; any
				// extra height ends up in the text band.
				var frameSize = desiredSprite.requestSize(new CGSize(topLeftBorder.x + width + bottomRightBorder.x, titleTopCoord + totalHeight + bottomRightBorder.y), kFramedSpriteRoundPreference.kFramedSpriteRoundUpward);

				// Half the frame, moved in by the left and bottom borders, so -offset is the inner
				// bottom-left corner relative to the centred background.
				var offset = new CGPoint((int)frameSize.width * 0.5f, (int)frameSize.height * 0.5f);
				offset.x -= topLeftBorder.x;
				offset.y -= bottomRightBorder.y;

				// frameSize becomes the inner area. Its height also loses titleTopCoord, which is
				// the top border minus half the title height.
				frameSize.width -= topLeftBorder.x + bottomRightBorder.x;
				frameSize.height -= titleTopCoord + bottomRightBorder.y;

				float titleHeight = _description.title.height;
				float buttonsHeight = buttonHeight;
				// The text gets whatever height remains between the title band and the button row.
				float textHeight = frameSize.height - titleHeight - buttonsHeight;

				// Each rect's y is the top of its band: the title's top is the inner top, the
				// text's top is textHeight above the button row, and the buttons' top is
				// buttonsHeight above the inner bottom.
				_description.title.renderTo(new CGRect(-offset.x, -offset.y + frameSize.height, frameSize.width, titleHeight), desiredSprite);
				_description.text.renderTo(new CGRect(-offset.x, -offset.y + buttonsHeight + textHeight, frameSize.width, textHeight), desiredSprite);
				int buttonCount = _description.buttonDescriptions.count();
				NSMutableArray buttons = NSMutableArray.arrayWithCapacity(buttonCount);
				// Buttons are stretched proportionally to fill the inner width. For example, an
				// inner width of 300 with buttons 100 and 50 wide gives a ratio of 3, so the
				// buttons become 300 and 150 wide, laid left to right. With no buttons the loop
				// does not run.
				float ratio = (frameSize.width) / buttonWidth;
				float moveRight = -offset.x;
				for (int i = 0; i < buttonCount; i++)
				{
					PopupButtonDescription buttonDesc = (PopupButtonDescription)_description.buttonDescriptions.objectAtIndex(i);
					float width1 = buttonDesc.size.width * ratio;
					var button = PopupButton.popupButtonWithDesc(buttonDesc, this, new CGRect(moveRight, -offset.y + buttonsHeight, width1, buttonsHeight));
					moveRight += width1;
					buttons.addObject(button);
				}
				// Separate retained array, released in dealloc.
				_buttons = new NSArray().initWithArray(buttons);

				// Clicks stay blocked and the background starts at scale 0 until the in-animation
				// finishes and calls scaleUpFinished.
				_ignoreClicks = true;
				_bg.scale = 0.0f;

                Utils.addPopupInAnimation(_bg, CCCallFunc.actionWithTarget(this, new SEL("scaleUpFinished")));
			}
			return this;
		}

		#endregion

		#region Methods

		public override void dealloc()
		{
			_buttons.release();
			_description.release();
			base.dealloc();
		}
    
		public void scaleUpFinished()
		{
			_ignoreClicks = false;
		}

		public void scaleDownFinished()
		{
			unschedule(new SEL("scaleDownFinished"));

			// Removal is deferred to clean rather than done inside the animation callback.
			schedule(new SEL("clean"));

			safePerformSelector(_description.endSelector, _target);
			// Runs after the end selector. _clickedButton was set in callbackOptionMade, the only
			// place in this class that starts the out-animation.
			safePerformSelector(_clickedButton.description.selector, _target);
		}

		public void clean()
		{
			unschedule(new SEL("clean"));
			parent.removeChild(this, true);
		}

		public void callbackOptionMade(PopupButton item)
		{
			// Only the first click after the in-animation is accepted; later clicks are dropped.
			if (!_ignoreClicks)
			{
				_ignoreClicks = true;
				_clickedButton = item;

                Utils.addPopupOutAnimation(_bg, CCCallFunc.actionWithTarget(this, new SEL("scaleDownFinished")));
			}
		}
        #endregion
    }
}
