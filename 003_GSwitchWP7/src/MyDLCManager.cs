using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using DLCFramework;

// This class defines game-specific methods and properties; primarily dealing with accessing and saving the list of purchased SKUs.
public class MyDLCManager : DLCManager
{
	public const int AssetIdSlowdown = 1;
	
	public MyDLCManager(Microsoft.Xna.Framework.Game game) : base(game)
	{
	}
	
	// return the filename for the DLC package given the offer Guid
	public override string GetPackageFileNameForOfferId(Guid offer_id)
	{
		// The Guid's default string form plus ".zip".
		return offer_id.ToString() + ".zip";
	}
	
	// this sample only uses a single content manager for all SKUs, so all packages live in the content root
	public override string GetPackageDirectoryForOfferId(Guid offer_id)
	{
		return "Content";
	}

	#region UI methods, not necessarily visible
	// we call this when bringing up UI directed to the user like the marketplace or the trial mode expiry screen, because we need to ensure the device is in portrait mode
	protected override void EnterDLCUI()
	{
		base.EnterDLCUI();
		
		// Game must be a Cocos2DGame, or the cast throws.
		var manager = ((Cocos2DGame)this.Game).GraphicsDeviceManager;
		
		// on Windows Phone, change the orientation and set the backbuffer to be exactly the device size
		manager.SupportedOrientations = DisplayOrientation.Portrait;
		// Orientation is applied first; the back buffer is then forced to 480x800 and the device
		// reset with those parameters.
		manager.ApplyChanges();
		
		manager.GraphicsDevice.PresentationParameters.BackBufferHeight = 800;
		manager.GraphicsDevice.PresentationParameters.BackBufferWidth  = 480;
		manager.GraphicsDevice.Reset(manager.GraphicsDevice.PresentationParameters);
		
		// The touch panel is sized to match the back buffer so touch coordinates line up with the
		// portrait screen.
		TouchPanel.DisplayHeight = 800;
		TouchPanel.DisplayWidth = 480;
		TouchPanel.DisplayOrientation = DisplayOrientation.Portrait;
	}
	
	// we call this when bringing back up the game screen; because we are not using the MarketplaceHelper class, we have to do this ourselves
	protected override void ExitDLCUI()
	{
		base.ExitDLCUI();
		
		var manager = ((Cocos2DGame)this.Game).GraphicsDeviceManager;
		
		// on Windows Phone, change the orientation and set the backbuffer to be exactly the device size
		manager.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
		manager.ApplyChanges();
		
		manager.GraphicsDevice.PresentationParameters.BackBufferHeight = 480;
		manager.GraphicsDevice.PresentationParameters.BackBufferWidth  = 800;
		manager.GraphicsDevice.Reset(manager.GraphicsDevice.PresentationParameters);
		
		TouchPanel.DisplayHeight = 480;
		TouchPanel.DisplayWidth = 800;
		// Taken from the device after the reset, so touches follow whichever landscape side is
		// active.
		TouchPanel.DisplayOrientation = manager.GraphicsDevice.PresentationParameters.DisplayOrientation;
	}
	#endregion
}
