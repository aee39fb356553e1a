/*
 * Base for a parallax layer: setPosition turns a shared camera position into this layer's offset
 * by scaling it by the layer's factor, negating X and rounding both axes. The result is stored in
 * _realPos, which subclasses read back through parallaxedPosition. After each update it calls the
 * positionChanged hook, so subclasses move their sprites from _realPos alone; tick, checkpoint and
 * reset are empty defaults for subclasses to override.
 */
using Microsoft.Phone.Info;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;


namespace Performance_Tests.Nodes
{
    public class ParallaxAbstractNode : CCNode
    {
        protected CCSpriteBatchNode _sheet;
        protected float _paralaxFactor;
        protected CGPoint _realPos;
        /// <summary>
        /// Vertical reference height. It stays 0 unless a subclass sets it, and it picks which
        /// clamp the vertical branch of setPosition applies.
        /// </summary>
        protected int _correctY;

        public CGPoint parallaxedPosition { get { return _realPos; } }
        public float parallaxFactor { get { return _paralaxFactor; } }

        public virtual object initParallaxNodeWithFactor(float factor, CCSpriteBatchNode sheet)
        {
            // The fields are set only when base initialisation succeeds, but this is returned
            // either way.
            if (base.init() != null)
            {
                _sheet = sheet;
                _paralaxFactor = factor;
            }
            return this;
        }

        public int roundValue(float val)
        {
            // Casting to int truncates toward zero. In this branch 0.5 is subtracted first, so 3.3
            // gives 2 instead of 3, and -3.7 gives -4 instead of -3.
            if (Utils.isRetinaDisplay() && !((GSwitchAppDelegate)UIApplication.sharedApplication().@delegate()).isRetinaMode)
            {
                return (int)(val - 0.5f);
            }

            return (int)val;
        }

        public override void setPosition(CGPoint pos) { this.setPosition(pos, false, false); }
        
        public void setPosition(CGPoint pos, bool ignoreX, bool ignoreY)
        {
            // An ignored axis keeps its previous offset.
            float newPosX = _realPos.x;
            float newPosY = _realPos.y;

            if (!ignoreX)
            {
                // Example: pos.x 100 with factor 0.5 gives -50.5, which truncates to -50, so the
                // layer shifts left as pos.x grows.
                newPosX = roundValue(-pos.x * _paralaxFactor - 0.5f);
            }
            if (!ignoreY)
            {
                if (ignoreX) /* If X is ignored, it is because this screen is vertical. */
                {
                    CGSize wSize = CCDirector.sharedDirector().winSize();
                    int newPosY2 = roundValue(pos.y * _paralaxFactor + 0.5f);
                    // With a 480-high window the threshold is 288. A layer whose _correctY exceeds
                    // it never gets a Y below 0, and any other layer never gets one above 0.
                    if (this._correctY > wSize.height * 0.6f) /* The first background (0) */
                    {
                        if (newPosY2 < 0) newPosY = 0;
                        else newPosY = newPosY2;
                    }
                    else
                    {
                        if (newPosY2 > 0) newPosY = 0;
                        else newPosY = newPosY2;
                    }
                }
                else
                {
                    newPosY = roundValue(pos.y * _paralaxFactor + 0.5f);
                }
            }

            _realPos = new CGPoint(newPosX, newPosY);

            // Subclasses such as ParallaxNode reposition their sprites here, after _realPos
            // already holds the new offset.
            this.positionChanged();
        }

        public virtual void positionChanged() { }
        public virtual void tick(float dt) { }

        public virtual void restartFromCheckpoint() { }

        public virtual void storeCheckpointData() { }

        public virtual void reset() { }
    }
}
