
/// <summary>
/// NSObject subclass holding one private visibility flag and no behaviour.
/// </summary>
public class KeyboardStateListener : NSObject
{
	private bool _visible;

}
