/*
 * Shares one lazily created instance that keeps parsed frame descriptions, keyed by plist name.
 * framedSpriteWithName loads a description from the main bundle the first time a name is asked for
 * and reuses the stored dictionary after that. Each call still builds and returns a new
 * autoreleased FramedSprite, so only the descriptions are shared. clearCache releases the instance
 * and its dictionaries, and the next access builds a fresh one.
 */
using System;

public class FramedSpriteCache : NSObject
{
    private NSMutableDictionary _framedSpritesDescriptions;
    private static FramedSpriteCache _cache;
	
	#region Objective-C static
	/// <summary>
	/// Created on first access; after clearCache the next call creates a new instance.
	/// </summary>
	public static FramedSpriteCache sharedFramedSpriteCache() {
		if(_cache == null) {
			_cache = (new FramedSpriteCache()).init() as FramedSpriteCache;
		}
		
		return _cache;
	}
	
	public static void clearCache() {
		if(_cache != null) {
			_cache.release();
			_cache = null;
		}
	}
	#endregion
	#region Objective-C yep
	public override object init() {
		if(base.init() != null) {
			_framedSpritesDescriptions = new NSMutableDictionary().initWithCapacity(10);
		}
		
		return this;
	}
	
	public override void dealloc() {
		_framedSpritesDescriptions.release();
		
		base.dealloc();
	}
	
	// Custom
	public static FramedSprite framedSpriteWithName(String name) {
		return sharedFramedSpriteCache().framedSpriteWithNameImp(name);
	}
	
	/// <summary>
	/// Only the parsed dictionary is cached; each call returns a separate sprite built from it.
	/// </summary>
	public FramedSprite framedSpriteWithNameImp(String name) {
		
		NSDictionary dictionary = (NSDictionary)_framedSpritesDescriptions.objectForKey(name);
		
		if(dictionary == null) {
			String filepath = NSBundle.mainBundle().pathForResource(name, "plist", null);
			dictionary = NSDictionary.dictionaryWithContentsOfFile(filepath);
			// Stored under the requested name, so later calls skip the file read.
			_framedSpritesDescriptions.setObject(dictionary, name);
		}
		
		NSObject.NSAssert(dictionary, "framed sprite description not found");
		
		FramedSprite framedSprite = FramedSprite.framedSpriteWithDictionary(dictionary);
		
		return framedSprite;
	}
	#endregion
}
