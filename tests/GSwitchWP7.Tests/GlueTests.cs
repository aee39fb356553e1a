/*
 * Drives the Objective-C-style glue the way the game calls it: plist and bundle lookup, C-style
 * format strings, selector calls, invocations, user defaults and notifications. Target receives
 * the dynamic calls and records what reached it in its public fields, which the tests then check.
 */
using System.IO.IsolatedStorage;
using Xunit;

// The Objective-C glue, called the way the game calls it.
public class GlueTests
{
	public enum Mode { First, Second, Third }

	public class Target : NSObject
	{
		public int calls;
		public NSNotification received;

		public void tick() { calls++; }
		/// <summary>
		/// Returns the next member, so Second (1) gives Third (2).
		/// </summary>
		public Mode twice(Mode mode) { return mode + 1; }
		public void onNote(NSNotification note) { received = note; }
	}

	[Fact]
	public void PlistUnderContentReadsIntoGlueObjects()
	{
		NSDictionary defaults = NSDictionary.dictionaryWithContentsOfFile(NSBundle.mainBundle().pathForResource("SavegameDefaults", "plist"));
		Assert.Equal(-1, ((NSNumber)defaults.objectForKey("currentCheckpoint")).intValue());
		Assert.True(((NSNumber)defaults.objectForKey("isMusicEnabled")).boolValue());
		Assert.Equal("1.4.2", defaults.objectForKey("lastVersion"));
		Assert.IsAssignableFrom<NSDictionary>(defaults.objectForKey("Tags"));
	}

	[Fact]
	public void BundleFindsOnlyListedFiles()
	{
		Assert.NotNull(NSBundle.mainBundle().pathForResource("popups", "plist"));
		Assert.NotNull(NSBundle.mainBundle().pathForResource("loadingbar", "png"));
		// A resource that is not listed gives a null path rather than an error.
		Assert.Null(NSBundle.mainBundle().pathForResource("notShipped", "plist"));
	}

	[Fact]
	public void SaveHashFormatsPrintAsC()
	{
		// %f prints six decimals as in C: 3, 250.000000, 0.500000, 120 and 1 run together into the
		// expected string.
		Assert.Equal("3250.0000000.5000001201", NSString.stringWithFormat("%d%f%f%d%d", 3, 250f, 0.5f, 120, 1));
		Assert.Equal("1.4", NSString.stringWithFormat("%.1f", 1.4f));
		Assert.Equal("HASH abc", NSString.stringWithFormat("HASH %@", "abc"));
	}

	[Fact]
	public void PerformSelectorDropsExtraArgumentsAndColon()
	{
		Target t = new Target();
		// The extra float argument and, on the next line, the trailing colon are both dropped, so
		// tick runs twice.
		ObjectRTTID.performSelector(t, new SEL("tick"), new object[] { 0.5f });
		ObjectRTTID.performSelector(t, NSObject.NSSelectorFromString("tick:"));
		Assert.Equal(2, t.calls);
		Assert.True(ObjectRTTID.respondsToSelector(t, new SEL("tick:")));
		Assert.False(ObjectRTTID.respondsToSelector(t, new SEL("missing")));
	}

	[Fact]
	public void InvocationPassesIntToEnumAndReturnsResult()
	{
		Target t = new Target();
		NSInvocation inv = NSInvocation.invocationWithMethodSignature(ObjectRTTID.instanceMethodSignatureForSelector(typeof(Target), new SEL("twice")));
		inv.setTarget(t);
		inv.setSelector(new SEL("twice"));
		int arg = 1;
		// Index 2 is the first real argument, as indices 0 and 1 stand for the target and
		// selector; the int 1 arrives as Mode.Second.
		inv.setArgument(ref arg, 2);
		inv.invoke();
		object result = null;
		inv.getReturnValue(ref result);
		Assert.Equal(Mode.Third, result);
	}

	[Fact]
	public void UserDefaultsSurviveARestart()
	{
		NSUserDefaults.standardUserDefaults().setObject(true, "glueTestFlag");
		NSUserDefaults.standardUserDefaults().synchronize();
		// A new IsolatedStorageSettings reads what the next start would read after synchronize.
		Assert.True((bool)new IsolatedStorageSettings()["glueTestFlag"]);
		NSUserDefaults.standardUserDefaults().remove("glueTestFlag");
		NSUserDefaults.standardUserDefaults().synchronize();
		Assert.False(new IsolatedStorageSettings().Contains("glueTestFlag"));
	}

	[Fact]
	public void NotificationReachesObserverMethod()
	{
		Target t = new Target();
		NSNotificationCenter.defaultCenter().addObserver(t, new SEL("onNote"), "GlueTestNote", null);
		NSNotificationCenter.defaultCenter().postNotificationName("GlueTestNote", this);
		NSNotificationCenter.defaultCenter().removeObserver(t);
		// The note was recorded before the observer was removed, so received is still set.
		Assert.Equal("GlueTestNote", t.received.name());
	}
}
