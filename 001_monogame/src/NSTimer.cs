/*
 * Frame-driven timers kept in a static list. Scheduling adds a timer. _tick subtracts the elapsed
 * time from each timer and, once its remaining time reaches zero or below, calls the target's
 * selector with the timer. invalidate marks a timer dead and removes it from the list.
 */
using System.Collections.Generic;

public class NSTimer : NSObject
{
   static List<NSTimer> timers = new List<NSTimer>();

   double interval, remaining;
   object target;
   SEL selector;
   object userInfo_;
   bool repeats;
   bool valid = true;

   public static NSTimer scheduledTimerWithTimeInterval( double interval, object target,  SEL selector, object userInfo, bool repeats ) {
       NSTimer timer = new NSTimer { interval = interval, remaining = interval, target = target, selector = selector, userInfo_ = userInfo, repeats = repeats };
       timers.Add(timer);
       return timer;
   }

   public void invalidate() { valid = false; timers.Remove(this); }

   // Called on the game thread every frame (XnaTaskQueue.Update): fires the timers that are due.
   internal static void _tick(double dt) {
       // Iterates over a snapshot, so callbacks can schedule or invalidate timers during the tick.
       foreach (NSTimer timer in timers.ToArray()) {
           if (!timer.valid) continue;
           timer.remaining -= dt;
           if (timer.remaining > 0) continue;
           // Overshoot is carried into the next period: interval 1, remaining 0.2 and dt 0.5 give
           // -0.3, which becomes 0.7. A timer fires at most once per tick, and with a zero
           // interval it fires on every tick.
           if (timer.repeats) timer.remaining += timer.interval > 0 ? timer.interval : dt;
           else timer.invalidate();
           ObjectRTTID.performSelector(timer.target, timer.selector, timer);
       }
   }
}
