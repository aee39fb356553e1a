
/// <summary>
/// Exposes a collision block record as a node: position, size, screen position and object type read
/// from and write to the record given to setupWithCollisionInfo. Polygon, restrictions and
/// collision type are kept on the node itself.
/// </summary>
public class ColliderBlock : CCNode {
	CollisionPoly _polygon;
	AdjustmentRestrictions _restrictions;
	CollisionType _collisionType;
	CollisionBlockInfo _block;
	
	public CollisionPoly polygon {
		get { return _polygon; }
		set { _polygon = value; }
	}
	public AdjustmentRestrictions restrictions {
		get { return _restrictions; }
		set { _restrictions = value; }
	}
	public CollisionType collisionType {
		get { return _collisionType; }
		set { _collisionType = value; }
	}
	
	public CGPoint screenPosition {
		get { return _block.screenPosition; }
		set { setScreenPosition(value); }
	}
	public void setScreenPosition(CGPoint pos) {
		_block.screenPosition = pos;
	}
	/// <summary>
	/// Reading returns the tile size from the shared manager's configuration, while writing stores
	/// into the record's screenSize, so a value set here is not what the getter returns.
	/// </summary>
	public CGSize screenSize {
		get { return Manager.sharedManager().configuration.tileSize; }
		set { setScreenSize(value); }
	}
	public void setScreenSize(CGSize size) {
		_block.screenSize = size;
	}
	
	public EObjectType objectType {
		get { return _block.objectType; }
		set { setObjectType(value); }
	}
	public void setObjectType(EObjectType type) {
		_block.objectType = type;
	}
	
	/// <summary>
	/// Hides the node's own position, so code using this type gets the record's position instead.
	/// </summary>
	public new CGPoint position {
		get { return _block.position; }
		set { setPosition(value); }
	}
	public override void setPosition(CGPoint pos) {
		_block.position = pos;
	}
	
	public CGSize size {
		get { return _block.size; }
		set { setSize(value); }
	}
	public void setSize(CGSize size) {
		_block.size = size;
	}
	
	public override object init() {
		base.init();
		return this;
	}
	
	/// <summary>
	/// Returns this so it can be chained directly after init.
	/// </summary>
	public ColliderBlock setupWithCollisionInfo(CollisionBlockInfo block) {
		_block = block;
		return this;
	}
	
	public override void dealloc() {
		polygon = null;
		
		base.dealloc();
	}
}
