/// <summary>
/// Shows a loading screen and drives startup loading one step per scheduled frame. Loading starts
/// at the first setVisible(true): it runs onEnterInvocation once, initializes the resource manager,
/// adds a rotated splash sprite, a frame and a left-anchored bar whose full texture rect is saved,
/// then sets total work from the estimate for "MultiMenuState" and schedules preload. preload
/// repeats each stage until its load call returns true, stepping progress on every call; the final
/// stage unschedules itself, flags the initial load complete and shows the menu. updateProgress
/// crops the bar: 30 of 120 units on a 200-wide bar gives width 50.
/// </summary>
public class Loader : CCScene
{
	CGRect _fullBarRect;
	CCSprite _loadingBar;
	int _totalWork = 0;
	int _workDone = 0;
	
	public NSInvocation onEnterInvocation { get { return _onEnterInvocation; } set { _onEnterInvocation = value; } }
	NSInvocation _onEnterInvocation;
	
	bool _isLoaded = false;
	
	public void stepForward()
	{
		_workDone++;
		updateProgress();
	}
	
	public void updateProgress()
	{
		if(_totalWork == 0) return;
		CGRect newRect = _fullBarRect;
		newRect.size.width = (int)(newRect.size.width * _workDone / _totalWork);
		_loadingBar.setTextureRect(newRect);
	}
	
	enum LoadingStages {
		kLoadGlobalState = 0,
		kLoadMenuState,
		
		kStageCount
	};
	
	public void addToCache(string path)
	{
		CCSpriteFrameCache cache = CCSpriteFrameCache.sharedSpriteFrameCache();
		cache.addSpriteFramesWithFile(path);
	}
	
	int _stage = 0;
	
	public void preload (float dt)
	{
		ResourceManager rMngr = Manager.sharedManager().resourceManager;
		switch (_stage)
		{
			case (int)LoadingStages.kLoadGlobalState:
				stepForward();
				if(rMngr.loadGlobalState()) {
					++_stage;
				}
			break;
			case (int)LoadingStages.kLoadMenuState:
				stepForward();
				if(rMngr.changeState("MultiMenuState")) {
					++_stage;
				}
			break;
			case (int)LoadingStages.kStageCount:
				stepForward();
				unschedule(new SEL("preload"));
				Manager.sharedManager().initialLoadComplete = true;
				Manager.sharedManager().initMenuSceneWithoutTransition();
			break;
		}
	}
	
	public override object init()
	{
		if (base.init() != null)
		{
			_onEnterInvocation = null;
			visible_ = false;
			_isLoaded = false;
		}
		return this;
	}
	
	public override void setVisible (bool vis)
	{
		if (vis && !_isLoaded)
		{
			_isLoaded = true;
			if(_onEnterInvocation != null) {
				_onEnterInvocation.invoke();
			}
			Manager.sharedManager().initResourceManager();
			
			string path = Manager.sharedManager().bundle.pathForResource("Default", "png");
			CCSprite sprite = CCSprite.spriteWithFile(path);
			sprite.rotation = -90;
			sprite.texture.setAliasTexParameters();
			
			CGSize s = CCDirector.sharedDirector().winSize();
			float _iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;
			
			CCSprite loadingFrame = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("loadingframe", "png"));
			loadingFrame.position = new CGPoint(s.width * 0.5f, s.height * 0.5f - 116.6f * _iPadToLocal);
			addChild(loadingFrame, 5);
			
			_loadingBar = CCSprite.spriteWithFile(Manager.sharedManager().bundle.pathForResource("loadingbar", "png"));
			_loadingBar.position = CGPointExtension.ccpSub(loadingFrame.position, CGPointExtension.ccpMult(new CGPoint(_loadingBar.contentSize.width, 0.0f), 0.5f));
			_loadingBar.anchorPoint = new CGPoint(0.0f, 0.5f);
			addChild(_loadingBar, 10);
			_fullBarRect = _loadingBar.textureRect;
			
			_totalWork = 100;
			_workDone = 0;
			updateProgress();
			
			sprite.position = new CGPoint( s.width/2, s.height/2);
			addChild(sprite);
						
			_totalWork = Manager.sharedManager().resourceManager.estimateTotalWorkForState("MultiMenuState", true);
			_stage = 0;
			schedule(new SEL("preload"));
			_onEnterInvocation = null;
		}
		
		base.setVisible(vis);
	}
};
