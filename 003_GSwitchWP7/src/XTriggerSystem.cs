/*
 * Fires position-based triggers in order as the player and camera move right. Entities are split
 * into player triggers and camera-right triggers, each list sorted by X, and one cursor per list
 * counts how many of its triggers have been passed. setPlayerPos advances both cursors and fires
 * each trigger whose X lies behind the given position, so a trigger fires only once per pass.
 * forcePlayerPos moves both cursors to a new position without firing the passed player triggers,
 * and re-applies only the state of the last portal, parallax and tint camera triggers.
 * storeCheckpointData and restartFromCheckpoint save and restore the cursors.
 */
using cocos2d;

public class XTriggerSystem : NSObject {
	private NSArray<XTriggered> _playerTriggers;
	private NSArray<XTriggered> _cameraTriggers;
	private int _currentPlayerIndex, _currentCameraIndex;
	private int _checkpointPlayerIndex, _checkpointCameraIndex;
	private int _playerTriggerCount, _cameraRightTriggerCount;
	
	/// <summary>
	/// Sorting in ascending X lets each cursor stop at the first trigger it has not yet reached.
	/// </summary>
	private static int XtriggerComparator(XTriggered obj1, XTriggered obj2, object context)
	{
		if (obj1.getX() > obj2.getX())
			return 1;
		else if (obj1.getX() == obj2.getX())
			return 0;
		else
			return -1;
	}
	
	virtual public object initWithEntities(NSArray entities)
	{
		if (base.init() != null)
		{
			// separate the categories and check
			NSMutableArray<XTriggered> playerTriggers = NSMutableArray<XTriggered>.array();
			NSMutableArray<XTriggered> cameraTriggers = NSMutableArray<XTriggered>.array();
			
			foreach (object obj in entities)
			{
				// Objects that are not XTriggered, and triggers of any other type, go into neither
				// list.
				if(obj is XTriggered) {
					XTriggered entity = (XTriggered)obj;
					switch (entity.getTriggerType())
					{
						case XTriggerType.kPlayerTrigger:
						{
							playerTriggers.addObject(entity);
							break;
						}
						case XTriggerType.kCameraRightTrigger:
						{
							cameraTriggers.addObject(entity);
							break;
						}
					}
				}
			}
			playerTriggers.sortUsingFunction(XtriggerComparator, null);
			cameraTriggers.sortUsingFunction(XtriggerComparator, null);
			
			// copy
			_playerTriggers = new NSArray<XTriggered>().initWithArray(playerTriggers);
			_cameraTriggers = new NSArray<XTriggered>().initWithArray(cameraTriggers);
			
			// initialize values
			_currentCameraIndex = 0;
			_currentPlayerIndex = 0;
			_checkpointCameraIndex = 0;
			_checkpointPlayerIndex = 0;
			
			_playerTriggerCount = _playerTriggers.count();
			_cameraRightTriggerCount = _cameraTriggers.count();
		}
		return this;
	}

	public override void dealloc()
	{
		_playerTriggers.release<NSArray<XTriggered>>();
		_cameraTriggers.release<NSArray<XTriggered>>();
		base.dealloc();
	}
	
	public void setPlayerPos(float playerPos, float cameraPos)
	{
		// The loop stops at the first trigger at or ahead of playerPos, so a trigger at exactly
		// that X does not fire yet. With triggers at X 10, 20 and 30 and playerPos 25, triggers 10
		// and 20 fire and the cursor is left at 2; a later call with 35 fires only 30.
		while (_playerTriggerCount > 0 && _currentPlayerIndex < _playerTriggerCount)
		{
			XTriggered trg = _playerTriggers.objectAtIndex(_currentPlayerIndex);
			
			if (trg.getX() < playerPos)
			{
				trg.trigger();

				_currentPlayerIndex++;
			}
			else
				break;
		}
		
		// Camera triggers follow the same rule against cameraPos, using their own cursor.
		while (_cameraRightTriggerCount > 0 && _currentCameraIndex < _cameraRightTriggerCount)
		{
			XTriggered trg = _cameraTriggers.objectAtIndex(_currentCameraIndex);
			
			if (trg.getX() < cameraPos)
			{
				trg.trigger();
				_currentCameraIndex++;
			}
			else
				break;
		}
	}

	public void forcePlayerPos(float playerPos, float cameraPos, Controller controller)
	{
		// Rescans from the start; passed player triggers are counted here but not fired.
		_currentPlayerIndex = 0;
		while (_playerTriggerCount > 0 && _currentPlayerIndex < _playerTriggerCount)
		{
			XTriggered trg = _playerTriggers.objectAtIndex(_currentPlayerIndex);
			
			if (trg.getX() < playerPos)
				_currentPlayerIndex++;
			else
				break;
		}
		
		// find all AntiPortalStartEntity, choose the latest. If found, trigger it
		Entity antiPortalStartEntity = null;
		
		// also all ParallaxWorldChangeEntity
		// Actual Entity are added in processed order. Where the last I hope it the correct one... 
		Entity parallaxWorldChangeEntity = null;
		
		// and TintTilemapEntity
		Entity tintTilemapEntity = null;

		_currentCameraIndex = 0;
		while (_cameraRightTriggerCount > 0 && _currentCameraIndex < _cameraRightTriggerCount)
		{
			XTriggered trg = _cameraTriggers.objectAtIndex(_currentCameraIndex);

			if (trg.getX() < cameraPos)
			{
				// Because the list is sorted by X, each later match overwrites the earlier one,
				// leaving the passed trigger of each kind with the largest X.
				_currentCameraIndex++;
			
				if (trg is AntiPortalStartEntity)
				{
					antiPortalStartEntity = (AntiPortalStartEntity)trg;
				}

				if (trg is ParallaxWorldChangeEntity)
				{
					parallaxWorldChangeEntity = (ParallaxWorldChangeEntity)trg;
				}
				
				if (trg is TintTilemapEntity)
				{
					tintTilemapEntity = (TintTilemapEntity)trg;
				}
			}
			else
				break;
		}

		// get the correct antiportal if visible
		AntiPortalStartEntity portal = (AntiPortalStartEntity)antiPortalStartEntity;
		// The portal fires only while its end entity's screen X is still beyond cameraPos, and
		// AntiPortal's checkpoint data is then stored.
		if (portal != null && portal.endEntity.screenPosition.x > cameraPos)
		{
			portal.trigger();

			// store the data	
			AntiPortal.storeCheckpointData();
		}
		
		// parallax
		ParallaxWorldChangeEntity parallax = (ParallaxWorldChangeEntity)parallaxWorldChangeEntity;
		if (parallax != null)
			controller.changeToParallax(parallax.parallaxName);
		
		// color of the tilemap (is not triggered..)
		TintTilemapEntity tint = (TintTilemapEntity)tintTilemapEntity;
		// The tint is set directly on the controller and the back tile map, rather than through
		// trigger(), and only when isTint is set.
		if (tint != null && tint.isTint)
		{
			controller.tileMapTinted = true;
			controller.setDesiredTintColor(tint.color);
			controller.tintColorOnCheckpoint = tint.color;
			
			controller.backTileMap.tileTintColor = tint.color;
		}
	}

	public void storeCheckpointData()
	{
		// Only the cursors are saved; the trigger objects are not touched here.
		_checkpointPlayerIndex =_currentPlayerIndex;
		_checkpointCameraIndex = _currentCameraIndex;
	}
	
	public void restartFromCheckpoint()
	{
		_currentPlayerIndex = _checkpointPlayerIndex;
		_currentCameraIndex = _checkpointCameraIndex;
	}
}
