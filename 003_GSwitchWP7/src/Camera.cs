/// <summary>
/// Moves a camera along x at the front player's base speed times a factor that depends on where
/// that player sits on screen. setupFromPos stores the start position, speed and acceleration, then
/// reset copies the start speed and acceleration into the current ones. tick(dt) works out the
/// factor and speed and steps the position. speedLocked keeps the current factor and posLocked
/// keeps the position fixed. tick reads the controller's front player, so a controller must exist
/// before it runs. In wait-for-player mode the camera's x never decreases.
/// </summary>
public class Camera : NSObject
{
    /// <summary>
    /// Start values are kept so that reset can restore the speed and acceleration; _startPos is
    /// only written by setupFromPos.
    /// </summary>
    private CGPoint _startPos;

    private CGPoint _startSpeed;

    private CGPoint _startAccel;

    private CGPoint _pos;

    private CGPoint _speed;

    private CGPoint _accel;

    /// <summary>
    /// Multiplier on the front player's base x speed; 1 moves the camera at the player's pace, and
    /// 0 stops it.
    /// </summary>
    private float _speedFactor;

    private CameraMode _mode;

    private bool _speedLocked;

    private bool _posLocked;

    public CGPoint camPosition
    {
        get
        {
            return this._pos;
        }
        set
        {
            this._pos = value;
        }
    }

    public CGPoint camSpeed
    {
        get
        {
            return this._speed;
        }
        set
        {
            this._speed = value;
        }
    }

    public CGPoint camAcceleration
    {
        get
        {
            return this._accel;
        }
        set
        {
            this._accel = value;
        }
    }

    public float speedFactor
    {
        get
        {
            return this._speedFactor;
        }
        set
        {
            this._speedFactor = value;
        }
    }

    public CameraMode mode
    {
        get
        {
            return this._mode;
        }
    }

    public bool speedLocked
    {
        get
        {
            return this._speedLocked;
        }
        set
        {
            this._speedLocked = value;
        }
    }

    public bool posLocked
    {
        get
        {
            return this._posLocked;
        }
        set
        {
            this._posLocked = value;
        }
    }

    /// <summary>
    /// Sets the mode and a factor of 1 but no position; setupFromPos can supply one later.
    /// </summary>
    public override object init()
    {
        if (base.init() != null)
        {
            this._mode = CameraMode.kKillPlayerMode;
            this._speedLocked = false;
            this._speedFactor = 1f;
        }
        return this;
    }
	
    public virtual object initWithPos(CGPoint pos)
    {
        if (base.init() != null)
        {
            this._mode = CameraMode.kKillPlayerMode;
            this.setupFromPos(pos);
            this._speedLocked = false;
            this._posLocked = false;
        }
        return this;
    }

    public void setupFromPos(CGPoint pos)
    {
        this._startPos = pos;
        // A default Speed is used when there is no controller yet, so this can run before the game
        // controller exists.
        Speed speed = ((Manager.sharedManager().controller == null) ? new Speed() : Manager.sharedManager().controller.frontPlayerSpeed);
        this._speedFactor = 1f;
        // The factor was just set to 1, so the start speed equals the base x speed; y is zeroed so
        // the camera only moves horizontally.
        this._startSpeed = new CGPoint(speed.baseSpeed.x * this._speedFactor, 0f);
        this._startAccel = new CGPoint(speed.accel.x, 0f);
        this._pos = this._startPos;
        this.reset();
    }

    public void setWaitForPlayerTriggerMode()
    {
        this.setMode(CameraMode.kWaitForPlayerMode);
    }

    public void tick(float dt)
    {
        Speed speed = Manager.sharedManager().controller.frontPlayerSpeed;
        Player player = Manager.sharedManager().controller.frontPlayer;
        CGSize winSize = CCDirector.sharedDirector().winSize();
        // num is half the screen width and is the reference distance for the factor.
        float num = winSize.width / 2f;
        // Worked example: screen width 480 gives num 240; with player x 300, polygon right 10 and
        // camera x 100, num2 = 240 - 300 + 20 + 100 = 60.
        float num2 = num - player.position.x + player.polygon.right * 2f + this._pos.x;
        if (this._mode == CameraMode.kKillPlayerMode)
        {
            // Kill mode takes off a further 4×right, so it ends at -2×right: in the example, 60 -
            // 40 = 20.
            num2 -= player.polygon.right * 4f;
        }
        if (!this._speedLocked)
        {
            // factor = 1 - num2/num, so 20/240 gives about 0.917. num2 equal to num stops the
            // camera, and a larger num2 makes the factor negative.
            this._speedFactor = 1f - num2 / num;
        }
        // The speed is recomputed even while the factor is locked, using the kept factor; _accel
        // is not used here.
        this._speed = new CGPoint(speed.baseSpeed.x * this._speedFactor, 0f);
        if (!this._posLocked)
        {
            CGPoint pos = this._pos;
            // The new position comes from Speed.calcSpeed2f, given the old position, _speed and
            // dt.
            this._pos = Speed.calcSpeed2f(this._pos, this._speed, dt);
            // In wait mode a backward step is undone, so the camera holds still until the player
            // pushes it forward.
            if (this._mode == CameraMode.kWaitForPlayerMode && pos.x > this._pos.x)
            {
                this._pos = pos;
            }
        }
    }

    public void reset()
    {
        this._speed = this._startSpeed;
        this._accel = this._startAccel;
    }

    /// <summary>
    /// Every mode change is stored, but only wait mode also zeroes the current speed and the start
    /// acceleration. The zero speed lasts until the next tick recomputes it, while the zero
    /// acceleration carries into later reset calls.
    /// </summary>
    public void setMode(CameraMode mode)
    {
        this._mode = mode;
        CameraMode mode2 = this._mode;
        if (mode2 != CameraMode.kWaitForPlayerMode)
        {
            return;
        }
        this._speed = CGPoint.Zero;
        this._startAccel = CGPoint.Zero;
    }
}
