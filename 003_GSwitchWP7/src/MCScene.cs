/*
 * A scene with two-stage teardown. preDealloc removes the children, unschedules tick if the object
 * responds to it, and sets a flag. dealloc calls preDealloc only while that flag is still false,
 * so the cleanup runs once whichever is called first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

public class MCScene : CCScene
{
private bool _preDealloced;

    public bool preDealloced
    {
        get
            {
            return _preDealloced;
            }
    }
public override object init()
{
	if (base.init() != null)
	{
		_preDealloced = false;
	}
	return this;
}

public virtual void preDealloc()
{
	removeAllChildrenWithCleanup(true);
	if (ObjectRTTID.respondsToSelector(this, new SEL("tick")))
	{
		unschedule(new SEL("tick"));
	}
	_preDealloced = true;
}

public override void dealloc()
{
	if (!_preDealloced)
	{
		preDealloc();
	}
	base.dealloc();
}

public MCScene()
		:base()
    {}
}
