/// <summary>
/// Ref-counted resource loading driven by plist lists. createResources builds a name-to-Resource
/// table from the resource list, using factoryAlloc to pick a subclass by type. createStates builds
/// named ResourceStates, each listing resource names. loadGlobalState and changeState work
/// incrementally: the first call sets up, each later call loads one resource, and true comes back
/// when done, so callers poll them and can read resourceNum and resourcesToLoad for progress. Both
/// share _isChangingState, _resourceNum and _resourcesToLoad, so only one may be in progress at a
/// time. getResource loads a resource on its first reference, and unloadPrevState unloads it when
/// its count falls to zero.
/// </summary>
public class ResourceInfo : NSObject
{
    string _type;
    public string type { get { return _type; } }
    string _name;
    public string name { get { return _name; } }
    NSDictionary _parameters;
    public NSDictionary parameters { get { return _parameters; } }

    public virtual object initWithType(string type, string name, NSDictionary parameters)
    {
        if (init() != null)
        {
            _type = type;
            _name = name;
            _parameters = new NSDictionary().initWithDictionary(parameters);
        }
        return this;
    }

    public override void dealloc()
    {
        _type.release();
        _name.release();
        _parameters.release();
        base.dealloc();
    }
}

/// <summary>
/// Base resource whose load and unload do nothing. ResourceManager maintains refCount around them.
/// </summary>
public class Resource : NSObject
{
    ResourceInfo _info;
    int _refCount;
    public int refCount { get { return _refCount; } set { _refCount = value;} }
    public string name { get { return _info.name; } }

    /// <summary>
    /// The type string selects the subclass; any other type returns null.
    /// </summary>
    public static Resource factoryAlloc(ResourceInfo res)
    {
        switch (res.type)
        {
            case "FrameResource":
                return (FrameResource)new FrameResource().initWithResourceInfo(res);
            case "LevelResource":
                return (LevelResource)new LevelResource().initWithResourceInfo(res);
            case "SoundResource":
                return (SoundResource)new SoundResource().initWithResourceInfo(res);
            case "HybridResource":
                return (HybridResource)new HybridResource().initWithResourceInfo(res);
        }
        return null;
    }

    /// <summary>
    /// A count of 0 makes the first getResource call load it.
    /// </summary>
    public virtual object initWithResourceInfo(ResourceInfo res)
    {
        if (init() != null)
        {
            _info = res;
            _refCount = 0;
        }
        return this;
    }

    public virtual void dump() { }
    public virtual void load() { }

    public virtual void unload() { }
}

/// <summary>
/// Loads sprite frames from the name's plist into the shared frame cache. unload rereads that plist
/// and removes every key under frames. Textures are freed later by the manager's
/// removeUnusedTextures.
/// </summary>
public class FrameResource : Resource
{
    public override void load()
    {
        string path = Manager.sharedManager().bundle.pathForResource(name, "plist") ;
        CCSpriteFrameCache frameCache = CCSpriteFrameCache.sharedSpriteFrameCache();
        frameCache.addSpriteFramesWithFile(path);
    }

    public override void unload()
    {
        base.unload();
        string path = Manager.sharedManager().bundle.pathForResource(name, "plist");
        NSDictionary dic = NSDictionary.dictionaryWithContentsOfFile(path);
        NSDictionary framesDic = (NSDictionary)dic.objectForKey("frames");

        CCSpriteFrameCache frameCache = CCSpriteFrameCache.sharedSpriteFrameCache() ;
        NSArray keys = framesDic.allKeys();
        foreach (string key in keys)
            frameCache.removeSpriteFrameByName(key);
    }

    public override void dump()
    {
        base.dump();
    }
}

/// <summary>
/// Nothing is loaded; the resource only takes part in state counting.
/// </summary>
public class LevelResource : Resource
{
    public override void load() { }
    public override void unload()
    {
        base.unload();
    }
    public override void dump()
    {
        base.dump();
    }
}

/// <summary>
/// Preloads and unloads a sound effect by its name.
/// </summary>
public class SoundResource : Resource
{
    public override void load()
    {
        SimpleAudioEngine.sharedEngine().preloadEffect(name);
    }
    public override void unload()
    {
        base.unload();
        SimpleAudioEngine.sharedEngine().unloadEffect(name);
    }
    public override void dump()
    {
        base.dump();
    }
    
}

/// <summary>
/// load and unload call Manager methods named by the loadFunc and unloadFunc parameters. An empty
/// name leaves the selector null.
/// </summary>
public class HybridResource : Resource
{
    SEL _loadFunc;
    SEL _unloadFunc;

    public override object initWithResourceInfo(ResourceInfo res)
    {
        if (base.initWithResourceInfo(res) != null)
        {
            string func = (string)res.parameters.objectForKey("loadFunc");
            if (!NSString.isEqualToString(func, ""))
                _loadFunc = NSObject.NSSelectorFromString(func);
            else
                _loadFunc = null;

            func = (string)res.parameters.objectForKey("unloadFunc");
            if (!NSString.isEqualToString(func, ""))
                _unloadFunc = NSObject.NSSelectorFromString(func);
            else
                _unloadFunc = null;
        }
        return this;
    }

    public override void load()
    {
        Manager.sharedManager().performSelector(_loadFunc);
    }

    public override void unload()
    {
        base.unload();

        // With no unload selector configured, nothing extra is called.
        if (_unloadFunc != null)
            Manager.sharedManager().performSelector(_unloadFunc);
    }

    public override void dump()
    {
        base.dump();
    }
}

/// <summary>
/// A named state whose resource names come from its own plist. resources holds the Resource objects
/// as they are loaded.
/// </summary>
public class ResourceState : NSObject
{
    NSArray _resourceList;
    public NSArray resourceList { get { return _resourceList; } }
    NSMutableArray _resources;
    public NSMutableArray resources { get { return _resources; } }
    string _name;
    public string name { get { return _name; } }
    int _resourceCount;
    public int resourceCount { get { return _resourceCount; } }

    static public ResourceState stateWithName(string name)
    {
        ResourceState state = new ResourceState();
        return (ResourceState)state.initWithName(name);
    }

    public virtual object initWithName(string stateName)
    {
        if (init() != null)
        {
            string resName = Manager.sharedManager().bundle.processResourceName(stateName);
            string path = NSBundle.mainBundle().pathForResource(resName, "plist", null);
            _resourceList = new NSArray().initWithContentsOfFile(path);
            _resourceCount = _resourceList.count();
            _resources = new NSMutableArray().initWithCapacity(_resourceCount);
            _name = stateName;
        }
        return this;
    }

    /// <summary>
    /// Linear scan by exact name match over the listed names, whether or not they are loaded.
    /// </summary>
    public bool hasResource(string resourceName)
    {
        foreach(string res in _resourceList)
            if (NSString.isEqualToString(res, resourceName))
                return true;

        return false;
    }
}

public class ResourceManager : NSObject
{
    NSDictionary _resources;
    NSDictionary _states;
    ResourceState _globalState;
    ResourceState _currentState;
    ResourceState _prevState;
    public int resourceNum { get { return _resourceNum; } }
    int _resourceNum;
    public int resourcesToLoad { get { return _resourcesToLoad; } }
    int _resourcesToLoad;
    public ResourceState currentState { get { return _currentState; } }
    public ResourceState globalState { get { return _globalState; } }
    bool _isChangingState;

    /// <summary>
    /// Each entry dictionary needs name and type, and is also passed whole as the parameters, which
    /// is where HybridResource finds its selector names.
    /// </summary>
    public void createResources()
    {
        string path = NSBundle.mainBundle().pathForResource("resourceList", "plist", null);
        NSArray resList = new NSArray().initWithContentsOfFile(path);
        NSMutableDictionary tempDic = NSMutableDictionary.dictionaryWithCapacity(resList.count());

        foreach (NSDictionary dic in resList)
        {
            string resName = (string)dic.objectForKey("name");
            ResourceInfo resInfo = (ResourceInfo)new ResourceInfo().initWithType((string)dic.objectForKey("type"), resName, dic);
            Resource res = Resource.factoryAlloc(resInfo);
            tempDic.setObject(res, resName);
        }

        _resources = new NSDictionary().initWithDictionary(tempDic);
        resList.release();
    }

    /// <summary>
    /// Each state reads its own plist while being created here.
    /// </summary>
    public void createStates()
    {
        string path = NSBundle.mainBundle().pathForResource("stateList", "plist", null);
        NSArray states = new NSArray().initWithContentsOfFile(path);
        NSMutableDictionary tempDic = NSMutableDictionary.dictionaryWithCapacity(states.count());
        foreach (string stateName in states)
        {
            ResourceState state = ResourceState.stateWithName(stateName);
            tempDic.setObject(state, stateName);
        }

        _states = new NSDictionary().initWithDictionary(tempDic);
    }

    public override object init()
    {
        if (base.init() != null)
        {
            _resourcesToLoad = 0;
            _resourceNum = 0;
            _globalState = _currentState = _prevState = null;
            _isChangingState = false;
            createResources();
            createStates();
        }
        return this;
    }

    /// <summary>
    /// Unloads every resource held by the current and global states directly, regardless of
    /// refCount, then purges unused textures.
    /// </summary>
    public override void dealloc()
    {
        //unloading dynamic resources
        NSMutableArray resources = _currentState.resources;
        foreach(Resource res in resources)
            res.unload();
        _currentState.resources.removeAllObjects();

        //unloading static resources
        resources = _globalState.resources;
        foreach(Resource res in resources)
            res.unload();
        _globalState.resources.removeAllObjects();

        CCTextureCache.sharedTextureCache().removeUnusedTextures();

        _states.release();
        _resources.release();
        base.dealloc();
    }

    /// <summary>
    /// Unknown names return null. Example: refCount 0 loads the resource and sets 1; a second call
    /// only raises it to 2.
    /// </summary>
    public Resource getResource(string name)
    {
        Resource res = (Resource)_resources.objectForKey(name);
        if (res != null)
        {
            if (res.refCount == 0)
                res.load();
            res.refCount += 1;
            return res;
        }
        return null;
    }

    /// <summary>
    /// An empty name returns null without a lookup.
    /// </summary>
    public ResourceState getState(string stateName)
    {
        ResourceState state = null;
        if (NSString.isEqualToString(stateName, "") == false)
            state = (ResourceState)_states.objectForKey(stateName);
        return state;
    }

    /// <summary>
    /// Calls dump on every resource; every override shown only calls the empty base.
    /// </summary>
    public void dumpResources()
    {
        NSArray resArray = _resources.allValues();
        foreach(Resource res in resArray)
            res.dump();
    }

    /// <summary>
    /// Decrements each held resource and unloads it only at zero. Example: a resource also held by
    /// the global state goes from 2 to 1 and stays loaded.
    /// </summary>
    public void unloadPrevState()
    {
        NSArray resources = _prevState.resources;
        foreach (Resource res in resources)
        {
            res.refCount -= 1;
            if (res.refCount == 0)
                res.unload();
        }
        _prevState.resources.removeAllObjects();
    }

    /// <summary>
    /// With N global resources, calls 1 to N return false and call N+1 returns true. The first call
    /// only sets up, and each later call loads one resource in list order.
    /// </summary>
    public bool loadGlobalState()
    {
        bool loadFinished = false;
        if (_isChangingState == false)
        {
            _isChangingState = true;
            _globalState = (ResourceState)_states.objectForKey("GlobalState") ;
            _resourcesToLoad = _globalState.resourceCount;
            _resourceNum = 0;
        }
        else
        {
            string resName = (string)_globalState.resourceList.objectAtIndex(_resourceNum) ;
            _globalState.resources.addObject(getResource(resName));

            ++_resourceNum;
            if (_resourceNum >= _resourcesToLoad)
            {
                _isChangingState = false;
                loadFinished = true;
            }
        }
        return loadFinished;
    }

    /// <summary>
    /// An unknown state name returns false and changes nothing. Otherwise the first call switches
    /// states, lets the old scene of a running transition run preDealloc, releases the previous
    /// state's resources and purges unused textures before anything new loads. A state with no
    /// resources finishes in that same call. Later calls load one resource each; unknown names are
    /// skipped but still counted. Example: two resources give false, false, true.
    /// </summary>
    public bool changeState(string stateName)
    {
        bool loadFinished = false;
        if (_isChangingState == false)
        {
            ResourceState state = (ResourceState)_states.objectForKey(stateName);

            if (state != null)
            {
                _isChangingState = true;
                _prevState = _currentState;
                _resourcesToLoad = state.resourceCount;
                _resourceNum = 0;
                _currentState = state;

                CCScene currScene = CCDirector.sharedDirector().runningScene ;
                if (currScene is ScreenTransition)
                {
                    ScreenTransition trans = (ScreenTransition)currScene;
                    NSObject oldScene = trans.oldScene;
                    if (oldScene.respondsToSelector(NSObject.NSSelectorFromString("preDealloc")))
                        oldScene.performSelector(new SEL("preDealloc"));
                }

                //checkout previous resources
                if (_prevState != null)
                {
                    unloadPrevState();
                    _prevState = null;
                    CCTextureCache.sharedTextureCache().removeUnusedTextures();
                }

                if (_resourcesToLoad == 0)
                {
                    loadFinished = true;
                    _isChangingState = false;
                }
            }
        }
        else
        {
            if (_resourcesToLoad > 0)
            {
                string resName = (string)_currentState.resourceList.objectAtIndex(_resourceNum) ;
                    Resource res = getResource(resName);
                    if (res != null)
                        _currentState.resources.addObject(res);
                ++_resourceNum;
            }
            if (_resourceNum == _resourcesToLoad) 
            {
                _isChangingState = false;
                loadFinished = true;
            }
        }
        return loadFinished;
    }

    /// <summary>
    /// Sums the resource counts of the state, plus the global state when useGlobal is set. Example:
    /// global 5 and state 3 give 8. An unknown state returns 0 even when the global count was
    /// added.
    /// </summary>
    public int estimateTotalWorkForState(string stateName, bool useGlobal)
    {
        int total = 0;
        ResourceState state;
        if (useGlobal)
        {
            state = (ResourceState)_states.objectForKey("GlobalState");
            total += state.resourceCount;
        }
        state = (ResourceState)_states.objectForKey(stateName);
        if (state == null)
            return 0;
        total += state.resourceCount;
        return total;
    }

    /// <summary>
    /// Counts only the named state, without the global one.
    /// </summary>
    public int estimateTotalWorkForState(string stateName)
    {
        return estimateTotalWorkForState(stateName, false);
    }
}
