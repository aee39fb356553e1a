// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCBitmapFontAtlas, text from an AngelCode BMFont (.fnt text format), one sprite per glyph
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace cocos2d
{
	public class CCBitmapFontAtlas : CCSpriteBatchNode, CCRGBAProtocol
	{
		// a parsed .fnt file
		class FontConfiguration
		{
			public float commonHeight;
			public string atlasName;
			public Dictionary<int, FontDef> chars = new Dictionary<int, FontDef>();
		}

		struct FontDef
		{
			public CGRect rect;
			public float xOffset, yOffset, xAdvance;
		}

		static Dictionary<string, FontConfiguration> configurations_ = new Dictionary<string, FontConfiguration>();

		FontConfiguration configuration_;
		string string_ = "";
		byte opacity_ = 255;
		ccColor3B color_ = ccColor3B.ccWHITE;

		public CCBitmapFontAtlas()
		{
		}

		public static CCBitmapFontAtlas bitmapFontAtlasWithString(string text, string fntFile)
		{
			return new CCBitmapFontAtlas().initWithString(text, fntFile);
		}

		public static void purgeCachedData()
		{
			configurations_.Clear();
		}

		public CCBitmapFontAtlas initWithString(string text, string fntFile)
		{
			configuration_ = configurationWithFile(fntFile);
			initWithFile(configuration_.atlasName, (uint)Math.Max(1, text != null ? text.Length : 0));
			opacity_ = 255;
			color_ = ccColor3B.ccWHITE;
			anchorPoint = new CGPoint(0.5f, 0.5f);
			setString(text);
			return this;
		}

		static FontConfiguration configurationWithFile(string fntFile)
		{
			FontConfiguration config;
			fntFile = fntFile ?? "";
			if (configurations_.TryGetValue(fntFile, out config))
				return config;
			config = parse(fntFile);
			configurations_[fntFile] = config;
			return config;
		}

		// "Content\name.fnt": lines "common lineHeight=..", "page id=0 file=".."", "char id=.. x=.. y=.. width=.. height=.. xoffset=.. yoffset=.. xadvance=.."
		static FontConfiguration parse(string fntFile)
		{
			FontConfiguration config = new FontConfiguration();
			string path = fntFile.Replace('/', '\\');
			if (!path.StartsWith("Content\\"))
				path = "Content\\" + path;
			string contents = NSBundle._readFileAsString(path) ?? "";
			foreach (string rawLine in contents.Split('\n'))
			{
				string line = rawLine.Trim();
				if (line.StartsWith("common "))
				{
					config.commonHeight = value(line, "lineHeight");
				}
				else if (line.StartsWith("page "))
				{
					string file = text(line, "file");
					string dir = Path.GetDirectoryName(path.Substring("Content\\".Length).Replace('\\', '/')).Replace('/', '\\');
					config.atlasName = dir.Length > 0 ? dir + "\\" + file : file;
				}
				else if (line.StartsWith("char "))
				{
					FontDef def = new FontDef();
					def.rect = new CGRect(value(line, "x"), value(line, "y"), value(line, "width"), value(line, "height"));
					def.xOffset = value(line, "xoffset");
					def.yOffset = value(line, "yoffset");
					def.xAdvance = value(line, "xadvance");
					config.chars[(int)value(line, "id")] = def;
				}
			}
			if (config.atlasName == null)
				config.atlasName = Path.GetFileNameWithoutExtension(path.Replace('\\', '/')) + ".png";
			return config;
		}

		static string text(string line, string key)
		{
			int i = line.IndexOf(" " + key + "=", StringComparison.Ordinal);
			if (i < 0)
				return "";
			i += key.Length + 2;
			if (i < line.Length && line[i] == '"')
			{
				int end = line.IndexOf('"', i + 1);
				return end < 0 ? line.Substring(i + 1) : line.Substring(i + 1, end - i - 1);
			}
			int stop = line.IndexOf(' ', i);
			return stop < 0 ? line.Substring(i) : line.Substring(i, stop - i);
		}

		static float value(string line, string key)
		{
			float v;
			float.TryParse(text(line, key), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
			return v;
		}

		public void setString(string newString)
		{
			string_ = newString ?? "";
			foreach (object o in children_.items)
				((CCNode)o).visible = false;
			createFontChars();
		}

		// one sprite per character (reused by tag), placed as cocos2d does; the content size is the text's
		void createFontChars()
		{
			float commonHeight = configuration_.commonHeight;
			float nextFontPositionX = 0;
			float longestLine = 0;
			int quantityOfLines = 1;
			foreach (char ch in string_)
			{
				if (ch == '\n')
					quantityOfLines++;
			}
			float totalHeight = commonHeight * quantityOfLines;
			float nextFontPositionY = -(commonHeight - commonHeight * quantityOfLines);

			for (int i = 0; i < string_.Length; i++)
			{
				char c = string_[i];
				if (c == '\n')
				{
					nextFontPositionX = 0;
					nextFontPositionY -= commonHeight;
					continue;
				}
				FontDef fontDef;
				configuration_.chars.TryGetValue(c, out fontDef);
				CGRect rect = fontDef.rect;

				CCSprite fontChar = getChildByTag(i) as CCSprite;
				if (fontChar == null)
				{
					fontChar = (CCSprite)new CCSprite().initWithBatchNode(this, rect);
					addChild(fontChar, 0, i);
				}
				else
				{
					fontChar.setTextureRect(rect);
					fontChar.visible = true;
				}

				float yOffset = commonHeight - fontDef.yOffset;
				fontChar.position = new CGPoint(nextFontPositionX + fontDef.xOffset + rect.size.width / 2.0f,
					nextFontPositionY + yOffset - rect.size.height / 2.0f);
				// Kerning pairs in the .fnt file are never read, since parse only handles common,
				// page and char lines, so the pen moves by xadvance alone. cocos2d-iphone's
				// CCBitmapFontAtlas also adds the kerning amount for each pair of neighbouring
				// characters.
				nextFontPositionX += fontDef.xAdvance;

				fontChar.opacity = opacity_;
				fontChar.color = color_;

				if (longestLine < nextFontPositionX)
					longestLine = nextFontPositionX;
			}
			contentSize = new CGSize(longestLine, totalHeight);
		}

		#region Colour and opacity (CCRGBAProtocol)

		public byte opacity
		{
			get { return opacity_; }
			set { setOpacity(value); }
		}

		public ccColor3B color
		{
			get { return color_; }
			set { setColor(value); }
		}

		public void setOpacity(byte anOpacity)
		{
			opacity_ = anOpacity;
			foreach (object o in children_.items)
			{
				CCSprite sprite = o as CCSprite;
				if (sprite != null)
					sprite.opacity = opacity_;
			}
		}

		public void setColor(ccColor3B color3)
		{
			color_ = color3;
			foreach (object o in children_.items)
			{
				CCSprite sprite = o as CCSprite;
				if (sprite != null)
					sprite.color = color_;
			}
		}

		#endregion
	}
}
