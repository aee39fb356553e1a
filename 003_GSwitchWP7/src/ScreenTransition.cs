/*
 * A scene that runs a tiled loading transition between two scenes. invoke() saves the running
 * scene, takes over as the current scene and slides the tiles in. When every tile has arrived,
 * firstStageComplete optionally fades in a progress bar. doLoad then advances the resource state
 * once per frame and grows the bar, and doCall runs the stored invocation to build the next scene.
 * transitionOut reverses the tiles, and secondStageComplete hands control to the new scene. The
 * stage reached is kept in _state, and tick calls whatever method _callback names once all tiles
 * have finished.
 */
using cocos2d;
using CocosDenshion;

	public class ScreenTransition : CCScene
	{
		#region Members
		/// <summary>
		/// Every ScreenTransitionTile built in init. tick steps them, invoke moves them in, and
		/// transitionOut reverses them.
		/// </summary>
		private NSMutableArray _tiles;
		private NSInvocation _invocation;
		private string _resourceState;
		private CCSpriteBatchNode _node;
		private CCScene _oldScene;
		private CCScene _targetScene;
		private SEL _callback;
		private CCSprite _bar;
		private CCSprite _barFrame;
		/// <summary>
		/// The bar's full texture rect, recorded once so the bar can be cropped to a fraction of
		/// its width and then restored.
		/// </summary>
		private CGRect _fullBarRect;
		/// <summary>
		/// Only while this is true, and before any target scene exists, does draw keep rendering
		/// the old scene under the incoming tiles.
		/// </summary>
		private bool _visitOldScene;
		private InputLayer _inputLayer;
		private SceneTransitionState _state;
		private bool _shouldGoBackToTheMenu;

		#endregion
		#region Properties
		public CCSpriteBatchNode batchNode
		{
			get 
			{
				return this._node;
			}
		}
		
		public CCScene oldScene
		{ 
			get
			{
				return this._oldScene;
			}
			}

		public CCScene targetScene
		{
			get
			{
				return this._targetScene;
			}
		}

		public SceneTransitionState state
		{
			get
			{
				return this._state;
			}
		}
		#endregion
		#region Methods
		
		/// <summary>
		/// Builds one tile from the shared frame, sets its resting position to position, and stores
		/// it in _tiles.
		/// </summary>
		public void createTileSprite(CGPoint position, CCSpriteBatchNode node, CCSpriteFrame frame)
		{
			ScreenTransitionTile tile = (ScreenTransitionTile)new ScreenTransitionTile().initWithBatchNode(node, frame.rect);
			tile.setDisplayFrame(frame);
			tile.setFinalPosition(position, node);
			this._tiles.addObject(tile);
		}
		
		public override object init()
		{
			if (base.init() != null) {
				this._tiles = new NSMutableArray().init();
				string name = Manager.sharedManager().bundle.pathForResource("TransitionTile", "png");
				CCSpriteBatchNode node = new CCSpriteBatchNode().initWithFile(name, (uint)34).autorelease();
				this.addChild(node);
				this._node = node;
				// Every layout coordinate below is multiplied by this factor. A tile at 781
				// becomes 390.5 when the factor is 0.5.
				var scale = Manager.sharedManager().configuration.yiPadToLocal;
				CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("TransitionTile.png");
				this._bar = null;
				this._barFrame = null;
				createTileSprite(new CGPoint(997.95f * scale, 753f * scale), node, frame);
				createTileSprite(new CGPoint(781f * scale, 753f * scale), node, frame);
				createTileSprite(new CGPoint(564f * scale, 753f * scale), node, frame);
				createTileSprite(new CGPoint(347f * scale, 753f * scale), node, frame);
				createTileSprite(new CGPoint(130f * scale, 753f * scale), node, frame);
				createTileSprite(new CGPoint(1213.95f * scale, 753f * scale), node, frame);
				createTileSprite(new CGPoint(1104.95f * scale, 568f * scale), node, frame);
				createTileSprite(new CGPoint(888f * scale, 568f * scale), node, frame);
				createTileSprite(new CGPoint(671f * scale, 568f * scale), node, frame);
				createTileSprite(new CGPoint(454f * scale, 568f * scale), node, frame);
				createTileSprite(new CGPoint(237f * scale, 568f * scale), node, frame);
				createTileSprite(new CGPoint(20.05f * scale, 568f * scale), node, frame);
				createTileSprite(new CGPoint(997.95f * scale, 383.05f * scale), node, frame);
				createTileSprite(new CGPoint(781f * scale, 383f * scale), node, frame);
				createTileSprite(new CGPoint(564f * scale, 383.05f * scale), node, frame);
				createTileSprite(new CGPoint(347f * scale, 383.05f * scale), node, frame);
				createTileSprite(new CGPoint(130f * scale, 383.05f * scale), node, frame);
				createTileSprite(new CGPoint(1213.95f * scale, 383.05f * scale), node, frame);
				createTileSprite(new CGPoint(1104.95f * scale, 198.05f * scale), node, frame);
				createTileSprite(new CGPoint(888f * scale, 198.05f * scale), node, frame);
				createTileSprite(new CGPoint(671f * scale, 198.05f * scale), node, frame);
				createTileSprite(new CGPoint(454f * scale, 198.05f * scale), node, frame);
				createTileSprite(new CGPoint(237f * scale, 198.05f * scale), node, frame);
				createTileSprite(new CGPoint(20.05f * scale, 198.05f * scale), node, frame);
				createTileSprite(new CGPoint(996.95f * scale, 12.1f * scale), node, frame);
				createTileSprite(new CGPoint(780f * scale, 12.1f * scale), node, frame);
				createTileSprite(new CGPoint(563f * scale, 12.1f * scale), node, frame);
				createTileSprite(new CGPoint(346f * scale, 12.1f * scale), node, frame);
				createTileSprite(new CGPoint(129f * scale, 12.1f * scale), node, frame);
				createTileSprite(new CGPoint(1212.95f * scale, 12.1f * scale), node, frame);
				createTileSprite(new CGPoint(-85.95f * scale, 753f * scale), node, frame);
				createTileSprite(new CGPoint(-85.95f * scale, 383.05f * scale), node, frame);
				createTileSprite(new CGPoint(-86.95f * scale, 12.1f * scale), node, frame);
				float bOff = 0.0f;
				bOff = 80.0f;
				createTileSprite(new CGPoint(1321.95f * scale, 568f * scale), node, frame);
				createTileSprite(new CGPoint(1321.95f * scale, 198.05f * scale), node, frame);
				frame = Utils.getSpriteFrame("TransitionLoadingBarFrame.png");
				this._barFrame = CCSprite.spriteWithBatchNode(this._node, frame.rect);
				this._barFrame.setDisplayFrame(frame);
				this._barFrame.anchorPoint = new CGPoint(0.0f, 1f);
				this._barFrame.position = new CGPoint((324f + bOff) * scale, 414.15f * scale);
				frame = Utils.getSpriteFrame("TransitionLoadingBar.png");
				this._bar = CCSprite.spriteWithBatchNode(this._node, frame.rect);
				this._bar.setDisplayFrame(frame);
				this._bar.anchorPoint = new CGPoint(0.0f, 1f);
				this._bar.position = new CGPoint((324.1f + bOff) * scale, 414.05f * scale);
				// Both bar sprites are retained because invoke clears the batch node's children
				// and firstStageComplete adds them back later.
				this._bar.retain();
				this._barFrame.retain();
				this._fullBarRect = this._bar.textureRect;
				this._inputLayer = (InputLayer)new InputLayer().init();
				// The input layer reports to this scene, so ccTouchesBegan can pass touches to the
				// target scene.
				this._inputLayer.@delegate = this;
				this.addChild(this._inputLayer, 20);
				this._shouldGoBackToTheMenu = false;
				this._state = SceneTransitionState.kStopped;
			}
			return this;
		}
		
		public override void dealloc()
		{
			this.forceStop();
			this._tiles.release();
			this._invocation.release();
			this._resourceState.release();
			this._bar.release();
			this._barFrame.release();
			this._inputLayer.release();
			base.dealloc();
		}

		/// <summary>
		/// Passes the frame delta to the scene's own tick only when the scene answers that
		/// selector, so a scene without tick is skipped.
		/// </summary>
		public void callTick(CCScene scene, float delta)
		{
			object sc = scene;
			if (ObjectRTTID.respondsToSelector(scene, NSObject.NSSelectorFromString("tick:")))
			{
				ObjectRTTID.performSelector(sc, new SEL("tick"), new object[] {delta});
			}
		}
		
		/// <summary>
		/// Nothing runs while _callback is null. That covers the stretch from firstStageComplete to
		/// transitionOut and the time after the transition ends.
		/// </summary>
		public void tick(float delta)
		{
			if (this._callback != null) {
				bool finished = true;
				foreach (ScreenTransitionTile tile in this._tiles) {
					// The non-short-circuit &= steps every tile each frame, even after one of them
					// reports it has not finished.
					finished &= tile.step(delta);
				}
				if (finished) {
					ObjectRTTID.performSelector(this, this._callback);
				}
				// Once a target scene exists it receives the ticks. Until then the old scene keeps
				// ticking.
				if (this._targetScene != null) {
					this.callTick(this._targetScene, delta);
				} else {
					this.callTick(this._oldScene, delta);
				}
			}
		}
		
		/// <summary>
		/// Reached either after the bar's fade-in action or directly when nothing has to be loaded.
		/// From here doLoad runs every frame.
		/// </summary>
		public void barFadeInComplete()
		{
			NSNotificationCenter.defaultCenter().postNotificationName("MenuTransition", this);
			this.schedule(new SEL("doLoad"));
		}

		
		/// <summary>
		/// Clearing _callback first means the performSelector in tick fires this only once.
		/// </summary>
		public void firstStageComplete()
		{
			this._callback = null;
			this._state = SceneTransitionState.kFirstStageCompleted;
			this._visitOldScene = false;
			ResourceState state = Manager.sharedManager().resourceManager.getState(this._resourceState);
			// The bar is shown only when the named resource state has resources to load. It is
			// added at zero opacity and zero width, then fades in.
			if (state != null && state.resourceCount > 0) {
				CCAction sequence = CCSequence.actions(CCFadeIn.actionWithDuration(0.5f), CCCallFunc.actionWithTarget(this, new SEL("barFadeInComplete")), null);
				this._node.addChild(this._barFrame, 20);
				this._node.addChild(this._bar, 21);
				this._barFrame.runAction(sequence);
				this._bar.runAction(CCFadeIn.actionWithDuration(1.0f));
				this._barFrame.opacity = 0;
				this._bar.opacity = 0;
				CGRect rect = this._fullBarRect;
				rect.size.width = 0.0f;
				this._bar.setTextureRect(rect, this._bar.textureRectRotated);
			} else {
				this.barFadeInComplete();
			}
		}
		
		/// <summary>
		/// Called every frame. While changeState returns false, loading is still going on and the
		/// bar is cropped to resourceNum/resourcesToLoad of its full width. Example: full width 200
		/// with 3 of 12 loaded gives (int)(600)/12 = 50.
		/// </summary>
		public void doLoad()
		{
			ResourceState state = Manager.sharedManager().resourceManager.getState(this._resourceState);
			if (state != null && !Manager.sharedManager().resourceManager.changeState(this._resourceState)) {
				CGRect rect = this._fullBarRect;
				rect.size.width = (int)(rect.size.width * Manager.sharedManager().resourceManager.resourceNum) / Manager.sharedManager().resourceManager.resourcesToLoad;
				this._bar.setTextureRect(rect, this._bar.textureRectRotated);
			} else {
				this._bar.setTextureRect(this._fullBarRect, this._bar.textureRectRotated);
				this.unschedule(new SEL("doLoad"));
				this.schedule(new SEL("doCall"));
			}
		}
		
		/// <summary>
		/// Runs once because it unschedules itself first. The invocation's return value becomes the
		/// target scene.
		/// </summary>
		public void doCall()
		{
			this.unschedule(new SEL("doCall"));
			this._resourceState.release();
			this._invocation.invoke();
			object scene = null;
			this._invocation.getReturnValue(ref scene);
			this._targetScene = (CCScene)scene;
			this._invocation.release();
			this._invocation = null;
			CCTouchDispatcher.sharedDispatcher().setDispatchEvents(true);
			this.schedule(new SEL("transitionOut"));
			// Keeps the time spent loading out of the next frame's delta, so the tiles don't jump
			// when they start moving out.
			CCDirector.sharedDirector().setNextDeltaTimeZero(true);
		}
		
		/// <summary>
		/// A one-shot step: it releases the old scene retained in invoke and plays the tiles in
		/// reverse. Once they all finish, secondStageComplete runs.
		/// </summary>
		public void transitionOut()
		{
			this._state = SceneTransitionState.kSecondStageStarted;
			this._oldScene.release();
			this.unschedule(new SEL("transitionOut"));
			SoundManager.sharedManager().playSound("gs_tiles_out.mp3", false);
			foreach (ScreenTransitionTile tile in this._tiles) {
				tile.playReversed();
			}
			this._callback = new SEL("secondStageComplete");
			// The bar has a parent only when firstStageComplete added it, so a transition that
			// loaded nothing has no bar to fade.
			if (this._barFrame.parent != null) {
				this._barFrame.runAction(CCFadeOut.actionWithDuration(0.5f));
				this._bar.runAction(CCFadeOut.actionWithDuration(0.5f));
			}
		}
		
		public void returnToMenuWhenDone()
		{
			this._shouldGoBackToTheMenu = true;
		}
		
		/// <summary>
		/// Stops ticking, makes the target scene the running scene, and, if requested, schedules a
		/// return to the menu 0.1 seconds later.
		/// </summary>
		public void secondStageComplete()
		{
			this._state = SceneTransitionState.kSecondStageComeplted;
			this._state = SceneTransitionState.kStopped;
			this.unschedule(new SEL("tick"));
			this.unschedule(new SEL("transitionFinished"));
			CCDirector.sharedDirector().replaceScene(this._targetScene);
			NewsProcessor.sharedNewsProcessor().showUrgentMessages();
			if (this._shouldGoBackToTheMenu) {
				this._shouldGoBackToTheMenu = false;
				NSTimer.scheduledTimerWithTimeInterval(0.1f, Manager.sharedManager(), new SEL("initMenuSceneFromDifferentState"), null, false);
			}
		}
		
		public void invoke(NSInvocation invocation)
		{
			this.invoke(invocation, "");
		}
		
		/// <summary>
		/// The entry point. The invocation must return a CCScene, and resourceState names the
		/// resource set that doLoad loads.
		/// </summary>
		public void invoke(NSInvocation invocation, string resourceState)
		{
			this._invocation = invocation.retain();
			this._resourceState = resourceState.retain();
			this._targetScene = null;
			this._oldScene = CCDirector.sharedDirector().runningScene.retain();
			this._visitOldScene = true;
			CCDirector.sharedDirector().replaceScene(this);
			this.schedule(new SEL("tick"));
			this._state = SceneTransitionState.kFirstStageStarted;
			// Touch dispatch stays off until doCall has built the target scene.
			CCTouchDispatcher.sharedDispatcher().setDispatchEvents(false);
			this._node.removeAllChildrenWithCleanup(false);
			// Picks one of three tile directions, 0 to 2. The abs keeps the modulo result from
			// going negative.
			int direction = StdC.abs((int)StdC.arc4random()) % 3;
			SoundManager.sharedManager().playSound("gs_tiles_in.mp3", false);
			foreach (ScreenTransitionTile tile in this._tiles) {
				tile.moveInDiection(direction);
			}
			this._callback = new SEL("firstStageComplete");
		}
		
		/// <summary>
		/// Draws the scene behind the tiles: the target once it exists, otherwise the old scene
		/// during the first stage.
		/// </summary>
		public override void draw()
		{
			if (this._targetScene != null) {
				this._targetScene.visit();
			} else {
				if (this._visitOldScene == true) {
					this._oldScene.visit();
				}
			}
		}
		
		/// <summary>
		/// Removes every selector this class schedules, so the dealloc that follows leaves no
		/// pending callbacks.
		/// </summary>
		public void forceStop()
		{
			this.unschedule(new SEL("tick"));
			this.unschedule(new SEL("transitionFinished"));
			this.unschedule(new SEL("transitionOut"));
			this.unschedule(new SEL("doLoad"));
			this.unschedule(new SEL("doCall"));
		}
		
		/// <summary>
		/// Touches go only to an existing target scene that handles ccTouchesBegan. Before that
		/// they are dropped.
		/// </summary>
		public void ccTouchesBegan(NSSet touches, UIEvent @event)
		{
			if (this._targetScene != null) {
				object scene = this._targetScene;
				if (ObjectRTTID.respondsToSelector(scene, new SEL("ccTouchesBegan"))) {
					ObjectRTTID.performSelector(scene, new SEL("ccTouchesBegan"), new object[] {touches, @event});
				}
			}
		}
		
		#endregion
	}
