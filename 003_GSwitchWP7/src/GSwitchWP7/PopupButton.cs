/*
 * Wraps one popup button. It renders its description onto the popup background, keeps the returned
 * highlight node, and adds a CallbackButtonMenuItem to the popup's menu. A click plays a sound and
 * reports this button to the popup. A selection change passes the item's selected state to the
 * description along with the highlight node.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
	public class PopupButton : NSObject
	{
		#region Properties

		public PopupButtonDescription description
		{
			get
			{
				return _desc;
			}
		}

		#endregion

		#region Fields

		Popup _popup;
		PopupButtonDescription _desc;
		CGRect _rect;
		CCNode _highlightNode;

		#endregion

		#region Static methods

		public static PopupButton popupButtonWithDesc(PopupButtonDescription desc, Popup popup, CGRect rect)
		{
			return ((PopupButton)new PopupButton().initButtonWithDesc(desc, popup, rect)).autorelease();
		}

		#endregion

		#region Constructors

		public virtual object initButtonWithDesc(PopupButtonDescription desc, Popup popup, CGRect rect)
		{
			if (base.init() != null)
			{
				_popup = popup;
				// Retained here and released in dealloc.
				_desc = desc.retain();
				_rect = rect;

				_highlightNode = _desc.renderTo(rect, popup.bg);

				CallbackButtonMenuItem button = CallbackButtonMenuItem.CallbackButtonMenuItemWithTarget(this, new SEL("buttonClicked"), new SEL("buttonSelected"));
				// The rect origin is the button's top-left corner, so the hit area starts
				// rect.size.height lower to cover the same band.
				button.setRect(new CGPoint(rect.origin.x, (rect.origin.y - rect.size.height)), new CGSize(rect.size.width, rect.size.height));

				((CCNode)popup.menu).addChild(button);
			}

			return this;
		}

		#endregion

		#region Methods

		public override void dealloc()
		{
			_desc.release();
			base.dealloc();
		}

		public void buttonClicked(CallbackButtonMenuItem buttonClicked)
		{
			SoundManager.sharedManager().playSound("gs_click.mp3");
			this._popup.callbackOptionMade(this);
		}

		public void buttonSelected(CallbackButtonMenuItem buttonClicked)
		{
			// The description updates the highlight node it returned from renderTo, based on
			// whether the menu item is selected.
			this._desc.setSelected(this._highlightNode, buttonClicked.isSelected);
		}

		#endregion
	}
}
