/*
 * Builds and plays a four-panel comic-strip cutscene. init builds each panel's square, sprites and
 * animator, and the playSceneN methods later show and animate those sprites with timed action
 * sequences. The panels share parallel lists that this class uses without declaring them: _scenes,
 * _squares, _sceneAnimators, _nameToSprite and _sceneBlacks. Every method finds its panel's
 * entries at position sceneIndex-1, so panel N always means entry N-1. Each play sequence ends by
 * calling the next fadeToSceneN, which hands the panel number to fadeInComicSquare. Panel 4 ends
 * with fadeOutScene4, which animates its cover's opacity and then calls endCutscene.
 */
using cocos2d;
using CocosDenshion;

/// <summary>
/// The panels form a 2x2 layout that follows the order in which setupBlackCovers adds the covers:
/// panel 1 top-left, 2 top-right, 3 bottom-left and 4 bottom-right.
/// </summary>
public class Chapter2Cutscene : ComicStripScene
{
	/// <summary>
	/// Runs the base initializer with the arguments 4 and 1. Only when that returns non-null does
	/// it build the four panels and then call afterSetupStage, so afterSetupStage runs only after
	/// every panel list holds all four entries. this is returned in both cases.
	/// </summary>
	public override object init()
	{
		if( initWithSquareCount(4,1) != null )
		{
			// The call order matters. Each setupSceneN appends to _scenes, _squares and
			// _sceneAnimators, so a different order would put a panel's animator at another index,
			// and playSceneN would then fetch the wrong animations.
			setupScene1();
			setupScene2();
			setupScene3();
			setupScene4();
			afterSetupStage();
		}
		return this;
	}
	/// <summary>
	/// Builds panel 1 from cover 0 and cutscene2scene1.plist. It creates a ComicSquare, loads the
	/// panel's Animator and adds six sprites to the square, registering each one in the panel's
	/// name dictionary. The background and platform are left visible. The trail, moto, light and
	/// star-light sprites start hidden, and playScene1 reveals them later.
	/// </summary>
	public void setupScene1()
	{
		int sceneIndex = 1;
		CCNode scene = CCNode.node();
		_scenes.addObject(scene);
		
		// All four panels load the same "cutscene2" png path for their squares.
		string path = Manager.sharedManager().bundle.pathForResource("cutscene2","png");
		// _nameToSprite must already hold a dictionary at index 0, because this method only fills
		// it. The keys stored here are the exact strings that playScene1 looks up. A key that
		// differs makes that lookup find nothing, and the later runAction on the result fails.
		NSMutableDictionary nameToSprite = (NSMutableDictionary) _nameToSprite.objectAtIndex(sceneIndex-1);
		CCSprite blackCover = (CCSprite)_sceneBlacks.objectAtIndex(sceneIndex-1);
		// The square's rectangle is the cover's position plus its scaleX and scaleY, because the
		// cover is a single frame stretched by scale to the panel size. For cover 0 that gives x =
		// GRID_WIDTH, y = winSize.height - GRID_WIDTH, width 490*IPADTOLOCAL and height
		// 319*IPADTOLOCAL.
		ComicSquare square = ((ComicSquare)new ComicSquare().initWithPath(path,new CGRect(blackCover.position.x,blackCover.position.y,blackCover.scaleX,blackCover.scaleY))).autorelease();
		// The square goes under the panel's own node. That node is added to this layer only at the
		// end of the method, at z 4.
		scene.addChild(square);
		_squares.addObject(square);
		
		
		// Animators
		Animator animator = (Animator)new Animator().initAnimationsFromFile("cutscene2scene1.plist");
		// Animators are appended in panel order, and playScene1 reads this one back with
		// objectAtIndex(0).
		_sceneAnimators.addObject(animator);
		
		// Sprites
		string key = "";
		CCSpriteFrame frame = null;
		ComicSquareSprite sprite = null;
		key = "sc1BG.png";
		frame = Utils.getSpriteFrame("sc1BG.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(14.95f*IPADTOLOCAL,668.00f*IPADTOLOCAL);
		// Anchor (0,1) makes position the sprite's top-left corner. Every sprite here and every
		// cover uses the same top-left convention.
		sprite.anchorPoint = new CGPoint(0,1);
		// All sprites are added at z 0, so they draw in insertion order: the background first and
		// each later sprite on top of it.
		square.addChild(sprite,0);
		
		nameToSprite.setObject(sprite,key);

		key = "sc1platform.png";
		frame = Utils.getSpriteFrame("sc1platform.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(320.95f*IPADTOLOCAL,527.00f*IPADTOLOCAL);
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc1trail.png";
		frame = Utils.getSpriteFrame("sc1trail.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(141.95f*IPADTOLOCAL,459.00f*IPADTOLOCAL);
		// Stays hidden until playScene1 runs its showNode callback after a 2.0833333s delay.
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc1GGmoto.png";
		frame = Utils.getSpriteFrame("sc1GGmoto.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(148.95f*IPADTOLOCAL,462.05f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc1GGlight.png";
		frame = Utils.getSpriteFrame("sc1GGlight.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(287.95f*IPADTOLOCAL,467.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc1starLight.png";
		frame = Utils.getSpriteFrame("sc1starLight.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(167.95f*IPADTOLOCAL,451.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		// At z 4 the panel sits below the covers and grid bars, which setupBlackCovers and
		// setupGrid add at z 5.
		base.addChild(scene, 4);
	}
	
	/// <summary>
	/// Builds panel 2 from cover 1 and cutscene2scene2.plist. All nine sprites start hidden, and
	/// playScene2 shows every one of them at the same moment.
	/// </summary>
	public void setupScene2()
	{
		int sceneIndex = 2;
		CCNode scene = CCNode.node();
		_scenes.addObject(scene);
		
		string path = Manager.sharedManager().bundle.pathForResource("cutscene2","png");
		NSMutableDictionary nameToSprite = (NSMutableDictionary) _nameToSprite.objectAtIndex(sceneIndex-1);
		// Cover 1 is the top-right cover, so this square's x already includes the left column and
		// two grid bars.
		CCSprite blackCover = (CCSprite) _sceneBlacks.objectAtIndex(sceneIndex-1);
		ComicSquare square = ((ComicSquare)new ComicSquare().initWithPath(path,new CGRect(blackCover.position.x,blackCover.position.y,blackCover.scaleX,blackCover.scaleY))).autorelease();
		scene.addChild(square);
		_squares.addObject(square);
		
		// Animators
		Animator animator = (Animator)new Animator().initAnimationsFromFile("cutscene2scene2.plist");
		_sceneAnimators.addObject(animator);
		
		// Sprites
		string key = "";
		CCSpriteFrame frame = null;
		ComicSquareSprite sprite = null;
		bool scale2 = true;
		scale2 = true;
		key = "sc2jetpack.png";
		frame = Utils.getSpriteFrame("sc2jetpack.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(769.10f*IPADTOLOCAL,406.75f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		nameToSprite.setObject(sprite,key);

		key = "sc2armL.png";
		frame = Utils.getSpriteFrame("sc2armL.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(819.30f*IPADTOLOCAL,387.20f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc2upperarm.png";
		frame = Utils.getSpriteFrame("sc2upperarm.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(714.50f*IPADTOLOCAL,408.50f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc2body.png";
		frame = Utils.getSpriteFrame("sc2body.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(767.50f*IPADTOLOCAL,413.85f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc2head.png";
		frame = Utils.getSpriteFrame("sc2head.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(765.90f*IPADTOLOCAL,524.45f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc2detonator.png";
		frame = Utils.getSpriteFrame("sc2detonator.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		// Rotation is in degrees and clockwise in cocos2d. The detonator starts turned about 86
		// degrees, and its animation starts from that pose.
		sprite.rotation = 86.222534f;
		sprite.position = new CGPoint(774.20f*IPADTOLOCAL,360.55f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc2hand.png";
		frame = Utils.getSpriteFrame("sc2hand.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(694.95f*IPADTOLOCAL,388.10f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		// Both clouds use the sc2cloud.png frame but are stored under separate keys, sc2cloud1 and
		// sc2cloud2. This lets playScene2 drive them with different animations and lets only cloud
		// 2 trigger the next panel.
		key = "sc2cloud1.png";
		frame = Utils.getSpriteFrame("sc2cloud.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(937.90f*IPADTOLOCAL,439.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc2cloud2.png";
		frame = Utils.getSpriteFrame("sc2cloud.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		// Cloud 2 shares cloud 1's y of 439.00 but sits at x 623.95 instead of 937.90 (before
		// IPADTOLOCAL).
		sprite.position = new CGPoint(623.95f*IPADTOLOCAL,439.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		base.addChild(scene, 4);
	}
	
	/// <summary>
	/// Builds panel 3 from cover 2 (bottom-left) and cutscene2scene3.plist. The sc3bg background is
	/// left visible, while the bike and both bomb sprites start hidden. Only the background and
	/// bike get realScaleX and realScaleY values; the two bomb sprites are left without them.
	/// </summary>
	public void setupScene3()
	{
		int sceneIndex = 3;
		CCNode scene = CCNode.node();
		_scenes.addObject(scene);
		
		string path = Manager.sharedManager().bundle.pathForResource("cutscene2","png");
		NSMutableDictionary nameToSprite = (NSMutableDictionary)_nameToSprite.objectAtIndex(sceneIndex-1);
		CCSprite blackCover = (CCSprite)_sceneBlacks.objectAtIndex(sceneIndex-1);
		ComicSquare square = ((ComicSquare)new ComicSquare().initWithPath(path,new CGRect(blackCover.position.x,blackCover.position.y,blackCover.scaleX,blackCover.scaleY))).autorelease();
		scene.addChild(square);
		_squares.addObject(square);
		
		
		// Animators
		Animator animator = (Animator)new Animator().initAnimationsFromFile("cutscene2scene3.plist");
		_sceneAnimators.addObject(animator);
		
		// Sprites
		string key = "";
		CCSpriteFrame frame = null;
		ComicSquareSprite sprite = null;
		key = "sc3bg.png";
		frame = Utils.getSpriteFrame("sc3bg.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(310.95f*IPADTOLOCAL,172.05f*IPADTOLOCAL);
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		nameToSprite.setObject(sprite,key);

		key = "sc3bike.png";
		frame = Utils.getSpriteFrame("sc3bike.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(76.95f*IPADTOLOCAL,122.05f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc3bombOff.png";
		frame = Utils.getSpriteFrame("sc3bombOff.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		// The negative x places the bomb left of the square's origin. sc3bombOn sits at the same x
		// and 0.55 higher (120.10 against 119.55 before IPADTOLOCAL).
		sprite.position = new CGPoint(-91.95f*IPADTOLOCAL,119.55f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		nameToSprite.setObject(sprite,key);

		key = "sc3bombOn.png";
		frame = Utils.getSpriteFrame("sc3bombOn.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(-91.95f*IPADTOLOCAL,120.10f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		nameToSprite.setObject(sprite,key);

		base.addChild(scene, 4);
	}
	
	/// <summary>
	/// Builds panel 4 from cover 3 (bottom-right) and cutscene2scene4.plist with fifteen hidden
	/// sprites. Several keys reuse frames from earlier panels: sc4bg shows sc3bg.png, sc4hand shows
	/// sc2hand.png, sc4detonator shows sc2detonator.png and sc4gg shows sc1GGlight.png. The key is
	/// what playScene4 looks up, not the frame name.
	/// </summary>
	public void setupScene4()
	{
		int sceneIndex = 4;
		CCNode scene = CCNode.node();
		_scenes.addObject(scene);
		
		string path = Manager.sharedManager().bundle.pathForResource("cutscene2","png");
		NSMutableDictionary nameToSprite = (NSMutableDictionary)_nameToSprite.objectAtIndex(sceneIndex-1);
		CCSprite blackCover = (CCSprite)_sceneBlacks.objectAtIndex(sceneIndex-1);
		ComicSquare square = ((ComicSquare)new ComicSquare().initWithPath(path,new CGRect(blackCover.position.x,blackCover.position.y,blackCover.scaleX,blackCover.scaleY))).autorelease();
		scene.addChild(square);
		_squares.addObject(square);
		
		// Animators
		Animator animator = (Animator)new Animator().initAnimationsFromFile("cutscene2scene4.plist");
		_sceneAnimators.addObject(animator);
		
		// Sprites
		bool scale2 = true;
		scale2 = true;
		string key = "";
		CCSpriteFrame frame = null;
		ComicSquareSprite sprite = null;
		key = "sc4bg.png";
		// This sprite reuses the panel-3 background frame but is stored under its own sc4bg key,
		// so panel 3 and panel 4 each hold a separate sprite.
		frame = Utils.getSpriteFrame("sc3bg.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(712.95f*IPADTOLOCAL,178.05f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		nameToSprite.setObject(sprite,key);

		key = "sc4hand.png";
		frame = Utils.getSpriteFrame("sc2hand.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = -18.47873f;
		// The negative y places the hand below the square's origin, so its animation presumably
		// moves it into view.
		sprite.position = new CGPoint(738.70f*IPADTOLOCAL,-14.70f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4detonator.png";
		frame = Utils.getSpriteFrame("sc2detonator.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 64.41678f;
		sprite.position = new CGPoint(849.55f*IPADTOLOCAL,-19.20f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4finger.png";
		frame = Utils.getSpriteFrame("sc4finger.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		// flipX mirrors the finger frame horizontally without changing its anchor or position.
		sprite.flipX = true;
		sprite.rotation = 0;
		sprite.position = new CGPoint(747.25f*IPADTOLOCAL,-69.40f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4enemybody.png";
		frame = Utils.getSpriteFrame("sc4enemybody.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(676.95f*IPADTOLOCAL,50.05f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4enemyhead.png";
		frame = Utils.getSpriteFrame("sc4enemyhead.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(678.95f*IPADTOLOCAL,152.05f*IPADTOLOCAL);
		sprite.visible = false;
		if(scale2)
		{
			sprite.realScaleX = 2;
			sprite.realScaleY = 2;
		}
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4gg.png";
		frame = Utils.getSpriteFrame("sc1GGlight.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(750.90f*IPADTOLOCAL,215.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4exp.png";
		frame = Utils.getSpriteFrame("sc4exp.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(843.95f*IPADTOLOCAL,213.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		// The key is all lowercase while the frame name has a capital D. playScene4 looks up the
		// lowercase key, so the two strings cannot be assumed equal.
		key = "sc4yellowdot.png";
		frame = Utils.getSpriteFrame("sc4yellowDot.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(842.95f*IPADTOLOCAL,213.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4smoke5.png";
		frame = Utils.getSpriteFrame("sc4smoke5.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(724.95f*IPADTOLOCAL,352.00f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4smoke1.png";
		frame = Utils.getSpriteFrame("sc4smoke1.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(820.95f*IPADTOLOCAL,246.05f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4smoke2.png";
		frame = Utils.getSpriteFrame("sc4smoke2.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(831.45f*IPADTOLOCAL,318.50f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4smoke3.png";
		frame = Utils.getSpriteFrame("sc4smoke3.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(852.45f*IPADTOLOCAL,269.05f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		key = "sc4smoke4.png";
		frame = Utils.getSpriteFrame("sc4smoke4.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(794.95f*IPADTOLOCAL,234.55f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		// The explosion is added last of all the sprites at z 0, so it draws over every other
		// sprite in the panel.
		key = "sc4explosion.png";
		frame = Utils.getSpriteFrame("sc4explosion.png");
		sprite = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
		sprite.rotation = 0;
		sprite.position = new CGPoint(828.60f*IPADTOLOCAL,237.05f*IPADTOLOCAL);
		sprite.visible = false;
		sprite.realScaleX = 2;
		sprite.realScaleY = 2;
		sprite.anchorPoint = new CGPoint(0,1);
		square.addChild(sprite,0);
		
		
		nameToSprite.setObject(sprite,key);

		base.addChild(scene, 4);
	}
	
	/// <summary>
	/// Starts panel 1 and the cutscene's audio, keeping the handle returned by playSound in
	/// _cutsceneAudio. Each sprite runs its own action, so all sprites advance in parallel from
	/// this call. sc1GGlight starts at 0s, sc1starLight at 1.4166666s, and sc1trail and sc1GGmoto
	/// at 2.0833333s.
	/// </summary>
	public void playScene1()
	{
		int sceneIndex = 1;

		_cutsceneAudio = SoundManager.sharedManager().playSound("gs_cutscene2.mp3");
		
		// The animator and dictionary both come from index 0, which setupScene1 filled. Calling
		// this before init completes would find empty lists.
		Animator animator = (Animator) _sceneAnimators.objectAtIndex(sceneIndex-1);
		NSMutableDictionary nameToSprite = (NSMutableDictionary)_nameToSprite.objectAtIndex(sceneIndex-1);
		
		CCFiniteTimeAction action = null;
		CCSprite sprite = null;
		string key = "";
		key = "sc1BG.png";
		// The background and platform get only the showNode callback. They play no animation and
		// are never hidden again.
		action = CCCallFuncN.actionWithTarget(this,new SEL("showNode"));
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc1platform.png";
		action = CCCallFuncN.actionWithTarget(this,new SEL("showNode"));
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);


		key = "sc1trail.png";
		// This runs a 2.0833333s wait, then showNode, then the sc1trail animation, then hideNode.
		// The trailing null ends the action list passed to actions. CCCallFuncN passes the running
		// sprite to the callback.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.0833333f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc1trail"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc1GGmoto.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(2.0833333f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc1GGmoto"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc1GGlight.png";
		// With no delay, the light appears at once, plays its animation and hides again.
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc1GGlight"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc1starLight.png";
		// Only this sequence moves the cutscene on. After its 1.4166666s delay, the star-light
		// animation, hideNode and a further 1.875s, it calls fadeToScene2. If the animation lasts
		// d seconds, the fade starts 3.2916666 + d seconds after this call. CCCallFunc, unlike
		// CCCallFuncN, passes no node.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.4166666f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc1starLight"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),CCDelayTime.actionWithDuration(1.875f),CCCallFunc.actionWithTarget(this,new SEL("fadeToScene2")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);
	}
	
	/// <summary>
	/// Shows and animates all nine panel-2 sprites at the same moment. None of them is hidden
	/// again, so each stays drawn in its final pose. The hand-off to panel 3 is carried by
	/// sc2cloud2 alone: fadeToScene3 fires when that animation completes, whether or not the other
	/// eight have finished.
	/// </summary>
	public void playScene2()
	{
		int sceneIndex = 2;
		
		Animator animator = (Animator) _sceneAnimators.objectAtIndex(sceneIndex-1);
		NSMutableDictionary nameToSprite = (NSMutableDictionary)_nameToSprite.objectAtIndex(sceneIndex-1);
		
		CCIntervalAction action = null;
		CCSprite sprite = null;
		
		string key = "";
		key = "sc2jetpack.png";
		// Animation names are the sprite keys without ".png", looked up in the animator loaded
		// from cutscene2scene2.plist.
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2jetpack"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2armL.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2armL"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2upperarm.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2upperarm"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2body.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2body"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2head.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2head"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2detonator.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2detonator"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2hand.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2hand"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2cloud1.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2cloud1"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc2cloud2.png";
		// Changing cloud 2's animation length changes when panel 3 begins.
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc2cloud2"),CCCallFunc.actionWithTarget(this,new SEL("fadeToScene3")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);
	}
	
	/// <summary>
	/// Shows the background, bike and both bomb sprites together and animates each one. sc3bombOn's
	/// sequence ends with fadeToScene4, so panel 4 starts when that animation completes.
	/// </summary>
	public void playScene3()
	{
		int sceneIndex = 3;
		
		Animator animator = (Animator) _sceneAnimators.objectAtIndex(sceneIndex-1);
		NSMutableDictionary nameToSprite = (NSMutableDictionary)_nameToSprite.objectAtIndex(sceneIndex-1);
		
		CCIntervalAction action = null;
		CCSprite sprite = null;
		
		string key = "";
		key = "sc3bg.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc3bg"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc3bike.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc3bike"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc3bombOff.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc3bombOff"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc3bombOn.png";
		// This is the only sequence here that continues the cutscene, so the bombOn animation sets
		// the length of panel 3.
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc3bombOn"),CCCallFunc.actionWithTarget(this,new SEL("fadeToScene4")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);
	}
	
	/// <summary>
	/// Runs panel 4's timeline from this call. The background, hand, detonator, finger, enemy body,
	/// enemy head and gg sprites show at 0s. exp, yellowdot and the explosion show at 1.1666666s,
	/// and the five smoke sprites at 1.2083334s. exp, the smokes and the explosion are hidden after
	/// animating, while yellowdot and the 0s group stay drawn.
	/// </summary>
	public void playScene4()
	{
		int sceneIndex = 4;
		
		Animator animator = (Animator) _sceneAnimators.objectAtIndex(sceneIndex-1);
		NSMutableDictionary nameToSprite = (NSMutableDictionary)_nameToSprite.objectAtIndex(sceneIndex-1);
		
		CCIntervalAction action = null;
		CCSprite sprite = null;
		
		string key = "";
		key = "sc4bg.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4bg"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4hand.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4hand"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4detonator.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4detonator"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4finger.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4finger"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4enemybody.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4enemybody"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4enemyhead.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4enemyhead"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4gg.png";
		action = CCSequence.actions(CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4gg"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4exp.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.1666666f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4exp"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4yellowdot.png";
		// Unlike exp, which starts at the same time, yellowdot has no hideNode step and stays on
		// screen after its animation.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.1666666f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4yellowdot"),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4smoke5.png";
		// All five smoke sprites share the 1.2083334s delay, so they appear together slightly
		// after the explosion.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.2083334f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4smoke5"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4smoke1.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.2083334f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4smoke1"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4smoke2.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.2083334f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4smoke2"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4smoke3.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.2083334f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4smoke3"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4smoke4.png";
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.2083334f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4smoke4"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);

		key = "sc4explosion.png";
		// This is the closing sequence. It waits 1.1666666s, shows the explosion, animates it,
		// hides it and waits 2.7916667s more before calling fadeOutScene4. With an explosion
		// animation of d seconds, the fade-out starts 3.9583333 + d seconds after playScene4 is
		// called.
		action = CCSequence.actions(CCDelayTime.actionWithDuration(1.1666666f),CCCallFuncN.actionWithTarget(this,new SEL("showNode")),animator.getAnimationByName("sc4explosion"),CCCallFuncN.actionWithTarget(this,new SEL("hideNode")),CCDelayTime.actionWithDuration(2.7916667f),CCCallFunc.actionWithTarget(this,new SEL("fadeOutScene4")),null);
		sprite = (CCSprite) nameToSprite.objectForKey(key);
		sprite.runAction(action);
	}
	
	/// <summary>
	/// This callback is named by SEL in playScene1's star-light sequence and passes the 1-based
	/// panel number 2 to fadeInComicSquare.
	/// </summary>
	public void fadeToScene2()
	{
		fadeInComicSquare(2);
	}
	
	/// <summary>
	/// This callback is named by SEL at the end of sc2cloud2's sequence in playScene2.
	/// </summary>
	public void fadeToScene3()
	{
		fadeInComicSquare(3);
	}
	
	/// <summary>
	/// This callback is named by SEL at the end of sc3bombOn's sequence in playScene3.
	/// </summary>
	public void fadeToScene4()
	{
		fadeInComicSquare(4);
	}

	/// <summary>
	/// Works on cover 3 (index 4 minus 1), the cover over panel 4. It animates that cover's opacity
	/// from 0 to OPACITY_VALUE over FADE_DURATION and then calls endCutscene, so the cutscene ends
	/// only after the cover reaches OPACITY_VALUE. Because the animation starts from 0, the cover
	/// first drops to 0 whatever opacity it had before.
	/// </summary>
	public void fadeOutScene4()
	{
		int index = 4;
		CCIntervalAction sequence = CCSequence.actions(CCPropertyAction.actionWithDuration(FADE_DURATION,"opacity",0,OPACITY_VALUE),CCCallFunc.actionWithTarget(this,new SEL("endCutscene")),null);
		CCSprite blackCover = (CCSprite)_sceneBlacks.objectAtIndex(index-1);
		blackCover.runAction(sequence);
	}
	
	/// <summary>
	/// Builds the four covers and appends them to _sceneBlacks in the order top-left, top-right,
	/// bottom-left, bottom-right. That order is what maps cover N-1 to panel N. Each cover comes
	/// from one frame that is tinted black, stretched by scale, anchored top-left, and added at z 5
	/// above the panels.
	/// </summary>
	public override void setupBlackCovers()
	{
		ccColor3B sceneColor = new ccColor3B(0, 0, 0);
		byte opacity = OPACITY_VALUE;
		
		
		// Uses the full window height. The 40-unit shift set in setupGrid applies to this layer's
		// position rather than to these coordinates.
		CGSize s = CCDirector.sharedDirector().winSize();
		
		CCSpriteFrame frame = Utils.getSpriteFrame("scene1BGpixel.png");
		CCSprite blackCover = CCSprite.spriteWithSpriteFrame(frame);
		_sceneBlacks.addObject(blackCover);
		
		blackCover.color = sceneColor;
		// Scale serves as the cover's size: 490 by 319 times IPADTOLOCAL. setupSceneN reads these
		// same scale values as its square's width and height.
		blackCover.scaleX = 490.00f*IPADTOLOCAL;
		blackCover.scaleY = 319.00f*IPADTOLOCAL;
		blackCover.anchorPoint = new CGPoint(0,1);
		// The first cover is inset by one grid bar from the left and from the top of the window.
		blackCover.position = new CGPoint(GRID_WIDTH,s.height-GRID_WIDTH);
		blackCover.opacity = opacity;
		base.addChild(blackCover,5);

		blackCover = CCSprite.spriteWithSpriteFrame(frame);
		_sceneBlacks.addObject(blackCover);
		
		blackCover.color = sceneColor;
		blackCover.scaleX = 490.00f*IPADTOLOCAL;
		blackCover.scaleY = 319.00f*IPADTOLOCAL;
		blackCover.anchorPoint = new CGPoint(0,1);
		// Second column: x is one bar, then the first cover's width, then another bar, giving
		// GRID_WIDTH*2 + 490*IPADTOLOCAL. It reads blackCover.scaleX, so scaleX must be set before
		// this line.
		blackCover.position = new CGPoint(GRID_WIDTH*2+blackCover.scaleX,s.height-GRID_WIDTH);
		blackCover.opacity = opacity;
		base.addChild(blackCover,5);

		blackCover = CCSprite.spriteWithSpriteFrame(frame);
		_sceneBlacks.addObject(blackCover);
		blackCover.color = sceneColor;
		blackCover.scaleX = 490.00f*IPADTOLOCAL;
		// Bottom-row covers are 334 tall instead of 319 (times IPADTOLOCAL).
		blackCover.scaleY = 334.00f*IPADTOLOCAL;
		blackCover.anchorPoint = new CGPoint(0,1);
		// The bottom row's top edge is height - GRID_WIDTH - 334*IPADTOLOCAL. The top row ends at
		// height - GRID_WIDTH - 319*IPADTOLOCAL, which leaves a 15*IPADTOLOCAL strip between the
		// rows. The bottom covers reach down to height - GRID_WIDTH - 668*IPADTOLOCAL.
		blackCover.position = new CGPoint(GRID_WIDTH,s.height-GRID_WIDTH-blackCover.scaleY);
		blackCover.opacity = opacity;
		base.addChild(blackCover, 5);
		
		blackCover = CCSprite.spriteWithSpriteFrame(frame);
		_sceneBlacks.addObject(blackCover);
		
		blackCover.color = sceneColor;
		blackCover.scaleX = 490.00f*IPADTOLOCAL;
		blackCover.scaleY = 334.00f*IPADTOLOCAL;
		blackCover.anchorPoint = new CGPoint(0,1);
		// Combines the second-column x from cover 1 with the bottom-row y from cover 2, and again
		// reads its own scale values after setting them.
		blackCover.position = new CGPoint(GRID_WIDTH*2+blackCover.scaleX,s.height-GRID_WIDTH-blackCover.scaleY);
		blackCover.opacity = opacity;
		base.addChild(blackCover,5);
	}
	
	/// <summary>
	/// Draws the black frame as three horizontal and three vertical bars, all stretched from the
	/// same frame and grouped in one node at z 5. It also moves this whole layer 40 units right and
	/// narrows the working width by 80. The frame therefore spans from 40 to winWidth - 40 on
	/// screen.
	/// </summary>
	public override void setupGrid()
	{
		CCNode grids = CCNode.node();
		
		CGSize s = CCDirector.sharedDirector().winSize();
		// This sets the layer's own position, so the covers and panel nodes added to this layer
		// shift 40 units right as well.
		position = new CGPoint(40,0);
		// Only the local width is reduced. The height stays the full window height.
		s.width -= 80;
		ccColor3B sceneColor = new ccColor3B(0, 0, 0);
		
		CCSpriteFrame frame = Utils.getSpriteFrame("scene1BGpixel.png");
		CCSprite grid = CCSprite.spriteWithSpriteFrame(frame);
		grid.color = sceneColor;
		grid.scaleY = GRID_WIDTH;
		grid.scaleX = s.width;
		grid.anchorPoint = new CGPoint(0,1);
		grid.position = new CGPoint(0,s.height);
		grids.addChild(grid);
		
		grid = CCSprite.spriteWithSpriteFrame(frame);
		grid.color = sceneColor;
		grid.scaleY = GRID_WIDTH;
		grid.scaleX = s.width;
		grid.anchorPoint = new CGPoint(0,1);
		// The middle horizontal bar hangs from height minus @global.MID_GRID_BAR_HEIGHT_V2. The @
		// is needed because global is a C# contextual keyword.
		grid.position = new CGPoint(0,s.height-@global.MID_GRID_BAR_HEIGHT_V2);
		grids.addChild(grid);

		grid = CCSprite.spriteWithSpriteFrame(frame);
		grid.color = sceneColor;
		grid.scaleY = GRID_WIDTH;
		grid.scaleX = s.width;
		// The bottom bar is anchored at its bottom-left corner, so it sits on y 0 and grows upward
		// by GRID_WIDTH.
		grid.anchorPoint = new CGPoint(0,0);
		grid.position = new CGPoint(0,0*IPADTOLOCAL);
		grids.addChild(grid);

		grid = CCSprite.spriteWithSpriteFrame(frame);
		grid.color = sceneColor;
		grid.scaleY = s.height;
		grid.scaleX = GRID_WIDTH;
		grid.anchorPoint = new CGPoint(0,1);
		grid.position = new CGPoint(0,s.height);
		grids.addChild(grid);

		grid = CCSprite.spriteWithSpriteFrame(frame);
		grid.color = sceneColor;
		grid.scaleY = s.height;
		grid.scaleX = GRID_WIDTH;
		grid.anchorPoint = new CGPoint(0,1);
		// The middle vertical bar sits at 503*IPADTOLOCAL from the layer's left edge, which
		// separates the two panel columns.
		grid.position = new CGPoint(503.00f*IPADTOLOCAL, s.height);
		grids.addChild(grid);
		
		grid = CCSprite.spriteWithSpriteFrame(frame);
		grid.color = sceneColor;
		grid.scaleY = s.height;
		grid.scaleX = GRID_WIDTH;
		// Anchor (1,1) puts the right bar's right edge at s.width, which is winWidth - 80. After
		// the 40-unit layer shift, that edge lands 40 units from the screen's right side.
		grid.anchorPoint = new CGPoint(1,1);
		grid.position = new CGPoint(s.width,s.height);
		grids.addChild(grid);

		base.addChild(grids, 5);
	}
}
