/*
 * Stores a polygon's vertex coordinates and its axis-aligned bounds for hit testing. Every init
 * path sets _numberSides and the bounds. Only initFromDict stores the coordinate lists that
 * isPointInside walks. convexIsPointInside reads only the bounds, and convertToSpace shifts those
 * bounds by a position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


public class CollisionPoly : CCNode
{
private int _numberSides;
private NSArray _hCoordinates, _vCoordinates;
private float  _bottom, _top, _left, _right;

    public float bottom
    {
        get
            {
            return _bottom;
            }
        set
            {
            _bottom = value;
            }
    }

    public float top
    {
        get
            {
            return _top;
            }
        set
            {
            _top = value;
            }

    }

    public float left
    {
        get
            {
            return _left;
            }
        set
            {
            _left = value;
            }

    }

    public float right
    {
        get
            {
            return _right;
            }
        set
            {
            _right = value;
            }
    }
	// Should only be called for convex polys - so far this is true for all polys in the game. Points should be in CW order or everything will break.
	public virtual object initWithPoints(int numPoints, CPPoint firstPoint, params object[]args)
	{
		if (base.init() != null)
		{
			_numberSides = numPoints;
			// Minima start at 1e9 and maxima at -1e9, so the first point replaces all four. With
			// no points the box stays inverted, and convexIsPointInside rejects every ordinary
			// point.
			_bottom = 1000000000.0f;
			_top = -_bottom;
			_left = _bottom;
			_right = -_left;
		    
			if (firstPoint != null)
			{
                // The int cast truncates toward zero, so a point at (3.7, -2.9) counts as (3, -2)
                // for the bounds.
                float x = (int)firstPoint.x.floatValue();
                float y = (int)firstPoint.y.floatValue();
				if (y > _top)
				{
					_top = y;
				}
				if (y < _bottom)
				{
					_bottom = y;
				}
				
				if (x > _right)
				{
					_right = x;
				}
				if (x < _left)
				{
					_left = x;
				}
				if (args != null)
				{
					// args is scanned until its first null, and each element is cast to CPPoint,
					// which throws for any other type. numPoints is not compared with how many
					// points were read.
					foreach (CPPoint point in args)
					{
					    if (point == null)
					    {
					        break;
					    }
					    x = (int)point.x.floatValue();
					    y = (int)point.y.floatValue();
					    
						if (y > _top)
						{
							_top = y;
						}
						if (y < _bottom)
						{
							_bottom = y;
						}
						
						if (x > _right)
						{
							_right = x;
						}
						if (x < _left)
						{
							_left = x;
						}
					}
				}
			}
		}
		return this;
	}
	
	public virtual object initAsRect(float top, float bottom, float left, float right)
	{
		if (base.init() != null)
		{
			_numberSides = 4;
			_top = top;
			_bottom = bottom;
			_left = left;
			_right = right;
		}
		return this;
	}

    public virtual object initFromDict(NSDictionary d)
    {
        _bottom = 1000000000.0f;
        _top = -_bottom;
        _left = _bottom;
        _right = -_left;
        // Expects "numVertexes" and a "vertexes" array of dictionaries holding "x" and "y". The
        // original x and y objects are kept in vertex order, and the assertion below ties their
        // count to numVertexes.
        _numberSides = d.objectForKey("numVertexes").intValue();

        NSMutableArray hCoordinates = NSMutableArray.array();
        NSMutableArray vCoordinates = NSMutableArray.array();
        NSArray vertexes = (NSArray) d.objectForKey("vertexes");

        foreach(NSDictionary dead in vertexes)
        {
            float x = dead.objectForKey("x").floatValue();
            float y = dead.objectForKey("y").floatValue();
            if (y > _top)
                {
                _top = y;
                }
            if (y < _bottom)
                {
                _bottom = y;
                }
            vCoordinates.addObject(dead.objectForKey("y"));
            if (x > _right)
                {
                _right = x;
                }
            if (x < _left)
                {
                _left = x;
                }
            hCoordinates.addObject(dead.objectForKey("x"));
        }
        _hCoordinates = NSArray.arrayWithArray(hCoordinates).retain();
        _vCoordinates = NSArray.arrayWithArray(vCoordinates).retain();

        NSObject.NSAssert(_hCoordinates.count() == _numberSides && _vCoordinates.count() == _numberSides, "Number of sides different from number of vertexes.");
		                
        return this;
    }

/// <summary>
/// Even-odd ray test: for each edge from vertex prev to vertex index, inside flips when one end is
/// below p.y and the other is at or above it, and the edge's x at that height is left of p.x. For
/// the square (0,0),(0,10),(10,10),(10,0) and p = (5,5), the edges at x = 0 and x = 10 straddle,
/// only 0 &lt; 5 flips, so the result is true.
/// </summary>
public bool isPointInside(CGPoint p)
    {
	// This is the one way I could find to consistently check for point inclusion in counter clockwise order.
	bool inside = false;
	// prev starts at the last vertex, so the first edge closes the polygon back to vertex 0.
	int prev = _numberSides - 1;
	for (int index = 0; index < _numberSides; index++)
		{
		if ((((ObjectExtensions.floatValue(_vCoordinates.objectAtIndex(index)) < p.y) && (ObjectExtensions.floatValue(_vCoordinates.objectAtIndex(prev)) >= p.y)) || ((ObjectExtensions.floatValue(_vCoordinates.objectAtIndex(prev)) < p.y) && (ObjectExtensions.floatValue(
			_vCoordinates.objectAtIndex(index)) >= p.y))) && (ObjectExtensions.floatValue(_hCoordinates.objectAtIndex(index)) + (p.y - ObjectExtensions.floatValue(_vCoordinates.objectAtIndex(index))) / (ObjectExtensions.floatValue(_vCoordinates.objectAtIndex(prev))
			- ObjectExtensions.floatValue(_vCoordinates.objectAtIndex(index))) * (ObjectExtensions.floatValue(_hCoordinates.objectAtIndex(prev)) - ObjectExtensions.floatValue(_hCoordinates.objectAtIndex(index))) < p.x))
			{
			inside = !inside;
			}
		prev = index;
		}
	return inside;
    }

    // Specialized fast isPointInside for convex polys
    public bool convexIsPointInside(CGPoint p)
    {
	// Checks only the four bounds, and strictly: with left 0 and right 10, x = 0 returns false
	// while x = 0.1 passes this axis.
	if (p.x <= _left)
		{
		return false;
		}
	else if (p.x >= _right)
		{
		return false;
		}
	else if (p.y <= _bottom)
		{
		return false;
		}
	else if (p.y >= _top)
		{
		return false;
		}
	return true;
    }

public void convertToSpace(CGPoint pos)
    {
	// Only the bounds move; the coordinate lists used by isPointInside keep their loaded values.
	// For example, left 10 with pos.x 100 becomes 110.
	_left += pos.x;
	_right += pos.x;
	_bottom += pos.y;
	_top += pos.y;
    }
};
