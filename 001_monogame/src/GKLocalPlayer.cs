/*
 * Singleton local player that tracks authentication. Under XBoxLIVE, trial mode fails with
 * GKErrorNotSupported. Otherwise it opens the sign-in guide for one pane, marks the player
 * authenticated, posts the authentication-changed notification and reports success. Without
 * XBoxLIVE the player is simply marked authenticated. playerID reads the first signed-in gamer's
 * gamertag.
 */
using Microsoft.Xna.Framework.GamerServices;
using System;

public class GKLocalPlayer : NSObject
{
	public static GKLocalPlayer _localPlayer = new GKLocalPlayer();
	
	public static GKLocalPlayer localPlayer()
	{
		return _localPlayer;
	}
	
	private bool _authenticated = false;
	public bool isAuthenticated
	{
		get
		{
			return _authenticated;
		}
	}

	public string playerID
	{
		get
		{
            // Returns a fixed placeholder text instead of throwing when nobody is signed in.
            if ( Gamer.SignedInGamers.Count < 1 )
            {
				return "NoPlayersSignedIn";
			}
			var gamer = Gamer.SignedInGamers[ 0 ];
			return gamer.Gamertag;
		}
	}
	
	public void authenticateWithCompletionHandler( Action<NSError> completionHandler )
	{
        if ( XBoxLIVE.IsEnabled )
        {
            if ( Guide.IsTrialMode )
            {
                _authenticated = false;
                completionHandler.Invoke( new NSError( GKError.GKErrorNotSupported ) );
                return;
            }
            // _authenticated is set right after ShowSignIn, without checking whether anyone
            // actually signed in.
            Guide.ShowSignIn( 1, false );
            _authenticated = true;
            NSNotificationCenter.defaultCenter().postNotificationName( GKPlayerAuthenticationDidChangeNotificationName, this );
            completionHandler.Invoke( null );
        }
        else
        {
            _authenticated = true;
            completionHandler.Invoke( null );
        }
    }
}
