// Stands in for Microsoft.Phone.Tasks (Windows Phone launchers): there is no phone shell here, so Show() opens nothing; the review task still takes the program out and back.
using System;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Microsoft.Phone.Tasks
{
	public enum MarketplaceContentType
	{
		Applications
	}

	public class WebBrowserTask
	{
		public string URL { get; set; }

		/// <summary>
		/// Opens nothing, unlike Windows Phone, which opens the page in the browser.
		/// </summary>
		public void Show()
		{
		}
	}

	public class MarketplaceReviewTask
	{
		// How often the review page was asked for (there is no marketplace to open it in).
		public static int TimesShown;

		// The phone takes the program out to the review page and back once this call has returned: the game is
		// deactivated and activated, as when its window loses and regains the focus.
		public void Show()
		{
			TimesShown++;
			XnaTaskQueue.RunOnMainThread(() =>
			{
				foreach (string handler in new string[] { "OnDeactivated", "OnActivated" })
					typeof(Game).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(UIApplication._game, new object[] { UIApplication._game, EventArgs.Empty });
			});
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
