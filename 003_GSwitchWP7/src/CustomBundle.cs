/// <summary>
/// Resolves resource paths in the main bundle by trying the name with the custom suffix first and,
/// if that path is null, the name without it. initWithCustomSufix stores the suffix.
/// processResourceName appends it only when the name does not already end with it: with suffix
/// "_s", "menu" becomes "menu_s" and "menu_s" stays as it is. The two-argument overload always
/// appends the suffix and then adds the type as an extension.
/// </summary>
public class CustomBundle : CCNode
{
	string _customSufix;
	string _documentsFolderPath;
	public string customSufix
	{
		get
		{
			return _customSufix;
		}
		set
		{
			_customSufix = value;
		}
	}
	
	public virtual object initWithCustomSufix(string sufix)
	{
		if (init() != null)
		{
			_customSufix = sufix;
			_documentsFolderPath = null;
		}
		return this;
	}

	public override void dealloc()
	{
		_documentsFolderPath.release();
		base.dealloc();
	}

	public string pathForResource(string name, string ext)
	{
		string nameWithCustomSufix = processResourceName(name);
		string path = NSBundle.mainBundle().pathForResource(nameWithCustomSufix, ext, null);
		if (path == null)
		{
			string debugPath = NSBundle.mainBundle().pathForResource(name, ext, null);
			return debugPath;
		}
		return path;
	}

	public string processResourceName(string name)
	{
		if(NSString.hasSuffix(name, _customSufix)) return name;
		return NSString.stringByAppendingString(name, _customSufix);
	}
	
	public string processResourceName(string name, string type)
	{
		return NSString.stringWithFormat("%@%@.%@", name, _customSufix, type);
	}
};
