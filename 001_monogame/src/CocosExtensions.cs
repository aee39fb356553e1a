/*
 * Converts the point, size and rectangle types into XNA Vector2 and Rectangle values; the
 * rectangle's float fields are truncated toward zero by the int casts.
 */
using Microsoft.Xna.Framework;

public static class CocosExtensions
{
	public static Vector2 ToVector2( this CGPoint p )
	{
		return new Vector2( p.x, p.y );
	}
	
	public static Vector2 ToVector2( this CGSize p )
	{
		return new Vector2( p.width, p.height );
	}
	
	public static Rectangle ToRectangle( this CGRect p )
	{
		return new Rectangle( (int)p.origin.x, (int)p.origin.y, (int)p.size.width, (int)p.size.height );
	}
}
