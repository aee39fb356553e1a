/*
 * Keeps Xbox LIVE gamer-services state in static fields shared by every instance. Initialize marks
 * the service enabled and adds a gamer-services component to the game. When the game reports an
 * update-required exception, HandleGameUpdateRequired disables that component and the service and
 * raises a flag. DisplayTitleUpdateMessageIfRequired, called each frame, then shows a Yes/No box
 * once, and its callback opens the marketplace on Yes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Content;

public class XBoxLIVE
{
	private static bool isEnabled = false;
	
	#region Signin

	
	protected enum SigninStatus
	{
		None,
		SigningIn,
		Local,
		LIVE,
		Error,
		UpdateNeeded
	}

	protected static SigninStatus signinStatus = SigninStatus.None;

	#endregion
	
	#region Title Update Message Box
	
	private static GamerServicesComponent gamerServiceInstance;
	
	public static bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
	}
	
	public static bool IsUpdateNeeded
	{
		get
		{
			return (signinStatus == SigninStatus.UpdateNeeded);
		}
	}
	
	internal static void HandleGameUpdateRequired(GameUpdateRequiredException e)
	{
		gamerServiceInstance.Enabled = false;
				
		displayTitleUpdateMessage = true;
				
		signinStatus = SigninStatus.UpdateNeeded;
		isEnabled = false;
	}
	
	protected static bool displayTitleUpdateMessage = false;

	internal static void DisplayTitleUpdateMessageIfRequired()
	{
		// While the Guide is visible the flag stays set, so a later call shows the box instead.
		if (!displayTitleUpdateMessage || Guide.IsVisible)
		{
			return;
		}
		
		// Cleared before showing, so each request opens the box only once.
		displayTitleUpdateMessage = false;
		
		// No comes first and Yes second, so Yes is index 1, which is also the focused button
		// passed below.
		string[] buttons =
		{
			NSObject.NSLocalizedString("No", "Message box button"),
			NSObject.NSLocalizedString("Yes", "Message box button"),
		};
		
		IAsyncResult result = Guide.BeginShowMessageBox(
			NSObject.NSLocalizedString("Title Update Available", "Xbox LIVE Title Update dialog"),
			NSObject.NSLocalizedString("An update is available! This update is required to connect to Xbox LIVE. Update now?", "Xbox LIVE Title Update dialog"),
			buttons,
			1,
			MessageBoxIcon.Alert,
			new AsyncCallback(UpdateDialogGetMBResult),
			null);
	}
	
	protected static void UpdateDialogGetMBResult(IAsyncResult userResult)
	{
		int? response = Guide.EndShowMessageBox(userResult);

		// Null means the box closed with no choice; only index 1 (Yes) passes this test.
		if (response.HasValue && (response.Value > 0))
		{
			// Trial copies open the Guide marketplace; full copies open the application's
			// marketplace detail page.
			if (Guide.IsTrialMode)
			{
				Guide.ShowMarketplace(PlayerIndex.One);
			}
			else
			{
				MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask();
				marketPlaceDetailTask.ContentType = MarketplaceContentType.Applications;
				marketPlaceDetailTask.Show();
			}
		}
	}
	
	public static void DisplayTitleUpdateMessage()
	{
		displayTitleUpdateMessage = true;
	}
	
	#endregion

	#region Initialize

	public void Initialize(Game game)
	{
		isEnabled = true;

		SignedInGamer.SignedIn += GamerSignedInCallback;

		gamerServiceInstance = new GamerServicesComponent(game);
		game.Components.Add(gamerServiceInstance);
	}

	protected void GamerSignedInCallback(object sender, SignedInEventArgs args)
	{
		SignedInGamer signedInGamer = args.Gamer;
	}
	
	#endregion
}
