// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCTextureCache, textures cached by path
using System.Collections.Generic;
using System.IO;

namespace cocos2d
{
	public class CCTextureCache : NSObject
	{
		static CCTextureCache sharedTextureCache_;

		Dictionary<string, CCTexture2D> textures_ = new Dictionary<string, CCTexture2D>();

		public static CCTextureCache sharedTextureCache()
		{
			if (sharedTextureCache_ == null)
				sharedTextureCache_ = new CCTextureCache();
			return sharedTextureCache_;
		}

		// "Content\name.png", "Content\name.xnb" and "Content\name" name the same texture
		static string keyFor(string path)
		{
			path = path.Replace('/', '\\');
			string ext = Path.GetExtension(path);
			return ext.Length > 0 ? path.Substring(0, path.Length - ext.Length) : path;
		}

		// paths that are not bundle paths ("name.png", from plists and fonts) are looked up in the bundle
		internal static string fullPath(string path)
		{
			path = path.Replace('/', '\\');
			if (path.StartsWith("Content\\"))
				return path;
			string ext = Path.GetExtension(path);
			string name = ext.Length > 0 ? path.Substring(0, path.Length - ext.Length) : path;
			string type = ext.Length > 0 ? ext.Substring(1).ToLowerInvariant() : "png";
			if (type == "jpg" || type == "xnb")
				type = "png";
			string found = NSBundle.mainBundle().pathForResource(name, type);
			return found ?? "Content\\" + path;
		}

		public CCTexture2D addImage(string path)
		{
			if (path == null)
				return null;
			path = fullPath(path);
			string key = keyFor(path);
			CCTexture2D tex;
			if (textures_.TryGetValue(key, out tex))
				return tex;
			tex = new CCTexture2D().initWithFile(path);
			if (tex != null)
				textures_[key] = tex;
			return tex;
		}

		public void removeTextureForKey(string key)
		{
			if (key == null)
				return;
			textures_.Remove(keyFor(key));
		}

		// nothing counts references here: textures no sprite frame refers to are dropped
		public void removeUnusedTextures()
		{
			HashSet<CCTexture2D> used = CCSpriteFrameCache.sharedSpriteFrameCache().usedTextures();
			List<string> unused = new List<string>();
			foreach (KeyValuePair<string, CCTexture2D> kv in textures_)
			{
				if (!used.Contains(kv.Value))
					unused.Add(kv.Key);
			}
			foreach (string key in unused)
				textures_.Remove(key);
		}
	}
}
