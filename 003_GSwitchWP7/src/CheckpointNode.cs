/// <summary>
/// Marks one point of a checkpoint column: it stores a position and a link back to its Checkpoint,
/// which Checkpoint.addNode sets. Checkpoint.triggerCheckpointForPlayer calls trigger on each node,
/// and trigger does nothing.
/// </summary>
public class CheckpointNode : CCNode
{
    private Checkpoint _checkPoint;

    private CCSprite _sprite;

    private CGPoint _pos;

    public Checkpoint checkPoint
    {
        get
        {
            return this._checkPoint;
        }
        set
        {
            this._checkPoint = value;
        }
    }

    public CGPoint pos
    {
        get
        {
            return this._pos;
        }
        set
        {
            this._pos = value;
        }
    }

    public virtual object initWithPos(CGPoint pos)
    {
        if (base.init() != null)
        {
            this._pos = pos;
        }
        return this;
    }

    public void trigger()
    {
    }
}
