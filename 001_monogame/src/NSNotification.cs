/// <summary>
/// Record of a posted notification. The name, sender object and optional user-info dictionary are
/// set once by the constructor and read back through accessor methods.
/// </summary>
public class NSNotification : NSObject
{
    private string _name;
    private object _object;
    private NSDictionary _userInfo;

    public NSNotification(string name, object @object, NSDictionary userInfo)
    {
        _name = name;
        _object = @object;
        _userInfo = userInfo;
    }

    public string name()
    {
        return _name;
    }

    public object @object()
    {
        return _object;
    }

    public NSDictionary userInfo()
    {
        return _userInfo;
    }
}
