
/// <summary>
/// A sprite batch node whose children are clipped to a screen rectangle. initWithPath stores the
/// rect, asserting each side is at least 0.5, then returns the result of initWithFile with capacity
/// 30. When visible, visit shifts the rect 40 to the right and remaps it for the device
/// orientation: portrait moves the origin down by the height, upside-down mirrors it in both axes,
/// and both landscape cases swap the axes and also swap width with height. The scissor box is set
/// before base.visit so the children draw inside it, and the matrix is popped afterwards.
/// </summary>
public class ComicSquare : CCSpriteBatchNode
{
private CGRect _rect;

    public CGRect rect
    {
        get
            {
            return _rect;
            }
    }

public virtual object initWithPath(string path, CGRect rect)
{
	if (base.init() != null)
	{
		_rect = rect;
        NSObject.NSAssert(_rect.size.width >= 0.5f && _rect.size.height >= 0.5f, "Comic square with invalid size rect!");
        return initWithFile(path, 30);
	}
	return this;
}

public override void visit()
{
	if (!visible)
	{
		return;
	}
	NSObject.glPushMatrix();
	NSObject.glEnable(13);
	CGSize winSize = CCDirector.sharedDirector().winSize();
	CGRect originalBox = _rect;
	originalBox.origin.x += 40.0f;
	switch (CCDirector.sharedDirector().deviceOrientation)
	{
	case ccDeviceOrientation.kCCDeviceOrientationPortrait:
		originalBox.origin.y -= originalBox.size.height;
		break;
	case ccDeviceOrientation.kCCDeviceOrientationPortraitUpsideDown:
		originalBox.origin.x = winSize.width - originalBox.size.width - originalBox.origin.x;
		originalBox.origin.y = winSize.height - originalBox.size.height - originalBox.origin.y;
		break;
	case ccDeviceOrientation.kCCDeviceOrientationLandscapeLeft:
	{
		float tempX = originalBox.origin.x;
		originalBox.origin.x = winSize.height - (winSize.height - originalBox.origin.y) - originalBox.size.height;
		originalBox.origin.y = winSize.width - tempX - originalBox.size.width;
		tempX = originalBox.size.width;
		originalBox.size.width = originalBox.size.height;
		originalBox.size.height = tempX;
	}
		break;
	case ccDeviceOrientation.kCCDeviceOrientationLandscapeRight:
	{
		float tempY = originalBox.origin.y;
		originalBox.origin.y = originalBox.origin.x;
		originalBox.origin.x = winSize.height - tempY;
		tempY = originalBox.size.width;
		originalBox.size.width = originalBox.size.height;
		originalBox.size.height = tempY;
	}
		break;
	}
	NSObject.glScissor(originalBox.origin.x, originalBox.origin.y, originalBox.size.width, originalBox.size.height);
	
	base.visit();
	NSObject.glDisable(13);
	NSObject.glPopMatrix();
}
};
