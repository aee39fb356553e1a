public class NSTimer : NSObject
{
   public static NSTimer scheduledTimerWithTimeInterval( double interval, object target,  SEL selector, object userInfo, bool repeats ) {
       return null;
   }
}
