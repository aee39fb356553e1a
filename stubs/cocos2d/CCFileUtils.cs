// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCFileUtils (resource path resolution)
namespace cocos2d
{
	public static class CCFileUtils
	{
		// Set by the application: maps a relative resource name to its bundle path.
		public static System.Func<string, string> CustomPathFunc;

		public static string fullPathFromRelativePath(string relPath)
		{
			NSObject.NSAssert(relPath != null, "CCFileUtils: Invalid path");
			if (CustomPathFunc != null)
			{
				string path = CustomPathFunc(relPath);
				if (path != null)
				{
					return path;
				}
			}
			return relPath;
		}
	}
}
