
/// <summary>
/// Groups collider blocks into an area that can link to a following area, forming a chain. The
/// block array is created in init and released in dealloc.
/// </summary>
public class ColliderArea : CCNode {
	NSMutableArray _blocks;
	ColliderArea _nextArea;
	Collider _collider;
	int _areaIndex = 0;
	
	public ColliderArea nextArea {
		get { return _nextArea; }
		set { _nextArea = value; }
	}
	public NSMutableArray blocks {
		get { return _blocks; }
		set { _blocks = value; }
	}
	public int areaIndex {
		get { return _areaIndex; }
		set { _areaIndex = value; }
	}
	public Collider collider {
		get { return _collider; }
		set { _collider = value; }
	}
	
	public override object init() {
		if (base.init() != null) {
			_blocks = new NSMutableArray().init();
			_nextArea = null;
		}
		return this;
	}
	public override void dealloc() {
		_blocks.release();
		
		base.dealloc();
	}
	/// <summary>
	/// Empties and unlinks the area but keeps its array, so the area can be refilled; only dealloc
	/// releases it.
	/// </summary>
	public void drop() {
		_blocks.removeAllObjects();
		_nextArea = null;
	}
	
	int colliderAreaCount;
}
