/*
 * Drives a horizontal coverflow picker for 30 practice checkpoints. CoverflowMenu builds the
 * Section list from the savegame, then a DeformedImageStrip that lays out one 12-vertex mesh per
 * section and shows the shared locked frame for locked sections. On every setPosition the strip
 * recomputes which vertices are visible and bends their depth toward the screen edges. Touches
 * drag the strip directly, while CoverflowSwipe keeps a short timed history of touch samples to
 * tell taps from swipes and to estimate speed and direction. On release the menu either loads the
 * tapped unlocked checkpoint or animates the strip to a section chosen from that speed, then
 * updates the "n / 30" label.
 */
using System.Windows;
using Microsoft.Xna.Framework.Graphics;

public class DeformedImageStrip : CCNode
{
	#region Consts
	/// <summary>
	/// 1080 floats: 30 images × 12 vertices × xyz, filled once by prepareVertices; afterwards only
	/// the z entries are rewritten, by applyZ.
	/// </summary>
	float[] _vertices = new float[12 * 3 * 30];
	/// <summary>
	/// 720 floats: 30 images × 12 vertices × uv, indexed as image * 24 + vertex * 2.
	/// </summary>
	float[] _uvs = new float[12 * 2 * 30];
	Texture2D[] _texNames = new Texture2D[1];
	#endregion

	#region Members
	/// <summary>
	/// First vertex to draw, counted in vertices not floats; set by setPosition and reset by
	/// backToZero.
	/// </summary>
	int _drawingVertexOffset;
	/// <summary>
	/// Number of vertices from _drawingVertexOffset whose x lies within the window width; applyZ
	/// uses it to bound the drawn range.
	/// </summary>
	int _verticesToDraw;
	CoverflowMenu _menu;
	#endregion

	#region Public Members
	/// <summary>
	/// Bottom y of every image, set by CoverflowMenu.init from the device orientation; it must be
	/// set before the strip is built because prepareVertices reads it, and isInsideSelectionRect
	/// reads it too.
	/// </summary>
	public static float gStartY;
	#endregion

	#region Constructor
	/// <summary>
	/// Needs the menu's sections to exist already, because prepareTexCoords asks the menu for each
	/// section's lock state.
	/// </summary>
	public virtual object initWithCoverflowMenu(CoverflowMenu menu)
	{
		var that = base.init();
		if (that != null) 
		{
			_menu = menu;
			prepareTextures();
			prepareVertices();
			prepareTexCoords();
			_drawingVertexOffset = 0;
			_verticesToDraw = 0;
		}
		return this;
	}
	#endregion

	#region Preparing
	public void prepareTextures()
	{
		var frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("section1.png");
		_texNames[0] = frame.texture.name;

	}

	/// <summary>
	/// Six columns of two vertices each; vertex layout, texture layout and draw all derive their
	/// per-image sizes from this.
	/// </summary>
	public int verticesPerImage()
	{
		return 12;
	}

	/// <summary>
	/// For each of the 30 images, normalises its atlas frame to 0..1 and spreads u evenly over the
	/// 6 columns; e.g. a frame at x 256, width 512 in a 1024-wide texture gives left 0.25, w 0.5
	/// and column u values 0.25, 0.35, 0.45, 0.55, 0.65, 0.75.
	/// </summary>
	public void prepareTexCoords()
	{
		var verticesPerImage = this.verticesPerImage();
		var verticesPerLine = (int) (verticesPerImage * 0.5f);
		var tempFramesX = NSMutableArray.arrayWithCapacity(verticesPerImage);
		var tempFramesY = NSMutableArray.arrayWithCapacity(verticesPerImage);
		for (int i = 0; i < 30; i++)
		{
			var frameString = NSString.stringWithFormat("section%d.png", i + 1);
			var frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameString);
			var section = _menu.getSection(i);
			// The lock state at build time is baked into the UVs; unlocking later does not change
			// them without rebuilding.
			if (section.isLocked)
			{
				frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("locked.png");
			}
			var textureWidth = frame.texture.pixelsWide;
			var textureHeight = frame.texture.pixelsHigh;
			var texRect = frame.rect;

			// A rotated atlas frame is stored turned, so its width and height are swapped before
			// normalising.
			if (frame.rotated)
			{
				var temp = texRect.size.width;
				texRect.size.width = texRect.size.height;
				texRect.size.height = temp;
			}

			var left = texRect.origin.x / textureWidth;
			var right = (texRect.origin.x + texRect.size.width) / textureWidth;
			var w = right - left;
			var bottom = texRect.origin.y / textureHeight;
			var top = (texRect.origin.y + texRect.size.height) / textureHeight;
			var h = top - bottom;

			for (int j = 0; j < verticesPerLine; ++j)
			{
				// Unrotated: each column gets the same u twice, with v = bottom for its first
				// vertex and v = top for its second.
				if (!frame.rotated)
				{
					var yCoord = left + j / (float)(verticesPerLine - 1) * w;
					var x = top;
					var y = bottom;
					tempFramesX.addObject(@global.NSN_F(yCoord));
					tempFramesX.addObject(@global.NSN_F(yCoord));
					tempFramesY.addObject(@global.NSN_F(y));
					tempFramesY.addObject(@global.NSN_F(x));
				}
				else
				{
					// Rotated: the axes swap roles, so v steps across the frame and u takes right
					// then left for each column's pair.
					var yCoord = bottom + j / (float)(verticesPerLine - 1) * h;
					var x = right;
					var y = left;
					tempFramesY.addObject(@global.NSN_F(yCoord));
					tempFramesY.addObject(@global.NSN_F(yCoord));
					tempFramesX.addObject(@global.NSN_F(x));
					tempFramesX.addObject(@global.NSN_F(y));
				}
			}
			// 24 floats per image; z walks the 12 collected pairs.
			int verticesPerArrayIndicesPerImage = verticesPerImage * 2;
			int z = 0;
			for (int j = 0; j < verticesPerArrayIndicesPerImage; j += 2)
			{
				_uvs[i * verticesPerArrayIndicesPerImage + j]= tempFramesX.objectAtIndex(z).floatValue();
				_uvs[i * verticesPerArrayIndicesPerImage + j + 1]=tempFramesY.objectAtIndex(z).floatValue();
				z++;
			}
			// Cleared so the next image's pairs start at index 0.
			tempFramesX.removeAllObjects();
			tempFramesY.removeAllObjects();
		}
	}

	/// <summary>
	/// Builds the whole strip as columns of two vertices; the first image's 6 columns sit
	/// FRAME_WIDTH / 5 apart starting at that same step, and every later image starts
	/// SPACE_BETWEEN_IMAGES after the previous one's last column, so each image spans exactly
	/// FRAME_WIDTH.
	/// </summary>
	public void prepareVertices()
	{
		int verticesPerImage = this.verticesPerImage();
		int numOfVertices = verticesPerImage * 30;
		// 180, because each pass emits one column of two vertices.
		int verticesPerLine = (int) (numOfVertices * 0.5f);
		var arrayX = NSMutableArray.arrayWithCapacity(numOfVertices);
		var arrayY = NSMutableArray.arrayWithCapacity(numOfVertices);
		var arrayZ = NSMutableArray.arrayWithCapacity(numOfVertices);
		float startX = 0;
		float offsetNumImages = 0;
		float offsetX = @global.FRAME_WIDTH / 5f;
		for (int i = 0; i < verticesPerLine; ++i)
		{
			// After six steps the counter exceeds 5, so the next column gets the image gap and the
			// counter restarts at 1; from then on each image is one gap step plus five FRAME_WIDTH
			// / 5 steps.
			if(offsetNumImages > 5)
			{
				offsetNumImages = 1;
				startX += @global.SPACE_BETWEEN_IMAGES;
			}
			else
			{
				startX += offsetX;
				offsetNumImages++;
			}
			arrayX.addObject(@global.NSN_F(startX));
			arrayX.addObject(@global.NSN_F(startX));
			// Each column's first vertex is the top edge and the second the bottom, matching the
			// order of the v pair in prepareTexCoords.
			var y = gStartY;
			var x = gStartY + @global.FRAME_HEIGHT;
			arrayY.addObject(@global.NSN_F(x));
			arrayY.addObject(@global.NSN_F(y));
			// Initial depth; applyZ replaces it once setPosition runs.
			arrayZ.addObject(@global.NSN_F(-@global.MAX_DEPTH));
			arrayZ.addObject(@global.NSN_F(-@global.MAX_DEPTH));
		}
		
		int temp = 0;
		int length = numOfVertices * 3;
		// Interleaves the three lists into x, y, z triplets.
		for (int i = 0; i < length; i += 3)
		{
			_vertices[i] = arrayX.objectAtIndex(temp).floatValue();
			_vertices[i + 1] = arrayY.objectAtIndex(temp).floatValue();
			_vertices[i + 2] = arrayZ.objectAtIndex(temp).floatValue();
			temp++;
		}
	}
	#endregion

	#region Adjusting
	/// <summary>
	/// Sets x directly, so no clamping, visible-range count or applyZ happens here.
	/// </summary>
	public void backToZero()
	{
		position_ = new CGPoint(0, position_.y);
		_drawingVertexOffset = 0;
	}

	/// <summary>
	/// Rewrites z from the current position; loops step by 3 from 2, so i is a z slot, i - 2 its x,
	/// and screen x is that x plus position_.x. z before the drawn range is zeroed.
	/// </summary>
	public void applyZ()
	{
		// Length of _vertices in floats.
		var verticesMax = 1080;
		var vertOffset=_drawingVertexOffset * 3;
		var vert = _verticesToDraw * 3;
		for (int i = 2; i < vertOffset; i += 3)
		{
			_vertices[i] = 0f;
		}
		for (int i = vertOffset + vert + 2; i < verticesMax; i += 3)
		{
			_vertices[i] = 0f;
		}
		var left = 0.0f;
		var extremLeft = left;
		var beginOffset = -1;
		// beginOffset is the z slot of the first drawn vertex whose screen x passes START_X; left
		// keeps that screen x.
		for(int i = vertOffset + 2;i < verticesMax; i+=3)
		{
			var temp = _vertices[i-2]+position_.x;
			if (temp > @global.START_X)
			{
				beginOffset = i;
				left=temp;
				break;
			}
		}
		var winSize = CCDirector.sharedDirector().winSize();
		var right = verticesMax;
		// right is the first z slot at or after beginOffset whose screen x passes winSize.width -
		// START_X, else 1080; extremLeft keeps that screen x.
		for(int i = beginOffset;i < verticesMax; i+=3)
		{
			var temp = _vertices[i-2]+position_.x;
			if (temp > winSize.width - @global.START_X)
			{
				right = i;
				extremLeft=temp;
				break;
			}
		}
		var increaceCounter = 2;
		var offsetZ = 0.0f;
		var offsetX = @global.START_X;
		var offsetY = left - @global.START_X;
		var depthFactor = _menu.depthFactor;
		// Left margin: two consecutive vertices share one value because it is recomputed only when
		// the counter reaches 2, and z = (1 - offsetZ) * MAX_DEPTH * depthFactor. Since offsetY =
		// left - START_X, tan reduces to 1 - screenX / START_X: at screenX = START_X it is 0, the
		// sine term is -1, offsetZ is 0 and z equals the flat value; at screenX = 0 it is 1,
		// offsetZ is about 0.9996 and z is nearly 0.
		for(int i = vertOffset + 2;i < beginOffset; i+=3)
		{
			if(increaceCounter == 2)
			{
				var tan = ((left -(_vertices[i-2] + position_.x) - offsetY)/offsetX);
				offsetZ = 0.5f * (StdC.sinf(tan / 0.31415927f - 1.5707964f)+1);
				increaceCounter = 0;
			}
			_vertices[i] = (offsetZ*-@global.MAX_DEPTH+@global.MAX_DEPTH) * depthFactor;
			increaceCounter++;
		}
		offsetZ = @global.MAX_DEPTH * depthFactor;
		// Flat band at full depth, inclusive of right, which the next loop then overwrites.
		for(int i = beginOffset; i <= right; i+=3)
		{
			_vertices[i] = offsetZ;
		}
		increaceCounter = 2;
		offsetX = @global.START_X;
		// Right margin, running to the end of the array: tan reduces to (winSize.width + START_X -
		// screenX) / START_X, so at screenX = winSize.width it is 1 and z is nearly 0, mirroring
		// the left side.
		offsetY = extremLeft-winSize.width-@global.START_X;
		for(int i = right; i < verticesMax;i+=3)
		{
			if(increaceCounter==2)
			{
				var tan = ((extremLeft - (_vertices[i-2] + position_.x) - offsetY)/offsetX);
				offsetZ = 0.5f * (StdC.sinf(tan / 0.31415927f - 1.5707964f)+1);
				increaceCounter = 0;
			}
			_vertices[i] = (offsetZ*-@global.MAX_DEPTH+@global.MAX_DEPTH) * depthFactor;
			increaceCounter++;
		}
	}
	/// <summary>
	/// Clamps x to -9836..476 scaled by iPadToLocal, then derives the drawn range from the clamped
	/// x and reapplies depth, so moves through this method, such as updateOffset, keep the mesh in
	/// sync.
	/// </summary>
	public override void setPosition(CGPoint p)
	{
		float configToIPadFactor = Manager.sharedManager().configuration.iPadToLocal;
		float rightMinPos = 476 * configToIPadFactor, leftMinPos = -9836 * configToIPadFactor;
		if (p.x > rightMinPos)
		{
			p.x = rightMinPos;
		}
		else if (p.x < leftMinPos)
		{
			p.x = leftMinPos;
		}
		base.setPosition(p);
		
		int vertMax = 1080;
		// Finds the first vertex whose x is past the left window edge (-p.x) and starts two
		// vertices earlier; e.g. with p.x = -1000 and the first x above 1000 at float 150 (vertex
		// 50), the offset is 48. If no vertex qualifies the previous offset is kept.
		for (int i = 0; i < vertMax; i += 3)
		{
			if (_vertices[i] > -p.x)
			{
				_drawingVertexOffset = (i - 6)/3;
				break;
			}
		}
		// Needed for the first two vertices, where i - 6 is negative.
		_drawingVertexOffset = _drawingVertexOffset < 0 ? 0 : _drawingVertexOffset;

		var winSize = CCDirector.sharedDirector().winSize();
		_verticesToDraw = 0;
		// Counts vertices from the offset up to the right window edge.
		for (int i = _drawingVertexOffset*3; i < vertMax; i += 3)
		{
			if (_vertices[i] > -p.x + winSize.width)
			{
				break;
			}
			_verticesToDraw++;
		}
		applyZ();
	}
	#endregion

	#region Drawing
	/// <summary>
	/// Draws the rest of the image containing _drawingVertexOffset, then the next image, then up to
	/// three more, each of those three only if it fits inside the 360-vertex mesh.
	/// </summary>
	public override void draw()
	{
		int verticesPerImage = this.verticesPerImage();
		int currentImage = _drawingVertexOffset / verticesPerImage;
		// Vertices left in the current image: with offset 30, currentImage is 2 and 36 - 30 = 6
		// vertices are drawn first.
		int vertexBlackBarsOffset = (currentImage + 1) * verticesPerImage - _drawingVertexOffset;
		int vertexOffset = _drawingVertexOffset;

		CGSize size = CCDirector.sharedDirector().displaySize();
		float blackBarOffset = 0f;
		float configToIPadFactor = Manager.sharedManager().configuration.iPadToLocal;
		// depthFactor is above 0.99 only for the two landscape orientations set up in
		// CoverflowMenu.init, which get a shifted viewport; otherwise the viewport is inset
		// vertically by amounts scaled by iPadToLocal.
		if (_menu.depthFactor > 0.99f)
		{
			glViewport(@global.Y_PERSPECTIVE_VALUE, 0, size.width + @global.Y_PERSPECTIVE_VALUE, size.height);
		}
		else
		{
			glViewport(0,0 + 21 * configToIPadFactor + blackBarOffset, size.width, size.height - 65 * configToIPadFactor);
		}
		glDisableClientState(71);
		glEnableClientState(72);
		glEnable(11);

		glBindTexture(11, _texNames[0]);
		glVertexPointer(3, 100, 0, _vertices);
		glTexCoordPointer(2, 100, 0, _uvs);

		// Faded Content
		glDrawArrays(50, vertexOffset, vertexBlackBarsOffset);
		vertexOffset += vertexBlackBarsOffset;
		// Image Content
		glDrawArrays(50, vertexOffset, verticesPerImage);
		vertexOffset += verticesPerImage;
		// Second Faded Content
		if (vertexOffset + verticesPerImage <= _vertices.Length/3)
		{
			glDrawArrays(50, vertexOffset, verticesPerImage);
		}
		vertexOffset += verticesPerImage;
		// Next Images
		if (vertexOffset + verticesPerImage <= _vertices.Length/3)
		{
			glDrawArrays(50, vertexOffset, verticesPerImage);
		}
		vertexOffset += verticesPerImage;
		if (vertexOffset + verticesPerImage <= _vertices.Length/3)
		{
			glDrawArrays(50, vertexOffset, verticesPerImage);
		}
		vertexOffset += verticesPerImage;

		
		// Restores the full viewport and client states for whatever draws next.
		glViewport(0, 0, size.width, size.height);

		glEnableClientState(71);
		glEnableClientState(72);
		glEnable(11);
	}
	#endregion
}

/// <summary>
/// One touch sample: a position plus the time it has spent as the newest sample, since
/// CoverflowSwipe ticks only its last entry.
/// </summary>
public class CoverflowSwipePos : NSObject
{
	CGPoint _pos;
	float _time;

	public CGPoint position
	{
		get { return _pos;}
	}
	public float time
	{
		get {return _time;}
	}
	public static CoverflowSwipePos coverflowSwipePosWithPosition(CGPoint pos)
	{
		var swipePos = (CoverflowSwipePos)new CoverflowSwipePos().initWithPosition(pos);
		return swipePos.autorelease<CoverflowSwipePos>();
	}
	public virtual object initWithPosition(CGPoint pos)
	{
		var that = base.init();
		if (that != null)
		{
			_pos = pos;
			_time = 0f;
		}
		return this;
	}
	public void tick(float delta)
	{
		_time += delta;
	}
}

/// <summary>
/// Touch history for one gesture, pruned to recent samples; clear() starts a new gesture.
/// </summary>
public class CoverflowSwipe : NSObject
{
	/// <summary>
	/// A sample that stayed newest longer than this, or a history whose summed time exceeds
	/// TIME_TO_DISCARD, marks where pruning stops.
	/// </summary>
	const float MAX_TIME_IN_NODE = 0.25f;
	const float TIME_TO_DISCARD = 0.5f;
	NSMutableArray _points;
	bool _isClick;
	public override object init()
	{
		var that = base.init();
		if (that != null)
		{
			_points = new NSMutableArray().init();
			// A gesture counts as a click until shown otherwise.
			_isClick = true;
		}
		return this;
	}
	public override void dealloc()
	{
		_points.release();
		base.dealloc();
	}
	/// <summary>
	/// Walks from newest to oldest summing times and stops at the first sample over either limit;
	/// e.g. times oldest to newest 0.2, 0.3, 0.1, 0 stop at the 0.3 sample (index 1), so only the
	/// 0.2 sample is dropped.
	/// </summary>
	public void removeLongNodes()
	{
		float totalTimeInHistory = 0f;
		int index = _points.count() - 1;
		for (; index >= 0; index--)
		{
			var p = (CoverflowSwipePos)_points.objectAtIndex(index);
			totalTimeInHistory += p.time;
			if (p.time > MAX_TIME_IN_NODE || totalTimeInHistory > TIME_TO_DISCARD)
			{
				break;
			}
		}
		// At least one sample remains: index is at most count - 1, and -1 when nothing triggers
		// the stop.
		for (int i = 0; i < index; i++)
		{
			_points.removeObjectAtIndex(0);
		}
		// Once false, _isClick stays false until clear(); while true, more than two samples end
		// it, otherwise it holds only if first and last x differ by less than 10 points.
		if (_isClick)
		{
			if (_points.count() > 2)
				_isClick = false;
			else
			{
				float firstX = ((CoverflowSwipePos)_points.objectAtIndex(0)).position.x;
				float lastX = ((CoverflowSwipePos)_points.objectAtIndex(_points.count() - 1)).position.x;
				_isClick = StdC.fabsf(lastX - firstX) < 10;
			}
		}
	}
	/// <summary>
	/// Horizontal spread of the remaining samples over their summed time; e.g. x from 100 to 400
	/// with times summing to 0.15 gives 300 / 0.2 = 1500.
	/// </summary>
	public float speed
	{
		get
		{
			if (_points.count() > 0)
			{
				removeLongNodes();
				var a = float.MaxValue;
				var b = float.MinValue;
				// Starts at 0.05 s so the division never hits zero, even before any sample has
				// been ticked.
				var t = 0.05f;
				foreach (CoverflowSwipePos p in _points)
				{
					a = StdC.fminf(p.position.x, a);
					b = StdC.fmaxf(p.position.x, b);
					t += p.time;
				}
				var a2b = StdC.abs(b - a);
				return a2b/t;
			}
			
			return 0f;
		}
	}
	public bool isClick
	{
		get { return _isClick; }
	}
	/// <summary>
	/// Compares the oldest remaining x with the newest; a net rightward change gives right, while
	/// no change, a leftward change or an empty history give left.
	/// </summary>
	public MovementDirection movementDirection
	{
		get
		{
			if (_points.count() > 0)
			{
				removeLongNodes();
				var a = ((CoverflowSwipePos)_points.objectAtIndex(0)).position.x;
				var ab = ((CoverflowSwipePos)_points.objectAtIndex(_points.count() - 1)).position.x - a;
				if (ab > 0)
				{
					return MovementDirection.kMovementRight;
				}
				else
				{
					return MovementDirection.kMovementLeft;
				}
			}
			else
			{
				return MovementDirection.kMovementLeft;
			}
		}
	}

	/// <summary>
	/// Each sample is pruned on arrival, so the click state updates per touch event.
	/// </summary>
	public void setTouchPos(CGPoint pos)
	{
		_points.addObject(CoverflowSwipePos.coverflowSwipePosWithPosition(pos));
		removeLongNodes();
	}

	/// <summary>
	/// Only the newest sample ages, so older samples keep the time they spent as newest.
	/// </summary>
	public void tick(float delta)
	{
		if (_points.count() > 0)
		{
			((CoverflowSwipePos)_points.lastObject()).tick(delta);
		}
	}

	public void clear()
	{
		_points.removeAllObjects();
		_isClick = true;
	}

	public void disableClick()
	{
		_isClick = false;
	}
}

public class CoverflowMenu : MCScene, CCTargetedTouchDelegate
{
	#region Members
	/// <summary>
	/// 30 sections where list index equals Section.number; the neighbour lookups below rely on
	/// that.
	/// </summary>
	NSMutableArray<Section> _sections;
	CCMenuItemSprite _backButton;
	DeformedImageStrip _imageStrip;
	Section _selectedSection;
	CGPoint _touchStartPoint, _touchEndPoint, _dist;
	CGPoint _startPos, _finalPos;
	MovementDirection _moveDirection;
	float _timeToMove, _deltaX;
	/// <summary>
	/// Section the strip is heading to or resting on; updated by getNearestSectionwithDirection and
	/// ccTouchEnded, read when a tap selects.
	/// </summary>
	int _selectedSectionIndex;
	/// <summary>
	/// Set once the finger travels more than 7 points from its start; reset at touch end.
	/// </summary>
	bool _moved;
	CCLabel _checkpointText;
	/// <summary>
	/// Lets removeTouchDelegate unregister at most once.
	/// </summary>
	bool _removedDelegate;
	CoverflowSwipe _swipe;
	/// <summary>
	/// 1 in landscape left/right, 0.73 otherwise; scales all strip depths and picks the viewport in
	/// DeformedImageStrip.draw.
	/// </summary>
	float _depthFactor;
	#endregion
	int _currentAct;
	#region Public
	public float depthFactor { get { return _depthFactor; } }
	#endregion
	#region Constructor
	/// <summary>
	/// Order matters: gStartY is set before the strip exists, createSections runs before the strip
	/// reads lock states, and _selectedSection, set by createSections only when the chosen index is
	/// in 0..29, is then used for the label and the start position.
	/// </summary>
	public override object init()
	{
		if (base.init() != null)
		{
			_currentAct = 0;
			_depthFactor = 1f;
			if (CCDirector.sharedDirector().deviceOrientation == ccDeviceOrientation.CCDeviceOrientationLandscapeLeft)
			{
				DeformedImageStrip.gStartY = @global.START_Y_LEFT;
			}
			else if (CCDirector.sharedDirector().deviceOrientation == ccDeviceOrientation.CCDeviceOrientationLandscapeRight)
			{
				DeformedImageStrip.gStartY = @global.START_Y_RIGHT;
			}
			else
			{
				DeformedImageStrip.gStartY = @global.START_Y_LEFT;
				_depthFactor = 0.73f;
			}
			_finalPos = CGPoint.Zero;
			// Switched back to 2D in preDealloc.
			CCDirector.sharedDirector().setProjection(ccDirectorProjection.CCDirectorProjection3D);
			var size = CCDirector.sharedDirector().winSize();
			var background = ((CCSprite)new CCSprite().initWithSpriteFrameName("BG.png")).autorelease<CCSprite>();
			background.setPosition(new CGPoint(size.width * 0.5f, background.contentSize.height * 0.5f));
			var backgroundText = ((CCSprite) new CCSprite().initWithSpriteFrameName("BGText.png")).autorelease<CCSprite>();
			backgroundText.setPosition(new CGPoint(size.width * 0.5f, background.contentSize.height * 0.5f + 212));
			var backButtonOn = CCSprite.spriteWithSpriteFrameName("backBut_On.png");
			var backButtonOff = CCSprite.spriteWithSpriteFrameName("backBut_Off.png");
			var backButtonSheet = CCSpriteBatchNode.batchNodeWithTexture(backButtonOn.texture, 2u);
			//add arrow shadows
			var arrowShadow = Utils.getSpriteFrame("armatureShadow.png");
			var shadowSprite = CCSprite.spriteWithBatchNode(backButtonSheet, arrowShadow.rect);
			var shadowFlipped = CCSprite.spriteWithBatchNode(backButtonSheet, arrowShadow.rect);
			shadowSprite.setDisplayFrame(arrowShadow);
			shadowFlipped.setDisplayFrame(arrowShadow);
			shadowFlipped.flipX = true;
			var size2 = CCDirector.sharedDirector().winSize();
			shadowSprite.setPosition(new CGPoint(-7 * Manager.sharedManager().configuration.iPadToLocal + shadowSprite.contentSize.width * 0.5f, size2.height * 0.5f + 25 * Manager.sharedManager().configuration.iPadToLocal));
			shadowFlipped.setPosition(new CGPoint(size2.width + 7 * Manager.sharedManager().configuration.iPadToLocal - shadowSprite.contentSize.width * 0.5f, size2.height * 0.5f + 25 * Manager.sharedManager().configuration.iPadToLocal));
			shadowSprite.scaleX = 1.05f;
			shadowSprite.scaleY = 1.05f;
			shadowFlipped.scaleX = 1.05f;
			shadowFlipped.scaleY = 1.05f;
			_backButton = ((CCMenuItemSprite) new CCMenuItemSprite().initFromNormalSprite(backButtonOff, backButtonOn, null, this, new SEL("back"))).autorelease<CCMenuItemSprite>();
			var backMenu = CCMenu.menuWithItems(_backButton, null);
			backMenu.setPosition(new CGPoint(backMenu.position.x + 12 * Manager.sharedManager().configuration.iPadToLocal, 45 * Manager.sharedManager().configuration.iPadToLocal));
			addChild(background);
			addChild(backgroundText);
			addChild(backMenu);
			createSections();
			_imageStrip = ((DeformedImageStrip)new DeformedImageStrip().initWithCoverflowMenu(this)).autorelease<DeformedImageStrip>();
			addChild(_imageStrip);
			backButtonSheet.addChild(shadowSprite);
			backButtonSheet.addChild(shadowFlipped);
			addChild(backButtonSheet);
			
			var numberString = NSString.stringWithFormat("%d / %d",_selectedSection.number+1, 30);
			_checkpointText = CCLabel.labelWithString(numberString, "defaultFont", 30 * Manager.sharedManager().configuration.iPadToLocal);
			_checkpointText.setPosition(new CGPoint(size2.width * 0.5f + 15 * Manager.sharedManager().configuration.iPadToLocal, 175 * Manager.sharedManager().configuration.iPadToLocal));
			_checkpointText.anchorPoint = new CGPoint(0.5f, 0.5f);
			addChild(_checkpointText);
			
			// Goes through DeformedImageStrip.setPosition, which also computes the first visible
			// range and depths.
			_imageStrip.setPosition(_selectedSection.position);
			_selectedSectionIndex = _selectedSection.number;
			
			// Priority 0 without swallowing; undone by removeTouchDelegate.
			CCTouchDispatcher.sharedDispatcher().addTargetedDelegate(this, 0, false);
			_removedDelegate = false;
			_swipe = (CoverflowSwipe)new CoverflowSwipe().init();
			// tick ages the swipe history every frame.
			schedule(new SEL("tick"));
		}
		return this;
	}
	/// <summary>
	/// Skips the dispatcher call when no scene is running but still marks the delegate as removed.
	/// </summary>
	public void removeTouchDelegate()
	{
		if (_removedDelegate == false)
		{
			if (CCDirector.sharedDirector().runningScene != null)
			{
				CCTouchDispatcher.sharedDispatcher().removeDelegate(this);
			}
			_removedDelegate = true;
		}
	}
	public override void preDealloc()
	{
		CCDirector.sharedDirector().setProjection(ccDirectorProjection.CCDirectorProjection2D);
		removeTouchDelegate();
		_sections.release();
		_swipe.release();
		base.preDealloc();
	}
	/// <summary>
	/// Expects a 1-based number.
	/// </summary>
	public void updateTextWithCheckpointNumber(int number)
	{
		var numberString = NSString.stringWithFormat("%d / %d",number, 30);
		_checkpointText.setString(numberString);
	}
	public void back()
	{
		removeTouchDelegate();
		SoundManager.sharedManager().playSound("gs_click.mp3");
		Manager.sharedManager().initMenuSceneFromDifferentState();
	}
	public void createSections()
	{
		var numberOfUnlockedCheckpoints = Savegame.sharedSavegame().currentPracticeCheckpoint;
		var selectedCheckpoint = Savegame.sharedSavegame().selectedPracticeCheckpoint;
		// -1 means no saved choice, so the highest unlocked index is selected.
		if (selectedCheckpoint == -1)
			selectedCheckpoint = numberOfUnlockedCheckpoints;
		_sections = new NSMutableArray<Section>().initWithCapacity(30);
		var startPosition = new CGPoint(350 * Manager.sharedManager().configuration.iPadToLocal,-12);
		_selectedSection = null;
		for (int i = 0; i < 30; i++)
		{
			var section = ((Section)new Section().initWithNumber(i)).autorelease<Section>();
			// Each later section sits one image pitch (FRAME_WIDTH + SPACE_BETWEEN_IMAGES) further
			// left, matching the vertex spacing, so moving between section positions scrolls by
			// whole images.
			section.position = new CGPoint (startPosition.x - (@global.FRAME_WIDTH + @global.SPACE_BETWEEN_IMAGES) * i, startPosition.y);
			// Inclusive: with currentPracticeCheckpoint 4, sections 0 to 4 are unlocked.
			if (i <= numberOfUnlockedCheckpoints)
			{
				section.unlock();
			}
			if (i == selectedCheckpoint)
			{
				_selectedSection = section;	
			}
			_sections.addObject(section);
		}
	}
	/// <summary>
	/// Negated so the strip follows the finger: ccTouchMoved passes previous minus current x, which
	/// is negative for a rightward drag.
	/// </summary>
	public void updateOffset(float xOffset)
	{
		xOffset *= -1;
		_imageStrip.setPosition(new CGPoint(_imageStrip.position.x + xOffset, _imageStrip.position.y));

	}
	/// <summary>
	/// Touch handling stops before Manager sets up the level from the spawn-point info.
	/// </summary>
	public void loadLevelFromCheckpoint(int checkpointNumber)
	{
		removeTouchDelegate();
		var tmpString = "preprocessed";
		var levelInfoEntries = NSMutableDictionary.dictionary();
		levelInfoEntries.setObject("false", "GravityDown");
		levelInfoEntries.setObject(NSNumber.numberWithInt(checkpointNumber), "CheckpointNumber");
		levelInfoEntries.setObject(NSNumber.numberWithInt(_currentAct), "act");
		var spawnPoint = new CGPoint(0,0.5f);
		var spawnPointInfo = (EntityInfo)new EntityInfo().initWithPosition(spawnPoint, "SpawnPoint", NSDictionary.dictionaryWithDictionary(levelInfoEntries));
		Manager.sharedManager().initPracticeLevel(tmpString, spawnPointInfo);
	}
	public bool isInsideSelectionRect(CGPoint point)
	{
		var winSize = CCDirector.sharedDirector().winSize();
		// Central band between the side margins, over the strip's vertical extent.
		if(point.x >= @global.START_X && point.x <= winSize.width - @global.START_X 
		   && point.y >= DeformedImageStrip.gStartY && point.y <= @global.FRAME_HEIGHT + DeformedImageStrip.gStartY)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Picks the section just past the strip in the given direction, then the closer of it and its
	/// neighbour on the other side; e.g. with sections at 350, 250, 150 and the strip at 230,
	/// moving left finds 250 (distance 20) against 150 (distance 80) and keeps 250. Ties go to the
	/// neighbour.
	/// </summary>
	public Section getNearestSectionwithDirection(MovementDirection dir)
	{
		Section section = null;
		switch (dir)
		{
			case MovementDirection.kMovementLeft:
				for (int i = 29; i >= 0; i--)
				{
					var possibleSection = _sections.objectAtIndex(i);
					if (possibleSection.position.x >= _imageStrip.position.x)
					{
						section = possibleSection;
						var firstDist = possibleSection.position.x - _imageStrip.position.x;
						if (section.number + 1 >= 30)
							break;
						possibleSection = _sections.objectAtIndex(section.number + 1);
						
						var secondDist = possibleSection.position.x - _imageStrip.position.x;
						section = StdC.abs(firstDist) < StdC.abs(secondDist) ? section : possibleSection;
						break;
					}
				}
				// No section is at or right of the strip, so the strip is past section 0.
				if (section == null)
					section = _sections.objectAtIndex(0);
				break;
			case MovementDirection.kMovementRight:
				for (int i = 0; i < 30; i++)
				{
					var possibleSection = _sections.objectAtIndex(i);
					if (possibleSection.position.x <= _imageStrip.position.x)
					{
						section = possibleSection;
						var firstDist = possibleSection.position.x - _imageStrip.position.x;
						if (section.number-1 < 0)
							break;
						possibleSection = _sections.objectAtIndex(section.number-1);
						var secondDist = possibleSection.position.x - _imageStrip.position.x;
						section = StdC.abs(firstDist) < StdC.abs(secondDist) ? section : possibleSection;
						break;
					}
				}
				// No section is at or left of the strip, so the strip is past the last one.
				if (section == null)
					section = _sections.objectAtIndex(29);
				break;
		}
		_selectedSectionIndex = section.number;
		return section;
	}
	/// <summary>
	/// Positive n walks toward lower indices, negative toward higher, n steps or until the list
	/// ends; e.g. from 28 with n = -5 the walk stops at 29 and returns it.
	/// </summary>
	public Section getNthSectionFromSection(int sectionNumber, int n)
	{
		var counter = 0;
		var possibleSection = _sections.objectAtIndex(sectionNumber);
		if (n == 0)
		{
			return possibleSection; 
		}
		if (n < 0)
		{
			for (int i = sectionNumber + 1; i < 30; i++)
			{
				possibleSection = _sections.objectAtIndex(i);
				counter++;
				if (counter == StdC.abs(n))
				{
					break;
				}
			}
			return possibleSection;
		}
		else
		{	
			for (int i = sectionNumber - 1; i >= 0; i--)
			{
				possibleSection = _sections.objectAtIndex(i);
				counter++;
				if (counter == n)
				{
					break;
				}
			}
			return possibleSection;
		}
	}
	#endregion
	#region Touch
	public bool ccTouchBegan(UITouch touch, UIEvent @event)
	{
		var point = touch.locationInView(touch.view());
		_touchStartPoint = CCDirector.sharedDirector().convertToGL(point);
		_startPos = _touchStartPoint;
		_dist = CGPoint.Zero;
		// Touching a strip that is still snapping stops the snap and rules the gesture out as a
		// tap, so catching the strip does not also select.
		if (_imageStrip.numberOfRunningActions() > 0)
		{
			_imageStrip.stopAllActions();
			_swipe.disableClick();
		}
		_swipe.setTouchPos(_touchStartPoint);
		// Returning true claims the touch so moved and ended events follow.
		return true;
	}
	public void ccTouchMoved(UITouch touch, UIEvent @event)
	{
		var touchpointPrev = CCDirector.sharedDirector().convertToGL(touch.previousLocationInView(touch.view()));
		var touchpointCurrent = CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view()));
		_dist = NSObject.ccpSub(touchpointPrev, touchpointCurrent);
		// The strip moves 70% of the finger's horizontal travel.
		updateOffset(_dist.x * 0.7f);
		if (StdC.fabsf(_touchStartPoint.x - touchpointCurrent.x) > 7 || StdC.fabsf(_touchStartPoint.y - touchpointCurrent.y) > 7)
		{
			_moved = true;		
		}
	}
	public void ccTouchEnded(UITouch touch, UIEvent @event)
	{
		var point = touch.locationInView(touch.view());
		var touchPoint = CCDirector.sharedDirector().convertToGL(point);
		_swipe.setTouchPos(touchPoint);
		// A tap selects only if the index is valid, the release is inside the selection band, the
		// finger never moved beyond 7 points and the history still counts as a click; locked
		// sections ignore it.
		if (_selectedSectionIndex != -1 && isInsideSelectionRect(touchPoint) && !_moved && _swipe.isClick)
		{
			var section = _sections.objectAtIndex(_selectedSectionIndex);
			if (section.isLocked == false)
			{
				SoundManager.sharedManager().playSound("gs_click.mp3");
				loadLevelFromCheckpoint(_selectedSectionIndex);
			}
		}
		else
		{
			_moveDirection = _swipe.movementDirection;
			Section nearestSection = null;
			// Sign for getNthSectionFromSection: -1 when the direction's numeric value is 0, else
			// 1.
			int multiplier = _moveDirection == 0? -1 : 1;
			var factor = Manager.sharedManager().configuration.iPadToLocal;
			int increaceSectionCounter = 2;
			// Slow releases snap here; this also updates _selectedSectionIndex, which the faster
			// cases then step from.
			nearestSection = getNearestSectionwithDirection(_moveDirection);
			var ifactor = Manager.sharedManager().configuration.iPadToLocal;
			// Faster swipes skip further with a steeper ease-out; e.g. with iPadToLocal 1 a speed
			// of 1200 falls in the 1000 to 1500 band, jumps 2 sections and uses rate 4, while 700
			// or less keeps rate 2.
			if(_swipe.speed > 700 * factor)
			{
				if(_swipe.speed <= 1000 * factor)
				{
					nearestSection = getNthSectionFromSection(_selectedSectionIndex, 1 * multiplier);
					ifactor = Manager.sharedManager().configuration.iPadToLocal;
					increaceSectionCounter = 3;
				}
				else if(_swipe.speed <= 1500 * factor)
				{
					nearestSection = getNthSectionFromSection(_selectedSectionIndex, 2 * multiplier);
					ifactor = Manager.sharedManager().configuration.iPadToLocal;
					increaceSectionCounter = 4;
				}
				else if(_swipe.speed <= 2000 * factor)
				{
					nearestSection = getNthSectionFromSection(_selectedSectionIndex, 3 * multiplier);
					ifactor = Manager.sharedManager().configuration.iPadToLocal;
					increaceSectionCounter = 6;		
				}
				else
				{
					nearestSection = getNthSectionFromSection(_selectedSectionIndex, 5 * multiplier);
					ifactor = Manager.sharedManager().configuration.iPadToLocal;
					increaceSectionCounter = 8;
				}
			}
			_selectedSectionIndex = nearestSection.number;
			_finalPos = nearestSection.position;
			_timeToMove = 0f;
			_deltaX = _imageStrip.position.x - _finalPos.x;
			_startPos = _imageStrip.position;
			var moveTo = CCMoveTo.actionWithDuration(@global.MOVE_DURATION, _finalPos);
			var easing = CCEaseOut.actionWithAction(moveTo, increaceSectionCounter);
			var func = CCCallFunc.actionWithTarget(this, new SEL("movementDone"));
			var seq = CCSequence.actions(easing, func, null);
			// Any running snap is replaced, and the history is cleared for the next gesture.
			_imageStrip.stopAllActions();
			_imageStrip.runAction(seq);
			_swipe.clear();
		}
		_moved = false;
	}
	/// <summary>
	/// Runs after the snap; converts the 0-based index to the label's 1-based number.
	/// </summary>
	public void movementDone()
	{
		var section = _sections.objectAtIndex(_selectedSectionIndex);
		updateTextWithCheckpointNumber(section.number+1);
	}
	
	#endregion
	public void tick(float t)
	{
		_swipe.tick(t);
	}
	/// <summary>
	/// Used by DeformedImageStrip while building texture coordinates; valid indices are 0 to 29.
	/// </summary>
	public Section getSection(int section)
	{
		return _sections.objectAtIndex(section);
	}
}
