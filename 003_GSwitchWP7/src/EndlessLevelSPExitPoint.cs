/// <summary>
/// Reads an endless-mode exit point's gravity direction ("GravityDown") and screen position from
/// entity parameters, and shifts it vertically with adjustWithOffset.
/// </summary>
public class EndlessLevelSPExitPoint : NSObject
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

    private EntityInfo _entityInfo;

    public virtual object initWithEntityInfo(EntityInfo info)
    {
        if (base.init() != null)
        {
            this._entityInfo = info;

            object gravityDown = (this._entityInfo.parameters)
                .objectForKey("GravityDown");

            bool isGravityDown = ObjectExtensions.boolValue(gravityDown);
            this._gravity = (isGravityDown ? Gravity.kGravityDown
                : Gravity.kGravityUp);

            this._position = this._entityInfo.screenPosition;
        }

        return this;
    }

    /// <summary>
    /// Down gravity subtracts offset and up gravity adds it, the reverse of the entry point's rule.
    /// </summary>
    public void adjustWithOffset(float offset)
    {
        this._position.y -= this._gravity == Gravity.kGravityDown
            ? offset : -offset;
    }
}
