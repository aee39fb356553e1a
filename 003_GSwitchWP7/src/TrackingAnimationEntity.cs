/*
 * Ties one tile-map block's animation frame to the player's horizontal distance from the entity.
 * Load looks up an animation definition by name. trigger registers with the loader's steps, finds
 * the back map area for the entity's x and the block nearest its position, and marks that block
 * managed. Each step maps the player's offset to a frame and writes it into the block's quad. When
 * the camera passes the block, step clears managed and returns false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class TrackingAnimationEntity : XTriggeredEntity
{
	private string _animationName;
	private AnimationDefinition _animDef;
	private int _currentFrameNumber;
	private VisualBlock _block;
	private GSwitchTileMapArea _area;
	
	public override object initWithEntityInfo(EntityInfo entity)
	{
		if (base.initWithEntityInfo(entity) != null)
		{
			string animName = (string)entity.parameters.objectForKey("animName");
			_animDef = Manager.sharedManager().getAnimationDefinitionWithName(animName);
			_currentFrameNumber = 0;
		}
		return this;
	}
	
	public override void dealloc()
	{
		base.dealloc();
	}
	
	public override XTriggerType getTriggerType()
	{
		return XTriggerType.kCameraRightTrigger;
	}
	
	public override void trigger()
	{
		
		Manager.sharedManager().controller.loader.addEntityStep(this);
		
		//get block info
		CGPoint pos = _info.screenPosition;
		GSwitchTileMap tileMap = Manager.sharedManager().controller.backTileMap;
		// The area index is the entity x divided by the area size, floored; for example, x 1500
		// with area size 480 gives area 3.
		int screenPosition = StdC.floor(pos.x / tileMap.areaSize);
		MutableInt s = (MutableInt)new MutableInt().init();
		s.value = screenPosition;
		_area = tileMap.getAreaAtIndex(s);
		s.release();
		// If no block is near, _block stays null and the first step ends the tracking.
		_block = _area.getBlockNearPos(pos);
		if (_block != null)
		{
			_block.managed = true;
		}
	}
	
	public int distanceToFrameNumber(float dist)
	{
		CGSize winSize = CCDirector.sharedDirector().winSize();
		// The screen width is split into numFrames slices, and the distance is shifted by 65% of
		// the width before dividing, then clamped to the range 0 to numFrames-1. For example, with
		// width 800 and 10 frames, a distance of -200 gives (-200+520)/80 = frame 4.
		float frameWidth = winSize.width / _animDef.numFrames;
		dist += winSize.width * 0.65f;
		dist /= frameWidth;
		int frameNumber = (int)dist;
		if (frameNumber > _animDef.numFrames - 1)
		{
			frameNumber = _animDef.numFrames - 1;
		}
		if (frameNumber < 0)
		{
			frameNumber = 0;
		}
		return frameNumber;
	}
	
	public override bool step(float dt)
	{
		bool retVal = true;
		//animate block if not there yet
		GSwitchTileMap tileMap = Manager.sharedManager().controller.backTileMap;
		if (_block==null || Manager.sharedManager().controller.gameCamera.camPosition.x > _block.screenPosition.x)
		{
			if (_block != null)
			{
				// Clearing managed undoes what trigger set, before the step is dropped.
				_block.managed = false;
			}
			retVal = false;
		}
		else
		{

			float playerXpos = Manager.sharedManager().controller.frontPlayer.position.x;
			// This value is negative while the player is left of the entity, and the 65% shift
			// maps that to the middle frames.
			float relativePos = playerXpos - _info.screenPosition.x;
			int newFrameNr = distanceToFrameNumber(relativePos);
			_currentFrameNumber = newFrameNr;
			CCSpriteFrame frame = _animDef.getFrame(_currentFrameNumber);
			tileMap.manualUpdateAnimQuad(_block, _block.tag, frame);
		}
		return retVal;
	}
}
