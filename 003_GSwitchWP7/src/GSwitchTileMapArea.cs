/// <summary>
/// Groups VisualBlocks into one area of a tile map and tracks the horizontal span they cover; areas
/// are chained through nextArea and carry their index in the areas array.
/// </summary>
public class GSwitchTileMapArea : CCNode {
    private GSwitchTileMap _tileMap;
    private GSwitchTileMapArea _nextArea;
    private float _minX;
    private float _maxX;
    private NSMutableArray _blocks;
    private int _indexInAreasArray;
    private NSArray _processedVisibleBlocks;

    public GSwitchTileMapArea nextArea
    {
        get { return _nextArea; }
        set { _nextArea = value; }
    }

    public NSMutableArray blocks
    {
        get { return _blocks; }
    }

    public NSArray processedVisibleBlocks
    {
        get { return _processedVisibleBlocks; }
        set { _processedVisibleBlocks = value; }
    }

    public int indexInAreasArray
    {
        get { return _indexInAreasArray; }
    }

    public float minX
    {
        get { return _minX; }
    }

    public float maxX
    {
        get { return _maxX; }
    }

    public virtual object initArea(int indexInAreasArray)
    {
        if (base.init() != null)
        {
            _indexInAreasArray = indexInAreasArray;
            // Sentinels so the first added block sets both bounds: minX starts at 100000000 and
            // maxX at its negative.
            _minX = 100000000;
            _maxX = -_minX;
            _nextArea = null;
            _blocks = new NSMutableArray().init();
        }
        return this;
    }

    /// <summary>
    /// Widens the area's span to the block's edges: a block at x = 50 with width 20 covers 40 to
    /// 60.
    /// </summary>
    public void addBlock(VisualBlock block)
    {
        float halfWidth = (block.screenSize.width * 0.5f);
        float value = (block.screenPosition.x - halfWidth);
        if (_minX > value)
            _minX = value;
        value = (block.screenPosition.x + halfWidth);
        if (_maxX < value)
            _maxX = value;
        _blocks.addObject(block);
    }

    public void reset()
    {
    }

    public override void dealloc()
    {
        _blocks.release();
        this.processedVisibleBlocks=(null);
        base.dealloc();
    }

    /// <summary>
    /// Returns the first block whose position lies strictly within 5 units of pos on both axes, or
    /// null if none does.
    /// </summary>
    public VisualBlock getBlockNearPos(CGPoint pos)
    {
        foreach (VisualBlock block in _blocks)
        {
            if (block.screenPosition.x + 5 > pos.x && block.screenPosition.x - 5 < pos.x && block.screenPosition.y + 5 > pos.y && block.screenPosition.y - 5 < pos.y)
            {
                return block;
            }
        }
        return null;
    }

}
