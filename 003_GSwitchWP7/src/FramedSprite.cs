/*
 * Builds a resizable nine-slice frame out of a 3×3 grid of tiles: four corners, four edges and a
 * centre. initWithDictionary reads a texture name and nine tile descriptions (sprite frame name
 * plus flips) and creates one FramedSpriteTile per cell. requestSize then picks how many times the
 * centre tile fits into a requested size, places every tile and stretches edges and centre by
 * repetition, and has each tile write its quads into one shared CCTextureAtlas. draw renders only
 * that atlas, so requestSize has to run after initialisation before anything shows. Colour and
 * opacity changes are pushed down to all nine tiles.
 */
using System;

public class FramedSprite : CCNode, CCRGBAProtocol {
    /// <summary>
    /// Indexed [column, row]. Row 0 is the bottom and column 0 the left (see placeToString); each
    /// cell is filled by initWithDictionary.
    /// </summary>
    private FramedSpriteTile[,] _placeSprites = new FramedSpriteTile[3, 3];
    /// <summary>
    /// Holds every quad the tiles produce; resized and refilled by each requestSize call.
    /// </summary>
    private CCTextureAtlas _atlas;
    /// <summary>
    /// Total quad count from the last requestSize: the sum of every tile's repetition width ×
    /// height.
    /// </summary>
    private Int32 _frameCount;
    private ccColor3B _color;
    private Byte _opacity;

    public ccColor3B color { 
        get { 
            return _color; 
        }

        set { 
            setColor(value); 
        }
    }

    public Byte opacity { 
        get { 
            return _opacity; 
        }
        
        set { 
            setOpacity(value); 
        }
    }

    public CCTextureAtlas atlas { 
        get { 
            return _atlas; 
        }
    }

    /// <summary>
    /// Needs all nine tiles to exist, so it is only usable after initWithDictionary has filled the
    /// grid.
    /// </summary>
    public void setColor(ccColor3B color) {
        _color = color;
        
        for(Int32 y = 0; y < 3; ++y) {
            for(Int32 x = 0; x < 3; ++x)
                _placeSprites[x, y].color = _color;
        }
    }

    
    /// <summary>
    /// Same precondition as setColor: every cell of the grid must already hold a tile.
    /// </summary>
    public void setOpacity(Byte anOpacity) {
        _opacity = anOpacity;

        for(Int32 y = 0; y < 3; ++y) {
            for(Int32 x = 0; x < 3; ++x)
                _placeSprites[x, y].opacity = _opacity;
        }
    }

    /// <summary>
    /// Maps a grid cell to its dictionary key "Vertical_Horizontal". For example (2, 0) gives
    /// "Bottom_Right" and (1, 1) gives "Mid_Mid"; out-of-range columns fall back to "Left" and rows
    /// to "Top".
    /// </summary>
    public String placeToString(Int32 h, Int32 v) { 
        String horizontal = "Left";

        switch(h) {
            case 1:
                horizontal = "Mid";
                break;
            case 2:
                horizontal = "Right";
                break;

            case 0:
            default:
                break;
        }

        String vertical = "Top";

        switch(v) {
            case 1:
                vertical = "Mid";
                break;
            case 0:
                vertical = "Bottom";
                break;

            default:
            case 2:
                break;
        }

        // The vertical word comes first, so keys read like "Top_Left".
        return NSString.stringWithFormat("%@_%@", vertical, horizontal);
    }

    /// <summary>
    /// Creates the sprite from a plist resource name and hands it back autoreleased.
    /// </summary>
    public static FramedSprite framedSpriteWithContentsOfFile(String file) {
        return ((FramedSprite)(new FramedSprite()).initWithContentsOfFile(file)).autorelease(); 
    }

    public static FramedSprite framedSpriteWithDictionary(NSDictionary dictionary) {
        return ((FramedSprite)(new FramedSprite()).initWithDictionary(dictionary)).autorelease();
    }

    /// <summary>
    /// Resolves a plist of that name in the main bundle and passes its contents to
    /// initWithDictionary.
    /// </summary>
    public virtual object initWithContentsOfFile(String file) {

        if(base.init() != null) {

            String filepath = NSBundle.mainBundle().pathForResource(file, "plist", null);

            NSDictionary dictionary = NSDictionary.dictionaryWithContentsOfFile(filepath);

            return initWithDictionary(dictionary);
        }

        return this;
    }

    /// <summary>
    /// The dictionary needs a "texture" string and nine entries keyed by placeToString. Each entry
    /// needs "spriteFrame", "flipX" and "flipY". Any missing piece trips an assert.
    /// </summary>
    public virtual object initWithDictionary(NSDictionary dictionary) {
        if(base.init() != null) {

            ///////////////// CARREGA A TEXTURA /////////////////

            String textureName = (String)dictionary.objectForKey("texture");

            NSObject.NSAssert(textureName, "FramedSprite::initWithDictionary - dictionary not in the correct format");

            // The texture name is resolved to a .png through the Manager's bundle, not the main
            // bundle used for plists.
            String fileDiskName = Manager.sharedManager().bundle.pathForResource(textureName, "png");

            CCTexture2D texture = CCTextureCache.sharedTextureCache().addImage(fileDiskName);

            NSObject.NSAssert(texture, "FramedSprite::initWithDictionary - Texture not found");

            // Tiles sit edge to edge, so the texture is switched to alias (non-smoothed)
            // filtering.
            texture.setAliasTexParameters();

            // Nine quads is only the starting capacity; requestSize resizes the atlas to the real
            // count.
            _atlas = new CCTextureAtlas().initWithTexture(texture, 9);
            // Colour and opacity are written straight to the fields. setColor/setOpacity would
            // loop over tiles that do not exist yet at this point.
            _color = new ccColor3B(255, 255, 255);
            _opacity = 255;


            ///////////////// CARREGA AS SPRITES /////////////////

            for(Int32 place_y = 0; place_y < 3; ++place_y) {
                for(Int32 place_x = 0; place_x < 3; ++place_x) {

                    // Row place_y = 0 maps to "Bottom", so the grid is filled bottom row first.
                    String placeStr = placeToString(place_x, place_y);

                    NSObject foo = (NSObject)dictionary.objectForKey(placeStr);
                    NSObject.NSAssert(foo, "FramedSprite::initWithDictionary - dictionary not in the correct format");
                    NSDictionary item = (NSDictionary)(object)foo;

                    String spriteFrameName = (String)item.objectForKey("spriteFrame");
                    NSObject.NSAssert(spriteFrameName, "FramedSprite::initWithDictionary - dictionary not in the correct format");

                    // The named frame has to be loaded into the shared CCSpriteFrameCache already;
                    // this code does not load it.
                    CCSpriteFrame spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(spriteFrameName);
                    NSObject.NSAssert(spriteFrame, "FramedSprite::initWithDictionary - sprite frame not found");

                    // flipX and flipY read the stored values as booleans, so the same art can be
                    // mirrored into other corners.
                    object foobar = item.objectForKey("flipX");
                    NSObject.NSAssert(foobar, "FramedSprite::initWithDictionary - dictionary not in the correct format");
                    Boolean flipX = foobar.boolValue();

                    object foobaz = item.objectForKey("flipY");
                    NSObject.NSAssert(foobaz, "FramedSprite::initWithDictionary - dictionary not in the correct format");
                    Boolean flipY = foobaz.boolValue();

                    // Each tile gets a reference back to this sprite before its frame and flips
                    // are set.
                    _placeSprites[place_x, place_y] = (FramedSpriteTile)(new FramedSpriteTile()).initWithFramedSprite(this);
                    _placeSprites[place_x, place_y].setDisplayFrame(spriteFrame);
                    _placeSprites[place_x, place_y].flipX = flipX;
                    _placeSprites[place_x, place_y].flipY = flipY;
                }
            }
        }

        return this;
    }

    /// <summary>
    /// Releases all nine tiles and the atlas before the base dealloc.
    /// </summary>
    public override void dealloc() {
        for(Int32 place_y = 0; place_y < 3; ++place_y) {
            for(Int32 place_x = 0; place_x < 3; ++place_x)
                _placeSprites[place_x, place_y].release();
        }

        _atlas.release();

        base.dealloc();
    }

    /// <summary>
    /// Converts a length into a whole number of units. Negative input is mirrored so it rounds the
    /// same way away from zero. For coord 25 and unit 10: Downward gives 2, Closest gives (2.5 +
    /// 0.5) = 3, Upward gives (2.5 + 0.98) → 3.
    /// </summary>
    public Int32 calAproximatedSize(Single coord, kFramedSpriteRoundPreference preference, Single unit) {

        if(coord < 0.0f)
            return -calAproximatedSize(-coord, preference, unit);

        switch(preference) {
            case kFramedSpriteRoundPreference.kFramedSpriteRoundDownward:
                return (Int32)(coord / unit);

            case kFramedSpriteRoundPreference.kFramedSpriteRoundClosest:
                return (Int32)(coord / unit + 0.5f);

            case kFramedSpriteRoundPreference.kFramedSpriteRoundUpward:
                // Adding 0.98 rounds up any fraction above 0.02. An exact multiple, such as 3.0 →
                // 3.98 → 3, is not pushed to the next unit.
                return (Int32)(coord / unit + 0.98f);

            default:
                // Unknown preferences ignore unit and only truncate the raw coordinate.
                return (Int32)coord;
        }
    }

    /// <summary>
    /// Fits a whole number of centre tiles between the corners and returns the size actually
    /// reached, which can differ from the request. Example: corners 8 wide, centre tile 16, request
    /// width 60 gives centre space 60 − 8 − 8 = 44. With Closest that is 44/16 = 2.75 → 3 repeats,
    /// so the final width is 8 + 48 + 8 = 64.
    /// </summary>
    public CGSize requestSize(CGSize request, kFramedSpriteRoundPreference preference) {
        
        // Left width and bottom height come from corner [0,0]; right width from [2,0]; top height
        // from [0,2]; the repeat unit from centre [1,1].
        Single noCenterWidth = _placeSprites[0, 0].contentSize.width;
        Single noCenterMaxX = request.width - _placeSprites[2, 0].contentSize.width;
        Single center_w = noCenterMaxX - noCenterWidth;
        Single tileCenterWidth = _placeSprites[1, 1].contentSize.width;

        Single noCenterHeight = _placeSprites[0, 0].contentSize.height;
        Single noCenterMaxY = request.height - _placeSprites[0, 2].contentSize.height;
        Single center_h = noCenterMaxY - noCenterHeight;
        Single tileCenterHeight = _placeSprites[1, 1].contentSize.height;

        Int32 timesRepeatW = calAproximatedSize(center_w, preference, tileCenterWidth);
        Int32 timesRepeatH = calAproximatedSize(center_h, preference, tileCenterHeight);

        // A request smaller than the two corners gives negative centre space; clamping to zero
        // leaves just the corners touching.
        if(timesRepeatW < 0)
            timesRepeatW = 0;

        if(timesRepeatH < 0)
            timesRepeatH = 0;

        // These are now the actual start of the right column and top row, recomputed from the
        // rounded repeat counts.
        noCenterMaxX = noCenterWidth + timesRepeatW * tileCenterWidth;
        noCenterMaxY = noCenterHeight + timesRepeatH * tileCenterHeight;

        CGSize finalSize = new CGSize(noCenterMaxX + _placeSprites[2, 0].contentSize.width,
                                      noCenterMaxY + _placeSprites[0, 2].contentSize.height);

        // The node's contentSize becomes the fitted size, not the requested one.
        contentSize_ = finalSize;

        // This is the offset that puts the anchor point at the node's position. It is truncated to
        // whole pixels, and Utils.computeOffsetIfOddSize then adjusts it further.
        CGPoint topLeft = new CGPoint((Int32)(-finalSize.width * anchorPoint_.x), 
                                              (Int32)(-finalSize.height * anchorPoint_.y));

        topLeft = NSObject.ccpSub(topLeft, Utils.computeOffsetIfOddSize(finalSize, anchorPoint_));

        // Each tile is placed at its bottom-left offset inside the frame and shifted by that
        // origin. Edges repeat along one axis and the centre along both.
        _placeSprites[0, 0].position = NSObject.ccpAdd(CGPoint.Zero, topLeft);
        _placeSprites[1, 0].position = NSObject.ccpAdd(new CGPoint(noCenterWidth, 0), topLeft);
        _placeSprites[1, 0].repetitionSize = new CGSize(timesRepeatW, 1);
        _placeSprites[2, 0].position = NSObject.ccpAdd(new CGPoint(noCenterMaxX, 0), topLeft);

        _placeSprites[0, 1].position = NSObject.ccpAdd(new CGPoint(0, noCenterHeight), topLeft);
        _placeSprites[0, 1].repetitionSize = new CGSize(1, timesRepeatH);
        _placeSprites[1, 1].position = NSObject.ccpAdd(new CGPoint(noCenterWidth, noCenterHeight), topLeft);
        _placeSprites[1, 1].repetitionSize = new CGSize(timesRepeatW, timesRepeatH);
        _placeSprites[2, 1].position = NSObject.ccpAdd(new CGPoint(noCenterMaxX, noCenterHeight), topLeft);
        _placeSprites[2, 1].repetitionSize = new CGSize(1, timesRepeatH);

        _placeSprites[0, 2].position = NSObject.ccpAdd(new CGPoint(0, noCenterMaxY), topLeft);
        _placeSprites[1, 2].position = NSObject.ccpAdd(new CGPoint(noCenterWidth, noCenterMaxY), topLeft);
        _placeSprites[1, 2].repetitionSize = new CGSize(timesRepeatW, 1);
        _placeSprites[2, 2].position = NSObject.ccpAdd(new CGPoint(noCenterMaxX, noCenterMaxY), topLeft);

        // Calculate the total number of frames
        _frameCount = 0;

        // Counts quads from each tile's repetitionSize, which includes the corners' own values
        // that are not set here.
        for(Int32 py_coord = 0; py_coord < 3; ++py_coord) {
            for(Int32 px_coord = 0; px_coord < 3; ++px_coord) {
                _frameCount += (Int32)(_placeSprites[px_coord, py_coord].repetitionSize.width * _placeSprites[px_coord, py_coord].repetitionSize.height);
            }
        }

        // The atlas is emptied and resized before refilling, so repeated calls do not pile up old
        // quads.
        _atlas.removeAllQuads();
        _atlas.resizeCapacity((UInt32)_frameCount);

        Int32 frameCounter = 0;
        for(Int32 place_y = 0; place_y < 3; ++place_y) {
            for(Int32 place_x = 0; place_x < 3; ++place_x) {
                // populateAtlas gets the next free index, and its return value moves that index
                // forward, so each tile's quads follow the previous tile's.
                frameCounter += _placeSprites[place_x, place_y].populateAtlas(_atlas, frameCounter);   
            }
        }

        return finalSize;
    }

    /// <summary>
    /// Gives the frame size for a repetition count without changing any tiles or the atlas.
    /// Negative counts become 0.1, which rounds to 0 with Closest or Downward and to 1 with Upward.
    /// With unit 1.0, a width of 2.4 with Closest gives 2 centre tiles.
    /// </summary>
    public CGSize calcSizeForRepetition(CGSize repetitionSize, kFramedSpriteRoundPreference preference) {

        if(repetitionSize.width < 0.0f)
            repetitionSize.width = 0.1f;
        
        if(repetitionSize.height < 0.0f)
            repetitionSize.height = 0.1f;

        Single px = _placeSprites[0, 0].contentSize.width;
        Single py = _placeSprites[0, 0].contentSize.height;

        Single requestedWidth = px + calAproximatedSize(repetitionSize.width, preference, 1.0f) * _placeSprites[1, 1].contentSize.width;
        Single requestedHeight = py + calAproximatedSize(repetitionSize.height, preference, 1.0f) * _placeSprites[1, 1].contentSize.height;

        return new CGSize(requestedWidth + _placeSprites[2, 0].contentSize.width,
                                      requestedHeight + _placeSprites[0, 2].contentSize.height);
    }

    /// <summary>
    /// Renders only the atlas; until requestSize has filled it, nothing in this code puts quads
    /// into it.
    /// </summary>
    public override void draw() {
        _atlas.drawQuads();
    }
}
