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
CPPoint p =(CPPoint) ObjectExtensions.autorelease((CPPoint)((CPPoint) new CPPoint().init()));
p.x =(NSNumber) ObjectExtensions.retain((NSNumber)x);
p.y =(NSNumber) ObjectExtensions.retain((NSNumber)y);
return p;
	}
	public static object makePointWithCGP(CGPoint pos){ 
return CPPoint.makePoint(NSNumber.numberWithFloat(pos.x), NSNumber.numberWithFloat(pos.y));
	}
	public override void dealloc(){ 
ObjectExtensions.release((NSNumber)_x);
ObjectExtensions.release((NSNumber)_y);
base.dealloc();
	}
}
