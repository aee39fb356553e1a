using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("StartFirst", "GSwitchWP7.Tests")]

// The launch runs once per test process (a second one would orphan the singletons that live on the director's top scene), so it goes first.
public class StartFirst : ITestCollectionOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
	{
		// Only the StartTests collection gets key 0. OrderBy is stable, so all other collections
		// keep their order.
		return collections.OrderBy(c => c.DisplayName.Contains("StartTests") ? 0 : 1);
	}
}

public class StartTests
{
	[Fact]
	public void LaunchLoadsIntoTheMenuAndTheBackKeyLeavesTheStartAlone()
	{
		Phone.Start();
		Phone.Tick();
		Assert.IsType<Loader>(CCDirector.sharedDirector().runningScene);
		bool fade = false;
		Phone.TickUntil(() =>
		{
			CCScene scene = CCDirector.sharedDirector().runningScene;
			fade |= scene is CCTransitionScene;
			if (scene is Loader || scene is CCTransitionScene)
				Phone.app.applicationBackButton(UIApplication.sharedApplication());
			return scene is MultiMenu && scene == Manager.sharedManager().menuScene;
		});
		Assert.True(fade);
		Assert.True(Manager.sharedManager().initialLoadComplete);
		Assert.Null(Manager.sharedManager().controller);
	}
}
