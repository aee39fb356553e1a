/*
 * Draws a horizontally scrolling tile layer from one texture atlas. preprocessNewBlocks puts each
 * block into every fixed-width area it overlaps, links the areas in index order, and stores for
 * each area a depth-ordered list of the blocks across a screen-wide run of areas starting there.
 * setOffset rebuilds the atlas quads from one such list when the view's area bounds change, and
 * reapplies tint on every call. tick advances the shared animations and rewrites texture
 * coordinates only for visible animated quads whose frame changed.
 */
using System;
using cocos2d;

public class GSwitchTileMap : CCNode
{
  #region Fields
  private CCTextureAtlas       _textureAtlas;
  private NSMutableDictionary<int,GSwitchTileMapArea> _areas;                //indice por zona
  private NSMutableArray       _visibleBlocks;          //pool que se usa al momento de preprocessar los bloques
  private NSArray              _blocksToCreate;         //por cada set offset se añaden estos bloques a la malla
  private NSMutableArray       _visibleAnimations;      //arreglo de bloques animados en la zona visible
  private NSArray<VisualBlock> _loaderBlocks;
  private CCSprite             _dummySprite;            //sprite de relleno que se usa para actualizr un quad y sus texturas
  private int _areaSize;
  private int _nrOfQuads;
  private int _nrOfQuadsPerArea;
  private int _checkpointIndex;
  private int _prevLeftBound;
  private int _prevRightBound;
  /// <summary>
  /// Number of atlas slots filled by the last createNewQuads call; draw renders only these.
  /// </summary>
  private int _usedQuads;
  private NSMutableArray _activeAreas;
  private int _minIndex;
  private int _maxIndex;
  private ccColor4B _tileTintColor;
  private NSMutableDictionary _animationObjs; //arreglo de animaciones para cada quad
  #endregion

  #region Properties
  public CCTextureAtlas textureAtlas
  {
    get  { return _textureAtlas; }
  }
  public CCSprite dummySprite
  {
    get  { return _dummySprite; }
  }
  public NSArray<VisualBlock> blocks
  {
    get  { return _loaderBlocks; }
  }
  public int areaSize
  {
    get  { return _areaSize; }
  }
  public ccColor4B tileTintColor
  {
    get  { return _tileTintColor; }
    set  { _tileTintColor = value; }
  }
  #endregion


  /// <summary>
  /// Returns one cached Animation per animId, creating it from the manager's definition on first
  /// request. All blocks sharing an id therefore show the same frame, and tick advances each cached
  /// animation once.
  /// </summary>
  public Animation getAnimation(string animId)
  {
    Animation animation = (Animation)_animationObjs.objectForKey(animId);
    if(animation==null)
    {
      AnimationDefinition ad = Manager.sharedManager().getAnimationDefinitionWithName(animId);
      animation = new Animation().initWithDefinition(ad).autorelease<Animation>();
      _animationObjs.setObject(animation, animId);
    }
    return animation;
  }

  #region creation
  public virtual object initWithAreaSize(int areaSize, int nrQuads, NSArray<VisualBlock> blocks)
  {
    return initWithAreaSize(areaSize,nrQuads,blocks,"CreamySingle.png");
  }
  public virtual object initWithAreaSize(int areaSize, int nrQuads, NSArray<VisualBlock> blocks, string frameName)
  {
    if(init()!=null)
    {
      _loaderBlocks  = blocks;

      CCSpriteFrame dummyFrame   = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName);
      // The atlas gets capacity nrQuads, and every slot is first filled with the dummy sprite's
      // quad.
      _textureAtlas              = new CCTextureAtlas().initWithTexture(dummyFrame.texture,(uint)nrQuads);
      _nrOfQuads                 = nrQuads;
      _dummySprite               = (CCSprite)(new CCSprite().initWithTexture(dummyFrame.texture));
      _dummySprite.texture.setAliasTexParameters();

      ccV3F_C4B_T2F_Quad quad    = _dummySprite.quad;
      for(int i=0; i<_nrOfQuads; i++)
      {
        _textureAtlas.insertQuad (ref quad,(uint)i);
      }

      _areaSize                  = areaSize;
      _areas                     = new NSMutableDictionary<int, GSwitchTileMapArea>().init();
      _visibleBlocks             = new NSMutableArray().init();
      _visibleAnimations         = new NSMutableArray().init();
      _activeAreas               = new NSMutableArray().init();

      schedule(new SEL("tick"));

      // Sentinels int.MaxValue and -int.MaxValue, so the first preprocessed block sets both
      // bounds.
      _minIndex                  = int.MaxValue;
      _maxIndex                  = -_minIndex;

      _tileTintColor             = new ccColor4B(255,255,255,255);
      _animationObjs             = new NSMutableDictionary().initWithCapacity(5);

      // Preprocesses the loader blocks as the last init step, after the area and pool containers
      // exist.
      reset();
    }
    return this;
  }

  public void reset()
  {
    preprocessNewBlocks(_loaderBlocks);
  }
  #endregion

  #region precalculation

  public void preprocessNewBlocks(NSArray<VisualBlock> blocks)
  {
    int areaIndex;
    foreach (VisualBlock visualBlock in blocks)
    {
      // A block belongs to every area its horizontal extent touches. For example, areaSize 100, x
      // 250 and width 120 span 190..310, giving prev 1 and next 3, so the block is added to areas
      // 1, 2 and 3.
      float blockRadius  = visualBlock.screenSize.width*0.5f;
      int prev = (int)Math.Floor(((visualBlock.screenPosition.x-blockRadius)/_areaSize));
      int next = (int)Math.Floor(((visualBlock.screenPosition.x+blockRadius)/_areaSize));

      if(prev>next)
      {
        int tmp = next;
        next = prev;
        prev = tmp;
      }

      if(prev<_minIndex)
        _minIndex = prev;

      if(next>_maxIndex)
        _maxIndex = next;

      areaIndex             = prev;

      GSwitchTileMapArea area = _areas.objectForKey(areaIndex);
      if(area == null)
        area = createNewAreaAtIndex(prev);

      area.addBlock(visualBlock);

      while(prev<next)
      {
        prev++;
        areaIndex = prev;
        area = _areas.objectForKey(areaIndex);
        if(area == null)
          area = createNewAreaAtIndex(prev);
        
        area.addBlock(visualBlock);
      }
    }
    float width = CCDirector.sharedDirector().winSize().width;
    // Number of areas needed to cover the window plus two spare. For example, width 800 and
    // areaSize 256 give (int)(3.125+2) = 5.
    int widthInAreas = (int)(width/_areaSize+2);

    GSwitchTileMapArea primerArea = null;

    // Links each area to the one at the next index. An area followed by an empty index gets
    // nextArea null, and the area after the gap starts a new chain.
    for(int i=_minIndex; i<=_maxIndex; i++)
    {

      areaIndex = i;
      GSwitchTileMapArea newArea = _areas.objectForKey(areaIndex);
      if(primerArea!=null)
      {
        primerArea.nextArea = newArea;
      }
      primerArea = newArea;
    }

    // For each existing area, gathers the areas from its index through index+widthInAreas-1,
    // walking nextArea and falling back to a dictionary lookup after a gap. Their blocks are
    // merged into the scratch pool, and the result is snapshotted as that area's
    // processedVisibleBlocks.
    for(int i=_minIndex; i<=_maxIndex; i++)
    {
      int start    = i;
      int end      = (i+widthInAreas);

      GSwitchTileMapArea theArea=null;

      areaIndex = i;
      theArea = _areas.objectForKey(areaIndex);

      if(theArea!=null)
      {
        _activeAreas.removeAllObjects();

        GSwitchTileMapArea _area = null;
        for(int j = start; j<end; j++)
        {
          if(_area==null)
          {
            areaIndex=j;
            _area = _areas.objectForKey(areaIndex);
          }
          else
          {
            _area = _area.nextArea;
          }

          if(_area!=null)
            _activeAreas.addObject(_area);
        }

        foreach (GSwitchTileMapArea localArea in _activeAreas)
        {
          mergeBlocks(localArea.blocks,_visibleBlocks);
        }

        theArea.processedVisibleBlocks = NSArray.arrayWithArray(_visibleBlocks);

        _visibleBlocks.removeAllObjects();
      }
    }

    // The scratch pool is released and cleared once every area has its snapshot.
    _visibleBlocks.release<NSMutableArray>();
    _visibleBlocks = null;
  }


  public GSwitchTileMapArea createNewAreaAtIndex(int i)
  {
    GSwitchTileMapArea area = new GSwitchTileMapArea().initArea(i).autorelease<GSwitchTileMapArea>();
    _areas.setObject(area,area.indexInAreasArray);
    return area;
  }
  #endregion


  #region Memory Management
  public override void dealloc()
  {
    _dummySprite.release<CCSprite>();
    _textureAtlas.release<CCTextureAtlas>();
    _activeAreas.release<NSMutableArray>();
    _areas.release<NSMutableDictionary<int, GSwitchTileMapArea>>();
    _visibleAnimations.release<NSMutableArray>();
    _animationObjs.release<NSMutableDictionary>();
    base.dealloc();
  }
  #endregion

  #region updated methods
  /// <summary>
  /// Rebuilds quad i for a block from an explicit frame, applying the frame offset and writing both
  /// vertices and texture coordinates. Unlike updateAnimQuad, it ignores the managed and visible
  /// flags.
  /// </summary>
  public void manualUpdateAnimQuad(VisualBlock block, int i, CCSpriteFrame frame)
  {
    _dummySprite.setDisplayFrame(frame);

    ccV3F_C4B_T2F_Quad quad = _dummySprite.quad;

    CGSize vertexSize       = frame.rect.size;
    vertexSize.width  *= 0.5f*block.scaleX;
    vertexSize.height *= 0.5f*block.scaleY;

    CGPoint _screenPos = block.screenPosition;
    CGPoint sizeOffset = frame.offset;

    // Vertices are the screen position plus or minus half the frame size times the block scale,
    // shifted by the frame offset and truncated to int. For example, position (100,50), frame
    // 20x10, scale 1 and offset 0 give x 90..110 and y 45..55.
    quad.tl.vertices.y = (int)(_screenPos.y+vertexSize.height + sizeOffset.y);
    quad.tr.vertices.y = quad.tl.vertices.y;
    quad.bl.vertices.y = (int)(_screenPos.y-vertexSize.height + sizeOffset.y);
    quad.br.vertices.y = quad.bl.vertices.y;

    quad.tl.vertices.x = (int)(_screenPos.x-vertexSize.width + sizeOffset.x);
    quad.bl.vertices.x = quad.tl.vertices.x;
    quad.tr.vertices.x = (int)(_screenPos.x+vertexSize.width + sizeOffset.x);
    quad.br.vertices.x = quad.tr.vertices.x;

    _textureAtlas.updateQuad(ref quad,(uint)i);
    _textureAtlas.setQuadTexCoords((uint)i,quad.tl.texCoords,quad.tr.texCoords,quad.bl.texCoords,quad.br.texCoords);
  }

  public void updateAnimQuad(VisualBlock block, int i)
  {
    ccV3F_C4B_T2F_Quad quad;
    // Managed blocks get the dummy sprite's current quad. Hidden unmanaged blocks get a quad with
    // every vertex at the origin, which has no area.
    if(block.managed==false)
    {
      if(block.visible)
      {
        CCSpriteFrame spriteFrame = block.anim.getCurrentFrame();
        _dummySprite.setDisplayFrame(spriteFrame);
        quad = _dummySprite.quad;

        CGSize vertexSize      = spriteFrame.rect.size;
        vertexSize.width      *= 0.5f*block.scaleX;
        vertexSize.height     *= 0.5f*block.scaleY;

        CGPoint _screenPos     = block.screenPosition;
        CGPoint sizeOffset     = spriteFrame.offset;

        quad.tl.vertices.y = (int)(_screenPos.y+vertexSize.height + sizeOffset.y);
        quad.tr.vertices.y = quad.tl.vertices.y;
        quad.bl.vertices.y = (int)(_screenPos.y-vertexSize.height + sizeOffset.y);
        quad.br.vertices.y = quad.bl.vertices.y;

        quad.tl.vertices.x = (int)(_screenPos.x-vertexSize.width + sizeOffset.x);
        quad.bl.vertices.x = quad.tl.vertices.x;
        quad.tr.vertices.x = (int)(_screenPos.x+vertexSize.width + sizeOffset.x);
        quad.br.vertices.x = quad.tr.vertices.x;
      }
      else
      {
        quad = new ccV3F_C4B_T2F_Quad();
        quad.br.vertices = quad.tl.vertices = quad.tr.vertices = quad.bl.vertices = new ccVertex3F(0,0,0);
      }
    }
    else
    {
      quad = _dummySprite.quad;
    }

    _textureAtlas.updateQuad(ref quad,(uint)i);
  }

  public void updateAnimQuadTexCoords(VisualBlock block, int i)
  {
    // Called from tick on frame changes. Managed blocks are left as they are, visible ones only
    // get new texture coordinates, and hidden ones have their whole quad zeroed.
    if(block.managed)
      return;

    if(block.visible)
    {
      CCSpriteFrame spriteFrame = block.anim.getCurrentFrame();
      _dummySprite.setDisplayFrame(spriteFrame);
      _textureAtlas.setQuadTexCoords((uint)i,_dummySprite.quad.tl.texCoords,_dummySprite.quad.tr.texCoords,
          _dummySprite.quad.bl.texCoords,_dummySprite.quad.br.texCoords);
    }
    else
    {
      ccV3F_C4B_T2F_Quad quad = new ccV3F_C4B_T2F_Quad();
      _textureAtlas.updateQuad(ref quad,(uint)i);
    }
  }

  /// <summary>
  /// Fills atlas slots from 0 in the order of _blocksToCreate and returns how many were used. A
  /// block with neither spriteFrame nor animId takes no slot.
  /// </summary>
  public int createNewQuads()
  {
    int j                 = 0;
    _visibleAnimations.removeAllObjects();
    // Sets the dummy sprite's color from the tint before its quad is copied for each block.
    _dummySprite.color    = new ccColor3B(_tileTintColor.r,_tileTintColor.g,_tileTintColor.b);
    foreach (VisualBlock visualBlock in _blocksToCreate)
    {
      if(visualBlock.spriteFrame!=null)
      {
        CCSpriteFrame sprFrame= visualBlock.spriteFrame;
        _dummySprite.setDisplayFrame(sprFrame);
        ccV3F_C4B_T2F_Quad quad = _dummySprite.quad;

        CGSize vertexSize  = sprFrame.rect.size;
        vertexSize.width  *= 0.5f*visualBlock.scaleX;
        vertexSize.height *= 0.5f*visualBlock.scaleY;

        CGPoint _screenPos = visualBlock.screenPosition;

        quad.tl.vertices.y = (int)(_screenPos.y+vertexSize.height);
        quad.tr.vertices.y = quad.tl.vertices.y;
        quad.bl.vertices.y = (int)(_screenPos.y-vertexSize.height);
        quad.br.vertices.y = quad.bl.vertices.y;

        quad.tl.vertices.x = (int)(_screenPos.x-vertexSize.width);
        quad.bl.vertices.x = quad.tl.vertices.x;
        quad.tr.vertices.x = (int)(_screenPos.x+vertexSize.width);
        quad.br.vertices.x = quad.tr.vertices.x;

        // Half a texel in each axis; for example, a 1024-pixel-high texture gives 1/1024/2 ≈
        // 0.00049. It is subtracted from the top v and left u coordinates of static tiles.
        float stvCoordinateOffset    = (1.0f/sprFrame.texture.pixelsHigh)/2.0f;
        float stuCoordinateOffset    = (1.0f/sprFrame.texture.pixelsWide)/2.0f;

        quad.tl.texCoords.v  -= stvCoordinateOffset;
        quad.tr.texCoords.v  -= stvCoordinateOffset;

        quad.tl.texCoords.u  -= stuCoordinateOffset;
        quad.bl.texCoords.u  -= stuCoordinateOffset;

        _textureAtlas.updateQuad(ref quad,(uint)j);
        j++;
      }
      else if(visualBlock.animId!=null)
      {
        // Animated blocks are remembered with their slot index in tag, so tick can update just
        // that slot.
        _visibleAnimations.addObject(visualBlock);
        visualBlock.anim = getAnimation(visualBlock.animId);
        visualBlock.tag  = j;
        updateAnimQuad(visualBlock,j);
        j++;
      }
    }
    return j;
  }

  /// <summary>
  /// Inserts the area's blocks into visibleBlocks, which is kept in descending depth order. A block
  /// with higher depth goes before the first lower one, and equal depths go after the existing
  /// entry. The same block met at the matching position is skipped. For example, visible depths
  /// [5,3] and area [4, that same 3] give [5,4,3].
  /// </summary>
  public void mergeBlocks(NSMutableArray areaBlocks, NSMutableArray visibleBlocks)
  {
    int i=0;
    int j=0;
    VisualBlock b1;
    VisualBlock b2;

    int numBlocks1 = areaBlocks.count();
    int numBlocks2 = visibleBlocks.count();

    while(true)
    {
      if(i<numBlocks1)
        b1 = (VisualBlock)areaBlocks.objectAtIndex(i);
      else
        b1 = null;

      if(j<numBlocks2)
        b2 = (VisualBlock)visibleBlocks.objectAtIndex(j);
      else
        b2 = null;

      if(b1!=null && b2!=null)
      {
        if(b1.depth == b2.depth)
        {
          if(b1!=b2)
          {
            j++;
            visibleBlocks.insertObject(b1,j);
            numBlocks2++;
          }
          j++;
          i++;
        }
        if(b1.depth>b2.depth)
        {
          visibleBlocks.insertObject(b1,j);
          numBlocks2++;
          j++;
          i++;
        }
        else if (b1.depth<b2.depth)
        {
          j++;
        }
      }
      else
      {
        // Once areaBlocks is exhausted the merge stops; if visibleBlocks runs out first, the
        // remaining area blocks are appended.
        if(b1==null)
        {
          break;
        }
        if(b2==null)
        {
          visibleBlocks.addObject(b1);
          numBlocks2++;

          i++;
        }
      }
    }
  }

  #endregion

  #region public Methods
  public void setOffset(float x)
  {
    float width = CCDirector.sharedDirector().winSize().width;

    // Area bounds of the view. For example, x 300, width 800 and areaSize 256 give left 1 and
    // right (int)(1100/256+1) = 5.
    int leftBoundaryArea  = (int)(x/ _areaSize);
    int rightBoundaryArea = (int)((x+width)/ _areaSize + 1);
    // Quads are rebuilt only when the bounds change; between changes the same quads stay in the
    // atlas.
    if(_prevLeftBound != leftBoundaryArea || _prevRightBound != rightBoundaryArea)
    {
      _prevLeftBound      = leftBoundaryArea;
      _prevRightBound     = rightBoundaryArea;

      GSwitchTileMapArea theArea = null;

      // Searches from the left bound up to the right bound for the first existing area. If none
      // exists, the previous quads remain.
      while(theArea == null)
      {
        int i = leftBoundaryArea;
        theArea = _areas.objectForKey(i);
        leftBoundaryArea++;
      
        if(leftBoundaryArea>rightBoundaryArea)
          break;
      }
        

      if(theArea != null)
      {
        _blocksToCreate = theArea.processedVisibleBlocks;
        _usedQuads      = createNewQuads();
      }
    }

    // Runs on every call. Slot j gets the tint color or white depending on allowTint, with j
    // counting every entry in _blocksToCreate.
    int j=0;
    ccColor4B whiteTint = new ccColor4B(255,255,255,255);
    if(_blocksToCreate != null)
    {
      foreach (VisualBlock visualBlock in _blocksToCreate)
      {
        if (visualBlock.allowTint)
          _textureAtlas.setQuadColor((uint)j,_tileTintColor);
        else
          _textureAtlas.setQuadColor((uint)j,whiteTint);

        j++;
      }
    }
  }

  public void tick(float dt)
  {
    // Each cached animation advances once per tick. Its tag becomes 1 only if the frame changed,
    // so all blocks sharing it are refreshed together.
    foreach (Animation anim in _animationObjs.Values)
    {
      CCSpriteFrame prevFrame = anim.getCurrentFrame();
      anim.tick(dt);
      anim.tag = (prevFrame==anim.getCurrentFrame())?0:1;
    }

    foreach (VisualBlock visualBlock in _visibleAnimations)
    {
      if(visualBlock.anim.tag!=0)
      {
        updateAnimQuadTexCoords(visualBlock,visualBlock.tag);
      }
    }
  }

  public void notifyBlocksAdded(NSArray block,int index)
  {
  }

  public void notifyRemovingBlocksUpToIndex(int index, NSArray blocks)
  {
  }

  #endregion
  /// <summary>
  /// Draws only the first _usedQuads atlas slots, and nothing while the manager is in debug mode.
  /// </summary>
  public override void draw()
  {
    if(Manager.sharedManager().debugMode==false)
      _textureAtlas.drawNumberOfQuads((uint)_usedQuads);
  }

  public void saveCurrentIndex()
  {
  }
  public void restartFromCheckpointAtPos(CGPoint pos)
  {
  }

  public GSwitchTileMapArea getAreaAtIndex(MutableInt index)
  {
    return _areas.objectForKey(index.value);
  }
}
