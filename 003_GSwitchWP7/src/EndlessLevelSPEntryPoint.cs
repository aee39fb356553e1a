/// <summary>
/// Reads an endless-mode spawn point from an entity's parameters. It takes the gravity direction
/// from "GravityDown", the minimum and maximum speeds (scaled by iPadToLocal), the accelerator
/// count and the entity's screen position. adjustWithOffset then moves the position vertically
/// according to that gravity.
/// </summary>
public class EndlessLevelSPEntryPoint : NSObject
{
    private Gravity _gravity;

    public Gravity gravity
    {
        get
        {
            return _gravity;
        }
    }

    private CGPoint _position;

    public CGPoint position
    {
        get
        {
            return _position;
        }
    }

    private float _minSpeed;

    public float minSpeed
    {
        get
        {
            return _minSpeed;
        }
    }

    private float _maxSpeed;

    public float maxSpeed
    {
        get
        {
            return _maxSpeed;
        }
    }

    private int _acceleratorCount;

    public int acceleratorCount
    {
        get
        {
            return _acceleratorCount;
        }
    }

    private EntityInfo _entityInfo;

    public virtual object initWithEntityInfo(EntityInfo info)
    {
        if (base.init() != null)
        {
            this._entityInfo = info;

            object gravityDown = (this._entityInfo.parameters)
                .objectForKey("GravityDown");

            // Missing keys are read through the ObjectExtensions converters, like every other
            // parameter here.
            bool isGravityDown = ObjectExtensions.boolValue(gravityDown);
            this._minSpeed = ObjectExtensions.floatValue((this._entityInfo
                .parameters).objectForKey("MinSpeed"));
            this._maxSpeed = ObjectExtensions.floatValue((this._entityInfo
                .parameters).objectForKey("MaxSpeed"));
            this._acceleratorCount = ObjectExtensions.intValue(
                (this._entityInfo.parameters).objectForKey("AcceleratorCount"));
            this._gravity = (isGravityDown ? Gravity.kGravityDown
                : Gravity.kGravityUp);

            this._position = this._entityInfo.screenPosition;
            // The speeds are stored in local units, so readers of minSpeed and maxSpeed get
            // already-scaled values.
            this._minSpeed *= Manager.sharedManager().configuration
                .iPadToLocal;
            this._maxSpeed *= Manager.sharedManager().configuration
                .iPadToLocal;
        }
        return this;
    }

    /// <summary>
    /// Moves y up by offset under down gravity and down by offset under up gravity. The exit point
    /// moves the opposite way, so offset 10 with down gravity gives entry y + 10 and exit y − 10.
    /// </summary>
    public void adjustWithOffset(float offset)
    {
        this._position.y += this._gravity == Gravity.kGravityDown
            ? offset : -offset;
    }
}
