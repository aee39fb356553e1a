/*
 * Holds a point as two NSNumber coordinates and converts it to and from a CGPoint; makePoint and
 * makePointWithCGP return autoreleased instances.
 */
using cocos2d;
public class CPPoint : NSObject{	private NSNumber _x;
	private NSNumber _y;
	public NSNumber x{get{ return _x; } set { _x = value; }}
	public NSNumber y{get{ return _y; } set { _y = value; }}
	public override object init(){ 
base.init();
return this;
	}
	public CGPoint cgpPosition{	get { return new CGPoint(_x.floatValue(), _y.floatValue()); }}
	public static CPPoint makePoint(NSNumber x, NSNumber y){ 
CPPoint p = ((CPPoint)new CPPoint().init()).autorelease();
// makePoint retains both numbers, and the releases in dealloc balance these retains.
p.x = x.retain();
p.y = y.retain();
return p;
	}
	public static object makePointWithCGP(CGPoint pos){ 
return CPPoint.makePoint(NSNumber.numberWithFloat(pos.x), NSNumber.numberWithFloat(pos.y));
	}
	public override void dealloc(){ 
ObjectExtensions.release(_x);
ObjectExtensions.release(_y);
base.dealloc();
	}
}
