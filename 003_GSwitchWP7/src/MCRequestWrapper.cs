/*
 * Acts as the delegate of the highscore request it creates and owns. It passes both the success
 * and the failure callback on to a retained HighScoresScene, naming itself as the sender.
 */
using cocos2d;

// The purpose of this class is to remove the reference that NorronorHighscoreRequest has on its delegate
public class MCRequestWrapper : NSObject, NorronorHighscoreRequestDelegate
{
	public NorronorHighscoreRequest request { set; get; }
	HighScoresScene _delegate;
	
	public virtual object initWithDelegate(HighScoresScene d)
	{
		if(base.init() != null)
		{
			_delegate = d.retain();
			request = (NorronorHighscoreRequest)new NorronorHighscoreRequest().init();     
			request.setDelegate(this);
		}
		return this;
	}
	
	public void highscoreRequest(NorronorHighscoreRequest req, NSArray highscores)
	{
		_delegate.highscoreRequest (this, highscores);
	}
	
	public void highscoreRequestDidFailWithError(NSError error)
	{
		_delegate.highscoreRequest (this, error);
	}
    
	public override void dealloc()
	{
		// Releases the request created in initWithDelegate and the scene retained there.
		request.release();		
		_delegate.release();
		base.dealloc ();
	}
}
