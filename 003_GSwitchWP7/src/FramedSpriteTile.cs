/*
 * A sprite that writes itself into a shared texture atlas as a grid of repeated quads, one quad
 * per repetition cell. populateAtlas fills consecutive atlas slots from a given index and
 * remembers that index. setColor and setOpacity can then refill the same slots after calling the
 * base setter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class FramedSpriteTile : CCSprite
{
	private CGSize _repetition;
	public CGSize repetitionSize {
		get {return _repetition;}
		set {setRepetitionSize(value);}
	}
	private FramedSprite _framedSprite;
	private int _startIndex;

	public virtual object initWithFramedSprite(FramedSprite framedSprite)
	{
		if (init() != null)
		{
			_framedSprite = framedSprite;
		}
		return this;
	}
	
	public override object init()
	{
		if (base.init() != null)
		{
			// The default 1x1 repetition gives one quad, and the zero anchor puts the tile's
			// bottom-left corner at its position.
			_repetition = new CGSize(1,1);
			anchorPoint = CGPoint.Zero;
		}
		return this;
	}
	
	public void setRepetitionSize(CGSize size)
	{
		_repetition = size;
	}
	
	public int populateAtlas(CCTextureAtlas atlas, int index)
	{
		int retVal = 0;
		CGPoint offset = CGPoint.Zero;
		// Cells are written column by column, with x as the outer loop. A 2x3 repetition writes 6
		// quads to slots index through index+5, each offset by whole content sizes. A fractional
		// width rounds up, so 2.5 gives 3 columns.
		for (int x = 0; x < _repetition.width; ++x)
		{
			for (int y = 0; y < _repetition.height; ++y)
			{
				CGPoint localOffset = new CGPoint(contentSize_.width * x, contentSize_.height * y);
				
				quad_.tl.vertices.x = quad_.bl.vertices.x = (localOffset.x + position_.x + offset.x);
				quad_.tr.vertices.x = quad_.br.vertices.x = localOffset.x + position_.x + offset.x + rect_.size.width;
				
				quad_.bl.vertices.y = quad_.br.vertices.y = (localOffset.y + position_.y + offset.x);
				quad_.tl.vertices.y = quad_.tr.vertices.y = localOffset.y + position_.y + offset.x + rect_.size.height;

				
			    // The same quad_ is rewritten and copied into the atlas for each cell. retVal is
			    // both the slot offset and the count returned to the caller.
			    atlas.updateQuad(ref quad_, (uint)(index + retVal));
				retVal++;
			}
		}
		// Only the start index is stored, so a later refill writes the current repetition size
		// from that same slot.
		_startIndex = index;
		return retVal;
	}

	public override void setColor(ccColor3B color)
	{
		base.setColor(color);
		// Without a framed sprite there is no atlas to refresh.
		if (_framedSprite != null)
			populateAtlas(_framedSprite.atlas, _startIndex);
	}
	
	public override void setOpacity(byte anOpacity)
	{
		base.setOpacity(anOpacity);
		if (_framedSprite != null)
			populateAtlas(_framedSprite.atlas, _startIndex);
	}
}
