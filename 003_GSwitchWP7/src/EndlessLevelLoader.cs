/*
 * Builds an endless run by chaining level sections. EndlessLevelLoader loads every bundled
 * "levelSPSection" XML level, or only one section to repeat. It links sections picked at random
 * whose start gravity, speed window and height fit the previous section's exit, placing each at an
 * x offset derived from the player's travel time, and then creates the entities. Calls must come
 * in order: initEndlessWithStartLevel, then afterControllerCreation, which adjusts section points
 * and calculates the level; tick tracks passed sections, and player death leads to the end screen
 * and a restart. EndScreen is the end-of-act popup scene; TintPlayerEntity and ChangeSpriteOpacity
 * are triggered entities that tint the player or fade a named sprite.
 */
#pragma warning disable
using System.Windows;
using System.Resources;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


// ----------------------------------------------
// EndlessLevelLoader
// ----------------------------------------------

public class EndlessLevelLoader : LevelLoader
{
/// <summary>
/// Every loaded section, the pool for random picks; in repeat mode calculateLevel swaps this with
/// the transition array and back.
/// </summary>
private NSArray<EndlessSection> _sections;
/// <summary>
/// The same sections keyed by level name, used to resolve mandatory picks and the start and repeat
/// sections; swapped together with _sections.
/// </summary>
private NSDictionary<EndlessSection> _sectionDic;

/// <summary>
/// Sections placed in the current chain, in placement order; the first one is the start section.
/// </summary>
private NSMutableArray<ActiveSection> _activeSections;
/// <summary>
/// Copy of the chain taken after calculation; tick pops its front as the player passes each
/// section's right edge and nulls it once it is empty.
/// </summary>
private NSMutableArray<ActiveSection> _sectionsToRight;

private float _distanceForReload;
/// <summary>
/// Set to int.MaxValue at init and exposed through minDepthUsed.
/// </summary>
private int _minDepthUsed;

private EndlessSection _startSection;
private EndlessSection _repeatSection;
private NSArray<EndlessSection> _transitionSectionsArray;
private NSDictionary<EndlessSection> _transitionSectionsDic;

private NewHighscoreAnimation _newHighscoreAnimation;

/// <summary>
/// Number of sections placed by calculateLevel, the start section included.
/// </summary>
private int _currentSectionIndex;

/// <summary>
/// Queue of section names that selectSectionForY returns in order before any random pick is made.
/// </summary>
private NSMutableArray<string> _mandatoryPicks;

/// <summary>
/// Index into _activeSections at which restartFromCheckpoint respawns the player; -1 means no
/// override, and it is reset to -1 after use.
/// </summary>
private int _sectionStartOverride;
/// <summary>
/// Death counter kept across runs: loaded from the savegame at init and written back on each death.
/// </summary>
private int _numberDeaths;
/// <summary>
/// Sections passed in the current run, advanced by tick.
/// </summary>
private int _currentSection;

public int minDepthUsed { get { return _minDepthUsed; } set { _minDepthUsed = value; } }
public EndlessSection startSection { get { return _startSection; } }
public int currentSectionIndex { get { return _currentSectionIndex; } }

/// <summary>
/// Returns the next mandatory pick while any remain. Otherwise it keeps sections whose start
/// gravity equals gravity, whose minSpeed is below speed and whose maxSpeed is above it (maxSpeed
/// is ignored once a repeat section is set), and whose startY lies more than one tile height past
/// y. It then returns one of them at random, or null if none fit.
/// </summary>
public EndlessSection selectSectionForY(float y, float speed, Gravity gravity)
{
	if (null != _mandatoryPicks)
	{
		// An emptied queue is released and nulled, so later calls go straight to the random pick.
		if (_mandatoryPicks.count()==0)
		{
		_mandatoryPicks.release();
		_mandatoryPicks = null;
		}
		else
		{
        // Retained and autoreleased so the name outlives its removal from the array.
        var picked = _mandatoryPicks.objectAtIndex(0).retain().autorelease();
        _mandatoryPicks.removeObjectAtIndex(0);
        return _sectionDic.objectForKey(picked);
		}
	}

  var theight = Manager.sharedManager().configuration.tileHeight;
  var filteredSections = new NSMutableArray<EndlessSection>().init().autorelease();
  foreach(var section in _sections)
   {
     // Comparisons are strict, so a speed equal to minSpeed excludes a section. Example: gravity
     // value 0, y 100, tile height 32 means startY must exceed 132; for kGravityDown startY must
     // be below 68.
     if (section.startGravity == gravity && section.minSpeed<speed && (section.maxSpeed>speed || (null!=_repeatSection)))
         if (((int)section.startGravity == 0 && section.startY>y+theight) || (section.startGravity == Gravity.kGravityDown && section.startY<y-theight))
         {
           filteredSections.addObject(section);
         }
   }

   if (filteredSections.count()==0) return null;
   // The absolute random value modulo the count gives an index from 0 to count-1.
   var randomIndex = StdC.abs((int)StdC.arc4random()) % filteredSections.count();
   var result = (EndlessSection)filteredSections.objectAtIndex((int)randomIndex);
   return result;
}

/// <summary>
/// Time to cover the vertical distance, (endY-startY)/ySpeed, times xSpeed, plus startX. Example:
/// xSpeed 500, ySpeed 250, startY 100, endY 350 gives 1 s, so startX+500. ySpeed must be non-zero.
/// </summary>
public float calcXOfNextArea(float xSpeed, float ySpeed, float startY, float endY, float startX)
{
   return xSpeed * ((endY - startY) / ySpeed) + startX;
}

public Speed getPlayerStartSpeed(Controller controller)
{
    var player = (Player)controller.players.objectAtIndex(0);
    return player.startSpeed;
}

/// <summary>
/// Chains one section after an exit point: picks a section, derives its start x from vertical
/// travel at the player's base y speed, and snaps that x to the tile grid. It then moves x back by
/// up to three tiles for high speeds, sets the new section's exit speed and appends it to
/// _activeSections. Returns null when no section fits.
/// </summary>
public ActiveSection addSectionWithData(CGPoint outPos, float speedX, Gravity gravity, Controller controller)
{
  ActiveSection newElement = null;
  var startSpeed = getPlayerStartSpeed(controller);
  var accelBaseSpeedX = startSpeed.accel.x;
  var section = selectSectionForY(outPos.y, speedX, gravity);

  if (null==section) return null;

   // Positive for gravity value 0 and negative otherwise. Because the filter puts startY on the
   // matching side of y, the travel time in calcXOfNextArea comes out positive for either gravity.
   var kindaGlobalSpeed = ((int)gravity == 0 ? 1: - 1) * startSpeed.baseSpeed.y;
    var calculatedStartX = calcXOfNextArea(speedX, kindaGlobalSpeed, outPos.y, section.startY, outPos.x);

  var tileWidth = Manager.sharedManager().configuration.tileWidth;
  var iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;
  // Truncates to a multiple of tileWidth. Example: tileWidth 64 and calculated x 1000 give 15*64 =
  // 960.
  var newStartX = (float)(((int)(calculatedStartX / (float)((int)tileWidth))) * tileWidth);

  // Each threshold exceeded moves the start one tile back. Example: speedX 1000 with iPadToLocal 1
  // passes 600 and 950, so 960 becomes 832.
  if (speedX>600f*iPadToLocal)
    newStartX -= tileWidth;
  if (speedX>950f*iPadToLocal)
    newStartX -= tileWidth;
  if (speedX>1350f*iPadToLocal)
    newStartX -= tileWidth;

  newElement = (ActiveSection)new ActiveSection().initSection(section, newStartX, this).autorelease();
  // The speed at the new section's outX, accelerated from the previous exit x and speed with the
  // player's start x acceleration; the next section is placed using this value.
  newElement.outSpeed = Utils.calcSpeedAtX(newElement.outX, outPos.x, speedX, accelBaseSpeedX);  

  _activeSections.addObject(newElement);
  return newElement;
}

/// <summary>
/// Places the start section at offset 0. Its exit speed is the player's base x speed accelerated
/// from the section's entry x to its exit x.
/// </summary>
public ActiveSection addStartSection(Controller controller)
{
  ActiveSection newElement = null;
  var startSpeed = getPlayerStartSpeed(controller);
  var accelBaseSpeedX = startSpeed.accel.x;
  var section = _startSection;
  var startSpeedX = (float)0;
  
  newElement = (ActiveSection)new ActiveSection().initSection(section, startSpeedX, this).autorelease();
  newElement.outSpeed = Utils.calcSpeedAtX(newElement.section.exitPoint.position.x, newElement.section.entryPoint.position.x, startSpeed.baseSpeed.x, accelBaseSpeedX);  

  _activeSections.addObject(newElement);
  return newElement;
}

/// <summary>
/// Builds the previous section's exit point (outX, exit y) and chains a section using its exit
/// speed and end gravity. The ref argument is overwritten with the new section, or with null, which
/// is how calculateLevel advances its cursor.
/// </summary>
public ActiveSection addSectionAfter(ref ActiveSection previousSectionPtr, Controller controller)
{
  var previousSection = previousSectionPtr;
  var outPt = new CGPoint(previousSection.outX, previousSection.section.exitPoint.position.y);
  var newElement = addSectionWithData(outPt, previousSection.outSpeed, previousSection.section.endGravity, controller);
  previousSectionPtr = newElement;
  return newElement;
}

/// <summary>
/// Loads the sections, builds the name lookup, resolves the start section and, in repeat mode,
/// prepares the repeat and transition sections. Returns this even when the base init yields null,
/// leaving the fields unset.
/// </summary>
public virtual object initEndlessWithStartLevel(string startLevel, string sectionToRepeat, float speedFactor)
{
        if ((EndlessLevelLoader) this.initWithNoLevel() != null)
        {
            // Restoring the count lets the 15-death threshold in notifyPlayerDeath span sessions.
            this._numberDeaths = Savegame.sharedSavegame().numEndlessDeaths;
            var sectionsArray = NSMutableArray<EndlessSection>.array();
            var sectionsDic = NSMutableDictionary<EndlessSection>.dictionary();

            var sectionNames = NSMutableArray.array();
            if (null!=sectionToRepeat)
            {
               sectionNames.addObject(sectionToRepeat);
            }
            else
            {
              // Names are stored without extension so they match the keys used by
              // initWithLevelName and objectForKey.
              var paths = NSBundle.mainBundle().pathsForResourcesOfType("xml", "");
              foreach (string path in paths)
              {
                  var pathComponent = path.lastPathComponent();
                  if (pathComponent.hasPrefix("levelSPSection"))
                      sectionNames.addObject(NSString.stringByDeletingPathExtension(pathComponent));
               }
            }

            foreach (string sectionName in sectionNames)
            {
                var section = (EndlessSection)new EndlessSection().initWithLevelName(sectionName).autorelease();
                sectionsArray.addObject(section);
                sectionsDic.setObject(section, sectionName);
                // Entry and exit points are located once per section, right after it is loaded.
                section.findEntryAndExitPoints();
            }

            this._sections = new NSArray<EndlessSection>().initWithArray(sectionsArray);
            this._sectionDic = new NSDictionary<EndlessSection>().initWithDictionary(sectionsDic);

            this._activeSections = new NSMutableArray<ActiveSection>().init();
            this._minDepthUsed = 2147483647;

            // In repeat mode only sectionToRepeat is loaded, so startLevel can only be found if it
            // equals that name.
            this._startSection = _sectionDic.objectForKey(startLevel);

            if (sectionToRepeat != null)
            {
                _repeatSection = _sectionDic.objectForKey(sectionToRepeat);
                // Without a spawn point, one is synthesized at the entry point. Points are shifted
                // by 41*iPadToLocal before reading the entry point and shifted back afterwards.
                // Start speed is lerped from the entry point's min to max speed by speedFactor, so
                // 0 gives min and 1 gives max.
                var spawnPoints = _repeatSection.getEntitiesOfType("SpawnPoint");
                if (spawnPoints.count() == 0)
                {
                    _repeatSection.ajustPoints(41 * Manager.sharedManager().configuration.iPadToLocal);
                    var startSpeedX = Utils.lerp(_repeatSection.entryPoint.minSpeed, _repeatSection.entryPoint.maxSpeed, speedFactor);
                    var parametersDic = NSMutableDictionary.dictionary();
                    parametersDic.setObject(NSNumber.numberWithBool((int)_repeatSection.entryPoint.gravity != 0), "GravityDown");
                    // Stored divided by iPadToLocal, the same unscaled form that
                    // restartFromCheckpoint writes for its spawn point.
                    parametersDic.setObject(NSNumber.numberWithFloat(startSpeedX / Manager.sharedManager().configuration.iPadToLocal), "StartSpeedX");
                    var spawnPointInfo = (EntityInfo)new EntityInfo().initWithPosition(_repeatSection.entryPoint.position, "SpawnPoint", NSDictionary.dictionaryWithDictionary(parametersDic)).autorelease();
                    _repeatSection.entityBlocks.addObject(spawnPointInfo);

                    var startPointX = _repeatSection.entryPoint.position.x;
                    _repeatSection.ajustPoints(-41 * Manager.sharedManager().configuration.iPadToLocal);
                }
                else
                {
                    var startPointX = spawnPoints.objectAtIndex(0).screenPosition.x;
                }

                // transition stuff
                _transitionSectionsArray = new NSArray<EndlessSection>().initWithObjects((EndlessSection)new EndlessSection().initWithLevelName("levelSPTestSection").autorelease());
                // The transition section levelSPTestSection is the only entry in both the array
                // and the dictionary, keyed by its own name; it must hold exactly two entry points
                // and two exit points.
                _transitionSectionsDic = new NSDictionary<EndlessSection>().initWithObjectsAndKeys(_transitionSectionsArray.objectAtIndex(0), _transitionSectionsArray.objectAtIndex(0).name, null);
                var _transitionEntryPoints = NSMutableArray.arrayWithCapacity(2);
                // Collects the first entry point whose gravity differs from the repeat section's
                // exit gravity. The exit loop below adds, to the same list, the first exit point
                // whose gravity differs from the repeat section's entry gravity.
                var trasitionEntryPoints = _transitionSectionsArray.objectAtIndex(0).getEntitiesOfType("EndlessSPEntryPoint");
                NSObject.NSAssert(trasitionEntryPoints.count() == 2, "Entry Point count is invalid");
                foreach (var point in trasitionEntryPoints)
                {
                    var t1 = point.parameters.objectForKey("GravityDown");
                    var t2 = t1.boolValue();
                    // A true GravityDown parameter maps to kGravityDown, anything else to
                    // kGravityUp.
                    Gravity t3 = (t2 ? Gravity.kGravityDown : Gravity.kGravityUp);
                    
                    if (t3 != _repeatSection.exitPoint.gravity)
                    {
                        _transitionEntryPoints.addObject(point);
                        break;
                    }
                }

                var _transitionExitPoints = _transitionSectionsArray.objectAtIndex(0).getEntitiesOfType("EndlessSPExitPoint");
                NSObject.NSAssert(_transitionExitPoints.count() == 2, "Exit Point count is invalid");
                foreach (var point in _transitionExitPoints)
                {
                    var t1 = point.parameters.objectForKey("GravityDown");
                    var t2 = t1.boolValue();
                    Gravity t3 = (t2 ? Gravity.kGravityDown : Gravity.kGravityUp);

                    if (t3 != _repeatSection.entryPoint.gravity)
                    {
                        _transitionEntryPoints.addObject(point);
                        break;
                    }
                }

                // remove my point from the transition section
                var temp = NSMutableArray<EntityInfo>.arrayWithArray(_transitionSectionsArray.objectAtIndex(0).entityBlocks);
                // Removing the collected points and recomputing entry and exit leaves, when the
                // two points of each kind have opposite gravity, an entry that matches the repeat
                // exit and an exit that matches the repeat entry.
                foreach (EntityInfo p in _transitionEntryPoints)
                {
                    temp.removeObject(p);
                }
                _transitionSectionsArray.objectAtIndex(0).entityBlocks = temp;
                _transitionSectionsArray.objectAtIndex(0).findEntryAndExitPoints();
                                              
            }
            else
            {
                _repeatSection = null;
            }

            _newHighscoreAnimation = (NewHighscoreAnimation)new NewHighscoreAnimation().init();
            _sectionStartOverride = -1;
        }
    return this;
}

public void tranformCustomSections()
{

}

public override void dealloc()
{
      _sections.release();
      _sectionDic.release();

      _activeSections.release();
      _sectionsToRight.release();
    _transitionSectionsArray.release();
    _transitionSectionsDic.release();

    // preDealloc runs before the release of the animation.
    _newHighscoreAnimation.preDealloc();
      _newHighscoreAnimation.release();

      _mandatoryPicks.release();

      base.dealloc();
}


/// <summary>
/// Rebuilds the chain: places the start section, then appends sections while the last one's exit
/// speed is below 2000*iPadToLocal, stopping early when none fits. It adds a cleanup entity per
/// join, a camera setup and, in repeat mode, a pursuit spawner, and then creates all entities.
/// </summary>
public void calculateLevel(Controller controller)
{
// In repeat mode an existing chain is kept, so restarts replay the same layout.
if (_repeatSection!=null && _activeSections.count()>0)
{
  // don't recalculate the sections at start
   return;
}
   _activeSections.removeAllObjects();

   _currentSection = 0;
   _currentSectionIndex = 0;

    //calculate first section
   var newElement = addStartSection(controller);
   var firstSection = newElement;
   _currentSectionIndex++;

   //sections and dic backups
   var allSectionsBackup  = this._sections;
   var allDicBackup = this._sectionDic;

   var minRightPosToAdd = 2000 * Manager.sharedManager().configuration.iPadToLocal;
   while (_activeSections.lastObject().outSpeed < minRightPosToAdd)
   {
        // In repeat mode the pool alternates: right after a repeat section only the transition
        // section can be picked, otherwise the full set, which then holds just the repeat section.
        if (_repeatSection!=null)
        {
            // now change the section array for the trasition section 
            //   only if the element before isnt it
            if (newElement.section == _repeatSection)
            {
                _sections = _transitionSectionsArray;
                _sectionDic = _transitionSectionsDic;
            }
            else
            {
                _sections = allSectionsBackup;
                _sectionDic = allDicBackup;
            }
        }
       var prevElement = newElement;
       newElement = addSectionAfter(ref newElement, controller);

       if (null==newElement) break;

       // add vertical collider cleanup
       var middlePosX = (newElement.sectionStartOffset + prevElement.outX) / 2f;
       var verticalColliderInfo = (EntityInfo)new EntityInfo().initWithPosition(new CGPoint(middlePosX, 0), "EndlessColliderCleanupEntity", null, null).autorelease();
       entityBlocks.addObject(verticalColliderInfo);

       _currentSectionIndex++;
    }

    // must be released
     _sectionsToRight.release();

    // copy up the active sections to the rights    
     _sectionsToRight =  NSMutableArray<ActiveSection>.arrayWithArray(_activeSections).retain();
    // A camera setup is added only if none exists, 512*iPadToLocal to the right of the start
    // section's entry point.
    var camSetupEntities = getEntitiesOfType("CamSetupEntity");
    if (camSetupEntities.count() == 0)
    {
        var camPosition = new CGPoint(firstSection.section.entryPoint.position.x + 512 * Manager.sharedManager().configuration.iPadToLocal, firstSection.section.entryPoint.position.y);
        var camSetupInfo = (EntityInfo)new EntityInfo().initWithPosition(camPosition, "CamSetupEntity", null, NSDictionary.dictionary()).autorelease();
        entityBlocks.addObject(camSetupInfo);
    }

    if (_repeatSection!=null)
    {
        // Repeat mode adds a CallFuncEntity that calls spawnPursuitGuys 200*iPadToLocal past the
        // start entry point.
        var randomPosition = new CGPoint(firstSection.section.entryPoint.position.x + 200 * Manager.sharedManager().configuration.iPadToLocal, firstSection.section.entryPoint.position.y);
        var spawnPursuitEntityInfo = (EntityInfo)new EntityInfo().initWithPosition(randomPosition, "CallFuncEntity", null, NSDictionary.dictionaryWithObject("spawnPursuitGuys", "funcName")).autorelease();
      entityBlocks.addObject(spawnPursuitEntityInfo);
    }

    createEntities();

    // Runs only after createEntities, so every entity exists when afterAllEntitiesAreCreated is
    // called.
    foreach (Entity entity in _entities)
    {
      entity.afterAllEntitiesAreCreated();
    }
}

/// <summary>
/// Shifts every section, including transition sections, by the top of the first player's polygon,
/// then calculates the level; the controller must already hold its players.
/// </summary>
public override void  afterControllerCreation(Controller controller)
{
      var player = (Player)controller.players.objectAtIndex(0);
      foreach (var section in _sections)
      {
        section.ajustPoints(player.polygon.top);
      }

	  if (null!=_transitionSectionsArray)
	  {
		foreach(var section in _transitionSectionsArray)
		  section.ajustPoints(player.polygon.top);
	  }

  calculateLevel(controller);
}

/// <summary>
/// Scales both components by iPadToLocal and negates y for non-zero gravity. Example: (100, 50,
/// gravity 0) with iPadToLocal 2 gives (200, 100).
/// </summary>
public CGPoint makeSpeedVector(float xSpeed, float ySpeed, Gravity gravity)
{
    return new CGPoint(xSpeed * Manager.sharedManager().configuration.iPadToLocal, ((int)gravity == 0 ? ySpeed :  - ySpeed) * Manager.sharedManager().configuration.iPadToLocal);
}

public override void draw()
{
}

/// <summary>
/// Checks only the front of _sectionsToRight, so at most one section is counted per frame; once the
/// list is empty and nulled, tick returns immediately.
/// </summary>
public override void tick(float dt)
{
   if (null==_sectionsToRight) return;
    var nextSectionToMoveOverRight = _sectionsToRight.objectAtIndex(0);
    // The front player's x must be strictly beyond the section's right edge.
    if (null != nextSectionToMoveOverRight && Manager.sharedManager().controller.frontPlayer.position.x > nextSectionToMoveOverRight.sectionRight)
    {
        _sectionsToRight.removeObjectAtIndex(0);
        if (_sectionsToRight.count() == 0)
        {
            _sectionsToRight.release();
            _sectionsToRight = null;
        }
        
        _currentSection++;
        if (null == _sectionsToRight)
        {
        
            var currentSpeed = Manager.sharedManager().controller.frontPlayer.speed.baseSpeed.x / Manager.sharedManager().configuration.iPadToLocal;
            var args = NSMutableDictionary.dictionaryWithCapacity(2);
            args.setObject(NSNumber.numberWithInt(_currentSection - 1), "diedAtSection");
            args.setObject(NSNumber.numberWithInt((int)currentSpeed), "speed");
        }
    }
}

public void showEndlessEndScreen()
{    
    // The score is submitted before the end screen is added to the controller at z 198.
    Manager.sharedManager().controller.endlessScore.submit();
         
        var endScreen = new EndlessEndLevelScreen().init().autorelease() as EndlessEndLevelScreen;
        Manager.sharedManager().controller.addChild(endScreen, 198);
}

/// <summary>
/// Every death bumps the saved counter. At 15 the counter resets to 0 and a review request is
/// shown, given the controller and a showEndlessEndScreen selector; otherwise the end screen
/// appears at once.
/// </summary>
public override void notifyPlayerDeath(Player player)
{
   base.notifyPlayerDeath(player);

   _numberDeaths ++;
   if (_numberDeaths>=15)
   {
     Manager.sharedManager().reviewRequest.askForReviewWithTarget(Manager.sharedManager().controller,null, new SEL("showEndlessEndScreen"));
		_numberDeaths = 0;
   }
   else
   {
	showEndlessEndScreen();
   }
   
   Savegame.sharedSavegame().numEndlessDeaths = _numberDeaths;

   // Fading stays blocked until notifyEndlessScreenClosed sets it back to true.
   _canFadeOut = false;

   if (null==_repeatSection)
   {
	  var recordforRestartArgs = NSDictionary.dictionaryWithObject(NSNumber.numberWithInt(_currentSection).stringValue(), "diedAtSection");
   }
}

public void notifyEndlessScreenClosed()
{
  _canFadeOut = true;
}

/// <summary>
/// Repeat mode with a chain delegates to the controller and keeps the layout. Otherwise it respawns
/// the player at the start section's first spawn point, empties the block arrays, builds a new
/// random chain and, if an override is set, moves the spawn to that section's entry. It then resets
/// the controller, score and level state.
/// </summary>
public override void restartFromCheckpoint()
{
    var controller = Manager.sharedManager().controller;
    if (_repeatSection!=null && _activeSections.count()>0)
     {
        controller.restartEndlessCustomSection();
        base.restartFromCheckpoint();
        return;
     }

    var player = Manager.sharedManager().controller.frontPlayer;
    // Sounds are off only around the respawn call and turned back on right after.
    player.allowPlaySounds = false;

    var spawnPoints = _startSection.getEntitiesOfType("SpawnPoint");
    player.restartFromSpawnPoint(spawnPoints.objectAtIndex(0));

    player.allowPlaySounds = true;
    
    _steppedEntities.removeAllObjects();
    // Fresh arrays make calculateLevel start from empty block lists; entityBlocks is where it
    // appends entities.
    collisionInfoBlocks = NSMutableArray<CollisionBlockInfo>.arrayWithCapacity(3000);
    visualBlocks = NSMutableArray<VisualBlock>.arrayWithCapacity(3000);
    frontBlocks = NSMutableArray<VisualBlock>.arrayWithCapacity(200);
    entityBlocks = NSMutableArray<EntityInfo>.arrayWithCapacity(200);

    calculateLevel(Manager.sharedManager().controller);

    if (_sectionStartOverride >= 0)
    {
        var activeSection = _activeSections.objectAtIndex(_sectionStartOverride);
        // World position is the section's start offset plus its local entry x.
        var worldPosiont = new CGPoint(activeSection.sectionStartOffset + activeSection.section.entryPoint.position.x, activeSection.section.entryPoint.position.y);
        var newStartSpeedX = Utils.calcSpeedAtX(worldPosiont.x, (player.startingPosition).x  , player.startSpeed.baseSpeed.x, player.startSpeed.accel.x);
        // A computed speed below 1 falls back to the base start speed, so the override never
        // spawns the player nearly at rest.
        if ((float)(newStartSpeedX) < 1f)
        {
            newStartSpeedX = player.startSpeed.baseSpeed.x;
        }

        var parametersDic = NSMutableDictionary.dictionaryWithCapacity(2);
        parametersDic.setObject(NSNumber.numberWithFloat(newStartSpeedX / Manager.sharedManager().configuration.iPadToLocal), "StartSpeedX");
        parametersDic.setObject(NSNumber.numberWithBool((int)activeSection.section.entryPoint.gravity != 0), "GravityDown");

        var info = (EntityInfo)new EntityInfo().initWithPosition(worldPosiont, "SpawnPoint", null, parametersDic).autorelease();
        player.restartFromSpawnPoint(info);
        _sectionStartOverride = -1;
        
    }

    controller.reInitForAnotherLevel();
    base.restartFromCheckpoint();
    controller.endlessScore.reset();
    controller.setLevelState(LevelState.kLevelStateStarting);

}

public void notifyHighscoreReached()
{

    // The animation is added at z 19 only once, while it has no parent, and is restarted on every
    // call.
    if (_newHighscoreAnimation.parent == null)
    {
        Manager.sharedManager().controller.addChild(_newHighscoreAnimation, 19);
    }
    _newHighscoreAnimation.start();
}

// Keeps the names of the sections of the current run (debug: "save run" on the endless end screen).
public void saveLevel()
{
    // Section names are stored in chain order under "sections" in a dictionary at the
    // endlessSavedLevel defaults key, then flushed with synchronize.
    var names = NSMutableArray.array();
    for (int i = 0; i < _activeSections.count(); i++)
    {
        names.addObject(_activeSections.objectAtIndex(i).section.name);
    }
    var level = NSMutableDictionary.dictionary();
    level.setObject(names, "sections");
    NSUserDefaults.standardUserDefaults().setObject(level, "endlessSavedLevel");
    NSUserDefaults.standardUserDefaults().synchronize();
}

}

// ----------------------------------------------
// EndScreen
// ----------------------------------------------

public class EndScreen : CCScene
{
#region UI Stuff
    /// <summary>
    /// These English strings double as keys for NSLocalizedString.
    /// </summary>
    private const string END_SCREEN_CONGRATS = "Congratulations!";
    private const string END_SCREEN_NEW_CHAPTER = "New chapter Unlocked!";
    private const string END_SCREEN_CHAPTER_UNLOCKED = "Play the next chapter?";
    private const string END_SCREEN_TEXT = "Your score was:";
    private CCMenu _menu;
    private CCBitmapFontAtlas _scoreText;
    private CCBitmapFontAtlas _scoreTextHL;
    /// <summary>
    /// Button handlers ignore taps until the pop-in animation finishes and fadeInComplete sets
    /// this.
    /// </summary>
    private bool _acceptInput;
    /// <summary>
    /// Act 1 shows a rate button, other acts a next-chapter button; goToNextChapter loads act
    /// _currentAct+1.
    /// </summary>
    private int _currentAct;

    /// <summary>
    /// Read from the configuration on each access.
    /// </summary>
    static float IPADTOLOCAL {
        get { return Manager.sharedManager().configuration.iPadToLocal;}
    }


    /// <summary>
    /// Centers a framed sprite horizontally at pos.y, anchored top-center at z 0 with tag 3, and
    /// ignores pos.x. requestSize rounds the requested size to the closest size the frame allows,
    /// and that size is returned.
    /// </summary>
    public CGSize createFrame (CGPoint pos, CGSize size)
    {
        var winSize = CCDirector.sharedDirector().winSize();
        var posP = new CGPoint((int)winSize.width * 0.5f, (int)pos.y );

        FramedSprite framedSprite = null;

        framedSprite = FramedSpriteCache.framedSpriteWithName("FramedSprite1Desc");

        this.addChild(framedSprite, 0, 3);
        framedSprite.anchorPoint = new CGPoint(0.5f, 1);
        var realSize = framedSprite.requestSize(size, kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
        framedSprite.position = posP;

        return realSize;
    }


    /// <summary>
    /// Type 1 makes a rate button, type 2 a next-chapter button and any other value a menu button.
    /// The label is offset left by 8% of the width and down by 35% of the height. The menu item
    /// must join _menu to receive taps.
    /// </summary>
    public void createButton (CGPoint pos, CGSize size, int type)
    {        SEL selector = new SEL("backToMenuClick");

        string labl = NSObject.NSLocalizedString("MENU", "End score scene");

        if (type == 1)
        {            selector = new SEL("goToRateClick");            labl = NSObject.NSLocalizedString("RATE NOW", "End score scene");
        }        else if (type == 2)
        {            selector = new SEL("goToNextChapter");            labl = NSObject.NSLocalizedString("Play it", "End score scene");
        }        var button = FramedSpriteButton.framedSpriteButton("FramedSpriteButton1Desc", "FramedSpriteButton1_ONDesc", this, selector);
        button.position = new CGPoint((int)pos.x, (int)pos.y);
        button.contentSize = size;
        this.addChild(button, 2);

        float fontSize = 30 * IPADTOLOCAL;
        var label = CCLabel.labelWithString(labl, new CGSize(button.contentSize.width, fontSize), CCTextAlignment.kCCTextAlignmentLeft, "defaultFont", fontSize);
        button.setText(label, new CGPoint(-button.contentSize.width * 0.08f, -button.contentSize.height * 0.35f));
        _menu.addChild(button.menuItem);
    }

    public void createText (string text, CGPoint pos)
    {        float fontSize = 30 * IPADTOLOCAL;        var label = CCLabel.labelWithString(text, "defaultFont", fontSize);
        label.position = pos;
        this.addChild(label, 1);
    }

    /// <summary>
    /// The highlight copy fades in over 0.2 s and out over 0.8 s, then hideHighlight makes it
    /// invisible.
    /// </summary>
    public void showHighlight ()
    {
        CCInstantAction callback = CCCallFuncN.actionWithTarget(this, new SEL("hideHighlight"));
        CCFiniteTimeAction fadeIn = CCFadeIn.actionWithDuration(0.2f);
        CCSequence seq = CCSequence.actions(fadeIn, CCFadeOut.actionWithDuration(0.8f), callback, null);
        _scoreTextHL.runAction(seq);
    }

    public void hideHighlight ()
    {
        _scoreTextHL.visible = false;
    }

    /// <summary>
    /// Draws the score at checkpoint start twice at the same spot; the highlight font copy starts
    /// at opacity 0 above the plain one.
    /// </summary>
    public void createScoreAtPos (CGPoint pos)
    {
        string score = NSString.stringWithFormat("%d", (int)Manager.sharedManager().controller.score.scoreAtCheckpointStart);

        var fntFile = Manager.sharedManager().bundle.pathForResource("scoreFont", "fnt");
        
        _scoreText = (CCBitmapFontAtlas)new CCBitmapFontAtlas().initWithString(score, fntFile);
        _scoreText.position = pos;
        _scoreText.color = new ccColor3B(255, 255, 255);
        this.addChild(_scoreText, 2);

        fntFile = Manager.sharedManager().bundle.pathForResource("scoreFontHL", "fnt");
        
        _scoreTextHL = (CCBitmapFontAtlas)new CCBitmapFontAtlas().initWithString(score, fntFile);
        _scoreTextHL.position = pos;
        _scoreTextHL.color = new ccColor3B(255, 255, 255);
        _scoreTextHL.opacity = 0;
        this.addChild(_scoreTextHL, 2);
    }
#endregion
    /// <summary>
    /// Builds the popup: input menu, frame, two buttons, act-dependent heading, score caption and
    /// score. It then starts at scale 0 with input off until the pop-in animation completes.
    /// </summary>
    public virtual object initWithAct(int actNumber)
    {       if (init() != null)
        {            _currentAct = actNumber;
            var winSize = CCDirector.sharedDirector().winSize();
            _menu = CCMenu.menuWithItems(null, new object[]{});

            this.addChild(_menu, 10);
            // A window-sized AbsorbMenuItem at z 1000 in the menu, with its area not drawn.
            CallbackButtonMenuItem blockingMenuItem = (AbsorbMenuItem)new AbsorbMenuItem().init();
            _menu.addChild(blockingMenuItem, 1000);
            blockingMenuItem.setRect(CGPoint.Zero, winSize);
            blockingMenuItem.drawArea = false;

            float iPadToLocal = IPADTOLOCAL;  

            float overWidth = (float)20 * iPadToLocal;

            // German, Spanish and French widen the frame by 120 instead of 20 per side, and the
            // left button moves left by the same amount. Example with iPadToLocal 1: frame width
            // 675.6 normally, 875.6 for these languages.
            if ((NSBundle.CurrentLanguage == "de")
                || (NSBundle.CurrentLanguage == "es")
                || (NSBundle.CurrentLanguage == "fr")
                )
            {
               overWidth = (float)120 * iPadToLocal;
            }


            float extraxPosition = 30f;

             bool over = false;
            if (_currentAct == 1)
            {
                over = true;
            }


            this.createFrame(new CGPoint(501.75f * iPadToLocal, 475 * iPadToLocal), new CGSize(635.6f * iPadToLocal + 2 * overWidth, 387.95f * iPadToLocal));

            this.createButton(new CGPoint(365 * iPadToLocal + extraxPosition - overWidth, 203.05f * iPadToLocal), new CGSize(282.95f * iPadToLocal, 65 * iPadToLocal), 0);

            if (over)
            {
                this.createButton(new CGPoint(665 * iPadToLocal + extraxPosition, 203.05f * iPadToLocal), new CGSize(282.95f * iPadToLocal, 65 * iPadToLocal), 1);
                this.createText(NSObject.NSLocalizedString(END_SCREEN_CONGRATS, "End score scene"), new CGPoint(510 * iPadToLocal + extraxPosition, 400.05f * iPadToLocal));            
            }
            else
            {
                this.createButton(new CGPoint(665 * iPadToLocal + extraxPosition, 203.05f * iPadToLocal), new CGSize(282.95f * iPadToLocal, 65 * iPadToLocal), 2);
                // "Play the next chapter?" shows when the chapter-two product quantity is 1 or act
                // 1 has a checkpoint above -1; otherwise "New chapter Unlocked!".
                var act1Info = Savegame.sharedSavegame().getActInfoForActNumber(1);                if (StoreManager.sharedStoreManager().productQuantity("com.norronor.gravityguywp7.chapter2") == 1                    || act1Info.currentCheckpoint > -1)
                {
                   this.createText(NSObject.NSLocalizedString(END_SCREEN_CHAPTER_UNLOCKED, "End score scene"), new CGPoint(510 * iPadToLocal + extraxPosition, 400.05f * iPadToLocal));                }
                else
                {
                    this.createText(NSObject.NSLocalizedString(END_SCREEN_NEW_CHAPTER, "End score scene"), new CGPoint(510 * iPadToLocal + extraxPosition, 400.05f * iPadToLocal));
                }
            }
           
            this.createText(NSObject.NSLocalizedString(END_SCREEN_TEXT, "End score scene"), new CGPoint(510 * iPadToLocal + extraxPosition, 360.05f * iPadToLocal));
            this.createScoreAtPos(new CGPoint(510 * iPadToLocal + extraxPosition, 300.05f * iPadToLocal));

            Utils.addPopupInAnimation(this, CCCallFunc.actionWithTarget(this, new SEL("fadeInComplete")));

            this.scale = 0.0f;
            _acceptInput = false;
        }
        return this;
    }

    public override void dealloc()
    {        base.dealloc();
        _scoreText.release();
        _scoreTextHL.release();
    }

    public void fadeInComplete ()
    {        _acceptInput = true;
        showHighlight();    }

    /// <summary>
    /// Like the other handlers, it plays a click and notifies story end before leaving, once input
    /// is accepted.
    /// </summary>
    public void backToMenuClick (CCMenuItem item)
    {        if (_acceptInput)
        {
            SoundManager.sharedManager().playSound("gs_click.mp3");
            Manager.sharedManager().controller.score.notifyStoryEnd();
            Manager.sharedManager().returnToMenuAndAskForReview();
        }
    }

    public void goToRateClick (CCMenuItem item)
    {        if (_acceptInput)
        {
            SoundManager.sharedManager().playSound("gs_click.mp3");
            Manager.sharedManager().controller.score.notifyStoryEnd();
            Manager.sharedManager().returnToMenu();
            Manager.sharedManager().reviewRequest.reviewTheGame();        }    }

public void goToNextChapter (CCMenuItem item)
{    if (_acceptInput)
    {        SoundManager.sharedManager().playSound("gs_click.mp3");
        Manager.sharedManager().controller.score.notifyStoryEnd();

        // The next act number is cast to the level loader id.
        Manager.sharedManager().initSinglePlayerLevelWithAct((ActLevelLoaderId)(_currentAct+1));
    }
}

public void dummySelector()
{

}

}

// ----------------------------------------------
// TintPlayerEntity
// ----------------------------------------------

public class TintPlayerEntity : XTriggeredEntity
{
    private float _duration;
    private bool _fadeToBlack;

    public bool fadeToBlack { get { return _fadeToBlack; } }
    
    /// <summary>
    /// Reads tintDuration and fadeToBlack from the entity's parameters; trigger tints the first
    /// player with them.
    /// </summary>
    public override object initWithEntityInfo (EntityInfo entity)
    {
        if (base.initWithEntityInfo(entity) != null)
        {
            _duration = entity.parameters.objectForKey("tintDuration").floatValue();
            _fadeToBlack = entity.parameters.objectForKey("fadeToBlack").boolValue();
        }
        return this;
    }

    /// <summary>
    /// kPlayerTrigger makes the player the trigger source.
    /// </summary>
    public override XTriggerType getTriggerType ()
    {   
        return XTriggerType.kPlayerTrigger;
    }

    public override void trigger ()
    {
        Player player = Manager.sharedManager().controller.players.objectAtIndex(0);
        player.tintWithDuration(_duration, _fadeToBlack);
    }

}

// ----------------------------------------------
// ChangeSpriteOpacity
// ----------------------------------------------

public class ChangeSpriteOpacity : XTriggeredEntity
{
    private string _spriteName;
    private float _time;
    private bool _isFadeout;
    public string spriteName { get { return _spriteName; } }
    public bool isFadeOut { get { return _isFadeout; } }
    /// <summary>
    /// Reads the sprite name, fade time and fadeout flag from the entity's parameters.
    /// </summary>
    public override object initWithEntityInfo (EntityInfo entity)
    {
        if (base.initWithEntityInfo(entity) != null)
        {
            _spriteName = (string)entity.parameters.objectForKey("sprite");
            _time =  entity.parameters.objectForKey("time").floatValue();
            _isFadeout = entity.parameters.objectForKey("fadeout").boolValue();
        }
        return this;
    }

    /// <summary>
    /// Does nothing if no sprite has that name. Under 0.01 s it sets visibility at once at full
    /// opacity; otherwise it fades out, or fades in from opacity 0 after making the sprite visible,
    /// then calls callback.
    /// </summary>
    public override void trigger ()
    {
        CCSprite spr = Manager.sharedManager().controller.getSpriteByName(_spriteName);
        if (spr == null)
        {
            return;
        }        if (_time < 0.01f)
        {
            spr.visible = !_isFadeout;
            spr.opacity = 255;
            return;
        }
        CCFiniteTimeAction fade = null;
        if (_isFadeout)
        {            fade = CCFadeOut.actionWithDuration(_time);        }
        else
        {
            fade = CCFadeIn.actionWithDuration(_time);
            spr.opacity = 0;
            spr.visible = true;
        }        CCFiniteTimeAction callback = CCCallFuncN.actionWithTarget(this, new SEL("callback"));
        fade = CCSequence.actions(fade, callback, null);
        spr.runAction(fade);
    }

    /// <summary>
    /// Looks the sprite up again by name; after a fade-out it hides it. Opacity is reset to 255
    /// either way, so a later instant show appears fully opaque.
    /// </summary>
    public void callback (CCNode node)
    {
        CCSprite spr = Manager.sharedManager().controller.getSpriteByName(_spriteName);
        if (_isFadeout)
        {
            spr.visible = false;
        }        spr.opacity = 255;
        }
}
