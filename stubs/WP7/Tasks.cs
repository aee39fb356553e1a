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
		// How often the review page was asked for (there is no marketplace to open it in).
		public static int TimesShown;

		public void Show()
		{
			TimesShown++;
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
