// Stands in for XNA's Microsoft.Xna.Framework.GamerServices.Guide (Xbox LIVE guide): a trial licence unless a test says otherwise, a marketplace that sells nothing, a sign-in that signs one gamer in, and no message box on screen.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public enum MessageBoxIcon
	{
		Alert
	}

	public static class Guide
	{
		// The licence this stand-in reports: trial, until a test sets it to false.
		public static bool SimulateTrialMode = true;

		public static bool IsTrialMode
		{
			get { return SimulateTrialMode; }
		}

		// No guide overlay is ever shown.
		public static bool IsVisible
		{
			get { return false; }
		}

		// How many times the marketplace was asked for (tests read it).
		public static int MarketplaceShown;

		// Would open the marketplace to buy the full game: nothing is bought, the licence stays as it is.
		public static void ShowMarketplace(PlayerIndex player)
		{
			MarketplaceShown++;
		}

		// Signs the gamer in (once) and raises SignedInGamer.SignedIn.
		public static void ShowSignIn(int paneCount, bool onlineOnly)
		{
			SignedInGamer.SignIn();
		}

		// No one can answer a message box here: it is dismissed at once (EndShowMessageBox returns null).
		public static IAsyncResult BeginShowMessageBox(string title, string text, string[] buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			return CompletedResult.Complete(callback, state, null);
		}

		public static int? EndShowMessageBox(IAsyncResult result)
		{
			return (int?)((CompletedResult)result).Value;
		}
	}
}
