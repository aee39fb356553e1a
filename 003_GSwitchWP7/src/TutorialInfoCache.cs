/*
 * Lazily builds a read-only map from tutorial key to TutorialInfo on the first sharedCache call by
 * reading tutorialInfos.plist. It localizes each text and scales positions and sizes by
 * global.IPADTOLOCAL. Some keys get a different size or animation offset when their localized text
 * contains a line break. clearCache releases the instance, so the next sharedCache call reloads
 * the plist, and getInfo looks entries up by key.
 */
using System;

public class TutorialInfoCache : NSObject
{
	private const string TI_TEXT_NAME = "text";
	private const string TI_ANIMINFO_NAME = "animInfo";
	private const string TI_POS_X_NAME = "posX";
	private const string TI_POS_Y_NAME = "posY";
	
	private static TutorialInfoCache _texInfoCache = null;
	/// <summary>
	/// Creates the instance on first use, and later calls return that same object until clearCache
	/// drops it.
	/// </summary>
	public static TutorialInfoCache sharedCache()
	{
		if (_texInfoCache == null)
		{
			_texInfoCache = new TutorialInfoCache().init() as TutorialInfoCache;
		}
		
		return _texInfoCache;
	}
	
	public static void clearCache()
	{
		if (_texInfoCache != null)
		{
			_texInfoCache.release();
			_texInfoCache = null;
		}
	}
	
	public override object init()
	{
		if (base.init() != null)
		{
			NSMutableDictionary plistData = NSMutableDictionary.dictionaryWithContentsOfFile(CCFileUtils.fullPathFromRelativePath("tutorialInfos.plist"));
			
			NSMutableDictionary<TutorialInfo> temp = NSMutableDictionary<TutorialInfo>.dictionaryWithCapacity(plistData.count());
			
			NSArray keys = plistData.allKeys();
			foreach (string key in keys)
			{
				NSDictionary infoDic = (NSDictionary)plistData.objectForKey(key);
				
				String text = null;
				text = (String)infoDic.objectForKey(TI_TEXT_NAME);
				// The string read from the plist is passed to NSLocalizedString as the key, and
				// all later checks run on the localized result.
				text = NSObject.NSLocalizedString(text, "Tutorial screen data");
				CGPoint pos = new CGPoint(infoDic.objectForKey(TI_POS_X_NAME).floatValue() * global.IPADTOLOCAL,
				                          infoDic.objectForKey(TI_POS_Y_NAME).floatValue() * global.IPADTOLOCAL);
				// Position is scaled first and then lowered by 10 unscaled units, so posY 100 with
				// an IPADTOLOCAL of 0.5 gives 40.
				pos.y -= 10;

				var sizeX = infoDic.objectForKey("sizeX").floatValue() * global.IPADTOLOCAL;
				var sizeY = infoDic.objectForKey("sizeY").floatValue() * global.IPADTOLOCAL;

				// For tut1 under the "de" language code, the width grows by 80 scaled units on top
				// of the plist value.
				if (key == "tut1" && NSBundle.CurrentLanguage == "de")
				{
					sizeX += 80 * global.IPADTOLOCAL;
				}

				if (key == "tut1" || key == "tut2")
				{
					// A multi-line text overwrites posY inside the plist's own animInfo dictionary
					// in place. Because that same dictionary is handed to TutorialInfo below, the
					// new value is what the screen reads.
					if (text.Contains("\n"))
					{
						var animInfoCast = (infoDic.objectForKey(TI_ANIMINFO_NAME) as NSDictionary);
						// We must move the button a little bit so that there's more room for the frame
						(animInfoCast.objectForKey(TI_POS_Y_NAME) as NSNumber).replaceValue(-105);
					}
				}

				if (key == "tut3")
				{
					if (text.Contains("\n"))
					{

						// For multi-line tut3 the height is replaced outright rather than added
						// to, and the animation posY is also overwritten.
						sizeY = 270 * global.IPADTOLOCAL;

						var animInfoCast = (infoDic.objectForKey(TI_ANIMINFO_NAME) as NSDictionary);
						// We must move the button a little bit so that there's more room for the frame
						(animInfoCast.objectForKey(TI_POS_Y_NAME) as NSNumber).replaceValue(-140);

					}
				}


				CGSize size = new CGSize(sizeX, sizeY);
				
				// assumes this is already fixed and ready to be used
				TutorialInfo obj = new TutorialInfo().initWithText(text, infoDic.objectForKey(TI_ANIMINFO_NAME) as NSDictionary, size, pos).autorelease() as TutorialInfo;
				temp.setObject(obj, key);
			}
			
			// _infos is a new dictionary built from temp, and this cache holds it until dealloc
			// releases it.
			_infos = new NSDictionary<TutorialInfo>().initWithDictionary(temp);
		}
		
		return this;
	}
	
	public override void dealloc()
	{
		_infos.release();
		base.dealloc();
	}

	public TutorialInfo getInfo(String name)
	{
		return _infos.objectForKey(name);
	}
	
	private NSDictionary<TutorialInfo> _infos;
}
