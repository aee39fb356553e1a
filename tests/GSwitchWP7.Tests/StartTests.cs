using Xunit;

public class StartTests
{
	[Fact]
	public void LaunchLoadsIntoTheMenu()
	{
		Phone.Start();
		Phone.Tick();
		Assert.IsType<Loader>(CCDirector.sharedDirector().runningScene);
		Phone.TickUntil(() => Manager.sharedManager().menuScene != null && CCDirector.sharedDirector().runningScene is MultiMenu);
		Assert.True(Manager.sharedManager().initialLoadComplete);
	}
}
