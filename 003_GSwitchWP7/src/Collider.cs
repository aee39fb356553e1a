/*
 * Resolves each frame's collisions between players, pursuit guys, patrol guys, bullets and the
 * level's static blocks. getAreaByIndex turns blocks from the level list into a ColliderArea for
 * each tile column as it is needed. It scans the list forward from a saved cursor and caches each
 * area in _areas, while restart and clearCollidersBeforeScreenX give areas and their blocks back
 * to object pools. tick drives a frame: it sorts and backs up the movers, then runs
 * oneDimensionalCollisionRoutine for the vertical axis and then the horizontal one, then checks
 * bullets. preprocessData has to build the checkpoints before any area holding a checkpoint
 * trigger is loaded.
 */
using cocos2d;
using System;
using System.Collections.Generic;
public class Collider : CCNode{	private const int SIZE_OF_COLLISION_CACHE = 20;
	private const int AREA_DICTIONARY_CAPACITY = 80;
	private const int SIZE_OF_COLLISION_AREA_CACHE = 160;
	private const float TIME_BEFORE_NEXT_CHECK = 0.0667f;
	private NSMutableArray<Player> _players;
	private NSMutableArray<PursuitGuy> _pursuitGuys;
	private NSMutableArray<PatrolGuy> _patrolGuys;
	private NSMutableArray<Bullet> _bullets;
	private NSMutableArray<PPInfo> _playerPlayerCollisionList;
	private NSMutableArray<PWInfo> _playerWallCollisionList;
	private NSMutableArray<PPInfo> _pursuitPlayerCollisionList;
	private NSMutableArray<PWInfo> _pursuitWallCollisionList;
	private NSMutableDictionary<int, ColliderArea> _areas;
	private ColliderArea _nilArea;
	/// <summary>
	/// Marks player pairs already resolved in the current pass, indexed by playerId in both orders;
	/// the 4x4 size means ids must fall in 0..3.
	/// </summary>
	private bool[, ] _solvedPPCollisions = new bool[4, 4];
	private Checkpoint _lastActiveCheckpoint;
	private float _lastCheckPointXValue;
	private NSMutableArray<Checkpoint> _checkpoints;
	private NSMutableDictionary<int, Checkpoint> _checkpointsByX;
	/// <summary>
	/// Position in _levelBlocks where the next area scan resumes; it advances as areas are built,
	/// and restart sets it back to 0.
	/// </summary>
	private int _lastBlockIndex;
	private NSArray<CollisionBlockInfo> _levelBlocks;
	private int _checkpointNumber;
	private int _lowerX;
	private int _desiredLowerX;
	private MutableInt _tempIndex;
	private NSMutableArray<ColliderBlock> _freeBlocks;
	private NSMutableArray _colliderBlocksToRemoveArray;
	private NSMutableArray<ColliderArea> _activeAreas;
	private NSMutableArray<PWInfo> _collisionInfoCache;
	private NSMutableArray<ColliderArea> _collisionAreaCache;
	private float _timeSinceBulletCollisionCheck;
	private bool _shouldSubdivideChecks;
	public NSArray<CollisionBlockInfo> blocks{get{ return _levelBlocks; } set { _levelBlocks = value; }}
	public NSMutableArray<Player> players{get{ return _players; } set { _players = value; }}
	public NSMutableArray<PursuitGuy> pursuitGuys{get{ return _pursuitGuys; } set { _pursuitGuys = value; }}
	public NSMutableArray<PatrolGuy> patrolGuys{get{ return _patrolGuys; } set { _patrolGuys = value; }}
	public NSMutableArray<Bullet> bullets{get{ return _bullets; } set { _bullets = value; }}
	public NSMutableDictionary<int, ColliderArea> areas{get{ return _areas; } set { _areas = value; }}
	/// <summary>
	/// Only checkpoint triggers become trigger blocks; every other object type collides as a normal
	/// block.
	/// </summary>
	public CollisionType objectTypeToCollisionType(EObjectType objectType){ 
EObjectType switch_1 = objectType;
if(switch_1 == EObjectType.kObjectCheckpointTrigger){
return CollisionType.kTriggerBlock;

}return CollisionType.kNormalBlock;

	}
	public virtual object initWithBlocks(NSArray<CollisionBlockInfo> blocks){ 
if(base.init()!=null)
{
_playerWallCollisionList = new NSMutableArray<PWInfo>().init();

_playerPlayerCollisionList = new NSMutableArray<PPInfo>().init();

_pursuitWallCollisionList = new NSMutableArray<PWInfo>().init();

_pursuitPlayerCollisionList = new NSMutableArray<PPInfo>().init();

_checkpoints = new NSMutableArray<Checkpoint>().init();

_checkpointsByX = new NSMutableDictionary<int, Checkpoint>().init();

_areas = new NSMutableDictionary<int, ColliderArea>().initWithCapacity(AREA_DICTIONARY_CAPACITY);

_levelBlocks = blocks;

// restart runs before the pools below exist; it works here because the fresh dictionary is empty,
// so nothing is released into them.
restart();

_tempIndex =(MutableInt) new MutableInt().init();

// Pre-fills 340 blocks, each with its own polygon, so loading areas normally reuses objects
// instead of allocating new ones.
_freeBlocks = new NSMutableArray<ColliderBlock>().initWithCapacity(340);
for(int i=0; i<340; ++i){
ColliderBlock block = ((ColliderBlock)new ColliderBlock().init()).autorelease();
block.polygon = ((CollisionPoly)new CollisionPoly().init()).autorelease();
_freeBlocks.addObject(block);
}
_colliderBlocksToRemoveArray = new NSMutableArray().initWithCapacity(13);
_activeAreas = new NSMutableArray<ColliderArea>().initWithCapacity(3);
_collisionInfoCache = new NSMutableArray<PWInfo>().initWithCapacity(SIZE_OF_COLLISION_CACHE);
for(int i=0; i<SIZE_OF_COLLISION_CACHE; i++){
_collisionInfoCache.addObject(((PWInfo)new PWInfo().init()).autorelease());
}
_collisionAreaCache = new NSMutableArray<ColliderArea>().initWithCapacity(SIZE_OF_COLLISION_AREA_CACHE);
for(int i=0; i<SIZE_OF_COLLISION_AREA_CACHE; i++){
_collisionAreaCache.addObject(((ColliderArea)new ColliderArea().init()).autorelease());
}
_timeSinceBulletCollisionCheck=0;
_shouldSubdivideChecks=true;
}return this;
	}
	/// <summary>
	/// Pops a recycled record; retain then autorelease keeps it alive after removeLastObject drops
	/// the array's reference. On an empty cache it adds 20 fresh records and retries, so it never
	/// comes back empty-handed.
	/// </summary>
	public PWInfo grabNewPWInfo(){ 
if(_collisionInfoCache.count() > 0)
{
PWInfo info = _collisionInfoCache.lastObject().retain().autorelease();
_collisionInfoCache.removeLastObject();
return info;
}
for(int i=0; i<SIZE_OF_COLLISION_CACHE; ++i){
_collisionInfoCache.addObject(((PWInfo)new PWInfo().init()).autorelease());
}
return grabNewPWInfo();
	}
	/// <summary>
	/// Records handed out during a frame are returned by tick at the start of the next frame, after
	/// the adjustment loops have read them.
	/// </summary>
	public void returnPWInfo(PWInfo info){ 
_collisionInfoCache.addObject(info);
	}
	public override void dealloc(){ 
ObjectExtensions.release(_areas);
ObjectExtensions.release(_colliderBlocksToRemoveArray);
ObjectExtensions.release(_activeAreas);
ObjectExtensions.release(_collisionInfoCache);
ObjectExtensions.release(_collisionAreaCache);
ObjectExtensions.release(_checkpoints);
ObjectExtensions.release(_checkpointsByX);
ObjectExtensions.release(_playerPlayerCollisionList);
ObjectExtensions.release(_playerWallCollisionList);
ObjectExtensions.release(_pursuitPlayerCollisionList);
ObjectExtensions.release(_pursuitWallCollisionList);
ObjectExtensions.release(_tempIndex);
ObjectExtensions.release(_freeBlocks);
base.dealloc();
	}
	/// <summary>
	/// Two delegates share one implementation so that players and pursuit guys can each be sorted;
	/// the order is by descending x, since a larger x returns -1 and is placed first.
	/// </summary>
	private static Func<Player,Player, object, int> ccNodeXValueComparator = new  Func<Player,Player, object, int>(ccNodeXValueComparatorIMP);
	private static Func<PursuitGuy,PursuitGuy, object, int> ccNodeXValueComparator2 = new  Func<PursuitGuy,PursuitGuy, object, int>(ccNodeXValueComparatorIMP);
	private static int ccNodeXValueComparatorIMP(CCNode obj1, CCNode obj2, object context){ 
if(obj1.position.x > obj2.position.x)
{
return -1;
}
if(obj1.position.x < obj2.position.x)
{
return 1;
}
return 0;
	}
	/// <summary>
	/// Returns a block the caller owns (it is retained); getAreaByIndex balances this with
	/// autorelease. When the pool is empty it grows by 40 blocks and retries.
	/// </summary>
	public ColliderBlock allocBlock(){ 
if(_freeBlocks.count() > 0)
{
ColliderBlock block = _freeBlocks.lastObject().retain();
_freeBlocks.removeLastObject();
return block;
}
for(int i=0; i<40; ++i){
ColliderBlock block = ((ColliderBlock)new ColliderBlock().init()).autorelease();
block.polygon = ((CollisionPoly)new CollisionPoly().init()).autorelease();
_freeBlocks.addObject(block);
}
return allocBlock();
	}
	public void releaseBlock(ColliderBlock block){ 
_freeBlocks.addObject(block);
	}
	/// <summary>
	/// Same pattern as allocBlock: the area comes back retained, and an empty cache is refilled
	/// with 160 areas before retrying.
	/// </summary>
	public ColliderArea allocArea(){ 
if(_collisionAreaCache.count() > 0)
{
ColliderArea area = _collisionAreaCache.lastObject().retain();
_collisionAreaCache.removeLastObject();
return area;
}
for(int i=0; i<SIZE_OF_COLLISION_AREA_CACHE; ++i){
_collisionAreaCache.addObject(((ColliderArea)new ColliderArea().init()).autorelease());
}
return allocArea();
	}
	/// <summary>
	/// Gives every block of the area back to the block pool before dropping the area's contents and
	/// caching it, so an area and its blocks are recycled together.
	/// </summary>
	public void releaseArea(ColliderArea area){ 
foreach(ColliderBlock block in area.blocks)
{
releaseBlock(block);
}
area.drop();
_collisionAreaCache.addObject(area);
	}
	/// <summary>
	/// Order matters here. Positions are backed up before any move, so prevPosition holds the
	/// pre-frame value that adjustPlayersToRestingPoint uses. Last frame's wall records are
	/// recycled before the passes refill the lists. The vertical axis is resolved fully before the
	/// horizontal one.
	/// </summary>
	public void tick(float tick){ 
_players.sortUsingFunction(ccNodeXValueComparator, null);
_pursuitGuys.sortUsingFunction(ccNodeXValueComparator2, null);
foreach(Player p in _players)
{
p.backupPosition();
}
foreach(PursuitGuy p in _pursuitGuys)
{
p.backupPosition();
}
foreach(PWInfo info in _playerWallCollisionList)
{
returnPWInfo(info);
}
foreach(PWInfo info in _pursuitWallCollisionList)
{
returnPWInfo(info);
}
_playerWallCollisionList.removeAllObjects();
_pursuitWallCollisionList.removeAllObjects();
oneDimensionalCollisionRoutine(CollisionOrientation.kVerticalCollision, tick);
oneDimensionalCollisionRoutine(CollisionOrientation.kHorizontalCollision, tick);
bulletsCollisionRoutineWithDelta(tick);
// Transition checks run only after both axes and the bullets are resolved, and they skip anyone
// who died during them.
foreach(Player p in _players)
{
if(!p.isDead)
{
p.checkCollisionTransitionsWithOrientation(CollisionOrientation.kVerticalCollision);
p.checkCollisionTransitionsWithOrientation(CollisionOrientation.kHorizontalCollision);
}
}
foreach(PursuitGuy p in _pursuitGuys)
{
if(!p.isDead)
{
p.checkCollisionTransitionsWithOrientation(CollisionOrientation.kVerticalCollision);
p.checkCollisionTransitionsWithOrientation(CollisionOrientation.kHorizontalCollision);
}
}
	}
	private static int xValueComparator(PPInfo obj1, PPInfo obj2, object context){ 
if(obj1.player1.position.x > obj2.player1.position.x)
{
return -1;
}
if(obj1.player1.position.x < obj2.player1.position.x)
{
return 1;
}
return 0;
	}
	/// <summary>
	/// Orders pairs whose first player is already vertically adjusted ahead of pairs whose first
	/// player is not; the next comparator does the same for the horizontal axis.
	/// </summary>
	private static int verticalAdjustedPlayersComparator(PPInfo obj1, PPInfo obj2, object context){ 
if(obj1.player1.isAdjusted(CollisionOrientation.kVerticalCollision) && !obj2.player1.isAdjusted(CollisionOrientation.kVerticalCollision))
{
return -1;
}
if(!obj1.player1.isAdjusted(CollisionOrientation.kVerticalCollision) && obj2.player1.isAdjusted(CollisionOrientation.kVerticalCollision))
{
return 1;
}
return 0;
	}
	private static int horizontalAdjustedPlayersComparator(PPInfo obj1, PPInfo obj2, object context){ 
if(obj1.player1.isAdjusted(CollisionOrientation.kHorizontalCollision) && !obj2.player1.isAdjusted(CollisionOrientation.kHorizontalCollision))
{
return -1;
}
if(!obj1.player1.isAdjusted(CollisionOrientation.kHorizontalCollision) && obj2.player1.isAdjusted(CollisionOrientation.kHorizontalCollision))
{
return 1;
}
return 0;
	}
	/// <summary>
	/// Resolves one axis. It moves living players in sub-steps against walls and moves pursuit guys
	/// in one step, then applies the wall contacts and handles pursuer kills. Last, it settles
	/// player pairs until no unsolved overlapping pair remains.
	/// </summary>
	public void oneDimensionalCollisionRoutine(CollisionOrientation orientation, float dt){ 
// Every call starts with no pair solved, so each axis resolves pairs on its own.
System.Array.Clear(_solvedPPCollisions, 0, _solvedPPCollisions.Length);
foreach(Player p in _players)
{
if(!p.isDead)
{
CGPoint initialPos = p.position;
CGPoint posDiff = p.updatePositionWithOrientation(orientation, dt);
// Splits the move into one step per whole tile crossed plus one, so a fast player cannot skip over
// a tile. E.g. a move of 2.5 tiles gives 3 steps at 1/3, 2/3 and all of dt, each replayed from
// initialPos.
int steps =(int) ((StdC.fabsf(posDiff.x/Manager.sharedManager().configuration.tileWidth) + 1));
for(int i=0; i<steps; ++i){
float percentage =(float) ((i+1)/(float) steps);
p.setPosition(initialPos);
p.updatePositionWithOrientation(orientation, dt*percentage);
// Each sub-step may add a wall contact; all of them are applied together after the loop.
playerWallCollisionRoutine(p, orientation, true);
}
}
}
foreach(PWInfo info in _playerWallCollisionList)
{
Player player = info.player;
player.adjustToWall(info.block, orientation);
}
// Pursuit guys move in a single step without sub-steps, and their wall contacts go to a separate
// list.
foreach(PursuitGuy p in _pursuitGuys)
{
if(!p.isDead)
{
p.updatePositionWithOrientation(orientation, dt);
}
}
foreach(PursuitGuy p in _pursuitGuys)
{
if(!p.isDead)
{
playerWallCollisionRoutine(p, orientation, false);
}
}
foreach(PWInfo info in _pursuitWallCollisionList)
{
Player player = info.player;
player.adjustToWall(info.block, orientation);
}
pursuitPlayerCollisionRoutineWithOrientation(orientation);
// In online multiplayer no pairs are detected, and since the list is always left empty, the while
// loop below does not run.
if(!Manager.sharedManager().isOnlineMultiplayer)
{
playerPlayerCollisionRoutineWithOrientation(orientation);
}
// Loops until detection finds nothing new. Each resolved pair is marked solved in both orders and
// detection skips solved pairs, so every pair is handled at most once per axis and the loop ends.
while(_playerPlayerCollisionList.count() > 0)
{
if(orientation == CollisionOrientation.kVerticalCollision)
{
foreach(PPInfo info in _playerPlayerCollisionList)
{
Player p1 = info.player1;
Player p2 = info.player2;
// If exactly one player is already adjusted on this axis, the other is pushed against it. If
// neither is, they meet at a resting point between them. If both are, nothing moves and the pair
// is only marked solved.
if(p1.isAdjusted(orientation) && !p2.isAdjusted(orientation))
{
p2.adjustToPlayer(p1, orientation);
}
else if(p2.isAdjusted(orientation) && !p1.isAdjusted(orientation))
{
p1.adjustToPlayer(p2, orientation);
}
else if(!p1.isAdjusted(orientation) && !p2.isAdjusted(orientation))
{
adjustPlayersToRestingPoint(p1, p2, orientation);
}
_solvedPPCollisions[(int) p1.playerId, (int) p2.playerId]=true;
_solvedPPCollisions[(int) p2.playerId, (int) p1.playerId]=true;
}
}
else if(orientation == CollisionOrientation.kHorizontalCollision)
{
foreach(PPInfo info in _playerPlayerCollisionList)
{
Player p1 = info.player1;
Player p2 = info.player2;
// Horizontally the first player of the pair always moves; pairs are built from the x-sorted list
// with i < j, so that is the one sorted further right at the start of the frame.
p1.adjustToPlayer(p2, orientation);
_solvedPPCollisions[(int) p1.playerId, (int) p2.playerId]=true;
_solvedPPCollisions[(int) p2.playerId, (int) p1.playerId]=true;
}
}
_playerPlayerCollisionList.removeAllObjects();
playerPlayerCollisionRoutineWithOrientation(orientation);
}
	}
	public void adjustPlayersToRestingPoint(Player p1, Player p2, CollisionOrientation orientation){ 
if(orientation == CollisionOrientation.kVerticalCollision)
{
// Works from the pre-frame positions, with restingY at their midpoint. E.g. previous y values of
// 100 and 140 give 120; with top 16 the player with the smaller y goes to 104 and the other to
// 136, and both lose vertical speed and acceleration.
bool p1IsUpper = p1.prevPosition.y < p2.prevPosition.y;
float restingY = p1.prevPosition.y - p2.prevPosition.y;
restingY /= 2;
restingY += p2.prevPosition.y;
p1.position = new CGPoint(p1.position.x, restingY + (p1IsUpper ? - p1.polygon.top :  p1.polygon.top));
p2.position = new CGPoint(p2.position.x, restingY + (!p1IsUpper ? - p2.polygon.top :  p2.polygon.top));
p1.resetVerticalSpeed();
p1.speed.accel = new CGPoint(p1.speed.accel.x, 0);
p2.resetVerticalSpeed();
p2.speed.accel = new CGPoint(p2.speed.accel.x, 0);
}
else
{
// Horizontally the player with the smaller x is placed twice the other's right extent to its left,
// on the other's y. E.g. x 200 and right 16 put it at 168.
if(p1.position.x > p2.position.x)
{
p2.position = new CGPoint(p1.position.x - p1.polygon.right - p1.polygon.right + 0,  p1.position.y);
}
else
{
p1.position = new CGPoint(p2.position.x - p2.polygon.right - p2.polygon.right + 0,  p2.position.y);
}
}
// Both are flagged as adjusted, so in the vertical pass any later pair involving them moves the
// other player instead.
p1.setAdjustedInOrientation(orientation);
p2.setAdjustedInOrientation(orientation);
	}
	/// <summary>
	/// Returns the cached area for a column or builds it. The first scan moves the cursor to the
	/// first block at or beyond the column, and the second takes blocks up to index+0.5 in list
	/// order. Scanning resumes from _lastBlockIndex, so it relies on blocks being ordered by x. A
	/// column requested after the cursor has moved past its blocks gets an area with no blocks,
	/// which is then cached.
	/// </summary>
	public ColliderArea getAreaByIndex(int index){ 
ColliderArea area = _areas.objectForKey(@global.SET_MUTABLE_NUMBER(_tempIndex, index));
if(area != null)
{
return area;
}
CollisionBlockInfo info = null;
int count = _levelBlocks.count();
while(_lastBlockIndex < count)
{
info = _levelBlocks.objectAtIndex(_lastBlockIndex++);
if(info.position.x >= index)
{
break;
}
}
// Steps back onto the block that stopped the scan, so the second loop starts with it.
--_lastBlockIndex;
ColliderArea newArea = allocArea().autorelease();
newArea.collider = this;
newArea.areaIndex = index;
ColliderBlock prevBlock = null;
ColliderArea prevArea = _areas.objectForKey(@global.SET_MUTABLE_NUMBER(_tempIndex, index-1));
int areaBlockTag = 0;
Checkpoint currentCheckpoint = null;
int checkpointNodeIndex = 0;
info = null;
// Half a tile in each direction, so each block's polygon is one tile centred on its screen
// position.
CGSize offsetSize = Manager.sharedManager().configuration.tileSize;
offsetSize.width *= 0.5f;
offsetSize.height *= 0.5f;
while(count > _lastBlockIndex)
{
info = _levelBlocks.objectAtIndex(_lastBlockIndex);
if(info.position.x > index+0.5f)
{
if(prevBlock == null)
{
break;
}
// The column's last block gets the upward flag only when a later block lies beyond this column; if
// the list runs out first, it gets no such flag.
prevBlock.restrictions |= AdjustmentRestrictions.kAllowVerticalUpwardAdjustment;
break;
}
_lastBlockIndex++;
CheckpointNode node = null;
CGPoint screenPos = info.screenPosition;
switch(info.objectType){ 
case EObjectType.kObjectCheckpointMarker:

// Only the first checkpoint marker in the column picks the checkpoint. Triggers that follow take
// its nodes in order, starting again from node 0 for each column built.
if(currentCheckpoint == null)
{
currentCheckpoint = _checkpointsByX.objectForKey(@global.SET_MUTABLE_NUMBER(_tempIndex, (int)info.position.x));
}
break;
case EObjectType.kObjectCheckpointTrigger:

// A trigger needs a checkpoint from an earlier marker in this same column, already registered in
// _checkpointsByX by preprocessData.
NSObject.NSAssert(currentCheckpoint != null, "loading a trigger with no valid checkpoint");
node = currentCheckpoint.getNode(checkpointNodeIndex);
checkpointNodeIndex++;
break;
}
areaBlockTag ++;
ColliderBlock newInfo = allocBlock().setupWithCollisionInfo(info).autorelease();
newInfo.tag = -1;
newInfo.polygon = (CollisionPoly)newInfo.polygon.initAsRect(screenPos.y + offsetSize.height, screenPos.y - offsetSize.height, screenPos.x - offsetSize.width, screenPos.x  + offsetSize.width);
newInfo.collisionType = this.objectTypeToCollisionType(info.objectType);
if(node != null)
{
newInfo.userData = node;
}
else
{
newInfo.userData = null;
}
newInfo.restrictions = 0;
int newInfoPosY =(int) (newInfo.position.y);
// A block gets the horizontal flag unless the cached previous column holds a block at the same
// whole-number y; with no previous column cached, the flag is always set.
if(prevArea != null && prevArea.areaIndex == newArea.areaIndex - 1)
{
bool addRestriction = true;
foreach(ColliderBlock b in prevArea.blocks)
{
if(b.position.y == newInfoPosY)
{
addRestriction = false;
break;
}
}
if(addRestriction)
{
newInfo.restrictions |= AdjustmentRestrictions.kAllowHorizontalAdjustment;
}
}
else
{
newInfo.restrictions |= AdjustmentRestrictions.kAllowHorizontalAdjustment;
}
if(prevBlock != null)
{
// When the previous block is a trigger, is not exactly one y below, or the new block is a trigger,
// the new block gets the downward flag and the previous one the upward flag; a column's first
// block always gets the downward flag.
if(prevBlock.collisionType == CollisionType.kTriggerBlock || prevBlock.position.y != newInfo.position.y - 1 || newInfo.collisionType == CollisionType.kTriggerBlock)
{
newInfo.restrictions |= AdjustmentRestrictions.kAllowVerticalDownwardAdjustment;
prevBlock.restrictions |= AdjustmentRestrictions.kAllowVerticalUpwardAdjustment;
}
}
else
{
newInfo.restrictions |= AdjustmentRestrictions.kAllowVerticalDownwardAdjustment;
}
newArea.blocks.addObject(newInfo);
prevBlock = newInfo;
}
_areas.setObject(newArea, @global.SET_MUTABLE_NUMBER(_tempIndex, index));
return newArea;
	}
	public void playerWallCollisionRoutine(Player p, CollisionOrientation orientation, bool isPlayer){ 
// Checks the column under the left edge of the player's polygon and the next two. E.g. x 100,
// right 16 and tile width 32 give (100-16)/32 = 2, so areas 2, 3 and 4.
int areaIndex =(int) ((p.position.x - p.polygon.right)/(int) (Manager.sharedManager().configuration.tileWidth));
NSMutableArray<ColliderArea> areasWithPlayer = _activeAreas;
// _activeAreas is shared scratch storage that is cleared on every call.
_activeAreas.removeAllObjects();
areasWithPlayer.addObject(this.getAreaByIndex(areaIndex));
areasWithPlayer.addObject(this.getAreaByIndex(areaIndex + 1));
areasWithPlayer.addObject(this.getAreaByIndex(areaIndex + 2));
if(orientation == CollisionOrientation.kHorizontalCollision)
{
// For the horizontal pass the highest column index is searched first.
areasWithPlayer.exchangeObjectAtIndex(0, 2);
}
bool shouldReturn = false;
for(int i=0; i<3; ++i){
ColliderArea a = areasWithPlayer.objectAtIndex(i);
if(a != null && a != _nilArea)
{
System.Collections.IEnumerable blockEnumerator;
if(orientation == CollisionOrientation.kHorizontalCollision)
{
blockEnumerator = a.blocks.objectEnumerator();
}
else if(p.gravity == 0)
{
// With zero gravity the vertical search runs through each column's blocks in reverse list order.
blockEnumerator = a.blocks.reverseObjectEnumerator();
}
else
{
blockEnumerator = a.blocks.objectEnumerator();
}
foreach(ColliderBlock b in blockEnumerator)
{
if(p.collidesWith(b, orientation))
{
PWInfo newInfo = grabNewPWInfo();
newInfo.block = b;
newInfo.player = p;
if(isPlayer)
{
_playerWallCollisionList.addObject(newInfo);
}
else
{
_pursuitWallCollisionList.addObject(newInfo);
}
// Only the first colliding block is recorded, so each call adds at most one wall contact for the
// mover.
shouldReturn = true;
break;
}
}
if(shouldReturn)
{
return;
}
}
}
	}
	public void pursuitPlayerCollisionRoutineWithOrientation(CollisionOrientation orientation){ 
// Every living pursuit guy is tested against every living player. An invincible player makes the
// controller kill the pursuit guy; otherwise the pursuit guy kills the player.
for(int i=0; i<_pursuitGuys.count(); ++i){
for(int j=0; j<_players.count(); ++j){
Player pursuit = _pursuitGuys.objectAtIndex(i);
Player player = _players.objectAtIndex(j);
if(!pursuit.isDead && !player.isDead)
{
if(pursuit.collidesWithPlayer(player, orientation))
{
PursuitGuy pg =(PursuitGuy) pursuit;
if(player.isInvincible())
{
Manager.sharedManager().controller.killPursuitGuyWithShield(pg);
}
else
{
pg.killPlayer(player);
}
}
}
}
}
	}
	public void playerPlayerCollisionRoutineWithOrientation(CollisionOrientation orientation){ 
int playerCount = _players.count();
for(int i=0; i<playerCount; ++i){
for(int j=i+1; j<playerCount; ++j){
Player p1 = _players.objectAtIndex(i);
Player p2 = _players.objectAtIndex(j);
// Pairs already solved on this axis are skipped; each unordered pair is tested once, with the
// earlier-listed player as player1.
if(!p1.isDead && !p2.isDead && !_solvedPPCollisions[(int) p1.playerId, (int) p2.playerId] && p1.collidesWithPlayer(p2, orientation))
{
PPInfo info = ((PPInfo)new PPInfo().init()).autorelease();
info.player1 = p1;
info.player2 = p2;
_playerPlayerCollisionList.addObject(info);
}
}
}
	}
	public void patrolPlayerCollisionRoutineWithOrientation(CollisionOrientation orientation){ 
if(_patrolGuys == null)
{
return;
}
// Works like the pursuit check, but a colliding patrol guy always kills the player; a null patrol
// list means no work.
for(int i=0; i<_patrolGuys.count(); ++i){
for(int j=0; j<_players.count(); ++j){
PatrolGuy pursuit = _patrolGuys.objectAtIndex(i);
Player player = _players.objectAtIndex(j);
if(!pursuit.isDead && !player.isDead)
{
if(pursuit.collidesWithPlayer(player, orientation))
{
pursuit.killPlayer(player);
}
}
}
}
	}
	public void restartFromCheckpoint(){ 
	}
	/// <summary>
	/// Builds the checkpoints before any area is loaded. Each marker at a new x opens a checkpoint,
	/// numbered from 0 after restart, and each trigger that follows becomes a node of the most
	/// recent one. Markers that repeat the previous x share one checkpoint.
	/// </summary>
	public void preprocessData(){ 
foreach(CollisionBlockInfo block in _levelBlocks)
{
switch(block.objectType){ 
case EObjectType.kObjectCheckpointMarker:

if(block.position.x != _lastCheckPointXValue)
{
++_checkpointNumber;
_lastCheckPointXValue = block.position.x;
Checkpoint cp = ((Checkpoint)new Checkpoint().initWithId(_checkpointNumber, block.speed)).autorelease();
_checkpointsByX.setObject(cp, @global.SET_MUTABLE_NUMBER(_tempIndex, (int) (_lastCheckPointXValue)));
_checkpoints.addObject(cp);
_lastActiveCheckpoint = cp;
}
break;
case EObjectType.kObjectCheckpointTrigger:

CheckpointNode node = ((CheckpointNode)new CheckpointNode().initWithPos(block.screenPosition)).autorelease();
_lastActiveCheckpoint.addNode(node);
break;
}
}
	}
	public void clearCollidersBeforeScreenX(float x){ 
// Keeps a 12-column margin behind x. E.g. x 640 and tile width 32 give column 20, so areas with an
// index below 8 go back to the pools and the rest move to a new dictionary.
_desiredLowerX =(int) (x/Manager.sharedManager().configuration.tileWidth);
_desiredLowerX -= 12;
NSMutableDictionary<int, ColliderArea> newAreas = new NSMutableDictionary<int, ColliderArea>().initWithCapacity(AREA_DICTIONARY_CAPACITY);
foreach(ColliderArea area in _areas.allValues())
{
if(area.areaIndex < _desiredLowerX)
{
this.releaseArea(area);
}
else
{
newAreas.setObject(area, @global.SET_MUTABLE_NUMBER(_tempIndex, area.areaIndex));
}
}
ObjectExtensions.release(_areas);
_areas = newAreas;
	}
	public void storeCheckpointData(Checkpoint cp){ 
this.clearCollidersBeforeScreenX(cp.getXValue());
	}
	/// <summary>
	/// Checkpoint ids start at 0 and match positions in _checkpoints, so a number past the end
	/// gives null.
	/// </summary>
	public Checkpoint getCheckpointByNumber(int number){ 
if(number < _checkpoints.count())
{
return _checkpoints.objectAtIndex(number);
}
return null;
	}
	public Checkpoint getCheckpointByLogicX(int x){ 
return _checkpointsByX.objectForKey(@global.SET_MUTABLE_NUMBER(_tempIndex, x));
	}
	/// <summary>
	/// Releases every cached area to the pools and rewinds the block cursor and checkpoint
	/// counters, so areas are rebuilt from the start of the level as they are needed.
	/// </summary>
	public void restart(){ 
foreach(ColliderArea area in _areas.allValues())
{
this.releaseArea(area);
}
ObjectExtensions.release(_areas);
_areas = new NSMutableDictionary<int, ColliderArea>().initWithCapacity(AREA_DICTIONARY_CAPACITY);
_lastBlockIndex = 0;
_lastCheckPointXValue = -1;
_checkpointNumber = -1;
_lowerX = 0;
_desiredLowerX = 0;
_timeSinceBulletCollisionCheck=0;
	}
	/// <summary>
	/// True only when the point lies strictly inside the block's polygon; a point on an edge does
	/// not count as a hit.
	/// </summary>
	public bool block(ColliderBlock b, CGPoint bulletPos){ 
bool block0 = b.polygon.left < bulletPos.x &&  b.polygon.right > bulletPos.x &&  b.polygon.bottom < bulletPos.y &&  b.polygon.top > bulletPos.y;
return block0;
	}
	public void bulletsCollisionRoutineWithDelta(float dt){ 
// Removal is deferred through del so that _bullets is not changed while it is being enumerated.
NSMutableArray del = NSMutableArray.array();
CGSize size = CCDirector.sharedDirector().winSize();
// The camera position plus the window size gives the visible top-right corner; bullets past its x
// count as leaving the screen.
CGPoint topRightPos = NSObject.ccpAdd(Manager.sharedManager().controller.gameCamera.camPosition, new CGPoint(size.width, size.height));
if(_bullets == null)
{
return;
}
foreach(Bullet b in _bullets)
{
if(b.position.x > topRightPos.x)
{
del.addObject(b);
b.hitScreen();
}
}
foreach(Bullet b in _bullets)
{
// Each bullet is tested only against blocks in its own column, and checkpoint triggers never stop
// it.
int index =(int) (((b.position.x)/(int) (Manager.sharedManager().configuration.tileWidth)));
ColliderArea area = this.getAreaByIndex(index);
foreach(ColliderBlock item in area.blocks)
{
if(this.block(item, b.position) &&  item.objectType != EObjectType.kObjectCheckpointTrigger)
{
del.addObject(b);
b.hit();
break;
}
}
}
foreach(Bullet b in _bullets)
{
// Only bullets whose didHit is false are tested against patrol guys, and each one stops at the
// first guy it hits.
if(!b.didHit)
{
foreach(PatrolGuy pg in _patrolGuys)
{
if(pg.isHitByBulletInPos(b.position))
{
del.addObject(b);
b.hit();
break;
}
}
}
}
foreach(Bullet bullet in del)
{
Manager.sharedManager().controller.removeBullet(bullet);
}
	}
}
