/// <summary>
/// Holds a Player and a ColliderBlock together as two plain settable references, with no logic of
/// its own.
/// </summary>
public class PWInfo : NSObject
{
    private Player _player;

    private ColliderBlock _block;

    public Player player
    {
        get
        {
            return this._player;
        }
        set
        {
            this._player = value;
        }
    }

    public ColliderBlock block
    {
        get
        {
            return this._block;
        }
        set
        {
            this._block = value;
        }
    }
}
