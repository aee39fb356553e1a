/// <summary>
/// Holds the URL string exactly as given; URLWithString does no parsing or validation.
/// </summary>
public class NSURL : NSObject
{
    public string url { get; set; }
    public static NSURL URLWithString(string url)
    {
        return new NSURL { url = url }; 
    }
}
