// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCSpriteFrameCache, sprite frames by name, read from Zwoptex plists
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace cocos2d
{
	public class CCSpriteFrameCache : NSObject
	{
		static CCSpriteFrameCache sharedSpriteFrameCache_;

		Dictionary<string, CCSpriteFrame> spriteFrames_ = new Dictionary<string, CCSpriteFrame>();

		public static CCSpriteFrameCache sharedSpriteFrameCache()
		{
			if (sharedSpriteFrameCache_ == null)
				sharedSpriteFrameCache_ = new CCSpriteFrameCache();
			return sharedSpriteFrameCache_;
		}

		public void addSpriteFrame(CCSpriteFrame frame, string frameName)
		{
			spriteFrames_[frameName] = frame;
		}

		public void removeSpriteFrameByName(string name)
		{
			if (name != null)
				spriteFrames_.Remove(name);
		}

		// null when there is no such frame
		public CCSpriteFrame spriteFrameByName(string name)
		{
			CCSpriteFrame frame;
			if (name != null && spriteFrames_.TryGetValue(name, out frame))
				return frame;
			return null;
		}

		internal HashSet<CCTexture2D> usedTextures()
		{
			HashSet<CCTexture2D> used = new HashSet<CCTexture2D>();
			foreach (CCSpriteFrame frame in spriteFrames_.Values)
				used.Add(frame.texture);
			return used;
		}

		// "Content\X.plist" (or "X.plist"); the texture is metadata's textureFileName, else X.png
		public void addSpriteFramesWithFile(string plist)
		{
			if (plist == null)
				return;
			plist = plist.Replace('/', '\\');
			if (!plist.StartsWith("Content\\"))
			{
				string ext = Path.GetExtension(plist);
				string found = NSBundle.mainBundle().pathForResource(plist.Substring(0, plist.Length - ext.Length), ext.Length > 0 ? ext.Substring(1) : "plist");
				plist = found ?? "Content\\" + plist;
			}
			NSDictionary dict = NSDictionary.dictionaryWithContentsOfFile(plist);
			if (dict == null)
				return;

			string relative = plist.Substring("Content\\".Length);
			string dir = Path.GetDirectoryName(relative.Replace('\\', '/')).Replace('/', '\\');
			string textureName = null;
			NSDictionary metadata = dict.objectForKey("metadata") as NSDictionary;
			if (metadata != null)
			{
				textureName = metadata.objectForKey("realTextureFileName") as string;
				if (textureName == null)
					textureName = metadata.objectForKey("textureFileName") as string;
			}
			if (textureName == null)
				textureName = Path.GetFileNameWithoutExtension(relative.Replace('\\', '/')) + ".png";
			if (dir.Length > 0)
				textureName = dir + "\\" + textureName;

			CCTexture2D texture = CCTextureCache.sharedTextureCache().addImage(textureName);
			addSpriteFramesWithDictionary(dict, texture);
		}

		void addSpriteFramesWithDictionary(NSDictionary dict, CCTexture2D texture)
		{
			NSDictionary metadata = dict.objectForKey("metadata") as NSDictionary;
			NSDictionary frames = dict.objectForKey("frames") as NSDictionary;
			if (frames == null)
				return;
			int format = metadata != null ? (int)number(metadata.objectForKey("format")) : 0;

			foreach (string name in frames)
			{
				if (spriteFrames_.ContainsKey(name))
					continue;
				NSDictionary f = frames.objectForKey(name) as NSDictionary;
				if (f == null)
					continue;
				CCSpriteFrame frame;
				// Every format other than 0 is read with the string keys, and only format 2 reads
				// rotated, so an unknown format still yields frames; cocos2d stops such a plist
				// with an assertion.
				if (format == 0)
				{
					CGRect rect = new CGRect(number(f.objectForKey("x")), number(f.objectForKey("y")),
						number(f.objectForKey("width")), number(f.objectForKey("height")));
					CGPoint offset = new CGPoint(number(f.objectForKey("offsetX")), number(f.objectForKey("offsetY")));
					CGSize original = new CGSize(Math.Abs(number(f.objectForKey("originalWidth"))), Math.Abs(number(f.objectForKey("originalHeight"))));
					frame = new CCSpriteFrame().initWithTexture(texture, rect, offset, original, false);
				}
				else
				{
					CGRect rect = NSObject.CGRectFromString(f.objectForKey("frame") as string ?? "");
					CGPoint offset = NSObject.CGPointFromString(f.objectForKey("offset") as string ?? "");
					CGSize original = NSObject.CGSizeFromString(f.objectForKey("sourceSize") as string ?? "");
					bool rotated = format == 2 && number(f.objectForKey("rotated")) != 0;
					frame = new CCSpriteFrame().initWithTexture(texture, rect, offset, original, rotated);
				}
				spriteFrames_[name] = frame;
			}
		}

		// plist values: NSNumber (integer, real, bool) or strings
		static float number(object o)
		{
			if (o == null)
				return 0;
			if (o is NSNumber)
				return ((NSNumber)o).floatValue();
			if (o is bool)
				return (bool)o ? 1 : 0;
			if (o is string)
			{
				string s = (string)o;
				if (s == "true" || s == "YES")
					return 1;
				float v;
				float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
				return v;
			}
			return Convert.ToSingle(o, CultureInfo.InvariantCulture);
		}
	}
}
