// Stand-in for the cocos2d-iphone 0.99 C# port (not available): ccTypes (colours, vertex structs, orientation and projection enums, CCRGBAProtocol)
namespace cocos2d
{
	public struct ccColor3B
	{
		public byte r, g, b;

		/// <summary>
		/// Floats are clamped to 0..255, so 300 gives 255 and -5 gives 0; cocos2d's ccc3 takes
		/// bytes.
		/// </summary>
		public ccColor3B(float r, float g, float b)
		{
			this.r = ToByte(r);
			this.g = ToByte(g);
			this.b = ToByte(b);
		}

		internal static byte ToByte(float v)
		{
			if (v < 0) return 0;
			if (v > 255) return 255;
			return (byte)v;
		}

		public static readonly ccColor3B ccWHITE = new ccColor3B(255, 255, 255);
		public static readonly ccColor3B ccYELLOW = new ccColor3B(255, 255, 0);
		public static readonly ccColor3B ccBLUE = new ccColor3B(0, 0, 255);
		public static readonly ccColor3B ccGREEN = new ccColor3B(0, 255, 0);
		public static readonly ccColor3B ccRED = new ccColor3B(255, 0, 0);
		public static readonly ccColor3B ccBLACK = new ccColor3B(0, 0, 0);
		public static readonly ccColor3B ccGRAY = new ccColor3B(166, 166, 166);
	}

	public struct ccColor4B
	{
		public byte r, g, b, a;

		public ccColor4B(float r, float g, float b, float a)
		{
			this.r = ccColor3B.ToByte(r);
			this.g = ccColor3B.ToByte(g);
			this.b = ccColor3B.ToByte(b);
			this.a = ccColor3B.ToByte(a);
		}
	}

	public struct ccVertex3F
	{
		public float x, y, z;

		public ccVertex3F(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct ccTex2F
	{
		public float u, v;

		public ccTex2F(float u, float v)
		{
			this.u = u;
			this.v = v;
		}
	}

	public struct ccV3F_C4B_T2F
	{
		public ccVertex3F vertices;
		public ccColor4B colors;
		public ccTex2F texCoords;
	}

	public struct ccV3F_C4B_T2F_Quad
	{
		public ccV3F_C4B_T2F tl;
		public ccV3F_C4B_T2F bl;
		public ccV3F_C4B_T2F tr;
		public ccV3F_C4B_T2F br;
	}

	// Values follow UIDeviceOrientation (the glue casts to UIInterfaceOrientation).
	public enum ccDeviceOrientation
	{
		kCCDeviceOrientationPortrait = 1,
		kCCDeviceOrientationPortraitUpsideDown = 2,
		kCCDeviceOrientationLandscapeLeft = 3,
		kCCDeviceOrientationLandscapeRight = 4,

		CCDeviceOrientationPortrait = kCCDeviceOrientationPortrait,
		CCDeviceOrientationPortraitUpsideDown = kCCDeviceOrientationPortraitUpsideDown,
		CCDeviceOrientationLandscapeLeft = kCCDeviceOrientationLandscapeLeft,
		CCDeviceOrientationLandscapeRight = kCCDeviceOrientationLandscapeRight,
	}

	/// <summary>
	/// cocos2d also has a custom projection and a default that equals 3D; this enum has neither.
	/// </summary>
	public enum ccDirectorProjection
	{
		CCDirectorProjection2D = 0,
		CCDirectorProjection3D = 1,

		_2D = CCDirectorProjection2D,
	}

	public interface CCRGBAProtocol
	{
		ccColor3B color { get; }
		byte opacity { get; }
		void setColor(ccColor3B color);
		void setOpacity(byte opacity);
	}
}
