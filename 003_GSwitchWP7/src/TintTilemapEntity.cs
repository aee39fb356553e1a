/*
 * Fades the back tile map's tint from its current colour to a level-set colour over a set time.
 * trigger sets the controller's tinted flag for dark targets, records the start colour, passes the
 * desired tint to the controller, and registers with the loader's entity steps. Each step call
 * then interpolates each channel toward the target and returns false once the duration has passed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


    public class TintTilemapEntity : XTriggeredEntity
    {
        private float _duration;
        private float _currentTime;
        private ccColor4B _color;
		public ccColor4B color {
			get {return _color;}
		}
        private ccColor4B _startColor;
        private XTriggerType _triggerType;

        public override object initWithEntityInfo(EntityInfo entity)
        {
            if (base.initWithEntityInfo(entity) != null)
            {
                _duration = entity.parameters.objectForKey("time").floatValue();
                // The channels are cast to bytes, so values outside 0 to 255 wrap; alpha is always
                // full.
                _color.r = (byte)entity.parameters.objectForKey("r").intValue();
                _color.g = (byte)entity.parameters.objectForKey("g").intValue();
                _color.b = (byte)entity.parameters.objectForKey("b").intValue();
                _color.a = 255;
                _triggerType = readXTriggerType(entity.parameters);
            }
            return this;
        }

        public override XTriggerType getTriggerType()
        {
            return _triggerType;
        }

        public bool isTint {
			get {
				// A colour counts as a tint only when every channel is at most 100: (80, 90, 100)
				// is a tint, but (80, 90, 101) is not.
				return _color.r <= 100 && _color.g <= 100 && _color.b <= 100;
			}
		}

        public override void trigger()
        {
            if (isTint)
            {
                Manager.sharedManager().controller.tileMapTinted = true;
            }
            else
            {
                Manager.sharedManager().controller.tileMapTinted = false;
            }
            Manager.sharedManager().controller.loader.addEntityStep(this);
            // The start colour is read at trigger time, so a fade begins from whatever tint the
            // map has then, including a partly finished earlier fade.
            _startColor = Manager.sharedManager().controller.backTileMap.tileTintColor;
            _currentTime = 0;
            Manager.sharedManager().controller.setDesiredTintColor(_color);
        }

        public override bool step(float dt)
        {
            bool retVal = true;
            _currentTime += dt;
            // retVal turns false on the first step past the duration. That step still writes the
            // colour with t clamped to 1, so the last colour written is the target.
            if (_currentTime > _duration)
            {
                retVal = false;
            }

            ccColor4B currentColor;

            // For example, with start r 255, target r 55, duration 2 s and current time 0.5 s, t
            // is 0.25 and r becomes 205.
            float t = StdC.clampf(_currentTime / _duration, 0f, 1f);
            currentColor.r = (byte)Utils.lerp(_startColor.r, _color.r, t);
            currentColor.g = (byte)Utils.lerp(_startColor.g, _color.g, t);
            currentColor.b = (byte)Utils.lerp(_startColor.b, _color.b, t);
            currentColor.a = 255;
			
            Manager.sharedManager().controller.backTileMap.tileTintColor = currentColor;
            return retVal;
        }
    }
