/*
 * Builds and plays a three-panel comic cutscene with two panels side by side on top and a wide one
 * below. Each setupScene method builds one panel: it creates a ComicSquare, adds sprites to it,
 * records each sprite under its frame file name in that panel's _nameToSprite dictionary, and
 * loads the panel's Animator from a plist. Panels share index i - 1 across _scenes, _squares,
 * _sceneAnimators, _nameToSprite and _sceneBlacks, and the appended lists only line up because
 * setup runs in order 1, 2, 3. Playback is chained by callbacks: panel 1's last animation calls
 * fadeToScene2, and panel 2's calls fadeToScene3. Panel 3's bad-guy sequence calls fadeOutScene3,
 * which fades the third black cover and then calls endCutscene. The setupBlackCovers and setupGrid
 * overrides draw the panel covers and the black frame at z-order 5, above the panel nodes at 4.
 */
namespace GSwitchWP7
{
	using cocos2d;

	public class Chapter1Cutscene : ComicStripScene
	{
		/// <summary>
		/// initWithSquareCount(3, 0) must leave entries 0 to 2 in _nameToSprite and _sceneBlacks,
		/// because the three setup calls read them. afterSetupStage runs only after all three
		/// panels exist, and this is returned even when initialisation yields null.
		/// </summary>
		public override object init()
		{

			if (this.initWithSquareCount(3, 0) != null)
			{
				this.setupScene1();
				this.setupScene2();
				this.setupScene3();
				this.afterSetupStage();
			}
			return this;
		}

		/// <summary>
		/// Builds panel 1. The ComicSquare rectangle copies the first black cover's position and
		/// uses its scaleX and scaleY as width and height, so panel and cover line up. The Animator
		/// is retained because it is kept in _sceneAnimators after this call, and playScene1 reads
		/// it back at index 0.
		/// </summary>
		public void setupScene1()
		{
			CGSize size = CCDirector.sharedDirector().winSize();
			int i = 1;
			CCNode scene = CCNode.node();
			this._scenes.addObject(scene);

			string path = Manager.sharedManager().bundle.pathForResource("cutscene", "png");
			// i - 1 maps the 1-based panel number onto the shared lists, and playScene1 looks its
			// sprites up in this same dictionary.
			NSMutableDictionary dictionary = (NSMutableDictionary)this._nameToSprite.objectAtIndex(i - 1);
			CCSprite black = (CCSprite)this._sceneBlacks.objectAtIndex(i - 1);
			ComicSquare comicSquare = (ComicSquare)new ComicSquare().initWithPath(path, new CGRect(black.position.x, black.position.y, black.scaleX, black.scaleY)).autorelease();
			scene.addChild(comicSquare);
			this._squares.addObject(comicSquare);

			Animator scene1Animator = (Animator)new Animator().initAnimationsFromFile("scene1.plist").retain();
			this._sceneAnimators.addObject(scene1Animator);

			// scene1BGpixel
			string name1 = "scene1BGpixel.png";
			CCSpriteFrame frame = Utils.getSpriteFrame(name1);
			ComicSquareSprite s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			// The background is anchored at its top-left corner and stretched by the full window
			// width and height.
			s.anchorPoint = new CGPoint(0, 1);
			s.scaleX = size.width;
			s.scaleY = size.height;
			s.position = new CGPoint(GRID_WIDTH, GRID_WIDTH);
			comicSquare.addChild(s, 0);
			// Keys are frame file names, so playScene1 must use exactly the same strings or the
			// lookup misses.
			dictionary.setObject(s, name1);

			// scene1GoodGuy
			name1 = "scene1GoodGuy.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			// Character coordinates are authored in iPad units and multiplied by IPADTOLOCAL, so
			// the same numbers serve any local scale.
			s.position = new CGPoint(195.95f * IPADTOLOCAL, 514.0f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene1Jail
			name1 = "scene1Jail.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.position = new CGPoint(276.95f* IPADTOLOCAL, 517.0f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene1BadGuy
			name1 = "scene1BadGuy.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.position = new CGPoint(330.95f * IPADTOLOCAL, 504f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// z-order 4 keeps the panel under the covers and the grid, which are added at 5.
			this.addChild(scene, 4);
		}

		/// <summary>
		/// Builds panel 2 the same way as panel 1, from the second cover and scene2.plist, so its
		/// Animator lands at index 1.
		/// </summary>
		public void setupScene2()
		{
			CGSize size = CCDirector.sharedDirector().winSize();
			int i = 2;
			CCNode scene = CCNode.node();
			this._scenes.addObject(scene);

			string path = Manager.sharedManager().bundle.pathForResource("cutscene", "png");
			NSMutableDictionary dictionary = (NSMutableDictionary)this._nameToSprite.objectAtIndex(i - 1);
			CCSprite black = (CCSprite)this._sceneBlacks.objectAtIndex(i - 1);
			ComicSquare comicSquare = (ComicSquare)new ComicSquare().initWithPath(path, new CGRect(black.position.x, black.position.y, black.scaleX, black.scaleY)).autorelease();
			scene.addChild(comicSquare);
			this._squares.addObject(comicSquare);

			Animator scene1Animator = (Animator)new Animator().initAnimationsFromFile("scene2.plist").retain();
			this._sceneAnimators.addObject(scene1Animator);

			// scene2BGline
			string name1 = "scene2BGline.png";
			CCSpriteFrame frame = Utils.getSpriteFrame(name1);
			ComicSquareSprite s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0, 1);
			// The line spans the cover's height and sits at x = GRID_WIDTH * 2 + black.scaleX - 1.
			// setupBlackCovers puts the second cover at GRID_WIDTH * 2 + scaleX, so the line
			// starts one unit left of it, on the seam with panel 1, and its top is level with the
			// cover's top.
			s.scaleY = black.scaleY;
			s.position = new CGPoint(GRID_WIDTH * 2 + black.scaleX - 1, size.height - GRID_WIDTH);
			// Starts hidden, and playScene2 reveals it through showNode after 0.325 s.
			s.visible = false;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene2ray2
			name1 = "scene2ray2.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			// The ray and shot sprites start at OUTSIDE_SCREEN_POS rather than a panel coordinate
			// until their delayed animations in playScene2 run.
			s.position = OUTSIDE_SCREEN_POS;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene2Shot
			name1 = "scene2Shot.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.position = OUTSIDE_SCREEN_POS;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene2LArm
			name1 = "scene2LArm.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			// The limbs, body and head rotate about their centres. The start angles of -20, 9.2,
			// -13.4 and -17.4 degrees set the opening pose before the scene2guy animations run.
			s.anchorPoint = new CGPoint(0.5f, 0.5f);
			s.rotation = -20f;
			s.position = new CGPoint(716.35f * IPADTOLOCAL, 508.95f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene2Body
			name1 = "scene2Body.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0.5f, 0.5f);
			s.rotation = 9.2f;
			s.position = new CGPoint(664.15f * IPADTOLOCAL, 431.95f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene2Head
			name1 = "scene2Head.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0.5f, 0.5f);
			s.rotation = -13.4f;
			s.position = new CGPoint(651.15f * IPADTOLOCAL, 570.95f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene2RArm
			name1 = "scene2RArm.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0.5f, 0.5f);
			s.rotation = -17.4f;
			s.position = new CGPoint(619.10f * IPADTOLOCAL, 445.1f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			this.addChild(scene, 4);
		}

		/// <summary>
		/// Builds the wide bottom panel from the third cover and scene3.plist. Unlike panel 1, its
		/// background is not stretched.
		/// </summary>
		public void setupScene3()
		{
			CGSize size = CCDirector.sharedDirector().winSize();
			int i = 3;
			CCNode scene = CCNode.node();
			this._scenes.addObject(scene);

			string path = Manager.sharedManager().bundle.pathForResource("cutscene", "png");
			NSMutableDictionary dictionary = (NSMutableDictionary)this._nameToSprite.objectAtIndex(i - 1);
			CCSprite black = (CCSprite)this._sceneBlacks.objectAtIndex(i - 1);
			ComicSquare comicSquare = (ComicSquare)new ComicSquare().initWithPath(path, new CGRect(black.position.x, black.position.y, black.scaleX, black.scaleY)).autorelease();
			scene.addChild(comicSquare);
			this._squares.addObject(comicSquare);

			Animator scene1Animator = (Animator)new Animator().initAnimationsFromFile("scene3.plist").retain();
			this._sceneAnimators.addObject(scene1Animator);

			// scene3BG
			string name1 = "scene3BG.png";
			CCSpriteFrame frame = Utils.getSpriteFrame(name1);
			ComicSquareSprite s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0, 1);
			// The background's top edge sits on the line size.height - MID_GRID_BAR_HEIGHT, where
			// setupGrid puts the top of the middle bar.
			s.position = new CGPoint(GRID_WIDTH, size.height - MID_GRID_BAR_HEIGHT);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3RayLine
			name1 = "scene3RayLine.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0.5f, 0.5f);
			s.realScaleX = 938f;
			// Here y is mirrored as size.height - 483 iPad units, while the other panel 3
			// positions use their iPad y values directly.
			s.position = new CGPoint(539f * IPADTOLOCAL, size.height - 483f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3effects
			name1 = "scene3effects.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0.5f, 0.5f);
			s.realScaleX = 2;
			s.realScaleY = 2;
			s.position = new CGPoint(357.45f * IPADTOLOCAL, 205.35f * IPADTOLOCAL);
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3rocks1
			name1 = "scene3rocks1.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			// Rocks and characters use a left-centre anchor and start at OUTSIDE_SCREEN_POS.
			// playScene3 starts the good-guy parts after 1.625 s and the bad guy after 4.542 s.
			s.anchorPoint = new CGPoint(0, 0.5f);
			s.position = OUTSIDE_SCREEN_POS;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3bodyBadGuy
			name1 = "scene3bodyBadGuy.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0, 0.5f);
			s.position = OUTSIDE_SCREEN_POS;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3leftGoodGuy
			name1 = "scene3leftGoodGuy.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0, 0.5f);
			s.position = OUTSIDE_SCREEN_POS;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3bodyGoodGuy
			name1 = "scene3bodyGoodGuy.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0, 0.5f);
			s.position = OUTSIDE_SCREEN_POS;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3RightGoodGuy
			name1 = "scene3RightGoodGuy.png";
			frame = Utils.getSpriteFrame(name1);
			s = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s.anchorPoint = new CGPoint(0, 0.5f);
			s.position = OUTSIDE_SCREEN_POS;
			comicSquare.addChild(s, 0);
			dictionary.setObject(s, name1);

			// scene3ForegroundA
			name1 = "scene3ForegroundA.png";
			frame = Utils.getSpriteFrame(name1);
			ComicSquareSprite s2 = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s2.anchorPoint = new CGPoint(0, 0);
			// The foreground layers are bottom-anchored relative to size.height -
			// MID_GRID_BAR_HEIGHT - BOTTOM_SQUARE_HEIGHT - GRID_WIDTH. Layer A sits 46 iPad units
			// above that line and layer B one unit above it.
			s2.position = new CGPoint(GRID_WIDTH, size.height - MID_GRID_BAR_HEIGHT - BOTTOM_SQUARE_HEIGHT - GRID_WIDTH + 46f * IPADTOLOCAL);
			comicSquare.addChild(s2, 0);
			dictionary.setObject(s, name1);

			// scene3ForegroundB
			name1 = "scene3ForegroundB.png";
			frame = Utils.getSpriteFrame(name1);
			s2 = (ComicSquareSprite)new ComicSquareSprite().initWithSpriteFrame(frame);
			s2.anchorPoint = new CGPoint(0, 0);
			s2.position = new CGPoint(GRID_WIDTH, size.height - MID_GRID_BAR_HEIGHT - BOTTOM_SQUARE_HEIGHT - GRID_WIDTH + 1f);
			comicSquare.addChild(s2, 0);
			dictionary.setObject(s, name1);

			// Same z-order 4 as the other panels, below covers and grid.
			this.addChild(scene, 4);
		}

		/// <summary>
		/// Runs from the CCCallFunc at the end of panel 1's bad-guy sequence and passes panel
		/// number 2 to fadeInComicSquare.
		/// </summary>
		public void fadeToScene2()
		{
			this.fadeInComicSquare(2);
		}

		/// <summary>
		/// Runs from the end of panel 2's right-arm sequence and passes panel number 3 to
		/// fadeInComicSquare.
		/// </summary>
		public void fadeToScene3()
		{
			this.fadeInComicSquare(3);
		}

		/// <summary>
		/// Tweens the third cover's opacity property between 0 and OPACITY_VALUE over
		/// FADE_DURATION. Because both steps sit in one CCSequence, endCutscene runs only after the
		/// tween finishes.
		/// </summary>
		public void fadeOutScene3()
		{
			int i = 3;
			CCPropertyAction fadeOut = CCPropertyAction.actionWithDuration(FADE_DURATION, "opacity", 0, OPACITY_VALUE);
			// SEL names the target method by string, so renaming endCutscene, fadeToScene2,
			// fadeToScene3, fadeOutScene3, showNode or hideNode breaks these callbacks without a
			// compile error.
			CCIntervalAction actions = CCSequence.actions(fadeOut, CCCallFunc.actionWithTarget(this, new SEL("endCutscene")), null);
			CCSprite black = (CCSprite)this._sceneBlacks.objectAtIndex(i - 1);
			black.runAction(actions);
		}

		/// <summary>
		/// Starts the cutscene audio, keeping its handle in _cutsceneAudio, and starts all three
		/// panel 1 animations at once. Only the bad guy's sequence has a callback, so panel 2 fades
		/// in when that animation ends, however long the other two run.
		/// </summary>
		public void playScene1()
		{
			int sceneLevel = 1;
			Animator scene1Animator = (Animator)this._sceneAnimators.objectAtIndex(sceneLevel - 1);

			this._cutsceneAudio = SoundManager.sharedManager().playSound("gs_cutscene.mp3");
			NSMutableDictionary dictionary = (NSMutableDictionary)this._nameToSprite.objectAtIndex(sceneLevel - 1);

			CCIntervalAction action = null;
			CCSprite s = null;
			string name;
			name = "scene1GoodGuy.png";
			// Animation names in the plist differ from the sprite keys (scene1GGuy against
			// scene1GoodGuy.png), so each must match its own source.
			action = scene1Animator.getAnimationByName("scene1GGuy");
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene1Jail.png";
			action = scene1Animator.getAnimationByName("scene1Jail");
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene1BadGuy.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene1BGuy"), CCCallFunc.actionWithTarget(this, new SEL("fadeToScene2")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);
		}

		/// <summary>
		/// Starts all seven panel 2 actions together and uses delays to stagger them. The divider
		/// line and the shot start at 0.325 s and the ray at 0.525 s, and both ray sprites hide
		/// themselves afterwards. The right arm's sequence alone triggers fadeToScene3.
		/// </summary>
		public void playScene2()
		{
			int sceneLevel = 2;
			Animator scene1Animator = (Animator)this._sceneAnimators.objectAtIndex(sceneLevel - 1);
			NSMutableDictionary dictionary = (NSMutableDictionary)this._nameToSprite.objectAtIndex(sceneLevel - 1);
			CCIntervalAction action = null;
			CCSprite s = null;
			string name;
			name = "scene2BGline.png";
			// CCCallFuncN passes the running sprite to showNode, so one method can reveal any
			// node.
			action = CCSequence.actions(CCDelayTime.actionWithDuration(0.325f), CCCallFuncN.actionWithTarget(this, new SEL("showNode")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene2Shot.png";
			action = CCSequence.actions(CCDelayTime.actionWithDuration(0.325f), scene1Animator.getAnimationByName("scene2ray2"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene2ray2.png";
			action = CCSequence.actions(CCDelayTime.actionWithDuration(0.525f), scene1Animator.getAnimationByName("scene2ray"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene2LArm.png";
			action = scene1Animator.getAnimationByName("scene2guyLArm");
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene2Body.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene2guyBody"), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene2Head.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene2guyHead"), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene2RArm.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene2guyRArm"), CCCallFunc.actionWithTarget(this, new SEL("fadeToScene3")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);
		}

		/// <summary>
		/// Starts every panel 3 action at once. The ray line, effects and rocks play immediately
		/// and hide on completion, the three good-guy parts wait 1.625 s, and the bad guy waits
		/// 4.542 s.
		/// </summary>
		public void playScene3()
		{
			int sceneLevel = 3;
			Animator scene1Animator = (Animator)this._sceneAnimators.objectAtIndex(sceneLevel - 1);
			NSMutableDictionary dictionary = (NSMutableDictionary)this._nameToSprite.objectAtIndex(sceneLevel - 1);
			CCIntervalAction action = null;
			CCSprite s = null;
			string name;
			name = "scene3RayLine.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene3ray"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene3effects.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene3effect"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene3rocks1.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene3rocks1"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene3rocks1.png";
			action = CCSequence.actions(scene1Animator.getAnimationByName("scene3rocks2"), CCCallFuncN.actionWithTarget(this, new SEL("hideNode")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene3leftGoodGuy.png";
			action = CCSequence.actions(CCDelayTime.actionWithDuration(1.625f), scene1Animator.getAnimationByName("scene3goodGuyLeft"), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene3bodyGoodGuy.png";
			action = CCSequence.actions(CCDelayTime.actionWithDuration(1.625f), scene1Animator.getAnimationByName("scene3goodGuyBody"), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene3RightGoodGuy.png";
			action = CCSequence.actions(CCDelayTime.actionWithDuration(1.625f), scene1Animator.getAnimationByName("scene3goodGuyRight"), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);

			name = "scene3bodyBadGuy.png";
			// This sequence alone sets when the cutscene ends. That moment comes 4.542 s plus the
			// length of scene3badGuy, and then FADE_DURATION more in fadeOutScene3 before
			// endCutscene.
			action = CCSequence.actions(CCDelayTime.actionWithDuration(4.542f), scene1Animator.getAnimationByName("scene3badGuy"), CCCallFuncN.actionWithTarget(this, new SEL("fadeOutScene3")), null);
			s = (CCSprite)dictionary.objectForKey(name);
			s.runAction(action);		
		}

		/// <summary>
		/// Creates one cover per panel from the scene1BGpixel frame, tinted black and scaled in
		/// iPad units, each starting at OPACITY_VALUE. They are appended in panel order because
		/// setupScene and fadeOutScene3 fetch cover i at index i - 1.
		/// </summary>
		public override void setupBlackCovers()
		{
			ccColor3B rgb = new ccColor3B(0, 0, 0);
			byte gap = OPACITY_VALUE;
			CGSize size = CCDirector.sharedDirector().winSize();
			CCSpriteFrame frame = Utils.getSpriteFrame("scene1BGpixel.png");
			CCSprite s = CCSprite.spriteWithSpriteFrame(frame);
			this._sceneBlacks.addObject(s);
			s.color = rgb;
			s.scaleX = 489 * IPADTOLOCAL;
			s.scaleY = 317 * IPADTOLOCAL;
			s.anchorPoint = new CGPoint(0, 1);
			s.position = new CGPoint(GRID_WIDTH, size.height - GRID_WIDTH);
			s.opacity = gap;
			this.addChild(s, 5);

			s = CCSprite.spriteWithSpriteFrame(frame);
			this._sceneBlacks.addObject(s);
			s.color = rgb;
			s.scaleX = 489 * IPADTOLOCAL;
			s.scaleY = 317 * IPADTOLOCAL;
			s.anchorPoint = new CGPoint(0, 1);
			// The second cover starts after the first cover's width plus two grid widths: x =
			// GRID_WIDTH + 489 iPad units + GRID_WIDTH, which leaves a GRID_WIDTH gap between the
			// two covers.
			s.position = new CGPoint(GRID_WIDTH * 2 + s.scaleX, size.height - GRID_WIDTH);
			s.opacity = gap;
			this.addChild(s, 5);

			s = CCSprite.spriteWithSpriteFrame(frame);
			this._sceneBlacks.addObject(s);
			s.color = rgb;
			s.scaleX = 995 * IPADTOLOCAL;
			s.scaleY = 337 * IPADTOLOCAL;
			s.anchorPoint = new CGPoint(0, 1);
			// The cover is anchored at its top edge, GRID_WIDTH + scaleY - 1. Reading scale as
			// height, as setupScene does, puts its bottom edge at GRID_WIDTH - 1, one unit inside
			// the bottom bar, which spans 0 to GRID_WIDTH.
			s.position = new CGPoint(GRID_WIDTH, GRID_WIDTH + s.scaleY - 1);
			s.opacity = gap;
			this.addChild(s, 5);
		}

		/// <summary>
		/// Draws the black comic frame from stretched copies of the scene1BGpixel frame, grouped
		/// under one node at z-order 5. It has three horizontal bars (top, middle, bottom) and
		/// three vertical ones (left edge, the divider between panels 1 and 2, right edge).
		/// </summary>
		public override void setupGrid()
		{
			CCNode gridNode = CCNode.node();
			CGSize size = CCDirector.sharedDirector().winSize();
			// Moving the layer shifts every child, panels and covers included. The width is also
			// cut by 80 below, so in an 800-wide window the bars span 720 and appear between x 40
			// and 760.
			this.position = new CGPoint(40f, 0);
			size.width = size.width - 80f;
			ccColor3B rgb = new ccColor3B(0, 0, 0);

			CCSpriteFrame frame = Utils.getSpriteFrame("scene1BGpixel.png");
			CCSprite s = CCSprite.spriteWithSpriteFrame(frame);
			s.color = rgb;
			s.scaleY = GRID_WIDTH;
			s.scaleX = size.width;
			s.anchorPoint = new CGPoint(0, 1);
			s.position = new CGPoint(0, size.height);
			gridNode.addChild(s);

			CCSprite s1 = CCSprite.spriteWithSpriteFrame(frame);
			s1.color = rgb;
			s1.scaleY = GRID_WIDTH;
			s1.scaleX = size.width;
			s1.anchorPoint = new CGPoint(0, 1);
			// The middle bar's top edge is the line that scene3BG hangs from.
			s1.position = new CGPoint(0, size.height - MID_GRID_BAR_HEIGHT);
			gridNode.addChild(s1);

			CCSprite s2 = CCSprite.spriteWithSpriteFrame(frame);
			s2.color = rgb;
			s2.scaleY = GRID_WIDTH;
			s2.scaleX = size.width;
			s2.anchorPoint = new CGPoint(0, 0);
			s2.position = new CGPoint(0, 0 * IPADTOLOCAL);
			gridNode.addChild(s2);

			CCSprite s3 = CCSprite.spriteWithSpriteFrame(frame);
			s3.color = rgb;
			s3.scaleY = size.height;
			s3.scaleX = GRID_WIDTH;
			s3.anchorPoint = new CGPoint(0, 1);
			s3.position = new CGPoint(0, size.height);
			gridNode.addChild(s3);

			var s4 = CCSprite.spriteWithSpriteFrame(frame);
			s4.color = rgb;
			s4.scaleY = 333 * IPADTOLOCAL;
			s4.scaleX = GRID_WIDTH;
			s4.anchorPoint = new CGPoint(0, 1);
			// The divider stands at x 503 iPad units and is 333 iPad units tall from the top, so
			// it separates only the two upper panels.
			s4.position = new CGPoint(503 * IPADTOLOCAL, size.height);
			gridNode.addChild(s4);

			var s5 = CCSprite.spriteWithSpriteFrame(frame);
			s5.color = rgb;
			s5.scaleY = size.height;
			s5.scaleX = GRID_WIDTH;
			// Anchor (1, 1) puts the right bar's right edge on the narrowed width, at the frame's
			// right margin.
			s5.anchorPoint = new CGPoint(1, 1);
			s5.position = new CGPoint(size.width, size.height);
			gridNode.addChild(s5);

			this.addChild(gridNode, 5);
		}
	}
}
