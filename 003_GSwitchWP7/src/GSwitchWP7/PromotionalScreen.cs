/*
 * Shows a promotional panel centred in the window, with a framed background, artwork, a red later
 * button and a green buy button, scaled in by a popup animation. Once the in-animation calls
 * fadeInComplete, tick counts down from 10 seconds on the later button's label and then replaces
 * the label with localized later text. The later button calls the target's later selector only
 * after the countdown has ended. The buy button opens the Marketplace through Guide and then calls
 * the same selector. initNoCoundownWithLaterSelector skips the wait by marking the countdown as
 * ended at once.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
	public class PromotionalScreen : CCNode
	{
		#region Constants
		
		const float COUNTDOWN_INITIAL_VALUE = 10.0f;
		const string BUY_NOW_TEXT = "BUY NOW";
		const string BUY_LATER_TEXT = "LATER";
		/// <summary>
		/// Each button has a highlight tag and a normal tag at twice that value; selectSelector
		/// relies on this doubling to find the pair from the item's userData.
		/// </summary>
		const int RED_HL_TAG = 1;
		const int RED_NORMAL_TAG = RED_HL_TAG * 2;
		const int GREEN_HL_TAG = 3;
		const int GREEN_NORMAL_TAG = GREEN_HL_TAG * 2;

		#endregion

		#region Properties

		/// <summary>
		/// Multiplier applied to every hard-coded size, position and font size below.
		/// </summary>
		static float IPADTOLOCAL { get { return Manager.sharedManager().configuration.iPadToLocal; } }

		#endregion

		#region Fields

		CCMenu _menu;
		CCLabel _buyLaterText;
		CCLabel _buyNowText;
		float _countdownValue;
		bool _startCountdown, _endCountdown, _acceptInput;
		SEL _buyLaterSelector;
		object _target;

		#endregion

		#region Static methods

		#endregion

		#region Constructors

		#endregion

		#region Methods

		public void createFrame(CGPoint pos, CGSize size)
		{
			//Round position to an integral value
			CGPoint rpos = new CGPoint((int)pos.x, (int)pos.y);

			// The framed sprite is centred on rpos, and its size is rounded to the closest size it
			// supports.
			FramedSprite desiredSprite = null;
			desiredSprite = FramedSpriteCache.framedSpriteWithName("FramedSprite1Desc");
			base.addChild(desiredSprite, 0);
			desiredSprite.anchorPoint = new CGPoint(0.5f, 0.5f);
			desiredSprite.requestSize(size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
			desiredSprite.position = rpos;
		}

		public CCLabel createText(string text, CGPoint pos, float size)
		{
			// Font size is scaled by the same multiplier as the layout values.
			float labelSize = size * IPADTOLOCAL;
			CCLabel l = CCLabel.labelWithString(text, "defaultFont", labelSize);
			l.position = pos;
			return l;
		}

		/// <summary>
		/// userData holds the highlight tag, and the normal sprite's tag is twice that. When the
		/// item is selected, the highlight shows and the normal sprite hides. For example, the
		/// green item holds 3, so the sprites tagged 3 and 6 swap.
		/// </summary>
		public void selectSelector(CCMenuItem item)
		{

			var red = base.getChildByTag(item.userData.intValue());
			if (red != null)
			{
				var green = base.getChildByTag(item.userData.intValue() * 2);
				green.visible = !item.isSelected;
				red.visible = item.isSelected;
			}
		}

		public void clickBuyLater(CCMenuItem item)
		{
			SoundManager.sharedManager().playSound("gs_click.mp3");
			// Does nothing until the countdown has ended, and then only if a later selector and a
			// target are set and the target responds to the selector.
			if (this._endCountdown && this._buyLaterSelector != null && this._target != null && this._target.respondsToSelector(this._buyLaterSelector))
			{
				this._target.performSelector(this._buyLaterSelector);
			}
		}

		public void clickBuyNow(CCMenuItem item)
		{
			SoundManager.sharedManager().playSound("gs_click.mp3");
			NSDictionary.dictionaryWithObject("promo screen", "place");

			// Opens the Marketplace for the first player, then calls the later selector under the
			// same checks except the countdown.
			Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);

			if (_buyLaterSelector != null && _target != null && _target.respondsToSelector(_buyLaterSelector))
			{
				_target.performSelector(_buyLaterSelector);
			}
		}

		/// <summary>
		/// Type 0 builds the red later button, type 1 the green buy button, and any other value
		/// adds nothing. Each button gets a normal sprite, a hidden highlight sprite at pos, and a
		/// menu item whose hit rect is size centred on pos.
		/// </summary>
		public void createButton(CGPoint pos, CGSize size, int type)
		{
			CallbackButtonMenuItem holder = null;
			if (type == 0)
			{
				holder = CallbackButtonMenuItem.callbackButtonMenuItemWithTarget(this, new SEL("clickBuyLater"), new SEL("selectSelector"));
				holder.userData = NSNumber.numberWithInt(RED_HL_TAG);

				var f = Utils.getSpriteFrame("redOff");
				var btn = CCSprite.spriteWithSpriteFrame(f);
				btn.position = pos;
                this.addChild(btn, 1, RED_NORMAL_TAG);

				f = Utils.getSpriteFrame("redOn");
				btn = CCSprite.spriteWithSpriteFrame(f);
				btn.position = pos;
				btn.visible = false;
                this.addChild(btn, 1, RED_HL_TAG);
			} else if (type == 1)
			{
				holder = CallbackButtonMenuItem.callbackButtonMenuItemWithTarget(this, new SEL("clickBuyNow"), new SEL("selectSelector"));
				holder.userData = NSNumber.numberWithInt(GREEN_HL_TAG);

				var f = Utils.getSpriteFrame("greenOff");
				var btn = CCSprite.spriteWithSpriteFrame(f);
				btn.position = pos;
                this.addChild(btn, 1, GREEN_NORMAL_TAG);

				f = Utils.getSpriteFrame("greenOn");
				btn = CCSprite.spriteWithSpriteFrame(f);
				btn.position = pos;
				btn.visible = false;
                this.addChild(btn, 1, GREEN_HL_TAG);

			} else {

				return;
			}
			this._menu.addChild(holder);
			holder.setRect(new CGPoint(pos.x - size.width * 0.5f, pos.y - size.height * 0.5f), size);
		}

		public override object init()
		{
			if (base.init() != null)
			{
				var p = CCDirector.sharedDirector().winSize();
				_menu = CCMenu.menuWithItems(null, new object[0]);
				base.addChild(_menu, 10);

				// The absorbing item spans -10000 to 10000 on both axes, sits above the buttons at
				// z 1000, and its area is not drawn.
				var absorb = (CallbackButtonMenuItem)((AbsorbMenuItem)new AbsorbMenuItem().init());
                _menu.addChild(absorb, 1000);
				absorb.setRect(new CGPoint(-10000, -10000), new CGSize(20000, 20000));
				absorb.drawArea = false;

				float conv = IPADTOLOCAL;
				CGPoint finalPos = new CGPoint(p.width * 0.5f, p.height * 0.5f);
				// The node sits at the window centre, so its children use coordinates relative to
				// that centre.
				base.position = finalPos;

				createFrame(CGPoint.Zero, new CGSize(800 * conv, 670 * conv));
				var s = Utils.getSpriteFrame("BuyNowElements");
				var spr = CCSprite.spriteWithSpriteFrame(s);
				spr.position = new CGPoint(0, 40 * conv);
				base.addChild(spr);

				//Create the buttons
				CGPoint redButton = new CGPoint(300 * conv, 90 * conv);
				// Button positions are given from the window's bottom-left and made node-relative
				// by subtracting the centre. For example, with conv 1 and an 800x480 window, red
				// is at (-100, -150) before the +30 shift.
				redButton = NSObject.ccpSub(redButton, finalPos);
				CGPoint greenButton = new CGPoint(730 * conv, 90 * conv);
				greenButton = NSObject.ccpSub(greenButton, finalPos);

				//Add a slight offset to compensate image imprecission
				redButton.x = redButton.x + 30;
				greenButton.x = greenButton.x + 30;

				createButton(redButton, new CGSize(422.95f * conv, 98 * conv), 0);
				createButton(greenButton, new CGSize(422.95f * conv, 98 * conv), 1);

				// Starts as "10" on the red button; updateCountdown rewrites it.
				_buyLaterText = createText("10", redButton, 26);
				base.addChild(_buyLaterText);

				string buyNowStr = NSObject.NSLocalizedString(BUY_NOW_TEXT, "Promotional screen");
				float size = 32;
				//Do not scale text in english, as it has plenty of space
				if (NSBundle.CurrentLanguage != "en")
				{
					// A non-English label containing a space is split across lines, moved down 5,
					// and shrunk from 32 to 27.
					if (buyNowStr.Contains(" "))
					{
						buyNowStr = buyNowStr.Replace(" ", "\n");
						greenButton.y = greenButton.y - 5;
						size = 27;
					}
				}
				_buyNowText = createText(buyNowStr, greenButton, size);
				base.addChild(_buyNowText);

				// The node starts at scale 0, and the in-animation calls fadeInComplete when it
				// finishes.
				Utils.addPopupInAnimation(this, CCCallFunc.actionWithTarget(this, new SEL("fadeInComplete")));
				base.scale = 0.0f;

				//Initialize the controlling variables
				_acceptInput = false;
				_startCountdown = false;
				_countdownValue = COUNTDOWN_INITIAL_VALUE;
				// tick runs every frame from here on.
				base.schedule(new SEL("tick"));
			}
			return this;
		}

		public virtual object initWithLaterSelector(SEL buyLaterSelector, object target)
		{

            // init runs first, so the selector and target are assigned after the node is built.
            this.init();
			_buyLaterSelector = buyLaterSelector;
			_target = target;

			return this;
		}

		public void fadeInComplete()
		{
			_acceptInput = true;
			_startCountdown = true;
		}

		/// <summary>
		/// Subtracts the frame time and shows the integer part. The countdown ends once the value
		/// drops below 0; for example, 9.7 shows 9, and 0.3 shows 0.
		/// </summary>
		public void updateCountdown(float dt)
		{
			_countdownValue -= dt;

			if (_countdownValue < 0.0f)
			{
				_endCountdown = true;
				_startCountdown = false;
			}

			// Round it down to an integer number
			string str = NSString.stringWithFormat("%d", (int)(_countdownValue));
			_buyLaterText.setString(str);
		}

		/// <summary>
		/// Three cases. While counting after fade-in, it updates the countdown. Once ended, it sets
		/// the localized later text. Otherwise it runs a repeating pulse on the buy label between
		/// scales 1.1 and 0.9, with 0.5 seconds per half.
		/// </summary>
		public void tick(float dt)
		{
			if (_startCountdown && !_endCountdown)
			{
				updateCountdown(dt);
			} else if (_endCountdown)
			{
				_buyLaterText.setString(NSObject.NSLocalizedString(BUY_LATER_TEXT, "Promotional screen"));
			} else
			{
				CCFiniteTimeAction action = CCEaseInOut.actionWithAction(CCScaleTo.actionWithDuration(0.5f, 1.1f), 3.0f);
				CCFiniteTimeAction action2 = CCEaseInOut.actionWithAction(CCScaleTo.actionWithDuration(0.5f, 0.9f), 3.0f);
				_buyNowText.runAction(CCRepeatForever.actionWithAction(CCSequence.actions(action, action2, null)));
			}
		}

		/// <summary>
		/// Marks the countdown as ended right away, so the later button works at once and tick
		/// shows the later text instead of numbers.
		/// </summary>
		public virtual object initNoCoundownWithLaterSelector(SEL buyLaterSelector, object target)
		{
			initWithLaterSelector(buyLaterSelector, target);
			_endCountdown = true;

			return this;
		}


		#endregion
	}
}
