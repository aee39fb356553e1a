// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCLabel, a text sprite drawn with an XNA SpriteFont (UIFont)
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace cocos2d
{
	public class CCLabel : CCSprite
	{
		string string_ = "";
		string fontName_;
		float fontSize_;
		int alignment_ = (int)CCTextAlignment.CCTextAlignmentCenter;
		CGSize dimensions_;
		bool hasDimensions_;
		UIFont font_;
		CGSize fontDimensions_;

		public CCLabel()
		{
		}

		public static CCLabel labelWithString(string text, string fontName, float fontSize)
		{
			return new CCLabel().initWithString(text, fontName, fontSize);
		}

		public static CCLabel labelWithString(string text, CGSize dimensions, CCTextAlignment alignment, string fontName, float fontSize)
		{
			return labelWithString(text, dimensions, (int)alignment, fontName, fontSize);
		}

		public static CCLabel labelWithString(string text, CGSize dimensions, int alignment, string fontName, float fontSize)
		{
			CCLabel label = new CCLabel();
			label.dimensions_ = dimensions;
			label.hasDimensions_ = true;
			label.alignment_ = alignment;
			return label.initWithString(text, fontName, fontSize);
		}

		public CCLabel initWithString(string text, string fontName, float fontSize)
		{
			init();
			fontName_ = fontName;
			fontSize_ = fontSize;
			// the text is drawn from the font; the texture only answers texture parameter calls
			texture_ = new CCTexture2D();
			font_ = UIFont.fontWithName(fontName, fontSize);
			setString(text);
			return this;
		}

		// the size of the text itself (the label's box may be larger when it has dimensions)
		public CGSize fontDimensions
		{
			get { return fontDimensions_; }
		}

		public void setString(string text)
		{
			string_ = text ?? "";
			fontDimensions_ = measure(string_);
			contentSize = hasDimensions_ ? dimensions_ : fontDimensions_;
		}

		CGSize measure(string text)
		{
			if (font_ != null && font_._SpriteFont != null)
				return new CGSize(font_._SpriteFont.MeasureString(text));
			// estimate without a font: about half an em per character, 1.2 lines per line
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Math.Max(longest, line.Length);
			return new CGSize((float)Math.Ceiling(longest * fontSize_ * 0.55f), (float)Math.Ceiling(lines.Length * fontSize_ * 1.2f));
		}

		public override void draw()
		{
			if (Cocos2DGame.graphicsDevice == null || font_ == null || font_._SpriteFont == null || string_.Length == 0)
				return;
			float a = opacity_ / 255f;
			ccColor3B c = color;
			Color color4 = new Color((int)(c.r * a), (int)(c.g * a), (int)(c.b * a), opacity_);
			XNAGlue.DrawFont(font_._SpriteFont, string_, color4, alignment_, contentSize_);
		}

		// pads every line with spaces so that it lines up left, centred or right in the widest line
		public static string ApplyTextAlignment(string text, SpriteFont font, int alignment)
		{
			if (text == null || alignment == (int)CCTextAlignment.CCTextAlignmentLeft)
				return text;
			string[] lines = text.Split('\n');
			float widest = 0;
			foreach (string line in lines)
				widest = Math.Max(widest, font.MeasureString(line).X);
			float space = font.MeasureString(" ").X;
			if (space <= 0)
				return text;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				float missing = widest - font.MeasureString(lines[i]).X;
				if (alignment == (int)CCTextAlignment.CCTextAlignmentCenter)
					missing /= 2;
				if (i > 0)
					sb.Append('\n');
				sb.Append(' ', (int)(missing / space));
				sb.Append(lines[i]);
			}
			return sb.ToString();
		}
	}
}
