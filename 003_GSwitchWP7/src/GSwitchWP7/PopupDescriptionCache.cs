/*
 * Keeps a lazily created shared cache. The cache parses popups.plist once into PopupDescription
 * objects keyed by popup name, and builds Popup nodes from them centred in the window. clearCache
 * releases the shared instance, so the next request re-reads the file.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GSwitchWP7
{
	public class PopupDescriptionCache : NSObject
	{
		#region Fields

		NSDictionary _popupDescriptions;

		static PopupDescriptionCache _cache = null;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates the shared instance on the first call; later calls return the same instance
		/// until clearCache runs.
		/// </summary>
		public new static PopupDescriptionCache sharedPopupDescriptionCache()
		{
			if (_cache == null)
			{
				_cache = (PopupDescriptionCache)new PopupDescriptionCache().init();
			}
			return _cache;
		}

		#endregion

		#region Methods

		public static void clearCache()
		{
			if (_cache != null)
			{
				_cache.release();
				_cache = null;
			}
		}

		public override object init()
		{
			if (base.init() != null)
			{
				NSMutableDictionary descriptions = NSMutableDictionary.dictionary();
				// Each top-level key of the file is a popup name, and its value is the dictionary
				// given to PopupDescription.initFromData.
				NSDictionary rawData = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("popups.plist"));

				foreach (string key in rawData.allKeys())
				{
					var data = ((PopupDescription)new PopupDescription().initFromData((NSDictionary)rawData.objectForKey(key), key)).autorelease();
					descriptions.setObject(data, key);
				}

				// Stored as a separate dictionary of the parsed descriptions, released in dealloc.
				_popupDescriptions = new NSDictionary().initWithDictionary(descriptions);
			}
			return this;
		}

		public override void dealloc()
		{
			_popupDescriptions.release();
			base.dealloc();
		}

		public static Popup popupWithDescriptionName(string name, object target)
		{
			return sharedPopupDescriptionCache().popupWithDescriptionNameImp(name, target);
		}

		public Popup popupWithDescriptionNameImp(string name, object target)
		{
			PopupDescription desc = (PopupDescription)_popupDescriptions.objectForKey(name);
			// An unknown name fails this assertion.
			NSObject.NSAssert(desc, "popup description not found");
			var p = Popup.popupWithDescription(desc, target);
			p.anchorPoint = new CGPoint(0.5f, 0.5f);

			// Half the window size gives the window centre, where the popup is placed.
			var s = CCDirector.sharedDirector().winSize();
			s.width = s.width * 0.5f;
			s.height = s.height * 0.5f;

			p.position = new CGPoint(s.width, s.height);

			return p;
		}

		#endregion
	}
}
