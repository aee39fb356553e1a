/*
 * Reports scores by treating a numeric category as a leaderboard game mode. initWithCategory
 * parses the category and uses -1 to mean "not a number". reportScoreWithCompletionHandler rejects
 * that case. It then writes value as the rating of the first signed-in gamer's lifetime best-score
 * leaderboard, together with a local timestamp. Outside XBoxLIVE, or in trial mode, it reports
 * GKErrorNotSupported.
 */
using Microsoft.Xna.Framework.GamerServices;
using System;

public class GKScore : NSObject
{
	private string category;
	private int gameMode;
	
	public GKScore initWithCategory( string category )
	{
		this.category = category;
		this.gameMode = -1;
		// Parsing uses the invariant culture. For example, "3" gives gameMode 3 and "abc" stays at
		// -1. The category "-1" also parses to -1 and is then rejected like a non-number.
		if ( ! int.TryParse( category, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out this.gameMode ) )
		{
			this.gameMode = -1;
		}
		return this;
	}
		
	public long value { get; set; }
	
	public void reportScoreWithCompletionHandler( Action<NSError> completionHandler )
	{
		if ( gameMode == -1 )
		{
			completionHandler.Invoke( new NSError( GKError.GKErrorInvalidParameter ) );
			return;
		}
		if ( XBoxLIVE.IsEnabled && ! Guide.IsTrialMode )
		{
            SignedInGamer gamer = Gamer.SignedInGamers.Count > 0 ? Gamer.SignedInGamers[ 0 ] : null;
            if ( gamer == null )
            {
				NSAssert( false, "SignedInGamer should always be valid on WP7?" );
            	completionHandler.Invoke( new NSError( GKError.GKErrorInvalidPlayer ) );
            	return;
            }
            
			LeaderboardIdentity leaderboardIdentity = LeaderboardIdentity.Create( LeaderboardKey.BestScoreLifeTime, gameMode );
			LeaderboardEntry entry = gamer.LeaderboardWriter.GetLeaderboard( leaderboardIdentity );
			entry.Rating = this.value;
			// Success is reported synchronously once the entry's rating and timestamp are set.
			entry.Columns.SetValue( "TimeStamp", DateTime.Now );
			completionHandler.Invoke( null );
		}
		else
        {
            completionHandler.Invoke( new NSError( GKError.GKErrorNotSupported ) );
        }
    }
}
