// Stands in for Norronor's news and promotion services (Newsfeed, Crosspromotion, NewsProcessor, OnlineUpdater, MoreGames): they hold no news, fetch nothing and send nothing.
public class Newsfeed : NSObject
{
	static readonly Newsfeed shared = new Newsfeed();

	public static Newsfeed sharedNewsfeed()
	{
		return shared;
	}

	public bool sandBox { get; set; }

	// Would register the app with the news server: nothing is sent.
	public void registerApplication()
	{
	}
}

public class Crosspromotion : NSObject
{
	static readonly Crosspromotion shared = new Crosspromotion();

	public static Crosspromotion sharedCrosspromotion()
	{
		return shared;
	}

	public bool sandBox { get; set; }

	// Would fetch the cross-promoted products: there are none, and no one is called back.
	public void checkProductsWithDelegate(object @delegate)
	{
	}
}

public class NewsProcessor : NSObject
{
	static readonly NewsProcessor shared = new NewsProcessor();

	public static NewsProcessor sharedNewsProcessor()
	{
		return shared;
	}

	// Unread news items: none.
	public int unread
	{
		get { return 0; }
	}

	// Whether news has been downloaded: never.
	public bool loaded
	{
		get { return false; }
	}

	// No news to show.
	public void showNews()
	{
	}

	// No urgent messages to show.
	public void showUrgentMessages()
	{
	}

	// Shows no urgent message, so the game is not kept paused.
	public bool showUrgentMessagesWithoutControllerTest()
	{
		return false;
	}

	// Called through performSelector("newsRead") with the news view shown.
	public void newsRead(object view)
	{
	}

	// Called through performSelector("newsClicked") with the clicked news item.
	public void newsClicked(object item)
	{
	}
}

public class OnlineUpdater : NSObject
{
}

public class MoreGames : NSObject
{
}
