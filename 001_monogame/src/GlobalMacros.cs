/*
 * Gathers the gl constants, C-style numeric limits and cocos2d-style macros as static members of
 * the partial class global. It covers min/max/clamp helpers, dictionary helpers over
 * NSMutableDictionary, random and angle conversions, and version text. The director's
 * default-GL-state and init/end macros are forwarded to ccMacros. Logging methods are marked
 * Conditional on TRACE.
 */
using System.Diagnostics;

public static partial class global
{
	public const int GL_BLEND = gl.GL_BLEND;
	public const int GL_TEXTURE_2D = gl.GL_TEXTURE_2D;
	public const int GL_DEPTH_TEST = gl.GL_DEPTH_TEST;
	public const int GL_SCISSOR_TEST = gl.GL_SCISSOR_TEST;
	public const int GL_SRC_ALPHA	= gl.GL_SRC_ALPHA;
	public const int GL_ONE_MINUS_SRC_ALPHA	= gl.GL_ONE_MINUS_SRC_ALPHA;
	public const int GL_TRIANGLE_STRIP = gl.GL_TRIANGLE_STRIP;
	public const int GL_LEQUAL = gl.GL_LEQUAL;
	public const int GL_PERSPECTIVE_CORRECTION_HINT = gl.GL_PERSPECTIVE_CORRECTION_HINT;
	public const int GL_NICEST = gl.GL_NICEST;
	public const int GL_VERTEX_ARRAY = gl.GL_VERTEX_ARRAY;
	public const int GL_COLOR_ARRAY = gl.GL_COLOR_ARRAY;
	public const int GL_TEXTURE_COORD_ARRAY = gl.GL_TEXTURE_COORD_ARRAY;
	public const int GL_FLOAT = gl.GL_FLOAT;
	public const int GL_UNSIGNED_BYTE = gl.GL_UNSIGNED_BYTE;
	public const int GL_PROJECTION = gl.GL_PROJECTION;
	public const int GL_MODELVIEW = gl.GL_MODELVIEW;
	
	//	from CCMacros.h
	
	public const int INT_MAX = 2147483647;
	public const int INT_MIN = -2147483648;

	public const int INT32_MAX = 2147483647;
	public const int INT32_MIN = -2147483648;

	public const float FLT_MAX = float.MaxValue;
	public const float FLT_MIN = float.MinValue;
	public const float FLT_EPSILON = 1e-06f;
	
	public const float M_PI = 3.14159265358979323846f;
	public const float M_PI_2 = M_PI / 2;

	public const int kItemSize = 32;
	
	public const int COCOS2D_VERSION = 0x00009905;
	
	public const int CC_BLEND_SRC = gl.GL_ONE;
	public const int CC_BLEND_DST = gl.GL_ONE_MINUS_SRC_ALPHA;

	public static int MIN( int a, int b )
	{
		return a < b ? a : b;
	}

	public static uint MIN( uint a, uint b )
	{
		return a < b ? a : b;
	}

	public static float MIN( float a, float b )
	{
		return a < b ? a : b;
	}
	
	public static int MAX( int a, int b )
	{
		return a > b ? a : b;
	}

	public static uint MAX( uint a, uint b )
	{
		return a > b ? a : b;
	}

	public static float MAX( float a, float b )
	{
		return a > b ? a : b;
	}
	
	/// <summary>
	/// Lower bound wins first. For example, with min 0 and max 10: x 5 gives 5, x -1 gives 0, and x
	/// 12 gives 10.
	/// </summary>
	public static float CLAMP( float x, float min, float max )
	{
		return ( x < min ? min : ( x < max ? x : max ) );
	}
	
	public static float kDefaultFPS
	{
		get
		{
			return 60;
		}
	}
	
	public static float M_PI_X_2
	{
		get
		{
			return M_PI * 2;
		}
	}
	
	/// <summary>
	/// Returns its argument unchanged; no rounding is applied.
	/// </summary>
	public static float RENDER_IN_SUBPIXEL( float __A__ )
	{
		return __A__;
	}

    private static string version = "cocos2d v0.99.5-beta";

	public static string cocos2dVersion()
	{
        return version;
	}
	
	public static int HASH_COUNT<K, V>( NSMutableDictionary<K, V> table ) where V : class
	{
		return table.count();
	}
	
	/// <summary>
	/// Scans values linearly and removes only the first key whose value compares equal to e. The
	/// loop breaks right after removing, so it doesn't keep enumerating a collection it has just
	/// changed.
	/// </summary>
	public static void HASH_DEL<K, V>( NSMutableDictionary<K, V> table, V e ) where V : class
	{
		foreach ( var kvp in table.items )
		{
			if ( kvp.Value == e )
			{
				table.removeObjectForKey( kvp.Key );
				break;
			}
		}
	}
	
	/// <summary>
	/// Yields null for a missing key rather than throwing.
	/// </summary>
	public static void HASH_FIND_INT<K, V>( NSMutableDictionary<K, V> table, K k, out V e ) where V : class
	{
		if ( table.items.ContainsKey( k ) )
		{
			e = table.items[ k ];
		}
		else
		{
			e = null;
		}
	}
	
	/// <summary>
	/// Assigns through the indexer, so an existing entry for k is replaced rather than duplicated.
	/// </summary>
	public static void HASH_ADD_INT<K, V>( NSMutableDictionary<K, V> table, K k, V e ) where V : class
	{
		table.items[ k ] = e;
	}
	
	//	from CCMacros.h
	
	[Conditional("TRACE")]
	public static void CCLOG( string text )
	{
	}
	
	/// <summary>
	/// Without TRACE defined, the compiler removes calls to these methods along with the evaluation
	/// of their arguments.
	/// </summary>
	[Conditional("TRACE")]
	public static void CCLOG( string text, params object[] args )
	{
		text = NSString.stringWithFormat( text, args );
	}
	
	[Conditional("TRACE")]
	public static void CCLOGINFO( string text, params object[] args )
	{
	}
	
	[Conditional("TRACE")]
	public static void CCLOGERROR( string text, params object[] args )
	{
	}
	
	public static void CC_SWAP<T>( ref T a, ref T b )
	{
		T tmp = a;
		a = b;
		b = tmp;
	}

	//	from CCPlatformMacros.h
	
	public static float CCRANDOM_MINUS1_1()
	{
		// Divides by 2^30 and subtracts 1. For example, a random value of 0 gives -1, and 2^30
		// gives 0.
		return ((float)StdC.random() / ( (1u << 30) )) - 1.0f;
	}
	
	public static float CCRANDOM_0_1()
	{
		// Divides by 2^31. For example, a random value of 2^30 gives 0.5.
		return (float)StdC.random() / ( (1u << 31) );
	}
	
	public static float CC_DEGREES_TO_RADIANS( float angle )
	{
		// The factor is pi/180, so 90 degrees gives about 1.5708.
		return angle * 0.017453292f;
	}

	public static float CC_RADIANS_TO_DEGREES( float angle )
	{
		// The factor is 180/pi, so pi radians gives about 180.
		return angle * 57.29578f;
	} 
	
	//	from CCDirector.h

	public static void CC_ENABLE_DEFAULT_GL_STATES()
	{
		ccMacros.CC_ENABLE_DEFAULT_GL_STATES();
	}
	
	public static void CC_DISABLE_DEFAULT_GL_STATES()
	{
		ccMacros.CC_DISABLE_DEFAULT_GL_STATES();
	}

	public static UIWindow CC_DIRECTOR_INIT()
	{
		return ccMacros.CC_DIRECTOR_INIT();
	}

	public static void CC_DIRECTOR_END()
	{
		ccMacros.CC_DIRECTOR_END();
	}
}
