
/// <summary>
/// A sprite with an extra per-axis scale, defaulting to 1. updateTransform multiplies that scale
/// into the normal scale only while the base transform is built, then restores it. For example,
/// scaleX 2 with realScaleX 0.5 draws at 1 but still reads back as 2.
/// </summary>
public class ComicSquareSprite : CCSprite
{
private float _realScaleX;
private float _realScaleY;

    public float realScaleX
    {
        get
            {
            return _realScaleX;
            }
        set
            {
            _realScaleX = value;
            }
    }

        public float realScaleY
    {
        get
            {
            return _realScaleY;
            }
        set
            {
            _realScaleY = value;
            }
    }

public override object init()
{
	if (base.init() != null)
	{
		_realScaleX = 1.0f;
		_realScaleY = 1.0f;
	}
	return this;
}

public override void updateTransform()
{
	float sx = scaleX_;
	float sy = scaleY_;
	scaleX_ *= _realScaleX;
	scaleY_ *= _realScaleY;
	base.updateTransform();
	scaleX_ = sx;
	scaleY_ = sy;
}
};
