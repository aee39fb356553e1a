/*
 * Turns a level file into a reusable endless-mode section and places shifted copies of it along a
 * course. EndlessSection loads the level without creating entities. After findEntryAndExitPoints
 * has run, it exposes the position, gravity and speed limits of its single entry marker and single
 * exit marker. ActiveSection.initSection copies a section's collision, visual, front and entity
 * data moved right by an offset and places its visual depths below those the EndlessLevelLoader
 * has already used. It then appends the copies to the loader's own arrays.
 */
using System;
using System.Linq;

public class EndlessSection: LevelLoader
{
	private EndlessLevelSPEntryPoint _entryPoint;
	private EndlessLevelSPExitPoint _exitPoint;
	private float _speedIncrement;
	private CollisionBlockInfo _lastCheckpoint;

	public float startY
	{
		get { return _entryPoint.position.y; }
	}

	public float endY
	{
		get { return _exitPoint.position.y; }
	}

	public Gravity startGravity
	{
		get { return _entryPoint.gravity; }
	}

	public Gravity endGravity
	{
		get { return _exitPoint.gravity; }
	}

	public float minSpeed
	{
		get { return _entryPoint.minSpeed; }
	}

	public float maxSpeed
	{
		get { return _entryPoint.maxSpeed; }
	}

	public float endX
	{
		get { return _exitPoint.position.x; }
	}

	public EndlessLevelSPEntryPoint entryPoint
	{
		get { return _entryPoint; }
	}

	public EndlessLevelSPExitPoint exitPoint
	{
		get { return _exitPoint; }
	}

	/// <summary>
	/// Passes createEntities as false, so the template only holds EntityInfo records and no Entity
	/// objects.
	/// </summary>
	public override object initWithLevelName(string levelname)
	{
		EndlessSection retEndlessSection = (EndlessSection)this.initWithLevelName(levelname, false);
		
		return this;
	}
	
	/// <summary>
	/// Both markers are found by entity type among the loaded records, and the asserts require
	/// exactly one of each. The wrapped markers are released in dealloc, and every property that
	/// reads _entryPoint or _exitPoint depends on this call having run first.
	/// </summary>
	public void findEntryAndExitPoints()
	{
		NSArray<EntityInfo> entryPoints = getEntitiesOfType("EndlessSPEntryPoint");
		NSObject.NSAssert(entryPoints.count() == 1, "Entry Point count is invalid");
		
		NSArray<EntityInfo> exitPoints = getEntitiesOfType("EndlessSPExitPoint");
		NSObject.NSAssert(exitPoints.count() == 1, "Exit Point count is invalid");
		
		_entryPoint = (EndlessLevelSPEntryPoint)new EndlessLevelSPEntryPoint().initWithEntityInfo(entryPoints.objectAtIndex(0));
		_exitPoint = (EndlessLevelSPExitPoint)new EndlessLevelSPExitPoint().initWithEntityInfo(exitPoints.objectAtIndex(0));
	}
	
	/// <summary>
	/// Returns Utils.calcSpeedAtX for the exit x, using the entry x as the starting point,
	/// startSpeed and accel.
	/// </summary>
	public float transformStartSpeed(float startSpeed, float accel, float playerOffset)
	{
		float oldX = _entryPoint.position.x;
		float oldSpeed = startSpeed;

		return Utils.calcSpeedAtX(_exitPoint.position.x, oldX, oldSpeed, accel);
	}
	
	public void ajustPoints(float offset)
	{
		_entryPoint.adjustWithOffset(offset);
		_exitPoint.adjustWithOffset(offset);
	}
	
	public override void dealloc()
	{
		_entryPoint.release();
		_exitPoint.release();
		
		base.dealloc();
	}

}

public class ActiveSection: LevelLoader
{
	private EndlessSection _section;
	private float _sectionStartOffset;
	private float _sectionRight;
	private float _outSpeed;
	private float _outX;
	
	public EndlessSection section
	{
		get { return _section; }
	}
	
	public float sectionStartOffset
	{
		get { return _sectionStartOffset; }
	}
	
	public float sectionRight
	{
		get { return _sectionRight; }
	}
	
	public float outSpeed
	{
		get { return _outSpeed; }
		set { _outSpeed = value; }
	}
	
	public float outX
	{
		get { return _outX; }
	}
	
	/// <summary>
	/// Copies each block moved right by xOffset and remaps its depth so the highest source depth
	/// lands at minDepth - 1, with the other blocks keeping their spacing below it. Example: depths
	/// 3 and 5 with minDepth 0 return 6 and become -3 and -1. The method also widens _sectionRight
	/// to each copied block's right edge.
	/// </summary>
	public int copyVisualBlocks(NSArray<VisualBlock> src, NSMutableArray<VisualBlock> targetArray, float xOffset, int minDepth)
	{
		// Despite its name, this value collects the highest depth in src. For an empty src the
		// method returns Int32.MinValue + 2.
		int minimalDepth = Int32.MinValue + 1;
		
		foreach(VisualBlock v in src)
		{
			if (v.depth > minimalDepth)
			{
				minimalDepth = v.depth;
			}
		}
		
		minimalDepth++;
		
		foreach(VisualBlock v in src)
		{
			VisualBlock targetBlock = new VisualBlock().init().autorelease<VisualBlock>();
			targetBlock.screenPosition = new CGPoint(v.screenPosition.x + xOffset, v.screenPosition.y);
			targetBlock.screenSize = v.screenSize;
			targetBlock.spriteFrame = v.spriteFrame;
			targetBlock.animId = v.animId;
			targetBlock.depth = minDepth - minimalDepth + v.depth;
			targetBlock.anim = v.anim;
			targetBlock.scaleX = v.scaleX;
			targetBlock.scaleY = v.scaleY;
			targetBlock.allowTint = v.allowTint;
			targetBlock.tag = v.tag;
			targetBlock.visible = v.visible;
			
			// Takes the right edge as x plus half the width, which matches the half-width shift
			// that readVisualBlocks applies to screenPosition.
			float blockRightX = targetBlock.screenPosition.x + targetBlock.screenSize.width / 2.0f;
			if (blockRightX > _sectionRight)
			{
				_sectionRight = blockRightX;
			}
			
			targetArray.addObject(targetBlock);
		}
		
		return minimalDepth;
	}
	
	/// <summary>
	/// Adds the same object references to target without creating new blocks, so the section and
	/// the loader share each object.
	/// </summary>
	public void weakArrayCopy<T>(NSArray<T> src, NSMutableArray<T> target) where T: class
	{
		foreach(T v in src)
		{
			target.addObject(v);
		}
	}

	public virtual object initSection(EndlessSection section, float offset, EndlessLevelLoader loader)
	{
		if ((this.initWithNoLevel()) != null)
		{
			_section = section;
			_sectionStartOffset = offset;
			_sectionRight = 0.0f;
			_outSpeed = 0.0f;
			
			foreach(CollisionBlockInfo info in section.collisionInfoBlocks)
			{
				CollisionBlockInfo infoCopy = new CollisionBlockInfo().init().autorelease<CollisionBlockInfo>();
				infoCopy.screenPosition = info.screenPosition;
				infoCopy.screenSize = info.screenSize;
				infoCopy.objectType = info.objectType;
				infoCopy.position = info.position;
				infoCopy.size = info.size;
				infoCopy.speed = info.speed;
				
				// Only screen x moves. The tile column is recomputed by truncating screenX /
				// tileWidth, and the row is kept. Example: x 48 with offset 960 and tileWidth 32
				// gives column 31.
				infoCopy.screenPosition = new CGPoint(infoCopy.screenPosition.x + offset, infoCopy.screenPosition.y);
				infoCopy.position = new CGPoint((int)(infoCopy.screenPosition.x / Manager.sharedManager().configuration.tileWidth), infoCopy.position.y);
				
				this.collisionInfoBlocks.addObject(infoCopy);
			}
			
			// Visual and front blocks are remapped against the same minDepthUsed, and the larger
			// span is kept. Example: spans 6 and 3 lower minDepthUsed from 0 to -6.
			int currentMinimalDepth = this.copyVisualBlocks(section.visualBlocks, this.visualBlocks, offset, loader.minDepthUsed);
			currentMinimalDepth = Math.Max(this.copyVisualBlocks(_section.frontBlocks, this.frontBlocks, offset, loader.minDepthUsed), currentMinimalDepth);
			
			loader.minDepthUsed -= currentMinimalDepth;

			// Each entity copied for this placement gets the loader's current section index as its
			// nameSuffix, so copies of one template placed at different indices differ.
			string indexString = NSNumber.numberWithInt(loader.currentSectionIndex).stringValue();

			foreach(EntityInfo info in _section.entityBlocks)
			{
				CGPoint newScreenPosition = info.screenPosition;
				newScreenPosition.x = newScreenPosition.x + offset;
				
				string name = null;
				if (info.name != null)
				{
					name = NSString.stringWithString(info.name);
				}

				EntityInfo entityInfo = new EntityInfo().initWithPosition(newScreenPosition, NSString.stringWithString(info.entityType), name, NSDictionary.dictionaryWithDictionary(info.parameters)).autorelease<EntityInfo>();
				
				entityInfo.nameSuffix = indexString;

				this.entityBlocks.addObject(entityInfo);
			}

			// Gives the course x where this copy ends: the template's exit x plus the placement
			// offset.
			_outX = _sectionStartOffset + _section.exitPoint.position.x;


			// The loader's arrays are appended to, not replaced, so they accumulate every placed
			// section.
			this.weakArrayCopy<CollisionBlockInfo>(this.collisionInfoBlocks, loader.collisionInfoBlocks);	
			this.weakArrayCopy<VisualBlock>(this.visualBlocks, loader.visualBlocks);	
			this.weakArrayCopy<VisualBlock>(this.frontBlocks, loader.frontBlocks);			
			this.weakArrayCopy<EntityInfo>(this.entityBlocks, loader.entityBlocks);	
		}
		
		return this;
	}
}
