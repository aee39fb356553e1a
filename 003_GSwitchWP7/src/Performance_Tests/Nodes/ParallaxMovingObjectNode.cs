/*
 * Layer that owns a fixed pool of ParallaxMovingObject sprites and spawns them at a set interval.
 * _dynamicObjects holds every pooled object and _freeObjects holds those available. tick steps all
 * of them and pushes back any that report leaving the screen. Then, when the countdown has run out
 * and an object is free, it pops the last free one, picks a random direction, speed and height,
 * and restarts the countdown.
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
    public class ParallaxMovingObjectNode : ParallaxAbstractNode
    {
        private NSArray _dynamicObjects;
        private NSMutableArray _freeObjects;
        private float _timeToNextSpawn;

        private float _spawnInterval;

        public virtual object initWithData(float factor, CCSpriteBatchNode sheet, int objectCount, float interval)
        {
            if (base.initParallaxNodeWithFactor(factor, sheet) != null)
            {
                // Starting at 0 makes the first spawn happen on the first tick with a positive dt.
                _timeToNextSpawn = 0;
                _spawnInterval = interval;

                _freeObjects = new NSMutableArray().init();

                NSMutableArray temporalArray = NSMutableArray.array();

                for (int i = 0; i < objectCount; ++i)
                {
                    ParallaxMovingObject obj = ((ParallaxMovingObject)(new ParallaxMovingObject().initParallaxMovingObjectWithNode(this, sheet))).autorelease();
                    temporalArray.addObject(obj);
                    // Every object starts free; _dynamicObjects gets an immutable copy of the full
                    // list once the loop ends.
                    _freeObjects.addObject(obj);
                }

                _dynamicObjects = new NSArray().initWithArray(temporalArray);
            }

            return this;
        }

        public override void dealloc()
        {
            _dynamicObjects.release();
            _freeObjects.release();
            base.dealloc();
        }

        public override void tick(float dt)
        {
            foreach (ParallaxMovingObject obj in _dynamicObjects)
            {
                // step returns false only on the tick an object goes off screen, so each object is
                // added back once per trip.
                if (!obj.step(dt))
                {
                    _freeObjects.addObject(obj);
                }
            }

            float iPadToLocal = Manager.sharedManager().configuration.iPadToLocal;

            _timeToNextSpawn -= dt;

            // With no free object the countdown keeps falling below zero, so a spawn happens on
            // the first tick after an object is freed.
            if (_timeToNextSpawn < 0 && _freeObjects.count() > 0)
            {
                ParallaxMovingObject obj = (ParallaxMovingObject)_freeObjects.lastObject();
                _freeObjects.removeLastObject();

                // Roughly even odds. Rightward objects move at the front player's base x speed
                // plus 75 to 325; leftward ones move at -1000 to -1300. Both are scaled by
                // iPadToLocal.
                bool isGoingRight = @global.CCRANDOM_0_1() > 0.5f;
                float speedX = 0;

                if (isGoingRight)
                {
                    speedX = Manager.sharedManager().controller.frontPlayerSpeed.baseSpeed.x + (75f + @global.CCRANDOM_0_1() * 250f) * iPadToLocal;                    
                }
                else
                {
                    speedX = -(1000f + @global.CCRANDOM_0_1() * 300f) * iPadToLocal;
                }

                // setupInPos replaces the x of 0 with an edge position. The y is random between
                // 450 and 650 (scaled), and the vertical speed is 0.
                obj.setupInPos(new CGPoint(0, (450f + @global.CCRANDOM_0_1() * 200f) * iPadToLocal),
                    new CGPoint(speedX, 0 * iPadToLocal));

                _timeToNextSpawn = _spawnInterval;
            }
        }
    }
}
