/*
 * Emulates a small fixed-function GL subset on an XNA GraphicsDevice, with its own GL_* numbering
 * that only these methods interpret. SetDevice must run first: it stores the device, sets default
 * blend, rasterizer, sampler and depth states, and creates the shared BasicEffect. Enable,
 * BlendFunc, BindTexture and the pointer calls only record state in static fields. DrawArrays and
 * DrawIndexedTriangleStrip call ApplyState to load the current matrices and flags into the effect.
 * They then draw triangle strips from the recorded arrays, or from the quad stored by
 * CCQuadPointer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public static class gl
{
	public const int GL_ZERO = 0;
	public const int GL_ONE = 1;
	
	public const int GL_BLEND = 10;
	public const int GL_TEXTURE_2D = 11;
	public const int GL_DEPTH_TEST = 12;
	public const int GL_SCISSOR_TEST = 13;
	
	public const int GL_SRC_ALPHA	= 30;
	public const int GL_ONE_MINUS_SRC_ALPHA	= 31;
                
    public const int GL_TRIANGLE_STRIP = 50;
	public const int GL_LEQUAL = 52;
	public const int GL_PERSPECTIVE_CORRECTION_HINT = 53;
	public const int GL_NICEST = 54;

	public const int GL_VERTEX_ARRAY = 70;
	public const int GL_COLOR_ARRAY = 71;
	public const int GL_TEXTURE_COORD_ARRAY = 72;

	public const int GL_FLOAT = 100;
	public const int GL_UNSIGNED_BYTE = 101;

	public const int GL_PROJECTION = 120;
	public const int GL_MODELVIEW = 121;
	
	/// <summary>
	/// Set by BindTexture and by changes to texture enabling; cleared at the end of ApplyState.
	/// </summary>
	internal static bool effectModified = true;
	
	internal static BasicEffect basicEffect;
	private static GraphicsDevice graphicsDevice;
	
	private static bool textureEnabled = false;
	private static Texture2D textureBound = null;	
	private static bool blendEnabled = false;
	/// <summary>
	/// Last choice made by BlendFunc. The device receives it only while blendEnabled is true, and
	/// gets Opaque otherwise.
	/// </summary>
	private static BlendState blendState = BlendState.Opaque;
	internal static Color clearColor = Color.Black;
	private static bool scissorEnabled = false;
	/// <summary>
	/// Kept in device coordinates even while scissoring is off, so enabling the test later restores
	/// the last rectangle.
	/// </summary>
	private static Rectangle scissorRectangle;
    
    private static void NSAssert(bool value)
    {
        NSObject.NSAssert(value);
    }
    
    private static void NSAssert(bool value, string message)
    {
        NSObject.NSAssert(value, message);
    }
    
    /// <summary>
    /// Builds a fresh object each time because XNA state objects can't be changed once bound to a
    /// device. Culling is off, so strips of either winding are drawn.
    /// </summary>
    private static void RefreshRasterizerState()
    {
        RasterizerState rasterizerState = new RasterizerState();
        rasterizerState.CullMode = CullMode.None;
        rasterizerState.ScissorTestEnable = scissorEnabled;
        graphicsDevice.RasterizerState = rasterizerState;      
    }

	/// <summary>
	/// Every other method that touches graphicsDevice or basicEffect depends on this having run
	/// first.
	/// </summary>
	public static void SetDevice(GraphicsDevice device)
	{
		graphicsDevice = device;
		//	basic XNA defaults which are similar to cocos2d defaults:
		
		graphicsDevice.BlendState = BlendState.AlphaBlend;
		RefreshRasterizerState();
		graphicsDevice.SamplerStates[ 0 ] = SamplerState.LinearClamp;
		graphicsDevice.DepthStencilState = DepthStencilState.None;
		
		Matrix viewMatrix = Matrix.Identity;
		
		basicEffect = new BasicEffect( graphicsDevice )
		{
			View = viewMatrix,
			Projection = XNAGlue.ProjectionMatrix,
			VertexColorEnabled = true,
		};
		
		// Until Scissor is called, the scissor area is the whole viewport.
		scissorRectangle = graphicsDevice.Viewport.Bounds;
	}
	
	/// <summary>
	/// Only GL_TEXTURE_2D is accepted. The effect's Texture is reassigned only when a different
	/// texture is bound.
	/// </summary>
	internal static void BindTexture( int which, Texture2D texture )
	{
		NSAssert( which == GL_TEXTURE_2D );
		
		effectModified = true;
		if ( textureBound != texture )
		{
			textureBound = texture;
            basicEffect.Texture = textureBound;
		}
	}
	
	/// <summary>
	/// Maps GL factor pairs onto XNA's built-in blend states. For example, (GL_ONE,
	/// GL_ONE_MINUS_SRC_ALPHA) becomes AlphaBlend and (GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA)
	/// becomes NonPremultiplied. Any other pair asserts and becomes Opaque.
	/// </summary>
	internal static void BlendFunc( int src, int dst )
	{
		BlendState newBlendState = BlendState.Opaque;
		
		if ( src == GL_ONE && dst == GL_ONE_MINUS_SRC_ALPHA )
		{
			newBlendState = BlendState.AlphaBlend;
		}
		else
		if ( src == GL_ONE && dst == GL_ZERO )
		{
			newBlendState = BlendState.Opaque;
		}
		else
		if ( src == GL_ONE && dst == GL_ONE )
		{
			newBlendState = BlendState.Additive;
		}
		else
		if ( src == GL_SRC_ALPHA && dst == GL_ONE_MINUS_SRC_ALPHA )
		{
			newBlendState = BlendState.NonPremultiplied;
		}
		else
		{
			newBlendState = BlendState.Opaque;
			NSAssert( false );
		}
		
		blendState = newBlendState;
		graphicsDevice.BlendState = blendEnabled ? blendState : BlendState.Opaque;
	}
	
	/// <summary>
	/// Only stores the color; this class never clears the device.
	/// </summary>
	internal static void ClearColor( float r, float g, float b, float a )
	{
		clearColor = new Color( r, g, b, a );
	}
	
	/// <summary>
	/// GL_DEPTH_TEST is accepted and ignored, while an unknown state asserts.
	/// </summary>
	internal static void Enable( int state, bool enabled )
	{
		switch ( state )
		{
			case GL_TEXTURE_2D:
				if ( textureEnabled != enabled )
				{
					textureEnabled = enabled;
					effectModified = true;
				}
				break;
				
			case GL_BLEND:
				blendEnabled = enabled;
				graphicsDevice.BlendState = blendEnabled ? blendState : BlendState.Opaque;
				break;
				
			case GL_SCISSOR_TEST:
				if ( scissorEnabled != enabled )
				{
					scissorEnabled = enabled;
					if ( scissorEnabled )
					{
						// The stored rectangle is pushed to the device before
						// RefreshRasterizerState switches the test on.
						graphicsDevice.ScissorRectangle = scissorRectangle;
					}
					RefreshRasterizerState();
				}
				break;
				
			case GL_DEPTH_TEST:
				break;

			default:
				NSAssert( false );
				break;
		}
	}
	
	/// <summary>
	/// Converts from viewport to device coordinates through XNAGlue.ViewportToLCD, then clips to
	/// the viewport bounds, so an area reaching offscreen is trimmed. The device is updated only
	/// while scissoring is enabled.
	/// </summary>
	public static void Scissor( float x, float y, float width, float height )
	{
		scissorRectangle = XNAGlue.ViewportToLCD( new Rectangle( (int)x, (int)y, (int)width, (int)height ) );
		scissorRectangle = Rectangle.Intersect( scissorRectangle, graphicsDevice.Viewport.Bounds );
		
		if ( scissorEnabled )
		{
			graphicsDevice.ScissorRectangle = scissorRectangle;
		}
	}

	public static void Viewport( float x, float y, float width, float height )
	{
	}
	
	/// <summary>
	/// Must run after all state changes and before a draw. The current GL matrix becomes World, and
	/// the projection is copied only when XNAGlue flags it as modified, after which the flag is
	/// cleared. Texturing needs both the enable flag and a bound texture, and vertex colors follow
	/// the color-array client state.
	/// </summary>
	internal static void ApplyState()
	{
		Matrix modelViewMatrix = NSObject.glGetMatrix();

		if ( XNAGlue.projectionMatrixModified )
		{
			basicEffect.Projection = XNAGlue.ProjectionMatrix;
			XNAGlue.projectionMatrixModified = false;
		}
		
		basicEffect.World = modelViewMatrix;
		basicEffect.TextureEnabled = textureEnabled && textureBound != null;
		basicEffect.VertexColorEnabled = enabledClientColorArray;
		
		// Applying pass 0 commits the effect's settings to the device.
		basicEffect.CurrentTechnique.Passes[0].Apply();
		
		effectModified = false;
	}

	internal static VertexPositionColorTexture FromCCVertex( ref ccV3F_C4B_T2F v )
	{
		return new VertexPositionColorTexture(
			new Vector3( v.vertices.x, v.vertices.y, v.vertices.z ),
			new Color(v.colors.r, v.colors.g, v.colors.b, (int)v.colors.a ),
			new Vector2( v.texCoords.u, v.texCoords.v )
			);
	}

	/// <summary>
	/// Reusable vertex buffer shared by CCQuadPointer and DrawArrays. It starts at 16 entries and
	/// DrawArrays grows it as needed.
	/// </summary>
	private static VertexPositionColorTexture[] pointList = new VertexPositionColorTexture[ 16 ];

	/// <summary>
	/// Clears all three client-array pointers so that DrawArrays skips array reading and draws
	/// these four stored points. The bl, tl, br, tr order forms a two-triangle strip. Expected use
	/// is CCQuadPointer followed by DrawArrays with start 0 and count 4. The pointer calls must be
	/// repeated before drawing from arrays again.
	/// </summary>
	internal static void CCQuadPointer( ref ccV3F_C4B_T2F_Quad quad )
	{
		vertexData = null;
		colorData = null;
		texCoordData = null;

		pointListLength = 4;
		pointList[ 0 ] = FromCCVertex( ref quad.bl );
		pointList[ 1 ] = FromCCVertex( ref quad.tl );
		pointList[ 2 ] = FromCCVertex( ref quad.br );
		pointList[ 3 ] = FromCCVertex( ref quad.tr );
	}
	
	private static bool enabledClientVertexArray = false;
	private static bool enabledClientColorArray = false;
	private static bool enabledClientTexCoordArray = false;
	
	/// <summary>
	/// Disabling an array also drops its pointer, so a later draw can't read stale data. Unknown
	/// states are ignored.
	/// </summary>
	internal static void EnableClientState( int state, bool enabled )
	{
		switch ( state )
		{
			case GL_VERTEX_ARRAY:
				enabledClientVertexArray = enabled;
				if ( ! enabled )
				{
					vertexData = null;
				}
				break;
				
			case GL_COLOR_ARRAY:
				enabledClientColorArray = enabled;
				if ( ! enabled )
				{
					colorData = null;
				}
				break;
				
			case GL_TEXTURE_COORD_ARRAY:
				enabledClientTexCoordArray = enabled;
				if ( ! enabled )
				{
					texCoordData = null;
				}
				break;
		}
	}
	
	private static int pointListLength = 0;
	private static float[] vertexData = null;
	private static int vertexStride = 0;
	private static int vertexComponents = 0;
	
	/// <summary>
	/// Accepts only tightly packed 2- or 3-float positions. With stride 0 the stride equals the
	/// component count, so with 2 components vertex i starts at index 2i.
	/// </summary>
	internal static void VertexPointer( int components, int type, int stride, float[] data )
	{
		NSAssert( components == 2 || components == 3 );
		NSAssert( type == GL_FLOAT );
		NSAssert( stride == 0 );
		vertexData = data;
		vertexStride = stride == 0 ? components : stride / sizeof(float);
		vertexComponents = components;
	}

	private static byte[] colorData = null;
	private static int colorStride = 0;
	
	internal static void ColorPointer( int components, int type, int stride, byte[] data )
	{
		NSAssert( components == 4 );
		NSAssert( type == GL_UNSIGNED_BYTE );
		NSAssert( stride == 0 );
		colorData = data;
		colorStride = stride == 0 ? components : stride / sizeof(byte);
	}
	
	private static float[] texCoordData = null;
	private static int texCoordStride = 0;

	internal static void TexCoordPointer( int components, int type, int stride, float[] data )
	{
		NSAssert( components == 2 );
		NSAssert( type == GL_FLOAT );
		NSAssert( stride == 0 );
		texCoordData = data;
		texCoordStride = stride == 0 ? components : stride / sizeof(float);
	}
	
	/// <summary>
	/// Only triangle strips are supported. When vertexData is null, the points left by
	/// CCQuadPointer are drawn as they are.
	/// </summary>
	internal static void DrawArrays( int type, int start, int vertexCount )
	{
        NSAssert( type == GL_TRIANGLE_STRIP );
		ApplyState();

		if ( vertexData != null )
		{
			pointListLength = vertexCount;

			if ( pointList.Length < vertexCount )
			{
				pointList = new VertexPositionColorTexture[ vertexCount ];
			}
			// Checks that the last vertex's last component lies inside vertexData. For example,
			// start 2, count 4, stride 2, two components gives 5*2+1 = 11, so the array needs at
			// least 12 floats.
			if ( ( start + vertexCount - 1 ) * vertexStride + vertexComponents - 1 >= vertexData.Length )
			{
				NSAssert( false, "gl.DrawArrays, start+vertexCount too big, ignoring draw call" );
				return;
			}
			for ( int i = 0; i < vertexCount; ++i )
			{
                if ( enabledClientVertexArray )
                {
					int j = ( start + i ) * vertexStride;
					if ( vertexComponents == 2 )
					{
						pointList[ i ].Position = new Vector3( vertexData[ j ], vertexData[ j + 1 ], 0 );
					}
					else
					{
						pointList[ i ].Position = new Vector3( vertexData[ j ], vertexData[ j + 1 ], vertexData[ j + 2 ] );
					}
				}
				if ( enabledClientColorArray )
				{
					int j = ( start + i ) * colorStride;
					pointList[ i ].Color = new Color(colorData[j], colorData[j + 1], colorData[j + 2], (int)colorData[ j + 3 ] );
				}
				if ( enabledClientTexCoordArray )
				{
					int j = ( start + i ) * texCoordStride;
					pointList[ i ].TextureCoordinate = new Vector2( texCoordData[ j ], texCoordData[ j + 1 ] );
				}
            }
		}

		NSAssert( pointListLength >= vertexCount );
		
		// A strip of n vertices holds n-2 triangles. Fewer than 3 vertices draw nothing, and 4
		// vertices give 2 triangles.
		if ( vertexCount < 3 )
		{
			return;
		}

		graphicsDevice.DrawUserPrimitives( PrimitiveType.TriangleStrip, pointList, 0, vertexCount - 2 );
	}

	/// <summary>
	/// Convenience overload that draws whole arrays.
	/// </summary>
	internal static void DrawIndexedTriangleStrip( VertexPositionColorTexture[] points, short[] indices )
	{
		DrawIndexedTriangleStrip( points, points.Length, indices, indices.Length );
	}
	
	internal static void DrawIndexedTriangleStrip( VertexPositionColorTexture[] points, int vertexCount, short[] indices, int indexCount )
	{
		ApplyState();

		if ( indexCount == 0 )
		{
			return;
		}
		
		// indexCount indices in a strip give indexCount-2 triangles.
		graphicsDevice.DrawUserIndexedPrimitives( PrimitiveType.TriangleStrip, points, 0, points.Length, indices, 0, indexCount - 2 );
	}
	
	/// <summary>
	/// Marked Conditional on DEBUG, so calls are removed from other builds.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	private static void GLWarn( string reason )
	{
	}
}
