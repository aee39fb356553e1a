/*
 * Loads a level plist from the main bundle into four arrays: collision blocks on a tile grid, back
 * and front visual blocks in screen units, and entity records. It can also turn those entity
 * records into Entity objects. initWithLevelName resets state and calls startWithLevelName, which
 * parses and sorts the data, optionally runs createEntities, and then calls
 * afterAllEntitiesAreCreated on each entity. initWithNoLevel starts instead with empty arrays for
 * subclasses to fill. Entities registered through addEntityStep are stepped by tick until step
 * returns false or restartFromCheckpoint clears the list.
 */
using System;

public class LevelLoader: CCNode
{
	protected string _name;
	protected NSMutableArray<CollisionBlockInfo> _collisionInfoBlocks;
	protected NSMutableArray<VisualBlock> _visualBlocks;
	protected NSMutableArray<VisualBlock> _frontBlocks;
	protected NSMutableArray<EntityInfo> _entityBlocks;
	
	protected NSArray _entities;
	protected NSDictionary<Entity> _entitiesByName;
	
	protected NSMutableArray<Entity> _steppedEntities;
	
	protected bool _canFadeOut;
	
	public NSMutableArray<CollisionBlockInfo> collisionInfoBlocks
	{
		get { return _collisionInfoBlocks; }
		set { _collisionInfoBlocks = value; }
	}
	public NSMutableArray<VisualBlock> visualBlocks
	{
		get { return _visualBlocks; }
		set { _visualBlocks = value; }
	}
	public NSMutableArray<VisualBlock> frontBlocks
	{
		get { return _frontBlocks; }
		set { _frontBlocks = value; }
	}
	public NSMutableArray<EntityInfo> entityBlocks
	{
		get { return _entityBlocks; }
		set { _entityBlocks = value; }
	}
	
	public string name
	{
		get { return _name; }
	}
	
	public NSArray entities
	{
		get { return _entities; }
	}
	
	/// <summary>
	/// Sorts by depth in descending order, so larger depths come first and equal depths compare as
	/// 0.
	/// </summary>
	private static int VisualBlockComparator(VisualBlock obj1, VisualBlock obj2, object context)
	{
		if (obj1.depth < obj2.depth)
		{
			return 1;
		}

		if (obj1.depth > obj2.depth)
		{
			return -1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Orders blocks by tile column, then by tile row, both ascending.
	/// </summary>
	private static int CollisionBlockInfoComparator(CollisionBlockInfo obj1, CollisionBlockInfo obj2, object context)
	{
		if (obj1.position.x > obj2.position.x)
		{
			return 1;
		}
		if (obj1.position.x < obj2.position.x)
		{
			return -1;
		}
		if (obj1.position.y > obj2.position.y)
		{
			return 1;
		}
		if (obj1.position.y < obj2.position.y)
		{
			return -1;
		}		
		
		return 0;
	}
	
	public virtual object initWithLevelName(string levelname)
	{
		LevelLoader retLevelLoader = (LevelLoader)this.initWithLevelName(levelname, true);
		
		return this;
	}
	
	/// <summary>
	/// Positions are scaled by iPadToLocal and rounded by adding 0.5 and truncating, which rounds
	/// to the nearest value for non-negative positions. They are then shifted by half the scaled
	/// width in x and minus half the scaled height in y. Example: (100, 200) at iPadToLocal 0.5
	/// becomes (50, 100), and a 40x20 frame moves it to (70, 90). Entries with no sprite frame are
	/// dropped, and the whole target array is re-sorted by depth.
	/// </summary>
	public void readVisualBlocks(NSArray src, NSMutableArray<VisualBlock> targetArray)
	{
		float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;
		foreach(NSDictionary visualInfo in src)
		{
			float pX = visualInfo.objectForKey("posX").floatValue();
			float pY = visualInfo.objectForKey("posY").floatValue();
			CGPoint pos = new CGPoint(pX, pY);
			VisualBlock vBlockInfo = new VisualBlock().init().autorelease<VisualBlock>();
			vBlockInfo.depth = visualInfo.objectForKey("depth").intValue();
			
			CGPoint screenPos = pos;
			screenPos = new CGPoint(screenPos.x * iPadToLocal, screenPos.y * iPadToLocal);
			
			screenPos = NSObject.ccpAdd(screenPos, new CGPoint(0.5f, 0.5f));
			screenPos = new CGPoint((int)screenPos.x, (int)screenPos.y);
			
			object scaleX = visualInfo.objectForKey("scaleX");
			if (scaleX == null)
			{
				vBlockInfo.scaleX = 1.0f;
			}
			else
			{
				vBlockInfo.scaleX = scaleX.floatValue();
			}
			
			object scaleY = visualInfo.objectForKey("scaleY");
			if (scaleY == null)
			{
				vBlockInfo.scaleY = 1.0f;
			}
			else
			{
				vBlockInfo.scaleY = scaleY.floatValue();
			}
			
			string imageId = (string)visualInfo.objectForKey("imageId");
			vBlockInfo.animId = (string)visualInfo.objectForKey("animId");
			
			CCSpriteFrame spriteFrame = null;
			
			// With an animation definition, frame 0 only supplies the size and spriteFrame stays
			// unset; the checkpoint animation turns off tinting. Without a definition, the imageId
			// frame is both measured and stored.
			AnimationDefinition animDefinition = Manager.sharedManager().getAnimationDefinitionWithName(vBlockInfo.animId);
			if (animDefinition != null)
			{
				if (String.Equals(vBlockInfo.animId, "checkpoint"))
				{
					vBlockInfo.allowTint = false;
				}
				string frameName = animDefinition.getFrameName(0);
				spriteFrame = Utils.getSpriteFrame(frameName);
			}
			else
			{
				spriteFrame = Utils.getSpriteFrame(imageId);
				vBlockInfo.spriteFrame = spriteFrame;
			}
			
			if (spriteFrame != null)
			{
				screenPos = NSObject.ccpAdd(screenPos, new CGPoint(spriteFrame.originalSize.width * vBlockInfo.scaleX / 2.0f, -spriteFrame.originalSize.height * vBlockInfo.scaleY / 2.0f));
				vBlockInfo.screenPosition = screenPos;
				vBlockInfo.screenSize = new CGSize(spriteFrame.originalSize.width * vBlockInfo.scaleX, spriteFrame.originalSize.height * vBlockInfo.scaleY);

				targetArray.addObject(vBlockInfo);
			}
		}
		
		targetArray.sortUsingFunction(VisualBlockComparator, null);
	}
	
	/// <summary>
	/// Every array is rebuilt from the file and the stepped list is emptied. _entities is rebuilt
	/// only when createEntities is true; otherwise it keeps what it held before.
	/// </summary>
	public void startWithLevelName(string levelName, bool createEntities)
	{
		if (_steppedEntities == null)
		{
			_steppedEntities = new NSMutableArray<Entity>().init();	
		}
		else
		{
			_steppedEntities.removeAllObjects();
		}
		
		collisionInfoBlocks = null;
		visualBlocks = null;
		frontBlocks = null;
		entityBlocks = null;

		_name = levelName;

		string bundlePossibleLevelPath = NSBundle.mainBundle().pathForResource(levelName, "plist", null);

		NSMutableDictionary levelFile = new NSMutableDictionary().initWithContentsOfFile(bundlePossibleLevelPath).autorelease<NSMutableDictionary>();
		
		NSArray collisionInfo = (NSArray)levelFile.objectForKey("collisionInfo");
		NSMutableArray<CollisionBlockInfo> collisionBlocksInfo = new NSMutableArray<CollisionBlockInfo>().initWithCapacity(collisionInfo.count()).autorelease<NSMutableArray<CollisionBlockInfo>>();
		
		NSArray visualInfo = (NSArray)levelFile.objectForKey("visualInfo");
		NSMutableArray<VisualBlock> visualBlocksInfo = new NSMutableArray<VisualBlock>().initWithCapacity(visualInfo.count()).autorelease<NSMutableArray<VisualBlock>>();
		
		NSArray frontVisualInfo = (NSArray)levelFile.objectForKey("frontVisualInfo");
		NSMutableArray<VisualBlock> frontVisualBlocksInfo = new NSMutableArray<VisualBlock>().initWithCapacity(frontVisualInfo.count()).autorelease<NSMutableArray<VisualBlock>>();
		
		NSArray entityInfo = (NSArray)levelFile.objectForKey("entityInfo");
		NSMutableArray<EntityInfo> entityBlocksInfo = new NSMutableArray<EntityInfo>().initWithCapacity(entityInfo.count()).autorelease<NSMutableArray<EntityInfo>>();
		
		// Collision entries are in tile units. Invalid types are skipped, and only checkpoint
		// markers read a speed.
		foreach(NSDictionary pinCollisionInfo in collisionInfo)
		{
			int posX = pinCollisionInfo.objectForKey("posX").intValue();
			int posY = pinCollisionInfo.objectForKey("posY").intValue();
			CGPoint pos = new CGPoint(posX, posY);
			
			var type = (EObjectType)pinCollisionInfo.objectForKey("type").intValue();
			float speed = 0.0f;

			switch (type)
			{
				case EObjectType.kObjectInvalid:
					continue;
				case EObjectType.kObjectCheckpointMarker:
					speed = pinCollisionInfo.objectForKey("speed").floatValue();
					break;
				default:
					break;
			}

			// Adds half a tileWidth to both axes. Example: tile (3, 2) with 32x32 tiles gives
			// (112, 80).
			CGPoint screenPos = pos;
			screenPos.x = screenPos.x * Manager.sharedManager().configuration.tileWidth;
			screenPos.y = screenPos.y * Manager.sharedManager().configuration.tileHeight;
			
			screenPos = NSObject.ccpAdd(screenPos, new CGPoint(Manager.sharedManager().configuration.tileWidth / 2.0f, Manager.sharedManager().configuration.tileWidth / 2.0f));
			
			var collisionBlockInfo = new CollisionBlockInfo().init().autorelease<CollisionBlockInfo>();
			collisionBlockInfo.screenPosition = screenPos;
			collisionBlockInfo.screenSize = Manager.sharedManager().configuration.tileSize;
			collisionBlockInfo.objectType = type;
			collisionBlockInfo.position = pos;
			collisionBlockInfo.size = new CGSize(1.0f, 1.0f);
			
			// Non-negative speeds are converted with iPadToLocal, while negative speeds are kept
			// unscaled.
			if (speed >= 0.0f)
			{
				collisionBlockInfo.speed = speed * Manager.sharedManager().configuration.iPadToLocal;
			}
			else
			{
				collisionBlockInfo.speed = speed;
			}
			
			collisionBlocksInfo.addObject(collisionBlockInfo);
		}
		
		// Sorting happens after every block is added, so the order in the file does not matter.
		collisionBlocksInfo.sortUsingFunction(CollisionBlockInfoComparator, null);
		
		collisionInfoBlocks = collisionBlocksInfo;
		
		{
			float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;
			
			this.readVisualBlocks(visualInfo, visualBlocksInfo);
			
			visualBlocks = visualBlocksInfo;
			
			this.readVisualBlocks(frontVisualInfo, frontVisualBlocksInfo);
			
			frontBlocks = frontVisualBlocksInfo;
		
			// Entity positions are only scaled, without the rounding or sprite shift that visual
			// blocks get. The key "name" fills the type slot and "iName" fills the instance name,
			// the same order ActiveSection uses with entityType and name.
			foreach(NSDictionary pinEntityInfo in entityInfo)
			{
				float pX = pinEntityInfo.objectForKey("posX").floatValue() * iPadToLocal;
				float pY = pinEntityInfo.objectForKey("posY").floatValue() * iPadToLocal;
				CGPoint pos = new CGPoint(pX, pY);
				string name = (string)pinEntityInfo.objectForKey("name");
				string iName = (string)pinEntityInfo.objectForKey("iName");
				
				EntityInfo entityBlockInfo = new EntityInfo().initWithPosition(pos, name, iName, (NSDictionary)pinEntityInfo.objectForKey("params")).autorelease<EntityInfo>();
				
				entityBlocksInfo.addObject(entityBlockInfo);
			}
			
			entityBlocks = entityBlocksInfo;
			
			if (createEntities == true)
			{
				this.createEntities();
			}

			// Runs only after every entity in _entities has been created.
			if (_entities != null)
			{
				foreach(Entity e in _entities)
				{
					e.afterAllEntitiesAreCreated();
				}
			}
		}
	}
	
	/// <summary>
	/// Nulls the fields so startWithLevelName starts empty; a null _steppedEntities makes it create
	/// a fresh list.
	/// </summary>
	public virtual object initWithLevelName(string levelName, bool createEntities)
	{
		if ((this.init()) != null)
		{
			_canFadeOut = true;
			
			_entities = null;
			_entitiesByName = null;
			
			_steppedEntities = null;
			
			_collisionInfoBlocks = null;
			_visualBlocks = null;
			_frontBlocks = null;
			_entityBlocks = null;

			this.startWithLevelName(levelName, createEntities);
		}

		return this;
	}
	
	/// <summary>
	/// A null result from Entity.factoryAlloc is skipped. Only the first entity with a given name
	/// is indexed, so later duplicates stay in _entities but getEntityByName cannot return them.
	/// Both collections are replaced by new copies and the old ones are released, so a repeated
	/// call does not add to them.
	/// </summary>
	public void createEntities()
	{
		var entities = NSMutableArray.array();
		var entitiesByName = NSMutableDictionary<Entity>.dictionary();

		foreach(EntityInfo entityInfo in entityBlocks)
		{
			Entity entity = Entity.factoryAlloc(entityInfo).autorelease<Entity>();
			
			if (entity != null)
			{
				entity.loader = this;
				
				entities.addObject(entity);
				
				if (entity.name != null)
				{
					Entity prevEntity = entitiesByName.objectForKey(entity.name);
					if (prevEntity == null)
					{
						entitiesByName.setObject(entity, entity.name);
					}
				}
			}
		}
		
		if (_entities != null)
		{
			_entities.release();
		}
		
		_entities = new NSArray().initWithArray(entities);

		if (_entitiesByName != null)
		{
			_entitiesByName.release();
		}

		_entitiesByName = new NSDictionary<Entity>().initWithDictionary(entitiesByName);
	}
	
	/// <summary>
	/// Starts with empty arrays and no name for subclasses such as ActiveSection to fill; _entities
	/// and _entitiesByName are not set here.
	/// </summary>
	public virtual object initWithNoLevel()
	{
		if ((this.init()) != null)
		{
			_canFadeOut = true;
			
			this.collisionInfoBlocks = NSMutableArray<CollisionBlockInfo>.array();
			this.visualBlocks = NSMutableArray<VisualBlock>.array();
			this.frontBlocks = NSMutableArray<VisualBlock>.array();
			this.entityBlocks = NSMutableArray<EntityInfo>.array();
			
			this._steppedEntities = new NSMutableArray<Entity>().init();

			_name = null;
		}
		
		return this;
	}
	
	public override void dealloc()
	{
		this.collisionInfoBlocks = null;
		this.visualBlocks = null;
		this.frontBlocks = null;
		this.entityBlocks = null;
		
		_entities.release();
		_entitiesByName.release();
		_steppedEntities.release();
		
		base.dealloc();
	}
	
	/// <summary>
	/// Finished entities are collected first and removed after the loop, so _steppedEntities is not
	/// changed while it is being enumerated. The removal array is allocated only when something
	/// finishes.
	/// </summary>
	public virtual void tick(float dt)
	{
		NSMutableArray pRemoveArray = null;
		
		foreach(Entity ent in _steppedEntities)
		{
			if (ent.step(dt) != true)
			{
				if (pRemoveArray == null)
				{
					pRemoveArray = NSMutableArray.arrayWithCapacity(2);
				}
				
				pRemoveArray.addObject(ent);
			}
		}
		
		if (pRemoveArray != null)
		{
			foreach(Entity ent in pRemoveArray)
			{
				_steppedEntities.removeObject(ent);
			}
		}
	}
	
	public virtual void afterControllerCreation(Controller controller)
	{
	}
	
	public virtual void notifyPlayerDeath(Player player)
	{
	}
	
	/// <summary>
	/// Compares entityType exactly against the loaded records, not against live entities, and
	/// returns a new array that may be empty.
	/// </summary>
	public NSArray<EntityInfo> getEntitiesOfType(string type)
	{
		NSMutableArray<EntityInfo> retArray = NSMutableArray<EntityInfo>.array();
		
		foreach(EntityInfo info in entityBlocks)
		{
			if (String.Equals(info.entityType, type))
			{
				retArray.addObject(info);
			}
		}
		
		return NSArray<EntityInfo>.arrayWithArray(retArray);
	}
	
	public Entity getEntityByName(string name)
	{
		return _entitiesByName.objectForKey(name);
	}
	
	/// <summary>
	/// The controller restarts first, and then every stepped entity is dropped; an entity must call
	/// addEntityStep again to keep stepping.
	/// </summary>
	public virtual void restartFromCheckpoint()
	{
		Manager.sharedManager().controller.restartFromCheckpoint();
		_steppedEntities.removeAllObjects();
	}
	
	public void addEntityStep(Entity entity)
	{
		_steppedEntities.addObject(entity);
	}
	
	public bool canFadeout()
	{
		return _canFadeOut;
	}
	
	/// <summary>
	/// The base version assigns every touch to the blue player, whatever its position.
	/// </summary>
	public virtual Players findPlayerTouch(CGPoint pos)
	{
		return Players.kPlayerBlue;
	}
}
