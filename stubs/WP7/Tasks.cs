// Stands in for Microsoft.Phone.Tasks (Windows Phone launchers): there is no phone shell here, so Show() opens nothing.
namespace Microsoft.Phone.Tasks
{
	public enum MarketplaceContentType
	{
		Applications
	}

	public class WebBrowserTask
	{
		public string URL { get; set; }

		public void Show()
		{
		}
	}

	public class MarketplaceReviewTask
	{
		public void Show()
		{
		}
	}

	public class MarketplaceDetailTask
	{
		public MarketplaceContentType ContentType { get; set; }

		public void Show()
		{
		}
	}
}
