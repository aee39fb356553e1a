/*
 * Joins every level file whose name starts with a prefix into one continuous level. Each piece is
 * loaded with LevelLoader. Its visual, front, entity and collision blocks are shifted right past
 * the pieces before it and appended to this loader's lists. Visual depths are raised per piece so
 * that later pieces get higher depth ranges. After all pieces are merged, the lists are sorted and
 * the entities are created. The loader also owns a highscore animation, which is added to the game
 * controller on the first notification.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using GSwitchWP7;

namespace GSwitchWP7
{
	public class PreprocessedLevelLoader : LevelLoader
	{
		#region Fields

		NewHighscoreAnimation _newHighscoreAnimation;

		#endregion

		#region Static methods

		/// <summary>
		/// Sorts by descending depth, so a block with larger depth comes first.
		/// </summary>
		static int VisualBlockComparator(VisualBlock obj1, VisualBlock obj2, object context)
		{
			if (obj1.depth < obj2.depth) return 1;
			if (obj1.depth > obj2.depth) return -1;
			return 0;
		}

		/// <summary>
		/// Orders collision blocks by x ascending, then by y ascending.
		/// </summary>
		static int CollisionBlockInfoComparator(CollisionBlockInfo obj1, CollisionBlockInfo obj2, object context)
		{
			if (obj1.position.x > obj2.position.x) return 1;
			if (obj1.position.x < obj2.position.x) return -1;
			if (obj1.position.y > obj2.position.y) return 1;
			if (obj1.position.y < obj2.position.y) return -1;
			return 0;
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Moves each block right by offset in screen units, adds maxDepth to its depth, updates
		/// its animation position and appends it. The source block objects are changed in place.
		/// Returns maxDepth plus the block count plus 2 as a base for the next piece; for example,
		/// base 0 with 5 blocks returns 7.
		/// </summary>
		public int addVisualBlocks(NSArray<VisualBlock> sourceBlocks, NSMutableArray<VisualBlock> targetBlocks, float offset, int maxDepth)
		{
			int lastDepth = 0;
			foreach (VisualBlock v in sourceBlocks)
			{
				v.screenPosition = new CGPoint(v.screenPosition.x + offset, v.screenPosition.y);
				if (lastDepth < v.depth) lastDepth = v.depth;
				v.depth = maxDepth + v.depth;
				if (v.anim != null)
				{
					v.anim.setPosition(v.screenPosition);
				}
				targetBlocks.addObject(v);
			}

			return maxDepth + sourceBlocks.count() + 2;
		}

		public void addEntityBlocks(NSArray<EntityInfo> sourceBlocks, NSMutableArray<EntityInfo> targetBlocks, float offset)
		{
			foreach (EntityInfo e in sourceBlocks)
			{
				e.screenPosition = new CGPoint(e.screenPosition.x + offset, e.screenPosition.y);
				targetBlocks.addObject(e);
			}
		}

		/// <summary>
		/// Works in tile columns: offset is the column where this piece starts. With remove set,
		/// blocks in column 0 are skipped and the rest move left one column. Screen position is the
		/// tile position times tile width plus half a tile, which is the tile centre. Returns the
		/// column after the rightmost block; for example, offset 10 with blocks up to x 19 returns
		/// 30.
		/// </summary>
		public int addColliderBlocks(NSArray<CollisionBlockInfo> sourceBlocks, NSMutableArray<CollisionBlockInfo> targetBlocks, float offset, bool remove)
		{
			int biggestX = 0;
			float tileWidth = Manager.sharedManager().configuration.tileWidth;
			float tileWidth2 = Manager.sharedManager().configuration.tileWidth;

			foreach (CollisionBlockInfo c in sourceBlocks)
			{
				if (remove && c.position.x < 0.5f) continue;

				var x = c.position.x - (remove ? 1 : 0);

				if (biggestX < x) biggestX = (int)x;
				c.position = new CGPoint(x + offset, c.position.y);

				var tempPos = c.position;
				tempPos.x *= tileWidth;
				tempPos.y *= tileWidth2;
				c.screenPosition = NSObject.ccpAdd(tempPos, new CGPoint(tileWidth * 0.5f, tileWidth2 * 0.5f));

				targetBlocks.addObject(c);
			}
			return (int)(offset + biggestX + 1);
		}

		public virtual object initWithLevelPrefix(string prefix)
		{
			if ((PreprocessedLevelLoader)initWithNoLevel() != null)
			{
				// Collects plist resources whose file name starts with prefix, with the extension
				// removed, in the order pathsToLevel lists them.
				NSArray pathsToLevel = NSBundle.mainBundle().pathsForResourcesOfType("plist", "");
				NSMutableArray<string> levelsToLoad = new NSMutableArray<string>().init();

				foreach (string path in pathsToLevel)
				{
					string str = NSString.lastPathComponent(path);

					if (str.hasPrefix(prefix))
					{
						levelsToLoad.addObject(NSString.stringByDeletingPathExtension(str));
					}
				}

				bool isInvertedLevel = false;
				float offset = 0;
				int initialDepth = 0;
				for (int i = 0; i < levelsToLoad.count(); i++)
				{
					string name = levelsToLoad.objectAtIndex(i);
					var lvl = (LevelLoader)new LevelLoader().initWithLevelName(name, false);
					// offset counts tile columns. Visual and entity blocks need it converted to
					// screen units, while collision blocks take it in columns.
					float calcOffset = offset * Manager.sharedManager().configuration.tileWidth;

					int maxDepthVisual = addVisualBlocks(lvl.visualBlocks, _visualBlocks, calcOffset, initialDepth);
					int maxDepthFront = addVisualBlocks(lvl.frontBlocks, _frontBlocks, calcOffset, initialDepth);
					addEntityBlocks(lvl.entityBlocks, _entityBlocks, calcOffset);
					// The returned column becomes the start of the next piece.
					offset = addColliderBlocks(lvl.collisionInfoBlocks, _collisionInfoBlocks, offset, isInvertedLevel);
					// The next piece's base depth is the larger of the visual and front results.
					if (initialDepth < maxDepthVisual) initialDepth = maxDepthVisual;
					if (initialDepth < maxDepthFront) initialDepth = maxDepthFront;
					// Released once its blocks have been moved into this loader's lists.
					lvl.release();
					isInvertedLevel = false;
				}

				//Done parsing the files

				//Order by depth
				_visualBlocks.sortUsingFunction(new Func<VisualBlock, VisualBlock, object, int>(VisualBlockComparator), null);
				// Front blocks sort by descending depth like visual blocks, and collision blocks
				// sort by column then row.
				_frontBlocks.sortUsingFunction(new Func<VisualBlock, VisualBlock, object, int>(VisualBlockComparator), null);
				_collisionInfoBlocks.sortUsingFunction(new Func<CollisionBlockInfo, CollisionBlockInfo, object, int>(CollisionBlockInfoComparator), null);
				
				// Entities are created only after every piece has been merged and sorted.
				createEntities();
				
				levelsToLoad.release();

				_newHighscoreAnimation = (NewHighscoreAnimation)new NewHighscoreAnimation().init();
			}

			return this;
		}

		public void notifyHighscoreReached()
		{
			// Add the animation here already so it can stay on top of the score header
			if (_newHighscoreAnimation.parent == null)
			{
                Manager.sharedManager().controller.addChild(_newHighscoreAnimation, 19);
			}
			// The animation is added to the controller only once, but it restarts on every
			// notification.
			_newHighscoreAnimation.start();
		}

		public override void dealloc()
		{
			// preDealloc is called before the animation is released.
			_newHighscoreAnimation.preDealloc();
			_newHighscoreAnimation.release();
			base.dealloc();
		}
		#endregion
	}
}
