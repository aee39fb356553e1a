/*
 * Pooled sprite, built from the smallship.png frame, that flies horizontally across one
 * moving-object layer. It keeps a layer-space position and subtracts the layer's
 * parallaxedPosition.x when placed on screen, so it drifts with the parallax while also moving at
 * its own speed. setupInPos activates it at one end of the band [_minValue, _maxValue]. step then
 * moves it each tick until it leaves that band, when it hides and reports false once so its owner
 * can reuse it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Performance_Tests.Nodes
{
    public class ParallaxMovingObject : CCSprite
    {
        private CGPoint _speed;
        private CGPoint _theoreticalPosition;

        private bool _isActive;

        private ParallaxMovingObjectNode _node;

        /// <summary>
        /// Horizontal screen band in which the object stays active. With a 480-wide window and
        /// iPadToLocal 1 it runs from -100 to 580.
        /// </summary>
        private float _minValue, _maxValue;

        public virtual object initParallaxMovingObjectWithNode(ParallaxMovingObjectNode node, CCSpriteBatchNode sheet)
        {
            CCSpriteFrame frame = Utils.getSpriteFrame("smallship.png");

            if (base.initWithBatchNode(sheet, frame.rect) != null)
            {
                _node = node;
                _isActive = false;

                CGSize wSize = CCDirector.sharedDirector().winSize();
                float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;

                _minValue = -100 * iPadToLocal;
                _maxValue = wSize.width - _minValue;

                // _isActive is false, so step leaves the sprite untouched until setupInPos is
                // called.
                sheet.addChild(this);
            }

            return this;
        }

        public void updatePosition()
        {
            // Screen x is the layer-space x minus the layer's current offset; y is used as stored.
            this.position = new CGPoint(_theoreticalPosition.x - _node.parallaxedPosition.x, _theoreticalPosition.y);
        }

        public void setupInPos(CGPoint pos, CGPoint speed)
        {
            _isActive = true;
            this.visible = true;
            _speed = speed;

            // Random scale from 1.6 up to 2.0.
            this.scale = 1.6f + @global.CCRANDOM_0_1() * 0.4f;
            // The x passed in is ignored. A rightward object starts 0.5 inside the left end of the
            // band and a leftward one 0.5 inside the right end (screen -99.5 or 579.5 with the
            // band above). Either value is converted to layer space by adding the layer offset.
            if (speed.x > 0)
            {
                this.flipX = true;
                pos.x = _minValue + _node.parallaxedPosition.x + 0.5f;
            }
            else
            {
                this.flipX = false;
                pos.x = _maxValue + _node.parallaxedPosition.x - 0.5f;
            }

            _theoreticalPosition = pos;
            this.updatePosition();
        }

        public bool step(float dt)
        {
            if (_isActive)
            {
                _theoreticalPosition = Speed.calcSpeed2f(_theoreticalPosition, _speed, dt);
                this.updatePosition();

                float currentX = this.position.x;

                // False is returned only on the tick the object leaves the band. Afterwards
                // _isActive is false and step returns true, so the owner re-pools it exactly once.
                if (!@global.IS_BETWEEN(currentX, _minValue, _maxValue))
                {
                    _isActive = false;
                    this.visible = false;

                    return false;
                }
            }

            return true;
        }
    }
}
