/*
 * Exposes XNA GamerServices achievements through an achievement-style API.
 * loadAchievementsWithCompletionHandler starts an asynchronous fetch for the first signed-in
 * gamer. GetAchievementsCallback wraps each returned Achievement through the protected constructor
 * and hands the list to the handler on the main thread. Objects built by initWithIdentifier hold
 * no Achievement, so they report as unregistered and cannot be awarded.
 * reportAchievementWithCompletionHandler awards only at 100 percent, for an unearned achievement,
 * outside trial mode; AwardAchievementCallback delivers that result on the main thread.
 */
using Microsoft.Xna.Framework.GamerServices;

public class GKAchievement : NSObject
{
	private Microsoft.Xna.Framework.GamerServices.Achievement achievement;
	private string _identifier;
	
    public GKAchievement()
{
}

    /// <summary>
    /// Copies the achievement's Key into _identifier, so identifier and the wrapped achievement
    /// always agree for loaded objects.
    /// </summary>
    protected GKAchievement( Microsoft.Xna.Framework.GamerServices.Achievement achievement )
    {
		this.achievement = achievement;
		this._identifier = achievement.Key;
	}


	/// <summary>
	/// Leaves the wrapped achievement null. As a result, name and description return the
	/// unregistered text, and reporting under XBoxLIVE fails with GKErrorInvalidParameter.
	/// </summary>
	public GKAchievement initWithIdentifier( string identifier )
	{
		this._identifier = identifier;
		return this;
	}

	public string identifier
	{
		get
		{
			return _identifier;
		}
	}
	
	public bool hidden
	{
		get
		{
			return false;
		}
	}
	
	public float percentComplete { get; set; }
	
	public string name
	{
		get
		{
			if ( this.achievement == null )
			{
				return "Unregistered achievement " + this._identifier;
			}
			return achievement.Name;
		}
	}
	
	public string description
	{
		get
		{
			if ( this.achievement == null )
			{
				return "Unregistered achievement " + this._identifier;
			}
			return achievement.Description;
		}
	}
	
	public static void loadAchievementsWithCompletionHandler( System.Action<NSArray,NSError> completionHandler )
	{
        if ( XBoxLIVE.IsEnabled )
        {
            // With no signed-in gamer this returns without ever invoking completionHandler, so a
            // caller waiting on it gets no callback.
            SignedInGamer gamer = Gamer.SignedInGamers.Count > 0 ? Gamer.SignedInGamers[ 0 ] : null;
            if ( gamer == null )
            {
                return;
            }
            gamer.BeginGetAchievements( GetAchievementsCallback, new LoadState() { gamer = gamer, handler = completionHandler } );
        }
        else
        {
            // When XBoxLIVE is disabled, the handler runs synchronously with an empty list before
            // this method returns, unlike the asynchronous online path.
            completionHandler.Invoke( NSMutableArray.array(), null );
        }
    }
    
	/// <summary>
	/// Carries the gamer and handler through IAsyncResult.AsyncState into the static callback.
	/// </summary>
	private struct LoadState
	{
		public SignedInGamer gamer;
		public System.Action<NSArray,NSError> handler;
    }
	
	/// <summary>
	/// May run off the main thread, so every handler call below is queued through
	/// XnaTaskQueue.RunOnMainThread.
	/// </summary>
	protected static void GetAchievementsCallback( System.IAsyncResult result )
	{
		LoadState state = (LoadState)result.AsyncState;
		try
		{
            SignedInGamer gamer = state.gamer;
            if ( gamer == null )
            {
                return;
            }
            AchievementCollection achievements = gamer.EndGetAchievements( result );
				
			NSMutableArray achievementList = new NSMutableArray();
			for ( int i = 0; i < achievements.Count; ++i )
			{
				Microsoft.Xna.Framework.GamerServices.Achievement achievement = achievements[ i ];
				var complete = new GKAchievement( achievement );
				achievementList.addObject( complete );
			}
			
			XnaTaskQueue.RunOnMainThread( ()=>
			{
				state.handler.Invoke( achievementList, null );
			}
			);
		}
		catch ( System.Exception xcp )
		{
			NSObject.NotifyUncaughtException( xcp );
            // With a debugger attached the exception is rethrown and the handler never runs.
            // Otherwise the handler gets an empty list plus GKErrorUnknown.
            if ( System.Diagnostics.Debugger.IsAttached )
            {
                throw;
            }
   				XnaTaskQueue.RunOnMainThread( ()=>
				{
					state.handler.Invoke( NSMutableArray.array(), new NSError( GKError.GKErrorUnknown ) );
				}
				);
		}
	}
	
	public void reportAchievementWithCompletionHandler( System.Action<NSError> completionHandler )
	{
		if ( XBoxLIVE.IsEnabled )
        {
			if ( this.achievement == null )
			{
				NSAssert( false, "Trying to award non-existant achievement" );
	            completionHandler.Invoke( new NSError( GKError.GKErrorInvalidParameter ) );
				return;
			}
			
			// Reports success without contacting the service. For example, percentComplete 99.5 or
			// an already earned achievement returns a null error immediately.
			if ( this.achievement.IsEarned || this.percentComplete < 100 )
			{
	            completionHandler.Invoke( null );
		        return;
		    }
		    
		    if ( Guide.IsTrialMode )
        	{
				NSAssert( false, "Not allowed to award achievements in trial mode!" );
            	completionHandler.Invoke( new NSError( GKError.GKErrorNotSupported ) );
                return;
            }
            
            SignedInGamer gamer = Gamer.SignedInGamers.Count > 0 ? Gamer.SignedInGamers[ 0 ] : null;
            if ( gamer == null )
            {
				NSAssert( false, "SignedInGamer should always be valid on WP7?" );
            	completionHandler.Invoke( new NSError( GKError.GKErrorInvalidPlayer ) );
            	return;
            }
            
            gamer.BeginAwardAchievement( achievement.Key, AwardAchievementCallback, new AwardState() { gamer = gamer, handler = completionHandler } );
        }
        else
        {
            // Offline, partial progress succeeds silently, but reaching 100 reports
            // GKErrorNotSupported.
            if ( this.percentComplete < 100 )
            {
                completionHandler.Invoke( null );
                return;
            }
            else
            {
                completionHandler.Invoke( new NSError( GKError.GKErrorNotSupported ) );
            }
        }
    }

	private struct AwardState
	{
		public SignedInGamer gamer;
		public System.Action<NSError> handler;
	}
	
	/// <summary>
	/// Instance method handed to BeginAwardAchievement. Any exception from EndAwardAchievement goes
	/// to the catch branch, which follows the same debugger rule as GetAchievementsCallback.
	/// </summary>
	protected void AwardAchievementCallback( System.IAsyncResult result )
	{
		AwardState state = (AwardState)result.AsyncState;
		try
		{
            SignedInGamer gamer = state.gamer;
            // A null gamer returns here without calling the handler.
            if ( gamer == null )
            {
                return;
            }
            gamer.EndAwardAchievement( result );
				XnaTaskQueue.RunOnMainThread( ()=>
				{
					state.handler.Invoke( null );
				}
				);
		}
		catch ( System.Exception xcp )
		{
			NSObject.NotifyUncaughtException( xcp );
            if ( System.Diagnostics.Debugger.IsAttached )
            {
                throw;
            }
            XnaTaskQueue.RunOnMainThread( ()=>
				{
					state.handler.Invoke( new NSError( GKError.GKErrorUnknown ) );
				}
				);
		}
	}
}
