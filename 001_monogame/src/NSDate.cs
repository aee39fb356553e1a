/*
 * Wraps a DateTime and converts to and from seconds counted from a fixed reference date. init
 * records the current local time.
 */
using System;

public class NSDate : NSObject
{
    private static DateTime referenceDate = new DateTime(2001, 1, 1);
    private DateTime dateTime;

    //factories

    public static NSDate date()
    {
        return (NSDate)new NSDate().init();
    }

    public override object init()
    {
        dateTime = DateTime.Now;
        return this;
    }

    public NSDate initWithTimeIntervalSinceReferenceDate(double interval)
    {
        // Fractions of a second are truncated to 100-nanosecond ticks. For example, 1.5 becomes
        // 15,000,000 ticks.
        Int64 ticks = (Int64)(interval * TimeSpan.TicksPerSecond);
        dateTime = referenceDate + new TimeSpan(ticks);
        return this;
    }

    public double timeIntervalSinceReferenceDate()
    {
        return (dateTime - referenceDate).TotalSeconds;
    }

    public double timeIntervalSinceDate(NSDate otherDate)
    {
        return (dateTime - otherDate.dateTime).TotalSeconds;
    }
}
