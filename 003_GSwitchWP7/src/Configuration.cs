/*
 * Holds tile dimensions and scale ratios, set once by initWithTileWidth and read through getters
 * afterwards. All ratios derive from the tile width except the vertical one, which uses the
 * director's window height.
 */
using cocos2d;

public class Configuration : NSObject
{
    private float _tileWidth;
    private float _tileHeight;
    private float _scalingFactor;
    private float _ipadToLocal;
    private float _yiPadToLocal;
    private CGSize _tileSize;

    public float tileWidth
    {
      get{ return _tileWidth; }
    }

    public float tileHeight
    {
        get { return _tileHeight; }
    }

    public CGSize tileSize
    {
        get { return _tileSize; }
    }

    public float scalingFactor
    {
      get{ return _scalingFactor; }
    }
    public float yiPadToLocal 
    {
        get { return _yiPadToLocal; }
    }
    public float positionScaleFactor
    {
        get 
        {
            //All objects in core levels are 25 px wide. Calculating a factor to increase their position on the screen.
            return _tileWidth / 25;
        }
    }

    public float iPadToLocal
    {
        get { return _ipadToLocal; }
    }
    /// <summary>
    /// Slightly reduces iPadToLocal, for example 2 × 37.5 / 38 ≈ 1.974.
    /// </summary>
    public float iPadToLocalWP7Adjusted
    {
        get { return _ipadToLocal * 37.5f/38f; }
    }

    public virtual object initWithTileWidth(float width, float height, float factor)
    {
        // Fields are set only when base init succeeds; otherwise they all stay zero but this is
        // still returned.
        if ((base.init()) != null)
        {
            _scalingFactor = factor;
            _tileWidth = width;
            _tileHeight = height;
            _tileSize.width = width;
            _tileSize.height = height;
            // For example, a tile width of 106 gives 106 / 53 = 2.
            _ipadToLocal = _tileWidth / 53;
            // The director's window size must already be available here, because the vertical
            // ratio depends on its height.
            var size = CCDirector.sharedDirector().winSize();
            _yiPadToLocal = size.height / 768f;
        }

        return this;
    }
}
