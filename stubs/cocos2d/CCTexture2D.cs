// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCTexture2D, an image loaded from Content (size known without a graphics device)
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace cocos2d
{
	public class CCTexture2D : NSObject
	{
		// set by the glue (XNAGlue.Init)
		public static ContentManager contentManager;

		Texture2D texture_;
		int pixelsWide_;
		int pixelsHigh_;
		bool aliased_;

		// the XNA texture (null when there is no graphics device)
		public Texture2D name { get { return texture_; } }
		public int pixelsWide { get { return pixelsWide_; } }
		public int pixelsHigh { get { return pixelsHigh_; } }
		public CGSize contentSize { get { return new CGSize(pixelsWide_, pixelsHigh_); } }

		public CCTexture2D initWithFile(string path)
		{
			GraphicsDevice device = Cocos2DGame.graphicsDevice;
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (ext == ".xnb" || ext == "")
			{
				// content-pipeline asset: "Content\name[.xnb]" -> "name"
				if (device == null || contentManager == null)
					return null;
				string asset = path.Replace('/', '\\');
				if (asset.StartsWith("Content\\"))
					asset = asset.Substring("Content\\".Length);
				if (ext != "")
					asset = asset.Substring(0, asset.Length - ext.Length);
				texture_ = contentManager.Load<Texture2D>(asset);
			}
			else
			{
				byte[] bytes = NSBundle._readFileAsBinary(path);
				if (bytes == null)
					return null;
				if (device != null)
				{
					using (MemoryStream stream = new MemoryStream(bytes))
					{
						// cocos2d blends with premultiplied alpha (GL_ONE, GL_ONE_MINUS_SRC_ALPHA)
						texture_ = Texture2D.FromStream(device, stream, DefaultColorProcessors.PremultiplyAlpha);
					}
				}
				else if (!readPngSize(bytes, out pixelsWide_, out pixelsHigh_))
				{
					return null;
				}
			}
			if (texture_ != null)
			{
				pixelsWide_ = texture_.Width;
				pixelsHigh_ = texture_.Height;
			}
			return this;
		}

		// width/height from the PNG IHDR chunk (bytes 16..23, big-endian)
		static bool readPngSize(byte[] b, out int width, out int height)
		{
			width = height = 0;
			if (b.Length < 24 || b[0] != 0x89 || b[1] != (byte)'P' || b[2] != (byte)'N' || b[3] != (byte)'G')
				return false;
			width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
			height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
			return true;
		}

		public void setAliasTexParameters()
		{
			// The filter is only stored here and takes effect at the next bind(); cocos2d-iphone
			// sets the GL texture parameters at once.
			aliased_ = true;
		}

		public void setAntiAliasTexParameters()
		{
			aliased_ = false;
		}

		// binds the texture for the next gl draw (only called with a graphics device)
		internal void bind()
		{
			NSObject.glBindTexture(gl.GL_TEXTURE_2D, texture_);
			Cocos2DGame.graphicsDevice.SamplerStates[0] = aliased_ ? SamplerState.PointClamp : SamplerState.LinearClamp;
		}
	}
}
