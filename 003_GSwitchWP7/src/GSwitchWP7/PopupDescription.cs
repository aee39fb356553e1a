/*
 * Holds one popup's layout data, parsed from a dictionary. This covers the title and text
 * descriptions, the button descriptions, the start and end selectors, the framed sprite name, four
 * border sizes and an input-absorbing flag. Popup reads these properties to lay itself out, and
 * PopupDescriptionCache builds one instance per entry of its data file.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
	public class PopupDescription : NSObject
	{
		#region Properties

		public string name
		{
			get
			{
				return _popupName;
			}
			set 
			{
				_popupName = (value);
			}
		}

		public PopupTitleDescription title
		{
			get
			{
				return _title;
			}
			set 
			{
				_title = (value);
			}
		}

		public PopupTextDescription text
		{
			get
			{
				return _text;
			}
			set 
			{
				_text = value;
			}
		}

		public NSArray buttonDescriptions
		{
			get
			{
				return _buttonDescriptions;
			}
			set
			{
				_buttonDescriptions = value;
			}
		}

		public SEL startSelector
		{
			get
			{
				return _startSelector;
			}
			set 
			{
				_startSelector = value;
			}
		}

		public SEL endSelector
		{
			get
			{
				return _endSelector;
			}
			set 
			{
				_endSelector = value;
			}
		}

		public string framedSprite
		{
			get
			{
				return _framedSprite;
			}
			set 
			{
				_framedSprite = value;
			}
		}

		public CGPoint topLeftBorder
		{
			get
			{
				return _topLeftBorder;
			}
			set 
			{
				_topLeftBorder = value;
			}
		}

		public CGPoint bottomRightBorder
		{
			get
			{
				return _bottomRightBorder;
			}
			set 
			{
				_bottomRightBorder = value;
			}
		}

		public bool absorbAllInput
		{
			get
			{
				return _absorbAllInput;
			}
			set 
			{
				_absorbAllInput = value;
			}
		}

		#endregion

		#region Fields

		string _popupName;
		PopupTitleDescription _title;
		PopupTextDescription _text;
		NSArray _buttonDescriptions;
		SEL _startSelector, _endSelector;
		string _framedSprite;
		CGPoint _topLeftBorder, _bottomRightBorder;
		bool _absorbAllInput;

		#endregion

		#region Constructors

		/// <summary>
		/// If base init fails, the object is returned unchanged. Otherwise absorbAllInput is set to
		/// true, and nothing in data changes it.
		/// </summary>
		public virtual object initFromData(NSDictionary data, string name)
		{
			if (base.init() == null)
			{
				return this;
			}

			_absorbAllInput = true;

			this.name = name;

			// Title and text are built from the "Title" and "Text" sub-dictionaries; the
			// autoreleased objects are assigned through the properties.
			this.title = ((PopupTitleDescription)new PopupTitleDescription().initFromData((NSDictionary)data.objectForKey("Title"))).autorelease();
			this.text = ((PopupTextDescription)new PopupTextDescription().initFromData((NSDictionary)data.objectForKey("Text"))).autorelease();

			// Buttons
			NSArray ary = (NSArray)data.objectForKey("Buttons");

			// A missing "Buttons" entry yields an empty list, so the popup shows no buttons and
			// its content width comes from the text alone.
			NSMutableArray buttons = NSMutableArray.arrayWithCapacity(ary != null ? ary.count() : 0);
			if (ary != null) foreach (NSDictionary d in ary)
			{
				buttons.addObject(PopupButtonDescription.factoryAllocWithData(d));
			}
			
			// Stored as a new immutable array holding the collected button descriptions.
			this.buttonDescriptions = NSArray.arrayWithArray(buttons);

			// Selector names are read as strings and converted; Popup calls them only if the
			// target responds.
			this.startSelector = NSObject.NSSelectorFromString((string)data.objectForKey("startSelector"));
			this.endSelector = NSObject.NSSelectorFromString((string)data.objectForKey("endSelector"));

			this.framedSprite = (string)data.objectForKey("framedSprite");
			// Each border is multiplied by global.CONVERSION_FACTOR. For example, borderLeft 10
			// with a factor of 2 gives 20.
			_topLeftBorder.x = ((float)(data.objectForKey("borderLeft")).floatValue() * global.CONVERSION_FACTOR);
			_topLeftBorder.y = ((float)(data.objectForKey("borderTop")).floatValue() * global.CONVERSION_FACTOR);
			_bottomRightBorder.x = ((float)(data.objectForKey("borderRight")).floatValue() * global.CONVERSION_FACTOR);
			_bottomRightBorder.y = ((float)(data.objectForKey("borderBottom")).floatValue() * global.CONVERSION_FACTOR);

			return this;
		}

		#endregion

		#region Methods

		public override void dealloc()
		{
			// Clears the reference properties before base cleanup.
			this.name = null;
			this.title = null;
			this.text = null;
			this.framedSprite = null;
			this.buttonDescriptions = null;
			base.dealloc();
		}
		#endregion
	}
}
