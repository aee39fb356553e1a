/*
 * Holds a 2D velocity as a base part plus a catch-up part, together with an acceleration. getSpeed
 * returns their sum. The static calc methods apply one Euler step, so accel*dt is added to a
 * speed.
 */
using cocos2d;

public class Speed : NSObject, NSCopying
{
    private CGPoint _baseSpeed;
    private CGPoint _catchUpSpeed;
    private CGPoint _acceleration;

    public CGPoint baseSpeed
    {
        get { 
            return _baseSpeed;
        }
        set{
            _baseSpeed = value;
        }
    }

    public CGPoint catchUpSpeed
    {
        get{
            return _catchUpSpeed;
        }
        set{
            _catchUpSpeed = value;
        }
    }

    public CGPoint accel
    {
        get{
            return _acceleration;
        }
        set{
            _acceleration = value;
        }
    }

    public Speed copy()
    {
        return (Speed)copyWithZone(null);
    }

    public override object copyWithZone(NSZone zone)
    {
        // The copy is built through initWithBaseSpeed, which sets its catch-up part to zero.
        Speed copy = (Speed)new Speed().initWithBaseSpeed(_baseSpeed, _acceleration);

        return copy;
    }

    public static float calcSpeedf(float oldSpeed, float accel, float dt)
    {
        // Example: old speed 100, accel -20 and dt 0.5 give 90.
        return oldSpeed + accel*dt;
    }

    public static CGPoint calcSpeed2f(CGPoint oldSpeed, CGPoint accel, float dt)
    {
        return new CGPoint(calcSpeedf(oldSpeed.x, accel.x, dt),
                           calcSpeedf(oldSpeed.y, accel.y, dt));
    }

    public virtual object initWithBaseSpeed(CGPoint baseSpeed, CGPoint accel)
    {
        object ret = this;
        if (init() != null)
        {
            _baseSpeed = baseSpeed;
            _catchUpSpeed = CGPoint.Zero;
            _acceleration = accel;
        }
        return ret;
    }

    public CGPoint getSpeed()
    {
        return NSObject.ccpAdd(_baseSpeed, _catchUpSpeed);
    }
}
