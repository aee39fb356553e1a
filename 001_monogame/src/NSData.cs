// A block of bytes.
public class NSData : NSObject
{
	public byte[] _bytes;

	/// <summary>
	/// A null _bytes reads as length 0, the same as an empty block.
	/// </summary>
	public int length()
	{
		return _bytes == null ? 0 : _bytes.Length;
	}
}
