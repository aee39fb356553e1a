/*
 * A CCSprite subclass that adds no members of its own.
 */
namespace GSwitchWP7
{
	public class OpaqueSprite : CCSprite
	{
	}//class
}
