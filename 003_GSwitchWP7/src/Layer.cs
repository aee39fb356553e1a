/*
 * Touch-enabled cocos2d layer, 480 by 320, registered as a targeted delegate at priority 1 that
 * claims and swallows every touch it is offered.
 */
using cocos2d;

public class Layer : CCLayer
{

    public override object init()
    {
        if (base.init() != null)
        {
            isTouchEnabled = true;

            contentSize = new CGSize(480, 320);
        }

        return this;
    }

    public override bool ccTouchBegan(UITouch touch, UIEvent @event)
    {

        return true;
    }

    public override void registerWithTouchDispatcher()
    {
        CCTouchDispatcher.sharedDispatcher().addTargetedDelegate(this, 1, true);
    }
}
